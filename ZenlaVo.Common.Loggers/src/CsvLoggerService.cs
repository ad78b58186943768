/*
 * A StdLoggerService whose file ends in .csv and whose lines hold only the message.
 */
namespace ZenlaVo.Common.Loggers
{
    public class CsvLoggerService : StdLoggerService
    {
        public CsvLoggerService()
        {
            FileSuffix = ".csv";
            OutputPattern = "{message}";
        }
    }
}
