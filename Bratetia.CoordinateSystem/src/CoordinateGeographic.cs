using System;

namespace Bratetia.CoordinateSystem
{
    public class CoordinateGeographic : Coordinate
    {
        /// <summary>
        /// Earth radius in kilometres; not read by the code in this class.
        /// </summary>
        private const double RADIO_TIERRA_KM = 6378;
        public enum Unidades { Degrees, Radians };

        private double latitude;
        private double longitude;
        private double elevation;
        private Unidades unitOfMeasure;
        private string latitudeType;
        private string longitudeType;
        /// <summary>
        /// Translation in metres for WGS84 to ED50; the opposite direction uses the same values
        /// with the sign changed.
        /// </summary>
        private static double dx_wgs84toEd50 = 84.0;
        private static double dy_wgs84toEd50 = 107.0;
        private static double dz_wgs84toEd50 = 120.0;

        /// <summary>
        /// Método constructor de la clase
        /// </summary>
        /// <param name="datum">El tipo de Datum a utilizar</param>
        public CoordinateGeographic(Datum datum)
            : base(datum)
        {
            latitude = 0;
            latitudeType = "N";
            longitude = 0;
            longitudeType = "W";
            elevation = 0;
            unitOfMeasure = Unidades.Degrees;
        }

        /// <summary>
        /// Método constructor alternativo de la clase 
        /// </summary>
        /// <param name="latitude">latitud en grados</param>
        /// <param name="longitude">longitud en grados</param>
        /// <param name="nDatum">objeto Datum</param>
        public CoordinateGeographic(double latitude, double longitude, Datum nDatum)
            : this(nDatum)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            // Zero counts as "S" and "W"; the signed value is kept as given.
            latitudeType = latitude > 0 ? "N" : "S";
            longitudeType = longitude > 0 ? "E" : "W";
        }

        /// <summary>
        /// Método contructor alternativo de la clase
        /// </summary>
        /// <param name="latitude">latitud en grados</param>
        /// <param name="latitudetype"> indicador (N/S) de latitud </param>
        /// <param name="longitude"> longitud en grados </param>
        /// <param name="longitudetype" > indicador (W/E) de longitud </param>
        /// <param name="elevation" > elevación </param>
        /// <param name="datum" > objeto Datum </param>
        public CoordinateGeographic(double latitude, string latitudetype, double longitude, string longitudetype, double elevation, Datum datum)
            : base(datum)
        {
            // The sign letters are stored as given and not checked against the sign of the angles.
            this.latitude = latitude;
            latitudeType = latitudetype;
            this.longitude = longitude;
            longitudeType = longitudetype;
            this.elevation = elevation;
            unitOfMeasure = Unidades.Degrees;
        }

