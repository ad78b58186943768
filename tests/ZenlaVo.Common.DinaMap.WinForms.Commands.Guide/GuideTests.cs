/*
 * Tests the guide layer end to end. Each test writes a schema and a declaration file into its own
 * temporary folder and opens the file as the guide layer through the vector file opener. It then
 * works the grid, the canvas and the guide commands as a user would, and checks the layer's store,
 * the grid and the saved file. Session gives a fixture whose data source manager always links the
 * guide table to the parent layer built by Recintos, through NUM_PARCELA. The constructor creates
 * the folder and Dispose deletes it with its contents, so no test sees another's files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Tests.DinaMap;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Guide;
using ZenlaVo.Common.DinaMap.WinForms.Commands.View;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.Sources.Store;
using Xunit;

namespace Tests.Commands
{
    public class GuideTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) gives each test instance a folder of
        /// its own.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "guide-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Written as Declaracion.xsd beside the declaration. CULTIVO may only take OV, TA or VI,
        /// so the value XX entered in the first test breaks the restriction. NUM_PARCELA is the int
        /// column that is linked to the parent layer.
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
            <xs:element name=""DN_SURFACE"" type=""xs:double"" minOccurs=""0""/>
            <xs:element name=""CULTIVO"" minOccurs=""0""><xs:simpleType><xs:restriction base=""xs:string""><xs:enumeration value=""OV""/><xs:enumeration value=""TA""/><xs:enumeration value=""VI""/></xs:restriction></xs:simpleType></xs:element>
          </xs:sequence></xs:complexType>
        </xs:element>
      </xs:choice>
    </xs:complexType>
  </xs:element>
</xs:schema>";

        /// <summary>
        /// Metadata only, with no LINEA_DECLARACION, so the layer starts empty and Single() later
        /// finds just the line the test adds.
        /// </summary>
        private const string EmptyDeclaration = @"<?xml version=""1.0"" encoding=""ISO-8859-1""?>
<DECLARACION><METADATA><VERSION>1.00</VERSION><SRID>25830</SRID></METADATA></DECLARACION>";

        private const string TwoLines = @"<?xml version=""1.0"" encoding=""ISO-8859-1""?>
<DECLARACION><METADATA><VERSION>1.00</VERSION><SRID>25830</SRID></METADATA>
<LINEA_DECLARACION><WKT>POLYGON ((0 0, 0 100, 100 100, 100 0, 0 0))</WKT><NUM_PARCELA>1</NUM_PARCELA><DN_SURFACE>1</DN_SURFACE></LINEA_DECLARACION>
<LINEA_DECLARACION><WKT>POLYGON ((200 0, 200 50, 250 50, 250 0, 200 0))</WKT><NUM_PARCELA>2</NUM_PARCELA><DN_SURFACE>1</DN_SURFACE></LINEA_DECLARACION></DECLARACION>";

        /// <summary>What the user picks in the data source editor: the parent layer and its key.</summary>
        private class ParentLayerEditor : IDataSourceTableEditor
        {
            /// <summary>
            /// supportRelatedLayer is not read. The table always gets the parent layer Recintos,
            /// keyed on NUM_PARCELA on both sides, and the edit is always accepted.
            /// </summary>
            public bool Edit(DataSourceTable table, bool supportRelatedLayer)
            {
                table.ParentLayer = new DataSourceRelatedLayer { LayerName = "Recintos" };
                table.ParentLayer.Columns.Add(new DataSourceRelatedLayerColumn { Name = "NUM_PARCELA", LayerAttributeName = "NUM_PARCELA" });
                return true;
            }
        }

        public GuideTests()
        {
            // The schema and declaration files are written here before each test opens them.
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Recursive, because the tests leave the schema, the declaration and the saved project
            // in the folder.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The command fixture with the program's data source manager, guide layer manager and
        /// vector file opener.
        /// </summary>
        private static CommandFixture Session(out CommandOpenVectorFile open)
        {
            var f = new CommandFixture();
            // Transient, so each resolve returns a new InternalDataSource.
            f.Map.Container.AddComponent(typeof(InternalDataSource), Lifestyle.Transient);
            // ParentLayerEditor is passed as the table editor, so every table this manager edits
            // gets the Recintos link.
            f.Viewer.Framework.DataSourceManager = new DataSourceManager(f.Map.Document, f.Map.Logger, f.Map.Container, new ParentLayerEditor(), null, new DefaultXmlSigning());
            f.Map.Container.AddComponent(typeof(IGuideLayerManager), typeof(GuideLayerManager), Lifestyle.Singleton);
            // Resolving right after registering builds the singleton manager now, before any guide
            // layer is added.
            f.Map.Resolve<IGuideLayerManager>();
            // Only the framework is passed. The tests call nothing on the opener but
            // AddGuideLayer.
            open = new CommandOpenVectorFile(f.Viewer.Framework, null, null, null, null, null);
            return f;
        }

        /// <summary>A parent polygon layer with one square of side 100 whose NUM_PARCELA is 7.</summary>
        private static VectorLayer Recintos(MapFixture map)
        {
            // The provider is looked up by its registered name.
            var provider = map.Container.Resolve<IVectorProvider>("TemporalVectorProvider");
            var metadata = new LayerMetadata { InternalName = "Recintos", LayerName = "Recintos", EntityType = GeometryType.Polygon, SRID = MapFixture.Srid };
            // Its int NUM_PARCELA is the attribute that ParentLayerEditor links to the guide's
            // NUM_PARCELA.
            metadata.AddAtributeInfo(new AttributeInfo { Name = "NUM_PARCELA", TypeFullName = typeof(int).FullName });
            provider.CreateLayer(metadata);
            var layer = map.Document.CreateVectorLayer(provider, "Recintos", "", "", true);
            var geo = new GeometryEditOperations();
            // The value array follows the attribute order, so the only attribute, NUM_PARCELA,
            // gets 7.
            map.Resolve<GeometryEdit>().CreateGeometry(geo, layer, new DoublePolygon(MapFixture.Srid, new DoubleBox(0, 0, 100, 100)), new object[] { 7 });
            // The queued operations are applied inside one undo step, which ends when the using
            // block disposes it.
            using (map.Resolve<IUndoRedoManager>().NewEditStep("Recintos"))
                layer.PerformEditOperations(geo, map.Resolve<INotification>());
            return layer;
        }

        private static void MoveTo(CommandFixture f, double x, double y)
        {
            // Map to pixel, as in CommandFixture.Click. OnMouseMove is protected, so it is called
            // by reflection, with no button and no clicks, as a bare move.
            IntPoint p = f.Map.Document.SelectedVisualization.Trf.VectorToViewer(new DoublePoint(MapFixture.Srid, x, y), MapFixture.Srid);
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(f.Viewer.Canvas, new object[] { new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0) });
        }

        [Fact]
        public void AGridEditEndedWithEnterMovesToTheNextLineAndShowsTheNewSurface()
        {
            string file = Path.Combine(dir, "declaracion.xml");
            File.WriteAllText(Path.Combine(dir, "Declaracion.xsd"), Schema);
            File.WriteAllText(file, TwoLines);

            CommandOpenVectorFile open;
            using (var f = Session(out open))
            {
                open.AddGuideLayer(file);
                // Single() also asserts that the data viewer holds exactly one grid.
                var grid = CommandFixture.Descendants((Control)f.Map.Resolve<IGuideLayerManager>().DataViewer).OfType<DataGridView>().Single();
                // Columns are found by their header caption, so a change in column order does not
                // break the test.
                Func<string, int> column = caption => grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == caption).Index;
                Action<string, string> enter = (caption, text) =>
                {
                    grid.CurrentCell = grid.Rows[0].Cells[column(caption)];
                    grid.BeginEdit(true);
                    // The text goes into the editing control, as typing would, and not into the
                    // cell's value.
                    grid.EditingControl.Text = text;
                    // Enter as the grid's editing box hands it on: the edit ends and the next line is entered.
                    typeof(DataGridView).GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { Keys.Enter });
                    // Lets the messages queued by the edit and the move to the next row run before
                    // the asserts.
                    Application.DoEvents();
                };
                enter("NUM_PARCELA", "8");

                // Row 1 means Enter moved the current cell down from row 0.
                Assert.Equal(1, grid.CurrentCell.RowIndex);
                Assert.Equal("8", Convert.ToString(grid.Rows[0].Cells[column("NUM_PARCELA")].Value));
                // The surface read from the file (1) is worked out again from the square of side 100.
                Assert.True(Convert.ToDouble(grid.Rows[0].Cells[column("DN_SURFACE")].Value) > 9000);

                // A second edit of that line, refused by the schema, leaves the store and the saved file as the first made them.
                Exception refused = null;
                // With a handler attached, an exception thrown on the UI thread goes to
                // Application.ThreadException, so it is kept here and the test can check it.
                ThreadExceptionEventHandler handler = (s, e) => refused = e.Exception;
                Application.ThreadException += handler;
                try
                {
                    enter("CULTIVO", "XX");
                }
                finally
                {
                    // Detached in finally so that later tests get the default handling even if the
                    // edit throws.
                    Application.ThreadException -= handler;
                }
                // The expected text is the store's restriction message, filled with the column and
                // table names.
                Assert.Equal(string.Format(GeometryStore.MSG_RestrictionValue, "CULTIVO", "LINEA_DECLARACION"), refused.Message);
                var guide = f.Map.Document.GuideLayer;
                // Looking the line up by 8 also proves that the first edit is still in the store.
                var line = guide.GetAllGeometries(MapFixture.Srid).Single(l => Convert.ToInt32(guide.Metadata.GetValue(l, "NUM_PARCELA")) == 8);
                Assert.NotEqual("XX", Convert.ToString(guide.Metadata.GetValue(line, "CULTIVO")));
                // Saving writes the store back to the declaration, which must still hold no XX.
                f.Run(f.Command<CommandGuideSave>());
                Assert.DoesNotContain("XX", File.ReadAllText(file));
            }
        }

        [Fact]
        public void ADeletedGuideLineIsGoneFromTheSelectionAndTheCommands()
        {
            string file = Path.Combine(dir, "declaracion.xml");
            File.WriteAllText(Path.Combine(dir, "Declaracion.xsd"), Schema);
            File.WriteAllText(file, TwoLines);

            CommandOpenVectorFile open;
            using (var f = Session(out open))
            {
                // Configuring attributes needs a saved project.
                f.Map.Document.SaveDocument(Path.Combine(dir, "proyecto.dmp"));
                // The commands are resolved before the layers exist, so their Enabled values below
                // follow the later selection.
                var configure = f.Command<CommandGuideConfigure>();
                var delete = f.Command<CommandGuideDeleteLine>();
                var selectParent = f.Command<CommandGuideSelectParent>();
                Recintos(f.Map);
                f.Viewer.ShowView(new DoubleBox(-50, -50, 300, 150));
                var manager = f.Map.Resolve<IGuideLayerManager>();
                open.AddGuideLayer(file);
                // Links the guide layer to Recintos, the parent the delete and select-parent
                // commands work with.
                f.Run(configure);
                var guide = f.Map.Document.GuideLayer;
                var line = guide.GetAllGeometries(MapFixture.Srid).Single(l => Convert.ToInt32(guide.Metadata.GetValue(l, "NUM_PARCELA")) == 2);
                manager.DataViewer.SelectEntities(new[] { line });
                Assert.True(delete.Enabled);
                Assert.True(selectParent.Enabled);

                // The user confirms the deletion with OK.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                // Polls every 100 ms for the confirmation box and presses its accept button. The
                // tick runs inside the modal loop the delete command opens.
                timer.Tick += delegate
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "MessageBoxForm");
                    if (box != null)
                        box.AcceptButton.PerformClick();
                };
                timer.Start();
                f.Run(delete);
                // Disposing stops the timer, so it cannot press a box shown by a later step.
                timer.Dispose();

                // One of the two lines is left, and with the deleted line no longer selected both
                // commands turn off.
                Assert.Equal(1, guide.GetAllGeometries(MapFixture.Srid).Count);
                Assert.Equal(1, manager.LineCount);
                Assert.False(delete.Enabled);
                Assert.False(selectParent.Enabled);
            }
        }

        [Fact]
        public void AGuideLineAndItsPolygonAreAddedSavedAndOpenedAgain()
        {
            string file = Path.Combine(dir, "declaracion.xml");
            File.WriteAllText(Path.Combine(dir, "Declaracion.xsd"), Schema);
            File.WriteAllText(file, EmptyDeclaration);

            CommandOpenVectorFile open;
            using (var f = Session(out open))
            {
                // Configuring attributes needs a saved project.
                f.Map.Document.SaveDocument(Path.Combine(dir, "proyecto.dmp"));
                var configure = f.Command<CommandGuideConfigure>();
                var addLine = f.Command<CommandGuideAddLine>();
                var addPolygon = f.Command<CommandGuideAddPolygon>();
                var save = f.Command<CommandGuideSave>();
                var recintos = Recintos(f.Map);
                // The view shows the parent square (0 to 100) with a margin of 50 on each side.
                f.Viewer.ShowView(new DoubleBox(-50, -50, 150, 150));
                var manager = f.Map.Resolve<IGuideLayerManager>();

                open.AddGuideLayer(file);
                var guide = f.Map.Document.GuideLayer;
                // The layer takes the name of the schema's line element.
                Assert.Equal("LINEA_DECLARACION", guide.LayerName);
                f.Run(configure);
                // Configure picks the layer built by Recintos as the parent.
                Assert.Same(recintos, guide.ParentLayer);

                // A new line takes the key of the parent polygon under the mouse.
                f.Run(addLine);
                // The centre of the parent square, whose NUM_PARCELA is 7.
                MoveTo(f, 50, 50);
                f.Click(50, 50);
                var line = guide.GetAllGeometries(MapFixture.Srid).Single();
                Assert.Equal(7, Convert.ToInt32(guide.Metadata.GetValue(line, "NUM_PARCELA")));
                Assert.Equal(1, manager.LineCount);

                // The polygon drawn for the selected line is cut to its parent.
                manager.DataViewer.SelectEntities(new[] { line });
                Assert.Equal(1, manager.SelectionCount);
                f.Run(addPolygon);
                // A rectangle from 10 to 60 in x and from 10 to 140 in y, closed by Return. It
                // reaches past the parent's top edge at 100.
                f.Click(10, 10);
                f.Click(10, 140);
                f.Click(60, 140);
                f.Click(60, 10);
                f.Key(Keys.Return);
                line = guide.GetAllGeometries(MapFixture.Srid).Single();
                // y ends at 100, the parent's edge, not at 140: for example, the box 10,10,60,140
                // is cut to 10,10,60,100.
                Assert.Equal(new DoubleBox(10, 10, 60, 100).ToString(), line.Shape.Box.ToString());
                // The line's surface in the grid follows its new polygon.
                Application.DoEvents();
                var grid = CommandFixture.Descendants((Control)manager.DataViewer).OfType<DataGridView>().Single();
                // The cut polygon is 50 x 90, an area of 4500, so the surface must be above 4000.
                object surface = guide.Metadata.GetValue(line, "DN_SURFACE");
                Assert.True(Convert.ToDouble(surface) > 4000);
                // The grid's first row must show the same value as the store.
                Assert.Contains(Convert.ToString(surface), grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)));

                // Writes the line back into the declaration, which the second session reads.
                f.Run(save);
            }

            // A new fixture and a new document, so everything checked below comes from the saved
            // file.
            using (var f = Session(out open))
            {
                open.AddGuideLayer(file);
                var guide = f.Map.Document.GuideLayer;
                var line = guide.GetAllGeometries(MapFixture.Srid).Single();
                Assert.Equal(7, Convert.ToInt32(guide.Metadata.GetValue(line, "NUM_PARCELA")));
                Assert.Equal(new DoubleBox(10, 10, 60, 100).ToString(), line.Shape.Box.ToString());
                Assert.Equal(1, f.Map.Resolve<IGuideLayerManager>().LineCount);
            }
        }
    }
}
