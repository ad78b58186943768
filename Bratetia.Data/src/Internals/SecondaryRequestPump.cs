/*
 * Uses the same queue-and-event pattern as DataRequestPump, here driving a BoxExtractionHandler
 * that takes ids, column indexes and a start date. Only the key is kept in a field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Bratetia.Data;

namespace Internals
{
    internal partial class SecondaryRequestPump
    {
        #region Propiedades

        BoxExtractionHandler extractionHandler;
        AutoResetEvent hwn;
        Queue<object[]> queue;
        object syncRoot;
        bool running;
        string key;

        #endregion

        #region Constructores

        public SecondaryRequestPump(BoxExtractionHandler handler)
        {
            //Inicializamos propiedades
            this.extractionHandler = handler;
            this.hwn = new AutoResetEvent(false);
            this.queue = new Queue<object[]>();
            this.syncRoot = new object();
        }

        #endregion

        #region Métodos

        public IEnumerable<IList> GetRows(long[] ids, int[] columnIndexes, DateTime startDate, string key)
        {
            this.running = true;
            this.key = key;
            // Passes null in the slot where DataRequestPump passes the key, so the key lives only
            // in the field set above.
            this.extractionHandler.BeginInvoke(ids, columnIndexes, startDate, new DataCallBack(OnData), null, new AsyncCallback(OnData), null);
            // As in any iterator, this wait and the BeginInvoke above run only once enumeration
            // starts; the wait blocks until hwn is first signaled.
            this.hwn.WaitOne();
            while (this.running)
            {
                lock (this.syncRoot)
                {
                    yield return this.queue.Dequeue();
                    if (this.queue.Count == 0)
                    {
                        // The event is reset under the lock when the queue runs empty, so the next
                        // WaitOne blocks until it is signaled again.
                        this.hwn.Reset();
                    }
                }
                if (this.running)
                {
                    this.hwn.WaitOne();
                }
            }
            // After running turns false, the remaining rows are yielded without waiting or
            // locking.
            while (this.queue.Count > 0)
            {
                yield return this.queue.Dequeue();
            }
        }

        #endregion
    }
}
