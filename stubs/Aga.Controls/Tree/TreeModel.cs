// Stand-in for the Aga.Controls tree model types (TreeViewAdv library, not served).
using System;
using System.Collections;

namespace Aga.Controls.Tree
{
    /// <summary>The data behind a TreeViewAdv: the children of a path and whether a path is a leaf.</summary>
    public interface ITreeModel
    {
        IEnumerable GetChildren(TreePath treePath);
        bool IsLeaf(TreePath treePath);
        /// <summary>The nodes listed in the arguments changed their look (text, check state...).</summary>
        event EventHandler<TreeModelEventArgs> NodesChanged;
        /// <summary>The children below the path must be read again.</summary>
        event EventHandler<TreePathEventArgs> StructureChanged;
    }

    /// <summary>Base of a model: raises the change events for its subclass.</summary>
    public abstract class TreeModelBase : ITreeModel
    {
        public abstract IEnumerable GetChildren(TreePath treePath);
        public abstract bool IsLeaf(TreePath treePath);

        public event EventHandler<TreeModelEventArgs> NodesChanged;
        public event EventHandler<TreePathEventArgs> StructureChanged;

        protected void OnNodesChanged(TreeModelEventArgs args)
        {
            NodesChanged?.Invoke(this, args);
        }

        protected void OnStructureChanged(TreePathEventArgs args)
        {
            StructureChanged?.Invoke(this, args);
        }
    }

    /// <summary>The model objects from the top of the tree down to one node.</summary>
    public class TreePath
    {
        public static readonly TreePath Empty = new TreePath();
        private readonly object[] path;

        public TreePath() { path = new object[0]; }

        public TreePath(object[] path) { this.path = (object[])path.Clone(); }

        public object[] FullPath => (object[])path.Clone();

        public object LastNode => path.Length > 0 ? path[path.Length - 1] : null;

        public bool IsEmpty() => path.Length == 0;
    }

    public class TreePathEventArgs : EventArgs
    {
        public TreePathEventArgs(TreePath path) { Path = path ?? TreePath.Empty; }

        public TreePath Path { get; }
    }

    public class TreeModelEventArgs : TreePathEventArgs
    {
        public TreeModelEventArgs(TreePath parent, object[] children) : base(parent) { Children = children; }

        public object[] Children { get; }
    }
}
