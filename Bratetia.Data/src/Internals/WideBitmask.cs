namespace Internals
{
    /// <summary>Two 64-bit halves: a page's position in its file and the position of its saved copy.</summary>
    internal class WideBitmask
    {
        internal ulong LowBits;
        internal ulong HighBits;
    }
}
