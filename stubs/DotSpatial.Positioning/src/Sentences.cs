// Stand-in for DotSpatial.Positioning's NMEA sentences (the library is not served).
using System;
using System.Globalization;

namespace DotSpatial.Positioning
{
    /// <summary>One NMEA-0183 sentence, such as "$GPRMC,...*hh".</summary>
    public class NmeaSentence
    {
        public NmeaSentence(string sentence)
        {
            Sentence = (sentence ?? "").Trim();
            string body = Sentence.StartsWith("$") ? Sentence.Substring(1) : Sentence;
            int star = body.IndexOf('*');
            if (star >= 0)
            {
                int checksum;
                HasValidChecksum = int.TryParse(body.Substring(star + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out checksum)
                                   && checksum == Checksum(body.Substring(0, star));
                body = body.Substring(0, star);
            }
            else
            {
                HasValidChecksum = true;
            }
            string[] parts = body.Split(',');
            CommandWord = Sentence.StartsWith("$") ? parts[0] : "";
            Words = new string[parts.Length - 1];
            Array.Copy(parts, 1, Words, 0, Words.Length);
        }

        public string Sentence { get; private set; }

        /// <summary>Talker and type, such as "GPRMC".</summary>
        public string CommandWord { get; private set; }

        /// <summary>The fields after the command word.</summary>
        public string[] Words { get; private set; }

        /// <summary>True when the sentence has no checksum or a matching one.</summary>
        public bool HasValidChecksum { get; private set; }

        public bool IsValid
        {
            get { return CommandWord.Length >= 5 && HasValidChecksum; }
        }

        /// <summary>XOR of the characters between '$' and '*'.</summary>
        public static int Checksum(string body)
        {
            int sum = 0;
            foreach (char c in body) sum ^= c;
            return sum;
        }

        protected static string Build(string body)
        {
            return "$" + body + "*" + Checksum(body).ToString("X2", CultureInfo.InvariantCulture);
        }

        internal static string FormatLatitude(double degrees)
        {
            double a = Math.Abs(degrees);
            int d = (int)a;
            return d.ToString("00", CultureInfo.InvariantCulture) + ((a - d) * 60).ToString("00.0000", CultureInfo.InvariantCulture) + "," + (degrees < 0 ? "S" : "N");
        }

        internal static string FormatLongitude(double degrees)
        {
            double a = Math.Abs(degrees);
            int d = (int)a;
            return d.ToString("000", CultureInfo.InvariantCulture) + ((a - d) * 60).ToString("00.0000", CultureInfo.InvariantCulture) + "," + (degrees < 0 ? "W" : "E");
        }

        /// <summary>NMEA "ddmm.mmmm" with its hemisphere letter; NaN when either is empty.</summary>
        internal static double ParseAngle(string value, string hemisphere)
        {
            double raw;
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(hemisphere) || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out raw))
                return double.NaN;
            int degrees = (int)(raw / 100);
            double result = degrees + (raw - degrees * 100) / 60;
            return hemisphere == "S" || hemisphere == "W" ? -result : result;
        }

        public override string ToString()
        {
            return Sentence;
        }
    }

    /// <summary>Recommended minimum data: time, fix status, position, speed over ground, course, date.</summary>
    public class GprmcSentence : NmeaSentence
    {
        public GprmcSentence(DateTime utcDateTime, bool isFixAcquired, Position position, Speed speed, Azimuth bearing, Longitude magneticVariation)
            : base(Build(string.Join(",", new[]
            {
                "GPRMC",
                utcDateTime.ToString("HHmmss.ff", CultureInfo.InvariantCulture),
                isFixAcquired ? "A" : "V",
                FormatLatitude(position.Latitude.DecimalDegrees),
                FormatLongitude(position.Longitude.DecimalDegrees),
                speed.ToKnots().Value.ToString("0.0", CultureInfo.InvariantCulture),
                bearing.DecimalDegrees.ToString("0.0", CultureInfo.InvariantCulture),
                utcDateTime.ToString("ddMMyy", CultureInfo.InvariantCulture),
                Math.Abs(magneticVariation.DecimalDegrees).ToString("0.0", CultureInfo.InvariantCulture),
                magneticVariation.DecimalDegrees < 0 ? "W" : "E"
            })))
        {
        }
    }
}
