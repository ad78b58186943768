using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Bratetia.Geometry;

namespace Bratetia.Geometry
{
    /// <summary>
    /// Clase que modela una circunferencia.
    /// </summary>
    public class Circumference
    {
        /// <summary>
        /// Centro de la circunferencia
        /// </summary>
        private XPoint center = XPoint.Empty;
        /// <summary>
        /// Radio de la circunferencia.
        /// </summary>
        private double radius = 0;
        /// <summary>
        /// Coleccion de puntos que han de aparecer obligatoriamente en la salida de una nube. 
        /// </summary>
        private XPointCollection fixedPoints = new XPointCollection();

        private double tolerance = 1e-6;

        /// <summary>
        /// Crea una circunferencia vacía.
        /// </summary>
        public Circumference() { }

        /// <summary>
        /// Crea una circunferencia a partir de su centro y su radio.
        /// </summary>
        /// <param name="center">Centro de la circunferencia</param>
        /// <param name="r">Radio de la circunferencia</param>
        public Circumference(XPoint center, double r)
        {
            this.center = center;

            radius = r;
        }

        /// <summary>
        /// Centro de la circunferencia.
        /// </summary>
        public XPoint Center
        {
            get
            {
                return center;
            }
            set
            {
                center = value;
            }
        }

        /// <summary>
        /// Radio de la circunferencia.
        /// </summary>
        public double Radio
        {
            get
            {
                return radius;
            }
            set
            {
                radius = value;
            }
        }

        /// <summary>
        /// Obtiene los puntos de salida de la circunferencia.
        /// </summary>
        /// <param name="circNPoints">Número de puntos de la circunferencia</param>
        /// <returns>coleccion de puntos</returns>
        public XPointCollection GetPoints(int circNPoints)
        {
            // With no fixed points the output is an even division, starting at angle 0 on the +X
            // axis.
            if (fixedPoints.Count == 0)
                return GenerateEvenPoints(circNPoints);           

            return GeneratePointsWithFixed(circNPoints);
        }

        /// <summary>
        /// metodo para comprobar que un punto esta sobre la circunferencia o en su interior
        /// </summary>
        /// <param name="p">Punto a comprobar</param>
        /// <returns>true si el punto no queda fuera de la circunferencia</returns>
        public bool Contains(XPoint p)
        {
            double dx = center.X - p.X;
            double dy = center.Y - p.Y;

            double d = dx*dx + dy*dy;

            double r2 = radius * radius;

            // Tolerance applies to squared distance, so the absolute band on the radius shrinks as
            // the radius grows.
            if (d <= (r2 + tolerance))
                return true;

            return false;
        }

        /// <summary>
        /// metodo para comprobar que un punto es interior a la circunferencia
        /// </summary>
        /// <param name="p">Punto a comprobar</param>
        /// <returns>true si el punto es interior</returns>
        public bool IsInterior(XPoint p)
        {
            double dx = center.X - p.X;
            double dy = center.Y - p.Y;

            double d = dx * dx + dy * dy;

            double r2 = radius * radius;

            // The tolerance band counts as on the boundary, so a point is never both interior and
            // rejected by Contains.
            if ((d + tolerance) >= r2)
                return false;

            return true;
        }

        /// <summary>
        /// Añadir un punto obligatorio a la colección de puntos 
        /// de la circunferencia
        /// </summary>
        /// <param name="p">Punto a añadir</param>
        /// <returns>true si el punto está sobre la circunferencia</returns>
        public bool AddFixPoint(XPoint p)
        {
            // Accepts only points within tolerance of the circumference itself; interior and
            // exterior points are rejected.
            if (IsInterior(p) || !Contains(p))
                return false;

            // Duplicates are silently skipped but still report true.
            if (!fixedPoints.Contains(p))
                fixedPoints.Add(p);

            return true;
        }

