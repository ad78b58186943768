// Stand-in for Aga.Controls.Tree.NodeControls.NodeCheckBox (TreeViewAdv library, not served).
using System.Drawing;
using System.Windows.Forms;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>
    /// A check box bound to a CheckState or bool property. Pressing the mouse on it ticks it, or
    /// unticks it when it was ticked, and writes the new state back to the node's Tag; the press
    /// does not select the node.
    /// </summary>
    public class NodeCheckBox : BindableControl
    {
        private const int BoxSize = 13;

        public bool EditEnabled { get; set; }

        /// <summary>Shows the indeterminate state as such; otherwise it is drawn ticked.</summary>
        public bool ThreeState { get; set; }

        protected CheckState GetCheckState(TreeNodeAdv node)
        {
            object value = GetValue(node);
            if (value is CheckState state) return state;
            return value is bool b && b ? CheckState.Checked : CheckState.Unchecked;
        }

        public override Size MeasureSize(TreeNodeAdv node, DrawContext context)
        {
            return new Size(BoxSize, BoxSize);
        }

        public override void Draw(TreeNodeAdv node, DrawContext context)
        {
            Rectangle bounds = GetBounds(node, context);
            var box = new Rectangle(bounds.X, bounds.Y + (bounds.Height - BoxSize) / 2, BoxSize, BoxSize);
            CheckState state = GetCheckState(node);
            if (state == CheckState.Indeterminate && ThreeState)
                ControlPaint.DrawMixedCheckBox(context.Graphics, box, ButtonState.Checked);
            else
                ControlPaint.DrawCheckBox(context.Graphics, box, state == CheckState.Unchecked ? ButtonState.Normal : ButtonState.Checked);
        }

        internal override void MouseDown(TreeNodeAdvMouseEventArgs args)
        {
            if (!EditEnabled || args.Button != MouseButtons.Left) return;
            CheckState next = GetCheckState(args.Node) == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
            var property = GetProperty(args.Node);
            if (property == null) return;
            SetValue(args.Node, property.PropertyType == typeof(bool) ? (object)(next == CheckState.Checked) : next);
            args.Handled = true;
            // A group's state follows its children, so the whole tree is drawn again.
            Parent?.Invalidate();
        }
    }
}
