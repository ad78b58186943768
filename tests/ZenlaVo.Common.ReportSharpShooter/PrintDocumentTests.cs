/*
 * Tests the report print document and its drawing types. A two-page template is built in code and
 * saved to a temporary folder. The views test checks that canvases are found, including one nested
 * in a container, along with their configuration path resolved against the template folder, their
 * datum code and the results for an unknown view. Other tests check axis parsing under a comma
 * culture, the line converter's choice of type, and that a graph with a negative axis step
 * finishes painting.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NineRays.Basics.Drawing;
using NineRays.Reporting.DOM;
using NineRays.Reporting.Encoding;
using Xunit;
using ZenlaVo.Common.ReportSharpShooter;
using ZenlaVo.Common.Types.Geometry;

namespace Tests.ReportSharpShooter
{
    public class PrintDocumentTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "rss-" + Guid.NewGuid().ToString("N"));

        public PrintDocumentTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>Two pages; the second canvas sits inside a container.</summary>
        private string Template()
        {
            var doc = new Document { Name = "doc1" };
            var page1 = new Page { Name = "page1" };
            // The configuration path is relative and the datum is ETRS89.
            page1.Controls.Add(new Canvas { Name = "Plano", ViewConfig = "vistas/plano.dmcfg", Datum = Datum.ETRS89 });
            var page2 = new Page { Name = "page2" };
            var panel = new ContainerControl { Name = "Panel" };
            // This canvas sits inside a container rather than directly on the page, yet it is
            // still expected among the views.
            panel.Controls.Add(new Canvas { Name = "Situacion" });
            page2.Controls.Add(panel);
            doc.Pages.Add(page1);
            doc.Pages.Add(page2);
            string file = Path.Combine(dir, "plantilla.dmrst");
            TemplateSerializer.Save(doc, file);
            return file;
        }

        [Fact]
        public void Template_views_are_listed_with_their_configuration_and_datum()
        {
            string template = Template();
            using (var printDoc = new PrintDocument(null))
            {
                printDoc.AddPages(template);

                Assert.Equal(new[] { "Plano", "Situacion" }, printDoc.Views);
                // The relative path comes back resolved against the template's folder. Both sides
                // go through GetFullPath so they compare in the same form.
                Assert.Equal(Path.GetFullPath(Path.Combine(dir, "vistas/plano.dmcfg")), Path.GetFullPath(printDoc.ViewCfg("Plano")));
                // The ETRS89 datum is reported as code 4258.
                Assert.Equal(4258, printDoc.Datum("Plano"));
                // A view with no configuration gives an empty string. An unknown view gives datum
                // 0, but InsertView throws ApplicationException for it.
                Assert.Equal("", printDoc.ViewCfg("Situacion"));
                Assert.Equal(0, printDoc.Datum("NoExiste"));
                Assert.Throws<ApplicationException>(() => printDoc.InsertView("NoExiste", new BoxEntity(25830, 0, 0, 10, 10), null, 0));
            }
        }

        [Fact]
        public void Axis_text_is_read_with_the_invariant_culture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
            try
            {
                // The text is min;max;step, read with decimal points even under es-ES.
                var axis = new Axis("0.5;100;12.5");
                Assert.Equal(new[] { 0.5, 100, 12.5 }, new[] { axis.Min, axis.Max, axis.Step });
                // Two parts instead of three throw FormatException.
                Assert.Throws<FormatException>(() => new Axis("0;100"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Line_text_with_a_back_colour_gives_a_highlighted_line()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(HighlightedLine));

            // Three semicolon parts give a HighlightedLine and two give a plain Line. Converting
            // back gives the same text.
            var highlighted = (HighlightedLine)converter.ConvertFromInvariantString("2;Red;White");
            var line = converter.ConvertFromInvariantString("1.5;Blue");

            Assert.Equal(Color.White, highlighted.BackColor);
            Assert.IsType<Line>(line);
            Assert.Equal("2;Red;White", converter.ConvertToInvariantString(highlighted));
        }

        [Fact]
        public void A_graph_with_a_negative_step_is_painted_without_ticks()
        {
            var graph = new LineGraph();
            graph.InitNew();
            graph.AxisX = new Axis(0, 100, -10);
            using (var bitmap = new Bitmap(200, 100))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Painting runs on a task that is waited on for up to 10 s, so the test fails
                // rather than blocks if painting does not finish.
                var paint = Task.Run(() => graph.Paint(new PaintArguments(g, new VectorRect(0, 0, 100, 50), false)));
                Assert.True(paint.Wait(10000));
            }
        }
    }
}
