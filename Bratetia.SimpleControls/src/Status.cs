using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
    /// <summary>
    /// The program's one status bar, docked at the bottom of the form that adds it: PanelInfo
    /// fills the room the panels added by DinaNetStatusBar leave.
    /// </summary>
    public class Status : Panel
    {
        private static Status instance;

        private readonly StatusBarPanel panelInfo = new StatusBarPanel();

        private Status()
        {
            this.Dock = DockStyle.Bottom;
            this.Height = 22;
            panelInfo.Name = "PanelInfo";
            panelInfo.Dock = DockStyle.Fill;
            panelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Controls.Add(panelInfo);
        }

        public static Status GetInstance()
        {
            if (instance == null)
                instance = new Status();
            return instance;
        }

        public StatusBarPanel PanelInfo
        {
            get { return panelInfo; }
        }
    }
}
