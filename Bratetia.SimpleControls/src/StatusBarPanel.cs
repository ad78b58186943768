/*
 * A Label that sizes itself to its text and paints its own faint border and single-line text.
 * Unless docked to Fill, each paint measures the text and sets Width to fit. With empty text it
 * collapses to zero width and draws nothing. BorderColor follows the designer's
 * ShouldSerialize/Reset naming pattern, so only a non-default colour is stored.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
    public class StatusBarPanel : Label
    {
        private System.ComponentModel.Container components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.TextAlign = ContentAlignment.MiddleCenter;
        }

        private static Color defaultBorderColor = Color.Gray;
        private Color borderColor = defaultBorderColor;

        public StatusBarPanel()
        {
            InitializeComponent();
        }

        [Category("Appearance"), Description("")]
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; Invalidate(); }
        }

        public bool ShouldSerializeBorderColor()
        {
            // Only a colour other than the default gray counts as changed for the designer.
            return (borderColor != defaultBorderColor);
        }

        public void ResetBorderColor()
        {
            borderColor = defaultBorderColor;
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Empty text gives zero width and skips all drawing, even though the control stays
            // visible.
            if (Text.Length == 0)
            {
                this.Width = 0;
                return;
            }
            else
            {
                SizeF ts = e.Graphics.MeasureString(Text, Font);
                // For example, text measuring 47.2 pixels gives 48, and so a width of 53, leaving
                // room for the frame and insets.
                int text_width = (int)Math.Ceiling(ts.Width);
                int panel_tabWidth = text_width + 5;

                // Fill-docked panels, such as the bar's info panel, keep whatever width the layout
                // gives them.
                if (this.Dock != DockStyle.Fill && panel_tabWidth != this.Width)
                    this.Width = panel_tabWidth;
            }

            Rectangle r = ClientRectangle;
            // The cut by one keeps the frame's right and bottom lines inside the control.
            // Inflating by -1 horizontally then insets the frame one pixel from each side.
            r.Width -= 1;
            r.Height -= 1;
            r.Inflate(-1, 0);

            // Alpha 126 draws the border roughly half transparent over the background.
            e.Graphics.DrawRectangle(new Pen(Color.FromArgb(126, borderColor)), r);

            SolidBrush brush = new SolidBrush(this.ForeColor);

            using (StringFormat sf = new StringFormat())
            {
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Center;
                sf.Trimming = StringTrimming.EllipsisCharacter;
                // Text stays on one line, left-aligned and vertically centred, with an ellipsis
                // when it does not fit. It is inset one more pixel so it clears the frame.
                sf.FormatFlags = StringFormatFlags.NoWrap;

                r.Inflate(-1, 0);

                e.Graphics.DrawString(Text, Font, brush, r, sf);
            }
        }
    }
}
