/*
 * Builds the controls of the shared Status bar and looks panels up on it by name. SetUp runs once,
 * adding a layer drop-down docked left and four space-padded coordinate panels docked right. The
 * static panel properties search the bar's children on every call, so they return null until SetUp
 * has run. Every panel added through AddLabel hides itself when its text becomes blank and shows
 * again when text returns.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
namespace Bratetia.SimpleControls
{
    public class DinaNetStatusBar
    {
        private static bool initialized = false;

        private static ComboBox comboCapas = new ComboBox();

        /// <summary>
        /// Replacing the combo after SetUp leaves the one already on the bar in place. Set it
        /// before SetUp if the new combo is to be configured and added.
        /// </summary>
        public static ComboBox ComboCapas
        {
            get { return comboCapas; }
            set { comboCapas = value; }
        }

        public static void SetUp()
        {
            // A second call would add a duplicate combo and duplicate panels. The flag is set only
            // at the end, so later calls return at once.
            if (initialized) return;
            Status sb = Status.GetInstance();
            sb.SuspendLayout();

            ComboCapas.Dock = DockStyle.Left;
            ComboCapas.DropDownStyle = ComboBoxStyle.DropDownList;
            ComboCapas.Name = "ComboCapas";
            ComboCapas.Size = new System.Drawing.Size(150, 18);
            ComboCapas.IntegralHeight = true;
            ComboCapas.TabStop = false;
            sb.Controls.Add(ComboCapas);

            // The padding spaces give each panel its starting width, because StatusBarPanel sizes
            // itself to its measured text.
            AddLabel("PanelSRID", "         SRID         ");
            AddLabel("PanelHuso", "         HUSO         ");
            AddLabel("PanelX", "         X         ");
            AddLabel("PanelY", "         Y         ");

            initialized = true;
            sb.ResumeLayout(true);
        }

        public static StatusBarPanel GetPanel(string name)
        {
            // Both sides are trimmed and upper-cased with the current culture, so "panelx " finds
            // PanelX. Only direct children of the bar are searched, and null comes back when
            // nothing matches.
            string pn = name.Trim().ToUpper(CultureInfo.CurrentCulture);
            foreach (Control c in Status.GetInstance().Controls)
                if (c is StatusBarPanel)
                {
                    StatusBarPanel p = c as StatusBarPanel;
                    if (p.Name.Trim().ToUpper(CultureInfo.CurrentCulture).Equals(pn))
                        return p;
                }
            return null;
        }

        public static StatusBarPanel PanelSRID
        {
            get { return DinaNetStatusBar.GetPanel("PanelSRID"); }
        }

        public static StatusBarPanel PanelHuso
        {
            get { return DinaNetStatusBar.GetPanel("PanelHuso"); }
        }

        public static StatusBarPanel PanelX
        {
            get { return DinaNetStatusBar.GetPanel("PanelX"); }
        }

        public static StatusBarPanel PanelY
        {
            get { return DinaNetStatusBar.GetPanel("PanelY"); }
        }

        public static StatusBarPanel PanelInfo
        {
            get
            {
                Status sb = Status.GetInstance();
                return sb.PanelInfo;
            }
        }

        public static StatusBarPanel AddLabel(string name, string txt, DockStyle dockstyle)
        {
            StatusBarPanel lbl;
            lbl = new StatusBarPanel();

            lbl = new StatusBarPanel();

            lbl.Name = name;
            lbl.Text = txt;
            lbl.Dock = dockstyle;

            Status sb = Status.GetInstance();
            sb.Controls.Add(lbl);

            // Sending each new panel to the back of the z-order makes Windows Forms dock it before
            // the panels added earlier. That way it takes the outer edge on its dock side.
            lbl.SendToBack();

            // The handler is attached after Text is set, so the initial text does not run Update.
            // Only later text changes show or hide the panel.
            lbl.TextChanged += new EventHandler(panel_TextChanged);
            return lbl;
        }

        public static StatusBarPanel AddLabel(string name, string txt)
        {
            return AddLabel(name, txt, DockStyle.Right);
        }

        private static void panel_TextChanged(object sender, EventArgs e)
        {
            StatusBarPanel panel = sender as StatusBarPanel;
            Update(panel);
        }

        public static void Update(StatusBarPanel lbl)
        {
            string txt = lbl.Text.Trim();

            // Visibility depends on the trimmed text: "   " hides the panel, while " 12 " shows
            // it.
            if (txt == "")
            {
                lbl.Visible = false;
                return;
            }
            lbl.Visible = true;
        }
    }
}
