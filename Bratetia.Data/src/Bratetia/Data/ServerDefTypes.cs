namespace Bratetia.Data
{
    /// <summary>
    /// Kinds of entries of the internal catalogue's Dmod table.
    /// </summary>
    internal static class ServerDefTypes
    {
        internal const string PROPDESCRIPTIONS = "PROPDESCRIPTIONS";
        internal const string SRIDPENINSULA = "SRIDPENINSULA";
        internal const string VERSIONS = "VERSIONS";
    }
}
