/*
 * Collects, in one sorted list, the names the data servers use for tables, columns, operations and
 * attribute types. Every value equals its constant's name, except for the type names. Each type
 * name equals Type.FullName of its type, as INTEGER equals typeof(int).FullName. Being const, each
 * value is compiled into every place that uses it.
 */
namespace Bratetia.Data
{
    /// <summary>
    /// Names of the tables and columns the SQL servers and the SpatiaLite server read and write, and
    /// the type names of layer attributes. No file holds their values: each name stands for itself,
    /// and a type name is the CLR name of the type.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The constants are kept in ordinal order of their names, ATT_ first. For instance,
        /// GEOCOLUMN sorts before GEO_COLUMN because 'C' precedes '_', so a new name belongs at its
        /// ordinal place.
        /// </summary>
        internal const string ATT_FIELD = "ATT_FIELD";
        internal const string ATT_LAYER_FIELD = "ATT_LAYER_FIELD";
        internal const string ATT_MAX_LENGTH = "ATT_MAX_LENGTH";
        internal const string ATT_MAX_VALUE = "ATT_MAX_VALUE";
        internal const string ATT_MIN_VALUE = "ATT_MIN_VALUE";
        internal const string ATT_NTYPE = "ATT_NTYPE";
        internal const string ATT_TABLE_NAME = "ATT_TABLE_NAME";
        /// <summary>
        /// Equals typeof(byte[]).FullName; the brackets are part of the string, so it matches an
        /// array column type and not System.Byte.
        /// </summary>
        internal const string BINARY = "System.Byte[]";
        internal const string BOOLEAN = "System.Boolean";
        internal const string BYTE = "System.Byte";
        internal const string CATALOG_TABLE_NAME = "CATALOG_TABLE_NAME";
        internal const string CD_COORD_X = "CD_COORD_X";
        internal const string CD_COORD_Y = "CD_COORD_Y";
        /// <summary>
        /// Named CLSID, but its value is the full name of System.Guid, so a Guid column type
        /// matches it.
        /// </summary>
        internal const string CLSID = "System.Guid";
        internal const string CSITIO = "CSITIO";
        internal const string DATE_TIME = "System.DateTime";
        internal const string DECIMAL = "System.Decimal";
        internal const string DNCATALOG_TABLE_NAME = "DNCATALOG_TABLE_NAME";
        internal const string DOUBLE = "System.Double";
        internal const string FIELD_CAT_LAYERID = "FIELD_CAT_LAYERID";
        internal const string FIELD_CBNOID = "FIELD_CBNOID";
        internal const string FIELD_CD_SEG = "FIELD_CD_SEG";
        internal const string FIELD_CODH_STR = "FIELD_CODH_STR";
        internal const string FIELD_COLUMN_NAME = "FIELD_COLUMN_NAME";
        internal const string FIELD_DATE = "FIELD_DATE";
        internal const string FIELD_DEC_CBN = "FIELD_DEC_CBN";
        internal const string FIELD_DENIEGO = "FIELD_DENIEGO";
        internal const string FIELD_EDAT = "FIELD_EDAT";
        internal const string FIELD_EDAT_TYPE = "FIELD_EDAT_TYPE";
        internal const string FIELD_ENDOID = "FIELD_ENDOID";
        internal const string FIELD_GEOM_MAX1 = "FIELD_GEOM_MAX1";
        internal const string FIELD_GEOM_MAX2 = "FIELD_GEOM_MAX2";
        internal const string FIELD_GEOM_MIN1 = "FIELD_GEOM_MIN1";
        internal const string FIELD_GEOM_MIN2 = "FIELD_GEOM_MIN2";
        internal const string FIELD_HISTORICO = "FIELD_HISTORICO";
        internal const string FIELD_LAYERID = "FIELD_LAYERID";
        internal const string FIELD_MIGRATED_ID = "FIELD_MIGRATED_ID";
        internal const string FIELD_NEW_OID = "FIELD_NEW_OID";
        internal const string FIELD_NIX = "FIELD_NIX";
        internal const string FIELD_NUMERIC_DECI = "FIELD_NUMERIC_DECI";
        internal const string FIELD_THE_GEOM = "FIELD_THE_GEOM";
        internal const string FIELD_TOP_LEV_DIR_STR = "FIELD_TOP_LEV_DIR_STR";
        internal const string FIELD_TRANS_ID = "FIELD_TRANS_ID";
        internal const string FIELD_TYPE = "FIELD_TYPE";
        /// <summary>
        /// Each FIELD_UH_ name has a FIELD_ counterpart with the same tail (CBNOID, DENIEGO,
        /// HISTORICO, NEW_OID, TRANS_ID, UOID), six pairs in all.
        /// </summary>
        internal const string FIELD_UH_CBNOID = "FIELD_UH_CBNOID";
        internal const string FIELD_UH_DENIEGO = "FIELD_UH_DENIEGO";
        internal const string FIELD_UH_HISTORICO = "FIELD_UH_HISTORICO";
        internal const string FIELD_UH_NEW_OID = "FIELD_UH_NEW_OID";
        internal const string FIELD_UH_TRANS_ID = "FIELD_UH_TRANS_ID";
        internal const string FIELD_UH_UOID = "FIELD_UH_UOID";
        internal const string FIELD_UOID = "FIELD_UOID";
        internal const string FIELD_USER_NAME = "FIELD_USER_NAME";
        /// <summary>
        /// GEOCOLUMN and GEO_COLUMN differ only by the underscore, and GEOMETRYMAY and
        /// GEO_COLUMNMAY add the suffix MAY to GEOMETRY and GEO_COLUMN; each is a distinct key, and
        /// no two of them compare equal.
        /// </summary>
        internal const string GEOCOLUMN = "GEOCOLUMN";
        internal const string GEOMETRY = "GEOMETRY";
        internal const string GEOMETRYMAY = "GEOMETRYMAY";
        internal const string GEO_COLUMN = "GEO_COLUMN";
        internal const string GEO_COLUMNMAY = "GEO_COLUMNMAY";
        internal const string H_TABLE_NAME = "H_TABLE_NAME";
        internal const string ID_FIELD = "ID_FIELD";
        internal const string INITIALIZE_GEO_HISTORY = "INITIALIZE_GEO_HISTORY";
        /// <summary>
        /// INT16, INT64 and INTEGER are System.Int16, System.Int64 and System.Int32; the name
        /// INTEGER, not INT32, carries the 32-bit type.
        /// </summary>
        internal const string INT16 = "System.Int16";
        internal const string INT64 = "System.Int64";
        internal const string INTEGER = "System.Int32";
        internal const string IX_ID = "IX_ID";
        internal const string LAYER_FIELD = "LAYER_FIELD";
        internal const string LOG_ADD = "LOG_ADD";
        internal const string LOG_LAYER_CHANGED = "LOG_LAYER_CHANGED";
        /// <summary>
        /// SINGLE is the full name of the 32-bit float type, DOUBLE that of the 64-bit one.
        /// </summary>
        internal const string SINGLE = "System.Single";
        internal const string SRID_COLUMN_NAME = "SRID_COLUMN_NAME";
        internal const string STRING = "System.String";
        /// <summary>
        /// The digits are part of the name and sort as text, so TABLE_1253 precedes TABLE_651.
        /// </summary>
        internal const string TABLE_1253 = "TABLE_1253";
        internal const string TABLE_651 = "TABLE_651";
        internal const string TABLE_DYNAMIC_COLUMNS_PG = "TABLE_DYNAMIC_COLUMNS_PG";
        internal const string TABLE_LAYER_PROPERTIES = "TABLE_LAYER_PROPERTIES";
        internal const string TABLE_LOG = "TABLE_LOG";
        internal const string TABLE_SYNC_LOG = "TABLE_SYNC_LOG";
        internal const string TABLE_UPDATE_HISTORY = "TABLE_UPDATE_HISTORY";
        /// <summary>
        /// Of the _PG names, only TABLE_UPDATE_HISTORY_PG has a twin without the suffix,
        /// TABLE_UPDATE_HISTORY.
        /// </summary>
        internal const string TABLE_UPDATE_HISTORY_PG = "TABLE_UPDATE_HISTORY_PG";
        internal const string TABLE_UPDATE_ID_HISTORY_NEW = "TABLE_UPDATE_ID_HISTORY_NEW";
        internal const string TRANSACTION_PREPARE_FOR_CENTER = "TRANSACTION_PREPARE_FOR_CENTER";
        /// <summary>
        /// UH_ADD, UH_DELETE, UH_MODIFY and UH_UPDATE are four separate values, and LOG_ADD is a
        /// different key from UH_ADD.
        /// </summary>
        internal const string UH_ADD = "UH_ADD";
        internal const string UH_DELETE = "UH_DELETE";
        internal const string UH_MODIFY = "UH_MODIFY";
        internal const string UH_UPDATE = "UH_UPDATE";
    }
}
