/*
 * Keeps a growing sequence of serializable items in a temporary file instead of memory, writing
 * each through its own ToBinaryStream and reading it back through FromBinaryStream. One FileStream
 * is shared by appending and enumeration: Add seeks to the end before every write, and each Items
 * call rewinds to the start, so the stream position depends on whichever ran last. Records carry
 * no framing, so the enumerator stops by the item count kept here. Dispose closes the stream and
 * deletes the file, and the finalizer runs it only if that has not already happened.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Bratetia.Geometry
{
    public class DataBagStoredAtFile<T>: IDisposable where T : IWritableToStream<T>, new()
    {
        #region fields
        /// <summary>
        /// Number of items written, incremented only after the write and flush have returned; each
        /// enumerator receives it as its stop count.
        /// </summary>
        int _Count;
        /// <summary>
        /// Latest enumerator handed out by Items; Dispose only clears this reference.
        /// </summary>
        ItemsEnum<T> _enum = null;
        /// <summary>
        /// Full path of the temp file; Dispose sets it to null after deleting, which is also how
        /// the finalizer tells that disposal already ran.
        /// </summary>
        string name;
        FileStream fs;
        T defaultObject;
        /// <summary>
        /// Created on the first Add and reused, so every write goes through one writer on the
        /// shared stream.
        /// </summary>
        BinaryWriter _bw = null;
        #endregion

        #region constructors
        public DataBagStoredAtFile()
        {
            string tmpPath = System.IO.Path.GetTempPath(); 
            // A new GUID for each bag gives each instance its own file name; FileMode.Create
            // truncates any existing file with that name.
            name = String.Format("{0}{1}.tmp", tmpPath, Guid.NewGuid().ToString());
            fs = new FileStream(name, System.IO.FileMode.Create);
            defaultObject = new T();
        }
        #endregion
        #region properties
        public int Count
        {
            get
            {
                return _Count;
            }
        }
        #endregion
        #region methods
        /// <summary>
        /// Appends the item at the end of the file.
        /// </summary>
        public void Add(T item)
        {
            if (_bw == null)
                _bw = new BinaryWriter(fs);
            // Enumeration leaves the shared stream somewhere among earlier records, so without
            // this seek a new item would overwrite them.
            fs.Seek(0, SeekOrigin.End);
            item.ToBinaryStream(_bw);
            // Flushing moves the buffered bytes into the FileStream before any reader rewinds and
            // reads them.
            _bw.Flush();
            _Count++;
        }

        /// <summary>
        /// Enumerates the stored items from the start of the file.
        /// </summary>
        public ItemsEnum<T> Items
        {
            get
            {
                // Each access builds a new enumerator over the items counted so far and rewinds
                // the shared stream.
                _enum = new ItemsEnum<T>(fs, _Count);
                return _enum;
            }
        }
        #endregion
        #region Destructor
        ~DataBagStoredAtFile()
        {
            if (this.name != null)
                Dispose();
        }

        #endregion

        #region items enumerator

        /// <summary>
        /// Serves as both the enumerable and its own enumerator, so one foreach consumes it and a
        /// second pass needs Reset or a new Items call. MoveNext only counts, and the reading
        /// happens in Current.
        /// </summary>
        public class ItemsEnum<W>: System.Collections.Generic.IEnumerable<W>, System.Collections.IEnumerable, System.Collections.Generic.IEnumerator<W>, System.Collections.IEnumerator, IDisposable where W : IWritableToStream<W>, new()
        {
            internal int position = -1;
            int _ItemCount;
            FileStream fs;

            W defaultObject;
            BinaryReader br = null;

            internal bool disposed = false;

            internal ItemsEnum(FileStream _fs, int _count)
            {
                fs = _fs;
                fs.Seek(0, SeekOrigin.Begin);//Vuelta al principio del fichero
                br = new BinaryReader(_fs);
                _ItemCount = _count;
                defaultObject = new W();
            }

            #region IEnumerator<GType> Members

            W System.Collections.Generic.IEnumerator<W>.Current
            {
                get
                {
                    // Each read of Current deserializes the next record from the current stream
                    // position, so it must be read exactly once per successful MoveNext to keep
                    // items in step with the count.
                    return defaultObject.FromBinaryStream(br);
                }
            }

            #endregion

            #region IEnumerator Members

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return defaultObject.FromBinaryStream(br);
                }
            }

            bool System.Collections.IEnumerator.MoveNext()
            {
                // The first move rewinds again, in case an Add moved the shared stream to the end
                // after this enumerator was built.
                if (this.position == -1)
                {
                    long posi = fs.Seek(0, SeekOrigin.Begin);
                    br = new BinaryReader(fs);
                }
                this.position++;
                // With a count of 3, MoveNext returns true for positions 0, 1 and 2 and false on
                // the fourth call.
                if (this.position < this._ItemCount)
                    return true;
                else return false;
            }


            System.Collections.Generic.IEnumerator<W> System.Collections.Generic.IEnumerable<W>.GetEnumerator()
            {
                return this;
            }

            void System.Collections.IEnumerator.Reset()
            {
                position = -1;
                fs.Seek(0, System.IO.SeekOrigin.Begin);
                br = new BinaryReader(fs);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this;
            }

            #endregion
            #region Dispose
            /// <summary>
            /// Drops references only; the FileStream belongs to the bag and stays open until the
            /// bag is disposed.
            /// </summary>
            void IDisposable.Dispose()
            {

                br = null;
                fs = null;
                defaultObject = default(W);

                this.disposed = true;
            }
            #endregion
        }

        #endregion
        #region IDisposable Members
        public void Dispose()
        {
            if (this._enum != null)
            {
                this._enum = null;
            }

            // Closing first releases the file handle before the delete.
            if (this.fs != null)
                this.fs.Close();
            if (this.name != null)
            {
                if (File.Exists(name))
                    File.Delete(name);

                // Clearing the name makes later calls, including the finalizer's, skip the delete.
                this.name = null;
            }
        }
        #endregion
    }
}