        /// <summary>
        /// Añadir una lista de puntos que han de incluirse
        /// al generar los puntos de salida de una circunferencia
        /// </summary>
        /// <param name="utmPoints">Puntos a añadir</param>
        /// <returns>Número de puntos aceptados</returns>
        public int AddFixPoint(XPointCollection utmPoints)
        {
            if (utmPoints == null || utmPoints.Count == 0)
                return 0;

            int numfp = 0;

            foreach (XPoint point in utmPoints)
            {
                if (AddFixPoint(point))
                    numfp++;
            }

            return numfp;
        }

        /// <summary>
        /// Método para limpiar la lita de puntos predefinidos.
        /// </summary>
        public void ClearFixexPoint()
        {
            fixedPoints.Clear();
        }

        /// <summary>
        /// Metodo para obtener los puntos predefinidos en la circunferencia
        /// </summary>
        /// <returns>copia de la coleccion de puntos predefinidos</returns>
        public XPointCollection GetFixPoint()
        {
            // Returns a new collection so callers cannot change the stored fixed points.
            return new XPointCollection(fixedPoints);
        }

        /// <summary>
        /// metodo para calcular el numero de puntos que se precisarian en una circunferencia
        /// </summary>
        /// <param name="tol">Tolerancia admitida</param>
        /// <returns>Número de puntos</returns>
        public int Points(double tol)
        {
            // Angular step whose chord stays within tol of the arc (sagitta ≈ r·al²/8 = tol);
            // radius 0 divides by zero.
            double al = 2 * Math.Sqrt(2 * tol / radius);

            double th = 2 * Math.PI;

            // Rounds the ratio to nearest; e.g. radius 100, tol 0.5 gives al = 0.2 and 2π/0.2 ≈
            // 31.4, so 31 points.
            return (int)Math.Abs((th / al) + 0.5);
        }

        /// <summary>
        /// Intercala, entre cada par de puntos consecutivos de la lista, 
        /// los puntos fijos de la circunferencia contenidos en la caja que forman.
        /// </summary>
        /// <param name="a">Lista de puntos en los que se ha de dar una solución aproximada</param>
        /// <returns>coleccion de puntos</returns>
        XPointCollection InsertFixedPoints(XPointCollection a)
        {
            if (fixedPoints.Count == 0)
                return a;

            XPointCollection collection = new XPointCollection();

            XPoint point1 =XPoint.Empty;
            foreach (XPoint point2 in a)
            {
                // Only pairs after the first point form a box; a fixed point lying in several
                // boxes is inserted once for each.
                if (!point1.IsEmpty)
                {
                    XBox box = new XBox(point1, point2);

                    foreach (XPoint point in fixedPoints)
                    {
                        if (box.Contains(point))
                            collection.Add(point);
                    }
                }
                point1 = point2;
                collection.Add(point1);
            }

            // The closing box joins the last point back to the first so the ring is covered.
            if (!point1.IsEmpty)
            {
                XBox box = new XBox(point1, a[0]);

                foreach (XPoint point in fixedPoints)
                {
                    if (box.Contains(point))
                        collection.Add(point);
                }
            }

            return collection;
        }

        /// <summary>
        /// metodo auxiliar para obtener la lista de puntos de la circunferencia
        /// </summary>
        /// <returns>coleccion de puntos</returns>
        XPointCollection GenerateEvenPoints(int circNPoints)
        {
            XPointCollection outCoords = new XPointCollection();            

            // circNPoints of zero or less makes the step infinite or negative, giving NaN
            // coordinates or no points.
            double ia = (2 * Math.PI) / circNPoints;          

            for (int iP = 0; iP < circNPoints; iP++)
            {
                double x = center.X + radius * Math.Cos(iP * ia);
                double y = center.Y + radius * Math.Sin(iP * ia);

                outCoords.Add(new XPoint(x, y));
            }

            return outCoords;
        }

