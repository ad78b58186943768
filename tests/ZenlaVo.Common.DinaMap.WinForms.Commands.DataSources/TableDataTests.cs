/*
 * Opens an XML declaration with its schema through the open vector file command, selects one of
 * its tables and runs the show table command. The test then waits for the docked viewer's grid to
 * fill and checks its rows. Each test instance gets its own temporary folder, created in the
 * constructor and deleted in Dispose. Dispose also clears the static default dock panel the test
 * sets.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Tests.DinaMap;
using WeifenLuo.WinFormsUI.Docking;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources;
using ZenlaVo.Common.DinaMap.WinForms.Commands.View;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.WinControls;
using Xunit;

namespace Tests.Commands
{
    public class TableDataTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "tabledata-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Describes a dataset with three tables; the test reads CULTIVOS, which has an integer
        /// code and a name.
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
          </xs:sequence></xs:complexType>
        </xs:element>
        <xs:element name=""CULTIVOS"">
          <xs:complexType><xs:sequence>
            <xs:element name=""CODIGO"" type=""xs:int"" minOccurs=""0""/>
            <xs:element name=""NOMBRE"" type=""xs:string"" minOccurs=""0""/>
          </xs:sequence></xs:complexType>
        </xs:element>
      </xs:choice>
    </xs:complexType>
  </xs:element>
</xs:schema>";

        /// <summary>
        /// Two CULTIVOS rows, Trigo and Olivo, which are the rows the grid must show.
        /// </summary>
        private const string Declaration = @"<?xml version=""1.0"" encoding=""ISO-8859-1""?>
<DECLARACION>
  <METADATA><VERSION>1.00</VERSION><SRID>25830</SRID></METADATA>
  <LINEA_DECLARACION><WKT>POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0))</WKT><NUM_PARCELA>1</NUM_PARCELA></LINEA_DECLARACION>
  <CULTIVOS><CODIGO>1</CODIGO><NOMBRE>Trigo</NOMBRE></CULTIVOS>
  <CULTIVOS><CODIGO>2</CODIGO><NOMBRE>Olivo</NOMBRE></CULTIVOS>
</DECLARACION>";

        public TableDataTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            DockedForm.DefaultDockPanel = null;
            // Recursive, so the schema and data files go with the folder.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TheSelectedTableIsListedInTheDockedViewer()
        {
            string file = Path.Combine(dir, "declaracion.xml");
            // The schema is written in the same folder before the data file.
            File.WriteAllText(Path.Combine(dir, "Declaracion.xsd"), Schema);
            File.WriteAllText(file, Declaration);

            using (var f = new CommandFixture())
            {
                // The main window's dock panel, which the docked viewers show in.
                var dockPanel = new DockPanel { Dock = DockStyle.Right, Width = 300, Theme = new DockPanelTheme(), DocumentStyle = DocumentStyle.DockingWindow };
                f.Viewer.Form.Controls.Add(dockPanel);
                DockedForm.DefaultDockPanel = dockPanel;
                f.Map.Container.AddComponent(typeof(InternalDataSource), Lifestyle.Transient);
                // The manager is set on the framework before the file is opened and the command
                // runs.
                f.Viewer.Framework.DataSourceManager = new DataSourceManager(f.Map.Document, f.Map.Logger, f.Map.Container, null, null, new DefaultXmlSigning());
                var showTable = f.Command<CommandShowTableData>();
                // The view's visualization is kept to build the selected table below.
                var view = f.Viewer.ShowView(new DoubleBox(-10, -10, 20, 20)).Visualization;

                // Opens the file as the open command would, with its other dependencies null.
                new CommandOpenVectorFile(f.Viewer.Framework, null, null, null, null, null).ProcessFiles(new[] { file });
                // The CULTIVOS table comes from opening the file and is picked by name.
                var table = f.Map.Document.TableLayers.Single(t => t.Name == "CULTIVOS");
                f.Map.Document.SelectedTable = new VisualTable(view, table);
                f.Run(showTable);

                // The viewer docks into the test's panel as the single data viewer.
                var viewer = dockPanel.Contents.OfType<FormDockedDataViewer>().Single();
                var grid = CommandFixture.Descendants(viewer).OfType<DataGridView>().Single();
                // Pumps messages for up to 10 seconds, until the grid holds two rows or time runs
                // out.
                var watch = Stopwatch.StartNew();
                while (grid.Rows.Count < 2 && watch.ElapsedMilliseconds < 10000)
                    Application.DoEvents();
                // Turns each row into its cell texts; Convert.ToString turns a null cell into an
                // empty string.
                var names = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).ToArray()).ToList();
                Assert.Equal(2, names.Count);
                // Rows are matched by content, not by position, so their order does not matter.
                Assert.Contains(names, r => r.Contains("Trigo"));
                Assert.Contains(names, r => r.Contains("Olivo"));
                Assert.Contains("CULTIVOS", viewer.TabText);
            }
        }
    }
}
