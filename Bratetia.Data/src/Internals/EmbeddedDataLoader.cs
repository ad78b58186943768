namespace Internals
{
    /// <summary>
    /// The strings this assembly keeps hidden in its embedded resource. That resource is not in
    /// the tree and its strings are not decoded here: each entry reads as its number in brackets.
    /// </summary>
    internal static class EmbeddedDataLoader
    {
        internal static string di(int entry)
        {
            return "[" + entry + "]";
        }

        internal static string GetString(int entry)
        {
            return di(entry);
        }
    }
}
