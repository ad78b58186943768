namespace Bratetia.Data
{
    /// <summary>
    /// Names of the tables, columns and values of the security description the ASPX server sends.
    /// </summary>
    internal static class AccesoASPXStatic
    {
        internal const string Objects = "Objects";
        internal const string Properties = "Properties";
        internal const string PropertyName = "PropertyName";
        internal const string PropertyValue = "PropertyValue";
        internal const string Security = "Security";
        internal const string Yes = "Yes";
        internal const string CodigoError = "CodigoError";
    }

    /// <summary>Keys of the values the ASPX server's request methods answer.</summary>
    internal static class AccesoAspx_RequestMethodKeys
    {
        internal static string getDataSetKey() { return "getDataSetKey"; }
    }
}
