/*
 * Contract for a server that raises ClientConnected, offers Broadcast for a message, and closes.
 */
using System;

namespace ZenlaVo.Common.Net.AsyncSockets
{
    public interface IServer : IDisposable
    {
        void Broadcast(string message);
        void Close();
        event ClientConnectedEventHandler ClientConnected;
    }
}
