namespace Bratetia.Data
{
    /// <summary>The result of checking one data server: whether it answered, and the message.</summary>
    public class DataSourceStatus
    {
        public readonly ProxyServer DataSource;
        public readonly bool IsOk;
        public readonly string Description;

        public DataSourceStatus(ProxyServer server, bool ok, string message)
        {
            DataSource = server;
            IsOk = ok;
            Description = message;
        }
    }
}
