/*
 * A 2D point that also acts as a vector. It supports subtraction, addition, a dot product (*),
 * scaling by a number and a cross product (^) that returns the z-component. It also provides
 * length, midpoint and distance helpers. The distance methods and PseudoAngulo are built from
 * these operators.
 */
using System;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XPunto : XPt
    {
        public XPunto()
            : base()
        { }

        public XPunto(double x, double y)
            : base(x, y)
        { }

        public XPunto(XPt p)
            : base(p)
        { }

        public XPunto(XPunto p)
            : base(p)
        { }

        /// <summary>
        /// Builds the vector from p1 to p2, i.e. p2 minus p1.
        /// </summary>
        public XPunto(XPunto p1, XPunto p2)
        {
            X = p2.X - p1.X;
            Y = p2.Y - p1.Y;
        }

        public override string ToString()
        {
            return "X= " + X + " Y= " + Y;
        }

        public static XPunto operator -(XPunto v1, XPunto v2)
        {
            return new XPunto(v1.X - v2.X, v1.Y - v2.Y);
        }

        public static XPunto operator +(XPunto v1, XPunto v2)
        {
            return new XPunto(v1.X + v2.X, v1.Y + v2.Y);
        }

        public static double operator *(XPunto v1, XPunto v2)
        {
            return v1.X * v2.X + v1.Y * v2.Y;
        }

        public static XPunto operator *(XPunto v, double t)
        {
            return new XPunto(v.X * t, v.Y * t);
        }

        public static double operator ^(XPunto v1, XPunto v2)
        {
            return v1.X * v2.Y - v1.Y * v2.X;
        }

        public XPunto SemiSuma(XPunto p)
        {
            return new XPunto((X + p.X) / 2.0, (Y + p.Y) / 2.0);
        }

        public double Modulo
        {
            get { return Math.Sqrt(Modulo2); }
        }

        public double Modulo2
        {
            get { return X * X + Y * Y; }
        }

        public double Distancia(XPunto p)
        {
            XPunto v12 = new XPunto(this, p);
            return v12.Modulo;
        }

        /// <summary>
        /// Gives the perpendicular distance to the infinite line through p1 and p2, as
        /// |cross(p1→this, p1→p2)| / |p1p2|; e.g. (0,2) against (0,0)-(4,0) gives |−8|/4 = 2. If p1
        /// and p2 coincide, it falls back to the distance to p1.
        /// </summary>
        public double Distancia(XPunto p1, XPunto p2)
        {
            XPunto v12 = new XPunto(p1, p2);
            XPunto v01 = new XPunto(p1, this);
            double m12 = v12.Modulo;

            if (m12 != 0)
                return Math.Abs((v01 ^ v12) / m12);

            XPunto v = this - p1;
            return v.Modulo;
        }

        /// <summary>
        /// Gives the counterclockwise angle from this vector to v in quarter turns, in [0,4). The
        /// asin of the normalised cross product stays within ±1, and the sign of the dot product
        /// picks the quadrant. So (1,0)→(0,1) gives 1 and (1,0)→(−1,0) gives 2. A zero vector on
        /// either side returns 0.
        /// </summary>
        public double PseudoAngulo(XPunto v)
        {
            double m2 = v.Modulo;
            if (m2 == 0) return 0;

            double m1 = this.Modulo;
            if (m1 == 0) return 0;

            const double conv = 0.5 * Math.PI;

            double c12 = this * v;
            double cr = Math.Asin((this ^ v) / m2 / m1) / conv;

            if (cr >= 0)
            {
                if (!(c12 > 0)) cr = 2 - cr;
            }
            else if (c12 > 0) cr = 4 + cr;
            else cr = 2 - cr;

            return cr;
        }
    }
}
