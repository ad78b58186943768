/*
 * Checks that a flat combo box repaints when its selection changes. The paint handler is attached
 * only after the first paint, so it records the text shown by the repaint that follows the change.
 */
using System.Windows.Forms;
using ValteBex.FlatControls;
using Xunit;

namespace Tests.FlatControls
{
    public class FlatComboBoxTests
    {
        [Fact]
        public void SelectionChangeRepaintsTheFace()
        {
            using (Form form = new Form())
            {
                FlatComboBox combo = new FlatComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                combo.Items.AddRange(new object[] { "Red", "Blue" });
                combo.SelectedIndex = 0;
                form.Controls.Add(combo);
                form.Show();
                // Lets the first paint happen now, so the handler below doesn't catch it.
                Application.DoEvents();
                string painted = null;
                combo.Paint += delegate { painted = combo.Text; };

                combo.SelectedIndex = 1;
                // Processes the repaint queued by the selection change; without it the handler
                // would not have run.
                Application.DoEvents();
                Assert.Equal("Blue", painted);
            }
        }
    }
}
