/*
 * Checks that the standard logger writes a formatted warning line to a per-day file in its log
 * folder. The temporary folder is deleted afterwards.
 */
using System;
using System.IO;
using Xunit;
using ZenlaVo.Common.Loggers;
using ZenlaVo.Common.Types.Interfaces;

namespace Tests.Loggers
{
    public class StdLoggerServiceTests
    {
        [Fact]
        public void LoggedLineIsWrittenToTheDatedFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            try
            {
                var logger = new StdLoggerService { LogFolder = dir };
                logger.Log(LoggerLevel.Warning, "Capa {0} sin SRID", "rios");
                // The logger is disposed before the file is read.
                logger.Dispose();

                // The quoted parts are literal, so the name is LOG_, then year_month_day, then
                // .txt.
                string file = Path.Combine(dir, DateTime.Now.ToString("'LOG_'yyyy_MM_dd'.txt'"));
                string line = File.ReadAllText(file).TrimEnd();
                Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd") + "\t", line);
                // The line is tab-separated: it starts with the date, and ends with the [W] level
                // tag and the message with its argument filled in.
                Assert.EndsWith("\t[W]\tCapa rios sin SRID", line);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
