/*
 * Tests CroquisWKTProvider on an XML file whose lines store polygons as WKT text, next to a schema
 * file in a temporary folder for each test. The tests open the file, then edit and save a line and
 * read it back. One checks that a value outside a schema enumeration is refused by UpdateGeometry
 * and that an allowed value is saved. Another reads the lines in a different SRID. The last saves
 * through a layer alias, with preferences that ask for a shapefile beside each saved file.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.Sources.Store;
using ZenlaVo.Common.Vector.StdCroquisWktVectorSource;
using ZenlaVo.Common.WindsorDependencyResolver;

namespace Tests.StdCroquisWkt
{
    public class CroquisWKTProviderTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "croquis-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The METADATA element carries the file's SRID; each LINEA_DECLARACION holds the WKT
        /// geometry and two attributes.
        /// </summary>
        private const string Schema = @"<?xml version=""1.0"" encoding=""utf-8""?>
<xs:schema id=""DECLARACION"" xmlns="""" xmlns:xs=""http://www.w3.org/2001/XMLSchema"" xmlns:msdata=""urn:schemas-microsoft-com:xml-msdata"">
  <xs:element name=""DECLARACION"" msdata:IsDataSet=""true"">
    <xs:complexType>
      <xs:choice minOccurs=""0"" maxOccurs=""unbounded"">
        <xs:element name=""METADATA"">
          <xs:complexType><xs:sequence>
            <xs:element name=""VERSION"" type=""xs:string"" minOccurs=""0""/>
            <xs:element name=""SRID"" type=""xs:string"" minOccurs=""0""/>
          </xs:sequence></xs:complexType>
        </xs:element>
        <xs:element name=""LINEA_DECLARACION"">
          <xs:complexType><xs:sequence>
            <xs:element name=""WKT"" type=""xs:string"" minOccurs=""0""/>
            <xs:element name=""NUM_PARCELA"" type=""xs:int"" minOccurs=""0""/>
            <xs:element name=""CULTIVO"" type=""xs:string"" minOccurs=""0""/>
          </xs:sequence></xs:complexType>
        </xs:element>
      </xs:choice>
    </xs:complexType>
  </xs:element>
</xs:schema>";

        /// <summary>
        /// The two lines are a 100 m square and a 50 m square. The second one's box, 500200 to
        /// 500250 in X, is what the tests check.
        /// </summary>
        private const string Data = @"<?xml version=""1.0"" encoding=""ISO-8859-1""?>
<DECLARACION>
  <METADATA><VERSION>1.00</VERSION><SRID>25830</SRID></METADATA>
  <LINEA_DECLARACION><WKT>POLYGON ((500000 4400000, 500000 4400100, 500100 4400100, 500100 4400000, 500000 4400000))</WKT><NUM_PARCELA>1</NUM_PARCELA><CULTIVO>Trigo</CULTIVO></LINEA_DECLARACION>
  <LINEA_DECLARACION><WKT>POLYGON ((500200 4400000, 500200 4400050, 500250 4400050, 500250 4400000, 500200 4400000))</WKT><NUM_PARCELA>2</NUM_PARCELA><CULTIVO>Olivo</CULTIVO></LINEA_DECLARACION>
</DECLARACION>";

        public CroquisWKTProviderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static CroquisWKTProvider Open(string file)
        {
            var resolver = new WindsorDependencyResolver();
            // The same resolver is passed for two constructor parameters.
            var provider = new CroquisWKTProvider(null, new GeoTrfFactory(), resolver, resolver, null, new DefaultNotificationComponent(), null, new DefaultPreferencesManager());
            provider.Url = new Uri(file);
            Assert.True(provider.Open());
            return provider;
        }

        [Fact]
        public void CroquisWktFileIsReadAndWrittenBack()
        {
            string xml = Path.Combine(dir, "declaracion.xml");
            // The schema is written as Declaracion.xsd in the XML's folder; the tests give it no
            // other path.
            File.WriteAllText(Path.Combine(dir, "Declaracion.xsd"), Schema);
            File.WriteAllText(xml, Data);

            var provider = Open(xml);
            Assert.Equal(new[] { "LINEA_DECLARACION" }, provider.Layers);
            LayerMetadata metadata = provider.GetMetadata("LINEA_DECLARACION");
            // Single and multi polygons share one layer, typed as multi polygons.
            Assert.Equal(GeometryType.MultiPolygon, metadata.EntityType);
            Assert.Equal(25830, metadata.SRID);
            // Lines come back in file order, so index 1 is the second polygon.
            var lines = provider.GetAllGeometries("LINEA_DECLARACION", null);
            Assert.Equal(new object[] { "Trigo", "Olivo" }, lines.Select(l => metadata.GetValue(l.Attributes, "CULTIVO")));
            Assert.Equal(500250, lines[1].Shape.Box.XMax);

            provider.NewEditStep(1);
            // SetValue changes the CULTIVO value on the entity in place, by column name.
            metadata.SetValue(lines[1], "CULTIVO", "Vid");
            Assert.True(provider.UpdateGeometry("LINEA_DECLARACION", lines[1]));
            provider.CommitEditStep(new EditStepChanges());
            Assert.True(provider.Save("LINEA_DECLARACION"));

            var reopened = Open(xml);
            var saved = reopened.GetAllGeometries("LINEA_DECLARACION", null);
            // The metadata from the first provider is used to read the reopened lines, which
            // assumes the column order is the same.
            Assert.Equal(new object[] { "Trigo", "Vid" }, saved.Select(l => metadata.GetValue(l.Attributes, "CULTIVO")));
            Assert.Equal(new[] { 500200.0, 4400000, 500250, 4400050 }, new[] { saved[1].Shape.Box.XMin, saved[1].Shape.Box.YMin, saved[1].Shape.Box.XMax, saved[1].Shape.Box.YMax });
        }

        [Fact]
        public void AValueOutsideTheSchemasAllowedValuesIsRefused()
        {
            string xml = Path.Combine(dir, "declaracion.xml");
            // CULTIVO's plain string type is replaced with an enumeration of three allowed values.
            File.WriteAllText(Path.Combine(dir, "Declaracion.xsd"), Schema.Replace(@"<xs:element name=""CULTIVO"" type=""xs:string"" minOccurs=""0""/>",
                @"<xs:element name=""CULTIVO"" minOccurs=""0""><xs:simpleType><xs:restriction base=""xs:string""><xs:enumeration value=""OV""/><xs:enumeration value=""TA""/><xs:enumeration value=""VI""/></xs:restriction></xs:simpleType></xs:element>"));
            File.WriteAllText(xml, Data);

            var provider = Open(xml);
            LayerMetadata metadata = provider.GetMetadata("LINEA_DECLARACION");
            var lines = provider.GetAllGeometries("LINEA_DECLARACION", null);
            provider.NewEditStep(1);
            metadata.SetValue(lines[1], "CULTIVO", "XX");
            // The refusal comes as an ApplicationException whose text is MSG_RestrictionValue
            // filled in with the column name and the layer name.
            var refused = Assert.Throws<ApplicationException>(() => provider.UpdateGeometry("LINEA_DECLARACION", lines[1]));
            Assert.Equal(string.Format(GeometryStore.MSG_RestrictionValue, "CULTIVO", "LINEA_DECLARACION"), refused.Message);

            // The edit step opened before the refused update is still open, and the allowed value
            // goes through in it.
            metadata.SetValue(lines[1], "CULTIVO", "VI");
            Assert.True(provider.UpdateGeometry("LINEA_DECLARACION", lines[1]));
            provider.CommitEditStep(new EditStepChanges());
            Assert.True(provider.Save("LINEA_DECLARACION"));
            Assert.Equal(new object[] { "Trigo", "VI" }, Open(xml).GetAllGeometries("LINEA_DECLARACION", null).Select(l => metadata.GetValue(l.Attributes, "CULTIVO")));
        }

        [Fact]
        public void ViewInAnotherSridFindsTheLinesOfAProjectedCroquis()
        {
            string xml = Path.Combine(dir, "declaracion.xml");
            File.WriteAllText(Path.Combine(dir, "Declaracion.xsd"), Schema);
            File.WriteAllText(xml, Data);

            // The view asks in web Mercator (the SRID new croquis are written in) for the layer's
            // box; the source answers the file's SRID (25830) for the search.
            var provider = Open(xml);
            // The box comes back in 3857 and is used as the view for the search that follows.
            var view = provider.GetExtension("LINEA_DECLARACION", 3857);
            // Both lines are found and returned with their shapes in SRID 3857.
            var lines = provider.GetTransformedGeometries("LINEA_DECLARACION", 3857, view, null);
            Assert.Equal(2, lines.Count);
            Assert.Equal(3857, lines[0].Shape.SRID);
        }

        /// <summary>Preferences that ask for a shapefile beside each saved croquis.</summary>
        private class ShapefilePreferences : IPreferencesManager
        {
            /// <summary>
            /// GenerateShapefile is the only preference set. ClonePreferences returns this same
            /// instance, not a copy.
            /// </summary>
            private readonly ApplicationPreferences preferences = new ApplicationPreferences { ProjectPreferences = { GenerateShapefile = true } };
            public ApplicationPreferences Preferences { get { return preferences; } }
            public ApplicationPreferences ClonePreferences() { return preferences; }
            /// <summary>
            /// Returns false for any input.
            /// </summary>
            public bool EqualPreferences(IPreferences otherPreferences) { return false; }
            public string GetPreferencesDirectory() { return string.Empty; }
            public void LoadPreferences(string file = null) { }
            public void SavePreferences() { }
            public void SavePreferences(string file) { }
            public void SetPreferences(IPreferences newPreferences) { }
            public bool FunctionalLimitation { get; set; }
            /// <summary>
            /// Handlers are discarded, so the event never reaches a subscriber.
            /// </summary>
            public event EventHandler PreferencesChanged { add { } remove { } }
        }

        [Fact]
        public void ALayerWithAnAliasIsSavedWithItsShapefile()
        {
            string xml = Path.Combine(dir, "declaracion.xml");
            File.WriteAllText(Path.Combine(dir, "Declaracion.xsd"), Schema);
            File.WriteAllText(xml, Data);

            var preferences = new ShapefilePreferences();
            var resolver = new WindsorDependencyResolver();
            var provider = new CroquisWKTProvider(null, new GeoTrfFactory(), resolver, resolver, null, new DefaultNotificationComponent(), null, preferences);
            provider.Url = new Uri(xml);
            Assert.True(provider.Open());
            // After this call, Save and SaveAs are given the alias instead of the layer name.
            provider.AssignAlias("LINEA_DECLARACION", "Lineas");

            Assert.True(provider.Save("Lineas"));
            // The shapefile takes the XML file's name.
            Assert.True(File.Exists(Path.Combine(dir, "declaracion.shp")));
            provider.SaveAs("Lineas", Path.Combine(dir, "copia.xml"));
            // SaveAs names its shapefile after the new XML file, not the original one.
            Assert.True(File.Exists(Path.Combine(dir, "copia.shp")));
        }
    }
}
