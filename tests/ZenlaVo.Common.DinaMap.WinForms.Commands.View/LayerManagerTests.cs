/*
 * Checks the layer manager pane when a layer with a duplicate name is announced from a worker
 * thread. The test hosts a docking panel in the viewer form and makes it the default dock panel
 * for docked forms. It creates two layers under the same name and announces the second from a new
 * thread. A UI timer closes the warning box so that it does not block the test. The pane must end
 * up visible and owned by the main thread, and after being closed it must come back with one row
 * per layer.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Tests.DinaMap;
using WeifenLuo.WinFormsUI.Docking;
using ZenlaVo.Common.DinaMap.WinForms.Commands.View;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.WinControls;
using Xunit;

namespace Tests.Commands
{
    public class LayerManagerTests
    {
        [Fact]
        public void ALayerOpenedOnAWorkerThreadUnderADuplicateNameShowsThePaneOnTheMainThread()
        {
            using (var f = new CommandFixture())
            {
                // DefaultDockPanel is static, so it is reset in the finally block to keep later
                // tests from docking into this disposed panel.
                var dockPanel = new DockPanel { Dock = DockStyle.Right, Width = 200, Theme = new DockPanelTheme(), DocumentStyle = DocumentStyle.DockingWindow };
                f.Viewer.Form.Controls.Add(dockPanel);
                DockedForm.DefaultDockPanel = dockPanel;
                try
                {
                    var command = new CommandLayerManager(f.Viewer.Commands, f.Map.Logger, f.Viewer.Status);
                    f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                    var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(20, 0));
                    bool warned = false;
                    // The timer runs on the UI thread during the message pump below, finds the
                    // warning box by type name, records that it appeared and closes it.
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += delegate
                    {
                        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "MessageBoxForm");
                        if (box == null)
                            return;
                        warned = true;
                        box.Close();
                    };
                    timer.Start();

                    // As Capas > Abrir capa vectorial sends it, from its worker thread.
                    var worker = new Thread(() => f.Map.Document.NotifyLoadedVectorProvider(layer.Provider));
                    worker.Start();
                    // The worker must finish within 5 seconds; the UI work it triggers runs only
                    // when the loop below pumps messages.
                    Assert.True(worker.Join(5000));
                    var watch = Stopwatch.StartNew();
                    // Messages are pumped until the warning box has been seen and closed, or for
                    // at most 10 seconds.
                    while (!warned && watch.ElapsedMilliseconds < 10000)
                        Application.DoEvents();
                    timer.Dispose();

                    var pane = dockPanel.Contents.OfType<FormDockedLayerManager>().Single();
                    Assert.True(pane.Visible);
                    // InvokeRequired being false shows that the pane's handle belongs to the
                    // test's main thread and not to the worker.
                    Assert.False(pane.InvokeRequired);
                    Assert.True(warned);

                    // Closed by its close button, the pane is only hidden: Capas > Gestor de capas shows it again with its rows.
                    pane.Pane.CloseActiveContent();
                    command.OnActivated();
                    Assert.True(pane.Visible);
                    // One grid row is expected for each of the two layers named Parcelas.
                    Assert.Equal(2, CommandFixture.Descendants(pane).OfType<DataGridView>().Single().Rows.Count);
                }
                finally
                {
                    // Resetting the static default here runs even when an assertion fails.
                    DockedForm.DefaultDockPanel = null;
                }
            }
        }
    }
}
