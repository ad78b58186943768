/*
 * A disposable logger with a settable LogFolder and overloads for plain text, format strings, a
 * level tag and exceptions.
 */
using System;

namespace ZenlaVo.Common.Types.Interfaces
{
    public enum LoggerLevel
    {
        /// <summary>
        /// Levels rise from Debug at 0 to Error at 5, so a threshold can be compared numerically.
        /// </summary>
        Debug = 0,
        Verbose = 1,
        Config = 2,
        Info = 3,
        Warning = 4,
        Error = 5,
    }

    public interface ILogger : IDisposable
    {
        string LogFolder { get; set; }
        void Log(string msg);
        void Log(string format, params object[] args);
        void Log(LoggerLevel level, string msg);
        void Log(LoggerLevel level, string format, params object[] args);
        void Log(string msg, Exception exc);
        void Log(Exception exc);
    }
}
