namespace Bratetia.Data
{
    /// <summary>
    /// Codes of the column types of the cache tables; each one distinct.
    /// </summary>
    internal static class TipoDef
    {
        internal const short CHAR = 1;
        internal const short DATE = 2;
        internal const short INT16 = 3;
        internal const short INT32 = 4;
        internal const short INT64 = 5;
        internal const short INT8 = 6;
        internal const short LONG = 7;
        internal const short UINT8 = 8;
        internal const short VARCHAR = 9;
    }
}
