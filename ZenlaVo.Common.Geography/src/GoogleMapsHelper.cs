using System;
namespace ZenlaVo.Common.Geography
{
    /// <summary>
    ///   This class holds the equivalences between tile index system and the Google Maps coordinates
    /// </summary>
    public class GoogleMapsHelper
    {
        /// <summary>
        /// Half the Web Mercator width in metres, used to clamp the poles.
        /// </summary>
        private const double XYMax = 20037508.342789244;
        private const double MaxLat = 85.05112878;
        private const double MinLat = -85.05112878;

        /// <summary>
        ///   Factor de pasar a radianes
        /// </summary>
        private const double fRad = 0.017453292519943295;

        /// <summary>
        ///   Radio en metros de la tierra utilizada en Google Maps
        /// </summary>
        private const double EARTH_RADIUS = 6378137;

        /// <summary>
        ///   Transformación desde índices a coordenadas de Google maps
        /// </summary>
        public static void GetGoogleMapsIndex(int i, int j, int r, out int x, out int y, out int z)
        {
            x = i;
            // Flips the row index, since Google tiles count rows from the top while this library
            // counts from the bottom.
            y = (int) (Math.Pow(2, r) - j) - 1;
            z = r;
        }

        /// <summary>
        ///   Transformación desde índices a coordenadas de Yahoo maps
        /// </summary>
        public static void GetYahooMapsIndex(int i, int j, int r, out int x, out int y, out int z)
        {
            x = i;
            y = (int) Math.Ceiling((j - (((int) (Math.Pow(2, r) - j)) - 1))/2.0) - 1;
            // This zoom numbering runs the other way, counting down from 18.
            z = 18 - r;
        }


        /// <summary>
        ///   Determina la coordenada x de Google Maps para la longitud en grados (WGS84)
        /// </summary>
        public static double LonToX(double longitudeDegrees)
        {
            var lonRad = fRad*longitudeDegrees;

            var x = EARTH_RADIUS*lonRad;

            return x;
        }

        /// <summary>
        ///   Determina la coordenada y de Google Maps para la lattitud en grados (WGS84)
        /// </summary>
        public static double LatToY(double latitudeDegrees)
        {
            var latRad = fRad*latitudeDegrees;
            // Mercator y as R*ln((1+sin)/(1-sin))/2; at exactly plus or minus 90 degrees this is
            // infinite and gets clamped below.
            var rhs = (1 + Math.Sin(latRad))/(1 - Math.Sin(latRad));
            var ln = Math.Log(rhs);
            var phi = EARTH_RADIUS*ln/2;
            if (double.IsNegativeInfinity(phi))
            {
                phi = -XYMax;
            }
            if (double.IsPositiveInfinity(phi))
            {
                phi = XYMax;
            }
            return phi;
        }

        /// <summary>
        ///   Determina la longitud en grados WGS84 para la coordenada x Google
        /// </summary>
        public static double XToLon(double x)
        {
            var resRad = x / EARTH_RADIUS / fRad;
            // Wraps the result into [-180, 180), e.g. 190 degrees becomes -170.
            var lon = Math.Floor((resRad + 180) / 360);
            return resRad - lon *  360;
        }

        /// <summary>
        ///   Determina la lattitud en grados WGS84 para la coordenada y Google
        /// </summary>
        public static double YToLat(double y)
        {
            // Inverse Mercator using the Gudermannian form; valid for any finite y.
            return (Math.PI / 2 - 2 * Math.Atan(Math.Exp(-1 * y / EARTH_RADIUS))) / fRad;
        }
    }
}
