using System;

namespace Bratetia.Argos.Sinks.Projectors.UTM
{
    /// <summary>
    /// Longitud del arco de meridiano desde el ecuador, en unidades del semieje mayor, para un
    /// elipsoide de excentricidad al cuadrado e2, y su inversa (latitud del pie, phi1).
    /// </summary>
    internal class DistanceAlongMeridianTool
    {
        private const int MaxIterations = 20;
        private const double Tolerance = 1e-14;

        private readonly double e2;
        private readonly double c0, c2, c4, c6;

        public DistanceAlongMeridianTool(double e2)
        {
            this.e2 = e2;
            double e4 = e2 * e2;
            double e6 = e4 * e2;
            c0 = 1 - e2 / 4 - 3 * e4 / 64 - 5 * e6 / 256;
            c2 = 3 * e2 / 8 + 3 * e4 / 32 + 45 * e6 / 1024;
            c4 = 15 * e4 / 256 + 45 * e6 / 1024;
            c6 = 35 * e6 / 3072;
        }

        /// <summary>Arco de meridiano entre el ecuador y la latitud phi (radianes), dividido por el semieje mayor.</summary>
        public double Length(double phi)
        {
            return c0 * phi - c2 * Math.Sin(2 * phi) + c4 * Math.Sin(4 * phi) - c6 * Math.Sin(6 * phi);
        }

        /// <summary>Latitud (radianes) cuyo arco de meridiano, dividido por el semieje mayor, es arg.</summary>
        public double Phi1(double arg)
        {
            double phi = arg / c0;
            for (int i = 0; i < MaxIterations; i++)
            {
                double sin = Math.Sin(phi);
                double v = 1 - e2 * sin * sin;
                // dLength/dphi = (1 - e2) / (1 - e2 sin²phi)^(3/2)
                double delta = (Length(phi) - arg) * v * Math.Sqrt(v) / (1 - e2);
                phi -= delta;
                if (Math.Abs(delta) < Tolerance) break;
            }
            return phi;
        }
    }
}
