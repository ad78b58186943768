/*
 * Shows a DockedForm with a default dock panel set and checks that it docks there in its hinted
 * state. Closing it from the pane only hides it and raises DockStateChanged. The panel's saved XML
 * layout also keeps the form's PersistString.
 */
using System.IO;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using ZenlaVo.Common.WinControls;

namespace Tests.WinControls
{
    public class DockedFormTests
    {
        [Fact]
        public void ShowDocksIntoTheMainPanelAndCloseOnlyHides()
        {
            using (Form main = new Form { Width = 600, Height = 400 })
            {
                DockPanel panel = new DockPanel { Dock = DockStyle.Fill, Theme = new DockPanelTheme() };
                main.Controls.Add(panel);
                main.Show();
                // DefaultDockPanel is static, so it is cleared again at the end to keep it from
                // reaching other tests.
                DockedForm.DefaultDockPanel = panel;
                DockedForm docked = new DockedForm { ShowHint = DockState.DockLeft, HideOnClose = true, PersistString = "Log", TabText = "Mensajes" };
                int stateChanges = 0;
                docked.DockStateChanged += delegate { stateChanges++; };

                docked.Show();
                // Lets the queued window messages run before the dock state is checked.
                Application.DoEvents();
                Assert.Same(panel, docked.DockPanel);
                Assert.Equal(DockState.DockLeft, docked.DockState);
                Assert.False(docked.IsHidden);
                // Resets the count so only changes caused by closing are counted.
                stateChanges = 0;

                docked.Pane.CloseActiveContent(); // the pane's close button
                Assert.True(docked.IsHidden);
                Assert.NotEqual(0, stateChanges);

                // The dock layout keeps the window under the key its owner gave it.
                using (MemoryStream stream = new MemoryStream())
                {
                    panel.SaveAsXml(stream, Encoding.UTF8, true);
                    Assert.Contains("PersistString=\"Log\"", Encoding.UTF8.GetString(stream.ToArray()));
                }
                DockedForm.DefaultDockPanel = null;
            }
        }
    }
}
