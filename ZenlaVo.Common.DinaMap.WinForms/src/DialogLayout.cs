using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Common.DinaMap.WinForms
{
    /// <summary>
    /// Lays out the part's small dialogs built in code: their controls above a panel with the
    /// Aceptar and Cancelar buttons.
    /// </summary>
    internal static class DialogLayout
    {
        /// <summary>
        /// Adds the controls in order, then the button panel docked at the bottom, and makes the
        /// form a dialog of the given client size. Returns the Aceptar button.
        /// </summary>
        public static Button AddOkCancel(Form form, Size clientSize, params Control[] controls)
        {
            var buttonOK = new Button { Text = "Aceptar", DialogResult = DialogResult.OK, Size = new Size(90, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            var buttonCancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Size = new Size(90, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            var panel = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            buttonOK.Location = new Point(panel.Width - 190, 5);
            buttonCancel.Location = new Point(panel.Width - 95, 5);
            panel.Controls.Add(buttonOK);
            panel.Controls.Add(buttonCancel);

            form.Controls.AddRange(controls);
            form.Controls.Add(panel);
            form.Padding = new Padding(5);
            form.ClientSize = clientSize;
            form.StartPosition = FormStartPosition.CenterParent;
            form.ShowInTaskbar = false;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.AcceptButton = buttonOK;
            form.CancelButton = buttonCancel;
            return buttonOK;
        }
    }
}
