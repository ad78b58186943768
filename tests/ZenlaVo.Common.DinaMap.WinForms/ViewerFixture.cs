/*
 * Builds a shown WinForms harness around MapFixture. The constructor resolves the Framework from
 * the fixture's container and plugs in a data source manager that holds nothing, a recording
 * status sink and a command manager, then shows a fixed-size form with a fill-docked panel.
 * ShowView must come after construction: it creates a visualization, selects it, wraps it in a
 * LayerViewer on the panel, and only then sets the extension. WaitForColor then polls the
 * painter's bitmap while pumping messages, and Dispose releases viewer, form and map in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Tests.DinaMap;
using ZenlaVo.Common.DinaMap;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.LayerReaders;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace Tests.DinaMapWinForms
{
    /// <summary>
    /// The map core of <see cref="MapFixture"/> with a shown form whose canvas gets a
    /// <see cref="LayerViewer"/>, joined as the program's main form joins them.
    /// </summary>
    public sealed class ViewerFixture : IDisposable
    {
        public readonly MapFixture Map = new MapFixture();
        /// <summary>
        /// A fixed 400 x 300 client area at the screen origin gives every run the same canvas size
        /// for pixel checks.
        /// </summary>
        public readonly Form Form = new Form { ClientSize = new Size(400, 300), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
        public readonly Panel Canvas = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
        public readonly StatusMessages Status = new StatusMessages();
        public readonly TestCommandManager Commands;
        public readonly Framework Framework;
        public LayerViewer Viewer;

        public ViewerFixture()
        {
            // The cast requires the container's IFramework registration to be the concrete
            // Framework; any other type throws InvalidCastException here.
            Framework = (Framework)Map.Resolve<IFramework>();
            Framework.DataSourceManager = new NoDataSources();
            Framework.StatusMessage = Status;
            // Reads Framework.DataSourceManager, so it must stay after the assignment above or the
            // command manager would get the previous value.
            Commands = new TestCommandManager(Map.Document, Framework.DataSourceManager, Status);
            Framework.CommandManager = Commands;
            Form.Controls.Add(Canvas);
            // Showing the form and pumping pending messages once lets layout and painting run
            // before any viewer is attached.
            Form.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// A viewer on the canvas for the document's first view, zoomed to the extension.
        /// </summary>
        public LayerViewer ShowView(DoubleBox extension)
        {
            var view = Map.Document.CreateVisualization();
            Map.Document.SelectedVisualization = view;
            // Requires the constructor to have run, since it takes Commands, Framework and the
            // panel; the viewer is stored before the command manager gets it.
            Viewer = new LayerViewer(Commands, Framework, Canvas, view, Map.Resolve<ILayerReaderManager>());
            Commands.LayerViewer = Viewer;
            // The extension is set last, after the viewer exists and the command manager knows it.
            view.CurrentExtension = new BoxEntity(MapFixture.Srid, extension);
            return Viewer;
        }

        /// <summary>
        /// Pumps the message loop until the painter's picture shows the colour at the point.
        /// </summary>
        public bool WaitForColor(Point point, Color color)
        {
            // Gives up after 10 seconds, checking roughly every 20 ms, and returns false instead
            // of throwing so the caller decides how to fail.
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                // Needs ShowView first, or Viewer is null, and needs the painter to be a
                // LayerPainter for the cast. A null bitmap means nothing is painted yet and the
                // loop goes on. Each bitmap is disposed after its check. Colours are compared by
                // ARGB value, so a named colour matches an equal unnamed one.
                using (var bitmap = ((LayerPainter)Viewer.Painter).GetImageBitmap())
                    if (bitmap != null && bitmap.GetPixel(point.X, point.Y).ToArgb() == color.ToArgb())
                        return true;
                System.Threading.Thread.Sleep(20);
            }
            return false;
        }

        public void Dispose()
        {
            // Viewer stays null when ShowView was never called.
            if (Viewer != null)
                Viewer.Dispose();
            Form.Dispose();
            Map.Dispose();
        }
    }

    public class TestCommandManager : CommandManagerUI
    {
        public TestCommandManager(Document document, IDataSourceManager dataSourceManager, IStatusMessage statusMessage)
            : base(document, dataSourceManager, statusMessage)
        {
        }
    }

    public class StatusMessages : IStatusMessage
    {
        /// <summary>
        /// Every message is kept in arrival order for tests to inspect.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        public void SendMessage(string msg) { Messages.Add(msg); }
    }

    /// <summary>
    /// A data source manager with no data sources, in place of the program's (ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources).
    /// </summary>
    public class NoDataSources : IDataSourceManager
    {
        /// <summary>
        /// Events start with empty delegates so they can be raised without a null check.
        /// </summary>
        public event Action DataSourcesChanged = delegate { };
        public event Action<string> QueryChanged = delegate { };
        /// <summary>
        /// Every member reports nothing: empty lists, null sources and queries, false results, and
        /// no-op loads and updates.
        /// </summary>
        public List<DataSource> GetDataSources() { return new List<DataSource>(); }
        public DataSource GetDataSource(string fileName) { return null; }
        public bool DataSourceIsEnabled(DataSource source) { return false; }
        public bool EnableDataSource(DataSource source, bool enabled) { return false; }
        public void LoadDocumentDataSources() { }
        public DataSource LoadDataSource(string file, bool enabled = true, bool notify = true) { return null; }
        public bool UnloadDataSource(DataSource source, bool notify) { return false; }
        public bool SaveDataSource(DataSource source, bool notifyDataSourcesChanged) { return false; }
        public IDataSourceQuery GetQuery(VectorLayer layer, bool create) { return null; }
        public IDataSourceQuery GetQuery(TableLayer table, bool create) { return null; }
        public IDataSourceQuery GetExternalQuery(string layerName) { return null; }
        public void ConfigureQuery(IDataSourceQuery query, bool supportRelatedLayer) { }
        public void UpdateQuery(IDataSourceQuery query) { }
    }
}
