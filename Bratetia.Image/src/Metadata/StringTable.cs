namespace Metadata
{
    /// <summary>
    /// The strings this assembly keeps hidden in its embedded resource. That resource is not in
    /// the tree and its strings are not decoded here: each entry reads as its number in brackets.
    /// </summary>
    internal static class StringTable
    {
        internal static string bp(int entry)
        {
            return "[" + entry + "]";
        }
    }
}
