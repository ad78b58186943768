/*
 * Writes an application's log to a size-capped file under the user's application data folder,
 * through an NSpring composite logger that holds one file logger. The constructor reads the entry
 * assembly's name and version and the process bitness, then opens the log. Opening writes a
 * separator and a start line and flushes, so the file exists on disk. The Log overloads funnel
 * into the level-and-message call or go straight to the composite logger, and each one first
 * checks that the log is open. Dispose writes a finish line, then closes and drops the logger.
 */
using System;
using System.IO;
using System.Reflection;
using NSpring.Logging.Loggers;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Loggers
{
    public class AppLoggerService : LoggerServiceBase
    {
        #region Constants
        private const string HEADER_MESSAGE = "------------------------------------------------------------";
        private const string LOG_FILENAME_FORMAT = "{0}.log";
        private const string ARCHIVE_EXTENSION = "oldlog";
        private const string LOG_FORMAT = "{dd}/{mm}/{yyyy} {h}:{m}:{s}  [{ln:1w}]  {msg}";
        private const string START_MESSAGE_FORMAT = "Inicio de {0} {1} ({2})";
        private const string FINISH_MESSAGE_FORMAT = "Fin de {0}";
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes; past this size the file logger archives the current file,
        /// with the oldlog extension, into the same folder.
        /// </summary>
        private const int MAX_FILE_SIZE = 1024 * 1024;

        #endregion
        #region Fields

        /// <summary>
        /// Null until OpenLog runs and again after Dispose; IsOpen tests exactly this, so the field
        /// doubles as the open/closed flag.
        /// </summary>
        protected CompositeLogger logger;

        #endregion
        #region Properties

        protected string ApplicationName { get; set; }

        protected string ApplicationVersion { get; set; }

        protected string Architecture { get; set; }

        #endregion
        #region Constructor

        public AppLoggerService()
        {
            // ApplicationName must be set before OpenLog because it names both the folder and the
            // file, e.g. an entry assembly MyApp logs to ApplicationData\MyApp\MyApp.log.
            AssemblyName assemblyName = Assembly.GetEntryAssembly().GetName();
            ApplicationName = assemblyName.Name;
            ApplicationVersion = assemblyName.Version.ToString();
            Architecture = Environment.Is64BitProcess ? "64-bit" : "32-bit";
            OpenLog();
        }
        #endregion
        #region Members

        protected void OpenLog()
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            LogFolder = Path.Combine(appDataFolder, ApplicationName);
           
            // create application log config
            var logFileName = string.Format(LOG_FILENAME_FORMAT, ApplicationName);
            var fileLogger = new FileLogger(Path.Combine(LogFolder, logFileName), LOG_FORMAT)
            {
                IsFileClosingEnabled = true,
                ArchiveDirectoryPath = LogFolder,
                IsArchivingEnabled = true,
                MaximumFileSize = MAX_FILE_SIZE,
                ArchiveFileExtension = ARCHIVE_EXTENSION
            };
            logger = new CompositeLogger();
            logger.AddChild(fileLogger);
            // create and start logger
            logger.Open();
            // Create the file in disk.
            Log(HEADER_MESSAGE);
            Log(START_MESSAGE_FORMAT, ApplicationName, ApplicationVersion, Architecture);
                        
            logger.Flush();
        }

        private bool IsOpen
        {
            get
            {
                return logger != null;
            }
        }

        #endregion

        #region ILogger Members

        public override void Log(string msg)
        {
            Log(LoggerLevel.Info, msg);
        }

        public override void Log(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public override void Log(LoggerLevel loggerLevel, string msg)
        {
            // Null or empty messages are dropped rather than written as blank lines.
            if (IsOpen && !string.IsNullOrEmpty(msg))
            {
                var level = Convert(loggerLevel);
                logger.Log(level, msg);
            }
        }

        public override void Log(LoggerLevel loggerLevel, string format, params object[] args)
        {
            Log(loggerLevel, string.Format(format, args));
        }

        public override void Log(string msg, Exception exc)
        {
            // SilentException instances are never written by either exception overload.
            if (IsOpen && !(exc is SilentException))
            {
                logger.Log(NSpring.Logging.Level.Exception, string.Format("{0}: {1}\n{2}", msg, exc.Message, exc.StackTrace));
            }
        }

        public override void Log(Exception exc)
        {
            if (IsOpen && !(exc is SilentException))
            {
                logger.Log(exc);
            }
        }

        public override void Dispose()
        {
            if (IsOpen)
            {
                Log(FINISH_MESSAGE_FORMAT, ApplicationName);
                logger.Close();
                // Clearing the field turns a second Dispose, and any later Log call, into a no-op.
                logger = null;
            }
        }
	     
        #endregion
    }
}
