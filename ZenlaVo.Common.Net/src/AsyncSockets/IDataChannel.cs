/*
 * Contract for a message channel: send text, start receiving, observe DataReceived, read its Id
 * and close it.
 */
using System;

namespace ZenlaVo.Common.Net.AsyncSockets
{
    public interface IDataChannel : IDisposable
    {
        void Close();
        bool Connected { get; }
        event DataReceivedEventHandler DataReceived;
        int Id { get; }
        void Send(string message);
        void WaitForData();
    }
}
