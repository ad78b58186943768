using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Data;
using System.Collections;
using System.Text;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Drawing;
using NSpring.Logging;
using Bratetia.Globalization;

[assembly: SuppressMessage("Microsoft.Design", "CA1014:MarkAssembliesWithClsCompliant")]
namespace Bratetia
{
    /// <summary>
    /// Every member is static, though the class itself is not, so an instance holds nothing; the
    /// only shared state is the appVersion and appName caches and the file version byte stored by
    /// ReadObject.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Tags of the older property format, written as one byte before each property payload by
        /// WriteItem and WriteProperties and read back by ReadProperties and SkipItem. The numeric
        /// values are part of stored data, so reordering them would misread existing streams.
        /// </summary>
        private enum Code : byte
        {
            Serial = 0,
            BeginOfProp = 1,
            BeginOfArray,
            NullValue
        }

        #region Attributable comparison

        /// <summary>
        /// Compares a row's Original and Current versions of DN_X1, DN_Y1, DN_X2, DN_Y2 and
        /// DN_SURFACE, passes the old DN_PERIMETER as the tolerance base, and leaves the decision
        /// to IsSmallChange. It returns false rather than throwing when the row has no Original
        /// version (for example a row added since the last AcceptChanges) or when any of the six
        /// columns is missing from the table.
        /// </summary>
        public static bool HasOnlySmallChanges(DataRow dr)
		{
            if (!dr.HasVersion(DataRowVersion.Original))
                return false;

            DataTable dt = dr.Table;

            if (dt.Columns["DN_SURFACE"] == null || 
                dt.Columns["DN_PERIMETER"] == null ||
                dt.Columns["DN_X1"] == null ||
                dt.Columns["DN_X2"] == null ||
                dt.Columns["DN_Y1"] == null ||
                dt.Columns["DN_Y2"] == null)
                return false;

            // Coordinates go through Convert.ToInt32, so fractional values are rounded before the
            // two-unit tolerance in IsSmallChange is applied.
            int x1Old = Convert.ToInt32(dr["DN_X1", DataRowVersion.Original]);
            int y1Old = Convert.ToInt32(dr["DN_Y1", DataRowVersion.Original]);
            int x2Old = Convert.ToInt32(dr["DN_X2", DataRowVersion.Original]);
            int y2Old = Convert.ToInt32(dr["DN_Y2", DataRowVersion.Original]);

            int x1New = Convert.ToInt32(dr["DN_X1", DataRowVersion.Current]);
            int y1New = Convert.ToInt32(dr["DN_Y1", DataRowVersion.Current]);
            int x2New = Convert.ToInt32(dr["DN_X2", DataRowVersion.Current]);
            int y2New = Convert.ToInt32(dr["DN_Y2", DataRowVersion.Current]);

            double surfeceOld = Convert.ToDouble(dr["DN_SURFACE", DataRowVersion.Original]);
            double surfaceNew = Convert.ToDouble(dr["DN_SURFACE", DataRowVersion.Current]);
            // Only the original perimeter is read; IsSmallChange scales it by 0.01 to get the
            // allowed surface difference, so the new perimeter plays no part.
            double perimeterOld = Convert.ToDouble(dr["DN_PERIMETER", DataRowVersion.Original]);
            return IsSmallChange(x1Old, y1Old, x2Old, y2Old, x1New, y1New, x2New, y2New, 
                surfeceOld, surfaceNew, perimeterOld);
        }

        /// <summary>
        /// Adds an attribute check to HasOnlySmallChanges(dr): the geometry must pass that test,
        /// and every column whose upper-cased name does not start with DN_ must give the same text
        /// for its Original and Current versions. Values are compared through ToString, so DBNull
        /// on both sides compares equal, as both give an empty string.
        /// </summary>
        public static bool HasOnlySmallChangesGeoAndAtrib(DataRow dr)
        {
            if (!HasOnlySmallChanges(dr))
                return false;

            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                string colName = dr.Table.Columns[i].ColumnName.ToUpper();

                // The prefix test is ordinal but runs after ToUpper, so columns named dn_x1 or
                // Dn_Surface are also treated as geometry and skipped here.
                if (!colName.StartsWith("DN_", StringComparison.Ordinal))
                    if (dr[colName, DataRowVersion.Original].ToString() != dr[colName, DataRowVersion.Current].ToString())
                        return false;
            }

