namespace Bratetia.Data
{
    /// <summary>The result of checking one data server: whether it answered, and the message.</summary>
    public class DataSourceStatus
    {
        public readonly ProxyServer Server;
        public readonly bool Ok;
        public readonly string Message;

        public DataSourceStatus(ProxyServer server, bool ok, string message)
        {
            Server = server;
            Ok = ok;
            Message = message;
        }
    }
}
