/*
 * Serves rows held in memory, or produced lazily by an enumerator, through the IDataReader
 * interface. Column names and types come from a DataTable that is used only for its structure.
 * Each Read advances the enumerator and hands the current list to the CustomDataRecord base, whose
 * typed getters then read it. Before the first Read the base holds no row, so getters throw. Once
 * the reader is closed or disposed, CheckDisposed makes every checked member throw. Close and
 * Dispose share one path that disposes the enumerator and raises Disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Internals;
using Bratetia.Data.Server.AccesoCache;

namespace Bratetia.Data
{
    /// <summary>
    /// Lector de datos que recorre una secuencia de filas en memoria
    /// </summary>
    public class CustomDataReader : CustomDataRecord, IDataReader
    {
        #region Propiedades

        private IEnumerator<IList> rowEnumerator;
        private bool closed;
        private DataTable schemaTable;

        #endregion

        #region Constructores

        /// <summary>
        /// The base gets a null row, so field access fails until a Read succeeds; for an iterator
        /// source, no row-producing code runs until the first Read.
        /// </summary>
        public CustomDataReader(IEnumerable<IList> rows, DataTable structure) : base(null, structure)
        {
            rowEnumerator = rows.GetEnumerator();
            schemaTable = null;
        }

        public CustomDataReader(IEnumerable<DataRow> rows, DataTable structure) : this(new DataRowAdapter(rows).GetRows(), structure)
        {
        }

        #endregion

        #region Eventos

        public event EventHandler Disposed;

        #endregion

        #region Métodos

        public void Close()
        {
            Dispose();
            closed = true;
        }

        public int Depth
        {
            get
            {
                CheckDisposed();
                return 0;
            }
        }

        /// <summary>
        /// Built on the first call by opening a reader over the structure table and taking its
        /// schema; later calls return the cached table.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            if (schemaTable == null)
            {
                schemaTable = tableStructure.CreateDataReader().GetSchemaTable();
            }
            return schemaTable;
        }

        public bool IsClosed
        {
            get { return closed; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool NextResult()
        {
            CheckState();
            return false;
        }

        public bool Read()
        {
            CheckDisposed();
            // When MoveNext returns false, ItemArray keeps the last row, so getters still return
            // that row after the end is reached.
            bool read = rowEnumerator.MoveNext();
            if (read)
            {
                ItemArray = rowEnumerator.Current;
            }
            return read;
        }

        public int RecordsAffected
        {
            get { return -1; }
        }

        public void Dispose()
        {
            Dispose(true);
            closed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The body runs at most once: Dispose sets closed after this returns, so later calls stop
        /// at the IsClosed check and neither dispose the enumerator nor raise Disposed again.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (IsClosed)
            {
                return;
            }
            if (disposing)
            {
                rowEnumerator.Dispose();
            }
            OnDisposed();
        }

        private void OnDisposed()
        {
            EventHandler handler = Disposed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void CheckDisposed()
        {
            if (IsClosed)
            {
                throw new Exception(EmbeddedDataLoader.GetString(72935));
            }
        }

        #endregion

        /// <summary>
        /// Turns a DataRow sequence into item arrays lazily, reading each row only when the
        /// enumerator reaches it.
        /// </summary>
        private class DataRowAdapter
        {
            private IEnumerable<DataRow> rows;

            internal DataRowAdapter(IEnumerable<DataRow> rows)
            {
                this.rows = rows;
            }

            internal IEnumerable<IList> GetRows()
            {
                foreach (DataRow row in rows)
                {
                    yield return row.ItemArray;
                }
            }
        }
    }
}
