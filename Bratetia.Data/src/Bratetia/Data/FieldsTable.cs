/*
 * Holds the column names that geometry locking looks up in the catalogue and layer tables, as
 * internal constants. Each value is its identifier spelled exactly, mixed casing included, as with
 * cInicio and Idxname. Renaming a constant leaves the column it names unchanged, and editing a
 * value changes the column looked up.
 */
namespace Bratetia.Data
{
    /// <summary>
    /// Column names of the catalogue and layer tables that geometry locking reads. No file holds
    /// their values: each name stands for itself.
    /// </summary>
    internal static class FieldsTable
    {
        /// <summary>
        /// Because each value equals its name, a lookup fails only when the table lacks that
        /// column, not through a mismatch between name and value.
        /// </summary>
        internal const string BlockReferenceLayer = "BlockReferenceLayer";
        internal const string DN_Dictionary1 = "DN_Dictionary1";
        internal const string DN_LAYERREFERENCE = "DN_LAYERREFERENCE";
        internal const string Idxname = "Idxname";
        internal const string JustificationCode = "JustificationCode";
        internal const string Oid = "Oid";
        internal const string Oid_Old_Database = "Oid_Old_Database";
        internal const string PK = "PK";
        internal const string PKCatalog = "PKCatalog";
        internal const string Shape = "Shape";
        internal const string X1EVENT = "X1EVENT";
        internal const string X2EVENT = "X2EVENT";
        internal const string Y1EVENT = "Y1EVENT";
        internal const string Y2EVENT = "Y2EVENT";
        internal const string cInicio = "cInicio";
        internal const string marginx1 = "marginx1";
        internal const string marginx2 = "marginx2";
        internal const string marginy1 = "marginy1";
        internal const string marginy2 = "marginy2";
        internal const string orderEndsLayer = "orderEndsLayer";
        internal const string rInicio = "rInicio";
    }
}
