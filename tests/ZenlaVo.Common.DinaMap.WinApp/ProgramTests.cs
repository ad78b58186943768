/*
 * Each test builds the program's own container, points the program's name at a fresh temporary
 * folder, starts it and resolves the main form. It then drives one feature through commands, the
 * document or the forms. Application.DoEvents pumps the queued window messages so that windows,
 * layouts and paints settle before the assertions. The constructor's order matters: the name must
 * be set before Start and before LoadPreferences, since the folders are derived from it. Dispose
 * resets the static state the program leaves behind and deletes the folder, so each test starts
 * from the same ground.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.GuiConfiguration;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.WinApp;
using ZenlaVo.Common.DinaMap.WinApp.MdiCommands;
using ZenlaVo.Common.DinaMap.WinForms;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Document;
using ZenlaVo.Common.DinaMap.WinForms.Legend.Leyenda;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.DinanetWCF;
using ZenlaVo.Common.Vector.Sources;
using ZenlaVo.Common.Vector.Sources.Shape;
using ZenlaVo.Common.WinControls;
using Xunit;

namespace Tests.DinaMapWinApp
{
    /// <summary>
    /// The map program started as Program.Main starts it: its container read from the Windsor file
    /// beside the exe, the static services set, the preferences loaded and the main form resolved.
    /// </summary>
    public sealed class ProgramTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance, so parallel or repeated runs never share files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dinamap-app-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A new container per test instance, built as the program builds it, so no component
        /// carries over from another test.
        /// </summary>
        private readonly AppContainer container = Program.CreateContainer();
        private readonly IFormMain formMain;

        public ProgramTests()
        {
            // The preferences folder is ApplicationData combined with the program's name: an
            // absolute name keeps it inside the test folder.
            container.Resolve<IApp>().Name = dir;
            // Start runs before the preferences load and before the main form is resolved, in the
            // order the program uses.
            Program.Start(container);
            container.Resolve<IPreferencesManager>().LoadPreferences();
            formMain = container.Resolve<IFormMain>();
        }

        [Fact]
        public void TheContainerResolvesTheMainFormAndEveryCommandOfTheGuiFile()
        {
            // The gui file is read from the test's base folder, beside the assemblies, as the
            // program reads it beside the exe.
            Gui gui = Gui.Deserialize(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FormMain.GuiFileName));
            // Menus and toolbars often name the same command, so Distinct checks each class once.
            var classes = gui.MainMenu.Items.SelectMany(menu => Commands(menu.Items))
                .Concat(gui.Toolbars.SelectMany(toolbar => Commands(toolbar.Items))).Distinct().ToList();

            // The floor makes the test fail when the walk finds few commands, where the loop below
            // would pass with little checked.
            Assert.True(classes.Count > 100);
            // Type.GetType with throwOnError true fails the test on a class name that cannot be
            // loaded, rather than handing null to Resolve.
            foreach (string commandClass in classes)
                Assert.IsAssignableFrom<ICommand>(container.Resolve(Type.GetType(commandClass, true)));
            // The static instance must be the very form the container resolved.
            Assert.Same(formMain, FormMain.Instance);
            // Each top-level menu of the gui file becomes one item of the main menu strip.
            Assert.Equal(gui.MainMenu.Items.Count, formMain.MainForm.MainMenuStrip.Items.Count);
        }

        [Fact]
        public void ANewViewOpensAViewWindowThatTheLayoutsArrangeAndClosingItRemovesTheViewAndSelectsTheOther()
        {
            // The main form is shown, so the views open as real MDI children with sizes to
            // compare.
            formMain.MainForm.Show();
            var commandManager = container.Resolve<ICommandManager>();
            var document = container.Resolve<Document>();
            commandManager.ExecuteCommand(container.Resolve<CommandNewView>());
            commandManager.ExecuteCommand(container.Resolve<CommandNewView>());
            // Lets the windows opened by the two commands finish showing before they are counted.
            Application.DoEvents();

            Assert.Equal(2, formMain.Children.Length);
            commandManager.ExecuteCommand(container.Resolve<CommandWindowLayoutTileVertical>());
            // A vertical tile places the two windows side by side: the same height, but different
            // left edges.
            Assert.Equal(formMain.Children[0].Height, formMain.Children[1].Height);
            Assert.NotEqual(formMain.Children[0].Left, formMain.Children[1].Left);

            // Closing the active window must also remove its visualization, leaving one view that
            // the document selects.
            formMain.MainForm.ActiveMdiChild.Close();
            Application.DoEvents();
            Assert.Single(formMain.Children);
            Assert.Same(document.Visualizations.Single(), document.SelectedVisualization);
        }

        [Fact]
        public void ClosingTheActiveViewWithTheFocusInTheLegendSelectsTheViewLeftActive()
        {
            formMain.MainForm.Show();
            var commandManager = container.Resolve<ICommandManager>();
            var document = container.Resolve<Document>();
            // The legend is shown so that its tree view can take the focus.
            container.Resolve<ILayerConfigurator>().Show();
            // Three views, so that after the active one closes two remain and the selection has a
            // real choice to make.
            for (int i = 0; i < 3; i++)
                commandManager.ExecuteCommand(container.Resolve<CommandNewView>());
            Application.DoEvents();
            // As a click in the legend's tree: the focus leaves the views, and no view takes it back on the close.
            ((Form)container.Resolve<ILayerConfigurator>()).Controls.OfType<ControlLayerConfigurator>().Single().TreeView.Select();

            formMain.MainForm.ActiveMdiChild.Close();
            Application.DoEvents();

            Assert.Equal(2, formMain.Children.Length);
            // A view window's text is its visualization's ToString. The null-conditional makes a
            // missing selection fail the comparison instead of throwing.
            Assert.Equal(formMain.MainForm.ActiveMdiChild.Text, document.SelectedVisualization?.ToString());
        }

        [Fact]
        public void AViewSavedMaximizedIsTheMaximizedAndSelectedOneOnceTheProjectLoadsAndTheViewAfterItKeepsItsBounds()
        {
            formMain.MainForm.Show();
            var document = container.Resolve<Document>();
            var ambientSettings = new DocumentAmbientSettings();
            // Settings for three views, in the document's order, which the assertions index as 1
            // and 2.
            for (int i = 0; i < 3; i++)
                ambientSettings.Visualizations.Add(document.CreateVisualization().GetAmbientSettings());
            // View 1 is saved maximized. View 2 is saved normal with explicit bounds, which must
            // survive even though a sibling is maximized.
            ambientSettings.Visualizations[1].ViewerLayout = new VisualizationLayoutSettings { State = "Maximized" };
            ambientSettings.Visualizations[2].ViewerLayout = new VisualizationLayoutSettings { State = "Normal", X = 300, Y = 10, Width = 200, Height = 150 };
            string project = Path.Combine(dir, "tres.dmprj");
            document.SaveDocument(project);

            // The ambient settings are passed to the load apart from the project file, as a second
            // argument.
            document.LoadDocument(project, ambientSettings);
            Application.DoEvents();

            Assert.Equal(document.Visualizations[1].ToString(), formMain.Children.Single(view => view.WindowState == FormWindowState.Maximized).Text);
            Assert.Same(document.Visualizations[1], document.SelectedVisualization);
            // The expected rectangle is the saved layout: X 300, Y 10, width 200, height 150.
            Assert.Equal(new System.Drawing.Rectangle(300, 10, 200, 150), formMain.Children.Single(view => view.Text == document.Visualizations[2].ToString()).Bounds);
        }

        [Fact]
        public void AProjectLoadedWithNoSavedExtentShowsItsLayers()
        {
            formMain.MainForm.Show();
            var document = container.Resolve<Document>();
            document.SelectedVisualization = document.CreateVisualization();
            // Two squares 200 apart: 440000 to 440100 and 440200 to 440300 in x.
            AddSquareLayer(document, "norte", 440000);
            AddSquareLayer(document, "sur", 440200);
            string project = Path.Combine(dir, "dos.dmprj");
            document.SaveDocument(project);

            // With null ambient settings no extent is saved, so the view's extent has to come from
            // its layers.
            document.LoadDocument(project, null);
            Application.DoEvents();

            // A non-null extent shows that the load computed one from the layers.
            Assert.NotNull(document.Visualizations.Single().CurrentExtension);
        }

        [Fact]
        public void ANewViewDrawsTheLayersItTakesFromTheLastViewAsItOpens()
        {
            formMain.MainForm.Show();
            var document = container.Resolve<Document>();
            AddSquareLayer(document, "norte", 440000);
            document.SelectedVisualization = document.CreateVisualization();
            // The view holds exactly one vector layer, made visible so there is something to draw.
            document.SelectedVisualization.VectorLayers.Cast<VisualElement>().Single().Visible = true;

            // The new view's first refresh, before its layers arrive, clears its painter: that clear
            // must not drop the drawing of the layers, which the painter's thread may run after it.
            for (int i = 0; i < 3; i++)
            {
                container.Resolve<ICommandManager>().ExecuteCommand(container.Resolve<CommandNewView>());
                // Each new view becomes the selected one, so its painter is read here, right after
                // the command.
                var painter = (LayerPainter)document.SelectedVisualization.Painter;
                // Polls up to 100 times at 20 ms, about two seconds, pumping messages so the
                // painter's result can arrive. The loop stops early once a bitmap exists.
                for (int wait = 0; wait < 100 && painter.GetImageBitmap() == null; wait++)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.NotNull(painter.GetImageBitmap());
            }
        }

        [Fact]
        public void TheStatusBarIsClearOnceTheOperationsEndWhicheverThreadEndsThem()
        {
            formMain.MainForm.Show();
            var notification = container.Resolve<INotification>();
            // An operation begun on the UI thread stays open while another runs on a worker
            // thread.
            using (notification.Begin("Cargando proyecto"))
            {
                var reader = new Thread(() => notification.Begin("Leyendo capas").Dispose());
                reader.Start();
                // Join makes the worker's operation end before the outer one is disposed.
                reader.Join();
            }
            // Runs any status bar update the worker's end queued to the UI thread.
            Application.DoEvents();

            // Only visible items count, so a hidden item still holding the text passes.
            Assert.DoesNotContain(formMain.MainForm.Controls.OfType<StatusStrip>().Single().Items.Cast<ToolStripItem>(), item => item.Available && item.Text == "Cargando proyecto");
        }

        [Fact]
        public void TheProjectPropertiesPaneShowsTheNewProjectsPreferences()
        {
            // The properties pane is resolved as a Form and searched for its single PropertyGrid.
            var pane = (Form)container.Resolve<IProjectPreferencesEditor>();
            var document = container.Resolve<Document>();

            document.ClearDocument();

            // Same, not Equal: after ClearDocument the grid must show the new preferences object
            // itself.
            Assert.Same(document.ProjectPreferences, pane.Controls.OfType<PropertyGrid>().Single().SelectedObject);
        }

        [Fact]
        public void TheContainerListsEveryProviderUnderTheNamesTheDocumentAndTheDataSourcesResolve()
        {
            var vector = container.ResolveAll<IVectorProvider>();
            // Superset: every listed name must be registered, and further providers are allowed.
            Assert.Superset(new HashSet<string> { "Shape", "Temporal", "KML", "CroquisWKT", "DDM", "GpsServer", "KmlServer",
                "PostgreSQL", "PostgreSqlSchema", "CroquisServer", "Oracle", "DinanetWCF", "SqlServer", "Spatialite",
                "DinaNetCache" }, new HashSet<string>(vector.Select(p => p.Name)));
            foreach (IVectorProvider provider in vector)
            {
                // The result is not used: the call has to complete without throwing for each
                // provider.
                provider.GetProviderInfo();
                // The named registration is the provider's name plus "VectorProvider", so "Shape"
                // must resolve as "ShapeVectorProvider" to the same type.
                Assert.IsType(provider.GetType(), container.Resolve<IVectorProvider>(provider.Name + "VectorProvider"));
            }
            var raster = container.ResolveAll<IRasterProvider>();
            // Raster providers are matched exactly: these five names and no others, sorted.
            Assert.Equal(new[] { "EcwJp2", "ImageServer", "KmlGridServer", "KmlServer", "Wms" }, raster.Select(p => p.Name).OrderBy(n => n));
            foreach (IRasterProvider provider in raster)
                Assert.IsType(provider.GetType(), container.Resolve<IRasterProvider>(provider.Name + "RasterProvider"));
            var sources = container.ResolveAll<IDataSourceProvider>().Select(p => p.GetType()).ToList();
            // Ordinal sorting compares character codes, so "PostgreSQLDataSource" comes before
            // "PostgreSqlSchemaDataSource" because 'Q' precedes 'q'.
            Assert.Equal(new[] { "AccessDataSource", "InternalDataSource", "OracleDataSource", "PostgreSQLDataSource",
                "PostgreSqlSchemaDataSource", "SpatialiteDataSource", "SqlServerDataSource", "XmlDataSource" },
                sources.Select(t => t.Name).OrderBy(n => n, StringComparer.Ordinal));
            // Each source type must also resolve directly by its type.
            foreach (Type type in sources)
                Assert.IsType(type, container.Resolve(type));
        }

        [Fact]
        public void WithNoVersionCheckServiceTheStartRefusesDinaNetProjectFiles()
        {
            // The provider starts the hosting program that the registry names (Mono's own registry) before opening the .pcf.
            var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Sigpac\DinanetData.WcfService");
            // The previous value is kept so that the finally block can restore it.
            object hosting = key.GetValue("AppHosting");
            // /bin/true exits at once without doing anything, so no real hosting program runs.
            key.SetValue("AppHosting", "/bin/true");
            Program.CheckVersion(container);
            try
            {
                var provider = container.Resolve<IVectorProvider>("DinanetWCFVectorProvider");
                provider.Url = new Uri(Path.Combine(dir, "project.pcf"));
                // Open must throw, and the message must begin with the refusal text.
                Assert.StartsWith("Se ha deshabilitado", Assert.Throws<Exception>(() => provider.Open()).Message);
            }
            finally
            {
                // Sets the static flag back to true, so the refusal does not carry into later
                // tests in the process.
                DinanetWCFProvider.Allowed = true;
                // A value that did not exist before is deleted. Otherwise the old value is put
                // back.
                if (hosting == null)
                    key.DeleteValue("AppHosting");
                else
                    key.SetValue("AppHosting", hosting);
            }
        }

        /// <summary>A shapefile layer (UTM 30) holding one square of side 100 at x.</summary>
        private void AddSquareLayer(Document document, string name, double x)
        {
            // The provider registers its settings in the first container of the process only.
            if (!container.ResolveAll<IProviderSettings>().OfType<ShapeProviderSettings>().Any())
                container.AddComponent("ShapeProviderSettings", typeof(IProviderSettings), typeof(ShapeProviderSettings), Lifestyle.Transient);
            string shp = Path.Combine(dir, name + ".shp");
            // A polygon shapefile with one Int32 field, ID, set to 1 for the single shape.
            using (var writer = Shapefile.OpenWrite(shp, new ShapefileWriterOptions(ShapeType.Polygon, new DbfNumericInt32Field("ID"))))
            {
                // The ring runs clockwise and ends on its start point, as shapefile outer rings
                // do.
                writer.Geometry = new GeometryFactory().CreatePolygon(new[] { new Coordinate(x, 4470000), new Coordinate(x, 4470100), new Coordinate(x + 100, 4470100), new Coordinate(x + 100, 4470000), new Coordinate(x, 4470000) });
                writer.Fields[0].Value = 1;
                writer.Write();
            }
            // Writes the .prj beside the .shp with code 25830, UTM 30, so the layer's coordinate
            // system is known.
            PrjFile.WriteSRID(shp, 25830);
            var provider = container.Resolve<IVectorProvider>("ShapeVectorProvider");
            provider.Url = new Uri(shp);
            // The open must succeed before its single layer can be turned into a document layer.
            Assert.True(provider.Open());
            document.CreateVectorLayer(provider, provider.Layers.Single(), "", "", true);
        }

        /// <summary>
        /// Walks the items recursively. An item with no command class contributes only the commands
        /// of its buttons, at any depth.
        /// </summary>
        private static IEnumerable<string> Commands(IEnumerable<GuiItem> items)
        {
            foreach (GuiItem item in items)
            {
                if (!string.IsNullOrEmpty(item.CommandClass))
                    yield return item.CommandClass;
                foreach (string commandClass in Commands(item.Buttons))
                    yield return commandClass;
            }
        }

        public void Dispose()
        {
            // Set on the document before the main form is disposed, so the form closes with the
            // document already in its exiting state.
            container.Resolve<Document>().Exiting = true;
            formMain.MainForm.Dispose();
            // The static dock panel would otherwise point later tests at this disposed form.
            DockedForm.DefaultDockPanel = null;
            // Later tests must not show the program's error window.
            ExceptionHandler.Initialize(null, null);
            // Removes the folder and anything the tests saved in it, such as projects and
            // shapefiles.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }
    }
}
