/*
 * Event data that hands the data channel of a newly connected client to ClientConnected handlers.
 */
using System;

namespace ZenlaVo.Common.Net.AsyncSockets
{
    public class ClientConnectedEventArgs : EventArgs
    {
        public IDataChannel DataChannel { get; private set; }

        public ClientConnectedEventArgs(IDataChannel dataChannel)
        {
            this.DataChannel = dataChannel;
        }
    }
}
