/*
 * Checks that an error logged through the program's exception handler appears in the docked log
 * window, is counted in its tab text and is sent to the status messages. The test docks the log
 * window in a form it creates and makes that window the logger of ExceptionHandler. In finally it
 * resets that static state and the default dock panel and stops the log.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Tests.DinaMap;
using WeifenLuo.WinFormsUI.Docking;
using ZenlaVo.Common.DinaMap.WinForms.Components;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.WinControls;
using Xunit;

namespace Tests.DinaMapWinForms
{
    public class FormDockedLogTests
    {
        private static T Find<T>(Control parent) where T : Control
        {
            // The search is depth first: it returns the control itself when it is a T, otherwise
            // the first match found among its children in order, or null when there is none.
            return parent as T ?? parent.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
        }

        [Fact]
        public void TheDockedLogWindowShowsALoggedErrorAndCountsIt()
        {
            using (var main = new Form { Width = 600, Height = 400 })
            {
                var panel = new DockPanel { Dock = DockStyle.Fill, Theme = new DockPanelTheme() };
                main.Controls.Add(panel);
                main.Show();
                // Docked forms open in DefaultDockPanel, which is why log.DockPanel must be this
                // panel.
                DockedForm.DefaultDockPanel = panel;
                var status = new StatusMessages();
                // As the program's start: the log window is the ILogger every part logs through.
                var log = new FormDockedLog(null, status, new TestApp { Name = "DinaMap" });
                try
                {
                    // From here on, ExceptionHandler writes to the log window.
                    ExceptionHandler.Initialize(null, log);
                    log.Show();

                    ExceptionHandler.LogException(new InvalidOperationException("No se pudo leer la capa"));
                    // Pumping messages lets the logged entry reach the grid before it is read.
                    Application.DoEvents();

                    var grid = Find<DataGridView>(log);
                    // Each row is bound to a DataRowView, and the message text is its Mensaje
                    // column.
                    var shown = grid.Rows.Cast<DataGridViewRow>().Select(r => ((System.Data.DataRowView)r.DataBoundItem)["Mensaje"]);
                    Assert.Contains("No se pudo leer la capa", shown);
                    Assert.Equal("Mensajes  (1 error)", log.TabText);
                    Assert.Equal("No se pudo leer la capa", status.Messages.Last());
                    Assert.Same(panel, log.DockPanel);
                }
                finally
                {
                    // The handler, the default panel and the log are static or still running, so
                    // they are reset even when an assertion fails.
                    ExceptionHandler.Initialize(null, null);
                    DockedForm.DefaultDockPanel = null;
                    log.StopLog();
                }
            }
        }
    }
}
