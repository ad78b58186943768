using System;
using System.Data;

namespace Internals
{
    internal partial class SecondaryRequestPump
    {
        /// <summary>Queues each extracted row.</summary>
        private void OnData(object parameters, DataRow row)
        {
            lock (this.syncRoot)
            {
                this.queue.Enqueue(row.ItemArray);
                this.hwn.Set();
            }
        }

        /// <summary>The extraction has ended: the reader stops waiting once the queue is empty.</summary>
        private void OnData(IAsyncResult result)
        {
            try
            {
                this.extractionHandler.EndInvoke(result);
            }
            finally
            {
                lock (this.syncRoot)
                {
                    this.running = false;
                    this.hwn.Set();
                }
            }
        }
    }
}