        /// <summary>
        /// metodo auxiliar que teniendo en cuenta los puntoss predefinidos
        /// obtiene la lista de puntos de salida de la circunferencia.
        /// </summary>
        /// <returns>coleccion de puntos</returns>
        XPointCollection GeneratePointsWithFixed(int circNPoints)
        {
            XPointCollection outCoords = new XPointCollection();  
          
            double ia = (2 * Math.PI) / circNPoints;// paso en angulo

            SortedList pointAngleList = GetFixedPointAngles();

            double lastAngle = double.NaN;
            
            // Keys come out in ascending angle, so arcs are emitted counterclockwise from the
            // smallest fixed angle.
            foreach (double angle in pointAngleList.Keys)
            {
                //obtenemos la lista de puntos que se ajustan a la partición del ángulo
                outCoords.AddRange(GetArcPoints(ia, lastAngle, angle));

                // The first pass has lastAngle NaN, so GetArcPoints adds nothing until a start
                // angle exists.
                lastAngle = angle;
            }

            // Each arc excludes its end point, so the last fixed point is added here before the
            // closing arc.
            XPoint lastPoint = (XPoint)pointAngleList[lastAngle];

            outCoords.Add(lastPoint);

            double angle2 = (double)pointAngleList.GetKey(0);

            // Shifting the first angle by a full turn makes the closing arc run forward across the
            // 0/2π seam.
            angle2 += 2 * Math.PI;

            // The closing arc starts at the last fixed point, which is already in the output.
            XPointCollection closingArc = GetArcPoints(ia, lastAngle, angle2);
            for (int i = 1; i < closingArc.Count; i++)
                outCoords.Add(closingArc[i]);

            return outCoords;
        }

        /// <summary>
        /// Metodo para obtener los puntos que precidarian unir
        /// dos puntos, dado que se ha de mantener una equidistancia
        /// cercana a un intervalo(paso) de angulo deseado
        /// </summary>
        /// <param name="ia">paso definido por angulo</param>
        /// <param name="aP">angulo inicial</param>
        /// <param name="aL">angulo final</param>
        /// <returns>coleccion de puntos</returns>
        private XPointCollection GetArcPoints(double ia, double aP, double aL)
        {
            XPointCollection outCoords = new XPointCollection();

            if (!double.IsNaN(aP))
            {
                double namin = aL - aP;

                // Splits the span into the fewest equal steps no wider than ia; e.g. span 1.0 with
                // ia 0.4 gives n = 3 and step 0.333.
                int n = (int)Math.Ceiling(namin / ia);

                // A zero span still adds the start point so it is not lost.
                if (n > 0)
                {
                    namin = namin / n;
                }
                else
                {
                    double x1 = center.X + radius * Math.Cos(aP);
                    double y1 = center.Y + radius * Math.Sin(aP);

                    outCoords.Add(new XPoint(x1, y1));
                }

                // Points run from aP up to but not including aL, so consecutive arcs share no
                // duplicate point.
                for (int i = 0; i < n; i++)
                {

                    double x1 = center.X + radius * Math.Cos(aP + i * namin);
                    double y1 = center.Y + radius * Math.Sin(aP + i * namin);

                    int it = outCoords.Add(new XPoint(x1, y1));
                }
            }

            return outCoords;
        }

        private SortedList GetFixedPointAngles()
        {
            SortedList list = new SortedList();

            if (fixedPoints.Count == 0)
                return list; 

            Vector vecF = new Vector(1, 0);// Eje X
            
            foreach (XPoint point in fixedPoints)
            {
                Vector vector = new Vector(center, point);// vector de punto

                // A fixed point equal to the center has zero length here, leaving an infinite
                // scale and NaN angles.
                double len = 1/vector.Length();// longitud

                vector = vector * len; // vector unitario

                double ns = vecF ^ vector;

                // Rounding can push the unit-vector products just past ±1, where Acos would return
                // NaN.
                if (ns > 1)
                    ns = 1;
                else if (ns < -1)
                    ns = -1;

                double a = vecF * vector;

                if (a > 1)
                    a = 1.0;
                else if (a < -1)
                    a = -1.0;

                // Acos only gives 0..π; the sign of the cross product picks the lower half, giving
                // an angle in [0, 2π).
                double angle = Math.Acos(a);
                
                if (ns < 0)
                {
                    angle = 2 * Math.PI - angle;
                }

                // SortedList keys must be unique, so two fixed points at the same angle make Add
                // throw.
                list.Add(angle, point);
            }
           
            return list;            
        }
    }
}
