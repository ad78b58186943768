/*
 * Tests the info tool on a view holding one square parcel with a single text attribute. A helper
 * sets up the layer and the view, starts the tool and hovers the pointer over the parcel. Each
 * test then clicks and inspects the docked info form. The dock panel is made the static default
 * inside a try, and the finally clears it for the next test.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Tests.DinaMap;
using WeifenLuo.WinFormsUI.Docking;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.WinControls;
using Xunit;

namespace Tests.Commands
{
    public class ShowInfoTests
    {
        [Fact]
        public void AClickOnAFeatureShowsItsFieldsAndEndsTheInfoTool()
        {
            using (var f = new CommandFixture())
            {
                // The info form docks into the static default dock panel, so one is placed on the
                // viewer's form where the test can find the form.
                var dockPanel = new DockPanel { Dock = DockStyle.Right, Width = 200, Theme = new DockPanelTheme(), DocumentStyle = DocumentStyle.DockingWindow };
                f.Viewer.Form.Controls.Add(dockPanel);
                DockedForm.DefaultDockPanel = dockPanel;
                try
                {
                    var info = StartInfoOverAParcel(f);
                    // (5, 5) lies inside the parcel, which spans 0 to 10.
                    f.Click(5, 5);

                    var form = dockPanel.Contents.OfType<FormShowInfo>().Single();
                    Assert.True(form.Visible);
                    // The shown object exposes exactly one property, the layer's single attribute.
                    PropertyDescriptor field = TypeDescriptor.GetProperties(form.PropertyGrid.SelectedObject).Cast<PropertyDescriptor>().Single();
                    Assert.Equal("NOMBRE", field.DisplayName);
                    Assert.Equal("Viña", field.GetValue(form.PropertyGrid.SelectedObject));
                    // One click completes the tool: it returns to Idle and no command stays
                    // active.
                    Assert.Equal(CommandState.Idle, info.State);
                    Assert.Null(f.Viewer.Commands.ActiveCommand);
                }
                finally
                {
                    DockedForm.DefaultDockPanel = null;
                }
            }
        }

        [Fact]
        public void AClickOnEmptyMapAfterHoveringAFeatureShowsNoInfo()
        {
            using (var f = new CommandFixture())
            {
                var dockPanel = new DockPanel { Dock = DockStyle.Right, Width = 200, Theme = new DockPanelTheme(), DocumentStyle = DocumentStyle.DockingWindow };
                f.Viewer.Form.Controls.Add(dockPanel);
                DockedForm.DefaultDockPanel = dockPanel;
                try
                {
                    StartInfoOverAParcel(f);
                    // The pointer then leaves the feature for an empty part of the map and clicks there.
                    MovePointer(f, 60, 40);
                    f.Click(60, 40);

                    // An info form may still exist in the panel, but none may be visible.
                    Assert.DoesNotContain(dockPanel.Contents.OfType<FormShowInfo>(), form => form.Visible);
                }
                finally
                {
                    DockedForm.DefaultDockPanel = null;
                }
            }
        }

        // The info tool started over a view whose selected layer holds one parcel (0 0, 10 10), with the pointer on it.
        private static CommandShowInfo StartInfoOverAParcel(CommandFixture f)
        {
            // The program's data source manager; the layer has no data source configured.
            f.Map.Container.AddComponent(typeof(InternalDataSource), Lifestyle.Transient);
            f.Viewer.Framework.DataSourceManager = new DataSourceManager(f.Map.Document, f.Map.Logger, f.Map.Container, null, null, new DefaultXmlSigning());
            var info = f.Command<CommandShowInfo>();
            // The layer is created on the temporal provider from the metadata below.
            var provider = f.Map.Container.Resolve<IVectorProvider>("TemporalVectorProvider");
            // A polygon layer in the fixture's SRID with one string attribute, NOMBRE.
            var metadata = new LayerMetadata { InternalName = "Parcelas", LayerName = "Parcelas", EntityType = GeometryType.Polygon, SRID = MapFixture.Srid };
            metadata.AddAtributeInfo(new AttributeInfo { Name = "NOMBRE", TypeFullName = typeof(string).FullName });
            provider.CreateLayer(metadata);
            var layer = f.Map.Document.CreateVectorLayer(provider, "Parcelas", "", "", true);
            var geo = new GeometryEditOperations();
            // Records the creation in geo; the values follow the attribute order, so "Viña" is
            // NOMBRE.
            f.Map.Resolve<GeometryEdit>().CreateGeometry(geo, layer, MapFixture.Square(new DoublePoint(0, 0)), new object[] { "Viña" });
            // The edit is applied inside an undo step named for the layer.
            using (f.Map.Resolve<IUndoRedoManager>().NewEditStep("Parcelas"))
                layer.PerformEditOperations(geo, f.Map.Resolve<INotification>());
            // The view box holds both the parcel and the empty point (60, 40) used by the other
            // test.
            f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
            // The tool queries the selected layer, so the new layer is selected before the tool
            // runs.
            f.Map.Document.SelectedVectorLayer = layer;

            f.Run(info);
            // The pointer rests on the parcel after the tool starts, as a hover before the click.
            MovePointer(f, 5, 5);
            return info;
        }

        private static void MovePointer(CommandFixture f, double x, double y)
        {
            // Converts the map point to a canvas pixel through the selected view's transform.
            IntPoint p = f.Map.Document.SelectedVisualization.Trf.VectorToViewer(new DoublePoint(MapFixture.Srid, x, y), MapFixture.Srid);
            // OnMouseMove is protected, so it is invoked on the canvas by reflection, without a
            // button held.
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(f.Viewer.Canvas, new object[] { new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0) });
        }
    }
}
