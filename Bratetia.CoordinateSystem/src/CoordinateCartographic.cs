/*
 * Holds an Earth-centred X, Y, Z position on a datum and converts it. ChangeDatumHelmert rotates,
 * scales and shifts the vector in place with parameters from TransformInfo. ChangeDatumMolodensky
 * instead round-trips through CoordinateGeographic. ToGeo turns the vector into latitude,
 * longitude and ellipsoidal height on the current datum, and ToUtm chains ToGeo with
 * Projection.GeoToUtm. Both datum changes write X, Y, Z first and the datum last.
 */
using System;

namespace Bratetia.CoordinateSystem
{
    public class CoordinateCartographic : Coordinate
    {
        private double x;
        private double y;
        private double z;

        public CoordinateCartographic(double x, double y, double z, Datum datum)
            : base(datum)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        public void ChangeDatumHelmert(Datum newDatum)
        {
            // Reference comparison: distinct Datum instances for the same datum still get
            // transformed.
            if (this.Datum != newDatum)
            {
                double[] parametrosTransf = new double[10];
                double[,] matrizRot = new double[3, 3];
                double milesimasA, milesimasF, milesimasM;
                double nuevaX, nuevaY, nuevaZ;

                // Unless the transformation is fixed, TransformInfo's parameter arrays are
                // refreshed from this coordinate before they are read.
                if (!TransformInfo.FixedTransformation)
                {
                    TransformInfo.SetTransformParameters(this);
                }

                // There are parameters only for DatumED50 and DatumWGS84; for any other target the
                // coordinate is left unchanged, as ChangeDatumMolodensky does.
                if (newDatum is DatumED50) parametrosTransf = TransformInfo.TransformParametersWGS84;
                else if (newDatum is DatumWGS84) parametrosTransf = TransformInfo.TransformParametersED50;
                else return;

                // Entries 6 to 8 are rotation angles in arc seconds, turned into degrees and then
                // radians: 3.6 arc seconds gives 0.001° and about 1.745e-5 rad.
                milesimasA = parametrosTransf[6] / 3600;
                milesimasF = parametrosTransf[7] / 3600;
                milesimasM = parametrosTransf[8] / 3600;
                milesimasA *= (Math.PI / 180);
                milesimasF *= (Math.PI / 180);
                milesimasM *= (Math.PI / 180);

                // With all three angles zero this matrix is the identity, leaving only shift and
                // scale.
                matrizRot[0, 0] = (Math.Cos(milesimasF) * Math.Cos(milesimasM));
                matrizRot[0, 1] = (Math.Sin(milesimasA) * Math.Sin(milesimasF) * Math.Cos(milesimasM) + Math.Cos(milesimasA) * Math.Sin(milesimasM));
                matrizRot[0, 2] = (-Math.Cos(milesimasA) * Math.Sin(milesimasF) * Math.Cos(milesimasM) + Math.Sin(milesimasA) * Math.Sin(milesimasM));
                matrizRot[1, 0] = (-Math.Cos(milesimasF) * Math.Sin(milesimasM));
                matrizRot[1, 1] = (-Math.Sin(milesimasA) * Math.Sin(milesimasF) * Math.Sin(milesimasM) + Math.Cos(milesimasA) * Math.Cos(milesimasM));
                matrizRot[1, 2] = (Math.Cos(milesimasA) * Math.Sin(milesimasF) * Math.Sin(milesimasM) + Math.Sin(milesimasA) * Math.Cos(milesimasM));
                matrizRot[2, 0] = (Math.Sin(milesimasF));
                matrizRot[2, 1] = (-Math.Sin(milesimasA) * Math.Cos(milesimasF));
                matrizRot[2, 2] = (Math.Cos(milesimasA) * Math.Cos(milesimasF));

                // Each result is the shift in entries 2 to 4 plus entry 5 times the rotated
                // vector, so entry 5 equal to 1 keeps the scale; with zero angles the point then
                // just moves by the shift.
                nuevaX = parametrosTransf[2] + parametrosTransf[5] * (matrizRot[0, 0] * X + matrizRot[0, 1] * Y + matrizRot[0, 2] * Z);
                nuevaY = parametrosTransf[3] + parametrosTransf[5] * (matrizRot[1, 0] * X + matrizRot[1, 1] * Y + matrizRot[1, 2] * Z);
                nuevaZ = parametrosTransf[4] + parametrosTransf[5] * (matrizRot[2, 0] * X + matrizRot[2, 1] * Y + matrizRot[2, 2] * Z);
                // All three results were computed from the old X, Y, Z; assigning X inside the
                // formulas would feed the new X into Y and Z.
                X = nuevaX;
                Y = nuevaY;
                Z = nuevaZ;
                Datum = newDatum;
            }
        }

