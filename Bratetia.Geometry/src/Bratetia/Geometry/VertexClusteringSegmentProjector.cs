/*
 * Snaps vertices onto a set of master areas. IndexMaster must run first: it loads every master
 * ring's vertices into a hash set and its segments into a quadtree, and it resets the cache and
 * the set of segments that received a projection. Project then answers each vertex from that
 * state. It searches the quadtree near the point, prefers a master vertex to a segment, and caches
 * each successful answer, so a repeated vertex comes back as mapped. ClosestPoint gives the foot
 * on a segment, working in UTM unless the tolerance is in longitude/latitude.
 */
#region Using directives
using System.Collections.Generic;
#endregion

namespace Bratetia.Geometry
{
    public static partial class VertexClustering
    {
        internal partial class SegmentProjector
        {
            /// <summary>
            /// Indexes the segments and vertices of the master areas.
            /// </summary>
            private void IndexMaster(GAreaCollection gac)
            {
                // The index box is the areas' box grown by half its larger side plus one; a 10 by
                // 4 box, for example, grows by 6.
                XBox box = new XBox(gac.Box);
                box.Inflate(System.Math.Max(box.Width, box.Height) * 0.5 + 1);
                qtiMaster = new QuadTreeIndexerEx2<GSegment>(box, 1000);
                // Recreating these four collections discards the earlier master, cache and marks,
                // so each call starts over.
                hsMasterVertex = new HashSet<XPoint>();
                hsClusterMasterSegmentNear = new HashSet<GSegment>();
                hssProyectedCluster = new Dictionary<XPoint, ProjectionResult>();
                foreach (GArea ga in gac)
                    foreach (GRing ring in ga)
                        for (int i = 0; i < ring.Count; i++)
                        {
                            hsMasterVertex.Add(ring[i]);
                            // Only consecutive points i-1 and i form segments, so no segment
                            // closes a ring unless the ring repeats its first point. A repeated
                            // point adds no zero-length segment.
                            if (i > 0 && !ring[i - 1].Equals(ring[i]))
                            {
                                GSegment seg = new GSegment(ring[i - 1], ring[i]);
                                qtiMaster.Insert(seg, seg.XBox, null);
                            }
                        }
            }

            /// <summary>
            /// Where a vertex goes on the master areas: onto a master vertex within the tolerance,
            /// else onto the nearest master segment within the tolerance (the foot of the
            /// perpendicular), else nowhere. A vertex already seen gets the same answer, as a
            /// mapped point. tol2 is the squared tolerance.
            /// </summary>
            internal XPoint Project(XPoint p, double tol, double tol2, ToleranceUnits tolUnits, bool roundNewCoordinates, out ProjectionKind kind, out GSegment segNearest)
            {
                ProjectionResult known;
                if (hssProyectedCluster.TryGetValue(p, out known))
                {
                    // A cached answer keeps its point and segment, and its kind turns into the
                    // mapped form of the original vertex or segment kind.
                    kind = known.kind == ProjectionKind.VertexProjected ? ProjectionKind.VertexWithMappedPoint : ProjectionKind.SegmentWithMappedPoint;
                    segNearest = known.segment;
                    return known.point;
                }
                segNearest = null;
                // An exact master vertex is returned as it is, with no segment and without
                // caching.
                if (hsMasterVertex.Contains(p))
                {
                    kind = ProjectionKind.VertexWithMappedPoint;
                    return p;
                }

                XPoint nearestVertex = null;
                double bestVertex = double.MaxValue, bestSegment = double.MaxValue;
                // Candidates come from the quadtree over the DifCluster box for twice the
                // tolerance. Each endpoint is tried as a vertex, and the segment itself as a
                // target.
                foreach (GSegment seg in qtiMaster.Overlapping(DifCluster(p, 2 * tol, tolUnits)))
                {
                    foreach (XPoint v in new XPoint[] { seg.P0, seg.P1 })
                    {
                        double dv = SquaredDistance(p, v, tolUnits);
                        if (dv <= tol2 && dv < bestVertex)
                        {
                            bestVertex = dv;
                            nearestVertex = v;
                        }
                    }
                    double ds = DistanceGeo(seg, p, tolUnits);
                    // ds is held to tol2, the same bound as the squared vertex distances; the
                    // strict less-than keeps the first candidate on ties.
                    if (ds <= tol2 && ds < bestSegment)
                    {
                        bestSegment = ds;
                        segNearest = seg;
                    }
                }

                XPoint result;
                // A vertex within tolerance wins even when a segment is nearer, and segNearest
                // still reports that segment.
                if (nearestVertex != null)
                {
                    kind = ProjectionKind.VertexProjected;
                    result = nearestVertex;
                }
                else if (segNearest != null)
                {
                    kind = ProjectionKind.SegmentProjected;
                    result = new XPoint(ClosestPoint(segNearest, p, tolUnits));
                    if (roundNewCoordinates)
                        result.RoundInternal();
                    hsClusterMasterSegmentNear.Add(segNearest);
                }
                else
                {
                    // A miss is not cached, so the same point is searched again on the next call.
                    kind = ProjectionKind.NoProjection;
                    return p;
                }
                hssProyectedCluster[p] = new ProjectionResult(result, kind, segNearest);
                return result;
            }

            private static XPoint ClosestPoint(GSegment seg, XPoint p, ToleranceUnits tolUnits)
            {
                // For LonLat the foot is found in the segment's own coordinates. Otherwise all
                // three points go to the UTM zone of p, even endpoints that lie in another zone.
                if (tolUnits == ToleranceUnits.LonLat)
                    return seg.ClosestPoint(p);
                UtmProjector proj = UtmProjector.GetInstance();
                short z = proj.GetUtmZone(p);
                GSegment utm = new GSegment(proj.GeoToUtm(seg.P0, z), proj.GeoToUtm(seg.P1, z));
                return proj.UtmToGeo(utm.ClosestPoint(proj.GeoToUtm(p, z)), z);
            }
        }
    }
}
