using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Circle on the plane, from a centre and radius, from two points taken as the ends of a
    /// diameter, or from three points it passes through. Only the three-point form keeps those
    /// points, so GetArc and GetArcPoints work on it alone.
    /// </summary>
    public class DoubleCircumference
    {
        private static readonly string MSG_CircleNeeds3Points = "El círculo se debe construir con 3 puntos.";
        private static readonly string MSG_PointsNotNull  = "Los puntos deben ser no nulos.";

        private readonly DoublePoint _p1;
        private readonly DoublePoint _p2;
        private readonly DoublePoint _p3;


        public DoublePoint Center { get; private set; }
        public double Radio { get; private set; }


        public DoubleCircumference(DoublePoint center, double radio)
        {
            Center = center;
            Radio = radio;
        }

        /// <summary>
        /// The two points are opposite ends of a diameter. Example: (0,0) and (4,0) give centre
        /// (2,0) and radius 2.
        /// </summary>
        public DoubleCircumference(DoublePoint p1, DoublePoint p2)
        {
            // The centre is built from p1, so it takes p1's SRID and any other values the copy
            // carries.
            Center = new DoublePoint(p1.SRID, p1)
            {
                X = p1.X + (p2.X - p1.X) / 2,
                Y = p1.Y + (p2.Y - p1.Y) / 2,
            };

            Radio = Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2)) / 2;
        }

        /// <summary>
        /// Throws when the points coincide or lie on one line, because the centre cannot be found.
        /// </summary>
        public DoubleCircumference(DoublePoint p1, DoublePoint p2, DoublePoint p3)
        {
            _p1 = p1;
            _p2 = p2;
            _p3 = p3;

            Center = GetCenter(_p1, _p2, _p3);
            Radio = DoublePoint.Distance(_p1, Center);
        }

        /// <summary>
        /// Dados tres puntos del plano, determina cuál es el centro de la circunferencia que pasa por ellos.
        /// </summary>
        /// <param name="a">Punto a.</param>
        /// <param name="b">Punto b.</param>
        /// <param name="c">Punto c.</param>
        /// <returns>Punto del centro.</returns>
        private static DoublePoint GetCenter(DoublePoint a, DoublePoint b, DoublePoint c)
        {
            if (a == null || b == null || c == null) {throw new ArgumentNullException(MSG_PointsNotNull); }

            // d1,d2 is the midpoint of a-b and d3,d4 the chord's direction with Y negated; d5..d8
            // do the same for b-c. The centre is where the two perpendicular bisectors meet.
            double d1 = (b.X + a.X) / 2;
            double d2 = (b.Y + a.Y) / 2;
            double d3 = b.X - a.X;
            double d4 = -(b.Y - a.Y);

            //Calculo puntos medios point to point
            double d5 = (c.X + b.X) / 2;
            double d6 = (c.Y + b.Y) / 2;
            double d7 = c.X - b.X;
            double d8 = -(c.Y - b.Y);

            // Collinear points make the denominator zero. Both NaN and infinity are caught below.
            double x = (d2 * d4 * d8 + d5 * d4 * d7 - d1 * d3 * d8 - d6 * d4 * d8) / (d4 * d7 - d3 * d8);
            // If d4 is zero (a and b share Y), the a-b bisector is vertical, so y comes from the
            // b-c bisector.
            double y = (d4 != 0) ? (x - d1) * d3 / d4 + d2 : (x - d5) * d7 / d8 + d6;

            if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y))
            {
                throw new Exception("Los puntos deben ser distintos y no colineales.");
            }

            return new DoublePoint(a.SRID, a) {X = x, Y = y}; // centro
        }

        /// <summary>
        /// Devuelve la lista de puntos 'numPoints' de la circunferencia (ya cierra la lista con el primer punto)
        /// </summary>
        /// <param name="numPoints"></param>
        /// <returns></returns>
        public IList<DoublePoint> GetPoints(uint numPoints)
        {
            // Example: 4 points give angles 0, 90, 180 and 270 degrees, then a copy of the first,
            // so 5 points in all. Zero points gives an empty list, and pts[0] then throws.
            List<DoublePoint> pts = GetPointsEx(numPoints);

            // A clone, not the same instance, so that changing the first point does not change the
            // closing one.
            DoublePoint newOne = pts[0].Clone() as DoublePoint;
            pts.Add(newOne);

            return pts;
        }

        private List<DoublePoint> GetPointsEx(uint numPoints)
        {
            // Points start at angle 0 (east of the centre) and go counter-clockwise.
            double stepAngle = 2 * Math.PI / numPoints;
            return Enumerable.Range(0, (int)numPoints)
                .Select(i => GetPoint(i * stepAngle))
                .ToList();
        }

        private DoublePoint GetPoint(double pointAngle)
        {
            // Each point is a copy of the centre shifted by radius times cos and sin, so it keeps
            // the centre's SRID and Z.
            DoublePoint point = new DoublePoint(Center.SRID, Center);

            point.X += Radio * Math.Cos(pointAngle);
            point.Y += Radio * Math.Sin(pointAngle);

            return point;
        }

        /// <summary>
        /// Devuelve la lista de puntos del arco (arranca del punto inicial y no cierra la lista => no devuelve el punto final).
        /// </summary>
        /// <param name="numPoints">Número de puntos sobre el arco donde el 51% de los puntos se generarán en el arco donde el módulo de la suma de los segmentos es menor.</param>
        /// <returns></returns>
        public IList<DoublePoint> GetArc(int numPoints)
        {
            // Throws unless the circle was built from three points.
            Check3Points();

            // comienza a construir el semi-arco de menor longitud, de 1er a 2do punto
            DoubleSegment ce1 = new DoubleSegment(Center, _p1);
            double ce1Angle = ce1.Angle();
            int ce1Quad = ce1.Quadrant();

            DoubleSegment ce2 = new DoubleSegment(Center, _p2);
            double ce2Angle = ce2.Angle();
            int ce2Quad = ce2.Quadrant();

            double ce1ce2Angle = ce1.Angle(ce2);

            // halla el ángulo entre el 1er y 3er punto
            DoubleSegment ce3 = new DoubleSegment(Center, _p3);
            double ce3Angle = ce3.Angle();
            int ce3Quad = ce3.Quadrant();

            // The arc turns counter-clockwise when p3 is further round from p1 than p2 is, so that
            // p2 stays on the arc.
            bool ccw = (ce1.Angle(ce3) > ce1ce2Angle);

            // genera puntos intermedios en el 1er mitad del arco
            int numPunIn = (int)Math.Ceiling(numPoints/2.0);
            DoublePoint[] innerPts = GetPointsRange(numPunIn, ce1Angle, ce2Angle, ccw, ce1Quad, ce2Quad);

            // tantos como le falten al semiarco mayor + 1 (resta de ángulos)
            numPunIn = numPoints - numPunIn + 1;
            DoublePoint[] innerPts2 = GetPointsRange(numPunIn, ce2Angle, ce3Angle, ccw, ce2Quad, ce3Quad);

            // The list holds p1, p2 and p3 themselves, not copies. The inner points are given Z
            // afterwards, in place, and those are the same objects as in the list.
            List<DoublePoint> retval = new List<DoublePoint>(numPoints) { _p1 };
            retval.AddRange(innerPts);
            retval.Add(_p2);
            retval.AddRange(innerPts2);
            retval.Add(_p3);

            // interpola los valores de 'z' si hubiera
            if (_p1.HasZ || _p2.HasZ || _p3.HasZ)
            {
                UpdateZ(innerPts, _p1.Z, _p2.Z);
                UpdateZ(innerPts2, _p2.Z, _p3.Z);
            }

            return retval;
        }

        /// <summary>
        /// Spreads Z evenly between the two ends, leaving the ends out. Example: Z from 0 to 3 over
        /// 2 points gives 1 and 2.
        /// </summary>
        private static void UpdateZ(DoublePoint[] range, double fromZ, double toZ)
        {
            double stepZ = (toZ - fromZ)/(range.Count() + 1);
            double currentZ = fromZ + stepZ;

            foreach (DoublePoint point in range)
            {
                point.Z = currentZ;
                currentZ += stepZ;
            }
        }

        /// <summary>
        /// Calcula los puntos intermedios entre 'alfa' y 'beta' siempre en sentido CCW.
        /// </summary>
        /// <param name="numPoints">Total de puntos intermedios entre alfa y beta.</param>
        /// <param name="alfa">Angulo del punto de menor valor.</param>
        /// <param name="beta">Angulo del punto de mayor valor.</param>
        /// <param name="ccw">Indica si la secuencia de ángulos se recorre en sentido anti-horario.</param>
        /// <param name="qAlfa">Cuadrante de 'alfa'.</param>
        /// <param name="qBeta">Cuadrante de 'beta'.</param>
        /// <returns>Lista de puntos entre 'alfa' y 'beta' CCW. (sin incluir alfa y beta)</returns>
        private DoublePoint[] GetPointsRange(int numPoints, double alfa, double beta, bool ccw, int qAlfa, int qBeta)
        {
            // When the angle wraps past 2π in the direction of travel, one end is shifted by a
            // full turn so that the steps run one way without crossing zero.
            if (ccw && qAlfa > qBeta)
            {
                beta += 2 * Math.PI;
            }
            else if((!ccw) && qAlfa < qBeta)
            {
                alfa += 2 * Math.PI;
            }

            return GetPointsRange(numPoints, alfa, beta);
        }

        /// <summary>
        /// Calcula los puntos intermedios entre 'alfa' y 'beta'.
        /// </summary>
        /// <param name="numPoints">Total de puntos intermedios entre alfa y beta.</param>
        /// <param name="alfa">Angulo del punto de menor valor.</param>
        /// <param name="beta">Angulo del punto de mayor valor.</param>
        /// <returns>Lista de puntos entre 'alfa' y 'beta' sin incluir los puntos alfa y beta.</returns>
        private DoublePoint[] GetPointsRange(int numPoints, double alfa, double beta)
        {
            // numPoints counts both ends, so there are numPoints-1 steps and numPoints-2 inner
            // points. Below 2, Enumerable.Range throws on a negative count.
            double stepAngle = (beta - alfa)/(numPoints - 1);

            return Enumerable.Range(1, numPoints - 2)
                    .Select(i => GetPoint(alfa + (i * stepAngle)))
                    .ToArray();
        }

        /// <summary>
        /// Cantidad de puntos que se requiere para poder generar el arco.
        /// </summary>
        /// <param name="maxPoints"></param>
        /// <returns></returns>
        public int GetArcPoints(uint maxPoints)
        {
            Check3Points();

            // comienza a construir el semi-arco de menor longitud, de 1er a 2do punto
            DoubleSegment ce1 = new DoubleSegment(Center, _p1);

            DoubleSegment ce2 = new DoubleSegment(Center, _p2);
            double ce1ce2Angle = ce1.Angle(ce2);

            // halla el ángulo entre el 1er y 3er punto
            DoubleSegment ce3 = new DoubleSegment(Center, _p3);

            double ce1ce3Angle = ce1.Angle(ce3);
            int ccw = (ce1ce3Angle > ce1ce2Angle) ? 1 : -1;

            double totalAngle = ccw*ce1ce3Angle;

            int numPoints = (int)Math.Ceiling(DoubleSegment.Normalize(totalAngle) / 2 / Math.PI * maxPoints);

            // An odd count puts one point exactly at p2 when GetArc splits the arc into halves.
            if (numPoints%2 == 0)
            {
                numPoints++;
            }

            numPoints = Math.Max(numPoints, 3);

            return numPoints;
        }

        private void Check3Points()
        {
            if (_p1 == null || _p2 == null || _p3 == null) {throw new ArgumentNullException(MSG_CircleNeeds3Points); }
        }
    }
}
