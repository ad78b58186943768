using System;
using System.Collections.Generic;
using System.Data;

namespace Internals
{
    internal partial class DataRequestPump
    {
        /// <summary>
        /// Queues each extracted row, shaped as the requested structure when one was given: each
        /// source column goes to the column of its alias.
        /// </summary>
        private void OnData(object parameters, DataRow row)
        {
            object[] values;
            if (this.table == null)
            {
                values = row.ItemArray;
            }
            else
            {
                values = new object[this.table.Columns.Count];
                foreach (DataColumn column in this.table.Columns)
                {
                    string source = column.ColumnName;
                    if (this.columns != null)
                        foreach (KeyValuePair<string, string> pair in this.columns)
                            if (pair.Value == column.ColumnName)
                                source = pair.Key;
                    values[column.Ordinal] = row.Table.Columns.Contains(source) ? row[source] : DBNull.Value;
                }
            }
            lock (this.syncRoot)
            {
                this.queue.Enqueue(values);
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
