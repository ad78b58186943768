using System.Collections.Generic;

namespace ZenlaVo.Common.Types {
    /// <summary>
    /// Una estructura de datos similar al Dictionary, pero cuyo acceso por
    /// clave con ninguna clave no lanza ninguna excepción, sino que devuelve null.
    /// En otras palabras, los indices [] son "safe"
    /// </summary>
    public class Key2Set<TKey1, TKey2, TValue> {
        readonly KeySet<TKey1, KeySet<TKey2, TValue>> dic1;

        public Key2Set() {
            this.dic1 = new KeySet<TKey1, KeySet<TKey2, TValue>>();
        }

        /// <summary>
        /// The inner set for key1 is created on first use. Adding an existing pair throws, while
        /// the indexer setter overwrites.
        /// </summary>
        public void Add(TKey1 key1, TKey2 key2, TValue value) {
            KeySet<TKey2, TValue> dic2 = dic1[key1];
            if (dic2 == null) {
                dic1[key1] = dic2 = new KeySet<TKey2, TValue>();
            }
            dic2.Add(key2, value);
        }

        /// <summary>
        /// Removes key1 together with all of its key2 entries.
        /// </summary>
        public bool Remove(TKey1 key) {
            return dic1.Remove(key);
        }

        /// <summary>
        /// A missing key1 or key2 gives default(TValue), so a stored default looks the same as a
        /// missing entry.
        /// </summary>
        public TValue this[TKey1 key1, TKey2 key2] {
            get {
                KeySet<TKey2, TValue> dic2 = dic1[key1];
                if (dic2 == null) {
                    return default(TValue);
                }

                return dic2[key2];
            }
            set {
                KeySet<TKey2, TValue> dic2 = dic1[key1];
                if (dic2 == null) {
                    dic1[key1] = dic2 = new KeySet<TKey2, TValue>();
                }

                dic2[key2] = value;
            }
        }
    }
}
