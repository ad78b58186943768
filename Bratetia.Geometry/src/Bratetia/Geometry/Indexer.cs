/*
 * Keeps bounding boxes in a binary tree that splits on X1, X2, Y1 and Y2 in turn, one coordinate
 * per depth, so a box query can skip subtrees that cannot overlap it. Add and Overlapping both
 * start at the root with the same depth-to-coordinate order, and Disconnect and ReIndex keep that
 * order by re-adding nodes from the root. One cursor, currentNode, serves in-order iteration
 * through Start and Next and is also moved or cleared by adding, removing and querying.
 */
extern alias BratetiaMath;
using System;
using System.Collections;

namespace Bratetia.Geometry
{
    /// <summary>
    /// LowerChild holds items that compared smaller on this node's split coordinate, and UpperChild
    /// holds the rest, ties included.
    /// </summary>
    public class IndexNode
    {
        internal IndexNode LowerChild;
        internal IndexNode UpperChild;
        internal IndexNode Parent;
        internal IIndexable Indexable;

        internal IndexNode(IIndexable  info)
        {
            this.Indexable = info;
        }
        public IIndexable Info
        {
            get { return Indexable; }
        }
    }

    public class Indexer
    {
        private IndexNode root = null;
        /// <summary>
        /// Iteration cursor; null means either before the first item or past the last.
        /// </summary>
        private IndexNode currentNode = null;

        public Indexer()
        {
        }

        /// <summary>
        /// Items are added in collection order, which decides the tree's shape; an item with X1
        /// &gt; X2 or Y1 &gt; Y2 throws.
        /// </summary>
        public static Indexer SpatialIndex(GeometryCollection gc)
        {
            Indexer sg = new Indexer();
            foreach (IIndexable ig in gc)
            {
                sg.Add(ig);
            }
            return sg;
        }

        #region Propiedades de lectura y escritura
        /// <summary>
        /// Counts by a full in-order walk, one step per item, then puts the cursor back where it
        /// was.
        /// </summary>
        public int Count
        {
            get
            {
                IndexNode ptr = currentNode; int n = 0;
                Start();
                while (Next()!= null)
                    n++;
                currentNode = ptr;
                return n;
            }
        }

        public IndexNode CurrentNode
        {
            get{return currentNode;}
            set{currentNode=value;}
        }

        /// <summary>
        /// Throws NullReferenceException when the cursor is null. Setting it leaves the node where
        /// the old bounds placed it.
        /// </summary>
        public IIndexable Current
        {
            get{ return currentNode.Indexable;}
            set{currentNode.Indexable = value;}
        }
        #endregion

        #region Métodos de navegación y consulta
        public void Add(IIndexable info)
        {
            if (info.X1 > info.X2 || info.Y1 > info.Y2)
                throw new ArgumentException("Incorrect item boundaries");
            Add( new IndexNode( info));
        }

        public void Clear()
        {
            Remove(null);
        }
        /// <summary>
        /// Cuts off the node together with its whole subtree, without re-adding the descendants as
        /// Disconnect does. Null or the root empties the tree, and the cursor is cleared in every
        /// case.
        /// </summary>
        public void Remove(IndexNode ptr)
        {
            if (ptr == null || ptr == root)
            {
                currentNode = root = null;
            }
            else
            {
                if (ptr.Parent.UpperChild == ptr)
                    ptr.Parent.UpperChild = null;
                else
                    ptr.Parent.LowerChild = null;
                currentNode = null;
            }
        }

        /// <summary>
        /// Items come back in tree pre-order and the cursor is left null; OverlappingNodes returns
        /// the nodes instead, for Disconnect or ReIndex(IndexNode).
        /// </summary>
        public ArrayList Overlapping(IIndexable ig)
        {
            ArrayList states = new ArrayList();
            Overlapping(ig, states, 0, root, false);
            return states;

        }

        public ArrayList OverlappingNodes(IIndexable ig)
        {
            ArrayList states = new ArrayList();
            Overlapping(ig, states,0, root, true);
            return states;

        }

