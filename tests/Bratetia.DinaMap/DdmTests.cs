using System;
using System.IO;
using System.Linq;
using System.Text;
using Bratetia;
using Bratetia.DinaMap;
using Bratetia.Geometry;
using Xunit;

namespace Tests.BratetiaDinaMap
{
    public class DdmTests : IDisposable
    {
        private const short Zone = 33;
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ddm");

        public void Dispose()
        {
            File.Delete(path);
        }

        private static void WriteArc(BinaryWriter w, int id, params double[] xy)
        {
            w.Write(id); w.Write(0); w.Write(0);
            w.Write(xy.Length / 2);
            foreach (double v in xy) w.Write(v);
        }

        /// <summary>
        /// A map (version 1.0 project) with one area of the feature RECINTOS: a 1000 m square
        /// (UTM 33N) made of two arcs, the second one reversed, with a 200 m island and a label.
        /// </summary>
        private void WriteDdm()
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(301000.0); w.Write(4641000.0); w.Write(300000.0); w.Write(4640000.0);
                w.Write("IDM-7"); w.Write("1");
                // project
                w.Write("DINAMAP:1.0"); w.Write("PRY-A"); w.Write(1.0); w.Write("NAME"); w.Write(0); w.Write(0);
                for (int i = 0; i < 4; i++) w.Write("");
                w.Write(1); w.Write(5); w.Write("CAPA");
                for (int i = 0; i < 14; i++) w.Write(0);
                w.Write(new byte[8]); w.Write("");
                w.Write(1); w.Write(3); w.Write(0); w.Write("RECINTOS"); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                w.Write(1); w.Write(3); w.Write(5);
                // counts (+1): arcs, texts, islands, areas
                w.Write(4); w.Write(2); w.Write(2); w.Write(2);
                WriteArc(w, 1, 300000, 4640000, 300000, 4641000, 301000, 4641000);
                WriteArc(w, 2, 300000, 4640000, 301000, 4640000, 301000, 4641000);
                WriteArc(w, 3, 300400, 4640400, 300600, 4640400, 300600, 4640600, 300400, 4640600, 300400, 4640400);
                // text on layer 5
                w.Write(1); w.Write(0); w.Write(5);
                w.Write(300500.0); w.Write(4640800.0); w.Write(0.0); w.Write(0.0);
                w.Write(0.0);
                byte[] text = Encoding.ASCII.GetBytes("PARCELA 1");
                w.Write((byte)text.Length); w.Write(text);
                w.Write(300500.0); w.Write(4640800.0);
                // island: arc 3
                w.Write(0); w.Write(0); w.Write(0); w.Write(1); w.Write(0); w.Write(3); w.Write(0);
                // area 1 of feature 3: arc 1, arc 2 reversed; label 1; island 1
                w.Write(1); w.Write(0); w.Write(3);
                w.Write(2); w.Write(0); w.Write(1); w.Write(1); w.Write(2);
                w.Write(0); w.Write(1); w.Write(1);
                w.Write(1); w.Write(1);
            }
        }

        [Fact]
        public void DdmFileWrittenIsReadBack()
        {
            WriteDdm();
            DDMReader reader = new DDMReader();

            reader.ReadDDM(path, Zone);

            Assert.Equal("IDM-7", reader.Idm);
            Assert.Equal(GType.Area, reader.PryDDM.FeaturesNameTopo["RECINTOS"]);
            Assert.Equal(3, reader.Arcs.Length);
            DdmArea area = Assert.Single(reader.Areas);
            Assert.Equal(3, area.IdTema);
            Assert.Equal(2, area.Count);
            Assert.Equal(5, area[0].Count);
            Assert.Equal(1000000 - 40000, area.Surface, 0);
            Assert.Equal("PARCELA 1", area.Label.Text);
            Assert.Contains(3, area.Label.IdTema.Cast<int>());
        }

        [Fact]
        public void MapIsReadOnlyWithItsOwnProject()
        {
            WriteDdm();
            DDMReader first = new DDMReader();
            first.ReadDDM(path, Zone);

            new DDMReader().ReadDDM(path, first.PryDDM, Zone);
            Exception e = Assert.Throws<Exception>(() => new DDMReader().ReadDDM(path, new PryReader(), Zone));
            Assert.Contains("PRY_NO_COMPAT", e.Message);
        }

        private class LogObserver : Observer
        {
            public string Last;
            public override void Update(ObserverSubject subject)
            {
                Last = ((DDMWriter)subject).LogItem;
            }
        }

        [Fact]
        public void WriterTellsItsObserversAndRejectsAnUnknownFeature()
        {
            WriteDdm();
            DDMReader reader = new DDMReader();
            reader.ReadDDM(path, Zone);
            DDMWriter writer = new DDMWriter();
            LogObserver log = new LogObserver();
            writer.Attach(log);

            Exception e = Assert.Throws<ArgumentException>(() => writer.WriteDdm(reader, "db.udl", "CAMINOS", "VISTA"));

            Assert.Equal("Procesando Mapa: IDM = IDM-7, IDM1 = 1", log.Last);
            Assert.Contains("WRONG_FEATURE_NAME", e.Message);
        }
    }
}
