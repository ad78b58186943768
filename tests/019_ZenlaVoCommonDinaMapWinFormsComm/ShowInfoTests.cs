using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Tests.DinaMap;
using WeifenLuo.WinFormsUI.Docking;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.WinControls;
using Xunit;

namespace Tests.Commands
{
    public class ShowInfoTests
    {
        [Fact]
        public void AClickOnAFeatureShowsItsInfoAndEndsTheInfoTool()
        {
            using (var f = new CommandFixture())
            {
                var dockPanel = new DockPanel { Dock = DockStyle.Right, Width = 200, Theme = new DockPanelTheme(), DocumentStyle = DocumentStyle.DockingWindow };
                f.Viewer.Form.Controls.Add(dockPanel);
                DockedForm.DefaultDockPanel = dockPanel;
                try
                {
                    var info = f.Command<CommandShowInfo>();
                    var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                    f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
                    f.Map.Document.SelectedVectorLayer = layer;

                    f.Run(info);
                    IntPoint p = f.Map.Document.SelectedVisualization.Trf.VectorToViewer(new DoublePoint(MapFixture.Srid, 5, 5), MapFixture.Srid);
                    typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(f.Viewer.Canvas, new object[] { new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0) });
                    f.Click(5, 5);

                    Assert.True(dockPanel.Contents.OfType<FormShowInfo>().Single().Visible);
                    Assert.Equal(CommandState.Idle, info.State);
                    Assert.Null(f.Viewer.Commands.ActiveCommand);
                }
                finally
                {
                    DockedForm.DefaultDockPanel = null;
                }
            }
        }
    }
}
