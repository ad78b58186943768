/*
 * Exposes one row, held as an IList of values, through IDataRecord, with column names, count and
 * types taken from a DataTable used only for its structure. The typed getters share one pattern:
 * CheckState (the disposal hook, then a row must be present), CheckIndex, then a Convert call on
 * the stored value, so they convert values rather than require the exact type. FieldCount comes
 * from the structure, not from the row, so the row's values are expected to line up column for
 * column. Subclasses swap the row through ItemArray and override CheckDisposed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using Internals;

namespace Bratetia.Data.Server.AccesoCache
{
    /// <summary>
    /// Registro de datos construido sobre una lista de valores y la estructura de una tabla
    /// </summary>
    public class CustomDataRecord : IDataRecord
    {
        #region Propiedades

        /// <summary>
        /// Protected so subclasses can read the schema; only its Columns collection is used here.
        /// </summary>
        protected DataTable tableStructure;
        private IList itemArray;

        #endregion

        #region Constructores

        public CustomDataRecord(IList row, DataTable structure)
        {
            tableStructure = structure;
            itemArray = row;
        }

        #endregion

        #region Métodos

        /// <summary>
        /// The setter lets a reader move to another row without creating a new record; setting null
        /// makes checked members throw again.
        /// </summary>
        protected IList ItemArray
        {
            get { return itemArray; }
            set { itemArray = value; }
        }

        public int FieldCount
        {
            get { return tableStructure.Columns.Count; }
        }

        public bool GetBoolean(int i)
        {
            CheckState();
            CheckIndex(i);
            return Convert.ToBoolean(itemArray[i]);
        }

        public byte GetByte(int i)
        {
            CheckState();
            CheckIndex(i);
            return Convert.ToByte(itemArray[i]);
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            CheckState();
            CheckIndex(i);
            byte[] bytes;
            // A SqlBinary is unwrapped through its Value; any other value is cast to byte[], so
            // other types throw InvalidCastException.
            if (itemArray[i] is SqlBinary)
            {
                bytes = ((SqlBinary)itemArray[i]).Value;
            }
            else
            {
                bytes = (byte[])itemArray[i];
            }
            // With no buffer, the method returns the full length so the caller can size a buffer.
            if (buffer == null)
            {
                return bytes.Length;
            }
            // Copies at most length bytes starting at fieldOffset. With 10 bytes, fieldOffset 4
            // and length 8, count is min(8, 6) = 6, and bytes 4 to 9 land at buffer[bufferoffset]
            // onward.
            int count = Math.Min(length, Convert.ToInt32(bytes.Length - fieldOffset));
            for (int j = 0; j < count; j++)
            {
                buffer[j + bufferoffset] = bytes[j + fieldOffset];
            }
            return count;
        }

        public char GetChar(int i)
        {
            CheckState();
            CheckIndex(i);
            return Convert.ToChar(itemArray[i]);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            CheckState();
            CheckIndex(i);
            // Works on the value's string form, so any type can be read as characters; offsets
            // count characters of that string.
            string text = itemArray[i].ToString();
            if (buffer == null)
            {
                return text.Length;
            }
            int count = Math.Min(length, Convert.ToInt32(text.Length - fieldoffset));
            for (int j = 0; j < count; j++)
            {
                buffer[j + bufferoffset] = text[Convert.ToInt32(j + fieldoffset)];
            }
            return count;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public IDataReader GetData(int i)
        {
            throw new NotSupportedException();
        }

        public string GetDataTypeName(int i)
        {
            CheckState();
            CheckIndex(i);
            // Returns the name of the column's declared CLR type from the structure, for example
            // Int32, not a database type name.
            return GetFieldType(i).Name;
        }

        public DateTime GetDateTime(int i)
        {
            CheckState();
            CheckIndex(i);
            return Convert.ToDateTime(itemArray[i]);
        }

        public decimal GetDecimal(int i)
        {
            CheckState();
            CheckIndex(i);
            return Convert.ToDecimal(itemArray[i]);
        }

        public double GetDouble(int i)
        {
            CheckState();
            CheckIndex(i);
            return Convert.ToDouble(itemArray[i]);
        }

        public Type GetFieldType(int i)
        {
            CheckState();
            CheckIndex(i);
            return tableStructure.Columns[i].DataType;
        }

        public float GetFloat(int i)
        {
            CheckState();
            CheckIndex(i);
            return Convert.ToSingle(itemArray[i]);
        }

        public Guid GetGuid(int i)
        {
            CheckState();
            CheckIndex(i);
            object value = itemArray[i];
            // Accepts a Guid, a string in a Guid format, or a byte array, which the Guid
            // constructor requires to be 16 bytes long. Anything else throws InvalidCastException
            // with the value's type in the message.
            if (value is Guid)
            {
                return (Guid)value;
            }
            string text = value as string;
            if (text != null)
            {
                return new Guid(text);
            }
            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                return new Guid(bytes);
            }
            throw new InvalidCastException(string.Format(EmbeddedDataLoader.GetString(72673), value.GetType()));
        }

        public short GetInt16(int i)
        {
            CheckState();
            CheckIndex(i);
            return Convert.ToInt16(itemArray[i]);
        }

        public int GetInt32(int i)
        {
            CheckState();
            CheckIndex(i);
            return Convert.ToInt32(itemArray[i]);
        }

        public long GetInt64(int i)
        {
            CheckState();
            CheckIndex(i);
            return Convert.ToInt64(itemArray[i]);
        }

        public string GetName(int i)
        {
            // Only the disposal check runs, so names and ordinals are available before the first
            // row is read.
            CheckDisposed();
            return tableStructure.Columns[i].ColumnName;
        }

        public int GetOrdinal(string name)
        {
            CheckDisposed();
            // DataColumnCollection.IndexOf returns -1 for a name it does not contain.
            return tableStructure.Columns.IndexOf(name);
        }

        public string GetString(int i)
        {
            CheckState();
            CheckIndex(i);
            return Convert.ToString(itemArray[i]);
        }

        public object GetValue(int i)
        {
            CheckState();
            CheckIndex(i);
            return itemArray[i];
        }

        public int GetValues(object[] values)
        {
            CheckState();
            if (values == null)
            {
                throw new ArgumentNullException(EmbeddedDataLoader.GetString(72740));
            }
            // Copies the smaller of the array length and FieldCount: a 5-slot array against 3
            // columns fills 3 slots, returns 3 and leaves the other slots untouched.
            int count = values.Length > FieldCount ? FieldCount : values.Length;
            for (int i = 0; i < count; i++)
            {
                values[i] = this[i];
            }
            return count;
        }

        public bool IsDBNull(int i)
        {
            CheckState();
            CheckIndex(i);
            // Both null and DBNull.Value count as null.
            return itemArray[i] == null || itemArray[i] == DBNull.Value;
        }

        public object this[string name]
        {
            get
            {
                CheckState();
                // Finds the column's position by name in the structure and reads the row at that
                // position.
                return itemArray[tableStructure.Columns.IndexOf(name)];
            }
        }

        public object this[int i]
        {
            get
            {
                CheckState();
                CheckIndex(i);
                return itemArray[i];
            }
        }

        /// <summary>
        /// Empty here, so a plain record never reports itself as disposed; CustomDataReader
        /// overrides this to throw once it is closed.
        /// </summary>
        protected virtual void CheckDisposed()
        {
        }

        protected void CheckState()
        {
            CheckDisposed();
            if (itemArray == null)
            {
                throw new InvalidOperationException(EmbeddedDataLoader.GetString(72753));
            }
        }

        protected void CheckIndex(int i)
        {
            // Compares against FieldCount from the structure: with 3 columns, index 3 throws
            // IndexOutOfRangeException here.
            if (i >= FieldCount)
            {
                throw new IndexOutOfRangeException(EmbeddedDataLoader.GetString(72864));
            }
        }

        #endregion
    }
}
