/*
 * Builds a record type at run time from three attribute descriptions (string, int and DateTime) on
 * top of PropertyObjectBase. It checks that values set through SetProperty and through reflection
 * on the generated properties agree in both directions. The second test checks that DBNull on a
 * DateTime attribute is stored as default(DateTime).
 */
using System;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.PropertyObject;
using Xunit;

namespace Tests.ZenlaVoCommonTypes
{
    public class PropertyObjectTests
    {
        /// <summary>
        /// A record type for a layer's attributes, as the GeoJSON writer builds one a feature.
        /// </summary>
        private static Type BuildRecordType()
        {
            var attributes = new[]
            {
                new AttributeInfo { Name = "Nombre", TypeFullName = typeof(string).FullName },
                new AttributeInfo { Name = "Superficie", TypeFullName = typeof(int).FullName },
                new AttributeInfo { Name = "Alta", TypeFullName = typeof(DateTime).FullName }
            };
            // The GUID suffix gives each call a distinct type name, so both tests can build their
            // own type.
            return DynamicDataBuilder.Instance.BuildDataObjectType(attributes, "Parcela" + Guid.NewGuid().ToString("N"), typeof(PropertyObjectBase));
        }

        [Fact]
        public void ARecordBuiltForLayerAttributesReadsAndWritesNumbersAndDates()
        {
            var type = BuildRecordType();
            // Activator needs a public parameterless constructor on the generated type.
            var item = (PropertyObjectBase)Activator.CreateInstance(type);

            item.SetProperty("Nombre", "Norte");
            item.SetProperty("Superficie", 250);
            item.SetProperty("Alta", new DateTime(2020, 1, 2));

            // Reading through the generated property returns what SetProperty stored.
            Assert.Equal("Norte", type.GetProperty("Nombre").GetValue(item));
            Assert.Equal(250, type.GetProperty("Superficie").GetValue(item));
            Assert.Equal(new DateTime(2020, 1, 2), type.GetProperty("Alta").GetValue(item));
            // A value written through reflection is read back by GetProperty, so both paths reach
            // the same storage.
            type.GetProperty("Superficie").SetValue(item, 300);
            Assert.Equal(300, item.GetProperty("Superficie"));
        }

        [Fact]
        public void AnEmptyDateOfAFeatureIsStoredAsTheDefaultDate()
        {
            var type = BuildRecordType();
            var item = (PropertyObjectBase)Activator.CreateInstance(type);
            item.SetProperty("Alta", new DateTime(2020, 1, 2));

            // A DateTime property cannot hold DBNull, so the earlier date is replaced by the
            // default value and is not kept.
            item.SetProperty("Alta", DBNull.Value);

            Assert.Equal(default(DateTime), item.GetProperty("Alta"));
        }
    }
}
