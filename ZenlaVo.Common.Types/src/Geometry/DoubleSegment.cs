using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Segment between two points; P1 and P2 are held by reference, so MakeOrthogonal and the
    /// private helpers move the caller's points in place.
    /// </summary>
    [DebuggerDisplay("{P1.X},{P1.Y} -> {P2.X}, {P2.Y}")]
    public class DoubleSegment
    {
        #region Variables
        private const double TwoPi = Math.PI * 2.0; // 6.283185307179586476925286766559;
        #endregion

        #region Propiedades
        //
        // Resumen:
        //     Coordinate system identifier
        public int SRID { get; set; }

        //
        // Resumen:
        //     Initial point of segment
        public DoublePoint P1 { get; set; }

        //
        // Resumen:
        //     Ending point of segment
        public DoublePoint P2 { get; set; }
        #endregion

        #region Constructor
        public DoubleSegment(DoublePoint p1,DoublePoint p2)
        {
            P1 = p1;
            P2 = p2;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Swaps the endpoints, which turns Angle() by PI and moves Quadrant() to the opposite
        /// quadrant.
        /// </summary>
        public void Reverse()
        {
            var t = P1;
            P1 = P2;
            P2 = t;
        }
        /// <summary>
        /// Retorna el cuadrante en el cual está el segmento
        /// </summary>
        /// <remarks>
        /// 2 | 1
        /// -----
        /// 3 | 4
        /// </remarks>
        /// <returns>El cuadrante</returns>
        public int Quadrant()
        {
            // A zero dx counts as non-negative, so a vertical segment going up is quadrant 1 and a
            // degenerate segment is also quadrant 1.
            var dx = P2.X - P1.X;
            var dy = P2.Y - P1.Y;
            var xNeg = dx < 0.0;
            var yNeg = dy < 0.0;
            if (xNeg)
            {
                return yNeg ? 3 : 2;
            }
            return yNeg ? 4 : 1;
        }
        /// <summary>
        /// Retorna la longitud del segmento
        /// </summary>
        /// <returns></returns>
        public double Length()
        {
            return DoublePoint.Distance(P1, P2);
        }
        public DoublePoint MiddlePoint()
        {
            var point = new DoublePoint(SRID)
            {
                X = (P1.X + P2.X) / 2,
                Y = (P1.Y + P2.Y) / 2,
            };

            // Z is only averaged when either end has Z; an end without Z still takes part in the
            // average as it is.
            if (HasZ)
                point.Z = (P1.Z + P2.Z) / 2;
            
            return point;
        }
        public bool HasZ
        {
            get
            {
                return P1.HasZ || P2.HasZ;
            }
        }
        /// <summary>
        /// Retorna la coordenada que se encuentra a una distancia desde <see cref="P1"/>
        /// indicada con el parametro <paramref name="distance"/>.
        /// </summary>
        /// <param name="distance">Distancia al punto de segmento buscado</param>
        /// <returns>Coordenada buscada</returns>
        /// <remarks>
        /// No incluye el primer P1, lo que devuelve el método con distance = 0.0 es el siguiente punto en sentido P1 -> P2
        /// </remarks>
        public DoublePoint InnerPoint(double distance)
        {
            // With distance zero or below, the result is a copy of P1.
            var ret = new DoublePoint(SRID, P1);
            if (distance > 0.0)
            {
                var length = Length();
                // Distances at or past the length clamp to a copy of P2, so the result never
                // leaves the segment.
                if (distance < length)
                {
                    var angle = Angle();
                    ret.X += distance * Math.Cos(angle);
                    ret.Y += distance * Math.Sin(angle);
                    if (HasZ)
                    {
                        // Z is interpolated linearly by fraction; e.g. distance 2 on a length-8
                        // segment gives k = 0.25, Z = 0.75*Z1 + 0.25*Z2.
                        var k = distance / length;
                        ret.Z = P1.Z * (1 - k) + P2.Z * k;
                    }
                }
                else
                {
                    ret = new DoublePoint(SRID, P2);
                }
            }
            return ret;
        }

        /// <summary>
        /// Retorna la intersección de este segmento con <paramref name="seg"/>.
        /// </summary>
        /// <param name="seg">Segmento de intersección</param>
        /// <returns>
        /// NULL si no hay intersección o ésta se encuentra fuera de los dos segmentos.
        /// El punto de intersección calculado en el caso de existir.
        /// </returns>
        public DoublePoint Intersection(DoubleSegment seg)
        {
            var intersection = IntersectionEx(seg);
            if (intersection != null)
            {
                // Each segment is checked along its longer axis: Y for a vertical segment, X for a
                // horizontal one, where the computed point is off by rounding on the other axis.
                if (!WithinAlongLongerAxis(intersection, P1, P2) || !WithinAlongLongerAxis(intersection, seg.P1, seg.P2))
                    return null;
            }
            return intersection;
        }

        private static bool WithinAlongLongerAxis(DoublePoint point, DoublePoint p1, DoublePoint p2)
        {
            if (Math.Abs(p2.X - p1.X) >= Math.Abs(p2.Y - p1.Y))
                return point.X >= Math.Min(p1.X, p2.X) && point.X <= Math.Max(p1.X, p2.X);
            return point.Y >= Math.Min(p1.Y, p2.Y) && point.Y <= Math.Max(p1.Y, p2.Y);
        }

        /// <summary>
        /// Retorna la intersección de este segmento con <paramref name="seg"/>.
        /// Retorna null si los segmentos son paralelos o si son coincidentes.
        /// Si no son paralelos o cionidentes retorna el puntode intersección comprueben o no si la
        /// intersección está dentroi da alguno de los dos segmentos.
        /// </summary>
        /// <param name="seg">Segmento de intersección</param>
        /// <returns>
        /// El punto de intersección calculado si existe.
        /// </returns>
        public DoublePoint IntersectionEx(DoubleSegment seg)
        {
            // Segments in different coordinate systems never intersect here, even if their numbers
            // would.
            if (this.SRID != seg.SRID)
                return null;
            //Si alguno de los 2 puntos que definen el final "baya"
            else if (this.P1 == null || this.P2 == null || seg.P1 == null || seg.P2 == null)
                return null;

            // Cross product of the two direction vectors; near zero means parallel or coincident
            // lines.
            double d = (P1.X - P2.X) * (seg.P1.Y - seg.P2.Y) - (P1.Y - P2.Y) * (seg.P1.X - seg.P2.X);
            if (Helpers.EqualsTo(d, 0.0, 1e-15))
                return null;


            // Line-line intersection of the two infinite lines, with no check that the point lies
            // on either segment.
            double tX = ((seg.P1.X - seg.P2.X) * (P1.X * P2.Y - P1.Y * P2.X) - (P1.X - P2.X) * (seg.P1.X * seg.P2.Y - seg.P1.Y * seg.P2.X)) /
                         d;
            double tY = ((seg.P1.Y - seg.P2.Y) * (P1.X * P2.Y - P1.Y * P2.X) - (P1.Y - P2.Y) * (seg.P1.X * seg.P2.Y - seg.P1.Y * seg.P2.X)) /
                         d;
            var point = new DoublePoint(SRID, tX, tY);
            if (HasZ)
            {
                // Z uses distance from P1 along this segment, capped at 1, so points past P2 take
                // P2's Z; a point behind P1 still gets a positive k.
                var k = Math.Min(1.0, DoublePoint.Distance(P1, point) / Length());
                point.Z = P1.Z * (1 - k) + P2.Z * k;
            }
            return point;
        }

        /// <summary>
        ///  Distancia mínima de este segmento <see cref="DoubleSegment" /> al punto <paramref name="point" />
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public double Distance(DoublePoint point)
        {
            // Twice the triangle area over the base length when the projection falls inside the
            // segment; otherwise the distance to the nearest endpoint.
            var nom = Math.Abs(P1.X * P2.Y + P2.X * point.Y + point.X * P1.Y - P2.X * P1.Y - point.X * P2.Y - P1.X * point.Y);
            var den = Math.Sqrt(Math.Pow(P1.X - P2.X, 2) + Math.Pow(P1.Y - P2.Y, 2));
            var t = den > 0.0 ? ((point.X - P1.X) * (P2.X - P1.X) + (point.Y - P1.Y) * (P2.Y - P1.Y)) / (den * den) : 0.0;
            if (t <= 0.0)
                return Math.Sqrt(Math.Pow(point.X - P1.X, 2) + Math.Pow(point.Y - P1.Y, 2));
            if (t >= 1.0)
                return Math.Sqrt(Math.Pow(point.X - P2.X, 2) + Math.Pow(point.Y - P2.Y, 2));
            return nom / den;
        }
        /// <summary>
        /// Retorna el ángulo que forman los dos segmentos
        /// </summary>
        /// <remarks>
        /// Ángulo que <paramref name="segment" /> forma con este segmento [0, 2PI)
        /// </remarks>
        /// <param name="segment">Segmento</param>
        /// <returns>Angle que forman</returns>
        /// <seealso cref="Angle()"/>
        public double Angle(DoubleSegment segment)
        {
            var offset = Angle();
            // The result is relative to this segment's direction, so 0 means same direction and
            // PI/2 means a quarter turn counterclockwise.
            return Normalize(segment.Angle() - offset);
        }
        /// <summary>
        /// Retorna el ángulo contado desde la horizontal (eje X positivo) hasta el segmento
        /// </summary>
        /// <remarks>
        /// En el sentido antihorario [0, 2PI)
        /// </remarks>
        /// <returns></returns>
        public double Angle()
        {
            return Normalize(Math.Atan2(P2.Y - P1.Y, P2.X - P1.X));
        }

        public static double Normalize(double angle)
        {
            // IEEERemainder returns a value in [-PI, PI]; adding 2PI to negatives maps it to [0,
            // 2PI). E.g. -PI/2 becomes 3PI/2.
            var n = Math.IEEERemainder(angle, TwoPi);
            if (n < 0.0)
                n = n + TwoPi;
            return n;
        }

        /// <summary>
        /// Edits the points of segment (not this one) so it becomes parallel or perpendicular to
        /// this one; returns false when it already is.
        /// </summary>
        public bool MakeOrthogonal(DoubleSegment segment, bool fixMiddlePoint = false)
        {
            var aa = Angle(segment);
            if (IsOrthogonal(aa))
                return false; // Ya es ortogonal
            // Snaps the relative angle to the nearest multiple of PI/2; e.g. 1.2 rad snaps to
            // PI/2, 0.6 rad snaps to 0.
            var qa = QuadrantAngle(aa);

            if (Helpers.EqualsTo(qa, 0.0, 1e-15) || Helpers.EqualsTo(qa, Math.PI, 1e-15))
            {
                // Snapped to 0 or PI: segment is laid along this one, keeping P1 and projecting
                // its length. A snap to PI gives a negative cosine, so the result flips backwards.
                MakeParallel(segment, aa);
            }
            else
            {
                if (fixMiddlePoint)
                {
                    MakeRotatedOrthogonal(segment, qa);
                }
                else
                {
                    MakeOrthogonal(segment, qa);
                }
            }
            return true;
        }

        private void MakeParallel(DoubleSegment segment, double angle)
        {
            var p1 = segment.P1;
            var p2 = segment.P2;
            // Only P2 moves; the length is the projection onto this direction.
            var length = segment.Length()*Math.Cos(angle);
            var rAngle = Angle();
            p2.X = p1.X + length*Math.Cos(rAngle);
            p2.Y = p1.Y + length*Math.Sin(rAngle);
        }

        private void MakeOrthogonal(DoubleSegment segment, double quadrantAngle)
        {
            var p1 = segment.P1;
            var p2 = segment.P2;
            // Length becomes the perpendicular extent of the segment relative to this segment's
            // line.
            var length = Math.Abs(segment.Length() * Math.Sin(Angle(segment)));
            var rAngle = quadrantAngle + Angle();
            p2.X = p1.X + length * Math.Cos(rAngle);
            p2.Y = p1.Y + length * Math.Sin(rAngle);
        }

        private void MakeRotatedOrthogonal(DoubleSegment segment, double quadrantAngle)
        {
            // Rotates about the midpoint and keeps the original length, so both endpoints move.
            var middlePoint = segment.MiddlePoint();
            var length = segment.Length()/2;
            var rAngle = quadrantAngle + Angle();
            var dX = length*Math.Cos(rAngle);
            var dY = length*Math.Sin(rAngle);
            segment.P1.X = middlePoint.X - dX;
            segment.P1.Y = middlePoint.Y - dY;
            segment.P2.X = middlePoint.X + dX;
            segment.P2.Y = middlePoint.Y + dY;
        }

        public static double QuadrantAngle(double angle)
        {
            // Rounds angle/(PI/2) to the nearest integer, so the result is 0, PI/2, PI or 3PI/2.
            return Normalize(Math.Floor(2*angle/Math.PI + 0.5)*Math.PI/2);
        }
        public static bool IsOrthogonal(double angle)
        {
            var sencond = Math.Sin(angle);
            // Uses an exact 1e-15 tolerance on the sine, so only near-exact multiples of PI/2
            // count as orthogonal.
            return Helpers.EqualsTo(sencond, 0.0, 1e-15) || Helpers.EqualsTo(Math.Abs(sencond), 1.0, 1e-15);
        }

        /// <summary>
        /// Devuelbe las coordenadas A y B del punto sobre el segmento XY que se proyecta perpendicularmente desde el punto P
        /// </summary>
        /// <param name="point">Punto externo</param>
        /// <returns>punto interno mas cercano</returns>
        public DoublePoint GetClosestPoint(DoublePoint point)
        {
            // Builds P1->point to project the point onto this direction; the projection is then
            // clamped onto the segment by InnerPoint.
            var segment = new DoubleSegment(P1, point);
            var angle = this.Angle(segment);
            var proy = segment.Length()*Math.Cos(angle);
            return InnerPoint(proy);
        }

        public static DoubleSegment[] GetSegments(IList<DoublePoint> points)
        {
            // N points give N-1 segments; fewer than two points give an empty array.
            int length = points.Count - 1;
            if (length < 1)
                return Helpers.GetEmptyArray<DoubleSegment>();
            var segments = new DoubleSegment[length];
            // Every segment takes the SRID of the first point; the others are not checked.
            var srid = points[0].SRID;
            for (int i = 0; i < length; i++)
            {
                segments[i] = new DoubleSegment(points[i], points[i + 1])
                {
                    SRID = srid,
                };
            }
            return segments;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0} -> {1}", P1, P2);
        }
    }
}
