/*
 * Checks how KMLProvider turns KML and KMZ files into layers. Placemarks tied to a Schema go into
 * a layer named after the schema, and the others go into a layer named after the file; a KMZ
 * archive is read through the KML inside it. Each test writes its files into a per-test temporary
 * folder that Dispose deletes. Open builds a provider and asserts that opening succeeded before
 * the test reads from it.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Xunit;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.KML;
using ZenlaVo.Common.WindsorDependencyResolver;
using ZenlaVo.Common.Xml;

namespace Tests.VectorKML
{
    public class KMLProviderTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "kml-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Two LineString placemarks bound to the rios schema through schemaUrl, each with a NOMBRE
        /// value.
        /// </summary>
        private const string Rivers = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<kml xmlns=""http://www.opengis.net/kml/2.2""><Document>
  <Schema name=""rios"" id=""rios""><SimpleField name=""NOMBRE"" type=""string""/></Schema>
  <Placemark><ExtendedData><SchemaData schemaUrl=""#rios""><SimpleData name=""NOMBRE"">Tajo</SimpleData></SchemaData></ExtendedData>
    <LineString><coordinates>-3.7,40.4 -3.6,40.5 -3.5,40.45</coordinates></LineString></Placemark>
  <Placemark><ExtendedData><SchemaData schemaUrl=""#rios""><SimpleData name=""NOMBRE"">Duero</SimpleData></SchemaData></ExtendedData>
    <LineString><coordinates>-4.7,41.6 -4.5,41.7</coordinates></LineString></Placemark>
</Document></kml>";

        /// <summary>
        /// A single placemark with no schema and a third coordinate, 2400, after longitude and
        /// latitude.
        /// </summary>
        private const string Points = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<kml xmlns=""http://www.opengis.net/kml/2.2""><Document>
  <Placemark><name>Cima</name><Point><coordinates>-3.9,40.8,2400</coordinates></Point></Placemark>
</Document></kml>";

        public KMLProviderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static KMLProvider Open(string file)
        {
            // Services these tests do not need are passed as null.
            var provider = new KMLProvider(null, new DefaultNotificationComponent(), new GeoTrfFactory(), new WindsorDependencyResolver(), null, new XmlSerializationFactory());
            provider.Url = new Uri(file);
            Assert.True(provider.Open());
            return provider;
        }

        [Fact]
        public void KmlFileWithSchemaIsReadAsOneLayerPerSchema()
        {
            string kml = Path.Combine(dir, "rios.kml");
            File.WriteAllText(kml, Rivers);

            var provider = Open(kml);
            Assert.Equal(new[] { "rios" }, provider.Layers);
            Assert.Equal(GeometryType.Line, provider.GetMetadata("rios").EntityType);
            var rivers = provider.GetAllGeometries("rios", null);
            // Placemark order in the file is kept: Tajo comes before Duero.
            Assert.Equal(new[] { "Tajo", "Duero" }, rivers.Select(r => provider.GetMetadata("rios").GetValue(r.Attributes, "NOMBRE")));
            var tajo = (DoubleLine)rivers[0].Shape;
            Assert.Equal(3, tajo.Count);
            // KML coordinates come back with SRID 4326.
            Assert.Equal(4326, tajo.SRID);
            // KML lists longitude first, so -3.6 is X and 40.5 is Y.
            Assert.Equal(-3.6, tajo[1].X);
            Assert.Equal(40.5, tajo[1].Y);
        }

        [Fact]
        public void KmzArchiveIsReadAsALayerNamedAfterTheFile()
        {
            string kmz = Path.Combine(dir, "cimas.kmz");
            using (var zip = new ZipFile())
            {
                // The KML goes into the archive as doc.kml, but the layer takes its name from the
                // .kmz file, not from the entry.
                zip.AddEntry("doc.kml", Points);
                zip.Save(kmz);
            }

            var provider = Open(kmz);
            Assert.Equal(new[] { "cimas" }, provider.Layers);
            // The altitude of 2400 leaves X and Y as written.
            var point = (DoublePoint)provider.GetAllGeometries("cimas", null).Single().Shape;
            Assert.Equal(-3.9, point.X);
            Assert.Equal(40.8, point.Y);
        }

        [Fact]
        public void PlacemarkWithPlainDataGoesToTheLayerNamedAfterTheFile()
        {
            string kml = Path.Combine(dir, "cuenca.kml");
            // Adds one placemark with plain Data instead of SchemaData just before the end of the
            // Document.
            File.WriteAllText(kml, Rivers.Replace("</Document>", @"<Placemark><name>Presa</name><ExtendedData><Data name=""NOTA""><value>cerrada</value></Data></ExtendedData>
    <Point><coordinates>-3.8,40.6</coordinates></Point></Placemark>
</Document>"));

            var provider = Open(kml);
            // Sorting keeps the check independent of the order in which the provider lists its
            // layers.
            Assert.Equal(new[] { "cuenca", "rios" }, provider.Layers.OrderBy(l => l));
            Assert.Equal(2, provider.GetAllGeometries("rios", null).Count);
            Assert.Equal(-3.8, ((DoublePoint)provider.GetAllGeometries("cuenca", null).Single().Shape).X);
        }

        [Fact]
        public void TwoFilesWithTheSameSchemaKeepTheirOwnPlacemarks()
        {
            string first = Path.Combine(dir, "norte.kml");
            string second = Path.Combine(dir, "sur.kml");
            // Removes the Duero placemark from the first file, leaving only Tajo.
            File.WriteAllText(first, Rivers.Replace(@"<Placemark><ExtendedData><SchemaData schemaUrl=""#rios""><SimpleData name=""NOMBRE"">Duero</SimpleData></SchemaData></ExtendedData>
    <LineString><coordinates>-4.7,41.6 -4.5,41.7</coordinates></LineString></Placemark>
", ""));
            File.WriteAllText(second, Rivers.Replace("Tajo", "Guadiana").Replace("Duero", "Guadalquivir"));

            // Several files go into one Url separated by semicolons; each file gives its own rios
            // layer.
            var provider = Open(first + ";" + second);
            // The two layers share the name rios and are not merged.
            Assert.Equal(new[] { "rios", "rios" }, provider.Layers);
            var rivers = provider.GetAllGeometries("rios", null);
            // A lookup by the shared name returns only the first file's layer: Tajo, without the
            // second file's rivers.
            Assert.Equal(new[] { "Tajo" }, rivers.Select(r => provider.GetMetadata("rios").GetValue(r.Attributes, "NOMBRE")));
        }
    }
}
