// Stand-in for DotSpatial.Positioning's emulators (the library is not served).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace DotSpatial.Positioning
{
    /// <summary>
    /// Makes sentences on its own thread while its virtual device is open: OnEmulation is called
    /// again and again and writes to the device's stream.
    /// </summary>
    public abstract class Emulator
    {
        private PipeStream pipe;
        private Thread thread;
        private volatile bool running;

        protected Emulator(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool IsRunning
        {
            get { return running; }
        }

        internal Stream Start()
        {
            Stop();
            pipe = new PipeStream();
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = Name };
            thread.Start();
            return pipe;
        }

        internal void Stop()
        {
            running = false;
            if (pipe != null) pipe.Dispose();
            pipe = null;
        }

        private void Run()
        {
            while (running)
            {
                try
                {
                    OnEmulation();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        protected abstract void OnEmulation();

        protected void WriteToClient(string text)
        {
            PipeStream p = pipe;
            if (p == null) throw new ObjectDisposedException(Name);
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            p.Write(bytes, 0, bytes.Length);
        }

        /// <summary>One writer, one reader: Read waits for data and gives 0 once disposed.</summary>
        private sealed class PipeStream : Stream
        {
            private readonly Queue<byte> buffer = new Queue<byte>();
            private bool closed;

            public override int Read(byte[] data, int offset, int count)
            {
                lock (buffer)
                {
                    while (buffer.Count == 0 && !closed) Monitor.Wait(buffer);
                    int n = 0;
                    while (n < count && buffer.Count > 0) data[offset + n++] = buffer.Dequeue();
                    return n;
                }
            }

            public override void Write(byte[] data, int offset, int count)
            {
                lock (buffer)
                {
                    if (closed) throw new ObjectDisposedException("pipe");
                    for (int i = 0; i < count; i++) buffer.Enqueue(data[offset + i]);
                    Monitor.PulseAll(buffer);
                }
            }

            protected override void Dispose(bool disposing)
            {
                lock (buffer)
                {
                    closed = true;
                    Monitor.PulseAll(buffer);
                }
                base.Dispose(disposing);
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }

    /// <summary>
    /// A simulated receiver: it moves from CurrentPosition at Speed along Bearing as time passes
    /// (dead reckoning) and by default writes an RMC sentence every second. As the library's, it
    /// starts fixed at Position.Empty going south-west at 20 mph.
    /// </summary>
    public class NmeaEmulator : Emulator
    {
        private readonly object sync = new object();
        private Position start = Position.Empty;
        private DateTime startTime = DateTime.UtcNow;
        private Speed speed = new Speed(20 * 1.609344, SpeedUnit.KilometersPerHour);
        private Azimuth bearing = new Azimuth(225);

        public NmeaEmulator(string name) : base(name)
        {
        }

        public FixMode FixMode { get; set; }

        public DateTime UtcDateTime
        {
            get { return DateTime.UtcNow; }
        }

        public bool IsFixed { get; set; } = true;

        public Position CurrentPosition
        {
            get
            {
                lock (sync)
                {
                    double seconds = (DateTime.UtcNow - startTime).TotalSeconds;
                    double meters = speed.ToKnots().Value * 1852 / 3600 * seconds;
                    return meters > 0 ? start.TranslateTo(bearing, new Distance(meters, DistanceUnit.Meters)) : start;
                }
            }
            set
            {
                lock (sync)
                {
                    start = value;
                    startTime = DateTime.UtcNow;
                }
            }
        }

        public Speed Speed
        {
            get { return speed; }
            set
            {
                Position now = CurrentPosition;
                lock (sync)
                {
                    start = now;
                    startTime = DateTime.UtcNow;
                    speed = value;
                }
            }
        }

        public Azimuth Bearing
        {
            get { return bearing; }
            set
            {
                Position now = CurrentPosition;
                lock (sync)
                {
                    start = now;
                    startTime = DateTime.UtcNow;
                    bearing = value;
                }
            }
        }

        protected override void OnEmulation()
        {
            WriteSentenceToClient(new GprmcSentence(UtcDateTime, IsFixed, CurrentPosition, Speed, Bearing, Longitude.Empty));
            Thread.Sleep(1000);
        }

        protected void WriteSentenceToClient(NmeaSentence sentence)
        {
            WriteToClient(sentence.Sentence + "\r\n");
        }
    }
}
