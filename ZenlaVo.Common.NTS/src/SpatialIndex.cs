/*
 * Adapts the NetTopologySuite quadtree to ISpatialIndex by turning each DoubleBox into an Envelope
 * before insert, remove or query. One wrapped tree holds all items, and Count, QueryAll and both
 * Query overloads read from it. The list query re-checks each candidate against the query box,
 * while the visitor query forwards candidates unchanged.
 */
using System.Collections;
using GeoAPI.Geometries;
using GisSharpBlog.NetTopologySuite.Geometries;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.SpatialIndex.Quadtree
{
    public class Quadtree : ISpatialIndex
    {
        private readonly GisSharpBlog.NetTopologySuite.Index.Quadtree.Quadtree index;

        public Quadtree()
        {
            index = new GisSharpBlog.NetTopologySuite.Index.Quadtree.Quadtree();
        }


        public int Count
        {
            get { return index.Count; }
        }


        public void Insert(DoubleBox box, object item)
        {
            // Envelope takes both X bounds, then both Y bounds, so the box's min/max values are
            // regrouped into that order.
            IEnvelope env = new Envelope(box.XMin, box.XMax, box.YMin, box.YMax);
            index.Insert(env, item);
        }


        public bool Remove(DoubleBox box, object item)
        {
            IEnvelope env = new Envelope(box.XMin, box.XMax, box.YMin, box.YMax);
            // Returns whether the tree found and removed the item under this envelope.
            return index.Remove(env, item);
        }


        public IList QueryAll()
        {
            return index.QueryAll();
        }


        public IList Query(DoubleBox box)
        {
            IEnvelope env = new Envelope(box.XMin, box.XMax, box.YMin, box.YMax);
            // The quadtree can yield items from nodes near the envelope that lie outside it, so
            // ListVisitor filters them against the box.
            ListVisitor lv = new ListVisitor(box);
            index.Query(env, lv);
            return lv.Items;
        }


        public class ListVisitor : GisSharpBlog.NetTopologySuite.Index.IItemVisitor
        {
            private readonly DoubleBox box;

            public IList Items { get; private set; }

            public ListVisitor(DoubleBox box)
            {
                this.box = box;
                Items = new ArrayList();
            }

            public void VisitItem(object item)
            {
                // Items that are neither IGeometryEntity nor IGeometryShape skip both checks and
                // are always added, while one implementing both must pass both.
                if (item is IGeometryEntity)
                {
                    DoubleBox itemBox = ((IGeometryEntity) item).Shape.Box;
                    if (!box.Solapa(itemBox)) return;
                }
                if (item is IGeometryShape)
                {
                    DoubleBox itemBox = ((IGeometryShape) item).Box;
                    if (!box.Solapa(itemBox)) return;
                }
                Items.Add(item);
            }
        }


        public void Query(DoubleBox box, ISpatialIndexItemVisitor visitor)
        {
            IEnvelope env = new Envelope(box.XMin, box.XMax, box.YMin, box.YMax);
            // No box filtering happens here, so the caller's visitor receives every candidate the
            // tree yields.
            IndexVisitor iv = new IndexVisitor(visitor);
            index.Query(env, iv);
        }


        private class IndexVisitor : GisSharpBlog.NetTopologySuite.Index.IItemVisitor
        {
            private readonly ISpatialIndexItemVisitor visitor;

            public IndexVisitor(ISpatialIndexItemVisitor visitor)
            {
                this.visitor = visitor;
            }


            public void VisitItem(object item)
            {
                visitor.VisitItem(item);
            }
        }
    }
}
