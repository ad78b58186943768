// Stand-in for the small Aga.Controls.Tree types (TreeViewAdv library, not served).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Aga.Controls.Tree.NodeControls;

namespace Aga.Controls.Tree
{
    /// <summary>This stand-in selects one node at a time.</summary>
    public enum TreeSelectionMode { Single }

    public enum ImageScaleMode
    {
        /// <summary>The image keeps its size and is cut to its cell.</summary>
        Clip,
        /// <summary>The image is scaled to fit its cell, keeping its proportions.</summary>
        Fit
    }

    public enum NodePosition { Inside, Before, After }

    public enum VerticalAlignment { Top, Center, Bottom }

    /// <summary>Where dragged nodes would be dropped: on, before or after a node.</summary>
    public struct DropPosition
    {
        public TreeNodeAdv Node { get; set; }
        public NodePosition Position { get; set; }
    }

    /// <summary>What a node control draws on: the graphics, its cell and the tree's font.</summary>
    public struct DrawContext
    {
        public Graphics Graphics { get; set; }
        public Rectangle Bounds { get; set; }
        public Font Font { get; set; }
        public bool Selected { get; set; }
    }

    public interface IToolTipProvider
    {
        string GetToolTip(TreeNodeAdv node, NodeControl nodeControl);
    }

    /// <summary>Kept for the designer's ParentColumn lines: this stand-in draws no columns.</summary>
    public class TreeColumn : Component
    {
    }

    public class TreeViewAdvEventArgs : EventArgs
    {
        public TreeViewAdvEventArgs(TreeNodeAdv node) { Node = node; }

        public TreeNodeAdv Node { get; }
    }

    public class TreeNodeAdvMouseEventArgs : MouseEventArgs
    {
        public TreeNodeAdvMouseEventArgs(MouseEventArgs args)
            : base(args.Button, args.Clicks, args.X, args.Y, args.Delta)
        {
        }

        public TreeNodeAdv Node { get; internal set; }

        /// <summary>The node control under the pointer, or null.</summary>
        public NodeControl Control { get; internal set; }

        /// <summary>Set by whoever acted on the event (a check box that ticked, a handler that showed a menu).</summary>
        public bool Handled { get; set; }
    }
}
