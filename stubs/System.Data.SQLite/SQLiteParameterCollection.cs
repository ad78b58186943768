// Stand-in for System.Data.SQLite's SQLiteParameterCollection: the parameters of a SQLiteCommand.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.SQLite
{
    /// <summary>
    /// Has no AddWithValue, unlike System.Data.SQLite's collection; parameters go in through
    /// Add(object).
    /// </summary>
    public sealed class SQLiteParameterCollection : DbParameterCollection
    {
        private readonly List<SQLiteParameter> list = new List<SQLiteParameter>();

        public override int Count { get { return list.Count; } }
        public override object SyncRoot { get { return ((ICollection)list).SyncRoot; } }

        public override int Add(object value)
        {
            list.Add((SQLiteParameter)value);
            return list.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
                Add(value);
        }

        public override void Clear()
        {
            list.Clear();
        }

        public override bool Contains(object value)
        {
            return list.Contains(value as SQLiteParameter);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)list).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        protected override DbParameter GetParameter(int index)
        {
            return list[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0)
                throw new IndexOutOfRangeException(parameterName);
            return list[i];
        }

        public override int IndexOf(object value)
        {
            return list.IndexOf(value as SQLiteParameter);
        }

        public override int IndexOf(string parameterName)
        {
            return list.FindIndex(p => string.Compare(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public override void Insert(int index, object value)
        {
            list.Insert(index, (SQLiteParameter)value);
        }

        public override void Remove(object value)
        {
            list.Remove((SQLiteParameter)value);
        }

        public override void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            RemoveAt(IndexOf(parameterName));
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            list[index] = (SQLiteParameter)value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            int i = IndexOf(parameterName);
            if (i < 0)
                Add(value);
            else
                list[i] = (SQLiteParameter)value;
        }
    }
}
