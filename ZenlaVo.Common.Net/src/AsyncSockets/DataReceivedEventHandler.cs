/*
 * Signature for DataChannel.DataReceived handlers, called once for each message.
 */
namespace ZenlaVo.Common.Net.AsyncSockets
{
    public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e); 
}
