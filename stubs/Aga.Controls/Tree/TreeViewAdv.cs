// Stand-in for Aga.Controls.Tree.TreeViewAdv (TreeViewAdv library, not served).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree.NodeControls;

namespace Aga.Controls.Tree
{
    /// <summary>
    /// A tree that shows an ITreeModel. Each row is a node: indented by its level, with a plus or
    /// minus box when it has children, then its node controls left to right. A mouse press on a
    /// control's cell is handed to the control first (a check box ticks, and the node is not
    /// selected); otherwise a left press selects. A click raises NodeMouseClick, and dragging a
    /// node raises ItemDrag.
    /// </summary>
    public class TreeViewAdv : ScrollableControl
    {
        private const int Indent = 16;
        private const int RowHeight = 16;

        private readonly NodeControlCollection nodeControls;
        private readonly Graphics measureGraphics = Graphics.FromImage(new Bitmap(1, 1));
        private ITreeModel model;
        private TreeNodeAdv root;
        private TreeNodeAdv selectedNode;
        private TreeNodeAdv mouseDownNode;
        private Point mouseDownPoint;
        private TreeNodeAdv[] draggedNodes;
        private DropPosition dropPosition;
        private ToolTip toolTip;
        private string toolTipText;
        private string searchText = string.Empty;
        private DateTime lastSearchKey;

        public TreeViewAdv()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            AutoScroll = true;
            BackColor = SystemColors.Window;
            nodeControls = new NodeControlCollection(this);
            root = NewRoot();
        }

        public event EventHandler SelectionChanged;
        public event EventHandler<TreeViewAdvEventArgs> Expanded;
        public event EventHandler<TreeViewAdvEventArgs> Collapsed;
        public event EventHandler<TreeNodeAdvMouseEventArgs> NodeMouseClick;
        public event ItemDragEventHandler ItemDrag;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Collection<NodeControl> NodeControls => nodeControls;

        [Browsable(false)]
        public TreeNodeAdv Root => root;

        public ITreeModel Model
        {
            get => model;
            set
            {
                if (model == value) return;
                if (model != null)
                {
                    model.StructureChanged -= Model_StructureChanged;
                    model.NodesChanged -= Model_NodesChanged;
                }
                model = value;
                if (model != null)
                {
                    model.StructureChanged += Model_StructureChanged;
                    model.NodesChanged += Model_NodesChanged;
                }
                root = NewRoot();
                SelectedNode = null;
                Invalidate();
            }
        }

