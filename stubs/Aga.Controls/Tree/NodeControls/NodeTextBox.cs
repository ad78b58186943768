// Stand-in for Aga.Controls.Tree.NodeControls.NodeTextBox (TreeViewAdv library, not served).
using System;
using System.Drawing;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>
    /// Draws the bound property as text (several lines where it holds line breaks). DrawText lets
    /// the owner change font and colours node by node; the selected node is highlighted.
    /// </summary>
    public class NodeTextBox : BindableControl
    {
        public Font Font { get; set; }

        /// <summary>Typing in the tree selects the next node whose text starts with what was typed.</summary>
        public bool IncrementalSearchEnabled { get; set; }

        public VerticalAlignment VerticalAlign { get; set; } = VerticalAlignment.Center;

        public event EventHandler<DrawEventArgs> DrawText;

        internal string GetLabel(TreeNodeAdv node)
        {
            return Convert.ToString(GetValue(node)) ?? string.Empty;
        }

        public override Size MeasureSize(TreeNodeAdv node, DrawContext context)
        {
            Size size = context.Graphics.MeasureString(GetLabel(node), Font ?? context.Font).ToSize();
            return new Size(size.Width + 2, size.Height + 2);
        }

        public override void Draw(TreeNodeAdv node, DrawContext context)
        {
            string text = GetLabel(node);
            var args = new DrawEventArgs(node, context, text)
            {
                Font = Font ?? context.Font,
                TextColor = context.Selected ? SystemColors.HighlightText : SystemColors.ControlText,
                BackgroundBrush = context.Selected ? SystemBrushes.Highlight : null,
            };
            DrawText?.Invoke(this, args);

            Rectangle bounds = GetBounds(node, context);
            Size size = context.Graphics.MeasureString(text, args.Font).ToSize();
            int y = VerticalAlign == VerticalAlignment.Top ? bounds.Y
                : VerticalAlign == VerticalAlignment.Bottom ? bounds.Bottom - size.Height
                : bounds.Y + (bounds.Height - size.Height) / 2;
            var textBounds = new Rectangle(bounds.X, y, bounds.Width, size.Height + 1);
            if (args.BackgroundBrush != null) context.Graphics.FillRectangle(args.BackgroundBrush, textBounds);
            using (var brush = new SolidBrush(args.TextColor))
                context.Graphics.DrawString(text, args.Font, brush, textBounds.X + 1, textBounds.Y + 1);
        }
    }
}
