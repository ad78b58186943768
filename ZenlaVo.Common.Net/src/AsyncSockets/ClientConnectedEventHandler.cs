/*
 * Signature for handlers of IServer.ClientConnected, which receive the new client's channel.
 */
namespace ZenlaVo.Common.Net.AsyncSockets
{
    public delegate void ClientConnectedEventHandler(object sender, ClientConnectedEventArgs e); 
}
