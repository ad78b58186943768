/*
 * Writes an application's log through NLog to a file under the user's application data folder, and
 * rolls it into numbered archives once it grows past 5 MB. The constructor gathers the entry
 * assembly's name and version and the process bitness, and sets LogFolder. OpenLog then installs a
 * configuration with one target, fetches the logger and writes a separator and a start line. Every
 * Log overload ends in SendToLog, which picks the NLog method for the level. Dispose writes a
 * finish line and flushes NLog's targets.
 */
using System;
using System.IO;
using System.Reflection;
using ZenlaVo.Common.Types.Interfaces;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using LogLevels = NLog.LogLevel;
using ILogger = ZenlaVo.Common.Types.Interfaces.ILogger;

namespace ZenlaVo.Common.Loggers
{
    public class NLoggerService : ILogger
    {
        #region Constants

        private const string HEADER_MESSAGE = "------------------------------------------------------------";
        private const string LOG_FILENAME_FORMAT = "{0}.log";
        private const string LOG_FORMAT = "${date:culture=es} [${pad:padding=1:fixedlength=true:inner=${level}}] ${message}";
        private const string START_MESSAGE_FORMAT = "Inicio de {0} {1} ({2})";
        private const string FINISH_MESSAGE_FORMAT = "Fin de {0}";
        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes, the size above which the file is archived.
        /// </summary>
        private const int MAX_FILE_SIZE = 5 * 1024 * 1024;

        #endregion

        #region Constructor

        public NLoggerService()
        {
            var assemblyName = Assembly.GetEntryAssembly().GetName();
            ApplicationName = assemblyName.Name;
            ApplicationVersion = assemblyName.Version.ToString();
            Architecture = Environment.Is64BitProcess ? "64-bit" : "32-bit";
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // LogFolder has to be set before OpenLog because ConfigureLogger builds the file path
            // from it.
            LogFolder = Path.Combine(appDataFolder, ApplicationName);
            OpenLog();
        }

        #endregion

        #region Properties

        private Logger Logger { get; set; }

        private string ApplicationName { get; set; }

        private string ApplicationVersion { get; set; }

        private string Architecture { get; set; }

        #endregion

        #region Private methods

        private void ConfigureLogger()
        {
            var config = new LoggingConfiguration();
            var fileName = string.Format(LOG_FILENAME_FORMAT, ApplicationName);
            var fileNameWithPath = Path.Combine(LogFolder, fileName);
            // Turns ...\MyApp.log into ...\MyApp.{###}.log; with sequence numbering, NLog fills
            // the placeholder with a three-digit counter, and at most 999 archives are kept.
            var archiveFileName = Path.ChangeExtension(fileNameWithPath, "{###}.log");

            var fileTarget = new FileTarget
            {
                ArchiveAboveSize = MAX_FILE_SIZE,
                ArchiveFileName = archiveFileName,
                ArchiveNumbering = ArchiveNumberingMode.Sequence,
                FileName = fileNameWithPath,
                KeepFileOpen = true,
                Layout = LOG_FORMAT,
                MaxArchiveFiles = 999,
                Name = "file"
            };

            config.AddTarget("file", fileTarget);

            // Routes every logger name at Debug and above to the file; Verbose messages, which are
            // sent at NLog Trace, fall below this minimum and are not written.
            var rule2 = new LoggingRule("*", LogLevels.Debug, fileTarget);
            config.LoggingRules.Add(rule2);

            // Assigning LogManager.Configuration replaces NLog's configuration for the whole
            // process, so any other logger obtained from LogManager also writes by these rules.
            LogManager.Configuration = config;
        }

        private void OpenLog()
        {
            ConfigureLogger();
            
            // Logger must be assigned before the header writes below, because SendToLog calls it
            // directly.
            Logger = LogManager.GetLogger(string.Empty);
            Log(HEADER_MESSAGE);
            Log(START_MESSAGE_FORMAT, ApplicationName, ApplicationVersion, Architecture);
        }

        private void SendToLog(LoggerLevel level, object msg)
        {
            switch (level)
            {
                // Config folds into Info; levels with no case are dropped silently.
                case LoggerLevel.Config:
                case LoggerLevel.Info:
                    Logger.Info(msg);
                    break;
                case LoggerLevel.Verbose:
                    Logger.Trace(msg);
                    break;
                case LoggerLevel.Debug:
                    Logger.Debug(msg);
                    break;
                case LoggerLevel.Warning:
                    Logger.Warn(msg);
                    break;
                case LoggerLevel.Error:
                    Logger.Error(msg);
                    break;
            }
        }

        #endregion

        #region ILogger Members

        public void Dispose()
        {
            if (Logger != null)
            {
                Log(FINISH_MESSAGE_FORMAT, ApplicationName);
                // Logger is not cleared here, so a second Dispose writes the finish line again.
                LogManager.Flush();
            }
        }

        public string LogFolder { get; set; }

        public void Log(string msg)
        {
            SendToLog(LoggerLevel.Info, msg);
        }

        public void Log(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public void Log(LoggerLevel level, string msg)
        {
            SendToLog(level, msg);
        }

        public void Log(LoggerLevel level, string format, params object[] args)
        {
            SendToLog(level, string.Format(format, args));
        }

        public void Log(string msg, Exception exc)
        {
            SendToLog(LoggerLevel.Error, string.Format("{0}: {1}\n{2}", msg, exc.Message, exc.StackTrace));
        }

        public void Log(Exception exc)
        {
            SendToLog(LoggerLevel.Error, exc);
        }
        #endregion
    }
}