        /// <summary>
        /// Propiedad para inicializar o recuperar el valor de la latitud 
        /// </summary>
        public double Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }

        /// <summary>
        /// Propiedad para inicializar o recuperar si la latitud es desde el norte o desde el sur
        /// </summary>
        public string LatitudeType
        {
            get { return latitudeType; }
            set { latitudeType = value; }
        }

        /// <summary>
        /// Propiedad para inicializar o recuperar el valor de la longitud
        /// </summary>
        public double Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }

        /// <summary>
        /// Propiedad para inicializar o recuperar si la longitud es esta u oeste 
        /// </summary>
        public string LongitudeType
        {
            get { return longitudeType; }
            set { longitudeType = value; }
        }

        /// <summary>
        /// Propiedad para inicializar o recuperar el valor de la elevación 
        /// </summary>
        public double Elevation
        {
            get { return elevation; }
            set { elevation = value; }
        }
        /// <summary>
        /// Propiedad para recuperar la unidad de medida en la que se expresan longitud y latitud
        /// </summary>
        public Unidades UnitOfMeasure
        {
            get { return unitOfMeasure; }
        }

        /// <summary>
        /// Método para cambiar el Datum de la coordenada utilizando el algoritmo de Helmert
        /// </summary>
        /// <param name="newDatum">El nuevo Datum al que se quiere pasar la coordenada.</param>
        public void ChangeDatumHelmert(Datum newDatum)
        {
            // Goes through cartesian coordinates: Helmert acts on X, Y and Z, then the result is
            // turned back into geographic.
            if (Datum != newDatum)
            {
                CoordinateCartographic coordC = this.ToCarto();
                coordC.ChangeDatumHelmert(newDatum);
                CoordinateGeographic coordGeo = coordC.ToGeo();

                Latitude = coordGeo.Latitude;
                LatitudeType = coordGeo.LatitudeType;
                Longitude = coordGeo.Longitude;
                LongitudeType = coordGeo.LongitudeType;
                Elevation = coordGeo.Elevation;
                Datum = coordGeo.Datum;
                unitOfMeasure = coordGeo.UnitOfMeasure;
            }
        }

        /// <summary>
        /// Método para cambiar el Datum de la coordenada utilizando el algoritmo de Molodensky.
        /// </summary>
        /// <param name="newDatum">El nuevo Datum al que se quiere pasar la coordenada.</param>
        public void ChangeDatumMolodensky(Datum newDatum)
        {
            // Only WGS84 to ED50 and ED50 to WGS84 are handled; any other pair leaves the
            // coordinate unchanged.
            if (Datum is DatumWGS84 && newDatum is DatumED50)
            {
                DatumTransform(newDatum, dx_wgs84toEd50, dy_wgs84toEd50, dz_wgs84toEd50);
            }
            else if (Datum is DatumED50 && newDatum is DatumWGS84)
            {
                DatumTransform(newDatum, -dx_wgs84toEd50, -dy_wgs84toEd50, -dz_wgs84toEd50);
            }
        }

        #region Private Methods

        /// <summary>
        /// Standard Molodensky form: lat2, lon2 and h2 hold offsets that are added to the old
        /// values afterwards.
        /// </summary>
        private void DatumTransform(Datum newDatum, double dx, double dy, double dz)
        {
            double RAD2DEG = 180.0 / Math.PI;

             //Convertir a radianes si es necesario
            ToRadians();

            double lat1 = Latitude;
            double lon1 = Longitude;
            double h1 = Elevation;
            double f = Datum.Flattening;
            double a = Datum.Semimajoraxis;
            double da = newDatum.Semimajoraxis - a;
            double df = newDatum.Flattening - f;

            double es = Datum.EccentricitySqr;
            double SinLat1 = Math.Sin(lat1);
            double CosLat1 = Math.Cos(lat1);
            double SinLon1 = Math.Sin(lon1);
            double CosLon1 = Math.Cos(lon1);
            double SinLat1Sqr = SinLat1 * SinLat1;
            double Rn = a / Math.Sqrt(1.0 - es * SinLat1Sqr);
            double Rm = a * (1.0 - es) / Math.Pow(1.0 - es * SinLat1Sqr, 1.5);
            // d = 1 / (1 - f), which equals a / b.
            double d = 1.0 / (1.0 - f);

            double lat2;
            double lon2;
            double h2;

            lat2 = (-dx * SinLat1 * CosLon1 - dy * SinLat1 *
                  SinLon1 + dz * CosLat1 +
                  da * (Rn * es * SinLat1 * CosLat1 / a) +
                  df * (Rm * d  + Rn / d) * SinLat1 * CosLat1) /
                  (Rm + h1);

            lon2 = (-dx * SinLon1 + dy * CosLon1) / ((Rn + h1) * CosLat1);

            h2 = dx * CosLat1 * CosLon1 + dy * CosLat1 * SinLon1 + dz *
                  SinLat1 - da * (a / Rn) + df * Rn * SinLat1Sqr / d;

            // Radianes a grados
            lat2 = (lat1 + lat2) * RAD2DEG;
            lon2 = (lon1 + lon2) * RAD2DEG;
            h2 = h1 + h2;

            Latitude = lat2;
            Longitude = lon2;
            Elevation = h2;
            Datum = newDatum;
            // The values above are back in degrees.
            unitOfMeasure = Unidades.Degrees;

        }

        #endregion

        /// <summary>
        /// Método que proporciona a que huso utm pertenece
        /// </summary>
        /// <returns>
        /// Devuelve un short que contiene el número del huso.
        /// </returns>
        public short GetUtmZone()
        {
            if (Longitude < -180 || Longitude > 180)
                throw new ArgumentOutOfRangeException();
            else
                return (short)Math.Min(60, Math.Floor((Longitude + 180) / 6) + 1);
        }

        /// <summary>
        /// Método para transformar las coordenadas geográficas de radianes a grados.
        /// </summary>
        public void ToGrados()
        {
            // unitOfMeasure is updated here, so a second call leaves the values as they are.
            if (unitOfMeasure == Unidades.Radians)
            {
                double g = Projection.F_GRADOS;
                Latitude = latitude * g;
                Longitude = longitude * g;
                unitOfMeasure = Unidades.Degrees;
            }
        }

        /// <summary>
        /// Método para transformar las coordenadas geográficas a radianes 
        /// </summary>
        public void ToRadians()
        {
            // unitOfMeasure becomes Radians after the conversion, so a second call leaves the
            // angles as they are.
            if (unitOfMeasure == Unidades.Degrees)
            {
                double r = 1 / Projection.F_GRADOS;
                Latitude = latitude * r;
                Longitude = longitude * r;
                unitOfMeasure = Unidades.Radians;
            }
        }

        /// <summary>
        /// Método para pasar un ángulo en decimal a su equivalente en grados minutos y segundos.
        /// </summary>
        /// <param name="angle">Ángulo en decimal de grados</param>
        /// <param name="grados">Grados del ángulo</param>
        /// <param name="minutos">Minutos del ángulo</param>
        /// <param name="segundos">Segundos del ángulo</param>
        public void ToGradosMinutosSegundos(double angle, out int grados, out int minutos, out double segundos)
        {
            // Works on the absolute value so minutes and seconds are never negative; only the
            // degrees take the sign.
            double a_abs = Math.Abs(angle);

            grados = (int)Math.Floor(a_abs);
            minutos = (int)Math.Floor((a_abs - grados) * 60);
            // Worked example: 40.5125 gives 40 degrees, 30 minutes and about 45 seconds.
            segundos = (((a_abs - grados) * 60) - minutos) * 60;

            if (angle < 0)
                grados = -grados;
        }

        /// <summary>
        /// Método para proporcionar la latitud en formato de cadena de caracteres sexagesimal
        /// </summary>
        /// <returns>Devuelve una cadena con la latitud en formato de grados, minutos y segundos</returns>
        public string ToStringlat()
        {
            int grados, minutos;
            double segundos;

            ToGradosMinutosSegundos(Latitude, out grados, out minutos, out segundos);

            return grados + "º " + minutos + "' " + segundos.ToString("G3") + "''" + LatitudeType;
        }

        /// <summary>
        /// Método para proporcionar la longitud en formato de cadena de caracteres sexagesimal
        /// </summary>
        /// <returns>Devuelve una cadena con la longitud en formato de grados, minutos y segundos</returns>
        public string ToStringlon()
        {
            int grados, minutos;
            double segundos;

            ToGradosMinutosSegundos(Longitude, out grados, out minutos, out segundos);
            return grados + "º " + minutos + "' " + segundos.ToString("G3") + "''" + LongitudeType;
        }

        /// <summary>
        /// Método para proporcionar las coordenadas geográficas y la elevación en formato de cadena de caracteres sexagesimal
        /// </summary>
        /// <returns>Devuelve una cadena con la latitud y longitud en formato de grados, minutos y segundos y la elevación en metros</returns>
        public string ToStringPNO()
        {
            int gradoslat, minutoslat;
            double segundoslat;

            ToGradosMinutosSegundos(Latitude, out gradoslat, out minutoslat, out segundoslat);

            int gradoslon, minutoslon;
            double segundoslon;

            ToGradosMinutosSegundos(Longitude, out gradoslon, out minutoslon, out segundoslon);
            // The longitude degrees are printed without a sign, so only LongitudeType shows the
            // direction; latitude keeps its sign.
            gradoslon = Math.Abs(gradoslon);

            return gradoslon + "   " + minutoslon + " " + segundoslon + " " + LongitudeType + "   " + gradoslat + "   " + minutoslat + " " + segundoslat + " " + LatitudeType + "    " + Elevation;
        }

        /// <summary>
        /// Método para pasar las coordenadas geográficas a sistema de referencia cartesiano.
        /// </summary>
        /// <returns>Devuelve las coordenadas de la posición en el sistema de referencia cartográfico</returns>
        public CoordinateCartographic ToCarto()
        {
            // Works on radian copies of the angles, so this object keeps its values and unit.
            double r = UnitOfMeasure == Unidades.Degrees ? 1 / Projection.F_GRADOS : 1;

            double a = this.Datum.Semimajoraxis;
            double b = this.Datum.Semiminoraxis;
            
            double lat = Latitude * r;
            double lon = Longitude * r;

            // This is the first eccentricity squared, worked out again from a and b.
            double e = (a * a - b * b) / (a * a);
            double v = Math.Sin(lat);
            double wq = e * Math.Pow(v, 2);

            double no = this.Datum.Semimajoraxis / Math.Sqrt(1 - wq);

            double h = Elevation;

            double x = (no + h) * Math.Cos(lat) * Math.Cos(lon);
            double y = (no + h) * Math.Cos(lat) * Math.Sin(lon);
            // (1 - e) shortens the radius for the polar component on the ellipsoid.
            double z = (no * (1 - e) + h) * Math.Sin(lat);

            return new CoordinateCartographic(x, y, z, Datum);
        }

    } // Class
} // Namespace
