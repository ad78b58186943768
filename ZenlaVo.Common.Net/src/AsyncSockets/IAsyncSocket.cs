/*
 * Contract for a closable socket wrapper that exposes its Socket and turns completed accepts into
 * new wrappers.
 */
using System;
using System.Net.Sockets;

namespace ZenlaVo.Common.Net.AsyncSockets
{
    public interface IAsyncSocket : IDisposable
    {
        void Close();
        IAsyncSocket EndAccept(IAsyncResult asyncResult);
        Socket Socket { get; }
    }
}
