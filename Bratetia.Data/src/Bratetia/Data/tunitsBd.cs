namespace Bratetia.Data
{
    /// <summary>
    /// Type names of layer attributes, as the OLE DB server maps them: the CLR name of each type.
    /// </summary>
    internal static class tunitsBd
    {
        internal const string stringbinary = "System.Byte[]";
        internal const string stringbooleano = "System.Boolean";
        internal const string stringbyte = "System.Byte";
        internal const string stringcadena = "System.String";
        internal const string stringdecimal = "System.Decimal";
        internal const string stringdoble = "System.Double";
        internal const string stringentero16 = "System.Int16";
        internal const string stringentero32 = "System.Int32";
        internal const string stringentero64 = "System.Int64";
        internal const string stringfecha = "System.DateTime";
        internal const string stringfloat = "System.Single";
    }
}
