// Stand-in for DotSpatial.Positioning's measured values (the library is not served).
using System;
using System.Globalization;

namespace DotSpatial.Positioning
{
    /// <summary>
    /// Only meters and kilometers exist in this stub, whereas DotSpatial.Positioning's DistanceUnit
    /// also has units such as feet, statute miles and nautical miles.
    /// </summary>
    public enum DistanceUnit
    {
        Meters,
        Kilometers
    }

    public struct Distance
    {
        public static readonly Distance Empty = new Distance(0, DistanceUnit.Meters);

        public Distance(double value, DistanceUnit units)
        {
            Value = value;
            Units = units;
        }

        public double Value { get; private set; }

        public DistanceUnit Units { get; private set; }

        public Distance ToMeters()
        {
            return new Distance(Units == DistanceUnit.Kilometers ? Value * 1000 : Value, DistanceUnit.Meters);
        }

        public override string ToString()
        {
            return Value.ToString("0.###", CultureInfo.CurrentCulture) + (Units == DistanceUnit.Kilometers ? " km" : " m");
        }
    }

    /// <summary>
    /// This stub has three units, whereas DotSpatial.Positioning's SpeedUnit also has units such as
    /// statute miles per hour and feet per second.
    /// </summary>
    public enum SpeedUnit
    {
        Knots,
        KilometersPerHour,
        MetersPerSecond
    }

    public struct Speed
    {
        public static readonly Speed Empty = new Speed(0, SpeedUnit.Knots);

        public Speed(double value, SpeedUnit units)
        {
            Value = value;
            Units = units;
        }

        public double Value { get; private set; }

        public SpeedUnit Units { get; private set; }

        public Speed ToKnots()
        {
            switch (Units)
            {
                case SpeedUnit.KilometersPerHour: return new Speed(Value / 1.852, SpeedUnit.Knots);
                case SpeedUnit.MetersPerSecond: return new Speed(Value * 3.6 / 1.852, SpeedUnit.Knots);
                default: return this;
            }
        }

        public override string ToString()
        {
            return Value.ToString("0.#", CultureInfo.CurrentCulture) + (Units == SpeedUnit.Knots ? " kn" : Units == SpeedUnit.KilometersPerHour ? " km/h" : " m/s");
        }
    }

    /// <summary>A direction in degrees clockwise from north.</summary>
    public struct Azimuth : IFormattable
    {
        private static readonly string[] compass = { "N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW" };

        public static readonly Azimuth Empty = new Azimuth(0);

        public Azimuth(double decimalDegrees)
        {
            double d = decimalDegrees % 360;
            DecimalDegrees = d < 0 ? d + 360 : d;
        }

        public double DecimalDegrees { get; private set; }

        public static explicit operator double(Azimuth azimuth)
        {
            return azimuth.DecimalDegrees;
        }

        /// <summary>The sixteen-point compass name, such as "NNE".</summary>
        public string ToCompass()
        {
            return compass[(int)Math.Round(DecimalDegrees / 22.5) % 16];
        }

        /// <summary>Format "c" gives the compass name; any other the degrees.</summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (format == "c") return ToCompass();
            return DecimalDegrees.ToString("0.#", formatProvider ?? CultureInfo.CurrentCulture) + "°";
        }

        public string ToString(string format)
        {
            return ToString(format, null);
        }

        public override string ToString()
        {
            return ToString(null, null);
        }
    }

    /// <summary>Degrees, minutes and seconds with a hemisphere letter.</summary>
    internal static class Angle
    {
        public static string Format(double decimalDegrees, char positive, char negative)
        {
            double a = Math.Abs(decimalDegrees);
            int degrees = (int)a;
            double minutesAll = (a - degrees) * 60;
            int minutes = (int)minutesAll;
            double seconds = (minutesAll - minutes) * 60;
            return string.Format(CultureInfo.CurrentCulture, "{0}°{1:00}'{2:00.00}\"{3}", degrees, minutes, seconds, decimalDegrees < 0 ? negative : positive);
        }
    }

    public struct Latitude
    {
        public static readonly Latitude Empty = new Latitude(0);

        public Latitude(double decimalDegrees)
        {
            DecimalDegrees = decimalDegrees;
        }

        public double DecimalDegrees { get; private set; }

        public override string ToString()
        {
            return Angle.Format(DecimalDegrees, 'N', 'S');
        }
    }

    public struct Longitude
    {
        public static readonly Longitude Empty = new Longitude(0);

        public Longitude(double decimalDegrees)
        {
            DecimalDegrees = decimalDegrees;
        }

        public double DecimalDegrees { get; private set; }

        public override string ToString()
        {
            return Angle.Format(DecimalDegrees, 'E', 'W');
        }
    }

    public struct Position
    {
        public static readonly Position Empty = new Position(Latitude.Empty, Longitude.Empty);
        private const double MeanEarthRadius = 6371008.8;

        public Position(Latitude latitude, Longitude longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Latitude Latitude { get; private set; }

        public Longitude Longitude { get; private set; }

        public bool IsEmpty
        {
            get { return Latitude.DecimalDegrees == 0 && Longitude.DecimalDegrees == 0; }
        }

        /// <summary>Great-circle distance on the mean earth sphere (also when not approximated).</summary>
        public Distance DistanceTo(Position destination, bool isApproximated)
        {
            double lat1 = ToRadians(Latitude.DecimalDegrees), lat2 = ToRadians(destination.Latitude.DecimalDegrees);
            double dLat = lat2 - lat1;
            double dLon = ToRadians(destination.Longitude.DecimalDegrees - Longitude.DecimalDegrees);
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return new Distance(2 * MeanEarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h))), DistanceUnit.Meters);
        }

        /// <summary>The point reached going that distance along that azimuth on the mean earth sphere.</summary>
        public Position TranslateTo(Azimuth bearing, Distance distance)
        {
            double d = distance.ToMeters().Value / MeanEarthRadius;
            double b = ToRadians(bearing.DecimalDegrees);
            double lat1 = ToRadians(Latitude.DecimalDegrees), lon1 = ToRadians(Longitude.DecimalDegrees);
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(b));
            double lon2 = lon1 + Math.Atan2(Math.Sin(b) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
            return new Position(new Latitude(lat2 * 180 / Math.PI), new Longitude((lon2 * 180 / Math.PI + 540) % 360 - 180));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        public override string ToString()
        {
            return Latitude + ", " + Longitude;
        }
    }

    /// <summary>How much satellite geometry spreads the error; lower is better.</summary>
    public struct DilutionOfPrecision : IComparable<DilutionOfPrecision>
    {
        public static readonly DilutionOfPrecision Invalid = new DilutionOfPrecision(0);

        public DilutionOfPrecision(float value)
        {
            Value = value;
        }

        public float Value { get; private set; }

        public int CompareTo(DilutionOfPrecision other)
        {
            return Value.CompareTo(other.Value);
        }

        public override string ToString()
        {
            return Value.ToString("0.0", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>Fix quality, as GGA reports it (RMC only tells fix or invalid).</summary>
    public enum FixMethod
    {
        Unknown,
        Invalid,
        Fix,
        DgpsFix,
        PpsFix,
        RealTimeKinematic,
        FloatRtk,
        Estimated,
        ManualInput,
        Simulated
    }

    /// <summary>Whether the receiver chooses 2D/3D itself (GSA mode A) or is told (M).</summary>
    public enum FixMode
    {
        Unknown,
        Automatic,
        Manual
    }
}