        /// <summary>
        /// Meant for use after an item's bounds change. A new IndexNode is created for the item, so
        /// the node passed in is no longer part of the tree.
        /// </summary>
        public void ReIndex(IndexNode node)
        {
            currentNode = node;
            Disconnect();
            Add(node.Indexable);
        }

        /// <summary>
        /// A temporary Indexer holds the old root while this one is emptied, then every item is
        /// added again in in-order sequence, giving new nodes and a new shape.
        /// </summary>
        public void ReIndex()
        {
            Indexer aux = new Indexer();
            aux.root = root;
            Remove(null);
            aux.Start();
            while (aux.Next() != null)
            {
                Add(aux.currentNode.Indexable);
            }
        }

        public void Disconnect(IndexNode node)
        {
            currentNode = node;
            Disconnect();
        }

        #region Navegación
        /// <summary>
        /// The descendants are re-added from the root because their places depended on the removed
        /// node's split. The cursor ends on the last node re-added, or null if there were none.
        /// </summary>
        public void Disconnect()
        {
            if (currentNode == null)
            {
                return;
            }

            if (currentNode == root)
            {
                root = null; // Borrado de la raiz
            }
            else
            {
                IndexNode parent = currentNode.Parent;
                if (parent.LowerChild == currentNode)
                    parent.LowerChild = null;
                else
                    parent.UpperChild = null;
            }
            IndexNode ptr = currentNode;
            currentNode = null;
            if (ptr.LowerChild != null)
                Insert(ptr.LowerChild);
            if (ptr.UpperChild != null)
                Insert(ptr.UpperChild);
        }
        public void Start()
        {
            currentNode = null;
        }

        /// <summary>
        /// In-order successor: the leftmost node of the upper subtree, or else the first ancestor
        /// reached from its lower side. Past the end both the result and the cursor are null, so
        /// the next call restarts from First.
        /// </summary>
        public IndexNode Next()
        {
            if (currentNode == null)
                return First();

            // si existe hijo derecho, pasamos a la izquierda del registro mas a la izquierda del hijo derecho
            if (currentNode.UpperChild != null)
                return Left(currentNode.UpperChild);

            // si estoy por el lado izquierdo
            // Retorno al primer registro que es padre por la derecha
            IndexNode ptr;
            do
            {
                ptr = currentNode;
                currentNode = currentNode.Parent;
                if (currentNode == null)
                    return null;
            }
            while (currentNode.LowerChild != ptr);
            return currentNode;
        }
        #endregion

        #endregion

        #region Métodos privados
        /// <summary>
        /// Example: under a root with X1 = 5, a box with X1 = 5 goes upper because Compare uses a
        /// strict &lt;, and at the next depth it is compared on X2. The cursor is left on the new
        /// node.
        /// </summary>
        private void Add(IndexNode newNode)
        {
            // Insercion en árbol vacío
            if (root == null)
            {
                currentNode = root = newNode;
                newNode.Parent = null;
                newNode.LowerChild = null;
                newNode.UpperChild = null;
                return;
            }

            int dimension = 0;
            bool lessThan = false;
            IndexNode parent = null; IndexNode node = root;

            // Localizar posición de inserción
            while (node != null)
            {
                parent = node;
                lessThan = Compare(newNode.Indexable, node.Indexable, dimension);
                node = lessThan ? node.LowerChild : node.UpperChild;
                dimension = (dimension + 1) % 4;
            }
            // Insertar en la posición localizada
            node = currentNode = newNode;
            node.Parent = parent;
            // Nodes coming from Insert still carry links from their old place, so the links are
            // reset here.
            newNode.LowerChild = null;
            newNode.UpperChild = null;
            if (lessThan)
                parent.LowerChild = node;
            else
                parent.UpperChild = node;
            return;
        }

        /// <summary>
        /// The subtree's nodes are collected in a separate Indexer before any are added, because
        /// Add rewrites each node's links and would break a walk still in progress.
        /// </summary>
        private void Insert(IndexNode subTreePtr)
        {
            subTreePtr.Parent = null;
            ArrayList nodes = new ArrayList();

            Indexer indexer = new Indexer();
            indexer.root = subTreePtr;
            indexer.Start();
            while (indexer.Next() != null)
            {
                nodes.Add(indexer.currentNode);
            }
            foreach (object o in nodes)
            {
                IndexNode nn  = (IndexNode)o;
                Add(nn);
            }
        }

