/*
 * String and formatting extension helpers, plus attributes, a bool wrapper and a converter that
 * pass text through Helpers.Translate. Each ListToString overload fills in defaults and delegates
 * to a six- or seven-argument form. The atoi family turns bad input into zero instead of throwing.
 * LocalizedBoolean shares one LocalizedBooleanConverter, whose translation tables are built once
 * in its static constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace ZenlaVo.Common.Types {
    public static class HelperString {
        public static bool IsNullOrEmpty(this string str) {
            return string.IsNullOrEmpty(str);
        }

        public static bool HasData(this string str) {
            return !string.IsNullOrEmpty(str);
        }

        public static bool IsNullOrWhiteSpace(this string str) {
            return string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// Only a count of exactly 1 takes the singular. Zero, negatives and larger counts take the
        /// plural, which defaults to itemName plus "s", so 3.Pluralize("file") gives "files".
        /// </summary>
        public static string Pluralize(this int count, string itemName, string itemNamePlural = null) {
            if (count == 1) {
                return itemName;
            }

            if (itemNamePlural.IsNullOrEmpty()) {
                itemNamePlural = itemName + "s";
            }

            return itemNamePlural;
        }

        public static string PluralizeCount(this int count, string itemName, string itemNamePlural = null) {
            // N0 uses the current culture's group separator and no decimals, so 1234 with "file"
            // gives "1,234 files" under an English culture.
            return count.ToString("N0") + " " + Pluralize(count, itemName, itemNamePlural);
        }

        /// <summary>
        /// Null items and items whose ToString is empty are skipped. counter++ &gt; 0 writes the
        /// separator only before the second and later items actually emitted, so {"a", null, "",
        /// "b"} with ", " gives "a, b". An empty collection yields listPrefix plus listSuffix.
        /// </summary>
        public static string ListToString(this IEnumerable collection, string listPrefix, string itemPrefix, string itemSeparator, string itemSuffix, string listSuffix) {
            var sb = new StringBuilder(listPrefix);
            var counter = 0;
            foreach (object item in collection) {
                if (item == null) {
                    continue;
                }

                string itemString = item.ToString();
                if (itemString == "") {
                    continue;
                }

                if (counter++ > 0) {
                    sb.Append(itemSeparator);
                }

                sb.Append(itemPrefix);
                sb.Append(itemString);
                sb.Append(itemSuffix);
            }

            sb.Append(listSuffix);
            return sb.ToString();
        }

        public static string ListToString(this IEnumerable collection, string itemPrefix, string itemSeparator, string itemSuffix) {
            return ListToString(collection, "", itemPrefix, itemSeparator, itemSuffix, "");
        }

        public static string ListToString(this IEnumerable collection, string itemSeparator) {
            return ListToString(collection, "", "", itemSeparator, "", "");
        }

        public static string ListToString(this IEnumerable collection) {
            return ListToString(collection, "", "", ", ", "", "");
        }

        /// <summary>
        /// Same algorithm, with the text taken from function. Only an empty result is skipped; a
        /// null result still gets its separator, prefix and suffix.
        /// </summary>
        public static string ListToString<T>(this IEnumerable<T> collection, Func<T, string> function, string listPrefix, string itemPrefix, string itemSeparator, string itemSuffix, string listSuffix) where T : class {
            var sb = new StringBuilder(listPrefix);
            var counter = 0;
            foreach (T item in collection) {
                if (item == null) {
                    continue;
                }

                string itemString = function(item);
                if (itemString == "") {
                    continue;
                }

                if (counter++ > 0) {
                    sb.Append(itemSeparator);
                }

                sb.Append(itemPrefix);
                sb.Append(itemString);
                sb.Append(itemSuffix);
            }

            sb.Append(listSuffix);
            return sb.ToString();
        }

        public static string ListToString<T>(this IEnumerable<T> collection, Func<T, string> function, string itemPrefix, string itemSeparator, string itemSuffix) where T : class {
            return ListToString(collection, function, "", itemPrefix, itemSeparator, itemSuffix, "");
        }

        public static string ListToString<T>(this IEnumerable<T> collection, Func<T, string> function, string itemSeparator) where T : class {
            return ListToString(collection, function, "", "", itemSeparator, "", "");
        }

        public static string ListToString<T>(this IEnumerable<T> collection, Func<T, string> function) where T : class {
            return ListToString(collection, function, "", "", ", ", "", "");
        }

        /// <summary>
        /// Null or empty input gives an empty array. Empty pieces are dropped but pieces are not
        /// trimmed, so "a,,b" gives ["a","b"] and "a, b" gives ["a"," b"].
        /// </summary>
        public static string[] StringToList(this string str, string separator = ",") {
            if (string.IsNullOrEmpty(str)) {
                return new string[0];
            }

            return str.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Each piece is split at the first keyValueSeparator only, so "k=v=w" gives key "k" and
        /// value "v=w". A piece without the separator becomes a key with a null value. Repeated
        /// keys overwrite earlier ones, and comparer decides both key equality and order.
        /// </summary>
        public static SortedList<string, string> StringToSortedList(string str, string[] separators, char keyValueSeparator, IComparer<string> comparer) {
            var sL = new SortedList<string, string>(comparer);
            string[] parts = str.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts) {
                int index = part.IndexOf(keyValueSeparator);
                if (index == -1) {
                    sL[part] = null;
                    continue;
                }

                string key = part.Substring(0, index);
                string val = part.Substring(index + 1);
                sL[key] = val;
            }

            return sL;
        }

        #region extensiones de string

        /// <summary>
        /// Compare strings, ignoring case if needed
        /// </summary>
        /// <param name="str1">First string</param>
        /// <param name="str2">Second string</param>
        /// <param name="ignoreCase">Indicate if case needs to be ignored</param>
        /// <returns>The comparison result</returns>
        public static int Compare(this string str1, string str2, bool ignoreCase) {
            var mode = (ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
            return string.Compare(str1, str2, mode);
        }

        /// <summary>
        ///     check if a string has a prefix.
        /// </summary>
        /// <param name="str">the string</param>
        /// <param name="prefix">the "prefix" string</param>
        /// <returns>true if the string str begins with the string prefix (or if prefix is the empty string); false otherwise</returns>
        public static bool striprefix(this string str, string prefix) {
            // At most prefix.Length characters are compared, ignoring case in the current culture.
            // A str shorter than prefix does not match, and a null prefix throws on prefix.Length.
            return (0 == string.Compare(str, 0, prefix, 0, prefix.Length, StringComparison.CurrentCultureIgnoreCase));
        }

        public static string striremoveprefix(this string str, string prefix) {
            // Removes exactly prefix.Length characters on a match, so "ABCdef" with "abc" gives
            // "def"; otherwise str is returned unchanged.
            if (striprefix(str, prefix)) {
                return str.Substring(prefix.Length);
            }
            return str;
        }

        public static bool strisuffix(this string str, string suffix) {
            int lstr = str.Length;
            int lsuff = suffix.Length;
            // Without this guard the start offset lstr - lsuff would be negative and
            // string.Compare would throw.
            if (lstr < lsuff)
                return false;

            return string.Compare(str, lstr - lsuff, suffix, 0, lsuff, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        public static bool stricmp(this string s1, string s2) {
            // A null on either side gives false, even when both are null.
            if ((s1 == null) || (s2 == null))
                return false;

            return string.Compare(s1, s2, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        public static bool strstr(this string s1, string s2) {
            // The match is culture-sensitive and case-sensitive. An empty s2 always matches, and a
            // null s1 throws.
            return s1.IndexOf(s2) != -1;
        }

        public static bool stristr(this string s1, string s2) {
            return s1.IndexOf(s2, StringComparison.CurrentCultureIgnoreCase) != -1;
        }

        /// <summary>
        /// Doubles embedded single quotes and wraps the result in them, so O'Brien becomes
        /// 'O''Brien' and null becomes ''.
        /// </summary>
        public static string Q(this string s) {
            if (s == null)
                s = "";

            if (s.IndexOf("'") >= 0)
                s = s.Replace("'", "''");

            return "'" + s + "'";
        }

        /// <summary>
        /// These overloads escape nothing; they only put delimiters around s, treating null as
        /// empty.
        /// </summary>
        public static string Q(string separator, string s) {
            if (s == null)
                s = "";
            return separator + s + separator;
        }

        public static string Q(string sepA, string s, string sepB) {
            if (s == null)
                s = "";

            return sepA + s + sepB;
        }

        /// <summary>
        /// Any failure of int.Parse (null, bad format or overflow) gives 0, so "12x" and
        /// "9999999999" both yield 0. Parsing follows the current culture.
        /// </summary>
        public static Int32 atoi(this string s) {
            try {
                return int.Parse(s);
            } catch {
                return 0;
            }
        }

        /// <summary>
        /// Same zero-on-failure rule as atoi, using double.Parse.
        /// </summary>
        public static double atod(this string s) {
            try {
                return double.Parse(s);
            } catch {
                return 0;
            }
        }

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit but no sign, point or space, so "-5" is
        /// false. A true result does not mean atoi succeeds: "9999999999" passes here but overflows
        /// int.
        /// </summary>
        public static bool IsNumeric(this string s) {
            if (string.IsNullOrEmpty(s))
                return false;

            foreach (char c in s)
                if (!char.IsDigit(c))
                    return false;

            return true;
        }

        public static Int32 ToInt(this string s) {
            return !string.IsNullOrEmpty(s) ? atoi(s) : 0;
        }

        /// <summary>
        /// Looks up the field named by value.ToString(). Combined flags and undefined values have
        /// no such field, so they fall back to ToString, as does a field without
        /// DescriptionAttribute.
        /// </summary>
        public static string GetDescription(this Enum value) {
            FieldInfo fieldInfo = value.GetType().GetField(value.ToString());
            if (fieldInfo == null) {
                return value.ToString();
            }

            var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length == 0 ? value.ToString() : attributes[0].Description;
        }

        /// <summary>
        /// Works on any T, not only enums; a null value throws on GetType.
        /// </summary>
        public static string GetDescription<T>(T value) {
            FieldInfo fieldInfo = value.GetType().GetField(value.ToString());
            if (fieldInfo == null) {
                return value.ToString();
            }
            var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length == 0 ? value.ToString() : attributes[0].Description;
        }

        /// <summary>
        /// Replaces each of \ / : * ? " &lt; &gt; | with an underscore, so "a/b:c?" becomes
        /// "a_b_c_". Null or empty input is returned as is.
        /// </summary>
        public static string FixFileName(this string s) {
            if (string.IsNullOrEmpty(s)) {
                return s;
            }

            s = s.Replace('\\', '_');
            s = s.Replace('/', '_');
            s = s.Replace(':', '_');
            s = s.Replace('*', '_');
            s = s.Replace('?', '_');
            s = s.Replace('"', '_');
            s = s.Replace('<', '_');
            s = s.Replace('>', '_');
            s = s.Replace('|', '_');
            return s;
        }

        #endregion //extensiones de string
    }

    public class LocalizedCategoryAttribute : CategoryAttribute {
        public LocalizedCategoryAttribute(string category)
            : base(category) {
        }

        /// <summary>
        /// Ignores value and returns Helpers.Translate applied to Category.
        /// </summary>
        protected override string GetLocalizedString(string value) {
            return Helpers.Translate(Category);
        }
    }

    public class LocalizedDescriptionAttribute : DescriptionAttribute {
        public LocalizedDescriptionAttribute(string description)
            : base(description) {
        }

        public override string Description {
            get {
                return Helpers.Translate(base.Description);
            }
        }
    }

    public class LocalizedDisplayNameAttribute : DisplayNameAttribute {
        public LocalizedDisplayNameAttribute(string description)
            : base(description) {
        }

        /// <summary>
        /// As with the description attribute, the text is translated on every read rather than once
        /// at construction.
        /// </summary>
        public override string DisplayName {
            get {
                return Helpers.Translate(base.DisplayName);
            }
        }
    }

    /// <summary>
    /// Reference wrapper around a bool whose text form comes from the shared converter. The
    /// implicit conversions below let it stand in for bool in both directions.
    /// </summary>
    public sealed class LocalizedBoolean : IEquatable<LocalizedBoolean>, IEquatable<Boolean> {
        private static readonly LocalizedBooleanConverter Converter = new LocalizedBooleanConverter();

        private Boolean Value;

        public LocalizedBoolean() : this(false) { }

        public LocalizedBoolean(bool value) {
            Value = value;
        }

        public bool Equals(LocalizedBoolean other) {
            if (other == null) {
                return false;
            }

            if (this == other) {
                return true;
            }

            return Value.Equals(other.Value);
        }

        public bool Equals(bool other) {
            return other.Equals(Value);
        }

        /// <summary>
        /// A raw bool is accepted as well, so new LocalizedBoolean(true).Equals(true) holds; any
        /// other type is unequal.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (this == obj) {
                return true;
            }

            if (obj is bool) {
                return Equals((bool)obj);
            }

            if (obj.GetType() != typeof(LocalizedBoolean)) {
                return false;
            }

            return Equals((LocalizedBoolean)obj);
        }

        public override int GetHashCode() {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Goes through ConvertFrom, so text that is not an exact translated word sets false
        /// instead of throwing.
        /// </summary>
        public void FromString(String value) {
            Value = (bool)Converter.ConvertFromString(value);
        }

        public override string ToString() {
            return Converter.ConvertToString(Value);
        }

        // Conversion implicita de LocalizedBoolean a bool. Al usar estas conversiones, cuando en el código C#
        // hay una función pública que admite o devuelve un LocalizedBoolean, se le puede pasar o recibir perfectamente
        // una variable de tipo bool (y viceversa), haciéndolas compatibles.
        public static implicit operator LocalizedBoolean(bool value) {
            return new LocalizedBoolean(value);
        }

        public static implicit operator bool(LocalizedBoolean lb) {
            // A null LocalizedBoolean throws here rather than converting to false.
            return lb.Value;
        }
    }

    public class LocalizedBooleanConverter : BooleanConverter {
        private const string DEFAULT_FALSE_TRANSLATION = "No";
        private const string DEFAULT_TRUE_TRANSLATION = "Sí";
        private const Boolean DEFAULT_VALUE = false;

        private static readonly Dictionary<bool, string> LOCALIZATIONS;
        /// <summary>
        /// Keyed by translated word with default case-sensitive comparison, so only the exact
        /// translated spelling converts back.
        /// </summary>
        private static readonly Dictionary<string, bool> INVERSE_LOCALIZATIONS;

        static LocalizedBooleanConverter() {
            LOCALIZATIONS = new Dictionary<bool, string> {
                {false, DEFAULT_FALSE_TRANSLATION},
                {true, DEFAULT_TRUE_TRANSLATION}
            };

            // The defaults are translated into the inverse table first and then written back into
            // LOCALIZATIONS, so both tables end up holding the translated words.
            INVERSE_LOCALIZATIONS = new Dictionary<string, bool>(LOCALIZATIONS.Count);
            foreach (var localization in LOCALIZATIONS) {
                string translatedString = Helpers.Translate(localization.Value);
                INVERSE_LOCALIZATIONS[translatedString] = localization.Key;
            }

            foreach (var invertedLocalization in INVERSE_LOCALIZATIONS) {
                LOCALIZATIONS[invertedLocalization.Value] = invertedLocalization.Key;
            }
        }

        #region Overrides de la clase base
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            bool boolResult;
            // Unknown text falls back to false; a null value throws on ToString.
            if (!INVERSE_LOCALIZATIONS.TryGetValue(value.ToString(), out boolResult)) {
                boolResult = DEFAULT_VALUE;
            }

            return boolResult;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
            bool boolValue;
            // value goes through its text, so bool true becomes "True" and parses back, and
            // anything unparsable counts as false. The table's string is returned whatever
            // destinationType asks for.
            if (!bool.TryParse(value.ToString(), out boolValue)) {
                boolValue = DEFAULT_VALUE;
            }

            return LOCALIZATIONS[boolValue];
        }
        #endregion
    }
}
