/*
 * A typed list of WmtsImageProvider built on CollectionBase and exposed to the editing controls
 * through IEditableCollection, with a translated caption and a factory for new entries. Every
 * typed member casts to or forwards to the untyped List. A nested enumerator wraps
 * CollectionBase's own enumerator so that foreach gets typed items.
 */
namespace Bratetia.Image.WMTS
{
    public class WmtsImageProviderCollection : System.Collections.CollectionBase, Bratetia.SimpleControls.IEditableCollection
    {
        public WmtsImageProviderCollection()
        {
        }
        public WmtsImageProviderCollection(WmtsImageProviderCollection value)
        {
            this.AddRange(value);
        }
        public WmtsImageProviderCollection(WmtsImageProvider[] value)
        {
            this.AddRange(value);
        }
        [System.ComponentModel.BrowsableAttribute(false)]
        public string Caption
        {
            // Translates Metadata.StringTable.bp(7076) through Translator.T; Browsable(false)
            // hides the property from property grids.
            get
            {
                return Bratetia.Globalization.Translator.T(Metadata.StringTable.bp(7076));
            }
        }
        /// <summary>
        /// Expects sender to be an ImageConfiguration, otherwise the cast throws
        /// InvalidCastException. Returns one new provider whose configuration is set from that
        /// DataConfig, without adding it to this collection.
        /// </summary>
        public object[] SelectItems(object sender)
        {
            ImageConfiguration iconf = (ImageConfiguration)sender;
            WmtsImageProvider wmsProv = new WmtsImageProvider();
            wmsProv.configuration = iconf.DataConfig;
            return new object[] { wmsProv };
        }
        /// <summary>
        /// Casts the stored object back to WmtsImageProvider. An index outside 0 to Count - 1
        /// throws ArgumentOutOfRangeException, and setting null throws ArgumentNullException
        /// through CollectionBase's validation.
        /// </summary>
        public WmtsImageProvider this[int index]
        {
            get
            {
                return (WmtsImageProvider)List[index];
            }
            set
            {
                List[index] = value;
            }
        }
        public int Add(WmtsImageProvider value)
        {
            return List.Add(value);
        }
        /// <summary>
        /// Both AddRange overloads add the items one at a time in index order through Add; a null
        /// argument throws NullReferenceException.
        /// </summary>
        public void AddRange(WmtsImageProvider[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                this.Add(value[i]);
            }
        }
        public void AddRange(WmtsImageProviderCollection value)
        {
            for (int i = 0; i < value.Count; i++)
            {
                this.Add(value[i]);
            }
        }
        public bool Contains(WmtsImageProvider value)
        {
            return List.Contains(value);
        }
        public void CopyTo(WmtsImageProvider[] array, int index)
        {
            List.CopyTo(array, index);
        }
        public int IndexOf(WmtsImageProvider value)
        {
            return List.IndexOf(value);
        }
        public void Insert(int index, WmtsImageProvider value)
        {
            List.Insert(index, value);
        }
        /// <summary>
        /// Hides CollectionBase.GetEnumerator, so foreach on this type gets WmtsImageProvider items
        /// without casts.
        /// </summary>
        public WmtsImageProviderCollection.WmtsImageProviderEnumerator GetEnumerator()
        {
            return new WmtsImageProviderCollection.WmtsImageProviderEnumerator(this);
        }
        public void Remove(WmtsImageProvider value)
        {
            List.Remove(value);
        }
        public class WmtsImageProviderEnumerator : System.Collections.IEnumerator
        {
            private readonly System.Collections.IEnumerator baseEnumerator;
            private readonly System.Collections.IEnumerable temp;
            public WmtsImageProviderEnumerator(WmtsImageProviderCollection mappings)
            {
                this.temp = mappings;
                // The call goes through IEnumerable so it reaches CollectionBase's enumerator;
                // calling GetEnumerator on the collection type would pick the typed method above
                // and recurse without end. Changing the collection during enumeration makes the
                // next MoveNext throw InvalidOperationException.
                this.baseEnumerator = temp.GetEnumerator();
            }
            public WmtsImageProvider Current
            {
                get
                {
                    return (WmtsImageProvider)this.baseEnumerator.Current;
                }
            }
            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return this.baseEnumerator.Current;
                }
            }
            bool System.Collections.IEnumerator.MoveNext()
            {
                return this.baseEnumerator.MoveNext();
            }
            void System.Collections.IEnumerator.Reset()
            {
                this.baseEnumerator.Reset();
            }
            /// <summary>
            /// Does the same as the explicit MoveNext; both forward to the wrapped enumerator, so
            /// mixing them advances one shared position.
            /// </summary>
            public bool MoveNext()
            {
                return this.baseEnumerator.MoveNext();
            }
            public void Reset()
            {
                this.baseEnumerator.Reset();
            }
        }
    }
}