        /// <summary>
        /// Coordinate 0 is X1, 1 is X2, 2 is Y1, and 3 or any other value is Y2.
        /// </summary>
        private bool Compare(IIndexable first, IIndexable second, int dimension)
        {
            switch (dimension)
            {
                case 0:
                    return first.X1 < second.X1;
                case 1:
                    return first.X2 < second.X2;
                case 2:
                    return first.Y1 < second.Y1;
                default:
                    return first.Y2 < second.Y2;
            }
        }

        private void Overlapping(IIndexable mobr , ArrayList states, int coord, IndexNode currentRoot, bool addNodes)
        {
            if (currentRoot == null)
                return;

            IIndexable currentmobr = currentRoot.Indexable;

            // Closed intervals, so boxes that only touch at an edge or corner count as
            // overlapping.
            if (mobr.X2 >= currentmobr.X1 && mobr.X1 <= currentmobr.X2 &&
                mobr.Y2 >= currentmobr.Y1 && mobr.Y1 <= currentmobr.Y2)
            {
                if (addNodes)
                    states.Add(currentRoot);
                else
                    states.Add(currentmobr);
            }

            // At X1 or Y1 splits the upper side holds values at least this node's. With a query X
            // of 0 to 10 and a node X1 of 12, no upper box can reach 10, so that side is skipped.
            // At X2 or Y2 splits the lower side is pruned the same way against the query's X1 or
            // Y1.
            bool lessThan = false;
            switch (coord)
            {
                case 0:
                    lessThan = (currentmobr.X1 <= mobr.X2);
                    break;
                case 1:
                    lessThan = (currentmobr.X2 >= mobr.X1);
                    break;
                case 2:
                    lessThan = (currentmobr.Y1 <= mobr.Y2);
                    break;
                default:
                    lessThan = (currentmobr.Y2 >= mobr.Y1);
                    break;
            }

            int nCoord = (coord + 1) % 4;
            if (coord == 0 || coord == 2)
            {
                Overlapping(mobr, states, nCoord, currentRoot.LowerChild, addNodes);
                if (lessThan)
                    Overlapping(mobr, states, nCoord, currentRoot.UpperChild, addNodes);
            }
            else
            {
                Overlapping(mobr, states, nCoord, currentRoot.UpperChild, addNodes);
                if (lessThan)
                    Overlapping(mobr, states, nCoord, currentRoot.LowerChild, addNodes);
            }
            // Every recursive call clears the cursor, so a query ends any iteration in progress.
            currentNode=null;
        }

        private IndexNode First()
        {
            return Left(root);
        }

        /// <summary>
        /// Moves the cursor down the lower links to the leftmost node, or clears it when curr is
        /// null; Right does the same along upper links.
        /// </summary>
        private IndexNode Left(IndexNode curr)
        {
            currentNode = null;
            if (curr == null)
                return null;

            currentNode = curr;
            while (currentNode.LowerChild != null)
                currentNode = currentNode.LowerChild;

            return currentNode;
        }

        private IndexNode Right(IndexNode curr)
        {
            currentNode = null;
            if (curr == null)
                return null;

            currentNode = curr;
            while (currentNode.UpperChild != null)
                currentNode = currentNode.UpperChild;

            return currentNode;
        }

        /// <summary>
        /// Distance between the centres of the two boxes.
        /// </summary>
        private double Distance(IIndexable mobr1, IIndexable mobr2)
        {
                double xa = (mobr1.X1 + mobr1.X2) / 2;
                double ya = (mobr1.Y1 + mobr1.Y2) / 2;
                double xb = (mobr2.X1 + mobr2.X2) / 2;
                double yb = (mobr2.Y1 + mobr2.Y2) / 2;

                return BratetiaMath::Bratetia.Math.Math.Distance(xa, ya, xb, yb);
        }


        #endregion

    }
}
