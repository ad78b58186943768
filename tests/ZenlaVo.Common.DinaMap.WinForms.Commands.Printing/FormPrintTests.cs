/*
 * Tests the printing path: how MapPainter picks a print area from a scale step, how it draws a
 * half-transparent raster tile, and FormPrint making a one-page PDF from the template written by
 * Template. The nested CommandManager and Status implement the command manager and status
 * interfaces with no redraw and no messages. OneTile answers every image request with one red 10 x
 * 10 picture. The PDF test registers the command manager, data source manager and painter in the
 * fixture's container, so the framework and the print document factory resolve them from there.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NineRays.Basics.Drawing;
using NineRays.Reporting.DOM;
using NineRays.Reporting.Encoding;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Tests.DinaMap;
using Tests.RasterSources;
using Xunit;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Printing;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Printing;
using ZenlaVo.Common.ReportSharpShooter;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ReportTextBox = NineRays.Reporting.DOM.TextBox;

namespace Tests.Printing
{
    public class FormPrintTests
    {
        private class CommandManager : CommandManagerBase
        {
            public CommandManager(ZenlaVo.Common.DinaMap.DocumentModel.Document document) : base(document, new DefaultDataSourceManager(), new Status()) { }
            /// <summary>
            /// Printing draws its own images, so there is no current bitmap to redraw.
            /// </summary>
            public override void RedrawCurrentBitmap() { }
        }

        private class Status : IStatusMessage
        {
            public void SendMessage(string msg) { }
        }

        /// <summary>A raster source of one red tile of 10 x 10 pixels covering the whole box asked for,
        /// given as the tile's box or, with no box, as the whole view.</summary>
        private class OneTile : IRasterProvider
        {
            /// <summary>
            /// When true, the returned image has no box, and the painter has to place it over the
            /// whole view.
            /// </summary>
            public bool NoBox { get; set; }
            public Uri Url { get; set; }
            public int ID { get; set; }
            public string[] Layers { get { return new[] { "Teselas" }; } }
            public string Name { get { return "OneTile"; } }
            public string DisplayName { get { return Name; } }
            public bool Tiled { get { return false; } }
            public bool Open() { return true; }
            public void OpenAsync(object userData, OpenAsyncCallback callback) { }
            public void CancelRequest() { }
            public void UnloadProvider() { }
            public RasterProviderInfo GetProviderInfo() { return null; }
            public void StoreSettings(RasterProviderProperties providerProperties) { }
            public void LoadSettings(RasterProviderProperties providerProperties) { }
            public bool ConfigureOpen() { return true; }
            public void RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight, Action<RasterData> callback) { }
            public RasterData[] RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight)
            {
                // The tile is given the asked-for box, so however small the picture is, it covers
                // all of it.
                return new[] { new RasterData(layerName, userData, LocalHttpServer.Png(10, 10, Color.Red).Item2, NoBox ? null : extension) };
            }
            public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid, int viewWidth, int viewHeight) { return new TileData[0]; }
            public RasterData RequestTile(TileData tileData, object userData) { return null; }
            public object RequestTile(TileData tileData, object userData, Action<RasterData> callback) { return null; }
            /// <summary>
            /// The same 800 x 600 box the tests use for their views.
            /// </summary>
            public DoubleBox GetExtension(string layerName, int srid) { return new DoubleBox(0, 0, 800, 600); }
        }

        /// <summary>An A4 template: a title, a map canvas with a 4 x 4 coordinate grid and its scale.</summary>
        public static string Template(string dir)
        {
            // K converts millimetres to the report's units, so every size below is in millimetres.
            float k = Unit.Millimeter.K;
            var page = new Page { Name = "page1" };
            var title = new ReportTextBox { Name = "Titulo", Text = "Parcelas", Location = new PointF(20 * k, 10 * k), Size = new SizeF(170 * k, 15 * k) };
            title.TextFormat.Font = new Font("Arial", 18f, FontStyle.Bold);
            page.Controls.Add(title);
            // 170 x 200 mm, the size the area test uses; GridMaxDiv allows at most 4 grid
            // divisions on each axis.
            var canvas = new Canvas
            {
                Name = "Mapa", Location = new PointF(20 * k, 35 * k), Size = new SizeF(170 * k, 200 * k),
                GridFont = new Font("Arial", 7f), GridMaxDiv = new Point(4, 4), GridLine = new HighlightedLine(1, Color.Gray, Color.White)
            };
            page.Controls.Add(canvas);
            // The scale is tied to the canvas by its name, which must match "Mapa".
            page.Controls.Add(new Scale { Name = "Escala", Canvas = "Mapa", Location = new PointF(20 * k, 245 * k), Size = new SizeF(80 * k, 10 * k) });
            var doc = new NineRays.Reporting.DOM.Document { Name = "plano" };
            doc.Pages.Add(page);
            string file = Path.Combine(dir, "plano.dmrst");
            // The file is saved in the fixture's folder; FormPrint.SetTemplate reads it.
            TemplateSerializer.Save(doc, file);
            return file;
        }

        private static T Field<T>(object form, string name)
        {
            // Looks only in the form's own type, with no walk up the base types, so each named
            // field must be declared on FormPrint.
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Fact]
        public void A_scale_step_gives_an_area_around_the_view_at_that_scale()
        {
            using (var map = new MapFixture())
            {
                map.CreateView(new DoubleBox(0, 0, 800, 600));
                var painter = new MapPainter(map.Resolve<IFramework>());
                // A 170 x 200 mm canvas for 300 x 200 m at steps of 1:5000 needs 1:5000: 850 x 1000 m.
                BoxEntity area = painter.CalculateArea(0, new BoxEntity(MapFixture.Srid, 100, 100, 400, 300), new IntBox(0, 0, 170, 200), 0, 5000, 0);
                // The view box is centred on (250, 200). At 1:5000, 170 mm covers 850 m and 200 mm
                // covers 1000 m, so x runs from 250 - 425 to 250 + 425 (-175 to 675) and y from
                // 200 - 500 to 200 + 500 (-300 to 700).
                Assert.Equal(new BoxEntity(MapFixture.Srid, -175, -300, 675, 700), area);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void A_half_transparent_tile_is_printed_over_its_whole_box(bool noBox)
        {
            using (var map = new MapFixture())
            {
                var raster = map.Document.CreateRasterLayer(new OneTile { NoBox = noBox }, "Teselas", "");
                var view = map.CreateView(new DoubleBox(0, 0, 800, 600));
                VisualRasterLayer visual = view.SearchRasterLayer(raster);
                // 50 percent, so the red should come out at about half of full alpha, near 128.
                visual.Opacity = 50;
                var painter = new MapPainter(map.Resolve<IFramework>());
                painter.SetVisualization(null);

                // 80 x 60 pixels for 800 x 600 map units, 10 units per pixel. Pixel (70, 50) is
                // far from the tile's own 10 x 10 pixels, so it is red only if the tile was
                // stretched over the box.
                using (var image = (Bitmap)painter.GetImage(80, 60, new BoxEntity(MapFixture.Srid, 0, 0, 800, 600), visual))
                {
                    Color corner = image.GetPixel(70, 50);
                    // Red at half opacity, far from the tile's top left corner.
                    Assert.True(corner.R > 200 && corner.G == 0 && corner.B == 0 && corner.A > 100 && corner.A < 155, corner.ToString());
                }
            }
        }

        [Fact]
        public void The_current_view_is_printed_to_a_pdf_with_its_map_and_grid()
        {
            using (var map = new MapFixture())
            {
                map.CreateSquaresLayer("Parcelas", new DoublePoint(100, 100), new DoublePoint(400, 300));
                map.CreateView(new DoubleBox(0, 0, 800, 600));
                // Registered as the program's container does; the framework gets them as properties.
                map.Container.AddComponentInstance(typeof(ICommandManager), typeof(CommandManager), new CommandManager(map.Document));
                map.Container.AddComponent(typeof(IDataSourceManager), typeof(DefaultDataSourceManager), Lifestyle.Singleton);
                // Transient, so each print job gets a painter of its own.
                map.Container.AddComponent(typeof(IMapPainter), typeof(MapPainter), Lifestyle.Transient);
                var framework = map.Resolve<IFramework>();
                var factory = new PrintDocumentFactory(map.Container);

                using (var form = new FormPrint(framework, factory))
                {
                    form.SetTemplate(Template(map.Dir));
                    // Setting the template draws its preview into the form's picture box.
                    Assert.NotNull(Field<PictureBox>(form, "pictureBox").Image);

                    // Runs the same path as the user's menu choice.
                    Field<ToolStripMenuItem>(form, "btnPrintCurrentView").PerformClick();

                    // Read before the form is disposed: disposing it deletes the temporary PDFs.
                    string[] pdfs = Directory.GetFiles(factory.TempDirectory, "*.pdf");
                    // On failure, the message lists what the logger recorded.
                    Assert.True(pdfs.Length == 1, string.Join("\n", map.Logger.Messages));
                    // Import mode only reads the file, which is enough to count pages and
                    // resources.
                    PdfDocument pdf = PdfReader.Open(pdfs[0], PdfDocumentOpenMode.Import);
                    Assert.Equal(1, pdf.PageCount);
                    PdfDictionary resources = pdf.Pages[0].Elements.GetDictionary("/Resources");
                    // The template page as one image, the map tiles over it, and the grid labels' font.
                    Assert.True(resources.Elements.GetDictionary("/XObject").Elements.Count >= 2);
                    Assert.NotNull(resources.Elements.GetDictionary("/Font"));
                }
            }
        }
    }
}
