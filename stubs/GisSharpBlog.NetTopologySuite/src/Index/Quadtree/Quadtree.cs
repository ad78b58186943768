// Stand-in for GisSharpBlog.NetTopologySuite's Quadtree, over NetTopologySuite's Quadtree.
using System.Collections;
using GeoAPI.Geometries;
using GisSharpBlog.NetTopologySuite.Geometries;

namespace GisSharpBlog.NetTopologySuite.Index.Quadtree
{
    public class Quadtree
    {
        private readonly global::NetTopologySuite.Index.Quadtree.Quadtree<object> tree =
            new global::NetTopologySuite.Index.Quadtree.Quadtree<object>();

        public int Count
        {
            get { return tree.Count; }
        }

        public int Depth
        {
            get { return tree.Depth; }
        }

        public void Insert(IEnvelope itemEnv, object item)
        {
            tree.Insert(Envelope.ToNts(itemEnv), item);
        }

        public bool Remove(IEnvelope itemEnv, object item)
        {
            return tree.Remove(Envelope.ToNts(itemEnv), item);
        }

        /// <summary>Items whose nodes meet the envelope (candidates, not filtered by their own boxes).</summary>
        public IList Query(IEnvelope searchEnv)
        {
            return ToArrayList(tree.Query(Envelope.ToNts(searchEnv)));
        }

        public void Query(IEnvelope searchEnv, IItemVisitor visitor)
        {
            foreach (object item in tree.Query(Envelope.ToNts(searchEnv)))
                visitor.VisitItem(item);
        }

        public IList QueryAll()
        {
            return ToArrayList(tree.QueryAll());
        }

        private static ArrayList ToArrayList(System.Collections.Generic.IEnumerable<object> items)
        {
            ArrayList list = new ArrayList();
            foreach (object item in items)
                list.Add(item);
            return list;
        }
    }
}