        [Browsable(false)]
        public TreeNodeAdv SelectedNode
        {
            get => selectedNode;
            set
            {
                if (selectedNode == value) return;
                selectedNode = value;
                Invalidate();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The value is stored but never read here. The real TreeViewAdv also has Multi and
        /// MultiSameParent modes and a SelectedNodes list, which this stub lacks.
        /// </summary>
        public TreeSelectionMode SelectionMode { get; set; }

        /// <summary>Each row is as high as its tallest cell; otherwise rows are 16 pixels.</summary>
        public bool AutoRowHeight { get; set; }

        /// <summary>The selection is drawn only while the tree has the focus.</summary>
        public bool HideSelection { get; set; }

        public bool ShowNodeToolTips { get; set; }

        /// <summary>Gives the tooltips of the node controls that have no provider of their own.</summary>
        public IToolTipProvider DefaultToolTipProvider { get; set; }

        /// <summary>Outlines the dragged nodes while they are dragged.</summary>
        public bool DisplayDraggingNodes { get; set; }

        public Color DragDropMarkColor { get; set; } = Color.Black;

        /// <summary>Colour of the expand and collapse boxes.</summary>
        public Color LineColor { get; set; } = SystemColors.ControlDark;

        [Browsable(false)]
        public DropPosition DropPosition => dropPosition;

        /// <summary>The model objects from the top down to the node; null for a node no longer in the tree.</summary>
        public TreePath GetPath(TreeNodeAdv node)
        {
            var path = new List<object>();
            for (TreeNodeAdv n = node; n != root; n = n.Parent)
            {
                if (n == null) return null;
                path.Insert(0, n.Tag);
            }
            return new TreePath(path.ToArray());
        }

        public TreeNodeAdv FindNodeByTag(object tag)
        {
            return FindNodeByTag(root, tag);
        }

        private static TreeNodeAdv FindNodeByTag(TreeNodeAdv parent, object tag)
        {
            foreach (TreeNodeAdv node in parent.Children)
            {
                if (Equals(node.Tag, tag)) return node;
                TreeNodeAdv found = FindNodeByTag(node, tag);
                if (found != null) return found;
            }
            return null;
        }

        public void DoDragDropSelectedNodes(DragDropEffects allowedEffects)
        {
            if (selectedNode == null) return;
            draggedNodes = new[] { selectedNode };
            try
            {
                DoDragDrop(draggedNodes, allowedEffects);
            }
            finally
            {
                draggedNodes = null;
                dropPosition = new DropPosition();
                Invalidate();
            }
        }

        #region model and nodes

        private TreeNodeAdv NewRoot()
        {
            var node = new TreeNodeAdv(this, null);
            node.Expand();
            return node;
        }

        internal void ReadChildren(TreeNodeAdv node)
        {
            if (node.childrenRead) return;
            node.childrenRead = true;
            if (model == null) return;
            TreePath path = GetPath(node);
            if (path == null || (node != root && model.IsLeaf(path))) return;
            foreach (object item in model.GetChildren(path))
            {
                node.children.Add(new TreeNodeAdv(this, item) { Parent = node });
            }
        }

        internal void OnNodeExpandedChanged(TreeNodeAdv node)
        {
            Invalidate();
            (node.IsExpanded ? Expanded : Collapsed)?.Invoke(this, new TreeViewAdvEventArgs(node));
        }

        private TreeNodeAdv FindNode(TreePath path)
        {
            TreeNodeAdv node = root;
            foreach (object item in path.FullPath)
            {
                node = node.Children.FirstOrDefault(child => Equals(child.Tag, item));
                if (node == null) return null;
            }
            return node;
        }

        private void Model_StructureChanged(object sender, TreePathEventArgs e)
        {
            TreeNodeAdv node = FindNode(e.Path);
            if (node == null) return;
            // The children are read again from the model: they come back collapsed.
            foreach (TreeNodeAdv child in node.children) child.Parent = null;
            node.children.Clear();
            node.childrenRead = false;
            if (selectedNode != null && GetPath(selectedNode) == null) SelectedNode = null;
            Invalidate();
        }

        private void Model_NodesChanged(object sender, TreeModelEventArgs e)
        {
            Invalidate();
        }

        private bool HasChildren(TreeNodeAdv node)
        {
            return node.Children.Count > 0;
        }

        private List<TreeNodeAdv> VisibleNodes()
        {
            var nodes = new List<TreeNodeAdv>();
            AddVisible(root, nodes);
            return nodes;
        }

        private static void AddVisible(TreeNodeAdv parent, List<TreeNodeAdv> nodes)
        {
            foreach (TreeNodeAdv node in parent.Children)
            {
                nodes.Add(node);
                if (node.IsExpanded) AddVisible(node, nodes);
            }
        }

        #endregion

        #region layout and drawing

        private sealed class Row
        {
            public TreeNodeAdv Node;
            public Rectangle Bounds;
            public Rectangle Expander;
            public readonly List<KeyValuePair<NodeControl, Rectangle>> Cells = new List<KeyValuePair<NodeControl, Rectangle>>();
        }

        private List<Row> LayoutRows(Graphics graphics)
        {
            var rows = new List<Row>();
            int y = 0;
            foreach (TreeNodeAdv node in VisibleNodes())
            {
                var row = new Row { Node = node };
                int x = (node.Level - 1) * Indent;
                int expanderX = x;
                x += Indent;
                int height = 0;
                var context = new DrawContext { Graphics = graphics, Font = Font };
                foreach (NodeControl control in nodeControls)
                {
                    if (!control.IsVisible(node)) continue;
                    x += control.LeftMargin;
                    Size size = control.MeasureSize(node, context);
                    x += size.Width;
                    height = Math.Max(height, size.Height);
                    row.Cells.Add(new KeyValuePair<NodeControl, Rectangle>(control, new Rectangle(x - size.Width, y, size.Width, 0)));
                }
                height = AutoRowHeight ? Math.Max(height, RowHeight) : RowHeight;
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    Rectangle cell = row.Cells[i].Value;
                    row.Cells[i] = new KeyValuePair<NodeControl, Rectangle>(row.Cells[i].Key, new Rectangle(cell.X, y, cell.Width, height));
                }
                row.Bounds = new Rectangle(0, y, x, height);
                if (HasChildren(node)) row.Expander = new Rectangle(expanderX, y, Indent, height);
                rows.Add(row);
                y += height;
            }
            return rows;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            List<Row> rows = LayoutRows(e.Graphics);
            var content = new Size(rows.Count == 0 ? 0 : rows.Max(r => r.Bounds.Right), rows.Count == 0 ? 0 : rows[rows.Count - 1].Bounds.Bottom);
            if (AutoScrollMinSize != content) AutoScrollMinSize = content;

            Graphics g = e.Graphics;
            g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            bool showSelection = Focused || !HideSelection;
            using (var linePen = new Pen(LineColor))
            {
                foreach (Row row in rows)
                {
                    if (!row.Expander.IsEmpty) DrawExpander(g, linePen, row.Expander, row.Node.IsExpanded);
                    foreach (var cell in row.Cells)
                    {
                        var context = new DrawContext { Graphics = g, Bounds = cell.Value, Font = Font, Selected = showSelection && row.Node == selectedNode };
                        cell.Key.Draw(row.Node, context);
                    }
                    if (DisplayDraggingNodes && draggedNodes != null && draggedNodes.Contains(row.Node))
                        ControlPaint.DrawFocusRectangle(g, row.Bounds);
                    if (dropPosition.Node == row.Node) DrawDropMark(g, row.Bounds);
                }
            }
        }

        /// <summary>
        /// Only the plus and minus box is drawn. When ShowLines is set, the real TreeViewAdv also
        /// draws lines joining the nodes; this stub never does.
        /// </summary>
        private static void DrawExpander(Graphics g, Pen pen, Rectangle area, bool expanded)
        {
            var box = new Rectangle(area.X + (area.Width - 9) / 2, area.Y + (area.Height - 9) / 2, 8, 8);
            g.DrawRectangle(pen, box);
            int middleY = box.Y + 4, middleX = box.X + 4;
            g.DrawLine(pen, box.X + 2, middleY, box.Right - 2, middleY);
            if (!expanded) g.DrawLine(pen, middleX, box.Y + 2, middleX, box.Bottom - 2);
        }

        private void DrawDropMark(Graphics g, Rectangle row)
        {
            using (var pen = new Pen(DragDropMarkColor, 2))
            {
                if (dropPosition.Position == NodePosition.Before) g.DrawLine(pen, row.Left, row.Top, row.Right, row.Top);
                else if (dropPosition.Position == NodePosition.After) g.DrawLine(pen, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
                else g.DrawRectangle(pen, row.X, row.Y, row.Width - 1, row.Height - 1);
            }
        }

        /// <summary>The row and node control under a point of the client area.</summary>
        private Row HitTest(Point client, out NodeControl control, out bool onExpander)
        {
            var point = new Point(client.X - AutoScrollPosition.X, client.Y - AutoScrollPosition.Y);
            control = null;
            onExpander = false;
            Row row = LayoutRows(measureGraphics).FirstOrDefault(r => point.Y >= r.Bounds.Top && point.Y < r.Bounds.Bottom);
            if (row == null) return null;
            onExpander = row.Expander.Contains(point);
            foreach (var cell in row.Cells)
            {
                if (cell.Value.Contains(point)) control = cell.Key;
            }
            return row;
        }

        #endregion

        #region mouse, keyboard and drag and drop

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            mouseDownNode = null;
            Row row = HitTest(e.Location, out NodeControl control, out bool onExpander);
            if (row == null) return;
            if (onExpander)
            {
                row.Node.IsExpanded = !row.Node.IsExpanded;
                return;
            }
            var args = new TreeNodeAdvMouseEventArgs(e) { Node = row.Node, Control = control };
            control?.MouseDown(args);
            if (args.Handled) return;
            mouseDownNode = row.Node;
            mouseDownPoint = e.Location;
            if (e.Button == MouseButtons.Left) SelectedNode = row.Node;
        }

        /// <summary>
        /// A click is only raised here. Unlike the real TreeViewAdv, a double click neither raises
        /// NodeMouseDoubleClick nor expands the node in this stub.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            TreeNodeAdv down = mouseDownNode;
            mouseDownNode = null;
            Row row = HitTest(e.Location, out NodeControl control, out _);
            if (row == null || row.Node != down) return;
            var args = new TreeNodeAdvMouseEventArgs(e) { Node = down, Control = control };
            NodeMouseClick?.Invoke(this, args);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (mouseDownNode != null && e.Button == MouseButtons.Left)
            {
                Size drag = SystemInformation.DragSize;
                if (Math.Abs(e.X - mouseDownPoint.X) > drag.Width / 2 || Math.Abs(e.Y - mouseDownPoint.Y) > drag.Height / 2)
                {
                    TreeNodeAdv node = mouseDownNode;
                    mouseDownNode = null;
                    ItemDrag?.Invoke(this, new ItemDragEventArgs(MouseButtons.Left, node));
                }
                return;
            }
            if (e.Button == MouseButtons.None) UpdateToolTip(e.Location);
        }

