using System.Collections.Generic;
using Microsoft.SqlServer.Types;
using System;
using System.Data.SqlTypes;

namespace Bratetia.Argos.Sinks.Transformations
{
    /// <summary>
    /// A 2D segment from (X1,Y1) to (X2,Y2) with a lazily built bounding box and SqlGeometry, used
    /// to cut lines along grid values.
    /// </summary>
    internal class Vector
    {
        SqlGeometry v;

        public readonly double X1;
        public readonly double Y1;
        public readonly double X2;
        public readonly double Y2;

        double minX;
        double minY;
        double maxX;
        double maxY;

        bool boxInitialized;
        int srid;

        public SqlGeometry V
        {
            get
            {
                if (v == null) { InitV(); }
                return v;
            }
        }
        public double MinX
        {
            get
            {
                if (!this.boxInitialized) { this.InitializeBox(); }
                return minX;
            }
        }
        public double MinY
        {
            get
            {
                if (!this.boxInitialized) { this.InitializeBox(); }
                return minY;
            }
        }
        public double MaxX
        {
            get
            {
                if (!this.boxInitialized) { this.InitializeBox(); }
                return maxX;
            }
        }
        public double MaxY
        {
            get
            {
                if (!this.boxInitialized) { this.InitializeBox(); }
                return maxY;
            }
        }

        public Vector(double[] p1, double[] p2, int srid) : this(new double[] { p1[0], p1[1], p2[0], p2[1] }, srid) { }

        /// <summary>
        /// Inicializa una nueva instancia de la clase Vector
        /// </summary>
        /// <param name="values">Array de 4 valores d, en el orden X1, Y1, X2, Y2</param>
        /// <param name="srid">SRID del vector</param>
        public Vector(double[] values, int srid)
        {
            X1 = values[0];
            Y1 = values[1];
            X2 = values[2];
            Y2 = values[3];

            boxInitialized = false;

            this.srid = srid;
        }

        private void InitializeBox()
        {
            minX = Math.Min(X1, X2);
            minY = Math.Min(Y1, Y2);
            maxX = Math.Max(X1, X2);
            maxY = Math.Max(Y1, Y2);

            boxInitialized = true;
        }

        private void InitV()
        {
            SqlGeometryBuilder builder = new SqlGeometryBuilder();

            builder.SetSrid(srid);
            builder.BeginGeometry(OpenGisGeometryType.LineString);
            builder.BeginFigure(X1, Y1);
            builder.AddLine(X2, Y2);
            builder.EndFigure();
            builder.EndGeometry();

            v = builder.ConstructedGeometry;
        }

        /// <summary>
        /// Proyecta un punto sobre la recta que contiene el vector
        /// </summary>
        /// <param name="point0">Punto a proyectar</param>
        /// <param name="tDistance">Distancia que se compara con la distancia del punto a los extremos de la línea</param>
        /// <returns>Array de valores X e Y del punto proyectado, o null si el punto está exactamente a tDistance de alguno de los extremos de la línea</returns>
        public double[] PointProjection(SqlGeometry point0, double tDistance)
        {
            SqlGeometry point1 = V.STPointN(1);
            if (point0.STDistance(point1) == tDistance)
            {
                return null;
            }

            SqlGeometry point2 = V.STPointN(2);
            if (point0.STDistance(point2) == tDistance)
            {
                return null;
            }

            double p1x = (double)point1.STX;
            double p1y = (double)point1.STY;
            double p2x = (double)point2.STX;
            double p2y = (double)point2.STY;
            double p3x = (double)point0.STX;
            double p3y = (double)point0.STY;

            double slope = (p2x - p1x);
            // For a vertical segment the foot of the perpendicular keeps the line's X and the
            // point's Y.
            if (slope == 0) { return new double[] { p1x, p3y }; }

            double deltaY = (p2y - p1y);
            // For a horizontal segment it keeps the point's X and the line's Y.
            if (deltaY == 0) { return new double[] { p3x, p1y }; }

            double m = -slope / deltaY;

            double y1 = (p3y - m * p3x - p1y) / deltaY;
            double x1 = (y1 + p1x / slope) / (1 / slope - m / deltaY);

            double y2 = (x1 - p1x) * (deltaY / slope) + p1y;

            return new double[] { x1, y2 };
        }

        /// <summary>
        /// Linear interpolation; for a vertical segment (X1 == X2) this divides by zero, so Split
        /// only calls it when X1 != X2.
        /// </summary>
        public double GetY(double x)
        {
            double y = (Y2 - Y1) / (X2 - X1) * (x - X1) + Y1;
            return RoundFloor(y);
        }

        public double GetX(double y)
        {
            double x = X1 + (y - Y1) / ((Y2 - Y1) / (X2 - X1));
            return RoundFloor(x);
        }

        private double RoundFloor(double value)
        {
            // Rounding to 14 decimals makes cuts computed from X and from Y meet on the same key,
            // so that SortedList treats a grid corner as one point.
            return Math.Round(value, 14, MidpointRounding.AwayFromZero);
        }

        public bool InRangeX(double x)
        {
            if (!boxInitialized) { InitializeBox(); }
            return (x >= minX && x <= maxX);
        }

        public bool InRangeY(double y)
        {
            if (!boxInitialized) { InitializeBox(); }
            return (y >= minY && y <= maxY);
        }

