/*
 * Event data that carries one complete message, without its end marker, to DataReceived handlers.
 */
using System;

namespace ZenlaVo.Common.Net.AsyncSockets
{
    public class DataReceivedEventArgs : EventArgs
    {
        public string Data { get; private set; }

        public DataReceivedEventArgs(string response)
        {
            this.Data = response;
        }
    }
}
