/*
 * Adapts a DataRow to IDictionary<string, object> so DbfWriter can write DataTable rows through
 * its dictionary-based path. Only ContainsKey and the indexer work, both keyed by column name and
 * acting on the wrapped row. Every other member throws NotSupportedException, so the wrapper can't
 * be enumerated, counted or handed to code that needs those members.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Bratetia.DataServer.Shape
{
    public class RowWrapper : IDictionary<string, object>
    {
        private DataRow dr;

    public RowWrapper(DataRow dr)
            : base()
        {
            this.dr = dr;
        }

        #region IDictionary<string,object> Members

        /// <summary>
        /// Add and Remove throw because the key set is the table's fixed columns.
        /// </summary>
        public void Add(string key, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks the table's columns, so the answer follows the schema, not whether the row holds
        /// a value.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return dr.Table.Columns.Contains(key);
        }

        public ICollection<string> Keys
        {
            get { throw new NotSupportedException(); }
        }

        public bool Remove(string key)
        {
            throw new NotSupportedException();
        }

        public bool TryGetValue(string key, out object value)
        {
            throw new NotSupportedException();
        }

        public ICollection<object> Values
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Reads and writes go straight to the row. A null cell comes back as DBNull.Value, which
        /// DbfWriter treats as empty, and an unknown column makes DataRow throw ArgumentException.
        /// </summary>
        public object this[string key]
        {
            get
            {
                return dr[key];
            }
            set
            {
                dr[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string,object>> Members

        public void Add(KeyValuePair<string, object> item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(KeyValuePair<string, object> item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsReadOnly
        {
            get { throw new NotSupportedException(); }
        }

        public bool Remove(KeyValuePair<string, object> item)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,object>> Members

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
