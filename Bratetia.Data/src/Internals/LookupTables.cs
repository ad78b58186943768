using System.Collections.Generic;

namespace Internals
{
    /// <summary>Lookup tables built once and shared.</summary>
    internal static class LookupTables
    {
        /// <summary>Index of each type name the SQL Server access maps to a SQL type.</summary>
        internal static Dictionary<string, int> ErrorIndexes;
    }
}