        /// <summary>
        /// Works on a geographic copy and takes its changed values and datum back; a pair of
        /// datums the copy does not handle leaves this coordinate unchanged.
        /// </summary>
        public void ChangeDatumMolodensky(Datum newDatum)
        {
            CoordinateGeographic coordGeo = this.ToGeo();
            coordGeo.ChangeDatumMolodensky(newDatum);
            if (coordGeo.Datum != Datum)
            {
                CoordinateCartographic coordC = coordGeo.ToCarto();
                X = coordC.X;
                Y = coordC.Y;
                Z = coordC.Z;
                Datum = coordC.Datum;
            }
        }

        public CoordinateGeographic ToGeo()
        {
            //Parametros
            double a = Datum.Semimajoraxis;
            double b = Datum.Semiminoraxis;
            double esfe = (a * a - b * b) / (a * a);
            double segesfe = (a * a - b * b) / (b * b);

            double p = Math.Pow(X, 2) + Math.Pow(Y, 2);
            // r is the distance from the polar axis; at X = Y = 0 it is zero and tita becomes
            // infinite, or NaN when Z is also zero.
            double r = Math.Sqrt(p);
            double tita = Z * a / (r * b);
            double tita2 = Math.Atan(tita);
            double tita3 = Math.Pow(Math.Sin(tita2), 3);
            double tita4 = Math.Pow(Math.Cos(tita2), 3);

            double x = Z + segesfe * b * tita3;
            double y = r - esfe * a * tita4;
            // Math.Atan keeps this angle between −90° and 90°; longitudetita holds it in degrees
            // and is passed as the latitude.
            double z = Math.Atan(x / y);

            double longitudetitaRad = z;
            double longitudetita = longitudetitaRad * 180 / Math.PI;

            double n1 = Math.Pow(a, 2) * Math.Pow(Math.Cos(z), 2);
            double n2 = Math.Pow(b, 2) * Math.Pow(Math.Sin(z), 2);
            double n = Math.Sqrt(n1 + n2);

            // a²/n equals a / sqrt(1 − e²·sin²lat), the prime-vertical radius, written here with
            // both axes.
            double n3 = Math.Pow(a, 2) / n;
            // Atan2 keeps the quadrant, so points with negative X keep their half of the globe.
            double l1 = Math.Atan2(Y, X);
            // Example: X = 0, Y = −1 gives −90°, so W; exactly 0 gets S or W since the tests use >
            // 0.
            double l2 = l1 * 180 / Math.PI;

            // Worked case X = a, Y = Z = 0: r = a, tita = 0, latitude 0, n3 = a, so h = a − a = 0
            // on the equator at longitude 0.
            double h = r / Math.Cos(z) - n3;
            // The sign letters follow the signs of the computed angles, as in the constructor that
            // takes only the angles.
            return new CoordinateGeographic(longitudetita, longitudetita > 0 ? "N" : "S", l2, l2 > 0 ? "E" : "W", h, Datum);
        }

        public CoordinateUTM ToUtm()
        {
            CoordinateGeographic coordGeo = this.ToGeo();
            return Projection.GeoToUtm(coordGeo);
        }

    } // Class
}
