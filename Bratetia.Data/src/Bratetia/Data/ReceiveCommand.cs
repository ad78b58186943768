/*
 * Parses a whole server answer up front. The constructor skips the header, picks a plain or
 * Deflate body from its compression byte, and loads every key and value into a dictionary. The
 * typed Read methods then only look values up there, and Close ends the response stream. Header
 * layout, flags, keys and value encoding mirror SendCommand, so the two classes must change
 * together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace Bratetia.Data
{
    /// <summary>
    /// Reads an answer of the ASPX server, written as SendCommand writes a request: the header,
    /// then the values under their keys. Each Read returns the value sent under its key.
    /// </summary>
    internal class ReceiveCommand
    {
        /// <summary>
        /// This is the stream as given, kept so that Close can end it. The Deflate wrapper is not
        /// kept.
        /// </summary>
        private readonly Stream stream;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ReceiveCommand(Stream stream, short version)
        {
            this.stream = stream;
            BinaryReader headReader = new BinaryReader(stream);
            // The method name, the command count and, after the compression byte, the version are
            // read only to move past them, in the order SendCommand wrote them.
            headReader.ReadString();
            headReader.ReadInt32();
            byte compression = headReader.ReadByte();
            headReader.ReadInt16();
            // The Deflate wrapper is built to leave the response stream open when it is disposed;
            // Close ends that stream itself.
            Stream body = compression == (byte)AccesoASPX.AspxCompressionType.Compress ? new DeflateStream(stream, CompressionMode.Decompress, true) : stream;
            BinaryReader reader = new BinaryReader(body);
            BinaryFormatter formatter = new BinaryFormatter();
            // Each entry starts with a true flag and its key. The false flag that
            // SendCommand.Close writes ends the loop, so a stream cut short throws here rather
            // than in a Read method.
            while (reader.ReadBoolean())
            {
                string key = reader.ReadString();
                // A key sent twice keeps its last value.
                values[key] = formatter.Deserialize(body);
            }
        }

        private object Value(string key)
        {
            object value;
            if (!values.TryGetValue(key, out value))
                throw new Exception(string.Format(Bratetia.Globalization.Translator.T("La respuesta del servidor no contiene {0}"), key));
            // SendCommand sends null as DBNull, so it comes back as null here. The Convert readers
            // then give 0 or false for it, while the cast readers give null.
            return value is DBNull ? null : value;
        }

        public DataSet ReadDataSet(string key)
        {
            return (DataSet)Value(key);
        }

        /// <summary>Hands each row of every table of the answer to the callback, and returns the answer.</summary>
        public DataSet ReadDataSet(string key, DataCallBack callBack, object parameters)
        {
            DataSet ds = ReadDataSet(key);
            if (ds != null && callBack != null)
                foreach (DataTable table in ds.Tables)
                    foreach (DataRow row in table.Rows)
                        callBack(parameters, row);
            return ds;
        }

        public bool ReadBoolean(string key) { return Convert.ToBoolean(Value(key)); }
        public int ReadInt(string key) { return Convert.ToInt32(Value(key)); }
        public long ReadLong(string key) { return Convert.ToInt64(Value(key)); }
        /// <summary>
        /// A value of another type is not converted: the cast throws InvalidCastException.
        /// </summary>
        public string ReadString(string key) { return (string)Value(key); }
        public int[] ReadIntArray(string key) { return (int[])Value(key); }
        public long[] ReadLongArray(string key) { return (long[])Value(key); }

        public void Close()
        {
            stream.Close();
        }
    }
}
