/*
 * Stores IIndexable items in a quadtree of nodes, each node keeping the items whose envelope fits
 * none of its four children. Insert descends to the deepest fitting child and splits an
 * overflowing leaf, then re-inserts its items. Overlapping and GetAllItems both fill a new list
 * through Collect on each call, and a null rectangle there means no filter. Remove and Contains
 * act on this node alone.
 */
using System.Collections.Generic;
using Bratetia.Geometry;

namespace Indexing
{
    /// <summary>
    /// Quadtree node of QuadTreeIndexerEx: an item stays in the deepest node whose bounds hold its
    /// whole envelope; a node splits in four once it holds more than MaxItems and its quarters
    /// are still larger than the optimum size.
    /// </summary>
    internal partial class IndexNodeEx
    {
        public void Insert(IndexItemEx item, double optimusRectSize)
        {
            IndexNodeEx child = ChildHolding(item.Envelope);
            if (child != null)
            {
                child.Insert(item, optimusRectSize);
                return;
            }
            item.Parent = this;
            Items.Add(item);
            // A split needs a leaf with more than MaxItems items whose half side still reaches the
            // optimum; with optimum 30, a 64-wide node splits but its 32-wide children do not.
            if (ChildNorthWest == null && Items.Count > MaxItems
                && System.Math.Max(Box.Width, Box.Height) / 2 >= optimusRectSize)
                Split(optimusRectSize);
        }

        private void Split(double optimusRectSize)
        {
            XPoint c = Box.Center;
            ChildNorthWest = new IndexNodeEx(this, new XBox(Box.X1, c.Y, c.X, Box.Y2), MaxItems);
            ChildNorthEast = new IndexNodeEx(this, new XBox(c.X, c.Y, Box.X2, Box.Y2), MaxItems);
            ChildSouthWest = new IndexNodeEx(this, new XBox(Box.X1, Box.Y1, c.X, c.Y), MaxItems);
            ChildSouthEast = new IndexNodeEx(this, new XBox(c.X, Box.Y1, Box.X2, c.Y), MaxItems);
            List<IndexItemEx> items = Items;
            // Old items are re-inserted through Insert, so each moves to a child that holds it
            // whole, and items straddling the center stay here.
            Items = new List<IndexItemEx>();
            foreach (IndexItemEx item in items)
                Insert(item, optimusRectSize);
        }

        private IndexNodeEx ChildHolding(XBox envelope)
        {
            if (ChildNorthWest == null)
                return null;
            foreach (IndexNodeEx child in new IndexNodeEx[] { ChildNorthWest, ChildNorthEast, ChildSouthWest, ChildSouthEast })
                if (child.Bounds.Contains(envelope))
                    return child;
            return null;
        }

        public void Remove(IndexItemEx item)
        {
            // Only this node's list is searched, so the item must be removed at its Parent node.
            Items.Remove(item);
        }

        public void Clear()
        {
            Items.Clear();
            if (ChildNorthWest != null)
                foreach (IndexNodeEx child in new IndexNodeEx[] { ChildNorthWest, ChildNorthEast, ChildSouthWest, ChildSouthEast })
                    child.Clear();
            // With the children gone the node is a leaf again.
            ChildNorthWest = ChildNorthEast = ChildSouthWest = ChildSouthEast = null;
        }

        public bool Contains(XBox box)
        {
            // This is the same Bounds test that ChildHolding uses to choose where an item goes.
            return Bounds.Contains(box);
        }

        public List<IIndexable> Overlapping(XPoint point)
        {
            return Overlapping(new XBox(point));
        }

        /// <summary>
        /// The items whose envelope overlaps the box (edges included).
        /// </summary>
        public List<IIndexable> Overlapping(XBox rect)
        {
            List<IIndexable> found = new List<IIndexable>();
            Collect(rect, found);
            return found;
        }

        private void Collect(XBox rect, List<IIndexable> found)
        {
            // A null rect disables both the pruning and the item test, which is how GetAllItems
            // gets every item.
            if (rect != null && !Box.Overlaps(rect))
                return;
            foreach (IndexItemEx item in Items)
                if (rect == null || item.Envelope.Overlaps(rect))
                    found.Add(item.Indexable);
            if (ChildNorthWest != null)
                foreach (IndexNodeEx child in new IndexNodeEx[] { ChildNorthWest, ChildNorthEast, ChildSouthWest, ChildSouthEast })
                    child.Collect(rect, found);
        }

        public List<IIndexable> GetAllItems()
        {
            List<IIndexable> found = new List<IIndexable>();
            Collect(null, found);
            return found;
        }
    }
}
