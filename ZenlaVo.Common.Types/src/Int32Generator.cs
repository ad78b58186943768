/*
 * Hands out counters per category starting at 1, kept in a lazily created static dictionary. Every
 * Generate and Reset call locks the same constant, so concurrent callers get distinct numbers
 * within a category.
 */
using System.Collections.Generic;

namespace ZenlaVo.Common.Types {
    public static class Int32Generator {
        private const string defaultCategory = "";

        private static Dictionary<string, int> dic;


        public static int Generate() {
            return Generate(defaultCategory);
        }

        public static int Generate(string category) {
            lock (defaultCategory) {
                if (dic == null) {
                    dic = new Dictionary<string, int>();
                }

                int counter;
                if (!dic.TryGetValue(category, out counter)) {
                    counter = 0;
                }
                counter++;
                dic[category] = counter;
                return counter;
            }
        }

        public static void Reset() {
            Reset(defaultCategory);
        }

        public static void Reset(string category) {
            lock (defaultCategory) {
                // Only existing categories are reset, to 0, so the next Generate returns 1 again.
                // Unknown categories are ignored.
                if (dic != null && dic.ContainsKey(category)) {
                    dic[category] = 0;
                }
            }
        }
    }
}