        /// <summary>
        /// Divide el vector en los puntos de corte con una rejilla
        /// </summary>
        /// <param name="gridX">Valores ordenados de la rejilla en X</param>
        /// <param name="gridY">Valores ordenados de la rejilla en Y</param>
        /// <param name="newX">Puntos de corte de la rejilla con la recta en sentido Y</param>
        /// <param name="newY">Puntos de corte de la rejilla con la recta en sentido X.</param>
        /// <returns>Vectores resultantes de la división</returns>
        internal IEnumerable<Vector> Split(IList<double> gridX, IList<double> gridY, IList<double> newX, IList<double> newY)
        {
            // Cut points are ordered by X unless the segment is vertical, in which case they are
            // ordered by Y.
            bool sortX = (X1 != X2);
            
            //Utilizarlo como dic ordenado, necesario para que los puntos de corte con la rejilla en X e Y 
            //queden en una secuencia correcta. Y necesario tambien a la hora
            //de generar los vectores.
            SortedList<double, double[]> newPoints = new SortedList<double, double[]>();

            if(!boxInitialized){ InitializeBox();}

            // Grid values are clipped to the box, so if the segment's own ends are grid values
            // they become cut points too; otherwise the ends are not added and only the portions
            // between cuts come back.
            if (sortX) { GenerateNewPointsX(gridX, newPoints, sortX, newY); }
            if (Y1 != Y2) { GenerateNewPointsY(gridY, newPoints, sortX, newX); }

            //La variable "invert", sirve para, en el caso de que la dirección del vector sea inversa a la de ordenación, nos
            //determine la dirección en la que deben de generarse los vectores.
            bool invert;
            // Cut points are stored in ascending order, so a segment running toward lower values
            // is walked backwards to keep the original direction.
            if (sortX) { invert = X1 > X2; } else { invert = Y1 > Y2; }

            //A partir de los puntos guardados secuencialmente en un sortedlist se generan
            //los vectores resultantes de esta manera.
            if(!invert)
            {
                //En cada iteración forman parte del proceso dos valores consecutivos del sorted list (i)(i+1).
                for (int i = 0; i < newPoints.Count - 1; i++)
                {
                    yield return new Vector(newPoints.Values[i], newPoints.Values[i + 1], srid);
                }
            }
            else
            {
                //Recorrido inverso en donde de nuevo dos valores consecutivos del sortedlist forman un vector.
                for (int i = newPoints.Count - 1; i > 0; i--)
                {
                    yield return new Vector(newPoints.Values[i], newPoints.Values[i - 1], srid);
                }
            }
        }



        private void GenerateNewPointsX(IList<double> gridX, SortedList<double, double[]> newPoints, bool sortX, IList<double> newY)
        {
            double yValue;
            double sortValue;
            double x;

            foreach (double value in GetInRange(gridX, minX, maxX))
            {
                x = value;
                yValue = GetY(x);
                // The key uses the same axis as every other entry so that X and Y cuts interleave
                // in one order along the segment.
                sortValue = sortX ? x : yValue;

                if (!newPoints.ContainsKey(sortValue))
                {

                    newPoints.Add(sortValue, new double[] { x, yValue });
                    // Also reports each new Y crossing to the caller, for example to mark points
                    // on the other grid.
                    newY.Add(yValue);//Salida para rejilla en Y
                }
            }
        }

        private void GenerateNewPointsY(IList<double> gridY, SortedList<double, double[]> newPoints, bool sortX, IList<double> newX)
        {
            double xValue;
            double sortValue;
            double y;

            foreach (double value in GetInRange(gridY, minY, maxY))
            {
                y = value;
                xValue = GetX(y);
                sortValue = sortX ? xValue : y;

                if (!newPoints.ContainsKey(sortValue))
                {
                    newPoints.Add(sortValue, new double[] { xValue, y });
                    newX.Add(xValue);//Salida para rejilla en X
                }
            }
        }

        /// <summary>
        /// Requires values sorted ascending and non-empty; it yields those inside [downValue,
        /// upValue]. With grid 0,10,20 and range 3..17 it yields only 10.
        /// </summary>
        internal IEnumerable<double> GetInRange(IList<double> values, double downValue, double upValue)
        {
            KeyValuePair<int, double> pairDown = GetNearestValue(downValue, values);
            int i0;
            // Moves inward when the nearest value lies outside the range.
            if (pairDown.Value < downValue) { i0 = pairDown.Key + 1; } else { i0 = pairDown.Key; }

            KeyValuePair<int, double> pairUp = GetNearestValue(upValue, values);
            int iN;
            if (pairUp.Value > upValue) { iN = pairUp.Key - 1; } else { iN = pairUp.Key; }

            for (int i = i0; i <= iN; i++)
            {
                yield return values[i];
            }
        }

        private KeyValuePair<int, double> GetNearestValue(double v, IList<double> values)
        {
            return GetNearestValue(v, values, 0, values.Count - 1);
        }

        private KeyValuePair<int, double> GetNearestValue(double v, IList<double> values, int i1, int i2)
        {
            double value1 = values[i1];
            double value2 = values[i2];

            if (value1 == v) { return new KeyValuePair<int, double>(i1, v); }
            if (value2 == v) { return new KeyValuePair<int, double>(i2, v); }

            // On an exact tie in distance the upper index is chosen.
            if (i2 - i1 <= 1)
            {
                double valueDistance1 = Math.Abs(v - value1);
                double valueDistance2 = Math.Abs(v - value2);

                if (valueDistance1 < valueDistance2)
                {
                    return new KeyValuePair<int, double>(i1, value1);
                }
                else
                {
                    return new KeyValuePair<int, double>(i2, value2);
                }

            }
            else
            {
                int iHalf = (i1 + i2) / 2;
                double valuehalf = values[iHalf];
                if (v < valuehalf)
                {
                    return GetNearestValue(v, values, i1, iHalf);
                }
                else
                {
                    return GetNearestValue(v, values, iHalf, i2);
                }
            }
        }
    }
}
