// Stand-in for NSpring.Logging.Logger (NSpring logging library, not served).
using System;
using System.Collections.Generic;
using System.Threading;
using NSpring.Logging.Loggers;

namespace NSpring.Logging
{
    /// <summary>
    /// Base of every logger: optional buffering of entries (flushed when the buffer is full, on
    /// Flush or Close, every AutoFlushInterval ms, and at once for exceptions if asked), a
    /// process-wide registry of named loggers, and the output pattern that formats each line.
    /// A logger not yet opened opens itself on its first entry.
    /// </summary>
    public abstract class Logger
    {
        private static readonly Dictionary<string, Logger> registry = new Dictionary<string, Logger>();

        protected readonly object sync = new object();
        private readonly List<string> buffer = new List<string>();
        private readonly string outputPattern;
        private Timer flushTimer;
        private bool isOpen;

        protected Logger(string outputPattern)
        {
            this.outputPattern = outputPattern ?? "{msg}";
            BufferSize = 1000;
        }

        public static string[] LoggerNames
        {
            get { lock (registry) return new List<string>(registry.Keys).ToArray(); }
        }

        public static FileLogger CreateFileLogger(string filePath, string outputPattern)
        {
            return new FileLogger(filePath, outputPattern);
        }

        /// <summary>The logger registered under the name, or null.</summary>
        public static Logger GetLogger(string name)
        {
            Logger logger;
            lock (registry) return registry.TryGetValue(name, out logger) ? logger : null;
        }

        public void RegisterAs(string name)
        {
            lock (registry) registry[name] = this;
        }

        public bool IsBufferingEnabled { get; set; }

        public int BufferSize { get; set; }

        public bool IsExceptionAutoFlushEnabled { get; set; }

        /// <summary>Milliseconds between automatic flushes of the buffer; 0 turns them off.</summary>
        public int AutoFlushInterval { get; set; }

        public bool IsOpen
        {
            get { lock (sync) return isOpen; }
        }

        public virtual void Open()
        {
            lock (sync)
            {
                if (isOpen) return;
                OpenOutput();
                isOpen = true;
                if (AutoFlushInterval > 0)
                    flushTimer = new Timer(delegate { Flush(); }, null, AutoFlushInterval, AutoFlushInterval);
            }
        }

        public virtual void Close()
        {
            lock (sync)
            {
                if (!isOpen) return;
                if (flushTimer != null)
                {
                    flushTimer.Dispose();
                    flushTimer = null;
                }
                FlushBuffer();
                CloseOutput();
                isOpen = false;
            }
        }

        public virtual void Flush()
        {
            lock (sync)
            {
                if (isOpen) FlushBuffer();
            }
        }

        public virtual void Log(Level level, string msg)
        {
            lock (sync)
            {
                if (!isOpen) Open();
                string line = Format(level, msg, DateTime.Now);
                if (!IsBufferingEnabled)
                {
                    Write(new[] { line });
                    return;
                }
                buffer.Add(line);
                if (buffer.Count >= BufferSize || (level == Level.Exception && IsExceptionAutoFlushEnabled))
                    FlushBuffer();
            }
        }

        public virtual void Log(Exception exc)
        {
            Log(Level.Exception, exc.ToString());
        }

        private void FlushBuffer()
        {
            if (buffer.Count == 0) return;
            string[] lines = buffer.ToArray();
            buffer.Clear();
            Write(lines);
        }

        protected virtual void OpenOutput() { }

        protected virtual void CloseOutput() { }

        /// <summary>Writes formatted lines to the output; called under the logger's lock.</summary>
        protected abstract void Write(string[] lines);

        private string Format(Level level, string msg, DateTime time)
        {
            return Pattern.Fill(outputPattern, time, level, msg);
        }
    }
}
