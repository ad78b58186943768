/*
 * Routes exceptions to an optional logger and an optional IExceptionHandler, both stored by
 * Initialize. Every HandleException overload ends in the four-argument form. That form drops
 * SilentException, logs everything else, and then, only if a handler is set, passes it the
 * caption, the type name, the target method, a flattened message and a combined stack trace.
 * GetMessage and GetTrace build those two strings and can also be called on their own. Before
 * Initialize runs, exceptions are neither logged nor shown.
 */
using System;
using System.Reflection;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types {
    public static class ExceptionHandler {
        private static string MSG_ApplicationError;

        static ExceptionHandler() {
            MSG_ApplicationError = "Error en la aplicación";
            Helpers.TranslateMessages(typeof(ExceptionHandler));
        }

        #region Logger

        public static ILogger Logger { get; private set; }

        #endregion //Logger

        #region IExceptionHandler

        public static IExceptionHandler Handler { get; private set; }

        #endregion //IExceptionHandler

        #region Initialize

        public static void Initialize(IExceptionHandler exceptionHandler, ILogger appLogger) {
            Handler = exceptionHandler;
            Logger = appLogger;
        }

        #endregion //Initialize

        #region HandleException & LogException

        public static void HandleException(Exception exc) {
            HandleException(string.Empty, exc);
        }

        public static void HandleException(string prefix, Exception exc) {
            HandleException(prefix, exc, MSG_ApplicationError);
        }

        public static void HandleException(Exception exc, string caption) {
            HandleException(string.Empty, exc, caption);
        }

        public static void HandleException(string prefix, Exception exc, string caption) {
            // This check comes first, so a SilentException reaches neither the log nor the
            // handler.
            if (exc is SilentException) {
                return;
            }

            // Logging happens before the Handler check, so exceptions are still logged when only a
            // logger was supplied.
            LogException(exc);

            if (Handler == null) {
                return;
            }

            // TargetSite may be null, so an empty string stands in and the ToString call below
            // cannot fail.
            object target = exc.TargetSite;
            if (target == null) {
                target = string.Empty;
            }

            Handler.HandleException(caption, exc, exc.GetType().ToString(), target.ToString(), GetMessage(prefix, exc), GetTrace(exc));
        }

        public static void LogException(Exception exc) {
            if (Logger != null) {
                Logger.Log(exc);
            }
        }

        #endregion //HandleException & LogException

        #region GetMessage & GetTrace

        public static string GetMessage(Exception exc) {
            return GetMessage(string.Empty, exc);
        }

        /// <summary>
        /// Example: prefix "Load", with message A wrapping B wrapping C, gives the lines "Load:",
        /// "A", "1) B" and "2) C". The final Replace joins them with \r\n. A null or empty prefix
        /// adds no header line.
        /// </summary>
        public static string GetMessage(string prefix, Exception exc) {
            string message = string.Empty;
            if (!string.IsNullOrEmpty(prefix)) {
                message += prefix + ":\n";
            }

            Int32 counter = 1;
            message += exc.Message;

            while (exc.InnerException != null) {
                exc = exc.InnerException;
                message += "\n" + counter + ") " + exc.Message;
                counter++;
            }

            return message.Replace("\n", "\r\n");
        }

        public static string GetTrace(Exception exc) {
            string trace = exc.StackTrace ?? string.Empty;
            if (exc.InnerException != null) {
                // Only for these two types is the first inner exception's trace placed before the
                // outer one. Deeper inner exceptions and all other types contribute only the outer
                // trace.
                if (exc is TargetInvocationException || exc is InvalidOperationException) {
                    return exc.InnerException.StackTrace + "\r\n" + trace;
                }
            }

            return trace;
        }

        #endregion //GetMessage & GetTrace
    }
}
