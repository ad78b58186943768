/*
 * Holds numbered text entries as internal constants that the data servers read instead of
 * literals. Each constant is named by its number with a leading underscore, and its value is that
 * number in square brackets. Being const, every value is built into the code that uses it, so
 * changing one takes a rebuild of those users.
 */
namespace Bratetia.Data
{
    /// <summary>
    /// Strings of the data servers kept under numbers; their text is not in the tree and is not
    /// recovered here: each entry reads as its number in brackets.
    /// </summary>
    internal static class DictEsp
    {
        /// <summary>
        /// The entries are listed in ordinal text order, not numeric order, so _11550 comes before
        /// _2167; keep that order when adding an entry so it can be found by eye.
        /// </summary>
        internal const string _11550 = "[11550]";
        internal const string _14833 = "[14833]";
        internal const string _15607 = "[15607]";
        internal const string _16070 = "[16070]";
        internal const string _2167 = "[2167]";
        internal const string _2170 = "[2170]";
        internal const string _2195 = "[2195]";
        internal const string _2198 = "[2198]";
        internal const string _2289 = "[2289]";
        internal const string _22987 = "[22987]";
        internal const string _23071 = "[23071]";
        internal const string _23074 = "[23074]";
        internal const string _33236 = "[33236]";
        internal const string _33261 = "[33261]";
        internal const string _33276 = "[33276]";
        internal const string _34507 = "[34507]";
        /// <summary>
        /// Text order is why _379 sits after _34507: "37" sorts after "34" whatever the lengths.
        /// </summary>
        internal const string _379 = "[379]";
        internal const string _40655 = "[40655]";
        internal const string _44671 = "[44671]";
        internal const string _46338 = "[46338]";
        internal const string _46548 = "[46548]";
        internal const string _46575 = "[46575]";
        internal const string _46688 = "[46688]";
        internal const string _46695 = "[46695]";
        internal const string _46744 = "[46744]";
        internal const string _46791 = "[46791]";
        internal const string _46808 = "[46808]";
        internal const string _46837 = "[46837]";
        internal const string _46967 = "[46967]";
        internal const string _47068 = "[47068]";
        internal const string _47101 = "[47101]";
        internal const string _47108 = "[47108]";
        internal const string _47123 = "[47123]";
        internal const string _47158 = "[47158]";
        internal const string _47197 = "[47197]";
        internal const string _47278 = "[47278]";
        internal const string _47295 = "[47295]";
        internal const string _47386 = "[47386]";
        internal const string _47419 = "[47419]";
        internal const string _47593 = "[47593]";
        internal const string _47632 = "[47632]";
        internal const string _47635 = "[47635]";
        internal const string _47654 = "[47654]";
        internal const string _47679 = "[47679]";
        internal const string _47698 = "[47698]";
        internal const string _47749 = "[47749]";
        internal const string _5321 = "[5321]";
        internal const string _5864 = "[5864]";
        internal const string _6561 = "[6561]";
        internal const string _715 = "[715]";
        internal const string _785 = "[785]";
        internal const string _8915 = "[8915]";
        /// <summary>
        /// The bracket form matches StringTable.di, so _92 here and StringTable.di(92) give the
        /// same "[92]".
        /// </summary>
        internal const string _92 = "[92]";
        internal const string _9522 = "[9522]";
    }
}
