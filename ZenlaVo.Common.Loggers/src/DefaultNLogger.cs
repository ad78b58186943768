/*
 * Adapts the ILogger interface to the NLog logger named with the empty string. It relies entirely
 * on whatever configuration NLog's LogManager holds, since this class sets none. Messages pass
 * through SendToLog, which maps each level to the matching NLog call. Dispose does nothing, and
 * LogFolder is only stored.
 */
using System;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Loggers
{
    public class DefaultNLogger : Types.Interfaces.ILogger
    {
        private readonly NLog.Logger log;

        public DefaultNLogger()
        {
            log = NLog.LogManager.GetLogger("");

        }

        public void Dispose() {}

        public string LogFolder { get; set; }

        public void Log(string msg)
        {
            SendToLog(LoggerLevel.Info, msg);
        }

        public void Log(string format, params object[] args)
        {
            SendToLog(LoggerLevel.Info, string.Format(format, args));
        }

        public void Log(LoggerLevel level, string msg)
        {
            SendToLog(level, msg);
        }

        /// <summary>
        /// The category argument is ignored.
        /// </summary>
        public void Log(LoggerLevel level, string msg, string category)
        {
            SendToLog(level, msg);
        }

        public void Log(LoggerLevel level, string format, params object[] args)
        {
            SendToLog(level, string.Format(format, args));
        }

        public void Log(string msg, Exception exc)
        {
            // Unlike the other overloads, this one bypasses SendToLog and hands the exception to
            // NLog alongside the message.
            log.Error(msg, exc);
        }

        public void Log(Exception exc)
        {
            SendToLog(LoggerLevel.Error, exc);
        }
        
        private void SendToLog(LoggerLevel level, object msg)
        {
          
            switch (level)
            {
                // Config and Info both log at NLog Info; a level with no case here is discarded
                // without output.
                case LoggerLevel.Config:
                case LoggerLevel.Info:
                    log.Info(msg);
                    break;
                case LoggerLevel.Verbose:
                    log.Trace(msg);
                    break;
                case LoggerLevel.Debug:
                    log.Debug(msg);
                    break;
                case LoggerLevel.Warning:
                    log.Warn(msg);
                    break;
                case LoggerLevel.Error:
                    log.Error(msg);
                    break;
            }
        }
    }
}
