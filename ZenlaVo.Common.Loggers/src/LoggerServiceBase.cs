/*
 * Abstract base for the NSpring-backed loggers: it declares every ILogger member abstract except
 * LogFolder, and it supplies the level translation that subclasses apply before writing.
 */
using System;
using ZenlaVo.Common.Types.Interfaces;
using NSpringLevel = NSpring.Logging.Level;

namespace ZenlaVo.Common.Loggers
{
    public abstract class LoggerServiceBase : ILogger
    {
        #region Abstract methods

        public abstract void Dispose();

        public abstract void Log(string msg);

        public abstract void Log(string format, params object[] args);

        public abstract void Log(LoggerLevel level, string msg);

        public abstract void Log(LoggerLevel level, string format, params object[] args);

        public abstract void Log(string msg, Exception exc);

        public abstract void Log(Exception exc);

        #endregion

        /// <summary>
        /// Maps the interface's levels one-to-one onto NSpring levels, except that Error becomes
        /// NSpring's Exception level; any value not listed, such as one cast from an unknown
        /// integer, yields None.
        /// </summary>
        protected static NSpringLevel Convert(LoggerLevel loggerLevel)
        {
            switch (loggerLevel)
            {                
                case LoggerLevel.Debug: 
                    return NSpringLevel.Debug;
                case LoggerLevel.Verbose:
                    return NSpringLevel.Verbose;
                case LoggerLevel.Config:
                    return NSpringLevel.Config;
                case LoggerLevel.Info:
                    return NSpringLevel.Info;
                case LoggerLevel.Warning:
                    return NSpringLevel.Warning;
                case LoggerLevel.Error:
                    return NSpringLevel.Exception;
                default:
                    return NSpringLevel.None;
            }
        }

        /// <summary>
        /// Shared by subclasses: AppLoggerService assigns it when opening, and StdLoggerService
        /// fills it with the base directory if it is empty.
        /// </summary>
        public string LogFolder { get; set; }
    }
}
