/*
 * A segment between two points, with distances to points and segments, bounding-box overlap tests
 * and a parametric intersection. The segment-to-segment distance depends on Interseccion for
 * touching cases and on the point distance otherwise.
 */
using System;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XSegmento
    {
        private XPunto p1;
        private XPunto p2;

        public XSegmento()
        {}

        public XSegmento(XPunto a, XPunto b)
        {
            p1 = a; p2 = b;
        }

        public XPunto P1
        {
            get { return p1; }
            set { p1 = value; }
        }

        public XPunto P2
        {
            get { return p2; }
            set { p2 = value; }
        }

        /// <summary>
        /// Segments that do not touch are closest at one of the four endpoints, so the least
        /// endpoint-to-segment distance is returned.
        /// </summary>
        public double Distancia(XSegmento s)
        {
            double t1; double t2; XPunto po;
            if (Interseccion(s, out t1, out t2, out po))
                return 0;

            double d1 = s.Distancia(p1);
            double d2 = s.Distancia(p2);
            double d3 = Distancia(s.p1);
            double d4 = Distancia(s.p2);
            return Math.Min(Math.Min(Math.Min(d1, d2), d3), d4);
        }

        /// <summary>
        /// Unit vectors give the sine (cross) and two cosines (dot). Opposite cosine signs mean p
        /// projects between the endpoints, so |sin|·|p−p1| is used; otherwise the nearer endpoint
        /// distance is used. E.g. (0,0)-(4,0) and p=(2,3) give cosines ±2/√13 and sine 3/√13, so
        /// the result is 3.
        /// </summary>
        public double Distancia(XPunto p)
        {
            bool flg1 = (p == p1);
            bool flg2 = (p == p2);

            if (flg1 || flg2)
                return 0;

            XPunto v12 = p2 - p1;
            double k12 = 1.0 / v12.Modulo;
            v12 *= k12;

            XPunto v01 = p - p1;
            k12 = 1.0 / v01.Modulo;
            v01 *= k12;

            XPunto v02 = p - p2;
            k12 = 1.0 / v02.Modulo;
            v02 *= k12;

            double sn = v12 ^ v01;
            double cs1 = v12 * v01;
            double cs2 = v12 * v02;
            double r;
            if (cs1 * cs2 < 0)
            {
                v01 = p - p1;
                r = Math.Abs(sn * v01.Modulo);
            }
            else
            {
                double d1 = p.Distancia(p1);
                double d2 = p.Distancia(p2);
                r = Math.Min(d1, d2);
            }

            return r;
        }

        /// <summary>
        /// Uses the same sine-based product without the endpoint case, giving the distance to the
        /// infinite line.
        /// </summary>
        private double DistanciaRecta(XPunto p)
        {
            bool flg1 = (p == p1);
            bool flg2 = (p == p2);

            if (flg1 || flg2)
                return 0;

            XPunto v12 = p2 - p1;
            double k12 = 1.0 / v12.Modulo;
            v12 *= k12;

            XPunto v01 = p - p1;
            k12 = 1.0 / v01.Modulo;
            v01 *= k12;

            XPunto v02 = p - p2;
            k12 = 1.0 / v02.Modulo;
            v02 *= k12;

            double sn = v12 ^ v01;
            v01 = p - p1;
            return Math.Abs(sn * v01.Modulo);
        }

        public bool Solapa( XCaja r)
        {
            XRect r1 = new XRect(p1, p2);
            return r1.Solapa(r);
        }

        public bool Solapa(XSegmento t)
        {
            XRect r1 = new XRect(p1, p2);
            XRect r2 = new XRect(t.p1, t.p2);

            return r1.Solapa(r2);
        }

        /// <summary>
        /// Solves p1 + t1·(p2−p1) = s.p1 + t2·(s.p2−s.p1) with cross products. E.g. (0,0)-(2,2)
        /// against (0,2)-(2,0) gives dt = −8, t1 = t2 = 0.5 and p = (1,1). Parallel lines,
        /// including collinear ones, return false.
        /// </summary>
        public bool Interseccion(XSegmento s, out double t1, out double t2, out XPunto p)
        {
            t1 = 0;
            t2 = 0;
            p = null;

            bool flg11 = (p1 == s.p1);
            bool flg12 = (p1 == s.p2);
            bool flg21 = (p2 == s.p1);
            bool flg22 = (p2 == s.p2);

            // Identical segments in either direction return false; a single shared endpoint
            // returns at once with parameters 0 or 1.
            if ((flg11 && flg22) || (flg12 && flg21))
                return false;

            if (flg11)
            {
                t1 = 0;
                t2 = 0;
                p = p1;
                return true;
            }

            if (flg12)
            {
                t1 = 0;
                t2 = 1;
                p = p1;
                return true;
            }

            if (flg21)
            {
                t1 = 1;
                t2 = 0;
                p = p2;
                return true;
            }

            if (flg22)
            {
                t1 = 1;
                t2 = 1;
                p = p2;
                return true;
            }

            XPunto v10 = p2 - p1;
            XPunto v1n = s.p2 - s.p1;

            double dt = v10 ^ v1n;
            if (dt == 0)
                return false;

            XPunto v0 = p1 - s.p1;
            t2 = (v10 ^ v0) / dt;
            t1 = (v1n ^ v0) / dt;

            p = new XPunto(v1n.X * t2 + s.p1.X, v1n.Y * t2 + s.p1.Y);

            // Snaps parameters to exactly 0 or 1 when p compares equal (==) to an endpoint.
            if (p == p1)
                t1 = 0;
            else if (p == p2)
                t1 = 1;

            if (p == s.p1)
                t2 = 0;
            else if (p == s.p2)
                t2 = 1;

            // When false is returned, t1, t2 and p still describe the crossing of the infinite
            // lines.
            return (t1 >= 0 && t1 <= 1 && t2 >= 0 && t2 <= 1);
        }
    }
}