        private void UpdateToolTip(Point location)
        {
            string text = null;
            if (ShowNodeToolTips)
            {
                Row row = HitTest(location, out NodeControl control, out _);
                IToolTipProvider provider = control?.ToolTipProvider ?? DefaultToolTipProvider;
                if (row != null && control != null && provider != null) text = provider.GetToolTip(row.Node, control);
            }
            if (text == toolTipText) return;
            toolTipText = text;
            if (toolTip == null) toolTip = new ToolTip();
            toolTip.SetToolTip(this, text ?? string.Empty);
        }

        /// <summary>
        /// Only incremental search is handled. In the real TreeViewAdv, arrow keys move the
        /// selection and expand or collapse nodes; here they do nothing.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            NodeTextBox textBox = nodeControls.OfType<NodeTextBox>().FirstOrDefault(c => c.IncrementalSearchEnabled);
            if (e.Handled || textBox == null || char.IsControl(e.KeyChar)) return;
            if ((DateTime.Now - lastSearchKey).TotalSeconds > 1) searchText = string.Empty;
            lastSearchKey = DateTime.Now;
            searchText += e.KeyChar;
            List<TreeNodeAdv> nodes = VisibleNodes();
            int start = Math.Max(0, nodes.IndexOf(selectedNode));
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeNodeAdv node = nodes[(start + i) % nodes.Count];
                if (textBox.GetLabel(node).StartsWith(searchText, StringComparison.CurrentCultureIgnoreCase))
                {
                    SelectedNode = node;
                    e.Handled = true;
                    return;
                }
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            Point client = PointToClient(new Point(drgevent.X, drgevent.Y));
            Row row = HitTest(client, out _, out _);
            dropPosition = new DropPosition();
            if (row != null)
            {
                int y = client.Y - AutoScrollPosition.Y - row.Bounds.Y;
                dropPosition.Node = row.Node;
                dropPosition.Position = y < row.Bounds.Height / 4 ? NodePosition.Before
                    : y >= row.Bounds.Height * 3 / 4 ? NodePosition.After : NodePosition.Inside;
            }
            Invalidate();
            base.OnDragOver(drgevent);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            dropPosition = new DropPosition();
            Invalidate();
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            dropPosition = new DropPosition();
            Invalidate();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolTip?.Dispose();
                measureGraphics.Dispose();
            }
            base.Dispose(disposing);
        }

        private sealed class NodeControlCollection : Collection<NodeControl>
        {
            private readonly TreeViewAdv tree;

            public NodeControlCollection(TreeViewAdv tree) { this.tree = tree; }

            protected override void InsertItem(int index, NodeControl item)
            {
                base.InsertItem(index, item);
                item.Parent = tree;
                tree.Invalidate();
            }

            protected override void SetItem(int index, NodeControl item)
            {
                this[index].Parent = null;
                base.SetItem(index, item);
                item.Parent = tree;
                tree.Invalidate();
            }

            protected override void RemoveItem(int index)
            {
                this[index].Parent = null;
                base.RemoveItem(index);
                tree.Invalidate();
            }
        }
    }
}
