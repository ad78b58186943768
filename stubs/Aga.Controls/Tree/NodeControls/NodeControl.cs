// Stand-in for the Aga.Controls node controls (TreeViewAdv library, not served).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>
    /// One cell of each row of a TreeViewAdv: it measures and draws itself for a node. The tree
    /// places the cells of a row left to right, each after its LeftMargin.
    /// </summary>
    public abstract class NodeControl : Component
    {
        [Browsable(false)]
        public TreeViewAdv Parent { get; internal set; }

        public int LeftMargin { get; set; }

        /// <summary>Not used: this stand-in draws no columns.</summary>
        public TreeColumn ParentColumn { get; set; }

        public IToolTipProvider ToolTipProvider { get; set; }

        /// <summary>Asked before the control is shown for a node; a false Value hides it there.</summary>
        public event EventHandler<NodeControlValueEventArgs> IsVisibleValueNeeded;

        public abstract Size MeasureSize(TreeNodeAdv node, DrawContext context);

        public abstract void Draw(TreeNodeAdv node, DrawContext context);

        protected Rectangle GetBounds(TreeNodeAdv node, DrawContext context)
        {
            return context.Bounds;
        }

        internal bool IsVisible(TreeNodeAdv node)
        {
            var args = new NodeControlValueEventArgs(node) { Value = true };
            IsVisibleValueNeeded?.Invoke(this, args);
            return !(args.Value is bool visible) || visible;
        }

        /// <summary>A mouse press on the control's cell; a control that acts on it sets Handled, and
        /// the tree then leaves the selection as it is.</summary>
        internal virtual void MouseDown(TreeNodeAdvMouseEventArgs args)
        {
        }
    }

    /// <summary>A node control showing a property of the node's Tag, named by DataPropertyName.</summary>
    public abstract class BindableControl : NodeControl
    {
        public string DataPropertyName { get; set; }

        protected PropertyInfo GetProperty(TreeNodeAdv node)
        {
            if (node?.Tag == null || string.IsNullOrEmpty(DataPropertyName)) return null;
            return node.Tag.GetType().GetProperty(DataPropertyName);
        }

        protected object GetValue(TreeNodeAdv node)
        {
            PropertyInfo property = GetProperty(node);
            return property != null && property.CanRead ? property.GetValue(node.Tag, null) : null;
        }

        protected void SetValue(TreeNodeAdv node, object value)
        {
            PropertyInfo property = GetProperty(node);
            if (property != null && property.CanWrite) property.SetValue(node.Tag, value, null);
        }
    }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(TreeNodeAdv node) { Node = node; }

        public TreeNodeAdv Node { get; }
    }

    public class NodeControlValueEventArgs : NodeEventArgs
    {
        public NodeControlValueEventArgs(TreeNodeAdv node) : base(node) { }

        public object Value { get; set; }
    }

    /// <summary>How a text cell is about to be drawn; handlers may change font and colours.</summary>
    public class DrawEventArgs : NodeEventArgs
    {
        public DrawEventArgs(TreeNodeAdv node, DrawContext context, string text) : base(node)
        {
            Context = context;
            Text = text;
        }

        public DrawContext Context { get; }
        public string Text { get; }
        public Font Font { get; set; }
        public Color TextColor { get; set; }
        public Brush BackgroundBrush { get; set; }
    }
}
