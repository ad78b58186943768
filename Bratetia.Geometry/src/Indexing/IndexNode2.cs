/*
 * Keeps geometries in a quadtree where each node holds the items whose envelope fits none of its
 * children. Insert pushes an item down to the deepest fitting child; a leaf that overflows splits
 * and sends its items down again. Overlapping and GetAllItems walk the tree and append geometries
 * to the caller's collection. Each item records its holding node in Parent, and Remove works only
 * on the node it is called on.
 */
using System.Collections.Generic;
using Bratetia.Geometry;

namespace Indexing
{
    /// <summary>
    /// Quadtree node of QuadTreeIndexer: an item stays in the deepest node whose bounds hold its
    /// whole envelope; a node splits in four once it holds more than MaxItems and its quarters
    /// are still larger than the optimum size.
    /// </summary>
    internal partial class IndexNode2
    {
        public void Insert(IndexItem item, double optimusRectSize)
        {
            // An envelope that straddles a quarter line fits no child and stays in this node, even
            // after a split.
            IndexNode2 child = ChildHolding(item.Envelope);
            if (child != null)
            {
                child.Insert(item, optimusRectSize);
                return;
            }
            item.Parent = this;
            Items.Add(item);
            // A 100-wide node with optimum 30 splits, since 50 >= 30; its 50-wide children do not,
            // since 25 < 30. Only a leaf can split.
            if (ChildNorthWest == null && Items.Count > MaxItems
                && System.Math.Max(Box.Width, Box.Height) / 2 >= optimusRectSize)
                Split(optimusRectSize);
        }

        private void Split(double optimusRectSize)
        {
            XPoint c = Box.Center;
            // The quarters meet at the center. Re-inserting the old items through Insert sends
            // each one that fits down to a child, and the non-null children keep it from splitting
            // again.
            ChildNorthWest = new IndexNode2(this, new XBox(Box.X1, c.Y, c.X, Box.Y2), MaxItems);
            ChildNorthEast = new IndexNode2(this, new XBox(c.X, c.Y, Box.X2, Box.Y2), MaxItems);
            ChildSouthWest = new IndexNode2(this, new XBox(Box.X1, Box.Y1, c.X, c.Y), MaxItems);
            ChildSouthEast = new IndexNode2(this, new XBox(c.X, Box.Y1, Box.X2, c.Y), MaxItems);
            List<IndexItem> items = Items;
            Items = new List<IndexItem>();
            foreach (IndexItem item in items)
                Insert(item, optimusRectSize);
        }

        private IndexNode2 ChildHolding(XBox envelope)
        {
            if (ChildNorthWest == null)
                return null;
            foreach (IndexNode2 child in new IndexNode2[] { ChildNorthWest, ChildNorthEast, ChildSouthWest, ChildSouthEast })
                if (child.Bounds.Contains(envelope))
                    return child;
            return null;
        }

        public void Remove(IndexItem item)
        {
            // This removes the item only from this node's list, so it must be called on the item's
            // Parent node.
            Items.Remove(item);
        }

        public void Clear()
        {
            Items.Clear();
            if (ChildNorthWest != null)
                foreach (IndexNode2 child in new IndexNode2[] { ChildNorthWest, ChildNorthEast, ChildSouthWest, ChildSouthEast })
                    child.Clear();
            // Dropping the children makes this node a leaf again, able to split on later inserts.
            ChildNorthWest = ChildNorthEast = ChildSouthWest = ChildSouthEast = null;
        }

        public void Overlapping(XPoint point, ref GeometryCollection itemsList)
        {
            // A point is searched as a degenerate box.
            Overlapping(new XBox(point), ref itemsList);
        }

        /// <summary>
        /// Adds the geometries whose envelope overlaps the box (edges included).
        /// </summary>
        public void Overlapping(XBox rect, ref GeometryCollection itemsList)
        {
            // A node whose box misses the rectangle is skipped along with its whole subtree; the
            // items of a node that is kept are then tested by their own envelope.
            if (!Box.Overlaps(rect))
                return;
            foreach (IndexItem item in Items)
                if (item.Envelope.Overlaps(rect))
                    itemsList.Add(item.Geometry);
            if (ChildNorthWest != null)
                foreach (IndexNode2 child in new IndexNode2[] { ChildNorthWest, ChildNorthEast, ChildSouthWest, ChildSouthEast })
                    child.Overlapping(rect, ref itemsList);
        }

        public void GetAllItems(ref GeometryCollection itemsList)
        {
            // Items come out in pre-order: a node's own items before those of its children.
            foreach (IndexItem item in Items)
                itemsList.Add(item.Geometry);
            if (ChildNorthWest != null)
                foreach (IndexNode2 child in new IndexNode2[] { ChildNorthWest, ChildNorthEast, ChildSouthWest, ChildSouthEast })
                    child.GetAllItems(ref itemsList);
        }
    }
}