            return true;
        }

        /// <summary>
        /// Same attribute test as the single-row overload but between two rows: geometry is checked
        /// by HasOnlySmallChanges(drOld, drNew), then each non-DN_ column of drOld is compared by
        /// text with the column of the same name in drNew, using each row's default version. drNew
        /// must carry every column of drOld, since the DataRow indexer throws for a name it does
        /// not have.
        /// </summary>
        public static bool HasOnlySmallChangesGeoAndAtrib(DataRow drOld, DataRow drNew)
        {
            if (!HasOnlySmallChanges(drOld, drNew))
                return false;

            for (int i = 0; i < drOld.Table.Columns.Count; i++)
            {
                string colName = drOld.Table.Columns[i].ColumnName.ToUpper();

                if (!colName.StartsWith("DN_", StringComparison.Ordinal))
                    if (drOld[colName].ToString() != drNew[colName].ToString())
                        return false;
            }

            return true;
        }

        /// <summary>
        /// Two-row form of the geometry test: drOld supplies the old corners, surface and
        /// perimeter, and drNew supplies the new corners and surface. drOld must have a Current
        /// version, so a deleted row gives false. drNew may be detached (made by NewRow but not
        /// added); otherwise it also needs a Current version. Both tables must hold all six DN_
        /// columns, or the result is false.
        /// </summary>
        public static bool HasOnlySmallChanges(DataRow drOld, DataRow drNew)
		{
            if (!drOld.HasVersion(DataRowVersion.Current))
                return false;

            if (drNew.RowState != DataRowState.Detached && !drNew.HasVersion(DataRowVersion.Current))
                return false;

            DataTable dtOld = drOld.Table;

            if (dtOld.Columns["DN_SURFACE"] == null || 
                dtOld.Columns["DN_PERIMETER"] == null ||
                dtOld.Columns["DN_X1"] == null ||
                dtOld.Columns["DN_X2"] == null ||
                dtOld.Columns["DN_Y1"] == null ||
                dtOld.Columns["DN_Y2"] == null)
                return false;

            DataTable dtNew = drNew.Table;

            if (dtNew.Columns["DN_SURFACE"] == null || 
                dtNew.Columns["DN_PERIMETER"] == null ||
                dtNew.Columns["DN_X1"] == null ||
                dtNew.Columns["DN_X2"] == null ||
                dtNew.Columns["DN_Y1"] == null ||
                dtNew.Columns["DN_Y2"] == null)
                return false;

            int x1Old = Convert.ToInt32(drOld["DN_X1"]);
            int y1Old = Convert.ToInt32(drOld["DN_Y1"]);
            int x2Old = Convert.ToInt32(drOld["DN_X2"]);
            int y2Old = Convert.ToInt32(drOld["DN_Y2"]);

            int x1New = Convert.ToInt32(drNew["DN_X1"]);
            int y1New = Convert.ToInt32(drNew["DN_Y1"]);
            int x2New = Convert.ToInt32(drNew["DN_X2"]);
            int y2New = Convert.ToInt32(drNew["DN_Y2"]);

            double surfeceOld = Convert.ToDouble(drOld["DN_SURFACE"]);
            double surfaceNew = Convert.ToDouble(drNew["DN_SURFACE"]);
            double perimeterOld = Convert.ToDouble(drOld["DN_PERIMETER"]);
            return IsSmallChange(x1Old, y1Old, x2Old, y2Old, x1New, y1New, x2New, y2New, 
                surfeceOld, surfaceNew, perimeterOld);
        }

        /// <summary>
        /// True only when each of the four corner coordinates moved by at most 2 units and the
        /// absolute surface difference is no more than 1% of the old perimeter. Example: corners
        /// shifted by 1 and 2 with an old perimeter of 400 give an allowance of 4, so a surface
        /// going from 1000 to 1003 passes while 1000 to 1005 fails. Both limits are inclusive, as
        /// the tests use strict greater-than.
        /// </summary>
        static bool IsSmallChange(int x1Old, int y1Old, int x2Old, int y2Old, int x1New, int y1New, int x2New, int y2New,
            double surfeceOld, double surfaceNew, double perimeterOld)
        {
            int deltaX1 = Math.Abs(x1New - x1Old);
            int deltaY1 = Math.Abs(y1New - y1Old);
            int deltaX2 = Math.Abs(x2New - x2Old);
            int deltaY2 = Math.Abs(y2New - y2Old);
            if (deltaX1 > 2 || deltaY1 > 2 || deltaX2 > 2 || deltaY2 > 2)
                return false;

            double numOfPerimeterCm2Differences = Math.Abs(surfeceOld - surfaceNew);
            double cm2 = perimeterOld * 0.01;//Surface in meters
            if (numOfPerimeterCm2Differences > cm2)
                return false;

            return true;
        }

        #endregion

        #region swap

        /// <summary>
        /// Deep-copies an object by a round trip through WriteObject and ReadObject in memory, so
        /// the copy keeps only what that format keeps: public read-write properties, list items,
        /// dictionary entries and serializable values.
        /// </summary>
        public static object Clone(object o)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                Utils.WriteObject(o, ms);
                // Writing leaves the stream at its end, so the position must go back to 0 before
                // ReadObject looks for the magic number.
                ms.Position = 0;
                return Utils.ReadObject(ms);
            }
        }

        public static void Swap(ref double a, ref double b)
        {
            double tmp = a;
            a = b;
            b = tmp;
        }

        public static void Swap(ref object a, ref object b)
        {
            object tmp = a;
            a = b;
            b = tmp;
        }

        #endregion

        #region string

        /// <summary>
        /// Wraps the text in single quotes as it is, with no escaping, so a quote inside str is
        /// kept unchanged; a null str gives two quotes with nothing between them.
        /// </summary>
        public static string Quote(string str)
        {
            return "'" + str + "'";
        }

        /// <summary>
        /// Joins the items' ToString texts, wrapping each in itemPrefix and itemSuffix, separating
        /// them with itemSeparator and enclosing the whole in listPrefix and listSuffix. Example:
        /// items 1, 2, 3 with "[", "'", ",", "'", "]" give ['1','2','3']; an empty list gives just
        /// "[]".
        /// </summary>
        public static string ArrayToString(IList list, string listPrefix,
                 string itemPrefix, string itemSeparator,
                 string itemSuffix, string listSuffix)
        {
            // Creates a string representation for an array
            StringBuilder sb = new StringBuilder(listPrefix);
            int i = 0;

            foreach (Object obj in list)
            {
                // The post-increment puts the separator before every item except the first, so no
                // separator trails the last item.
                if (i++ > 0)
                {
                    sb.Append(itemSeparator);
                }

                sb.Append(itemPrefix);
                sb.Append(obj.ToString());
                sb.Append(itemSuffix);
            }

            sb.Append(listSuffix);

            return sb.ToString();
        }

        public static string ArrayToString(IList list, string itemPrefix, string itemSeparator, string itemSuffix)
        {
            return ArrayToString(list, "", itemPrefix, itemSeparator, itemSuffix, "");
        }

        /// <summary>
        /// Plain join with no prefixes or suffixes: the items 1 and 2 with separator ", " give "1,
        /// 2".
        /// </summary>
        public static string ArrayToString(IList list, string itemSeparator)
        {
            return ArrayToString(list, "", "", itemSeparator, "", "");
        }

        /// <summary>
        /// Returns a negative, zero or positive value by culture-aware ordering through
        /// string.Compare, with null sorting before any string; stricmp does the same while
        /// ignoring case.
        /// </summary>
        public static int strcmp(string s1, string s2)
        {
            return string.Compare(s1, s2, false);
        }

        public static int stricmp(string s1, string s2)
        {
            return string.Compare(s1, s2, true);
        }

        /// <summary>
        /// Compares only the first count characters of each string. Both strings must have at least
        /// count characters, otherwise Substring throws ArgumentOutOfRangeException.
        /// </summary>
        public static int strncmp(string s1, string s2, int count)
        {
            return string.Compare(s1.Substring(0, count), s2.Substring(0, count), false);
        }

        public static int strnicmp(string s1, string s2, int count)
        {
            return string.Compare(s1.Substring(0, count), s2.Substring(0, count), true);
        }

        #endregion string

        #region SQL

        /// <summary>
        /// The FieldString overloads read a column by name, DataColumn or index from a DataRow, or
        /// by name from an IDataReader, and return its text trimmed. DBNull gives the default
        /// (empty when none is passed), and that default is trimmed too, because toString trims
        /// after substituting it.
        /// </summary>
        public static string FieldString(IDataReader rd, string col)
        {
            return toString(rd[col], "");
        }
        public static string FieldString(DataRow row, string col)
        {
            return toString(row[col], "");
        }
        public static string FieldString(DataRow row, DataColumn col)
        {
            return toString(row[col], "");
        }
        public static string FieldString(DataRow row, int col)
        {
            return toString(row[col], "");
        }
        public static string FieldString(IDataReader rd, string col, string defval)
        {
            return toString(rd[col], defval);
        }
        public static string FieldString(DataRow row, string col, string defval)
        {
            return toString(row[col], defval);
        }
        public static string FieldString(DataRow row, DataColumn col, string defval)
        {
            return toString(row[col], defval);
        }
        public static string FieldString(DataRow row, int col, string defval)
        {
            return toString(row[col], defval);
        }

        /// <summary>
        /// FieldStringRaw overloads mirror FieldString but go through toStringRaw, so leading and
        /// trailing whitespace is kept.
        /// </summary>
        public static string FieldStringRaw(IDataReader rd, string col)
        {
            return toStringRaw(rd[col], "");
        }
        public static string FieldStringRaw(DataRow row, string col)
        {
            return toStringRaw(row[col], "");
        }
        public static string FieldStringRaw(DataRow row, DataColumn col)
        {
            return toStringRaw(row[col], "");
        }
        public static string FieldStringRaw(DataRow row, int col)
        {
            return toStringRaw(row[col], "");
        }
        public static string FieldStringRaw(IDataReader rd, string col, string defval)
        {
            return toStringRaw(rd[col], defval);
        }
        public static string FieldStringRaw(DataRow row, string col, string defval)
        {
            return toStringRaw(row[col], defval);
        }
        public static string FieldStringRaw(DataRow row, DataColumn col, string defval)
        {
            return toStringRaw(row[col], defval);
        }
        public static string FieldStringRaw(DataRow row, int col, string defval)
        {
            return toStringRaw(row[col], defval);
        }

        /// <summary>
        /// Example: "  AB " gives "AB", and DBNull with the default " x " gives "x".
        /// </summary>
        static string toString(object val, string defval)
        {
            return toStringRaw(val, defval).Trim();
        }

        /// <summary>
        /// Only DBNull.Value is replaced by the default; any other value, an empty string included,
        /// goes through its own ToString.
        /// </summary>
        static string toStringRaw(object val, string defval)
        {
            if (val == DBNull.Value)
                return defval;
            return val.ToString();
        }

        /// <summary>
        /// FieldInt overloads return the column as an int, with 0 or the given default for DBNull,
        /// by parsing the value's text in toInt.
        /// </summary>
        public static int FieldInt(IDataReader rd, string col)
        {
            return toInt(rd[col], 0);
        }
        public static int FieldInt(DataRow row, string col)
        {
            return toInt(row[col], 0);
        }
        public static int FieldInt(DataRow row, DataColumn col)
        {
            return toInt(row[col], 0);
        }
        public static int FieldInt(DataRow row, int col)
        {
            return toInt(row[col], 0);
        }
        public static int FieldInt(IDataReader rd, string col, int defval)
        {
            return toInt(rd[col], defval);
        }
        public static int FieldInt(DataRow row, string col, int defval)
        {
            return toInt(row[col], defval);
        }
        public static int FieldInt(DataRow row, DataColumn col, int defval)
        {
            return toInt(row[col], defval);
        }
        public static int FieldInt(DataRow row, int col, int defval)
        {
            return toInt(row[col], defval);
        }

        /// <summary>
        /// Parses the value's text with int.Parse under the current culture rather than casting it.
        /// A long column therefore works when its value fits in an int, while text with a decimal
        /// part such as "3.5" throws FormatException and out-of-range values throw
        /// OverflowException.
        /// </summary>
        static int toInt(object val, int defval)
        {
            if (val == DBNull.Value)
                return defval;
            return (int.Parse(val.ToString()));
        }

        /// <summary>
        /// Int64 counterparts of FieldInt; toInt64 parses with long.Parse, so the same text rules
        /// apply over the wider range.
        /// </summary>
        public static long FieldInt64(IDataReader rd, string col)
        {
            return toInt64(rd[col], 0);
        }
        public static long FieldInt64(DataRow row, string col)
        {
            return toInt64(row[col], 0);
        }
        public static long FieldInt64(DataRow row, DataColumn col)
        {
            return toInt64(row[col], 0);
        }
        public static long FieldInt64(DataRow row, int col)
        {
            return toInt64(row[col], 0);
        }
        public static long FieldInt64(IDataReader rd, string col, long defval)
        {
            return toInt64(rd[col], defval);
        }
        public static long FieldInt64(DataRow row, string col, long defval)
        {
            return toInt64(row[col], defval);
        }
        public static long FieldInt64(DataRow row, DataColumn col, long defval)
        {
            return toInt64(row[col], defval);
        }
        public static long FieldInt64(DataRow row, int col, long defval)
        {
            return toInt64(row[col], defval);
        }

        static long toInt64(object val, long defval)
        {
            if (val == DBNull.Value)
            {
                return defval;
            }
            return (long.Parse(val.ToString()));
        }

        /// <summary>
        /// Boolean readers. toBool hands non-null values to Convert.ToBoolean, so a numeric column
        /// maps nonzero to true and a string column must hold "True" or "False", in any case.
        /// </summary>
        public static bool FieldBool(IDataReader rd, string col)
        {
            return toBool(rd[col], false);
        }
        public static bool FieldBool(DataRow row, string col)
        {
            return toBool(row[col], false);
        }
        public static bool FieldBool(DataRow row, DataColumn col)
        {
            return toBool(row[col], false);
        }
        public static bool FieldBool(DataRow row, int col)
        {
            return toBool(row[col], false);
        }
        public static bool FieldBool(IDataReader rd, string col, bool defval)
        {
            return toBool(rd[col], defval);
        }
        public static bool FieldBool(DataRow row, string col, bool defval)
        {
            return toBool(row[col], defval);
        }
        public static bool FieldBool(DataRow row, DataColumn col, bool defval)
        {
            return toBool(row[col], defval);
        }
        public static bool FieldBool(DataRow row, int col, bool defval)
        {
            return toBool(row[col], defval);
        }

        static bool toBool(object val, bool defval)
        {
            if (val == DBNull.Value)
                return defval;
            return Convert.ToBoolean(val);
        }

        public static double FieldDouble(IDataReader rd, string col)
        {
            return toDouble(rd[col], 0);
        }
        public static double FieldDouble(DataRow row, string col)
        {
            return toDouble(row[col], 0);
        }
        public static double FieldDouble(DataRow row, DataColumn col)
        {
            return toDouble(row[col], 0);
        }
        public static double FieldDouble(DataRow row, int col)
        {
            return toDouble(row[col], 0);
        }
        public static double FieldDouble(IDataReader rd, string col, double defval)
        {
            return toDouble(rd[col], defval);
        }
        public static double FieldDouble(DataRow row, string col, double defval)
        {
            return toDouble(row[col], defval);
        }
        public static double FieldDouble(DataRow row, DataColumn col, double defval)
        {
            return toDouble(row[col], defval);
        }
        public static double FieldDouble(DataRow row, int col, double defval)
        {
            return toDouble(row[col], defval);
        }

        static double toDouble(object val, double defval)
        {
            if (val == DBNull.Value)
                return defval;
            return (double.Parse(val.ToString()));
        }
        #endregion

        #region EncodeInt y functiones relacionadas

        /// <summary>
        /// Masks for the variable-length integer format: BIT7 marks the last byte of an encoded
        /// value, and BIT6 in the first byte marks a negative value, which leaves the low six bits
        /// of the first byte for data.
        /// </summary>
        const byte BIT6 = 0x40;
        const byte BIT7 = 0x80;
        /// <summary>
        /// Magnitude bounds for each encoded length: the first byte carries 6 data bits and each
        /// extra byte carries 7. LIMIT1 is therefore 64, LIMIT2 is 8192 (one extra byte) and LIMIT3
        /// is 1048576, rising by 7 bits per step up to LIMIT6 at 2 to the 41st.
        /// </summary>
        const long BYTE_LIMIT1 = (1L << 6);
        const long BYTE_LIMIT2 = (1L << (6 + 7));
        const long BYTE_LIMIT3 = (1L << (6 + 2 * 7));
        const long BYTE_LIMIT4 = (1L << (6 + 3 * 7));
        const long BYTE_LIMIT5 = (1L << (6 + 4 * 7));
        const long BYTE_LIMIT6 = (1L << (6 + 5 * 7));

        /// <summary>
        /// Application names for which GetAppIdLblFromTxtFile drops the last dotted part of the
        /// version; they are compared upper-cased against AppName.
        /// </summary>
        static readonly string[] AAV_APPLICATIONS = { "DNEditor", "Croquis" };

        /// <summary>
        /// Encodes an int as sign and magnitude in one to five bytes, most significant group first.
        /// The first byte holds the top bits below BIT6, each following byte holds 7 bits, and BIT7
        /// is set only on the last byte. Example: 100 needs one extra byte (64 ≤ 100 &lt; 8192),
        /// giving 0x00 then 0xE4 (100 with BIT7 set); 5 gives 0x85 and -5 gives 0xC5.
        /// </summary>
        public static byte[] EncodeInt(int v)
        {
            bool vNegative = false;
            if (v < 0)
            {
                v = -v;
                vNegative = true;
            }

            int nExtraBytes;
            if (v < BYTE_LIMIT1)
                nExtraBytes = 0;
            else if (v < BYTE_LIMIT2)
                nExtraBytes = 1;
            else if (v < BYTE_LIMIT3)
                nExtraBytes = 2;
            else if (v < BYTE_LIMIT4)
                nExtraBytes = 3;
            else
                nExtraBytes = 4;

            byte[] buf = new byte[nExtraBytes + 1];
            // The bytes are filled from the last one backwards, peeling off 7 bits for each, so
            // whatever is left after the shifts lands in buf[0].
            for (int n = nExtraBytes; n > 0; n--)
            {
                buf[n] = (byte)(v & 0x7F);
                v >>= 7;
            }
            buf[0] = (byte)(v);

            if (vNegative)
                buf[0] |= BIT6;

            // BIT7 is set after the sign flag, so a one-byte value carries both flags in the same
            // byte, as in 0xC5 for -5.
            buf[nExtraBytes] |= BIT7;

            return buf;
        }

        /// <summary>
        /// Reads one value written by EncodeInt starting at offset and moves offset past it, so
        /// calls can be chained over a buffer that holds several values. The sign comes from BIT6
        /// of the first byte only. Each byte then shifts the result left by 7 and adds its low 7
        /// bits, until a byte with BIT7 ends the loop. Tracing 0x00, 0xE4: the first pass adds 0,
        /// the second adds 0x64 and stops, giving 100 with offset up by 2.
        /// </summary>
        public static int DecodeInt(byte[] buf, ref int offset)
        {
            // Obtiene el primer byt y determina el signo y los bytes restantes
            bool vNegative = ((buf[offset] & BIT6) == BIT6);
            // BIT6 is cleared before the loop so the sign flag is not taken as a data bit; BIT7 is
            // kept so a one-byte value ends on the first pass.
            byte b1 = (byte)(buf[offset] & (0xFF - BIT6));

            int v = 0;
            bool finish = false;
            while (!finish)
            {
                v <<= 7;
                finish = ((b1 & BIT7) == BIT7);
                b1 &= 0x7F;
                v |= b1;
                ++offset;
                // The next byte is read only when more are expected, so decoding stops at the
                // terminating byte; a buffer that ends without a BIT7 byte throws
                // IndexOutOfRangeException.
                if (!finish)
                    b1 = buf[offset];
            }

            if (vNegative)
                return -v;
            else
                return v;
        }

        /// <summary>
        /// Same layout as EncodeInt for long values, allowing up to five extra bytes; magnitudes at
        /// or above 2 to the 41st (LIMIT6) throw ArgumentOutOfRangeException instead of being
        /// encoded.
        /// </summary>
        public static byte[] EncodeInt64(long v)
        {
            bool vNegative = false;
            if (v < 0)
            {
                v = -v;
                vNegative = true;
            }

            int nExtraBytes;
            if (v < BYTE_LIMIT1)
                nExtraBytes = 0;
            else if (v < BYTE_LIMIT2)
                nExtraBytes = 1;
            else if (v < BYTE_LIMIT3)
                nExtraBytes = 2;
            else if (v < BYTE_LIMIT4)
                nExtraBytes = 3;
            else if (v < BYTE_LIMIT5)
                nExtraBytes = 4;
            else if (v < BYTE_LIMIT6)
                nExtraBytes = 5;
            else
                throw new ArgumentOutOfRangeException("El valor de v es demasiado grande");

            byte[] buf = new byte[nExtraBytes + 1];
            for (int n = nExtraBytes; n > 0; n--)
            {
                buf[n] = (byte)(v & 0x7F);
                v >>= 7;
            }
            buf[0] = (byte)(v);

            if (vNegative)
                buf[0] |= BIT6;

            buf[nExtraBytes] |= BIT7;

            return buf;
        }

        /// <summary>
        /// Mirror of DecodeInt that accumulates into a long. It reads values from either EncodeInt
        /// or EncodeInt64, since both share the byte layout.
        /// </summary>
        public static long DecodeInt64(byte[] buf, ref int offset)
        {
            // Obtiene el primer byt y determina el signo y los bytes restantes
            bool vNegative = ((buf[offset] & BIT6) == BIT6);
            byte b1 = (byte)(buf[offset] & (0xFF - BIT6));

            long v = 0;
            bool finish = false;
            while (!finish)
            {
                v <<= 7;
                finish = ((b1 & BIT7) == BIT7);
                b1 &= 0x7F;
                v |= b1;
                ++offset;
                if (!finish)
                    b1 = buf[offset];
            }

            if (vNegative)
                return -v;
            else
                return v;
        }

        #endregion

        #region Cursor

        /// <summary>
        /// Loads a cursor embedded in the assembly that defines obj's type. obj must not be null,
        /// because GetType is called here, outside the try block of the Type overload.
        /// </summary>
        public static Cursor GetCursor(object obj, string curName)
        {
            Type type = obj.GetType();
            return GetCursor(type, curName);
        }

        /// <summary>
        /// Any failure while reading the resource or building the Cursor is swallowed and turned
        /// into null, so callers must test the result.
        /// </summary>
        public static Cursor GetCursor(Type type, string curName)
        {
            try
            {
                Assembly assembly = Assembly.GetAssembly(type);
				return GetCursor(assembly, curName);
            }
            catch (ThreadAbortException) { }
            catch (Exception) { }
	
            return null;
        }

        /// <summary>
        /// Looks the cursor up in the assembly that defines Utils itself.
        /// </summary>
        public static Cursor GetCursor(string curName)
        {
            try
            {
                Type type = typeof(Utils);
                Assembly assembly = Assembly.GetAssembly(type);
				return GetCursor(assembly, curName);
            }
            catch (ThreadAbortException) { }
            catch (Exception) { }
	
            return null;
        }

        /// <summary>
        /// Picks the first manifest resource whose name contains curName at a position after the
        /// start. Because the test is IndexOf &gt; 0, a resource whose name begins with curName is
        /// not matched, while a name such as Root.Pan.cur matches curName Pan.cur. The match is a
        /// case-sensitive substring test, so a short curName can hit another resource listed
        /// earlier. Null means no resource matched.
        /// </summary>
        private static Cursor GetCursor(Assembly assembly, string curName)
        {
            string[] names = assembly.GetManifestResourceNames();
            string cursorResource = null;
            foreach (string streamName in names)
            {
                if (streamName.IndexOf(curName) > 0)
                {
                    cursorResource = streamName;
                    break;
                }
            }

            if (cursorResource == null)
            {
                return null;
            }

            Stream stream = assembly.GetManifestResourceStream(cursorResource);
            return new Cursor(stream);
        }
        #endregion

        /// <summary>
        /// Writes the older layout: the type's full name as a length-prefixed string, then the
        /// property records of WriteProperties, ending with an empty name. The BinaryWriter is not
        /// disposed, which leaves stm open for the caller and for nested writes.
        /// </summary>
        private static void WriteObjectOld(object o, Stream stm)
        {
            BinaryWriter bw = new BinaryWriter(stm);
            bw.Write(o.GetType().FullName);
            Utils.WriteProperties(o, stm, bw);
        }

        /// <summary>
        /// Reverses WriteObjectOld: creates an instance from the stored type name with
        /// CreateObject, fills it through ReadProperties, and leaves the stream just after the
        /// empty name that ends the record.
        /// </summary>
        private static object ReadObjectOld(Stream stm)
        {
            BinaryReader br = new BinaryReader(stm);
            string name = br.ReadString();
            object o = Utils.CreateObject(name);
            Utils.ReadProperties(o, stm, br);
            return o;
        }

        /// <summary>
        /// Searches every assembly loaded in the current AppDomain, in the order GetAssemblies
        /// returns them, for a type with this full name, and builds it with
        /// Activator.CreateInstance, so the type needs a public parameterless constructor. It
        /// returns null for an empty name or when no loaded assembly defines the type.
        /// </summary>
        public static object CreateObject(string name)
        {
            AppDomain domain = AppDomain.CurrentDomain;
            object o = null;
            foreach (Assembly a in domain.GetAssemblies())
            {
                if (name != "")
                {
                    Type t = a.GetType(name);
                    if (t != null)
                    {
                        o = Activator.CreateInstance(t);
                        if (o != null)
                            break;
                    }
                }
            }
            return o;
        }

        /// <summary>
        /// Builds a one-dimensional array of numItems elements of the named type. It tries
        /// Type.GetType first, which finds core library types such as System.Int32, and then each
        /// loaded assembly; null means the element type was not found.
        /// </summary>
        public static object CreateObject(string name, int numItems)
        {
            object o = null;
            Type t = Type.GetType(name);
            if (t != null)
                return Array.CreateInstance(t, numItems);

            AppDomain domain = AppDomain.CurrentDomain;
            foreach (Assembly a in domain.GetAssemblies())
            {
                if (name != "")
                {
                    t = a.GetType(name);
                    if (t != null)
                    {
                        o = Array.CreateInstance(t, numItems);
                        if (o != null)
                            break;
                    }
                }
            }
            return o;
        }

        //----------------------------
        private static void WriteProperties(object o, Stream stm, BinaryWriter bw)
        {
            // Writes each qualifying public property as its name followed by a tagged item, then
            // an empty name as terminator. Primitive objects are rejected. A property is skipped
            // when a WriteObjectAttribute sets Write to false, when its type is not public, or
            // when it lacks a public getter or setter.
            Type t = o.GetType();
            if (t.IsPrimitive)
                throw new Exception("WriteObject no escribe tipos de dato primitivos (int, long, etc...");

            PropertyInfo[] pis = t.GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                WriteObjectAttribute woa = (WriteObjectAttribute)Attribute.GetCustomAttribute(pi, typeof(WriteObjectAttribute));
                if (woa != null && !woa.Write)
                    continue;

                Type ti = pi.PropertyType;
                if (!ti.IsPublic)
                    continue;
                if (pi.GetSetMethod() == null || pi.GetGetMethod() == null)
                    continue;

                // Each property is written inside its own try, and any exception is caught so the
                // loop goes on to the next property.
                try
                {
                    // For an IList, the indexer named Item becomes a BeginOfArray record: the
                    // count, then each element in the full older layout of WriteObjectOld, so
                    // every element carries its own type name.
                    if (!IsCollection(o, pi))
                    {
                        object pio = pi.GetValue(o, null);
                        bw.Write(pi.Name);
                        WriteItem(pio, stm, bw);
                    }
                    else
                    {
                        int numItems = ((IList)o).Count;
                        bw.Write(pi.Name);
                        bw.Write(Convert.ToByte(Code.BeginOfArray));
                        bw.Write(numItems);
                        for (int i = 0; i < numItems; i++)
                        {
                            WriteObjectOld(((IList)o)[i], stm);
                        }
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception) { }
            }
            // The empty name closes the record; ReadProperties and SkipItem stop when they read
            // it.
            bw.Write("");
        }

        /// <summary>
        /// True only for the indexer of a list object: .NET exposes an indexer as a property named
        /// Item, and o must implement IList.
        /// </summary>
        private static bool IsCollection(object o, PropertyInfo pi)
        {
            return (o is IList && pi.Name == "Item");
        }

        /// <summary>
        /// Writes one property value as a Code tag and its payload: NullValue alone for null,
        /// Serial followed by a BinaryFormatter stream for serializable types, or BeginOfProp
        /// followed by a nested property record for anything else.
        /// </summary>
        private static void WriteItem(object obj, Stream stm, BinaryWriter bw)
        {
            if (obj == null)
            {
                bw.Write(Convert.ToByte(Code.NullValue));
                return;
            }

            Type t = obj.GetType();
            if (t.IsSerializable)
            {
                bw.Write(Convert.ToByte(Code.Serial));
                BinaryFormatter bfmtr = new BinaryFormatter();
                bfmtr.Serialize(stm, obj);
            }
            else
            {
                bw.Write(Convert.ToByte(Code.BeginOfProp));
                Utils.WriteProperties(obj, stm, bw);
            }
        }

        /// <summary>
        /// Reads property records into o until the empty terminating name, which is the only way
        /// the method returns normally. Names with no matching property on o's type are consumed by
        /// SkipItem so the stream stays aligned, and an unrecognised tag breaks the loop and ends
        /// in an exception.
        /// </summary>
        private static void ReadProperties(object o, Stream stm, BinaryReader br)
        {
            while (true)
            {
                string propName = br.ReadString();
                if (propName == "")
                    return;

                Type t = o.GetType();
				PropertyInfo pi = t.GetProperty(propName);
                if (pi == null)
                {
                    SkipItem(stm, br);
                    continue;
                }

                Code c = (Code)br.ReadByte();
                if (c == Code.Serial)
                {
                    // A failing deserialize or property set is reported through ExceptionHandler,
                    // and reading goes on with the next name.
                    try
                    {
                        BinaryFormatter bf = new BinaryFormatter();
                        object io = bf.Deserialize(stm);
                        pi.SetValue(o, io, null);
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception e)
                    {
                        ExceptionHandler.ShowException(e);
                    }
                    continue;
                }

                if (c == Code.BeginOfArray)
                {
                    // BeginOfArray is accepted only when o itself is a list, matching how
                    // WriteProperties writes an IList's Item indexer; each element is read in the
                    // full older layout and appended with Add.
                    if (!(o is IList))
                        throw new Exception("Code error. Code read was BeginOfArray, but the object is not an array type");

                    int numObjs = br.ReadInt32();
                    for (int i = 0; i < numObjs; i++)
                    {
                        object io = ReadObjectOld(stm);
                        ((IList)o).Add(io);
                    }
                }
                else if (c == Code.BeginOfProp)
                {
					// An existing property value is filled in place when there is one. Otherwise
					// an instance is created from the property's declared type name, which
					// CreateObject must be able to build, and is then assigned back.
					object io = pi.GetValue(o, null);
                    if (io == null)
                    {
                        string typeName = pi.PropertyType.FullName;
                        io = Utils.CreateObject(typeName);
                    }

                    ReadProperties(io, stm, br);
					pi.SetValue(o, io, null);
                }
                else if (c == Code.NullValue)
                {
					pi.SetValue(o, null, null);
                }
                else
                    break;
            }
            throw new Exception("Codigo desconocido");
        }

        /// <summary>
        /// Consumes one tagged item without assigning it, following the layout WriteItem and
        /// WriteProperties produce. A serialized object is deserialized and discarded, a property
        /// record is skipped name by name until the empty name, and an array is read element by
        /// element through ReadObjectOld.
        /// </summary>
        private static void SkipItem(Stream stm, BinaryReader br)
        {
            Code c = (Code)br.ReadByte();
            if (c == Code.Serial)
                new BinaryFormatter().Deserialize(stm);
            else if (c == Code.BeginOfProp)
            {
                while (br.ReadString() != "")
                    SkipItem(stm, br);
            }
            else if (c == Code.BeginOfArray)
            {
                int numObjs = br.ReadInt32();
                for (int i = 0; i < numObjs; i++)
                    ReadObjectOld(stm);
            }
            else if (c != Code.NullValue)
                throw new Exception("Codigo desconocido");
        }

        /// <summary>
        /// Writes a one-string file header made of a fixed tag, the upper-cased extension and
        /// Params.Version, separated by colons and length-prefixed by BinaryWriter; ReadVersion
        /// expects exactly this layout.
        /// </summary>
        public static void WriteVersion(Stream stream, string fileExtension)
        {
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write("DINANET:" + fileExtension.ToUpper() + ":" +  Params.Version);
        }

        /// <summary>
        /// Reads the header string, splits it on colons, checks the tag and the upper-cased
        /// extension, and returns the third part as an int. Example: a header written for extension
        /// "dat" with version 3 ends in ":DAT:3" and gives 3. A header with fewer than three parts
        /// throws IndexOutOfRangeException, and a non-numeric version throws FormatException.
        /// </summary>
        public static int ReadVersion(Stream stream, string fileExtension)
        {
            BinaryReader br = new BinaryReader(stream);
            string fileHeader = br.ReadString();
            string[] fileHeaderAsArray = fileHeader.Split(':');
            if (!fileHeaderAsArray[0].Equals("DINANET") || !fileHeaderAsArray[1].Equals(fileExtension.ToUpper()))
                throw new Exception("Tipo de fichero incorrecto");

            return Convert.ToInt32(fileHeaderAsArray[2]);
        }

        //------------------------------------

        const int ReadWriteObjectMagicNumber = 0x2BCA0DE0;

        /// <summary>
        /// Version byte written after the magic number. ReadObject refuses streams with a higher
        /// one, and versions above 1 carry a property block after each IList's items.
        /// </summary>
        const byte ReadWriteObjectVersionNumber = 2;
        /// <summary>
        /// Holds the version byte of the stream most recently opened by ReadObject. Being static,
        /// it is seen by every nested ReadObjectFromStream call and is shared by all reads in the
        /// process.
        /// </summary>
        static byte ReadWriteObjectFileVersionNumber = ReadWriteObjectVersionNumber;
        /// <summary>
        /// Leading tag byte of each value in the current format, which ReadObjectFromStream
        /// switches on. The values are stored data, so any new kind must be appended after the
        /// existing ones.
        /// </summary>
        internal enum ObjectTypes
        {
            NullObject = 0,
            TypeCoded,
            GenericObject,
            IList,
            Array,
            SerializedObject,
            IDictionary
        }

        /// <summary>
        /// Entry point of the current format: magic number as an Int32, the version byte, then the
        /// tagged value tree. The writer is not disposed, so stm stays open.
        /// </summary>
        public static void WriteObject(object o, Stream stm)
        {
            BinaryWriter bw = new BinaryWriter(stm);
            bw.Write(ReadWriteObjectMagicNumber);
            bw.Write(ReadWriteObjectVersionNumber);
            Utils.WriteObjectToStream(o, bw);
        }

        private static void WriteObjectToStream(object o, BinaryWriter bw)
        {
            if (o == null)
            {
                bw.Write((byte)ObjectTypes.NullObject);
                return;
            }

            // The order of these tests matters. Primitives, strings, decimals, DateTime and DBNull
            // (IConvertible with a non-Object TypeCode) go first as TypeCoded. Enums are excluded
            // here and, being serializable, end up as SerializedObject. Arrays are tested before
            // IList because every array implements IList. IsSerializable comes after the list
            // checks, so serializable lists are still written item by item.
            if (o is IConvertible &&
                System.Type.GetTypeCode(o.GetType()) != TypeCode.Object &&
                !o.GetType().IsEnum)
            {
                bw.Write((byte)ObjectTypes.TypeCoded);
                bw.Write((byte)Type.GetTypeCode(o.GetType()));
                WriteObjectTypeCoded(o, bw, Type.GetTypeCode(o.GetType()));
            }
            else if (o is IDictionary)
            {
                //Escribir los tipos que tengan un ListDictionary, pues no son
                // serializables

                IDictionary d = o as IDictionary;
                // A dictionary is stored as its type name and count, then, when it is not empty,
                // two object arrays of keys and values, each encoded through the Array branch; the
                // reader pairs them by index.
                int count = d.Count;

                bw.Write((byte)ObjectTypes.IDictionary);
                bw.Write(o.GetType().FullName);
                bw.Write(count);

                if (count > 0)
                {
                    Object[] keys = new Object[count];
                    d.Keys.CopyTo(keys, 0);

                    Object[] vals = new Object[count];
                    d.Values.CopyTo(vals, 0);

                    WriteObjectToStream(keys, bw);
                    WriteObjectToStream(vals, bw);
                }
            }
            else if (o.GetType().IsArray)
            {
                Array array = (Array)o;

                bw.Write((byte)ObjectTypes.Array);

                IList l = o as IList;
                bw.Write(o.GetType().FullName);
                bw.Write(l.Count);
                // For a non-empty array, the runtime type of the first element is written, or the
                // declared element type when that element is null. The reader uses it only to get
                // the TypeCode for raw element values.
                if (l.Count > 0)
                    bw.Write(array.GetValue(0) != null ? array.GetValue(0).GetType().FullName : o.GetType().GetElementType().FullName);

                // Elements are written raw, with no tag for each element, only when the first is
                // IConvertible and every element has the same TypeCode. Example: an int[] {1, 2}
                // becomes the Array tag, System.Int32[], 2, System.Int32, true and two 4-byte
                // integers. An object[] mixing an int and a string falls back to fully tagged
                // elements.
                bool isTypeCoded = (l.Count > 0 && l[0] is System.IConvertible);
                if (isTypeCoded)
                {
                    System.TypeCode typeCode = Type.GetTypeCode(l[0].GetType());
                    for (int i = 1; i < l.Count; i++)
                    {
                        if (typeCode != Type.GetTypeCode(l[i].GetType()))
                        {
                            isTypeCoded = false;
                            break;
                        }
                    }
                }
                if (isTypeCoded)
                {
                    bw.Write(true);

                    System.TypeCode typeCode = Type.GetTypeCode(l[0].GetType());
                    for (int i = 0; i < l.Count; i++)
                    {
                        WriteObjectTypeCoded(array.GetValue(i), bw, typeCode);
                    }
                }
                else
                {
                    // The false flag is also written for empty arrays, and the reader consumes it
                    // in that case.
                    bw.Write(false);

                    for (int i = 0; i < l.Count; i++)
                    {
                        WriteObjectToStream(l[i], bw);
                    }
                }
            }
            else if (o is IList)
            {
                // A list stores its type name, its count and each tagged item, then the list's own
                // public properties, so a list subclass keeps its extra settings; readers of
                // version 1 streams skip the property step.
                bw.Write((byte)ObjectTypes.IList);
                IList l = o as IList;
                bw.Write(o.GetType().FullName);
                bw.Write(l.Count);

                for (int i = 0; i < l.Count; i++)
                    WriteObjectToStream(l[i], bw);

                WriteObjectProperties(o, bw);
            }
            else if (o.GetType().IsSerializable)
            {
                // Serializable objects not taken by the tests above go to BinaryFormatter, which
                // writes straight into the underlying stream after the tag.
                bw.Write((byte)ObjectTypes.SerializedObject);
                BinaryFormatter bfmtr = new BinaryFormatter();
                bfmtr.Serialize(bw.BaseStream, o);
            }
            else
            {
                // Remaining objects are rebuilt on reading from their type name, so they need a
                // public parameterless constructor and a type that some loaded assembly defines.
                bw.Write((byte)ObjectTypes.GenericObject);
                bw.Write(o.GetType().FullName);
                WriteObjectProperties(o, bw);
            }
        }

        /// <summary>
        /// Writes each qualifying public property as a marker char, an Int32 length and a block
        /// that holds the property name and its tagged value, and ends with the char '/'. Each
        /// block is first built in a scratch MemoryStream so its length is known, which lets
        /// ReadObjectProperties skip properties that no longer exist without parsing their values.
        /// Unlike WriteProperties, it accepts nested public property types, and it always skips
        /// properties named Item.
        /// </summary>
        private static void WriteObjectProperties(object o, BinaryWriter bw)
        {
            Type t = o.GetType();
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw2 = new BinaryWriter(ms);

            PropertyInfo[] pis = t.GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                WriteObjectAttribute woa = (WriteObjectAttribute)Attribute.GetCustomAttribute(pi, typeof(WriteObjectAttribute));
                if (woa != null && !woa.Write)
                    continue;

                Type ti = pi.PropertyType;
                if (!ti.IsPublic && !ti.IsNestedPublic)
                    continue;
                if (pi.GetSetMethod() == null || pi.GetGetMethod() == null)
                    continue;
                if (pi.Name == "Item")
                    continue;

                if (!IsCollection(o, pi))
                {
                    bw.Write('P');
                    // SetLength(0) empties the scratch buffer and moves its position back to the
                    // start, so each block holds only one property.
                    ms.SetLength(0);
                    bw2.Write(pi.Name);
                    object pio = pi.GetValue(o, null);
                    WriteObjectToStream(pio, bw2);
                    ms.Flush();

                    bw.Write((int)ms.Length);
                    ms.WriteTo(bw.BaseStream);
                }
                else
                {
                    bw.Write('p');
                    ms.SetLength(0);
                    int numItems = ((IList)o).Count;
                    bw2.Write(pi.Name);
                    bw2.Write(numItems);

                    for (int i = 0; i < numItems; i++)
                    {
                        WriteObjectToStream(((IList)o)[i], bw2);
                    }

                    bw.Write((int)ms.Length);
                    ms.WriteTo(bw.BaseStream);
                }
            }

            bw.Write('/');
        }

        /// <summary>
        /// Returns a new object decoded from stm by ReadObject(Stream); the object passed as o is
        /// not filled.
        /// </summary>
        public static object ReadObject(object o, Stream stm)
        {
            return ReadObject(stm);
        }

        /// <summary>
        /// Decodes a byte array produced by WriteObject, or one in the older layout, through an
        /// in-memory stream.
        /// </summary>
        public static object ReadObject(byte[] objectAsByteArray)
        {
            using (MemoryStream ms = new MemoryStream(objectAsByteArray))
            {
                ms.Position = 0;
                return ReadObject(ms);
            }
        }

        /// <summary>
        /// Detects the format from the first four bytes. When they are not the magic number, the
        /// stream is moved back and decoded with ReadObjectOld, so stm must support seeking.
        /// Otherwise the version byte is stored in the static ReadWriteObjectFileVersionNumber
        /// before decoding, and a version newer than ReadWriteObjectVersionNumber stops the read
        /// with a translated message.
        /// </summary>
        public static object ReadObject(Stream stm)
        {
            object o;

            BinaryReader br = new BinaryReader(stm);

            long pos = stm.Position;
            int magicNumber = br.ReadInt32();
            if (magicNumber != ReadWriteObjectMagicNumber)
            {
                stm.Seek(pos, SeekOrigin.Begin);
                o = ReadObjectOld(stm);
                return o;
            }
            ReadWriteObjectFileVersionNumber = br.ReadByte();
            if (ReadWriteObjectFileVersionNumber > ReadWriteObjectVersionNumber)
                throw new ApplicationException(
                    Translator.T("Error al leer los datos") + "." +
                    Translator.T("Internamente tienen un formato mas reciente del soportado") +
                    "( " + ReadWriteObjectVersionNumber + ")");

            o = ReadObjectFromStream(br);
            return o;
        }

        /// <summary>
        /// Reads one tag byte and rebuilds the value it announces, recursing for dictionary keys
        /// and values, list items, array elements and the properties of generic objects. An unknown
        /// tag throws, because it means the stream is out of step with the writer.
        /// </summary>
        private static object ReadObjectFromStream(BinaryReader br)
        {
            object o = null;
            int count;

            ObjectTypes type = (ObjectTypes)br.ReadByte();
            switch (type)
            {
                case ObjectTypes.NullObject:
                    return null;
                case ObjectTypes.TypeCoded:
                    {
                        TypeCode typeCode = (TypeCode)br.ReadByte();
                        o = ReadObjectTypeCoded(br, typeCode);
                    }
                    break;
                case ObjectTypes.IDictionary:
                    {
                        // The dictionary is created from its stored type name, then the two object
                        // arrays written by the writer are read back and paired by index, key i
                        // with value i. An empty dictionary has no arrays in the stream.
                        string typeName = br.ReadString();
                        o = Utils.CreateObject(typeName);
                        count = br.ReadInt32();

                        if (count > 0)
                        {
                            IDictionary d = o as IDictionary;
                            Object[] keys = (Object[])ReadObjectFromStream(br);
                            Object[] vals = (Object[])ReadObjectFromStream(br);
                            for (int i = 0; i < count; i++)
                            {
                                d[keys[i]] = vals.GetValue(i);
                            }
                        }
                        break;
                    }
                case ObjectTypes.IList:
                    {
                        string typeName = br.ReadString();
                        count = br.ReadInt32();
                        o = Utils.CreateObject(typeName);
                        for (int i = 0; i < count; i++)
                        {
                            object io = ReadObjectFromStream(br);
                            ((IList)o).Add(io);
                        }
                        // Lists written with version 1 have no property block after their items,
                        // so that block is read only for later versions.
                        if (ReadWriteObjectFileVersionNumber > 1)
                            ReadObjectProperties(o, br);
                        break;
                    }
                case ObjectTypes.Array:
                    {
                        string typeName = br.ReadString();
                        count = br.ReadInt32();
                        // Removing the last two characters turns an array type name such as
                        // System.Double[] into its element type name, which holds for
                        // one-dimensional arrays.
                        string arrayElemTypeName = typeName.Substring(0, typeName.Length - 2);

                        if (count > 0)
                        {
                            string elemTypeName = br.ReadString();
                            bool isTypeCoded = br.ReadBoolean();
                            o = Utils.CreateObject(arrayElemTypeName, count);
                            Array array = (Array)o;
                            if (isTypeCoded)
                            {
                                // The TypeCode comes from the stored type name of the first
                                // element, found with Type.GetType, so raw values are read back
                                // with the BinaryReader method matching the one that wrote them.
                                System.TypeCode typeCode = Type.GetTypeCode(Type.GetType(elemTypeName));
                                for (int i = 0; i < count; i++)
                                {
                                    object io = ReadObjectTypeCoded(br, typeCode);
                                    array.SetValue(io, i);
                                }
                            }
                            else
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    object io = ReadObjectFromStream(br);
                                    array.SetValue(io, i);
                                }
                            }
                        }
                        else
                        {
                            // Consumes the false flag that the writer adds even for empty arrays.
                            br.ReadBoolean();
                            o = Utils.CreateObject(arrayElemTypeName, 0);
                        }
                        break;
                    }
                case ObjectTypes.SerializedObject:
                    {
                        BinaryFormatter bfmtr = new BinaryFormatter();
                        o = bfmtr.Deserialize(br.BaseStream);
                        break;
                    }
                case ObjectTypes.GenericObject:
                    {
                        string typeName = br.ReadString();
                        // When no loaded assembly defines the type, CreateObject gives null and
                        // ReadObjectProperties returns at once.
                        o = Utils.CreateObject(typeName);
                        ReadObjectProperties(o, br);
                        break;
                    }
                default:
                    throw new ApplicationException("Object type not supported. At ReadObjectFromStream. May be data is corrupted");
            }
            return o;
        }

        /// <summary>
        /// Reads the length-prefixed property blocks of WriteObjectProperties until a marker other
        /// than 'P' or 'p', normally '/'. Each block is cut out of the stream by its length and
        /// parsed from its own MemoryStream, so a block for a property that is missing or fails to
        /// decode still leaves the outer stream at the next block. Errors are reported through
        /// ExceptionHandler, and the loop goes on.
        /// </summary>
        private static void ReadObjectProperties(object o, BinaryReader br)
        {
            if (o == null)
                return;

            while (true)
            {
                try
                {
                    char x = br.ReadChar();
                    if (x != 'P' && x != 'p')
                        break;

                    int n = br.ReadInt32();
                    byte[] buf = br.ReadBytes(n);
                    MemoryStream ms = new MemoryStream(buf);
                    BinaryReader br2 = new BinaryReader(ms);
                    string propName = br2.ReadString();

                    Type t = o.GetType();
				    PropertyInfo pi = t.GetProperty(propName);
                    // A stored property named UtmBox is mapped to XBox when the type has no
                    // UtmBox, so that older data still fills the property under its present name.
                    if (pi == null && propName.Equals("UtmBox"))
                        propName = "XBox";
                    pi = t.GetProperty(propName);
                    if (pi == null)
                        continue;

                    if (x == 'P')
                    {
                        object io = ReadObjectFromStream(br2);
                        try
                        {
				            pi.SetValue(o, io, null);
                        }
                        catch (ThreadAbortException) { }
                        catch (Exception e)
                        {
                            ExceptionHandler.ShowException(e);
                        }
                    }
                    else
                    {
                        // 'p' blocks hold list items; they are accepted only when o is a list, and
                        // the items are appended with Add.
                        if (!(o is IList))
							throw new ApplicationException("Property " + propName + " was stored as an indexed property, but now it isn't");

                        int numObjs = br2.ReadInt32();
                        for (int i = 0; i < numObjs; i++)
                        {
                            object io = ReadObjectFromStream(br2);
                            ((IList)o).Add(io);
                        }
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    ExceptionHandler.ShowException(e);
                }
            }
        }

        /// <summary>
        /// Writes a value with the BinaryWriter overload for its TypeCode and no tag.
        /// ReadObjectTypeCoded must match it case for case, since the reader picks its method from
        /// the same code. DateTime is stored as its Ticks, so its Kind is not kept, and Empty and
        /// DBNull write nothing.
        /// </summary>
        private static void WriteObjectTypeCoded(object o, BinaryWriter bw, System.TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Int32:
                    bw.Write((Int32)o);
                    break;
                case TypeCode.Byte:
                    bw.Write((Byte)o);
                    break;
                case TypeCode.Int16:
                    bw.Write((Int16)o);
                    break;
                case TypeCode.Int64:
                    bw.Write((Int64)o);
                    break;
                case TypeCode.String:
                    bw.Write((String)o);
                    break;
                case TypeCode.Double:
                    bw.Write((Double)o);
                    break;
                case TypeCode.Single:
                    bw.Write((Single)o);
                    break;
                case TypeCode.Decimal:
                    bw.Write((Decimal)o);
                    break;
                case TypeCode.Boolean:
                    bw.Write((Boolean)o);
                    break;
                case TypeCode.DateTime:
                    bw.Write(((DateTime)o).Ticks);
                    break;
                case TypeCode.Char:
                    bw.Write((Char)o);
                    break;
                case TypeCode.SByte:
                    bw.Write((SByte)o);
                    break;
                case TypeCode.UInt16:
                    bw.Write((UInt16)o);
                    break;
                case TypeCode.UInt32:
                    bw.Write((UInt32)o);
                    break;
                case TypeCode.UInt64:
                    bw.Write((UInt64)o);
                    break;
                case TypeCode.Empty:
                case TypeCode.DBNull:
                    break;
                default:
                    throw new ApplicationException("WriteObjectTypeCoded: " + Translator.T("No esta soportado el tipo") + " " + typeCode.GetType().Name);
            }
        }

        /// <summary>
        /// Reverse of WriteObjectTypeCoded: DBNull gives DBNull.Value and Empty gives null without
        /// reading anything, and DateTime is rebuilt from its ticks with an unspecified Kind.
        /// </summary>
        private static object ReadObjectTypeCoded(BinaryReader br, System.TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Int32:
                    return br.ReadInt32();
                case TypeCode.Byte:
                    return br.ReadByte();
                case TypeCode.Int16:
                    return br.ReadInt16();
                case TypeCode.Int64:
                    return br.ReadInt64();
                case TypeCode.String:
                    return br.ReadString();
                case TypeCode.Double:
                    return br.ReadDouble();
                case TypeCode.Single:
                    return br.ReadSingle();
                case TypeCode.Decimal:
                    return br.ReadDecimal();
                case TypeCode.Boolean:
                    return br.ReadBoolean();
                case TypeCode.DateTime:
                    return new DateTime(br.ReadInt64());
                case TypeCode.Char:
                    return br.ReadChar();
                case TypeCode.DBNull:
                    return DBNull.Value;
                case TypeCode.Empty:
                    return null;
                case TypeCode.SByte:
                    return br.ReadSByte();
                case TypeCode.UInt16:
                    return br.ReadUInt16();
                case TypeCode.UInt32:
                    return br.ReadUInt32();
                case TypeCode.UInt64:
                    return br.ReadUInt64();
                default:
                    throw new ApplicationException("ReadObjectTypeCoded: " + Translator.T("No esta soportado el tipo") + " " + typeCode.GetType().Name);
            }
        }

        /// <summary>
        /// Writes the DataSet to xmlPath with an inline schema in ISO-8859-1, and rewrites the
        /// schema into a sibling .xsd file only when that file already exists. Example:
        /// data\items.xml gives data\items.xsd, and a bare file name gives an .xsd with no folder
        /// part.
        /// </summary>
        public static void SaveXmlDataSet(DataSet dataSet, string xmlPath)
        {
            string xsdPath = System.IO.Path.GetDirectoryName(xmlPath);
            if (xsdPath != "")
                xsdPath += "\\";
            xsdPath += System.IO.Path.GetFileNameWithoutExtension(xmlPath) + ".xsd";

            if (File.Exists(xsdPath))
                dataSet.WriteXmlSchema(xsdPath);

            using (XmlTextWriter xmlWriter = new XmlTextWriter(xmlPath, Encoding.GetEncoding("ISO-8859-1")))
            {
                dataSet.WriteXml(xmlWriter, XmlWriteMode.WriteSchema);
            }
        }

        /// <summary>
        /// Reads the schema from the sibling .xsd when it exists, then the data with schema
        /// inference; errors on that path are only written to Trace, so the DataSet may be left
        /// partly loaded. Without an .xsd the data is read in Auto mode, and any exception reaches
        /// the caller.
        /// </summary>
        public static void LoadXmlDataSet(DataSet dataSet, string xmlPath)
        {
            string xsdPath = System.IO.Path.GetDirectoryName(xmlPath);
            if (xsdPath != "")
                xsdPath += "\\";
            xsdPath += System.IO.Path.GetFileNameWithoutExtension(xmlPath) + ".xsd";

            if (File.Exists(xsdPath))
            {
                try
                {
                    using (XmlReader xsdReader = CreateSafeXmlReader(xsdPath))
                        dataSet.ReadXmlSchema(xsdReader);
                    using (XmlReader xmlReader = CreateSafeXmlReader(xmlPath))
                        dataSet.ReadXml(xmlReader, XmlReadMode.InferSchema);
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message);
                }
            }
            else
            {
                using (XmlReader xmlReader = CreateSafeXmlReader(xmlPath))
                    dataSet.ReadXml(xmlReader, XmlReadMode.Auto);
            }
        }

        /// <summary>
        /// Creates an XmlReader that refuses documents with a DTD, throwing XmlException, and
        /// resolves no external resources.
        /// </summary>
        private static XmlReader CreateSafeXmlReader(string path)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return XmlReader.Create(path, settings);
        }

        /// <summary>
        /// Replaces the thread in t. Any running thread is first stopped through StopThread, then a
        /// new background thread is created for ts and started, so it does not keep the process
        /// alive once the foreground threads end.
        /// </summary>
        public static void StartThread(ref System.Threading.Thread t, System.Threading.ThreadStart ts)
        {
            StopThread(ref t);
            t = new System.Threading.Thread(ts);
            while (t.ThreadState == System.Threading.ThreadState.Suspended)
            {
                System.Threading.Thread.Sleep(100);
            }
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Calls Abort on a live thread and returns without waiting for it to end; a null or
        /// finished thread is left alone.
        /// </summary>
        public static void StopThread(ref System.Threading.Thread t)
        {
            if (t != null)
            {
                if (t.IsAlive)
                {
                    t.Abort();
                }
            }
        }

        /// <summary>
        /// Draws an n by n square whose one-pixel outer ring has the border color and whose inside
        /// has the inner color. Example: n = 5 gives 16 border pixels around a 3 by 3 inner block,
        /// and n of 2 or less is all border. The caller owns the Bitmap and must dispose it.
        /// </summary>
        public static Bitmap CreateMark(int n, Color boderColor, Color innerColr)
        {
            Bitmap bmp = new Bitmap(n, n);
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    bmp.SetPixel(x, y, boderColor);
                }
            }
            for (int y = 1; y < n - 1; y++)
            {
                for (int x = 1; x < n - 1; x++)
                {
                    bmp.SetPixel(x, y, innerColr);
                }
            }
            return bmp;
        }

    	/// <summary>
		/// SizeDataGridColumnsToContent
		/// </summary>
		public static void SizeDataGridColumnsToContent(System.Windows.Forms.DataGrid dataGrid, int nRowsToScan)
		{
            // Get a Graphics object to measure the text size.

            	Graphics graphics       =   dataGrid.CreateGraphics();
            	DataGridTableStyle ts   =   new DataGridTableStyle();

            	try
            	{
					// The grid's DataSource must be a DataTable; any other source makes this cast
					// throw, and that error is shown through ExceptionHandler like any other
					// failure here.
					DataTable   dt          =   (DataTable)dataGrid.DataSource;
	
					// If -1 passed into this method then use the entire 
					// DataTable, otherwise the smaller of the specified
					// rows or the entire DataTable.

					if (-1 == nRowsToScan)
						nRowsToScan = dt.Rows.Count;
					else
						nRowsToScan = Math.Min(nRowsToScan, dt.Rows.Count);
		
					// Remove any existing table styles.

					dataGrid.TableStyles.Clear();

					// Set the new table style.

					ts.MappingName      =   dt.TableName;

					// Set the header text and mapping name for each
					// table style and set the column width based on
					// the header text width.
		
					DataGridColumnStyle   boolCol;
		
					for (int i = 0; i < dt.Columns.Count; ++i)
					{
						DataColumn  col     =   dt.Columns[i];

						// If the column is boolean, then create a boolean
						// column, otherwise defer to a text box column.

						if (col.DataType.Equals(Type.GetType("System.Boolean")))
						{
							boolCol                 =   new DataGridBoolColumn();
							(boolCol as DataGridBoolColumn).AllowNull =   false;
						}
						else
						{
							boolCol                 =   new DataGridTextBoxColumn();
							(boolCol as DataGridTextBoxColumn).TextBox.Enabled =    true;
						}
		
						boolCol.HeaderText  =   col.ColumnName;
						boolCol.MappingName =   col.ColumnName;
                
						// Set the minimum column width to the width of
						// the header text.
		
						int   headerWidth    =   
							(int)graphics.MeasureString(boolCol.HeaderText, dataGrid.Font).Width;
                
						// Step through the specified rows in the DataTable
						// and for each column, if the column width is 
						// currently less than the width of the content
						// in the cell, resize the column width to fit
						// the content.

						for (int j = 0; j < nRowsToScan; ++j)
						{
							DataRow row     =   dt.Rows[j];
							if (row[col.ColumnName] == null)
								continue;
						
							int   cellWidth    =   
								(int)graphics.MeasureString(
								row.ItemArray[i].ToString(), dataGrid.Font).Width;
                    
							headerWidth     =   
								Math.Max(headerWidth, cellWidth);
						}

						// Each column gets the larger of its header width and its widest scanned
						// cell, both measured in the grid font, plus 4 pixels. Example: a header
						// of 40 and a widest cell of 55 give 59.
						boolCol.Width       =   headerWidth + 4;

						ts.GridColumnStyles.Add(boolCol);
					}
                
					dataGrid.TableStyles.Add(ts);
            	}
            	catch (ThreadAbortException) {}
            	catch (Exception e)
            	{
                	ExceptionHandler.ShowException(e);
            	}
            	finally
            	{
                	graphics.Dispose();
            	}
		}
        /// <summary>
        /// Sets each column to the widest measured sub-item text in that column, and changes
        /// nothing when the list has no items. When an item has an ImageList, or the list shows
        /// check boxes, the item's height plus 3 is added for each, in every column. Example: text
        /// of 80 px with item height 17 and both present gives 80 + 20 + 20 = 120. A column that no
        /// item has a sub-item for gets width 0.
        /// </summary>
        public static void SizeListViewColumnsToContent(System.Windows.Forms.ListView lv)
        {
            if (lv.Items.Count < 1)
            {
                return;
            }
            // Create a graphics object from the specified ListView window handle
            // so that we can measure string widths to adjust column widths.
            Graphics g = lv.CreateGraphics();
            try
            {
                int i;
                for (i = 0; i < lv.Columns.Count; i++)
                {
                    int totalWidth = 0;
                    foreach (ListViewItem item in lv.Items)
                    {
                        if (i < item.SubItems.Count)
                        {
                            ListViewItem.ListViewSubItem subItem = item.SubItems[i];
                            int subItemWidth = (int)g.MeasureString(subItem.Text, subItem.Font).Width;
                            if (item.ImageList != null)
                            {
                                subItemWidth += item.Bounds.Height + 3;
                            }
                            if (lv.CheckBoxes)
                            {
                                subItemWidth += item.Bounds.Height + 3;
                            }
                            if (subItemWidth > totalWidth)
                            {
                                totalWidth = subItemWidth;
                            }
                        }
                    }
                    lv.Columns[i].Width = totalWidth;
                }
                lv.Update();
            }
            finally
            {
                g.Dispose();
            }
        }

        #region Messages

        /// <summary>
        /// The message helpers show a modal MessageBox captioned with AppName, which is read lazily
        /// from Version.txt; the format overloads pass through string.Format.
        /// </summary>
        public static void InfoMsg(string msg)
        {
            MessageBox.Show(msg, AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void InfoMsg(string format, params object[] args)
        {
            InfoMsg(string.Format(format, args));
        }

        public static void WarningMsg(string msg)
        {
            MessageBox.Show(msg, AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void WarningMsg(string format, params object[] args)
        {
            WarningMsg(string.Format(format, args));
        }

        /// <summary>
        /// Shows the message, then logs it at Warning level through AppInfo.Log.
        /// </summary>
        public static void ErrorMsg(string msg)
        {
            MessageBox.Show(msg, AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

            AppInfo.Log(Level.Warning, msg);
        }

        public static void ErrorMsg(string format, params object[] args)
        {
            ErrorMsg(string.Format(format, args));
        }
    	
        /// <summary>
        /// Does nothing, not even logging, until AppInfo.MainForm is set; once it is set, shows a
        /// box with the stop icon and logs the message at Warning level.
        /// </summary>
        public static void CriticalError(string msg)
        {
            if (AppInfo.MainForm == null)
                return;
            
            MessageBox.Show(msg, AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            AppInfo.Log(Level.Warning, msg);
        }

        public static void CriticalError(string format, params object[] args)
        {
            CriticalError(string.Format(format, args));
        }

        /// <summary>
        /// True only when OK is chosen; closing the box counts as Cancel.
        /// </summary>
        public static bool OKCancelMsg(string msg)
        {
            return (MessageBox.Show(msg, AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK);
        }

        public static bool OKCancelMsg(string msg, MessageBoxDefaultButton defbutton)
        {
            return (MessageBox.Show(msg, AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, defbutton) == DialogResult.OK);
        }

        /// <summary>
        /// True only when Yes is chosen.
        /// </summary>
        public static bool YesNoMsg(string msg)
        {
            return (MessageBox.Show(msg, AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
        }

        public static bool YesNoMsg(string msg, MessageBoxDefaultButton defbutton)
        {
            return (MessageBox.Show(msg, AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, defbutton) == DialogResult.Yes);
        }

        public static DialogResult YesNoCancelMsg(string msg)
        {
            return MessageBox.Show(msg, AppName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        public static DialogResult YesNoCancelMsg(string msg, string caption)
        {
            return MessageBox.Show(msg, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        public static DialogResult YesNoCancelMsg(string msg, MessageBoxDefaultButton defbutton)
        {
            return MessageBox.Show(msg, AppName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, defbutton);
        }

        public static DialogResult YesNoCancelMsg(string msg, string caption, MessageBoxDefaultButton defbutton)
        {
            return MessageBox.Show(msg, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, defbutton);
        }

        #endregion

        #region AppVersion

        /// <summary>
        /// Caches for AppVersion and AppName. Null means not yet read, and an empty result is
        /// cached as well, so Version.txt is read at most once for each value.
        /// </summary>
        static string appVersion = null;
        static string appName = null;

        public static string AppVersion
        {
            get
            {
                if (appVersion == null)
                    appVersion = GetVersionFromTxtFile();
                return appVersion;
            }
        }

        public static string AppName
        {
            get
            {
                if (appName == null)
                    appName = GetAppNameFromTxtFile();
                return appName;
            }
        }

        public static string GetVersionFromTxtFile()
        {
            return GetValueFromTxtFile("VERSION");
        }

        /// <summary>
        /// Builds GROUPNAME.APPNAME:version from Version.txt, cutting the last dotted part of the
        /// version when AppName is one of AAV_APPLICATIONS. AppName is already upper-cased by
        /// GetLineFromTxtFile, hence the upper-case comparison. Example: version 1.2.3 gives a
        /// label ending in :1.2. In that case the version must contain a dot, or Substring receives
        /// -1 and throws.
        /// </summary>
        public static string GetAppIdLblFromTxtFile()
        {
            string groupName = GetValueFromTxtFile("GROUPNAME");
            string version = AppVersion;

            if (AAV_APPLICATIONS.ToList().Exists(aavApplicationName => aavApplicationName.ToUpperInvariant().Equals(AppName)))
            {
                version = version.Substring(0, version.LastIndexOf("."));
            }

            string appIdLbl = $"{groupName}.{AppName}:{version}";

            return appIdLbl;
        }

        /// <summary>
        /// Same identifier as GetAppIdLblFromTxtFile, but always with the full version.
        /// </summary>
        public static string GetAppIdFromTxtFile()
        {
            string groupName = GetValueFromTxtFile("GROUPNAME");
            string version = AppVersion;

            string appId = $"{groupName}.{AppName}:{version}";

            return appId;
        }

        public static string GetAppNameFromTxtFile()
        {
            return GetValueFromTxtFile("APPNAME");
        }

        /// <summary>
        /// Returns the third space-separated token of the first line that contains key. It gives an
        /// empty string when no line matches or the line does not split into exactly three tokens.
        /// Example: Version = "1.2.3" becomes VERSION = 1.2.3 and gives 1.2.3.
        /// </summary>
        static string GetValueFromTxtFile(string key)
        {
            string versionToken = "";

            string[] versionTokens = GetLineFromTxtFile(key).Split(' ');
            if (versionTokens.Length == 3)
                versionToken = versionTokens[2];
            return versionToken;
        }

        /// <summary>
        /// Reads Version.txt from the application's startup folder and returns the first line that
        /// contains lineKey anywhere, after the line is upper-cased, tabs and double quotes are
        /// turned into spaces, runs of spaces are collapsed and the ends are trimmed. Since the
        /// match is a substring test on the upper-cased line, lineKey must be upper case, and a key
        /// inside a longer word also matches. A missing file gives an empty string.
        /// </summary>
        static string GetLineFromTxtFile(string lineKey)
        {
            string txtFileName = Path.Combine(Application.StartupPath, "Version.txt");
            if (!System.IO.File.Exists(txtFileName))
                return "";

            string s;
            string line = "";
            using (StreamReader sr = System.IO.File.OpenText(txtFileName))
            {
                while ((s = sr.ReadLine()) != null)
                {
                    line = s.ToUpper();
                    line = line.Replace("\t", " ");
                    line = line.Replace("\"", " ");
                    // Repeated until no double space is left, since one Replace pass turns three
                    // spaces into two.
                    while (line.IndexOf("  ") >= 0)
                        line = line.Replace("  ", " ");
                    line = line.Trim();
                    if (line.IndexOf(lineKey) >= 0)
                        return line;
                }
                return "";
            }
        }
        #endregion

        /// <summary>
        /// Copies the schema with Clone, then copies each row's current values, column by name,
        /// into new rows of the copy. The new rows are all in the Added state, so original versions
        /// and row states are not carried over, and a table holding deleted rows throws when their
        /// values are read.
        /// </summary>
        public static DataTable CloneDataTable(DataTable oldDt)
        {
            DataTable newDt = oldDt.Clone();

            foreach (DataRow oldDr in oldDt.Rows)
            {
                DataRow newDr = newDt.NewRow();

                oldDr?.Table.Columns
                        .Cast<DataColumn>()
                        .Where(dc => newDr.Table.Columns.Contains(dc.ColumnName))
                        .ToList()
                        .ForEach(dc => newDr[dc.ColumnName] = oldDr[dc.ColumnName]);

                newDt.Rows.Add(newDr);
            }

            return newDt;
        }

    }
}
