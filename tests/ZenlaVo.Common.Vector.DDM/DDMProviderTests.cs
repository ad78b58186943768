/*
 * Writes a small DDM map file byte by byte into a per-test temporary folder and checks that
 * DDMProvider reads it. The provider should produce one layer per project layer, arcs as lines,
 * texts as points with their label and map code as attributes, and the SRID from a global.dmsrid
 * file beside the map. The constructor creates the folder and Dispose removes it with its
 * contents, so each test starts from a fresh map. The writes in MakeMap must keep their exact
 * order and types, since a BinaryWriter stream carries no field names.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.DDM;
using ZenlaVo.Common.Vector.Sources;
using ZenlaVo.Common.WindsorDependencyResolver;

namespace Tests.VectorDDM
{
    public class DDMProviderTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps tests from sharing files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ddm-" + Guid.NewGuid().ToString("N"));

        public DDMProviderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The user cancels the search for an attribute database.
        /// </summary>
        private class NoFileSelected : ISelectFileService
        {
            /// <summary>
            /// Returning null stands for a cancelled dialog, and the tests expect Open to succeed
            /// anyway.
            /// </summary>
            public string[] Execute(string description, string filter, string root, bool multiSelect)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes one layer record. BinaryWriter prefixes each string with its length and writes
        /// each int as four bytes, so each value must keep its exact type: 0u is a four-byte
        /// unsigned value and new byte[8] writes eight raw bytes.
        /// </summary>
        private static void WriteLayer(BinaryWriter bw, int id, string name)
        {
            bw.Write(id);
            bw.Write(name);
            bw.Write(1); bw.Write(0); bw.Write(0); // visible, no line or text background
            bw.Write(1); bw.Write(0);              // line width and style
            bw.Write(0u); bw.Write(0u); bw.Write(0u); bw.Write(0u);
            bw.Write(10); bw.Write(0); bw.Write(0); bw.Write(0); bw.Write(400);
            bw.Write(new byte[8]);
            bw.Write("Arial");
        }

        /// <summary>
        /// A map (version 1) of a project with two layers and no themes: RIOS holds two arcs,
        /// TOPONIMOS one text.
        /// </summary>
        private string MakeMap()
        {
            string ddm = Path.Combine(dir, "hoja1.ddm");
            // Strings are written in ISO-8859-1, one byte per character.
            using (var bw = new BinaryWriter(File.Create(ddm), Encoding.GetEncoding("ISO-8859-1")))
            {
                bw.Write(500000.0); bw.Write(4400000.0); bw.Write(501000.0); bw.Write(4401000.0);
                // "0001" reappears later as the @IDM attribute of the text.
                bw.Write("0001"); bw.Write("A");
                bw.Write("DDM:1.0");
                // Project: header, tolerance, units, max ids, four folders, layers, themes, links.
                bw.Write("PRY"); bw.Write(0.01); bw.Write("m:-:1");
                bw.Write(2); bw.Write(0);
                bw.Write(""); bw.Write(""); bw.Write(""); bw.Write("");
                // Two layer records follow; the arcs and the text refer to their ids, 1 and 2.
                bw.Write(2);
                WriteLayer(bw, 1, "RIOS");
                WriteLayer(bw, 2, "TOPONIMOS");
                bw.Write(0);
                bw.Write(0);
                // Object counts are one more than the records: 2 arcs, 1 text, no islands or areas.
                bw.Write(3); bw.Write(2); bw.Write(1); bw.Write(1);
                // Arcs: id, position, layer, points. Text: id, position, layer, box, angle, text, point.
                bw.Write(1); bw.Write(1); bw.Write(1); bw.Write(3);
                // The first arc has three points and the second has two, so ordering by point
                // count puts the second arc first in the test.
                bw.Write(500000.0); bw.Write(4400000.0); bw.Write(500500.0); bw.Write(4400200.0); bw.Write(501000.0); bw.Write(4400100.0);
                // Second arc: id 2, position 2, layer 1 (RIOS), two points.
                bw.Write(2); bw.Write(2); bw.Write(1); bw.Write(2);
                bw.Write(500000.0); bw.Write(4401000.0); bw.Write(500100.0); bw.Write(4400900.0);
                // Text: id 3, position 1, layer 2 (TOPONIMOS), followed by its box.
                bw.Write(3); bw.Write(1); bw.Write(2);
                bw.Write(500300.0); bw.Write(4400600.0); bw.Write(500400.0); bw.Write(4400650.0);
                // Angle 0, the label, and the anchor point, whose X of 500300 is what the test
                // reads back.
                bw.Write(0.0); bw.Write("Cerro Alto"); bw.Write(500300.0); bw.Write(4400600.0);
            }
            // The .ddm holds no SRID; the provider takes 25830 from this file in the same folder.
            SridFileSettings.WriteSRID(Path.Combine(dir, "global.dmsrid"), 25830);
            return ddm;
        }

        [Fact]
        public void DdmMapIsReadAsOneLayerPerProjectLayer()
        {
            // Services the test does not use are null; the stub file selector answers the prompt
            // for an attribute database.
            var provider = new DDMProvider(null, null, new DefaultNotificationComponent(), new GeoTrfFactory(), null, null, new NoFileSelected(), new WindsorDependencyResolver());
            provider.Url = new Uri(MakeMap());
            Assert.True(provider.Open());

            Assert.Equal(new[] { "RIOS", "TOPONIMOS" }, provider.Layers);
            Assert.Equal(GeometryType.Line, provider.GetMetadata("RIOS").EntityType);
            Assert.Equal(25830, provider.GetMetadata("RIOS").SRID);
            // Ordering by point count fixes the order: the two-point arc first, then the
            // three-point one.
            var arcs = provider.GetAllGeometries("RIOS", null).OrderBy(a => a.Shape.NumPoints).ToList();
            Assert.Equal(2, arcs.Count);
            Assert.Equal(new[] { 500000.0, 500100 }, ((DoubleLine)arcs[0].Shape).Select(p => p.X));
            Assert.Equal(new[] { 4400000.0, 4400200, 4400100 }, ((DoubleLine)arcs[1].Shape).Select(p => p.Y));

            LayerMetadata names = provider.GetMetadata("TOPONIMOS");
            Assert.Equal(GeometryType.Point, names.EntityType);
            var text = provider.GetAllGeometries("TOPONIMOS", null).Single();
            // The label is exposed as @Etiq, and the map code from the header as @IDM.
            Assert.Equal("Cerro Alto", names.GetValue(text.Attributes, "@Etiq"));
            Assert.Equal("0001", names.GetValue(text.Attributes, "@IDM"));
            Assert.Equal(500300, ((DoublePoint)text.Shape).X);
        }

        [Fact]
        public void SecondOpenOfTheSameMapKeepsItsLayers()
        {
            var provider = new DDMProvider(null, new Tests.DinaMap.RecordingLogger(), new DefaultNotificationComponent(), new GeoTrfFactory(), null, null, new NoFileSelected(), new WindsorDependencyResolver());
            provider.Url = new Uri(MakeMap());
            Assert.True(provider.Open());
            // A second Open on the same provider must leave two layers and two RIOS arcs, not add
            // a second copy of each.
            Assert.True(provider.Open());

            Assert.Equal(new[] { "RIOS", "TOPONIMOS" }, provider.Layers);
            Assert.Equal(2, provider.GetAllGeometries("RIOS", null).Count);
        }

        [Fact]
        public void AnAsynchronousOpenWithNoPathReportsFailure()
        {
            var provider = new DDMProvider(null, null, new DefaultNotificationComponent(), new GeoTrfFactory(), null, null, new NoFileSelected(), new WindsorDependencyResolver());
            bool? result = null;
            // The callback must have run by the time OpenAsync returns, because result is checked
            // right after; if it were still null, Assert.False would fail.
            provider.OpenAsync(null, state => result = state.Result);
            Assert.False(result);
        }
    }
}
