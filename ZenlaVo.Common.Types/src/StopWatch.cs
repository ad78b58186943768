/*
 * Returns Stopwatch objects only when the MonitorizeTime app setting parses as true; otherwise it
 * returns null, which callers must check for.
 */
using System;
using System.Configuration;
using System.Diagnostics;

namespace ZenlaVo.Common.Types {
    public static class StopWatch {
        private static readonly bool monitorizeTime;

        static StopWatch() {
            // The setting is read once. If it is missing or unparsable, timing stays off.
            try {
                string mediciontiempo = ConfigurationManager.AppSettings["MonitorizeTime"];
                if (mediciontiempo != null) {
                    monitorizeTime = Boolean.Parse(mediciontiempo);
                }
            } catch (Exception) {
            }
        }

        public static Stopwatch GetStopwatch() {
            return monitorizeTime ? new Stopwatch() : null;
        }

        public static Stopwatch StartNew() {
            return monitorizeTime ? Stopwatch.StartNew() : null;
        }
    }
}
