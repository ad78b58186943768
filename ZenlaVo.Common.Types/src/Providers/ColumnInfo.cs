/*
 * Column schema description that sorts by Name through Helpers.Compare.
 */
using System;

namespace ZenlaVo.Common.Types.Providers {
    public class ColumnInfo : IComparable, IComparable<ColumnInfo> {
        public string Name { get; set; }
        public Type DataType { get; set; }
        public bool ReadOnly { get; set; }
        public bool AllowDBNull { get; set; }
        public int MaxLength { get; set; }
        public bool Unique { get; set; }
        public bool PrimaryKey { get; set; }
        public int Ordinal { get; set; }
        public bool AutoIncrement { get; set; }

        /// <summary>
        /// A null other throws on other.Name.
        /// </summary>
        public int CompareTo(ColumnInfo other) {
            return Helpers.Compare(Name, other.Name, true);
        }

        public override string ToString() {
            return Name + " " + DataType;
        }

        /// <summary>
        /// Puts this instance after null and after any object whose runtime type is not exactly the
        /// same, subclasses included. Objects of the same type fall through to the Name comparison.
        /// </summary>
        public int CompareTo(object obj) {
            if (obj == null) {
                return 1;
            }

            if (this == obj) {
                return 0;
            }

            if (obj.GetType() != GetType()) {
                return 1;
            }

            return CompareTo((ColumnInfo)obj);
        }
    }
}
