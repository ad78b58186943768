// Short example of the ValteBex controls: a form with a FlatComboBox choosing a colour, a FlatHScrollBar
// setting a size, a BackbufferedPanel drawing a circle of that colour and size, and a flat Button that
// toggles its pressed state.
using System;
using System.Drawing;
using System.Windows.Forms;
using ValteBex.BaseControls;

namespace ValteBex.FlatControls.Example
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            var form = new Form { Text = "ValteBex controls", ClientSize = new Size(320, 300) };
            var colour = new FlatComboBox { Location = new Point(10, 10), Width = 140, DropDownStyle = ComboBoxStyle.DropDownList };
            colour.Items.AddRange(new object[] { "Red", "Green", "Blue" });
            colour.SelectedIndex = 0;
            var size = new FlatHScrollBar { Location = new Point(10, 40), Size = new Size(300, 16), Minimun = 10, Maximum = 200, Value = 80 };
            var panel = new BackbufferedPanel { Location = new Point(10, 65), Size = new Size(300, 190), BackColor = Color.White };
            var button = new ValteBex.BaseControls.Button { Location = new Point(160, 10), Size = new Size(150, 22), Text = "Pressed: False" };

            panel.BufferPaint += (s, e) =>
            {
                e.Graphics.Clear(panel.BackColor);
                using (var brush = new SolidBrush(Color.FromName((string)colour.SelectedItem)))
                    e.Graphics.FillEllipse(brush, (panel.Width - size.Value) / 2, (panel.Height - size.Value) / 2, size.Value, size.Value);
            };
            colour.SelectedIndexChanged += (s, e) => panel.Invalidate();
            size.ValueChanged += (s, e) => panel.Invalidate();
            button.Click += (s, e) => { button.Pressed = !button.Pressed; button.Text = "Pressed: " + button.Pressed; };

            form.Controls.AddRange(new Control[] { colour, size, panel, button });
            Application.Run(form);
        }
    }
}
