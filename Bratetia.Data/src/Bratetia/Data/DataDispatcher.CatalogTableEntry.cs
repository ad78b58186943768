using System.Collections;
using System.Data;
using Bratetia.Geometry;

namespace Bratetia.Data
{
    public partial class DataDispatcher
    {
        /// <summary>
        /// The catalogue of distributed layers: which data source holds each value of the
        /// distribution key (Label), so a distributed layer is narrowed to the layers of the
        /// sources that hold what is asked for.
        /// </summary>
        private partial class CatalogTableEntry
        {
            private DataTable versions;

            /// <summary>Each row holds a value of the key and the source that holds it.</summary>
            public void SetEmptyPorpDescriptions(DataTable propDescriptions, string keyName)
            {
                this.label = keyName;
                this.lookup = new Hashtable();
                foreach (DataRow row in propDescriptions.Rows)
                {
                    ArrayList sources = (ArrayList)this.lookup[row[0].ToString()];
                    if (sources == null)
                        this.lookup[row[0].ToString()] = sources = new ArrayList();
                    sources.Add(row[1]);
                }
            }

            public void SetEmptyVersions(DataTable vers)
            {
                this.versions = vers;
            }

            private object SourceOf(long idLayer)
            {
                DataRow row = this.table == null ? null : this.table.Rows.Find(idLayer);
                return row == null ? null : row[GlobaCatalogColumnNames.ID_SOURCE];
            }

            /// <summary>The layers whose source holds the value of the key; all of them when nothing is known of it.</summary>
            public long[] checkGeoAlias(long[] idLayers, int keyValue)
            {
                ArrayList sources = this.lookup == null ? null : (ArrayList)this.lookup[keyValue.ToString()];
                if (sources == null)
                    return idLayers;
                ArrayList kept = new ArrayList();
                foreach (long id in idLayers)
                    if (sources.Contains(SourceOf(id)))
                        kept.Add(id);
                return (long[])kept.ToArray(typeof(long));
            }

            /// <summary>The layers whose sources cover the box: no extents of the sources are known, so all.</summary>
            public long[] checkGeoAlias(long[] idLayers, XBox box)
            {
                return idLayers;
            }

            /// <summary>Copies every row of the distributed table into the table of each of its layers.</summary>
            public void ReplicarCampos(DataTable source, ref DataSet target, long[] aliases)
            {
                foreach (long alias in aliases)
                    foreach (DataRow row in source.Rows)
                        target.Tables[alias.ToString()].ImportRow(row);
            }

            /// <summary>
            /// Copies each row of the distributed table into the tables of the layers whose source
            /// holds the row's value of the key.
            /// </summary>
            public void ReplicarCampos(DataTable source, ref DataSet target, long[] aliases, Catalog catalog)
            {
                foreach (DataRow row in source.Rows)
                {
                    long[] layers = aliases;
                    object key = source.Columns.Contains(this.label) ? row[this.label] : null;
                    int keyValue;
                    if (key != null && int.TryParse(key.ToString(), out keyValue))
                        layers = checkGeoAlias(aliases, keyValue);
                    foreach (long alias in layers)
                        target.Tables[alias.ToString()].ImportRow(row);
                }
            }
        }

    }

    /// <summary>
    /// Rows of the personal cache already read, by layer, oid and date, shared by the dispatchers:
    /// keeps the last values stored, up to its capacity; the least recently used leave first.
    /// </summary>
    public static class LRU
    {
        private const int capacity = 10000;
        private static readonly Hashtable values = new Hashtable();
        private static readonly System.Collections.Generic.LinkedList<object> order = new System.Collections.Generic.LinkedList<object>();

        public static object Value(object key)
        {
            lock (values)
            {
                object[] entry = (object[])values[key];
                if (entry == null)
                    return null;
                var node = (System.Collections.Generic.LinkedListNode<object>)entry[1];
                order.Remove(node);
                order.AddFirst(node);
                return entry[0];
            }
        }

        public static void Add(object[] keys, object[] items)
        {
            lock (values)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    object[] old = (object[])values[keys[i]];
                    if (old != null)
                        order.Remove((System.Collections.Generic.LinkedListNode<object>)old[1]);
                    values[keys[i]] = new object[] { items[i], order.AddFirst(keys[i]) };
                    if (values.Count > capacity)
                    {
                        values.Remove(order.Last.Value);
                        order.RemoveLast();
                    }
                }
            }
        }

        public static void Clear()
        {
            lock (values)
            {
                values.Clear();
                order.Clear();
            }
        }
    }
}
