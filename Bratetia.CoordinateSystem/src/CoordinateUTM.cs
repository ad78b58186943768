using System;

namespace Bratetia.CoordinateSystem
{
    /// <summary>
    /// Coordinates on the Universal Transverse Mercator (UTM) projection reference system.
    /// UTM coordinates are defined by a northing (Y), an easting (X) and a zone. The zone is a number from 1 to 60.
    /// </summary>
    /// <remarks>
    /// In Spain, only works with the provincial huso 29, 30, 31, 32 and 38
    /// <para>
    /// Euclidean Transformations. ETRS89 geodetic system
    /// </para>  
    /// </remarks>
    public class CoordinateUTM : Coordinate
    {
        /// <summary>
        /// Constructor base. 
        /// </summary>
        /// <param name="x">Coordinate X in meters.</param>
        /// <param name="y">Coordinate Y in meters</param>
        /// <param name="huso">UTM zone of the coordinates</param>
        /// <param name="datum">Geodesic datum used to obtain the coordinates</param>
        public CoordinateUTM(double x, double y, short huso, Datum datum)
            : base(datum)
        {   
            this.x = x;
            this.y = y;
            this.huso = huso;
        }

        private double x;
        private double y;
        private short huso;

        #region properties
        /// <summary>
        /// Gets or sets the X value of the coordinate
        /// </summary>
        public double X
        {
            get { return this.x; }
            set { this.x = value; }
        }
        /// <summary>
        /// Gets or sets the Y value of the coordinate
        /// </summary>
        public double Y
        {
            get { return this.y; }
            set { this.y = value; }
        }
        /// <summary>
        /// Gets or sets the UTM zone of the coordinate 
        /// </summary>
        public short Huso
        {
            get { return this.huso; }
            set { this.huso = value; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Calculates the distance between two coordinates.
        /// </summary>
        /// <param name="destino">END coordinate</param>
        /// <returns>The length of the OD section</returns>
        /// <remarks>The utm zone de end coordinate end lon projecto in the same zone as the ORIGIN coordinate utm zone</remarks>
        public double Distancia(CoordinateUTM destino)
        {
            // The argument is reprojected into this zone as a new coordinate, so the caller's
            // object is left as it is.
            if (this.Huso != destino.Huso)
            {
                destino = Projection.GeoToUtm(Projection.UtmToGeo(destino), this.Huso);
            }

            double incX = this.X - destino.X;
            double incY = this.Y - destino.Y;

            // Plain Euclidean distance in grid meters, with no scale-factor correction.
            return Math.Sqrt(incX * incX + incY * incY);
        }

        public void ChangeDatumMolodensky(Datum newDatum)
        {
            // The datum shift runs on geographic coordinates, so the point goes UTM to geo to
            // shifted geo to UTM.
            CoordinateGeographic g = Projection.UtmToGeo(this);
            g.ChangeDatumMolodensky(newDatum);
            // The zone is recomputed from the shifted position and can differ from the original
            // zone.
            CoordinateUTM utm = Projection.GeoToUtm(g);
            this.Datum = newDatum;
            this.X = utm.X;
            this.Y = utm.Y;
            this.Huso = utm.Huso;
        }

        public void ChangeUtmZone(short zone)
        {
            // The point is reprojected from its current zone. This zone must still be set on the
            // object at this step.
            CoordinateGeographic g = Projection.UtmToGeo(this);
            CoordinateUTM utm = Projection.GeoToUtm(g, zone);
            this.Huso = zone;
            this.X = utm.X;
            this.Y = utm.Y;
        }
        /// <summary>
        /// Calculate the number of the box or prism of the datum tranformation parameter matrix in which the punt is contained
        /// </summary>
        public int NumBox()
        {
            bool enc = false;
            int cont = 0;
            // The loop stops after the iteration that finds a match, but cont has already been
            // incremented by then.
            for (; cont < DatumWGS84.ParameterMatriz.Length && (!enc); cont++)
            {
                if (this.Huso == DatumWGS84.ParameterMatriz[cont][1])
                {
                    enc = isInsideBox(DatumWGS84.ParameterMatriz[cont][9], DatumWGS84.ParameterMatriz[cont][10], DatumWGS84.ParameterMatriz[cont][11], DatumWGS84.ParameterMatriz[cont][12], DatumWGS84.ParameterMatriz[cont][13], DatumWGS84.ParameterMatriz[cont][14], DatumWGS84.ParameterMatriz[cont][15], DatumWGS84.ParameterMatriz[cont][16]);
                }
            }
            if (enc)
            {
                // Undo the final increment so the matching row's index is returned.
                return (cont - 1);
            }
            else
            {
                // No match also returns 0, so a caller cannot tell "not found" from row 0.
                return (cont = 0);
            }
        }

        /// <summary>
        ///  Test if a 2D coordinate pair is inside a box
        /// </summary>
        /// <param name="ULX">X coordinate of the Upper Left vertex</param>
        /// <param name="ULY">Y coordinate of the Upper Left vertex</param>
        /// <param name="URX">X coordinate of the Upper Right vertex</param>
        /// <param name="URY">Y coordinate of the Upper Right vertex</param>
        /// <param name="LRX">X coordinate of the Lower Right vertex</param>
        /// <param name="LRY">Y coordinate of the Lower Right vertex</param>
        /// <param name="LLX">X coordinate of the Lower Left vertex</param>
        /// <param name="LLY">Y coordinate of the Lower Left vertex</param>
        /// <returns>True if coordinates are inside box</returns>
        /// <remarks>Coordinate and box corners must be in same datum an coordinate format</remarks>
        public bool isInsideBox(double ULX, double ULY, double URX, double URY, double LRX, double LRY, double LLX, double LLY)
        {
            int i;
            bool isInside = false;
            // Corners are walked in the order UL, LL, LR, UR, and the last edge closes back to UL.
            double[] boxCornerX = { ULX, LLX, LRX, URX };//x coordinates of corners
            double[] boxCornerY = { ULY, LLY, LRY, URY };//y coordinates of corners
            double[] Corner = { 0, 0 };
            double oldx, oldy;//variables for 'for' loop
            double totalAngle;
            double newAngle;
            double angleX;
            double angleY;

            oldx = 0;
            oldy = 0;
            i = 0;
            totalAngle = 0;
            angleX = X;
            angleY = Y;
            for (i = 0; i < 4; i++)
            {
                Corner[0] = boxCornerX[i];
                Corner[1] = boxCornerY[i];
                // On the first pass the index is advanced so that the edge UL->LL is measured.
                // Four edges are therefore summed over three iterations plus the closing edge.
                if (i == 0)
                {
                    i = i + 1;
                    oldx = Corner[0];
                    oldy = Corner[1];
                    Corner[0] = boxCornerX[i];
                    Corner[1] = boxCornerY[i];
                }
                newAngle = Angle(oldx, oldy, Corner[0], Corner[1], angleX, angleY);
                oldx = Corner[0];
                oldy = Corner[1];
                totalAngle += newAngle;
                if (i == 3)
                { // calculate the last angle
                    Corner[0] = boxCornerX[0];
                    Corner[1] = boxCornerY[0];
                    newAngle = Angle(oldx, oldy, Corner[0], Corner[1], angleX, angleY);
                    totalAngle = totalAngle + newAngle;
                    // The total is rounded to whole degrees so that floating error around 360
                    // still counts as inside.
                    if (Math.Abs(Math.Round(totalAngle, 0)) == 360.0)
                    {
                        totalAngle = 0;
                        isInside = true;
                    }
                    // NaN arises when the point coincides with a corner (zero divider in Angle).
                    // Such a point is treated as inside.
                    if (double.IsNaN(totalAngle))
                    {
                        isInside = true;
                    }
                }
            }
            return isInside;
        }

        /// <summary>
        /// Compute the angle of a P1X1Y1X2Y2 ray from the X axis.
        /// </summary>
        /// <param name="xP1">X coordinate of point 1 (to use in the formula)</param>
        /// <param name="yP1">Y coordinate of point 1 (to use in the formula)</param>
        /// <param name="xP2">X coordinate of point 2 (to use in the formula)</param>
        /// <param name="yP2">Y coordinate of point 2 (to use in the formula)</param>
        /// <param name="xT1">X coordinate of point 3 (to use in the formula)</param>
        /// <param name="yT1">Y coordinate of point 3 (to use in the formula)</param>
        /// <returns>The angle of the segment starting at "/""point 1"/""" and ending at "/""point 2"/"""</returns>
        private double Angle(double xP1, double yP1, double xP2, double yP2, double xT1, double yT1)    //Factories.pas UTM (for AngleR)
        {
            double xv1 = xP1 - xT1;
            double yv1 = yP1 - yT1;
            double xv2 = xP2 - xT1;
            double yv2 = yP2 - yT1;
            double direction = xv1 * yv2 - xv2 * yv1;
            double divider = Math.Sqrt(Math.Pow(xv1, 2) + Math.Pow(yv1, 2)) * Math.Sqrt(Math.Pow(xv2, 2) + Math.Pow(yv2, 2));
            double cosAngleR = (xv1 * xv2 + yv1 * yv2) / divider;
            double AngleR;

            if (cosAngleR != 1)
            {
                // atan(-x / sqrt(1 - x^2)) + pi/2 equals acos(x).
                AngleR = (Math.Atan(-cosAngleR / Math.Sqrt(-cosAngleR * cosAngleR + 1)) + 2 * Math.Atan(1));
            }
            else
            {
                // A cosine of exactly 1 would divide by zero in the sqrt, so it is nudged just
                // below 1. The angle then comes out near 0.26 degrees instead of 0.
                cosAngleR = 0.99999;
                AngleR = (Math.Atan(-cosAngleR / Math.Sqrt(-cosAngleR * cosAngleR + 1)) + 2 * Math.Atan(1));
            }
            // A negative cross product means a clockwise turn, so the angle is negated.
            if (direction < 0)
            {
                AngleR = -AngleR;
            }
            AngleR = AngleR * 180 / Math.PI;
            return AngleR;
        }
        #endregion
    }
}
