/*
 * Densifies polygon rings and snaps their vertices to shared cluster centres. The break methods
 * put ring segments into a quadtree, collect per segment the crossing points and nearby vertices
 * projected onto it in a distance-sorted list, and insert those points into the rings.
 * ClusterDataStorage gathers categorized, weighted vertices into ClusterData groups keyed by exact
 * coordinates. JoinAdjacentCluster then indexes cluster centres and greedily merges clusters
 * closer than the tolerance, recomputing each centre through the CalculateClusterCenter delegate.
 * All points must be added before JoinAdjacentCluster, because it discards the per-point
 * structures; snapping and BreakWithClusterNodes rely on the index and final map it builds.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using Indexing;
using Bratetia.Geometry;

#endregion

namespace Bratetia.Geometry
{
    public static partial class VertexClustering
    {
        #region Public Delegates
        /// <summary>
        /// Invoked after every change to a cluster's vertex list; the result becomes the centre
        /// used for indexing, merge distances and snapping.
        /// </summary>
        public delegate XPoint CalculateClusterCenter(List<Vertex> lstClusterPoint);
        /// <summary>
        /// Optional veto used while merging: returning false keeps two clusters apart even when
        /// their centres are within tolerance; a null delegate lets every pair merge.
        /// </summary>
        public delegate bool CanJoinTheseCluster(ClusterData cd1, ClusterData cd2);
        #endregion

        #region Auxiliar Functions

        /// <summary>
        /// With LonLat the squared distance is taken directly on the coordinates. Otherwise both
        /// points are projected into the UTM zone of a, so a pair that straddles a zone border is
        /// still measured in one grid. The result is then in squared UTM units and must be compared
        /// with a squared tolerance in the same units.
        /// </summary>
        internal static double SquaredDistance(XPoint a, XPoint b, ToleranceUnits tolUnits)
        {
            if (tolUnits == ToleranceUnits.LonLat)
            {
                return a.Distance2(b);
            }
            UtmProjector proj = UtmProjector.GetInstance();
            short z = proj.GetUtmZone(a);
            XPoint aa = proj.GeoToUtm(a,z);
            XPoint bb = proj.GeoToUtm(b, z);
            return aa.Distance2(bb);
        }
        /// <summary>
        /// Square root of SquaredDistance, so it uses the same units and the same zone choice.
        /// </summary>
        internal static double Distance(XPoint a, XPoint b, ToleranceUnits tolUnits)
        {
            return System.Math.Sqrt(SquaredDistance(a, b, tolUnits));
        }
        /// <summary>
        /// Overload with no clipping geometry; IsPointInside returns true for a null geometry, so
        /// no point is filtered out.
        /// </summary>
        public static void BreakWithIntersectionSegmentAndProjectedPoints(GAreaCollection gac, GAreaCollection gacFixed, double tol, ToleranceUnits tolUnits, bool roundNewCoordinates, HashSet<XPoint> newPointsFromIntersection, HashSet<XPoint> newPointsFromProjection)
        {
            BreakWithIntersectionSegmentAndProjectedPoints(gac, gacFixed, null, tol, tolUnits, roundNewCoordinates, newPointsFromIntersection, newPointsFromProjection);
        }
        /// <summary>
        /// Inserts split points into gac's rings: points where its segments cross segments of gac
        /// or gacFixed, and the closest points on those segments to vertices lying within tol.
        /// gacFixed only supplies segments and vertices, and its rings are never subdivided. When
        /// the sets are given, crossing points are added to newPointsFromIntersection and projected
        /// points to newPointsFromProjection. With tol at 0 or below, only crossings are inserted.
        /// </summary>
        public static void BreakWithIntersectionSegmentAndProjectedPoints(GAreaCollection gac, GAreaCollection gacFixed, Microsoft.SqlServer.Types.SqlGeometry gacsqlContornoManipulacion, double tol, ToleranceUnits tolUnits, bool roundNewCoordinates, HashSet<XPoint> newPointsFromIntersection, HashSet<XPoint> newPointsFromProjection)
        {
            #region Variable iniciation
            // tol2 is compared with squared distances; the box searched around each vertex spans
            // 2*tol.
            double tol2 = tol * tol;
            double tolNeighborhood = 2*tol;
            // gac1 holds gac's areas plus gacFixed's, so the index and the projection loop see
            // both, while the subdivision loop below walks only gac.
            var gac1 = new GAreaCollection(gac);
            if (gacFixed != null)
            {
                gac1.AddRange(gacFixed);
            }
            XBox inflatedBox = gac1.Box;
            // The index bounds are the combined box enlarged by a quarter of its width and height.
            inflatedBox.Inflate(inflatedBox.Width * 0.25, inflatedBox.Height * 0.25);
            var qti = new QuadTreeIndexerEx2<GSegment>(inflatedBox, gac1.Count * 5);
            // Each value is a two-element array: [0] is the point from which split distances are
            // measured, and [1] is a SortedList from that distance to the split point. The list
            // order is the order of insertion along the segment.
            var dicSegment = new Dictionary<GSegment, object[]>();
            #endregion

            #region Install gac1 segments (point to project and intersect) into an QuadTree
            // Every distinct segment of gac and gacFixed is indexed before any intersection
            // search, so each gac segment is tested against all the others.
            InstallSegment(gac1, qti);
            #endregion

            #region compute intersection
            // Crossing points are recorded per gac segment in dicSegment and, when the set is
            // given, in newPointsFromIntersection.
            InstallSegment(gac, gacsqlContornoManipulacion, roundNewCoordinates, newPointsFromIntersection, qti, dicSegment);
            #endregion

            #region Proyectar sobre segmentos los vertices de las parcelas
            if (tol2 > 0)
            {
                // Shared by both loops below, so a point that is both a vertex and a crossing is
                // projected only once.
                var lstPointAdded = new HashSet<XPoint>();
                for (int i = 0; i < gac1.Count; i++)
                {
                    GArea ga = gac1[i];
                    // Every 10,000 areas a full blocking collection is forced and pending
                    // finalizers are awaited; this affects memory use and timing, not the result.
                    if (i > 0 && i % 10000 == 0)
                    {
                        GC.Collect(2, GCCollectionMode.Forced);
                        GC.WaitForPendingFinalizers();
                    }
                    var rnc = ga.GetEnumerator();
                    try
                    {
                        while (rnc.MoveNext())
                        {
                            GRing gr = rnc.Current;
                            foreach (XPoint xp1 in gr)
                            {
                                // Only vertices inside the clipping geometry are projected onto
                                // nearby segments.
                                if (!ClusterDataStorage.IsPointInside(gacsqlContornoManipulacion, xp1))
                                    continue;
                                AgregarPuntoAGSegment(tolUnits, roundNewCoordinates, newPointsFromProjection, tol2, tolNeighborhood, qti, dicSegment, lstPointAdded, xp1);
                            }
                        }
                    }
                    finally
                    {
                        IDisposable to = rnc as IDisposable;
                        if (to != null) to.Dispose();
                    }
                }
                // Crossing points are projected as well, so a crossing that lies close to a third
                // segment also splits that segment.
                if (newPointsFromIntersection != null)
                {
                    foreach (var xp1 in newPointsFromIntersection)
                    {
                        AgregarPuntoAGSegment(tolUnits, roundNewCoordinates, newPointsFromProjection, tol2, tolNeighborhood, qti, dicSegment, lstPointAdded, xp1);
                    }
                }
            }
            #endregion

            #region subdividir polilineas originales usando los puntos añadidos.
            {
                 // Each ring of gac is walked from its last segment back to its first. Points
                 // inserted after index i do not shift indices 0..i, which are still to be
                 // visited. pLast was read before the insertion, so every lookup uses the original
                 // endpoints of the segment.
                 var rrc = gac.GetEnumerator();
                 try
                 {
                     while (rrc.MoveNext())
                     {
                         GArea ga = rrc.Current;
                         var rnc = ga.GetEnumerator();
                         try
                         {
                             while (rnc.MoveNext())
                             {
                                 GRing gr = rnc.Current;

                                 XPoint pLast = gr[gr.Count - 1];
                                 for (int i = gr.Count - 2; i >= 0; i--)
                                 {
                                     XPoint xp1 = gr[i];
                                     var s = new GSegment(xp1, pLast);
                                     // Segments without recorded splits are left untouched. The
                                     // lookup depends on GSegment equality with the key built in
                                     // the crossing or projection step.
                                     if (dicSegment.ContainsKey(s))
                                     {
                                         object[] oo = dicSegment[s];
                                         XPoint p00 = (XPoint)oo[0];
                                         var d = (SortedList<double, XPoint>)oo[1];
                                         if (d != null)
                                         {
                                             DividirPGSegment(ga, (GLine)gr, i, s, p00, d);
                                         }
                                     }
                                     pLast = xp1;
                                 }
                             }
                         }
                         finally
                         {
                             IDisposable to = rnc as IDisposable;
                             if (to != null) to.Dispose();
                         }
                     }
                 }
                 finally
                 {
                     IDisposable to = rrc as IDisposable;
                     if (to != null) to.Dispose();
                 }
                GC.Collect(2, GCCollectionMode.Forced);
                 GC.WaitForPendingFinalizers();
             }
            #endregion
        }

        /// <summary>
        /// Inserts each distinct segment of every ring (vertex j to vertex j+1) with a running id.
        /// The HashSet keeps a segment that occurs in several rings from being indexed twice.
        /// </summary>
        private static void InstallSegment(GAreaCollection gac1, QuadTreeIndexerEx2<GSegment> qti)
        {
            long idSegment = 0;
            var hss = new HashSet<GSegment>();
            for (int i = 0; i < gac1.Count; i++)
            {
                GArea ga = gac1[i];
                foreach (GRing gr in ga)
                {
                    int j = 0;
                    while (j < gr.Count - 1)
                    {
                        var s = new GSegment(gr[j], gr[j + 1]);
                        if (!hss.Contains(s))
                        {
                            qti.Insert(s, idSegment++);
                            hss.Add(s);
                        }
                        j++;
                    }
                }
            }
            GC.Collect(2, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// For each gac segment not yet keyed, queries the index with the segment's box inflated by
        /// 1 and intersects the segment with every other overlapping segment. Each returned point
        /// (P0, and P1 when it is present) that is not at an end of s and lies inside the clipping
        /// geometry becomes a split point. Only segments that gain points get an entry, so the
        /// projection step creates entries for the rest.
        /// </summary>
        private static void InstallSegment(GAreaCollection gac1, Microsoft.SqlServer.Types.SqlGeometry gacsqlContornoManipulacion, bool roundNewCoordinates, HashSet<XPoint> newPointsFromIntersection, QuadTreeIndexerEx2<GSegment> qti, Dictionary<GSegment, object[]> dicSegment)
        {
            for (int i = 0; i < gac1.Count; i++)
            {
                #region Provisional
                if (i>0 && i % 5000 == 0)
                {
                    GC.Collect(2, GCCollectionMode.Forced);
                    GC.WaitForPendingFinalizers();
                }
                #endregion
                GArea ga = gac1[i];
                var rnc = ga.GetEnumerator();
                try
                {
                    while (rnc.MoveNext())
                    {
                        GRing gr = rnc.Current;
                        XPoint pLast = gr[gr.Count - 1];
                        // The ring is walked backwards with s = (gr[j], gr[j+1]), matching the
                        // walk used later for subdivision, so both steps build the same keys.
                        for (int j = gr.Count - 2; j >= 0; j--)
                        {
                            XPoint xp1 = gr[j];
                            var s = new GSegment(xp1, pLast);
                            // A segment equal to one already keyed is not intersected again, and
                            // the first result stands.
                            if (!dicSegment.ContainsKey(s))
                            {
                                SortedList<double, XPoint> d = null;
                                // Distances are measured from P0, so DividirPGSegment later
                                // inserts the points in ascending order.
                                XPoint p00 = s.P0;
                                XBox xbs = s.XBox;
                                xbs.Inflate(1);
                                List<GSegment> gso = qti.Overlapping(xbs); 
                                bool hayNuevosPuntos = false;
                                foreach (GSegment s1 in gso)
                                {
                                    // The index also holds s itself, which must not be intersected
                                    // with itself.
                                    if (s1.Equals(s)) continue;
                                    GSegment sInterception = s.Intersect(s1);
                                    if (sInterception != null)
                                    {
                                        // A clone is used, so rounding applied when
                                        // roundNewCoordinates is set acts on this copy and not on
                                        // the intersection result.
                                        XPoint p1 = sInterception.P0.Clone();
                                        // A crossing at an endpoint of s, within
                                        // EqualsOrVeryVeryNear, is a shared vertex and not a
                                        // split.
                                        if ((!s.P0.EqualsOrVeryVeryNear(p1)) && (!s.P1.EqualsOrVeryVeryNear(p1)) && ClusterDataStorage.IsPointInside(gacsqlContornoManipulacion, p1))
                                        {
                                            if (d == null) d = new SortedList<double, XPoint>();
                                            AgregarPuntoNuevoClusterCompleto3(roundNewCoordinates, s, p00, d, p1);
                                            hayNuevosPuntos = true;
                                            if (newPointsFromIntersection != null) newPointsFromIntersection.Add(p1);
                                        }
                                        if (sInterception.P1 != null)
                                        {
                                            p1 = sInterception.P1.Clone();
                                            if ((!s.P0.EqualsOrVeryVeryNear(p1)) && (!s.P1.EqualsOrVeryVeryNear(p1)) && ClusterDataStorage.IsPointInside(gacsqlContornoManipulacion, p1))
                                            {
                                                if (d == null) d = new SortedList<double, XPoint>();
                                                AgregarPuntoNuevoClusterCompleto3(roundNewCoordinates, s, p00, d, p1);
                                                hayNuevosPuntos = true;
                                                if (newPointsFromIntersection != null) newPointsFromIntersection.Add(p1);
                                            }
                                        }
                                    }
                                }
                                if (hayNuevosPuntos)
                                {
                                    dicSegment.Add(s, new object[] { p00, d });
                                }
                            }
                            pLast = xp1;
                        }
                    }
                }
                finally
                {
                    IDisposable to = rnc as IDisposable;
                    if (to != null) to.Dispose();
                }
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Inserts into gac's rings the centres of clusters in cds that lie within tolDinanet of a
        /// segment (squared distance below tolDinanet²) and are not at the segment's endpoints. cds
        /// must already have its cluster index built by JoinAdjacentCluster, because
        /// SearchClustersJustOverSegment queries that index directly. Inserted centres are also
        /// added to newPointsFromIntersection when that set is given.
        /// </summary>
        public static void BreakWithClusterNodes(GAreaCollection gac, ClusterDataStorage cds, double tolDinanet, bool roundNewCoordinates, HashSet<XPoint> newPointsFromIntersection)
        {
            #region Iniciation
            double tol2 = tolDinanet * tolDinanet;
            var gac1 = new GAreaCollection(gac);
            var dicSegment = new Dictionary<GSegment, object[]>();
            #endregion

            #region subdividir segmentos a tratar. ClusterData
            foreach (GArea ga in gac)
            {
                foreach (GRing gr in ga)
                {
                    XPoint pLast = gr[gr.Count - 1];
                    for (int j = gr.Count - 2; j >= 0; j--)
                    {
                        XPoint xp1 = gr[j];
                        var s = new GSegment(xp1, pLast);
                        // Each distinct segment is searched once; a repeat keeps the first result.
                        if (dicSegment.ContainsKey(s))
                        {
                            pLast = xp1;
                            continue;
                        }
                        // The entry starts empty, so oo[0] and oo[1] are null and the search below
                        // always runs for a new segment.
                        object[] oo = dicSegment[s] = new object[2];
                        XPoint p00 = (XPoint)oo[0];
                        var d = (SortedList<double, XPoint>)oo[1];
                        if (d == null)
                        {
                            d = new SortedList<double, XPoint>();
                            // Split distances are measured from P0, giving ascending insertion
                            // along the segment.
                            p00 = s.P0;
                            XBox xbs = s.XBox;
                            xbs.Inflate(1);
                            List<VertexClustering.ClusterData> cdd = cds.SearchClustersJustOverSegment(s, tolDinanet,tol2);
                            foreach (VertexClustering.ClusterData cd in cdd)
                            {
                                XPoint pPoint = cd.Center;
                                // A centre that sits on an endpoint is already a vertex of the
                                // ring and is not inserted.
                                if ((pPoint.EqualsOrVeryVeryNear(s.P0)) || (pPoint.EqualsOrVeryVeryNear(s.P1))) continue;
                                // A clone is passed, so the ring does not hold the cluster's
                                // centre object itself.
                                AgregarPuntoNuevoClusterCompleto3(roundNewCoordinates, s, p00, d, pPoint.Clone());

                                if (newPointsFromIntersection != null)
                                {
                                    newPointsFromIntersection.Add(pPoint.Clone());
                                }
                            }
                            // The array created above is filled in place; the dictionary entry now
                            // carries the origin and the sorted splits.
                            dicSegment[s][0] = p00;
                            dicSegment[s][1] = d;

                        }
                        pLast = xp1;
                    }
                }
            }
            #endregion

            #region subdividir polilineas originales usando los puntos añadidos.
            {
                // Every segment was keyed in the first pass, so the indexer below always finds it.
                // The backwards walk keeps the indices still to be visited stable while points are
                // inserted after i.
                foreach (GArea ga in gac)
                {
                    foreach (GRing gr in ga)
                    {
                        XPoint pLast = gr[gr.Count - 1];
                        for (int i = gr.Count - 2; i >= 0; i--)
                        {
                            XPoint xp1 = gr[i];
                            var s = new GSegment(xp1, pLast);
                            object[] oo = dicSegment[s];
                            XPoint p00 = (XPoint)oo[0];
                            var d = (SortedList<double, XPoint>)oo[1];
                            if (d != null)
                            {
                                DividirPGSegment(ga, (GLine)gr, i, s, p00, d);
                            }
                            pLast = xp1;
                        }
                    }
                }
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            #endregion
        }

        /// <summary>
        /// Projects xp1 onto every indexed segment whose squared distance to it is at most tol2.
        /// The closest point is added as a split of that segment and, when the set is given, to
        /// newPointsFromIntersection. Through lstPointAdded, each point is handled only once per
        /// run. Segments that have xp1 as an endpoint, and projections that land on an endpoint,
        /// are skipped, so a vertex never splits its own edges.
        /// </summary>
        private static void AgregarPuntoAGSegment(ToleranceUnits tolUnits, bool roundNewCoordinates, HashSet<XPoint> newPointsFromIntersection, double tol2, double tolNeighborhood, QuadTreeIndexerEx2<GSegment> qti, Dictionary<GSegment, object[]> dicSegment, HashSet<XPoint> lstPointAdded, XPoint xp1)
        {
        
            if (lstPointAdded.Contains(xp1)) return;
            bool agreg = lstPointAdded.Add(xp1);
            // The query box spans tolNeighborhood around xp1, built in tolUnits by DifCluster.
            XBox centroide = DifCluster(xp1, tolNeighborhood, tolUnits);

            List<GSegment> lstNear = qti.Overlapping(centroide);
            foreach (GSegment s in lstNear)
            {
                if (s.P0.EqualsOrVeryVeryNear(xp1)) continue;
                if (s.P1.EqualsOrVeryVeryNear(xp1)) continue;
                // DistanceGeo returns a squared distance in the same units as tol2. Example: tol
                // 0.5 in UTM gives tol2 0.25. A vertex 0.4 from a segment gives 0.16 and is
                // projected; at 0.6 it gives 0.36 and is skipped.
                double dist2 = DistanceGeo(s, xp1, tolUnits);
                if (dist2 > tol2) continue;
                XPoint closestPoint = s.ClosestPoint(xp1);
                if (s.P0.EqualsOrVeryVeryNear(closestPoint)) continue;
                if (s.P1.EqualsOrVeryVeryNear(closestPoint)) continue;
                if (!dicSegment.ContainsKey(s))
                {
                    dicSegment.Add(s, new object[2]);
                }
                object[] oo = dicSegment[s];
                XPoint p0 = (XPoint)oo[0];
                var d = (SortedList<double, XPoint>)oo[1];
                if (d == null) { d = new SortedList<double, XPoint>(); }
                // A new entry, or one created empty by another step, gets P0 as its distance
                // origin.
                if (p0 == null)
                {
                     p0 = s.P0.Clone();
                }
                AgregarPuntoNuevoClusterCompleto3(roundNewCoordinates, s, p0, d, closestPoint);
                if (newPointsFromIntersection != null)
                {
                    newPointsFromIntersection.Add(closestPoint);
                }
                // Written back because d or p0 may have just been created.
                dicSegment[s][0]=p0;
                dicSegment[s][1]=d;
            }
        }

        /// <summary>
        /// Builds a text listing of every ring vertex whose ToString contains valorVar. Each match
        /// is formatted from an embedded format string with nombreVar, the area index, the vertex
        /// index and the point. Returns an empty string when nothing matches.
        /// </summary>
        private static string ValorCoordenadaSeparadaCadena(GAreaCollection gmc, string nombreVar, string valorVar)
        {
            string sss = "";
            int i = 0;
            while (i < gmc.Count)
            {
                GArea gap = gmc[i];
                foreach (GRing gr in gap)
                {
                    for (int j = 0; j < gr.Count; j++)
                    {
                        if (gr[j].ToString().Contains(valorVar))
                        {
                            sss += string.Format(EmbeddedResources.dp(19492), nombreVar, i, j, gr[j]);
                        }
                    }
                }
                i++;
            }
            return sss;
        }

        #endregion
        #region Clases

        /// <summary>
        /// One input point held by a cluster, with its category, a weight and, optionally, the
        /// nearest segment reported when it was projected.
        /// </summary>
        public class Vertex
        {
            public XPoint Point
            {
                get;
                set;
            }
            /// <summary>
            /// In the duplicate checks of ClusterDataStorage, an existing vertex with an equal or
            /// lower category suppresses a new equal point; LowestCategory returns the minimum.
            /// </summary>
            public byte pointCategory
            {
                get;
                set;
            }
            /// <summary>
            /// Defaults to 1. Ring vertices get 1..100 from CalculaPesoPuntoEnGRing and projected
            /// points get 0. The value is stored for the CalculateClusterCenter delegate, which
            /// receives the vertex list.
            /// </summary>
            public byte weight
            {
                get;
                set;
            }
            /// <summary>
            /// Read by SegmentsOfCategory; serialized only when it is not null.
            /// </summary>
            public GSegment segNear
            {
                get;
                set;
            }
            internal Vertex(XPoint p, byte pointCategory)
            {
                this.Point = p;
                this.pointCategory = pointCategory;
                this.weight = 1;
            }
            internal Vertex(XPoint p, byte pointCategory, byte weight)
            {
                this.Point = p;
                this.pointCategory = pointCategory;
                this.weight = weight;
            }
            internal Vertex(XPoint p, byte pointCategory, byte weight, GSegment segNear)
            {
                this.Point = p;
                this.pointCategory = pointCategory;
                this.weight = weight;
                this.segNear = segNear;
            }
            /// <summary>
            /// Layout: category byte, weight byte, packed point, a bool flag, then both segment
            /// endpoints when the flag is true. FromBinaryStream must read the fields in exactly
            /// this order.
            /// </summary>
            public void ToBinaryStream(BinaryWriter bw)
            {
                bw.Write(pointCategory);
                bw.Write(weight);
                Point.PackDoubles(bw);
                if (segNear != null)
                {
                    bw.Write(true);
                    segNear.P0.PackDoubles(bw);
                    segNear.P1.PackDoubles(bw);
                }
                else
                {
                    bw.Write(false);
                }
            }
            /// <summary>
            /// Reads the fields in the order written by ToBinaryStream; a missing segment stays
            /// null.
            /// </summary>
            public static Vertex FromBinaryStream(BinaryReader br)
            {
                byte pointCategory = br.ReadByte();
                byte weight = br.ReadByte();
                XPoint p = XPoint.UnpackDoubles(br);
                bool tieneSegNear = br.ReadBoolean();
                GSegment segNear = null;
                if (tieneSegNear)
                {
                    XPoint p0 = XPoint.UnpackDoubles(br);
                    XPoint p1 = XPoint.UnpackDoubles(br);
                    segNear = new GSegment(p0, p1);
                }
                return new Vertex(p, pointCategory, weight, segNear);
            }
            /// <summary>
            /// Returns true only when obj is an XPoint equal to Point. The category is ignored, and
            /// another Vertex is not equal under this method.
            /// </summary>
            public override bool Equals(object obj)
            {
                XPoint pp1 = obj as XPoint;
                if (pp1 != null)
                {
                    if (pp1.Equals(Point))
                    {
                        return true;
                    }
                }
                return false;
            }
            public override int GetHashCode()
            {
                return Point.GetHashCode() + pointCategory;
            }
            public override string ToString()
            {
                return string.Format(EmbeddedResources.dp(19533), Point.ToString(), pointCategory);
            }


        }
        /// <summary>
        /// A group of vertices merged into one snap target. The centre is recomputed by the
        /// caller's delegate after every addition or merge, and it is null until the first vertex.
        /// The index bounds X1..Y2 are read from the centre, so a cluster needs a vertex before it
        /// is indexed.
        /// </summary>
        public class ClusterData : IIndexable, IIsPoint, IWritableToStream<ClusterData>
        {
            #region Variables
            XPoint pCenter = null;
            /// <summary>
            /// Key in ClusterDataStorage's dictionary and quadtree. ClusterDataStorage assigns ids
            /// from a counter starting at 1; the parameterless constructor leaves 0.
            /// </summary>
            public uint id = 0;
            internal List<Vertex> vertices;
            #endregion
            #region Constructor
            public ClusterData()
            {
                this.vertices = new List<Vertex>();
                pCenter = null;
            }
            public ClusterData(uint id)
            {
                this.vertices = new List<Vertex>();
                pCenter = null;
                this.id = id;
            }
            #endregion

            #region Propiedades
            internal XPoint Center
            {
                get
                {
                    return pCenter;
                }

            }
            public XPoint CenterPoint { get { return pCenter; } }
            #endregion
            #region Methods
            internal void AddVertex(CalculateClusterCenter ccc, XPoint p, byte pointCategory)
            {
                vertices.Add(new Vertex(p.Clone(), pointCategory));
                pCenter = ccc.Invoke(vertices);
            }
            internal void AddWeightedVertex(CalculateClusterCenter ccc, XPoint p, byte pointCategory, byte weight)
            {
                vertices.Add(new Vertex(p.Clone(), pointCategory, weight));
                pCenter = ccc.Invoke(vertices);
            }
            public void AddPoint(CalculateClusterCenter ccc, XPoint p, byte pointCategory, byte weight, GSegment segNear)
            {
                vertices.Add(new Vertex(p.Clone(), pointCategory, weight,segNear));
                pCenter = ccc.Invoke(vertices);
            }

            internal void AddExistingVertex(CalculateClusterCenter ccc, Vertex v)
            {
                vertices.Add(v);
                pCenter = ccc.Invoke(vertices);
            }
            /// <summary>
            /// Appends cd's own Vertex objects, not copies, and recomputes the centre. cd itself is
            /// not changed, so the caller must remove it from its indexes.
            /// </summary>
            internal void MergeFrom(CalculateClusterCenter ccc, ClusterData cd)
            {
                for (int i = 0; i < cd.vertices.Count; i++)
                {
                    var v = cd.vertices[i];
                    vertices.Add(v);
                }
                pCenter = ccc.Invoke(vertices);
            }

            /// <summary>
            /// False for an empty cluster.
            /// </summary>
            internal bool HasCategory(int categoria)
            {
                for (int i = 0; i < vertices.Count; i++)
                {
                    if (vertices[i].pointCategory == categoria)
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// True for an empty cluster, since no vertex differs.
            /// </summary>
            internal bool HasOnlyCategory(int categoria)
            {
                for (int i = 0; i < vertices.Count; i++)
                {
                    if (vertices[i].pointCategory != categoria)
                    {
                        return false;
                    }
                }
                return true;
            }
            /// <summary>
            /// Returns -1 for an empty cluster. Example: categories 3, 1, 2 give 1.
            /// </summary>
            internal int LowestCategory()
            {
                if (vertices.Count == 0)
                {
                    return -1;
                }
                int ai = vertices[0].pointCategory;
                for (int i = 1; i < vertices.Count; i++)
                {
                    if (vertices[i].pointCategory < ai)
                    {
                        ai = vertices[i].pointCategory;
                    }
                }
                return ai;
            }
            /// <summary>
            /// Collects the distinct non-null segNear values of the vertices in the given category.
            /// Distinctness follows GSegment equality through List.Contains.
            /// </summary>
            internal List<GSegment> SegmentsOfCategory(int categoria)
            {
                List<GSegment> lgs = new List<GSegment>();
                for (int i = 0; i < vertices.Count; i++)
                {
                    if (vertices[i].pointCategory == categoria)
                    {
                        if (vertices[i].segNear != null)
                        {
                            if (!lgs.Contains(vertices[i].segNear))
                            {
                                lgs.Add(vertices[i].segNear);
                            }
                        }
                    }
                }
                return lgs;
            }
            #endregion

            #region Propiedade
            /// <summary>
            /// The bounds are those of the centre point; reading them before any vertex has been
            /// added throws, because the centre is null.
            /// </summary>
            public double X1
            {
                get
                {
                    return pCenter.X1;
                }
            }
            public double X2
            {
                get
                {
                    return pCenter.X2;
                }
            }
            public double Y1
            {
                get
                {
                    return pCenter.Y1;
                }
            }
            public double Y2
            {
                get
                {
                    return pCenter.Y2;
                }
            }
            #endregion
            #region Overrides

            /// <summary>
            /// Vertices are joined with an embedded separator and formatted together with the
            /// centre.
            /// </summary>
            public override string ToString()
            {
                string sss = "";
                for (int i = 0; i < vertices.Count; i++)
                {
                    sss += (i == 0 ? "" : EmbeddedResources.dp(2397)) + vertices[i].ToString();
                }
                return string.Format(EmbeddedResources.dp(19552), pCenter, sss);
            }
            #endregion
            #region Static Methods  to ToSteam or FromStream
            /// <summary>
            /// Writes an embedded header string and the count, then for each cluster its centre,
            /// id, vertex count and vertices in the Vertex layout. Every cluster must have a
            /// non-null centre. Closing the writer also closes the file stream.
            /// </summary>
            public static void SaveListClusterData(string pathFile, List<ClusterData> lstCD)
            {
                var fs = new FileStream(pathFile, FileMode.Create);
                var bw = new BinaryWriter(fs);
                bw.Write(EmbeddedResources.dp(19595));
                bw.Write(lstCD.Count);
                for (int j = 0; j < lstCD.Count; j++)
                {
                    ClusterData cd = lstCD[j];
                    cd.pCenter.PackDoubles(bw);
                    bw.Write(cd.id);
                    bw.Write(cd.vertices.Count);
                    for (int i = 0; i < cd.vertices.Count; i++)
                    {
                        cd.vertices[i].ToBinaryStream(bw);
                    }
                }
                bw.Close();
            }
            /// <summary>
            /// Reads the layout written by SaveListClusterData and throws, naming the path, when
            /// the header differs. The stored centre is reused rather than recomputed.
            /// </summary>
            public static List<ClusterData> RestoreListClusterData(string pathFile, CalculateClusterCenter ccc)
            {
                var fs = new FileStream(pathFile, FileMode.Open);
                var br = new BinaryReader(fs);
                string s6 = br.ReadString();
                if (s6 != EmbeddedResources.dp(19595))
                {
                    throw new Exception(string.Format(EmbeddedResources.dp(19644), pathFile));
                }
                int n = br.ReadInt32();
                var lstCD = new List<ClusterData>(n);
                for (int j = 0; j < n; j++)
                {
                    XPoint p0 = XPoint.UnpackDoubles(br);
                    UInt32 id = br.ReadUInt32();
                    int ss = br.ReadInt32();
                    var lstVortex = new List<Vertex>(ss);
                    for (int i = 0; i < ss; i++)
                    {
                        var v = Vertex.FromBinaryStream(br);
                        lstVortex.Add(v);
                    }
                    var cd = new ClusterData(id);
                    cd.vertices = lstVortex;
                    cd.pCenter = p0;
                    lstCD.Add(cd);
                }
                br.Close();
                return lstCD;
            }

            /// <summary>
            /// Reads one cluster in the ToBinaryStream layout, without a header, and returns a new
            /// object; the instance it is called on is not changed.
            /// </summary>
            public ClusterData FromBinaryStream(BinaryReader br)
            {
                XPoint p0 = XPoint.UnpackDoubles(br);
                UInt32 id = br.ReadUInt32();
                int ss = br.ReadInt32();
                var lstVortex = new List<Vertex>(ss);
                for (int i = 0; i < ss; i++)
                {
                    var v = Vertex.FromBinaryStream(br);
                    lstVortex.Add(v);
                }
                var cd = new ClusterData(id);
                cd.vertices = lstVortex;
                cd.pCenter = p0;
                return cd;
            }

            /// <summary>
            /// Same per-cluster layout as SaveListClusterData, without the header and count.
            /// </summary>
            public void ToBinaryStream(BinaryWriter bw)
            {
                pCenter.PackDoubles(bw);
                bw.Write(id);
                bw.Write(vertices.Count);
                for (int i = 0; i < vertices.Count; i++)
                {            
                    vertices[i].ToBinaryStream(bw);
                }
            }
            #endregion
        }



        /// <summary>
        /// Collects categorized points into clusters, merges close clusters and serves snap
        /// targets. In memory mode, points with equal coordinates join one cluster at once through
        /// dicCluster. In disk mode, each point becomes a one-vertex cluster in a
        /// DataBagStoredAtFile and grouping happens on load. Calls must follow this order: the Add
        /// methods, then JoinAdjacentCluster, which builds the index and dicClusterFinal and
        /// discards the per-point structures, then snapping or segment queries.
        /// </summary>
        public class ClusterDataStorage
        {
            /// <summary>
            /// Next cluster id; it starts at 1, so clusters created here never get id 0.
            /// </summary>
            private uint identificator = 1;
            /// <summary>
            /// Box of all accepted points; it sizes the cluster quadtree.
            /// </summary>
            private XBox boxFull = null;
            /// <summary>
            /// Clusters currently alive, by id; a merge removes the absorbed cluster from here.
            /// </summary>
            private Dictionary<uint, ClusterData> hsCluster = null;
            /// <summary>
            /// Clusters in creation order; null once the index is built.
            /// </summary>
            private List<ClusterData> lstCluster = null;
            private QuadTreeIndexerExFPE<ClusterData> qtiCluster = null;
            /// <summary>
            /// Exact point to cluster while points are being added; null once the index is built.
            /// </summary>
            private Dictionary<XPoint, ClusterData> dicCluster = null;
            /// <summary>
            /// Every vertex point to its final cluster, filled by JoinAdjacentCluster and read by
            /// SnapToClusterPoints.
            /// </summary>
            private Dictionary<XPoint, ClusterData> dicClusterFinal = null;
            /// <summary>
            /// Ids of clusters that have another centre within toleranceIsolatedCluster;
            /// SnapToClusterPoints can skip them.
            /// </summary>
            private HashSet<uint> hsAislatedClusterFinal = null;
            /// <summary>
            /// Merge distance in tolUnits; it is squared before being compared with SquaredDistance
            /// results.
            /// </summary>
            private double tolerance;
            private double toleranceIsolatedCluster;
            private ToleranceUnits tolUnits;
            private CalculateClusterCenter ccc;
            private CanJoinTheseCluster canJoinCluster;
            /// <summary>
            /// When false, a point is dropped if its cluster already holds an equal point whose
            /// category is equal or lower.
            /// </summary>
            private Boolean allowDuplicatePointsInClusterSameCategory;  //Activar cuando tener duplicados pintos de la misma categoria dentro del cluster
            /// <summary>
            /// Created only in disk mode; stays null otherwise.
            /// </summary>
            private DataBagStoredAtFile<ClusterData> dbsaf;
            private bool useDiskFileForTemporaryStorage;

            public ClusterDataStorage(CalculateClusterCenter ccc, CanJoinTheseCluster canJoinCluster, double tolerance, double toleranceIsolatedCluster, ToleranceUnits tolUnits, Boolean allowDuplicatePointsInClusterSameCategory, bool useDiskFileForTemporaryStorage)
            {
                this.ccc = ccc;
                this.canJoinCluster = canJoinCluster;
                this.hsCluster = new Dictionary<uint, ClusterData>();
                this.dicCluster = new Dictionary<XPoint, ClusterData>();
                this.hsAislatedClusterFinal = new HashSet<uint>();
                this.lstCluster = new List<ClusterData>();
                this.tolerance = tolerance;
                this.toleranceIsolatedCluster = toleranceIsolatedCluster;
                this.tolUnits = tolUnits;
                this.allowDuplicatePointsInClusterSameCategory = allowDuplicatePointsInClusterSameCategory;
                this.useDiskFileForTemporaryStorage = useDiskFileForTemporaryStorage;
                if (useDiskFileForTemporaryStorage)
                {
                    this.dbsaf = new DataBagStoredAtFile<ClusterData>();
                }
            }

            /// <summary>
            /// Builds the cluster quadtree once; later calls return at once. In disk mode it first
            /// loads and groups the stored points. The bounds are boxFull enlarged by a tenth of
            /// its width and height. Afterwards dicCluster and lstCluster are null, so in memory
            /// mode a later AddPoint fails on the null dicCluster.
            /// </summary>
            void SetValuesFormDicCds()
            {
                if (qtiCluster != null)
                {
                    return;
                }
                if (useDiskFileForTemporaryStorage)
                {
                    LoadClustersFromDisk();
                }
                ClearPointCache();
                GC.WaitForPendingFinalizers();
                var inflatedBox = new XBox(boxFull);
                inflatedBox.Inflate(inflatedBox.Width * 0.1, inflatedBox.Height * 0.1);
                qtiCluster = new QuadTreeIndexerExFPE<ClusterData>(inflatedBox, lstCluster.Count + 5);
                for (int i = 0; i < lstCluster.Count; i++)
                {
                    qtiCluster.Insert(lstCluster[i], lstCluster[i].id);
                }
                // lstCluster is no longer needed once every cluster is in the quadtree; hsCluster
                // still holds them by id.
                ClearClusterList();
            }

            /// <summary>
            /// Replays the stored one-vertex clusters in stored order. The first cluster seen for a
            /// coordinate is kept; later ones with an equal point are folded into it by AddPoint
            /// under the duplicate rule and then discarded, so their ids never enter hsCluster.
            /// </summary>
            void LoadClustersFromDisk()
            {
                lstCluster = new List<ClusterData>(dbsaf.Count + 5);
                dicCluster = new Dictionary<XPoint, ClusterData>(dbsaf.Count + 5);
                foreach (ClusterData cd in dbsaf.Items)
                {
                    // Disk mode stores exactly one vertex per cluster; any other count throws.
                    if (cd.vertices.Count != 1) { throw new Exception(EmbeddedResources.dp(19751)); }
                    var vortex = cd.vertices[0];
                    ClusterData previousSegment = null;
                    if (dicCluster.ContainsKey(vortex.Point))
                    {
                        previousSegment = dicCluster[vortex.Point];
                        if (!allowDuplicatePointsInClusterSameCategory)
                        {
                            bool duplicado = false;
                            foreach (Vertex v in previousSegment.vertices)
                            {
                                // Only vertices whose category is not above the new one count.
                                // With an existing category-2 vertex, an equal point of category 3
                                // is dropped, while one of category 1 is kept.
                                if (v.pointCategory > vortex.pointCategory) continue;
                                if (v.Point.Equals(vortex.Point))
                                {
                                    duplicado = true;
                                    break;
                                }
                            }
                            if (duplicado) continue;
                        }
                        previousSegment.AddPoint(ccc, vortex.Point, vortex.pointCategory, vortex.weight, vortex.segNear);
                    }
                    else
                    {
                        lstCluster.Add(cd);
                        dicCluster.Add(cd.Center, cd);
                    }
                }

                // hsCluster is filled only after grouping, so it holds just the surviving
                // clusters.
                for (int i = 0; i < lstCluster.Count; i++)
                {
                    hsCluster.Add(lstCluster[i].id, lstCluster[i]);
                }

                //Liberar dicCluster
                dicCluster = null;
                GC.Collect(2, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();
            }
            internal void ClearPointCache()
            {
                dicCluster = null;
                GC.Collect(2, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();
            }
            internal void ClearClusterList()
            {
                lstCluster = null;
                GC.Collect(2, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();
            }

            public void AddPoints(GArea area, byte pointCategory)
            {
                AddPoints(area, null, pointCategory);
            }
            /// <summary>
            /// Adds every point each ring enumerates, with weight 1 and no segment, including the
            /// last point, which the other methods here treat as a repeat of the first.
            /// </summary>
            public void AddPoints(GArea area, Microsoft.SqlServer.Types.SqlGeometry gacsqlContornoManipulacion, byte pointCategory)
            {
                var rnc = area.GetEnumerator();
                try
                {
                    while (rnc.MoveNext())
                    {
                        GRing gr = rnc.Current;
                        foreach (XPoint xp1 in gr)
                        {
                            this.AddPoint(xp1, gacsqlContornoManipulacion, pointCategory);
                        }
                    }
                }
                finally
                {
                    IDisposable to = rnc as IDisposable;
                    if (to != null) to.Dispose();
                }
            }

            void AddPoint(XPoint p, Microsoft.SqlServer.Types.SqlGeometry sql2005Geometry, byte pointCategory)
            {
                AddPoint(p, sql2005Geometry, pointCategory, 1, null);
            }

            /// <summary>
            /// The clip test runs first, so boxFull covers only accepted points. A point either
            /// joins the cluster with equal coordinates or starts a new cluster with the next id.
            /// </summary>
            void AddPoint(XPoint p, Microsoft.SqlServer.Types.SqlGeometry sql2005Geometry, byte pointCategory, byte weight, GSegment segNear)
            {
                if (!IsPointInside(sql2005Geometry, p)) { return; }
                //Includes the coordinates of the point in the global BBox (region's ClusterData box).
                ExtendBBoxFromThepoint(p);
                if (useDiskFileForTemporaryStorage)
                {
                    var cdn1 = new ClusterData(identificator++);
                    cdn1.AddPoint(ccc, p, pointCategory, weight, segNear);
                    dbsaf.Add(cdn1);
                }
                else
                {
                    // The lookup uses XPoint equality, so only points that compare equal share a
                    // cluster here; nearby points are merged later by JoinAdjacentCluster.
                    if (dicCluster.ContainsKey(p))
                    {
                        ClusterData cd = dicCluster[p];
                        if (!allowDuplicatePointsInClusterSameCategory)
                        {
                            bool duplicado = false;
                            foreach (Vertex v in cd.vertices)
                            {
                                if (v.pointCategory > pointCategory) continue;
                                if (v.Point.Equals(p))
                                {
                                    duplicado = true;
                                    break;
                                }
                            }
                            if (duplicado) return;
                        }
                        cd.AddPoint(ccc, p, pointCategory, weight, segNear);
                    }
                    else
                    {
                        var cdn = new ClusterData(identificator++);
                        hsCluster.Add(cdn.id, cdn);
                        lstCluster.Add(cdn);
                        cdn.AddPoint(ccc, p, pointCategory, weight, segNear);
                        dicCluster.Add(p, cdn);
                    }
                }
            }

            /// <summary>
            /// Overload without clipping geometry.
            /// </summary>
            public void AddPointsFromParcelas(GAreaCollection gacMaster, byte pointCategoryNode3, byte pointCategoryOriginalMaster, byte pointCategoryBrokenOrProjectedPoints, double tolProjection, ToleranceUnits tolUnits
)
            {
                AddPointsFromParcelas(gacMaster, null, pointCategoryNode3, pointCategoryOriginalMaster, pointCategoryBrokenOrProjectedPoints, tolProjection, tolUnits);
            }
            /// <summary>
            /// First adds gacMaster's vertices: order-3 vertices as pointCategoryNode3, the rest as
            /// pointCategoryOriginalMaster. It then runs
            /// BreakWithIntersectionSegmentAndProjectedPoints on gacMaster, which inserts crossing
            /// and projected points into gacMaster's own rings. Those new points are added with
            /// pointCategoryBrokenOrProjectedPoints and weight 1. Because vertices are added before
            /// breaking, the inserted points are not added again under the master categories.
            /// </summary>
            public void AddPointsFromParcelas(GAreaCollection gacMaster, Microsoft.SqlServer.Types.SqlGeometry gacsqlContornoManipulacion, byte pointCategoryNode3, byte pointCategoryOriginalMaster, byte pointCategoryBrokenOrProjectedPoints, double tolProjection, ToleranceUnits tolUnits)
            {
                AddPoints(gacMaster, gacsqlContornoManipulacion, pointCategoryNode3, pointCategoryOriginalMaster);
                var nuevosVortices = new HashSet<XPoint>();
                var newPointsFromProjection = new HashSet<XPoint>();
                VertexClustering.BreakWithIntersectionSegmentAndProjectedPoints(gacMaster, null, gacsqlContornoManipulacion, tolProjection, tolUnits, false, nuevosVortices, newPointsFromProjection);

                foreach (XPoint xp in nuevosVortices)
                {
                    AddPoint(xp, gacsqlContornoManipulacion, pointCategoryBrokenOrProjectedPoints);
                }
                foreach (XPoint xp in newPointsFromProjection)
                {
                    AddPoint(xp, gacsqlContornoManipulacion, pointCategoryBrokenOrProjectedPoints);
                }
            }

            /// <summary>
            /// j stops before the last ring point, which is skipped as the repeat of the first.
            /// Points from GetOrder3VertexFromGAreas that lie inside the clip get
            /// pointCategoryNode3; all others get pointCategoryOriginalMaster. Each weight comes
            /// from the turn at the vertex.
            /// </summary>
            void AddPoints(GAreaCollection area, Microsoft.SqlServer.Types.SqlGeometry gacsqlContornoManipulacion, byte pointCategoryNode3, byte pointCategoryOriginalMaster)
            {
                XPointCollection xpcOrder3vertex = GAreaUtilities.GetOrder3VertexFromGAreas(area);
                var hsOrder3vertex = new HashSet<XPoint>();
                foreach (XPoint xp in xpcOrder3vertex)
                {
                    if (IsPointInside(gacsqlContornoManipulacion, xp))
                    {
                        hsOrder3vertex.Add(xp);
                    }
                }
                var rrc = area.GetEnumerator();
                try
                {
                    while (rrc.MoveNext())
                    {
                        GArea ga = rrc.Current;
                        foreach (GRing gr in ga)
                        {
                            for (int j = 0; j < gr.Count - 1; j++)
                            {
                                XPoint xp = gr[j];
                                if ((gacsqlContornoManipulacion == null) || (IsPointInside(gacsqlContornoManipulacion, xp)))
                                {
                                    if (hsOrder3vertex.Contains(xp))
                                    {
                                        this.AddPoint(xp, gacsqlContornoManipulacion, pointCategoryNode3, CalculaPesoPuntoEnGRing(gr, j), null);
                                    }
                                    else
                                    {
                                        this.AddPoint(xp, gacsqlContornoManipulacion, pointCategoryOriginalMaster, CalculaPesoPuntoEnGRing(gr, j), null);
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    IDisposable to = rrc as IDisposable;
                    if (to != null) to.Dispose();
                }
                GC.Collect(2, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();

            }

            /// <summary>
            /// Rings with fewer than four points give weight 1. For index 0 the predecessor is
            /// gr[Count-2], which skips the closing point that repeats gr[0].
            /// </summary>
            private static Byte CalculaPesoPuntoEnGRing(GRing gr, int j)
            {
                if (gr.Count < 4)
                {
                    return 1;
                }
                if (j == 0 || j == gr.Count - 1)
                {
                    return CalculaPesoPuntoEnGRing(gr[gr.Count - 2], gr[0], gr[1]);
                }
                return CalculaPesoPuntoEnGRing(gr[j - 1], gr[j], gr[j + 1]);
            }

            /// <summary>
            /// The three points are the previous, current and next vertex, as the caller passes
            /// them. From the cosine c of the turn between the incoming and outgoing edges, the
            /// weight is (1-c²)² × 100 when c &gt; 0, and 100 otherwise, with a minimum of 1.
            /// Examples: straight on (c 1) gives 1; a 45° turn gives 0.5² × 100 = 25; a right angle
            /// or anything sharper gives 100. An edge shorter than 0.0001 gives 1.
            /// </summary>
            private static Byte CalculaPesoPuntoEnGRing(XPoint xpCentral, XPoint xpNext, XPoint xpLast)
            {
                double ddPrecision = 0.0001;
                Vector v1 = xpNext - xpCentral;
                Vector v2 = xpLast - xpNext;
                double pp = v1.Dot(v2);
                double l1 = v1.Length();
                double l2 = v2.Length();
                if (l1 < ddPrecision || l2 < ddPrecision) { return 1; }
                var quality = pp / (l1 * l2);
                var quality2 = 0.0;
                if (quality > 0)
                {
                    quality2 = 1.0 - quality * quality;
                }
                else
                {
                    quality2 = 1.0;
                }
                int q3 = (int)(quality2 * quality2 * 100.0);
                if (q3 < 1)
                {
                    return 1;
                }
                return (Byte)q3;
            }

            /// <summary>
            /// Adds areaMaster's points as pointCategoryOriginalMaster. Each non-closing vertex of
            /// gacNoMaster inside the clip is then projected onto areaMaster through
            /// SegmentProjector within the tolerance. Depending on the projection kind, it adds
            /// either the original point or the projected point, with the vertex or segment
            /// category, weight 0 and the nearest segment. Moved points are recorded in
            /// hsFromPointToProjectedPoint for SnapToClusterPoints. An empty master adds nothing.
            /// </summary>
            public void AddPointsFromParcelaYRecintos(GArea areaMaster, GAreaCollection gacNoMaster, Microsoft.SqlServer.Types.SqlGeometry gacsqlContornoManipulacion, byte pointCategoryOriginalMaster, byte pointCategoryProjectedToMasterVertex, byte pointCategoryProjectedToMasterSegment, byte pointCategoryNoMaster, Dictionary<XPoint, XPoint> hsFromPointToProjectedPoint)
            {
                if (areaMaster.Count == 0)
                {
                    return;
                }
                double tol2 = tolerance * tolerance;

                this.AddPoints(areaMaster, gacsqlContornoManipulacion, pointCategoryOriginalMaster);
                var projector = new SegmentProjector(areaMaster);
                var rrc = gacNoMaster.GetEnumerator();
                try
                {
                    while (rrc.MoveNext())
                    {
                        GArea gap = rrc.Current;
                        var rnc = gap.GetEnumerator();
                        try
                        {
                            while (rnc.MoveNext())
                            {
                                GRing gr = rnc.Current;
                                for (int j = 0; j < gr.Count - 1; j++)
                                {
                                    XPoint xpp = gr[j];
                                    if (!IsPointInside(gacsqlContornoManipulacion, xpp)) { continue; }
                                    GSegment segNearest;
                                    SegmentProjector.ProjectionKind eod;
                                    XPoint cpp = projector.Project(xpp, this.tolerance, tol2, this.tolUnits, false, out eod, out segNearest);
                                    switch (eod)
                                    {
                                        case SegmentProjector.ProjectionKind.NoProjection:
                                            AddPoint(xpp, gacsqlContornoManipulacion, pointCategoryNoMaster, 0, segNearest);
                                            break;
                                        case SegmentProjector.ProjectionKind.VertexWithMappedPoint:
                                            AddPoint(cpp, gacsqlContornoManipulacion, pointCategoryProjectedToMasterVertex, 0, segNearest);
                                            // When a mapped result is identical to the source, no
                                            // mapping is needed; continue moves on to the next
                                            // vertex.
                                            if (xpp.X == cpp.X && xpp.Y == cpp.Y) continue;

                                            this.AddProjectionToDic(xpp, cpp, hsFromPointToProjectedPoint);
                                            break;
                                        case SegmentProjector.ProjectionKind.VertexProjected:
                                            AddPoint(cpp, gacsqlContornoManipulacion, pointCategoryProjectedToMasterVertex, 0, segNearest);
                                            // Projected kinds are always recorded, even when the
                                            // coordinates match.
                                            this.AddProjectionToDic(xpp, cpp, hsFromPointToProjectedPoint);
                                            break;
                                        case SegmentProjector.ProjectionKind.SegmentWithMappedPoint:
                                            AddPoint(cpp, gacsqlContornoManipulacion, pointCategoryProjectedToMasterSegment, 0, segNearest);
                                            if (xpp.X == cpp.X && xpp.Y == cpp.Y) continue;

                                            this.AddProjectionToDic(xpp, cpp, hsFromPointToProjectedPoint);
                                            break;
                                        case SegmentProjector.ProjectionKind.SegmentProjected:
                                            AddPoint(cpp, gacsqlContornoManipulacion, pointCategoryProjectedToMasterSegment, 0, segNearest);
                                            this.AddProjectionToDic(xpp, cpp, hsFromPointToProjectedPoint);
                                            break;
                                        default:
                                            // Any kind not handled above throws.
                                            throw new Exception(EmbeddedResources.dp(19842));

                                    }
                                }
                            }
                        }
                        finally
                        {
                            IDisposable to = rnc as IDisposable;
                            if (to != null) to.Dispose();
                        }
                    }
                }
                finally
                {
                    IDisposable to = rrc as IDisposable;
                    if (to != null) to.Dispose();
                }
            }

            /// <summary>
            /// Keeps the first projection recorded for a point; later ones for an equal point are
            /// ignored. The key is a clone of p0.
            /// </summary>
            private void AddProjectionToDic(XPoint p0, XPoint p1, Dictionary<XPoint, XPoint> hsFromPointToProjectedPoint)
            {
                if (!hsFromPointToProjectedPoint.ContainsKey(p0))
                {
                    hsFromPointToProjectedPoint.Add(p0.Clone(), p1);
                }
            }

            /// <summary>
            /// The first accepted point creates the box, and later points extend it.
            /// </summary>
            private void ExtendBBoxFromThepoint(XPoint p)
            {
                if (boxFull == null)
                {
                    boxFull = new XBox(p);
                    return;
                }
                boxFull.ExtendToPoint(p);
            }

            /// <summary>
            /// Both clusters leave the index before merging, because the merge moves the centre and
            /// so the indexed position. vrtxC is dropped from hsCluster and never reinserted, so
            /// later queries cannot return it.
            /// </summary>
            void Join(ClusterData cd1, ClusterData vrtxC)
            {
                qtiCluster.Disconect(cd1.id);
                qtiCluster.Disconect(vrtxC.id);
                hsCluster.Remove(vrtxC.id);
                cd1.MergeFrom(ccc, vrtxC);
                qtiCluster.Insert(cd1, cd1.id);
            }

            /// <summary>
            /// The single category -1 means no category filter, because filters apply only to
            /// positive categories.
            /// </summary>
            public void JoinAdjacentCluster()
            {
                List<int> lstCategories;
                var lst1 = new List<int> { -1 };
                lstCategories = lst1;
                JoinAdjacentCluster(lstCategories);
            }
            /// <summary>
            /// Builds the index, then merges clusters for each listed category in order. Only
            /// clusters that have a neighbour within twice the tolerance start merges. Afterwards
            /// every vertex point is mapped in dicClusterFinal to its final cluster, with the first
            /// cluster found winning for a repeated point. Clusters that have a neighbour within
            /// toleranceIsolatedCluster are then recorded for SnapToClusterPoints.
            /// </summary>
            public void JoinAdjacentCluster(List<int> listaCategoriasProcesar)
            {
                SetValuesFormDicCds();
                double minDistanceBetweenNodes = tolerance * 2;
                List<uint> lstInicialK = FindClustersWithNeighbours(minDistanceBetweenNodes);
                for (int j = 0; j < listaCategoriasProcesar.Count; j++)
                {
                    int idCategoria = listaCategoriasProcesar[j];
                    this.UpdateClusterDataFromIdentificator(minDistanceBetweenNodes, lstInicialK, idCategoria);
                }
                dicClusterFinal = new Dictionary<XPoint, ClusterData>();
                foreach (uint idCluster in hsCluster.Keys)
                {
                    ClusterData cd = hsCluster[idCluster];
                    for (int i = 0; i < cd.vertices.Count; i++)
                    {
                        XPoint ba = cd.vertices[i].Point;
                        if (!dicClusterFinal.ContainsKey(ba))
                        {
                            dicClusterFinal.Add(ba.Clone(), cd);
                        }
                    }
                }

                List<uint> lstInicialAisladosFinales = FindClustersWithNeighbours(toleranceIsolatedCluster);
                foreach (UInt32 aa in lstInicialAisladosFinales)
                {
                    hsAislatedClusterFinal.Add(aa);
                }
                FindClustersWithNeighbours(tolerance);
            }

            /// <summary>
            /// Same greedy merge as UpdateClusterDataFromIdentificator, except that the category
            /// filter applies to the start cluster instead of the neighbour. The parameter only
            /// sizes the query box; the merge limit is this.tolerance squared.
            /// </summary>
            private bool CreateClustersByCategory(double tolerance, List<uint> hsInicial, int idCategoria)
            {
                bool huboJoin;
                double tol2 = this.tolerance * this.tolerance;
                do
                {
                    huboJoin = false;

                    for (int i = hsInicial.Count - 1; i >= 0; i--)
                    {
                        uint idf1 = hsInicial[i];
                        if (hsCluster.ContainsKey(idf1))
                        {
                            ClusterData cd1 = hsCluster[idf1];
                            if (idCategoria > 0)
                            {
                                if (!cd1.HasCategory(idCategoria)) { continue; }
                            }

                            XBox centroide = DifCluster(cd1.Center, tolerance, this.tolUnits);
                            List<ClusterData> lstNear = qtiCluster.Overlapping(centroide);
                            if (lstNear.Count > 0)
                            {
                                ClusterData dMin = null;
                                double dd = double.MaxValue;
                                for (int i1 = 0; i1 < lstNear.Count; i1++)
                                {
                                    ClusterData vrtxC = lstNear[i1];
                                    if (vrtxC.id != idf1)
                                    {
                                        if (canJoinCluster != null)
                                        {
                                            if (!canJoinCluster.Invoke(cd1, vrtxC))
                                            {
                                                continue;
                                            }
                                        }
                                        double x2t = SquaredDistance(cd1.Center, vrtxC.Center, this.tolUnits);
                                        if (x2t < dd && x2t < tol2)
                                        {
                                            dMin = vrtxC;
                                            dd = x2t;
                                        }
                                    }
                                }
                                if (dMin != null)
                                {
                                    huboJoin = true;
                                    Join(cd1, dMin);
                                }
                            }
                        }
                    }
                } while (huboJoin);
                return huboJoin;
            }

            /// <summary>
            /// Removes from hsCluster every cluster that has a vertex outside gacsqlBuffer. Ids are
            /// collected first because a Dictionary cannot be changed while its keys are
            /// enumerated. Only hsCluster changes; the quadtree and dicClusterFinal keep their
            /// entries.
            /// </summary>
            public void DropNodesOutOfSqlGeometry(Microsoft.SqlServer.Types.SqlGeometry gacsqlBuffer)
            {
                var lstKident = new List<UInt32>();
                foreach (uint idf1 in hsCluster.Keys)
                {
                    ClusterData cd1 = hsCluster[idf1];
                    bool delete = false;
                    var ha = new HashSet<XPoint>();
                    for (int i = 0; i < cd1.vertices.Count; i++)
                    {
                        var v = cd1.vertices[i];
                        // Each distinct point of a cluster is tested only once.
                        if (ha.Contains(v.Point)) continue;
                        ha.Add(v.Point);
                       
                        if (!IsPointInside(gacsqlBuffer, v.Point))
                        {
                            delete = true;
                            break;
                        }
                    }
                    if (!delete) continue;
                    lstKident.Add(cd1.id);
                }
                foreach (UInt32 k in lstKident)
                {
                    hsCluster.Remove(k);
                }

            }
            /// <summary>
            /// A null geometry accepts every point. The point is built with the geometry's SRID,
            /// and STIntersects also counts points on the boundary.
            /// </summary>
            internal static bool IsPointInside(Microsoft.SqlServer.Types.SqlGeometry sql2005Geometry, XPoint p)
            {
                if (sql2005Geometry == null)
                {
                    return true;
                }
                var p1 = Microsoft.SqlServer.Types.SqlGeometry.Point(p.X, p.Y, sql2005Geometry.STSrid.Value);
                return sql2005Geometry.STIntersects(p1).Value;
            }
            /// <summary>
            /// A null geometry accepts every area; otherwise the area is converted through
            /// PolyBoolOp and tested with STIntersects.
            /// </summary>
            internal static bool IntersectsArea(Microsoft.SqlServer.Types.SqlGeometry sql2005Geometry, GArea ga)
            {
                if (sql2005Geometry == null)
                {
                    return true;
                }
                Microsoft.SqlServer.Types.SqlGeometry area = PolyBoolOp.GAreaToSqlGeometry(ga);

                return sql2005Geometry.STIntersects(area).Value;

            }
            /// <summary>
            /// Repeats passes over hsInicial, last to first, until a pass merges nothing, so the
            /// returned value is always false. In each pass, a start cluster that is still alive
            /// absorbs its single nearest neighbour that is strictly closer than this.tolerance,
            /// passes canJoinCluster and, for a positive idCategoria, holds that category.
            /// Repetition is needed because a merge moves the centre and can bring other clusters
            /// into range. The parameter only sizes the query box.
            /// </summary>
            private bool UpdateClusterDataFromIdentificator(double tolerance, List<uint> hsInicial, int idCategoria)
            {
                bool huboJoin;
                double tol2 = this.tolerance * this.tolerance;
                do
                {
                    huboJoin = false;

                    for (int i = hsInicial.Count - 1; i >= 0; i--)
                    {
                        uint idf1 = hsInicial[i];
                        if (hsCluster.ContainsKey(idf1))
                        {
                            ClusterData cd1 = hsCluster[idf1];
                            XBox centroide = DifCluster(cd1.Center, tolerance, this.tolUnits);
                            List<ClusterData> lstNear = qtiCluster.Overlapping(centroide);
                            if (lstNear.Count > 0)
                            {
                                ClusterData dMin = null;
                                double dd = double.MaxValue;
                                for (int i1 = 0; i1 < lstNear.Count; i1++)
                                {
                                    ClusterData vrtxC = lstNear[i1];
                                    if (vrtxC.id != idf1)
                                    {
                                        if (idCategoria > 0)
                                        {
                                            if (!vrtxC.HasCategory(idCategoria)) { continue; }
                                        }
                                        if (canJoinCluster != null)
                                        {
                                            if (!canJoinCluster.Invoke(cd1, vrtxC))
                                            {
                                                continue;
                                            }
                                        }
                                        double x2t = SquaredDistance(cd1.Center, vrtxC.Center, this.tolUnits);
                                        if (x2t < dd && x2t < tol2)
                                        {
                                            dMin = vrtxC;
                                            dd = x2t;
                                        }
                                    }
                                }
                                if (dMin != null)
                                {
                                    huboJoin = true;
                                    Join(cd1, dMin);
                                }
                            }
                        }
                    }
                } while (huboJoin);
                return huboJoin;
            }

            /// <summary>
            /// The segment box inflated by tolDinanet is a coarse filter. A cluster is kept when
            /// the squared distance from its centre to the segment is below tolDinanet2, which
            /// callers pass as tolDinanet². The index built by JoinAdjacentCluster is required.
            /// </summary>
            public List<ClusterData> SearchClustersJustOverSegment(GSegment seg, double tolDinanet, double tolDinanet2)
            {
                XBox centroide = seg.XBox;
                centroide.Inflate(tolDinanet);
                List<ClusterData> lstNear = qtiCluster.Overlapping(centroide);
                var lstOrdenada2 = new List<ClusterData>();
                int i = 0;
                while (i < lstNear.Count)
                {
                    ClusterData vrtxC = lstNear[i];
                    double dd = seg.Distance2(vrtxC.Center);
                    if (dd < tolDinanet2)
                        lstOrdenada2.Add(vrtxC);

                    i++;
                }
                return lstOrdenada2;
            }
            #region Funciones Distancia
            double DistanceHorizontal(XPoint p, XPoint e)
            {
                double aa, bb;
                aa = e.X - p.X;
                bb = e.Y - p.Y;
                return System.Math.Sqrt(aa * aa - bb * bb);
            }


            #endregion
            #region  Snap 1 to N or N to 1

            /// <summary>
            /// Snaps each area in turn, then runs PolyBoolOp.MakeValid once over the whole
            /// collection.
            /// </summary>
            public void SnapToClusterPoints(GAreaCollection gac, Dictionary<XPoint, XPoint> hsFromNoMasterPointToProjectedPoint, bool useOnlyIsolatedClusterPoints)
            {
                var rnc = gac.GetEnumerator();
                try
                {
                    while (rnc.MoveNext())
                    {
                        GArea ga = rnc.Current;
                        this.SnapToClusterPoints(ga, hsFromNoMasterPointToProjectedPoint, useOnlyIsolatedClusterPoints);
                    }
                }
                finally
                {
                    IDisposable to = rnc as IDisposable;
                    if (to != null) to.Dispose();
                }
                PolyBoolOp.MakeValid(gac, false);
            }

            /// <summary>
            /// Each ring point, including the closing one, is first replaced by its recorded
            /// projection, if any, and then by the centre of the final cluster that holds the
            /// resulting point. dicClusterFinal from JoinAdjacentCluster is required. With
            /// useOnlyIsolatedClusterPoints, clusters in hsAislatedClusterFinal are skipped; the
            /// continue there also leaves out any projection replacement made just above.
            /// </summary>
            public void SnapToClusterPoints(GArea ga, Dictionary<XPoint, XPoint> hsFromNoMasterPointToProjectedPoint, bool useOnlyIsolatedClusterPoints)
            {
                int i = 0;
                while (i < ga.Count)
                {
                    GRing gr = ga[i];
                    bool changed = false;
                    for (int j = 0; j < gr.Count; j++)
                    {
                        bool changed2 = false;
                        XPoint xp5 = gr[j];
                        if (hsFromNoMasterPointToProjectedPoint != null)
                        {
                            if (hsFromNoMasterPointToProjectedPoint.ContainsKey(xp5))
                            {
                                xp5 = hsFromNoMasterPointToProjectedPoint[xp5];
                                changed2 = true;
                            }
                        }

                        if (dicClusterFinal.ContainsKey(xp5))
                        {
                            ClusterData cd = dicClusterFinal[xp5];
                            if (useOnlyIsolatedClusterPoints)
                            {
                                if (hsAislatedClusterFinal.Contains(cd.id)) { continue; }
                            }
                            xp5 = dicClusterFinal[xp5].Center;
                            changed2 = true;
                        }
                        if (changed2)
                        {
                            // A new point is written, so the ring never holds the cluster's centre
                            // object or the dictionary's value object.
                            gr[j] = new XPoint(xp5.X, xp5.Y);
                            changed = true;
                        }
                    }
                    if (changed)
                    {
                        // Snapping can put consecutive vertices on one centre; points within
                        // 0.00001 of each other are then merged.
                        gr.SetShape(gr.DropDuplicatePoints(0.00001));
                    }
                    i++;
                }
            }
            /// <summary>
            /// Moves vertex j to xp2, or removes it when xp2 equals its previous or next vertex. j
            /// is passed by ref so the caller's loop index follows a removal. Moving index 0 also
            /// moves the last point; moving the last point of a GRing also moves point 0.
            /// </summary>
            private void AjustarXPoint(GLine gr, ref int j, XPoint xp2)
            {
                if (EliminarXPoint(gr, j, xp2))
                {
                    EliminarXPoint(gr, ref j);
                }
                else
                {
                    gr[j].X = xp2.X;
                    gr[j].Y = xp2.Y;
                    if (j == 0)
                    {
                        if (gr.Count > 0)
                        {
                            gr[gr.Count - 1].X = xp2.X;
                            gr[gr.Count - 1].Y = xp2.Y;
                        }
                    }
                    else if (gr is GRing && j == gr.Count - 1)
                    {
                        if (gr.Count > 0)
                        {
                            gr[0].X = xp2.X;
                            gr[0].Y = xp2.Y;
                        }
                    }
                }

            }
            /// <summary>
            /// Neighbours wrap around the closing point: the previous of index 0 is Count-2, and
            /// the next of the last index is 1. Example: A,B,C,A with j 0 compares xp2 with C and
            /// B. Lines with fewer than three points never match.
            /// </summary>
            private bool EliminarXPoint(GLine gr, int j, XPoint xp2)
            {
                if (gr.Count < 3) { return false; }
                int inicio = j - 1;
                if (inicio < 0)
                {
                    inicio = gr.Count - 2;
                }
                if (xp2.Equals(gr[inicio])) { return true; }
                int final = j + 1;
                if (final > gr.Count - 1)
                {
                    final = 1;
                }
                if (xp2.Equals(gr[final])) { return true; }
                return false;

            }
            /// <summary>
            /// Removing the first or the closing point drops both copies and closes the ring again
            /// with the new first point: A,B,C,A becomes B,C,B. Otherwise the point is removed and
            /// j steps back, so the caller's j++ lands on the point that moved into position j.
            /// </summary>
            private void EliminarXPoint(GLine gr, ref int j)
            {
                if (j == 0 || j == gr.Count - 1)
                {
                    gr.RemoveAt(gr.Count - 1);
                    gr.RemoveAt(0);
                    gr.Add(gr[0]);
                    if (j != 0)
                    {
                        j = gr.Count - 1;
                    }
                }
                else
                {
                    gr.RemoveAt(j);
                    j = j - 1;
                }

            }
            #endregion

            #region Múltiple Function

            /// <summary>
            /// Returns the ids of clusters with at least one other centre within tolerance (squared
            /// distance ≤ tolerance²); the query box spans twice the tolerance. Example: with
            /// tolerance 1, two centres 0.9 apart are both returned, while at 1.1 apart neither is.
            /// </summary>
            internal List<uint> FindClustersWithNeighbours(double tolerance)
            {
                double tol1 = tolerance * tolerance;
                double tolDint = tolerance + tolerance;
                var lstK = new List<UInt32>();
                foreach (uint idf1 in hsCluster.Keys)
                {
                    ClusterData cd1 = hsCluster[idf1];
                    XBox centroide = DifCluster(cd1.Center, tolDint, this.tolUnits);
                    bool noHayCerca = false;
                    List<ClusterData> lstNear = qtiCluster.Overlapping(centroide);
                    for (int i1 = 0; i1 < lstNear.Count; i1++)
                    {
                        ClusterData vrtxC = lstNear[i1];
                        if (vrtxC.id != idf1)
                        {
                            double x2t = SquaredDistance(cd1.Center, vrtxC.Center, this.tolUnits);
                            if (x2t <= tol1)
                            {
                                noHayCerca = true;
                                break;
                            }
                        }
                    }
                    if (noHayCerca)
                    {
                        lstK.Add(cd1.id);
                    }
                }
                return lstK;
            }

            /// <summary>
            /// For each cluster whose lowest category is pC2 and whose pC2 vertices reference
            /// exactly one segment, it gathers the pC2 segments of neighbours that lie within the
            /// tolerance and also have pC2 as their lowest category. If those segments share a
            /// common vertex, that vertex is added to the cluster with category pC1, and the centre
            /// moves through the delegate.
            /// </summary>
            internal void MergeSingleSegmentClusters(byte pC1, byte pC2)
            {
                double d1 = tolerance * tolerance;
                double d2 = tolerance + tolerance;

                foreach (uint idf1 in hsCluster.Keys)
                {
                    ClusterData cd1 = hsCluster[idf1];
                    if (cd1.LowestCategory() != pC2) continue;
                    List<GSegment> lGS = cd1.SegmentsOfCategory(pC2);
                    if (lGS.Count != 1) continue;
                    XBox centroide = DifCluster(cd1.Center, d2, this.tolUnits);
                    List<ClusterData> lstNear = qtiCluster.Overlapping(centroide);
                    for (int i1 = 0; i1 < lstNear.Count; i1++)
                    {
                        ClusterData vrtxC = lstNear[i1];
                        if (vrtxC.id == idf1) continue;
                        double dd = SquaredDistance(cd1.Center, vrtxC.Center, this.tolUnits);
                        if (dd > d1) continue;
                        if (vrtxC.LowestCategory() != pC2) continue;

                        List<GSegment> lGS1 = vrtxC.SegmentsOfCategory(pC2);
                        foreach (GSegment gss in lGS1)
                        {
                            if (!lGS.Contains(gss)) lGS.Add(gss);
                        }
                    }
                    XPoint commonVertex = GSegment.CommonVertexOfGSements(lGS);
                    if (commonVertex != null)
                    {
                        cd1.AddVertex(this.ccc, commonVertex, pC1);
                    }

                }
            }

            /// <summary>
            /// Returns the ids of clusters with no other centre strictly closer than
            /// toleranceIsolatedCluster. Only candidates in a box of 2d around the centre are
            /// checked, so neighbours outside that box are not considered.
            /// </summary>
            internal List<uint> FindIsolatedClusterIds(double d)
            {
                List<uint> iCluster = new List<uint>();
                double d1 = d * 2;
                double d2 = toleranceIsolatedCluster * toleranceIsolatedCluster;
                foreach (uint idf1 in hsCluster.Keys)
                {
                    ClusterData cd1 = hsCluster[idf1];
                    XBox centroide = DifCluster(cd1.Center, d1, this.tolUnits);
                    bool huboJoin = false;
                    List<ClusterData> lstNear = qtiCluster.Overlapping(centroide);
                    for (int i1 = 0; i1 < lstNear.Count; i1++)
                    {
                        ClusterData vrtxC = lstNear[i1];
                        if (vrtxC.id != idf1)
                        {
                            if (SquaredDistance(vrtxC.Center, cd1.Center, this.tolUnits) < d2)
                            {
                                huboJoin = true;
                                break;
                            }
                        }
                    }
                    if (!huboJoin)
                    {
                        iCluster.Add(cd1.id);
                    }
                }
                return iCluster;
            }
            #endregion
        }

        #endregion
    }

}
