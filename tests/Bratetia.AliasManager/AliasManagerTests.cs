/*
 * Tests DataAliasManager, a static registry that maps alias names to layer ids and column lists.
 * It registers an alias, resolves it in both directions and checks that lookups ignore case and
 * surrounding spaces. It then checks that the two combo editors build their standard values from
 * the Layer property reached through a type descriptor context. The alias is removed at the end
 * because the registry is static.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using Bratetia.AliasManager;
using Xunit;

namespace Tests.BratetiaAliasManager
{
    public class AliasManagerTests
    {
        public class LayerSettings
        {
            public string Layer { get; set; }
        }

        /// <summary>
        /// A minimal context whose PropertyDescriptor is always the Instance's Layer property; the
        /// other members do nothing.
        /// </summary>
        private class Context : ITypeDescriptorContext
        {
            public object Instance { get; set; }
            public IContainer Container { get { return null; } }
            public PropertyDescriptor PropertyDescriptor { get { return TypeDescriptor.GetProperties(Instance)["Layer"]; } }
            public void OnComponentChanged() { }
            public bool OnComponentChanging() { return true; }
            public object GetService(Type serviceType) { return null; }
        }

        [Fact]
        public void AliasResolvesToItsLayerAndColumns()
        {
            // The name is given padded and in lower case; the next asserts show it is kept trimmed
            // and upper-cased as "PARCELAS".
            DataAliasManager.AddAlias("  parcelas ", 12, new ArrayList { "PK", "SUPERFICIE" }, null);
            try
            {
                Assert.Equal(12, DataAliasManager.GetId("Parcelas"));
                Assert.Equal("PARCELAS", DataAliasManager.GetAlias(12));
                Assert.Equal(-1, DataAliasManager.GetId("CAMINOS"));

                var context = new Context { Instance = new LayerSettings { Layer = "parcelas" } };
                // The Layer value "parcelas" is lower case, yet it still resolves to the alias's
                // two columns, in the order they were added.
                var columns = new AliasFieldsComboEditor().GetStandardValues(context);
                Assert.Equal(new[] { "PK", "SUPERFICIE" }, columns.Cast<string>());
                // Only checks that the list contains the alias, since the static registry may also
                // hold aliases added elsewhere in the process.
                Assert.Contains("PARCELAS", new AliasComboEditor().GetStandardValues(context).Cast<string>());
            }
            finally
            {
                // Runs even if an assertion fails, so id 12 doesn't stay in the static registry
                // for other tests.
                DataAliasManager.RemoveAlias(12);
            }
        }
    }
}
