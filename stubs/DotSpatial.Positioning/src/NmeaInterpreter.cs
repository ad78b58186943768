// Stand-in for DotSpatial.Positioning's NMEA interpreter (the library is not served).
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace DotSpatial.Positioning
{
    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; private set; }
    }

    public class AzimuthEventArgs : EventArgs
    {
        public AzimuthEventArgs(Azimuth azimuth)
        {
            Azimuth = azimuth;
        }

        public Azimuth Azimuth { get; private set; }
    }

    public class FixMethodEventArgs : EventArgs
    {
        public FixMethodEventArgs(FixMethod fixMethod)
        {
            FixMethod = fixMethod;
        }

        public FixMethod FixMethod { get; private set; }
    }

    /// <summary>
    /// Reads NMEA-0183 sentences (RMC, GGA, GLL, GSA, VTG from any talker) from a device's stream
    /// on its own thread and keeps the receiver's state. Events go to the synchronization context
    /// of the thread that called Start (the window's thread), else to the reading thread.
    /// Sentences with a wrong checksum are skipped. With IsFixRequired, positions of sentences
    /// without a fix are not taken; positions are not taken either while the horizontal dilution
    /// of precision is above MaximumHorizontalDilutionOfPrecision.
    /// </summary>
    public class NmeaInterpreter : IDisposable
    {
        private Thread thread;
        private volatile bool running;
        private SynchronizationContext context;
        [ThreadStatic] private static bool onReadingThread;

        public event EventHandler<PositionEventArgs> PositionReceived;
        public event EventHandler<PositionEventArgs> PositionChanged;
        public event EventHandler<AzimuthEventArgs> BearingChanged;
        public event EventHandler<FixMethodEventArgs> FixMethodChanged;

        public bool IsFixRequired { get; set; }

        public DilutionOfPrecision MaximumHorizontalDilutionOfPrecision { get; set; } = new DilutionOfPrecision(25);

        public Device Device { get; private set; }

        /// <summary>Where the read sentences are copied to; none unless set.</summary>
        public Stream RecordingStream { get; set; }

        public bool IsRunning
        {
            get { return running; }
        }

        public Position Position { get; private set; } = Position.Empty;

        public Distance Altitude { get; private set; } = Distance.Empty;

        public Speed Speed { get; private set; } = Speed.Empty;

        public Azimuth Bearing { get; private set; } = Azimuth.Empty;

        public DateTime UtcDateTime { get; private set; }

        public FixMethod FixMethod { get; private set; } = FixMethod.Unknown;

        public FixMode FixMode { get; private set; } = FixMode.Unknown;

        public int FixedSatelliteCount { get; private set; }

        public DilutionOfPrecision HorizontalDilutionOfPrecision { get; private set; } = DilutionOfPrecision.Invalid;

        public bool IsFixed
        {
            get { return FixMethod != FixMethod.Unknown && FixMethod != FixMethod.Invalid; }
        }

        public void Start(Device device)
        {
            Stop();
            Device = device;
            context = SynchronizationContext.Current;
            Stream stream = device.Open();
            running = true;
            thread = new Thread(() => Read(stream)) { IsBackground = true, Name = "NMEA " + device.Name };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            if (Device != null) Device.Close();
            if (thread != null && thread != Thread.CurrentThread) thread.Join(2000);
            thread = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Read(Stream stream)
        {
            onReadingThread = true;
            var reader = new StreamReader(stream, Encoding.ASCII);
            while (running)
            {
                string line;
                try
                {
                    line = reader.ReadLine();
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    break;
                }
                if (line == null) break;
                Parse(line);
            }
            running = false;
        }

        /// <summary>Takes one sentence into the state; anything that is not a known, valid sentence is skipped.</summary>
        private void Parse(string line)
        {
            if (!line.StartsWith("$")) return;
            var sentence = new NmeaSentence(line);
            if (!sentence.IsValid) return;
            if (RecordingStream != null)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(sentence.Sentence + "\r\n");
                RecordingStream.Write(bytes, 0, bytes.Length);
            }
            string[] w = sentence.Words;
            // Only RMC, GGA, GLL, GSA and VTG are read in this stub; GSV and every other sentence
            // type fall through the switch, so no satellites in view are kept, unlike the
            // library's interpreter, which also reads GSV sentences.
            switch (sentence.CommandWord.Substring(sentence.CommandWord.Length - 3))
            {
                case "RMC":
                    if (w.Length < 9) return;
                    SetTime(w[0], w[8]);
                    bool rmcFix = w[1] == "A";
                    SetFixMethod(rmcFix ? (IsFixed ? FixMethod : FixMethod.Fix) : FixMethod.Invalid);
                    SetSpeedAndBearing(w[6], w[7]);
                    SetPosition(w[2], w[3], w[4], w[5], rmcFix);
                    break;
                case "GGA":
                    if (w.Length < 9) return;
                    SetTime(w[0], null);
                    int quality;
                    bool ggaFix = int.TryParse(w[5], out quality) && quality > 0;
                    if (w[5].Length > 0) SetFixMethod(quality >= 0 && quality <= 8 ? (FixMethod)(quality + 1) : FixMethod.Unknown);
                    int satellites;
                    if (int.TryParse(w[6], out satellites)) FixedSatelliteCount = satellites;
                    float hdop;
                    if (float.TryParse(w[7], NumberStyles.Float, CultureInfo.InvariantCulture, out hdop)) HorizontalDilutionOfPrecision = new DilutionOfPrecision(hdop);
                    double altitude;
                    if (double.TryParse(w[8], NumberStyles.Float, CultureInfo.InvariantCulture, out altitude)) Altitude = new Distance(altitude, DistanceUnit.Meters);
                    SetPosition(w[1], w[2], w[3], w[4], ggaFix);
                    break;
                case "GLL":
                    if (w.Length < 4) return;
                    SetPosition(w[0], w[1], w[2], w[3], w.Length < 6 || w[5] == "A");
                    break;
                case "GSA":
                    if (w.Length < 16) return;
                    FixMode = w[0] == "A" ? FixMode.Automatic : w[0] == "M" ? FixMode.Manual : FixMode.Unknown;
                    float gsaHdop;
                    if (float.TryParse(w[15], NumberStyles.Float, CultureInfo.InvariantCulture, out gsaHdop)) HorizontalDilutionOfPrecision = new DilutionOfPrecision(gsaHdop);
                    break;
                case "VTG":
                    if (w.Length < 5) return;
                    SetSpeedAndBearing(w[4], w[0]);
                    break;
            }
        }

        private void SetTime(string time, string date)
        {
            DateTime t;
            string format = date != null ? "ddMMyy HHmmss" : "HHmmss";
            string text = (date != null ? date + " " : "") + (time.Length >= 6 ? time.Substring(0, 6) : time);
            if (DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out t))
            {
                double fraction;
                if (time.Length > 6 && double.TryParse("0" + time.Substring(6), NumberStyles.Float, CultureInfo.InvariantCulture, out fraction)) t = t.AddSeconds(fraction);
                UtcDateTime = date != null ? t : UtcDateTime.Date.Add(t.TimeOfDay);
            }
        }

        private void SetFixMethod(FixMethod method)
        {
            if (method == FixMethod) return;
            FixMethod = method;
            Raise(FixMethodChanged, new FixMethodEventArgs(method));
        }

        private void SetSpeedAndBearing(string knots, string course)
        {
            double value;
            if (double.TryParse(knots, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) Speed = new Speed(value, SpeedUnit.Knots);
            if (!double.TryParse(course, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return;
            var bearing = new Azimuth(value);
            if (bearing.DecimalDegrees == Bearing.DecimalDegrees) return;
            Bearing = bearing;
            Raise(BearingChanged, new AzimuthEventArgs(bearing));
        }

        private void SetPosition(string latitude, string latitudeHemisphere, string longitude, string longitudeHemisphere, bool hasFix)
        {
            double lat = NmeaSentence.ParseAngle(latitude, latitudeHemisphere);
            double lon = NmeaSentence.ParseAngle(longitude, longitudeHemisphere);
            if (double.IsNaN(lat) || double.IsNaN(lon)) return;
            if (IsFixRequired && !hasFix) return;
            float max = MaximumHorizontalDilutionOfPrecision.Value;
            if (max > 0 && HorizontalDilutionOfPrecision.Value > max) return;
            var position = new Position(new Latitude(lat), new Longitude(lon));
            Raise(PositionReceived, new PositionEventArgs(position));
            if (position.Equals(Position)) return;
            Position = position;
            Raise(PositionChanged, new PositionEventArgs(position));
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler == null) return;
            SynchronizationContext target = context;
            if (target != null && onReadingThread)
                target.Post(_ => handler(this, args), null);
            else
                handler(this, args);
        }
    }
}
