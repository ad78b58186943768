/*
 * Tests WindsorDependencyResolver with registrations made in code and with components read from a
 * Windsor XML file. The first test covers an instance registration, singleton and transient
 * lifestyles, lookup by key and ResolveAll over two implementations of one service. The second
 * test writes a temporary XML file, reads it through an XmlInterpreter and checks that the XML
 * component and a code registration both resolve.
 */
using System;
using System.IO;
using System.Linq;
using Castle.Windsor.Configuration.Interpreters;
using Xunit;
using ZenlaVo.Common.Types.Interfaces;
using Resolver = ZenlaVo.Common.WindsorDependencyResolver.WindsorDependencyResolver;

namespace Tests.Windsor
{
    public interface IProvider { string Name { get; } }
    public class FileProvider : IProvider { public string Name { get { return "file"; } } }
    public class DbProvider : IProvider { public string Name { get { return "db"; } } }
    public class Counter { }
    public class NamedProvider : IProvider
    {
        /// <summary>
        /// The name comes from the component's parameters, as the XML in the second test sets
        /// &lt;name&gt;.
        /// </summary>
        public NamedProvider(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class WindsorDependencyResolverTests
    {
        [Fact]
        public void ResolvesSingletonsTransientsAndInstancesAsRegistered()
        {
            Resolver resolver = new Resolver();
            // Registers the resolver itself, so resolving IDependencyResolver returns this same
            // object.
            resolver.AddComponentInstance("IDependencyResolver", typeof(IDependencyResolver), resolver.GetType(), resolver);
            // FileProvider is registered first; the test expects it to be the default for
            // IProvider.
            resolver.AddComponent(typeof(IProvider), typeof(FileProvider), Lifestyle.Singleton);
            resolver.AddComponent(typeof(IProvider), typeof(DbProvider), Lifestyle.Transient);
            // With no service type given, the class serves as its own service.
            resolver.AddComponent(typeof(Counter), Lifestyle.Transient);

            Assert.Same(resolver, resolver.Resolve<IDependencyResolver>());
            Assert.Same(resolver.Resolve<IProvider>(), resolver.Resolve<IProvider>());
            Assert.IsType<FileProvider>(resolver.Resolve<IProvider>());
            // Transient: the generic and the Type overloads each build a new Counter.
            Assert.NotSame(resolver.Resolve<Counter>(), resolver.Resolve(typeof(Counter)));
            // Keyed by the implementing class, both classes serve the one service.
            Assert.IsType<DbProvider>(resolver.Resolve<IProvider>(typeof(DbProvider).FullName));
            // The keyed DbProvider is transient too, so two lookups give two objects.
            Assert.NotSame(resolver.Resolve<IProvider>(typeof(DbProvider).FullName), resolver.Resolve<IProvider>(typeof(DbProvider).FullName));
            // Sorted because ResolveAll's order is not asserted; one instance of each class is
            // expected.
            Assert.Equal(new[] { "db", "file" }, resolver.ResolveAll<IProvider>().Select(p => p.Name).OrderBy(n => n));
        }

        [Fact]
        public void ReadsComponentsFromTheXmlFileBeforeTheCodeRegistrations()
        {
            string file = Path.Combine(Path.GetTempPath(), "windsor-" + Guid.NewGuid().ToString("N") + ".xml");
            // Assembly-qualified names let the configuration load the test assembly's types.
            File.WriteAllText(file,
                "<configuration><components>" +
                "<component id=\"wms\" service=\"" + typeof(IProvider).AssemblyQualifiedName + "\" type=\"" + typeof(NamedProvider).AssemblyQualifiedName + "\">" +
                "<parameters><name>wms</name></parameters></component>" +
                "</components></configuration>");
            try
            {
                Resolver resolver = new Resolver(new XmlInterpreter(file));
                resolver.AddComponent(typeof(IProvider), typeof(FileProvider), Lifestyle.Singleton);

                Assert.Equal("wms", resolver.Resolve<IProvider>("wms").Name);
                Assert.Equal(new[] { "file", "wms" }, resolver.ResolveAll<IProvider>().Select(p => p.Name).OrderBy(n => n));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
