/*
 * Adapts a Castle Windsor container to the application's own resolver and container interfaces, so
 * callers register and resolve components without using Windsor types. The constructor builds the
 * container and the lifestyle map that each type-based AddComponent overload looks up. Instance
 * registrations skip that map. Each component is named either by an explicit key or by a type's
 * full name, and that name is what Resolve<T>(string key) matches later.
 */
using System;
using System.Collections.Generic;
using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Releasers;
using Castle.Windsor;
using Castle.Windsor.Configuration;
using ZenlaVo.Common.Types.Interfaces;
using IDependencyResolver = ZenlaVo.Common.Types.Interfaces.IDependencyResolver;

namespace ZenlaVo.Common.WindsorDependencyResolver
{
    public class WindsorDependencyResolver : IDependencyResolver, IDependencyContainer
    {
        private readonly WindsorContainer container;

        /// <summary>
        /// Only Transient and Singleton are mapped. Passing any other Lifestyle value to an
        /// AddComponent overload throws KeyNotFoundException from the indexer before Register is
        /// called.
        /// </summary>
        private readonly Dictionary<Lifestyle, LifestyleType> lifestyleTypes;


        #region IDependencyContainer Members

        public WindsorDependencyResolver()
            : this(null)
        {
        }

        public WindsorDependencyResolver(IConfigurationInterpreter interpreter)
        {
            container = interpreter == null ? new WindsorContainer() : new WindsorContainer(interpreter);
            // The no-tracking policy means the kernel does not keep track of the components it
            // creates for later release.
            container.Kernel.ReleasePolicy = new NoTrackingReleasePolicy();
            lifestyleTypes = new Dictionary<Lifestyle, LifestyleType>
                                 {
                                     {Lifestyle.Transient, LifestyleType.Transient},
                                     {Lifestyle.Singleton, LifestyleType.Singleton}
                                 };
        }

        public void AddComponent(Type classType, Lifestyle lifeStyle)
        {
            // The default name is the full type name, so a class Foo in namespace A.B is
            // registered as "A.B.Foo", which is the key to pass to Resolve<T>(string key).
            container.Register(Component.For(classType).Named(classType.FullName).LifeStyle.Is(lifestyleTypes[lifeStyle]));
        }

        public void AddComponent(string key, Type classType, Lifestyle lifeStyle)
        {
            container.Register(Component.For(classType).Named(key).LifeStyle.Is(lifestyleTypes[lifeStyle]));
        }

        public void AddComponent(Type serviceType, Type classType, Lifestyle lifeStyle)
        {
            // The name comes from the implementation type, not the service type, so it matches the
            // name the single-type overload would give the same class.
            container.Register(Component.For(serviceType).ImplementedBy(classType).Named(classType.FullName).LifeStyle.Is(lifestyleTypes[lifeStyle]));
        }

        public void AddComponent(string key, Type serviceType, Type classType, Lifestyle lifeStyle)
        {
            container.Register(Component.For(serviceType).ImplementedBy(classType).Named(key).LifeStyle.Is(lifestyleTypes[lifeStyle]));
        }

        public void AddComponentInstance(string key, Type classType, object o)
        {
            container.Register(Component.For(classType).Instance(o).Named(key));
        }

        public void AddComponentInstance(Type classType, object o)
        {
            container.Register(Component.For(classType).Instance(o).Named(classType.FullName));
        }

        public void AddComponentInstance(string key, Type serviceType, Type classType, object o)
        {
            // Windsor takes the implementation from the instance itself (classType is its type).
            container.Register(Component.For(serviceType).Instance(o).Named(key));
        }

        public void AddComponentInstance(Type serviceType, Type classType, object o)
        {
            // Only serviceType is registered, but the name is classType's full name, so a lookup
            // by key must use the implementation's name.
            container.Register(Component.For(serviceType).Instance(o).Named(classType.FullName));
        }

        #endregion

        #region IDependencyResolver Members

        public T Resolve<T>()
        {
            return container.Resolve<T>();
        }

        public object Resolve(Type type)
        {
            return container.Resolve(type);
        }

        public T Resolve<T>(string key)
        {
            return container.Resolve<T>(key);
        }

        public T[] ResolveAll<T>()
        {
            // Goes through the kernel to get every component registered for T.
            return container.Kernel.ResolveAll<T>();
        }

        public void Release(object o)
        {
            // The object goes back through the release policy that the constructor set to
            // no-tracking.
            container.Release(o);
        }

        #endregion
    }
}
