using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using Bratetia;
using ZenlaVo.Common.Types.Globalization;
using Xunit;

namespace Tests.DrawingToolsTests
{
    public class DrawingToolsTests
    {
        [Fact]
        public void PackedToolsComeBackAndGiveTheirPenAndBrush()
        {
            DrawingTools dt = new DrawingTools(GType.Polygon);
            dt.LineTool.Color = Color.Red;
            dt.LineTool.Width = 3;
            dt.LineTool.Style = DashStyle.Custom;
            dt.LineTool.DashPattern = new float[] { 4, 2 };
            dt.BrushTool.Style = BrushType.HATCH;
            dt.MaxArea = 500;

            DrawingTools copy = DrawingTools.UnPack(dt.Pack());

            Assert.True(copy.Visible && copy.LineTool.Visible && !copy.SymbolTool.Visible);
            Assert.Equal(500, copy.MaxArea);
            using (Pen pen = copy.GetPen(null))
            {
                Assert.Equal(Color.Red.ToArgb(), pen.Color.ToArgb());
                Assert.Equal(3, pen.Width);
                Assert.Equal(new float[] { 4, 2 }, pen.DashPattern);
            }
            using (Brush brush = copy.Brush)
                Assert.IsType<HatchBrush>(brush);
        }

        private class DictionaryTranslator : Dictionary<string, string>, ITranslator
        {
            public string Translate(string key) { string t; return TryGetValue(key, out t) ? t : key; }
            public void Translate(object obj) { }
            public void AddNewEntry(string key) { }
            public bool AddNoFound { get; set; }
            public bool Generating { get; set; }
            public bool NewEntries { get { return false; } }
            public string GetDictionaryFile() { return null; }
            public void LoadDictionary() { }
            public void SaveDictionary() { }
            public void SaveDictionary(Stream stream) { }
        }

        [Fact]
        public void PropertyGridShowsTheToolTextsTranslated()
        {
            Translator.Initialize(new DictionaryTranslator
            {
                { "1.1 - Estilo Seleccionado", "1.1 - Selected style" },
                { "2 - Estilos", "2 - Styles" },
            });
            try
            {
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(new BrushTool());
                Assert.Equal("1.1 - Selected style", props["Style"].DisplayName);
                Assert.Equal("1 - General", props["Style"].Category);
                Assert.Equal("2 - Styles", props["BrushHatch"].Category);
                Assert.Equal("Estilo de relleno Rallado", props["BrushHatch"].Description);
            }
            finally
            {
                Translator.Initialize(null);
            }
        }
    }
}
