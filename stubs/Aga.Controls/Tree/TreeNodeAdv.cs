// Stand-in for Aga.Controls.Tree.TreeNodeAdv (TreeViewAdv library, not served).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aga.Controls.Tree
{
    /// <summary>
    /// One node shown by a TreeViewAdv, wrapping a model object (Tag). Its children are read from
    /// the model the first time they are asked for.
    /// </summary>
    public class TreeNodeAdv
    {
        internal readonly List<TreeNodeAdv> children = new List<TreeNodeAdv>();
        internal bool childrenRead;
        private readonly TreeViewAdv tree;
        private bool isExpanded;

        internal TreeNodeAdv(TreeViewAdv tree, object tag)
        {
            this.tree = tree;
            Tag = tag;
        }

        public object Tag { get; }

        public TreeNodeAdv Parent { get; internal set; }

        public TreeViewAdv Tree => tree;

        /// <summary>The hidden root is level 0, its children level 1 and so on.</summary>
        public int Level => Parent == null ? 0 : Parent.Level + 1;

        public ReadOnlyCollection<TreeNodeAdv> Children
        {
            get
            {
                tree.ReadChildren(this);
                return children.AsReadOnly();
            }
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded == value) return;
                isExpanded = value;
                tree.OnNodeExpandedChanged(this);
            }
        }

        public void Expand() { IsExpanded = true; }

        public void Collapse() { IsExpanded = false; }
    }
}
