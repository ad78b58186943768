/*
 * Pairs a Guid with a 22-character text made from its bytes in Base64, with '/' and '+' swapped
 * for '_' and '-'. Each instance holds both forms, and the Guid and Value setters re-derive the
 * other form. Equality, hashing and == compare the Guid only. Implicit conversions let an instance
 * be used as a string or a Guid.
 */
using System;

namespace ZenlaVo.Common.Types {
    public class ShortGuid {
        public static readonly ShortGuid Empty = new ShortGuid(Guid.Empty);

        private Guid _guid;
        private String _value;


        #region Constructors

        /// <summary>
        /// Decoding happens at once, so a malformed value throws here rather than on later use.
        /// </summary>
        public ShortGuid(String value) {
            _value = value;
            _guid = Decode(value);
        }

        public ShortGuid(Guid guid) {
            _value = Encode(guid);
            _guid = guid;
        }

        #endregion //Constructors

        #region Properties

        // Gets/sets the actual Guid
        public Guid Guid {
            get {
                return _guid;
            }
            set {
                // Skips re-encoding when the Guid is unchanged.
                if (value != _guid) {
                    _guid = value;
                    _value = Encode(value);
                }
            }
        }

        // Gets/sets the short Guid (as a string)
        public String Value {
            get {
                return _value;
            }
            set {
                if (value != _value) {
                    _value = value;
                    _guid = Decode(value);
                }
            }
        }

        #endregion //Properties

        #region Methods

        public override String ToString() {
            return _value;
        }

        /// <summary>
        /// A string is converted through the implicit operator and decoded, so an invalid string
        /// throws instead of returning false.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is ShortGuid) {
                return _guid.Equals(((ShortGuid)obj)._guid);
            }
            if (obj is Guid) {
                return _guid.Equals((Guid)obj);
            }
            if (obj is String) {
                return _guid.Equals(((ShortGuid)(String)obj)._guid);
            }
            return false;
        }

        public override int GetHashCode() {
            return _guid.GetHashCode();
        }

        public static ShortGuid NewGuid() {
            return new ShortGuid(System.Guid.NewGuid());
        }

        public static String Encode(string value) {
            var guid = new System.Guid(value);
            return Encode(guid);
        }

        /// <summary>
        /// 16 bytes make 24 Base64 characters, the last two always "==" padding, which Substring
        /// drops to leave 22.
        /// </summary>
        public static String Encode(System.Guid guid) {
            string name = System.Convert.ToBase64String(guid.ToByteArray());
            name = name.Replace("/", "_");
            name = name.Replace("+", "-");
            return name.Substring(0, 22);
        }

        public static System.Guid Decode(string value) {
            value = value.Replace("_", "/");
            value = value.Replace("-", "+");
            // Restores the padding that Encode removed. Input that is not 22 valid characters
            // fails in FromBase64String or in the Guid constructor.
            byte[] buffer = System.Convert.FromBase64String(value + "==");
            return new System.Guid(buffer);
        }

        public static bool operator ==(ShortGuid x, ShortGuid y) {
            // The casts to object force reference checks, so this operator does not call itself.
            // Two nulls are equal; a single null is not.
            if (((object)x) == null) {
                return (((object)y) == null);
            }
            if (((object)y) == null) {
                return false;
            }

            return (x._guid == y._guid);
        }

        public static bool operator !=(ShortGuid x, ShortGuid y) {
            return (!(x == y));
        }

        /// <summary>
        /// A null ShortGuid throws in these two conversions to string and Guid.
        /// </summary>
        public static implicit operator string(ShortGuid shortGuid) {
            return shortGuid._value;
        }

        public static implicit operator System.Guid(ShortGuid shortGuid) {
            return shortGuid._guid;
        }

        /// <summary>
        /// Constructs and decodes, so an invalid string throws here.
        /// </summary>
        public static implicit operator ShortGuid(string shortGuid) {
            return new ShortGuid(shortGuid);
        }

        public static implicit operator ShortGuid(System.Guid guid) {
            return new ShortGuid(guid);
        }

        #endregion //Methods
    }
}
