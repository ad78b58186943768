/*
 * Turns an asynchronous extraction into a row sequence that the caller enumerates as rows arrive.
 * GetRows stores the table, column map and key in fields and starts the handler with BeginInvoke.
 * It then waits on an auto-reset event between rows and takes each row from a queue under
 * syncRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Bratetia.Data;

namespace Internals
{
    internal partial class DataRequestPump
    {
        #region Propiedades

        AttributesExtractionHandler extractionHandler;
        AutoResetEvent hwn;
        Queue<object[]> queue;
        object syncRoot;
        bool running;
        string key;
        DataTable table;
        Dictionary<string, string> columns;

        #endregion

        #region Constructores

        public DataRequestPump(AttributesExtractionHandler handler)
        {
            //Inicializamos propiedades
            this.extractionHandler = handler;
            this.hwn = new AutoResetEvent(false);
            this.queue = new Queue<object[]>();
            this.syncRoot = new object();
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Because this is an iterator, nothing here, BeginInvoke included, runs until the caller
        /// first calls MoveNext.
        /// </summary>
        public IEnumerable<IList> GetRows(long[] ids, string[] names, string[] types, DateTime startDate, DataTable sourceTable, Dictionary<string, string> sourceColumns, string key)
        {
            this.running = true;
            this.table = sourceTable;
            this.columns = sourceColumns;
            this.key = key;
            this.extractionHandler.BeginInvoke(ids, names, types, startDate, new DataCallBack(OnData), key, new AsyncCallback(OnData), null);
            // Blocks until hwn is signaled before touching the queue.
            this.hwn.WaitOne();
            while (this.running)
            {
                lock (this.syncRoot)
                {
                    // The yield sits inside the lock, so syncRoot stays held while the caller
                    // handles this row, until the caller asks for the next one.
                    yield return this.queue.Dequeue();
                    if (this.queue.Count == 0)
                    {
                        this.hwn.Reset();
                    }
                }
                if (this.running)
                {
                    this.hwn.WaitOne();
                }
            }
            // Once running is false, whatever is still queued is yielded without waiting on the
            // event.
            while (this.queue.Count > 0)
            {
                yield return this.queue.Dequeue();
            }
        }

        #endregion
    }
}
