/*
 * Gives each test its own temporary folder, created in the constructor and deleted with everything
 * in it by Dispose. The single test writes an XSD, has CroquisFileIO build an empty XML file from
 * it, and opens a CroquisProvider on that file. It then adds one polygon inside an edit step,
 * saves, and opens a second provider on the same file to read the line back from disk.
 * IoC.Initialize must run before the provider is opened, and the provider must be given the same
 * container.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.Sources.Croquis;
using ZenlaVo.Common.WindsorDependencyResolver;

namespace Tests.VectorSources
{
    public class CroquisProviderTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each instance gets a separate
        /// folder name.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "croquisdn-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The schema allows DECLARANTE and LINEA_DECLARACION to repeat under the root, but the
        /// test expects only LINEA_DECLARACION to come back as a layer.
        /// </summary>
        private const string Schema = @"<?xml version=""1.0"" encoding=""utf-8""?>
<xs:schema id=""DECLARACION"" xmlns="""" xmlns:xs=""http://www.w3.org/2001/XMLSchema"" xmlns:msdata=""urn:schemas-microsoft-com:xml-msdata"">
  <xs:element name=""DECLARACION"" msdata:IsDataSet=""true"">
    <xs:complexType>
      <xs:choice minOccurs=""0"" maxOccurs=""unbounded"">
        <xs:element name=""DECLARANTE"">
          <xs:complexType><xs:sequence>
            <xs:element name=""NOMBRE"" type=""xs:string"" minOccurs=""0""/>
          </xs:sequence></xs:complexType>
        </xs:element>
        <xs:element name=""LINEA_DECLARACION"">
          <xs:complexType><xs:sequence>
            <xs:element name=""DN_GEOM"" type=""xs:string"" minOccurs=""0""/>
            <xs:element name=""PARCELA"" type=""xs:string"" minOccurs=""0""/>
          </xs:sequence></xs:complexType>
        </xs:element>
      </xs:choice>
    </xs:complexType>
  </xs:element>
</xs:schema>";

        public CroquisProviderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the xsd and xml files the test wrote.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Url must be set before Open, which reads the file. The assertion makes a failed open
        /// stop the test here rather than at a later null or empty result.
        /// </summary>
        private static CroquisProvider Open(string file, IDependencyContainer container)
        {
            var provider = new CroquisProvider(null, new DefaultNotificationComponent(), new GeoTrfFactory(), container, null) { Url = new Uri(file) };
            Assert.True(provider.Open());
            return provider;
        }

        [Fact]
        public void NewCroquisLineIsSavedAsDnGeomAndReadBack()
        {
            // The sketch writer takes the projector factory from the container.
            var container = new WindsorDependencyResolver();
            // The factory is registered as a singleton under the name "GeoTrfFactory" for the
            // IGeoTrfFactory service.
            container.AddComponent("GeoTrfFactory", typeof(IGeoTrfFactory), typeof(GeoTrfFactory), Lifestyle.Singleton);
            IoC.Initialize(container);
            string xsd = Path.Combine(dir, "esquema.xsd"), xml = Path.Combine(dir, "croquis.xml");
            File.WriteAllText(xsd, Schema);
            // What Capas > Nueva capa de croquis writes before it opens the provider.
            new CroquisFileIO().SaveEmpty(xml, xsd);

            var provider = Open(xml, container);
            // The layer list must hold exactly this one name and nothing else.
            Assert.Equal(new[] { "LINEA_DECLARACION" }, provider.Layers);
            var metadata = provider.GetMetadata("LINEA_DECLARACION");
            // A 100 m square drawn in a view in ETRS89 UTM 30N.
            provider.NewEditStep(1);
            // The box from (500000, 4400000) to (500100, 4400100) in SRID 25830 gives the 100 m
            // square. The one-element attribute array puts "P1" in the column that is read back as
            // PARCELA.
            provider.CreateGeometry("LINEA_DECLARACION", new GeometryEntity(new DoublePolygon(25830, new DoubleBox(500000, 4400000, 500100, 4400100)), metadata, new object[] { "P1" }));
            // Committing closes the edit step, so the Save call that follows has a finished change
            // to write.
            provider.CommitEditStep(new EditStepChanges());
            Assert.True(provider.Save("LINEA_DECLARACION"));
            // Only a fixed prefix of the DN_GEOM text is checked, not the whole stored value.
            Assert.Contains("<DN_GEOM>3;30|1;1;5;", File.ReadAllText(xml));

            // A new provider reads from the file, not from the first provider's memory. Single
            // fails if the layer holds zero lines or more than one.
            var line = Open(xml, container).GetAllGeometries("LINEA_DECLARACION", 25830, null).Single();
            Assert.Equal("P1", metadata.GetValue(line.Attributes, "PARCELA"));
            // Rounding to two decimals makes differences under a centimetre in these metric
            // coordinates pass, while a shifted or rescaled square still fails.
            Assert.Equal(new[] { 500000.0, 4400000, 500100, 4400100 }, new[] { line.Shape.Box.XMin, line.Shape.Box.YMin, line.Shape.Box.XMax, line.Shape.Box.YMax }.Select(v => Math.Round(v, 2)));
        }
    }
}
