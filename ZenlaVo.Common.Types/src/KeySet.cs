using System.Collections.Generic;

namespace ZenlaVo.Common.Types {
    /// <summary>
    /// Una estructura de datos similar al Dictionary, pero cuyo acceso por
    /// clave con ninguna clave no lanza ninguna excepción, sino que devuelve null.
    /// En otras palabras, los indices [] son "safe"
    /// </summary>
    public class KeySet<TKey, TValue> {
        /// <summary>
        /// Reads of a missing key give default(TValue) instead of throwing.
        /// </summary>
        readonly Dictionary<TKey, TValue> dic;

        public KeySet() {
            this.dic = new Dictionary<TKey, TValue>();
        }

        public KeySet(IEqualityComparer<TKey> comparer) {
            this.dic = new Dictionary<TKey, TValue>(comparer);
        }

        public void Add(TKey key, TValue value) {
            dic.Add(key, value);
        }

        /// <summary>
        /// The setter adds or overwrites; only Add throws on a duplicate key. As with Dictionary,
        /// keys must not be null.
        /// </summary>
        public TValue this[TKey key] {
            get {
                TValue value;
                if (dic.TryGetValue(key, out value)) {
                    return value;
                }

                return default(TValue);
            }
            set { dic[key] = value; }
        }

        public bool ContainsKey(TKey key) {
            return dic.ContainsKey(key);
        }

        public bool Remove(TKey key) {
            return dic.Remove(key);
        }

        /// <summary>
        /// Keys and Values are live views of the dictionary, not snapshots.
        /// </summary>
        public ICollection<TKey> Keys {
            get { return dic.Keys; }
        }

        public ICollection<TValue> Values {
            get { return dic.Values; }
        }

        /// <summary>
        /// foreach works through this public method even though the class implements no enumerable
        /// interface.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
            return dic.GetEnumerator();
        }

        public void Clear() {
            dic.Clear();
        }

        public int Count {
            get {
                return dic.Count;
            }
        }
    }
}
