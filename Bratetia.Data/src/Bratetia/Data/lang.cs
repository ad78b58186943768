/*
 * Gathers the cache engine's strings as compile-time constants under numbered tags. The class
 * holds no code and no state, is read only through its 55 constants, and is internal to this
 * assembly.
 */
namespace Bratetia.Data
{
    /// <summary>
    /// The cache engine's table of strings (column names, queries, file names), kept under tags;
    /// their text is not in the tree and is not recovered here: each entry reads as its tag in
    /// brackets.
    /// </summary>
    internal static class lang
    {
        /// <summary>
        /// Tags are listed in ordinal string order, not by number, and the numbers skip values, so
        /// no tag can be found by counting on from another.
        /// </summary>
        internal const string tag0003 = "[tag0003]";
        internal const string tag0006 = "[tag0006]";
        internal const string tag0007 = "[tag0007]";
        internal const string tag0008 = "[tag0008]";
        internal const string tag0009 = "[tag0009]";
        internal const string tag0010 = "[tag0010]";
        internal const string tag0011 = "[tag0011]";
        internal const string tag0012 = "[tag0012]";
        internal const string tag0013 = "[tag0013]";
        internal const string tag0014 = "[tag0014]";
        internal const string tag0015 = "[tag0015]";
        internal const string tag0016 = "[tag0016]";
        internal const string tag0019 = "[tag0019]";
        internal const string tag0020 = "[tag0020]";
        internal const string tag0022 = "[tag0022]";
        internal const string tag0023 = "[tag0023]";
        internal const string tag0024 = "[tag0024]";
        internal const string tag0025 = "[tag0025]";
        internal const string tag0026 = "[tag0026]";
        internal const string tag0027 = "[tag0027]";
        internal const string tag0028 = "[tag0028]";
        internal const string tag0029 = "[tag0029]";
        internal const string tag0030 = "[tag0030]";
        internal const string tag0031 = "[tag0031]";
        internal const string tag0033 = "[tag0033]";
        internal const string tag0034 = "[tag0034]";
        internal const string tag0035 = "[tag0035]";
        internal const string tag0036 = "[tag0036]";
        internal const string tag0037 = "[tag0037]";
        /// <summary>
        /// tag004, with three digits, is its own entry and not tag0040 or tag0004. The same holds
        /// for tag005 and tag007, which sit where ordinal order puts them.
        /// </summary>
        internal const string tag004 = "[tag004]";
        internal const string tag0040 = "[tag0040]";
        internal const string tag0041 = "[tag0041]";
        internal const string tag0042 = "[tag0042]";
        internal const string tag0043 = "[tag0043]";
        internal const string tag0044 = "[tag0044]";
        internal const string tag0045 = "[tag0045]";
        internal const string tag0046 = "[tag0046]";
        internal const string tag0047 = "[tag0047]";
        internal const string tag0048 = "[tag0048]";
        internal const string tag0049 = "[tag0049]";
        internal const string tag005 = "[tag005]";
        internal const string tag0050 = "[tag0050]";
        internal const string tag0051 = "[tag0051]";
        internal const string tag0052 = "[tag0052]";
        internal const string tag0053 = "[tag0053]";
        internal const string tag0054 = "[tag0054]";
        internal const string tag0055 = "[tag0055]";
        internal const string tag0057 = "[tag0057]";
        internal const string tag007 = "[tag007]";
        internal const string tag0098 = "[tag0098]";
        internal const string tag0099 = "[tag0099]";
        internal const string tag0299 = "[tag0299]";
        internal const string tag0300 = "[tag0300]";
        internal const string tag0901 = "[tag0901]";
        /// <summary>
        /// As with every entry here, the const value is compiled into each place that reads it, so
        /// changing it means rebuilding that code. A new tag should keep the ordinal order.
        /// </summary>
        internal const string tag0902 = "[tag0902]";
    }
}
