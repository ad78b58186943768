/*
 * Contract for opening a connection and returning the data channel for it.
 */
namespace ZenlaVo.Common.Net.AsyncSockets
{
    public interface IClient
    {
        IDataChannel Connect();
    }
}
