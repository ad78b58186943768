/*
 * Checks that the application log, once opened, writes timestamped lines to its file and ends with
 * a closing line. The file and the open flag are polled with `WaitFor` rather than read right
 * after each call, and the finally block closes the log and deletes the file whatever the outcome.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Bratetia;
using NSpring.Logging;
using Xunit;

namespace Tests.BratetiaTests
{
    public class AppInfoTests
    {
        /// <summary>
        /// Tries up to 100 times, 50 ms apart (about 5 s), then returns one last check of the
        /// condition.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void LogWritesTimedLinesToTheAppLogFileUntilClosed()
        {
            AppInfo.LogOpen();
            string path = AppInfo.LogFilePath();
            try
            {
                Assert.True(AppInfo.LogIsOpen);
                AppInfo.Log(Level.Warning, "Capa sin datos");
                Assert.True(WaitFor(() => File.Exists(path) && File.ReadAllText(path).Contains("Capa sin datos")));
                // Each line: date dd/mm/yyyy, time, two spaces, level letter in brackets ("W" for
                // Warning), two spaces, message; \r? accepts CRLF endings.
                Assert.Matches(new Regex(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d  \[W\]  Capa sin datos\r?$", RegexOptions.Multiline), File.ReadAllText(path));

                AppInfo.LogClose();
                Assert.True(WaitFor(() => !AppInfo.LogIsOpen));
                Assert.Contains("[I]  Log cerrado.", File.ReadAllText(path));
            }
            finally
            {
                AppInfo.LogClose();
                WaitFor(() => !AppInfo.LogIsOpen);
                File.Delete(path);
            }
        }
    }
}
