/*
 * Multimap on KeySet: a missing key reads as null, so Add creates that key's list on first use.
 */
using System.Collections.Generic;

namespace ZenlaVo.Common.Types {
    public class KeyList<TKey, TValue> : KeySet<TKey, List<TValue>> {
        public KeyList(IEqualityComparer<TKey> comparer)
            : base(comparer) {
        }

        public void Add(TKey key, TValue value) {
            List<TValue> values = this[key];
            if (values == null) {
                this[key] = values = new List<TValue>();
            }
            values.Add(value);
        }

        public void Add(TKey key) {
            // Ensures the key exists while keeping any list already stored for it.
            if (this[key] == null) {
                this[key] = new List<TValue>();
            }
        }
    }
}
