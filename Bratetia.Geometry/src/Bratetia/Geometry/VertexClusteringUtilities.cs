/*
 * Geometry helpers for the clustering code: query boxes and squared point-to-segment distances in
 * either lon/lat or UTM units, recording split points per segment in a list sorted by distance,
 * and inserting those points into a ring in order along the segment.
 */
#region Using Directives
using System.Collections.Generic;
#endregion

namespace Bratetia.Geometry
{
    public static partial class VertexClustering
    {
        #region Auxiliar Functions
        /// <summary>
        /// With LonLat the box comes straight from the point and buffer. Otherwise a square of side
        /// buffer, buffer/2 each way around the point's UTM position, is converted back to
        /// geographic corners. In both cases the box is then inflated by 1.
        /// </summary>
        private static XBox DifCluster(XPoint d, double buffer, ToleranceUnits tolUnits)
        {
            XBox ac = null;
            if (tolUnits == ToleranceUnits.LonLat)
            {
                ac = new XBox(d, buffer);
                ac.Inflate(1);
                return ac;
            }
            UtmProjector proj = UtmProjector.GetInstance();
            short z = proj.GetUtmZone(d);
            XPoint d1 = proj.GeoToUtm(d, z);
            double x05B = buffer / 2;
            XPoint val = new XPoint(d1.X - x05B, d1.Y - x05B);
            XPoint val2 = new XPoint(d1.X + x05B, d1.Y + x05B);
            ac = new XBox(proj.UtmToGeo(val, z), proj.UtmToGeo(val2, z));
            ac.Inflate(1);
            return ac;

        }
        /// <summary>
        /// Squared distance, in squared UTM units unless LonLat; the zone is taken from the point.
        /// </summary>
        private static double DistanceGeo(GSegment a, XPoint b, ToleranceUnits tolUnits)
        {
            if (tolUnits == ToleranceUnits.LonLat)
            {
                return a.Distance2(b);
            }
            UtmProjector proj = UtmProjector.GetInstance();
            short z = proj.GetUtmZone(b);

            GSegment pr = new GSegment(proj.GeoToUtm(a.P0, z), proj.GeoToUtm(a.P1, z));
            XPoint pProj = proj.GeoToUtm(b, z);
            return pr.Distance2(pProj);
        }


        /// <summary>
        /// Variant that uses exact equality for the endpoint checks and also adds each accepted
        /// point to r.
        /// </summary>
        private static void AgregarPuntoNuevoClusterCompleto(bool roundNewCoordinates, GSegment s, XPoint p00, SortedList<double, XPoint> d, XPoint closestPoint, HashSet<XPoint> r)
        {
            if (roundNewCoordinates)
            {
                closestPoint.RoundInternal();
            }
            if (closestPoint.Equals(s.P0)) return;
            if (closestPoint.Equals(s.P1)) return;
            if (d.ContainsValue(closestPoint)) return;
            d.Add(p00.Distance(closestPoint), closestPoint);
            r.Add(closestPoint);
        }


        /// <summary>
        /// Points within squared distance 1e-9 (about 3.2e-5 units) of an endpoint, or already
        /// present in d, are ignored; the key is the distance from p00. Two different points at
        /// exactly the same distance would make SortedList.Add throw.
        /// </summary>
        private static void AgregarPuntoNuevoClusterCompleto3(bool roundNewCoordinates, GSegment s, XPoint p00, SortedList<double, XPoint> d, XPoint closestPoint)
        {
            if (roundNewCoordinates)
            {
                closestPoint.RoundInternal();
            }
            double xx = 0.000000001;
            if (closestPoint.Distance2(s.P0) <= xx) return;
            if (closestPoint.Distance2(s.P1) <= xx) return;
            if (d.ContainsValue(closestPoint)) return;
            d.Add(p00.Distance(closestPoint), closestPoint);

        }


        /// <summary>
        /// Inserts d's points after index j. When p00 is s.P0 they go in ascending distance.
        /// Otherwise each one is inserted at the same index, which reverses them: with p00 at P1
        /// and points A at 1 and B at 3, B ends up before A, giving the order from P0.
        /// </summary>
        private static void DividirPGSegment(GArea ga, GLine gr, int j, GSegment s, XPoint p00, SortedList<double, XPoint> d)
        {
            if (d.Count == 0) return;
            XPointCollection s4 = new XPointCollection();
            foreach (XPoint xp3 in d.Values)
            {
                s4.Add(xp3.Clone());
            }
            bool ce = true;
            if (!s.P0.Equals(p00)) ce = false;
            int cq = j + 1;
            foreach (XPoint xp3 in s4)
            {
                if (s.P0.EqualsOrVeryVeryNear(xp3)) continue;
                if (s.P1.EqualsOrVeryVeryNear(xp3)) continue;
                gr.Insert(cq, xp3);
                if (ce) cq++;
            }
        }


        #endregion
    }
}
