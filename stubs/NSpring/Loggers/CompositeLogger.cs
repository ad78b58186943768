// Stand-in for NSpring.Logging.Loggers.CompositeLogger (NSpring logging library, not served).
using System.Collections.Generic;

namespace NSpring.Logging.Loggers
{
    /// <summary>Hands every entry, Open, Flush and Close on to its child loggers.</summary>
    public class CompositeLogger : Logger
    {
        private readonly List<Logger> children = new List<Logger>();

        public CompositeLogger() : base(null)
        {
        }

        public void AddChild(Logger child)
        {
            lock (sync) children.Add(child);
        }

        public override void Log(Level level, string msg)
        {
            lock (sync)
            {
                if (!IsOpen) Open();
                foreach (Logger child in children)
                    child.Log(level, msg);
            }
        }

        public override void Flush()
        {
            lock (sync)
                foreach (Logger child in children)
                    child.Flush();
        }

        protected override void OpenOutput()
        {
            foreach (Logger child in children)
                child.Open();
        }

        protected override void CloseOutput()
        {
            foreach (Logger child in children)
                child.Close();
        }

        protected override void Write(string[] lines)
        {
            // Entries go to the children unformatted (see Log), so nothing is written here.
        }
    }
}
