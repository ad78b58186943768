/*
 * Writes log lines to a buffered NSpring file logger that is created lazily on the first write.
 * Because of this, LogFolder, FilePrefix, FileSuffix and OutputPattern can be changed after
 * construction, but only until that first write. Every write goes through theLogger, which runs
 * Init when no logger exists yet. Dispose flushes and closes the file logger if one was ever
 * created.
 */
using System;
using ZenlaVo.Common.Types.Interfaces;
using NSpring.Logging.Loggers;
using System.IO;
using NSpring.Logging;
using System.Threading;

namespace ZenlaVo.Common.Loggers
{
    public class StdLoggerService : LoggerServiceBase
    {
        #region Constants

        private const string DEFAULT_PREFIX = "LOG";
        private const string DEFAULT_SUFFIX = "_{yyyy}_{mm}_{dd}.txt";
        private const string DEFAULT_OUTPUT_PATTERN
            = "{yyyy}-{mm}-{dd}\t{h}:{m}:{s}\t[{ln:uc,1w}]\t{message}";

        #endregion

        #region Fields

        /// <summary>
        /// Shared by all instances and incremented atomically in Init, so each file logger
        /// registers under a distinct name: StdLogger1, StdLogger2 and so on.
        /// </summary>
        private static int counter;

        private FileLogger logger;

        #endregion

        #region Constructor

        public StdLoggerService()
        {
            FilePrefix = DEFAULT_PREFIX;
            FileSuffix = DEFAULT_SUFFIX;
            OutputPattern = DEFAULT_OUTPUT_PATTERN;
        }

        #endregion

        #region Properties

        private FileLogger theLogger
        {
            get
            {
                if (logger == null)
                    Init();

                return logger;
            }
        }

        public string FilePrefix { get; set; }

        public string FileSuffix { get; set; }

        public string OutputPattern { get; set; }

        #endregion

        #region ILogger

        public override void Dispose()
        {
            if (logger != null)
            {
                logger.Flush();
                logger.Close();
            }
        }

        public override void Log(string msg)
        {
            // A null message is skipped here, but the level overload passes it on without this
            // check.
            if (msg != null)
                theLogger.Log(Level.Info, msg);
        }

        public override void Log(LoggerLevel level, string msg)
        {            
            theLogger.Log(LoggerServiceBase.Convert(level), msg);
        }

        public override void Log(string msg, Exception exc)
        {
            if (msg != null)
                theLogger.Log(Level.Exception, string.Format(
                    "{0}: {1}\n{2}", msg, exc.Message, exc.StackTrace));
        }

        public override void Log(Exception exc)
        {
            theLogger.Log(Level.Exception,
                          exc.Message + "\n" + exc.StackTrace);
        }

        public override void Log(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public override void Log(LoggerLevel level, string format, params object[] args)
        {
            Log(level, string.Format(format, args));
        }

        #endregion

        #region Private methods

        private void Init()
        {
            // With no folder set, the log lands in the application's base directory; with the
            // defaults the path is BaseDirectory\LOG_{yyyy}_{mm}_{dd}.txt, with the date tokens
            // left for NSpring to fill.
            if (string.IsNullOrEmpty(LogFolder))
                LogFolder = AppDomain.CurrentDomain.BaseDirectory;

            if (!Directory.Exists(LogFolder))
                Directory.CreateDirectory(LogFolder);

            // Defaults are restored only when the prefix and suffix are both empty; if just one is
            // empty, the other alone becomes the file name.
            if (string.IsNullOrEmpty(FilePrefix + FileSuffix))
            {
                FilePrefix = DEFAULT_PREFIX;
                FileSuffix = DEFAULT_SUFFIX;
            }

            if (string.IsNullOrEmpty(OutputPattern))
                OutputPattern = DEFAULT_OUTPUT_PATTERN;

            string logPath = Path.Combine(LogFolder, FilePrefix + FileSuffix);

            logger = Logger.CreateFileLogger(logPath, OutputPattern);
            logger.IsFileClosingEnabled = true;
            // With buffering on, entries can sit in memory until the auto-flush interval passes or
            // Dispose's Flush writes them out.
            logger.IsBufferingEnabled = true;
            logger.BufferSize = 10000;
            logger.RegisterAs(string.Format("StdLogger{0}", Interlocked.Increment(ref counter)));
            logger.AutoFlushInterval = 15000;
            logger.IsExceptionAutoFlushEnabled = true;
        }

        #endregion
    }
}
