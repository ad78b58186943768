/*
 * Gathers, as compile-time constants, the identifiers that the SQL servers' queries use for the
 * catalogue, all in one nested class. The class holds no code and no state, and it is only ever
 * read through its constants.
 */
namespace Bratetia.Data
{
    /// <summary>
    /// Names of the catalogue tables and columns the SQL servers read, kept under hashed names;
    /// their text is not in the tree and is not recovered here: each entry reads as its name in
    /// brackets.
    /// </summary>
    internal static class ProxyServerXML
    {
        /// <summary>
        /// All 43 entries sit in this nested class, so each one is reached as
        /// ProxyServerXML._UtilDocument followed by the entry name. Both classes are internal,
        /// which keeps these names inside this assembly and any assembly it opens its internals to.
        /// </summary>
        internal static class _UtilDocument
        {
            /// <summary>
            /// Being a const, each value is compiled into every place that uses it. After changing
            /// one, the code that reads it has to be rebuilt before it sees the new text.
            /// </summary>
            internal const string __n0d92cb18364bb7e50f2e7f6e = "[__n0d92cb18364bb7e50f2e7f6e]";
            internal const string __n17b9271d7c55e8c3ff76e27f = "[__n17b9271d7c55e8c3ff76e27f]";
            internal const string __n2624c7a9c9f4c4053430ec90 = "[__n2624c7a9c9f4c4053430ec90]";
            internal const string __n2aa3042336026d21b03f821d = "[__n2aa3042336026d21b03f821d]";
            internal const string __n2d5cc046c97ec7e5d779e7c8 = "[__n2d5cc046c97ec7e5d779e7c8]";
            internal const string __n3080c812a09ee5c5dd35908c = "[__n3080c812a09ee5c5dd35908c]";
            internal const string __n357575b0baa53f5f204ec9c1 = "[__n357575b0baa53f5f204ec9c1]";
            internal const string __n3d9826b8d61ac5b70f99ec00 = "[__n3d9826b8d61ac5b70f99ec00]";
            internal const string __n42bb609ae56d5f1e9a6e10c3 = "[__n42bb609ae56d5f1e9a6e10c3]";
            internal const string __n4309f3b0c8f5b928b491c8a0 = "[__n4309f3b0c8f5b928b491c8a0]";
            internal const string __n451736364aa789bb8cb49f63 = "[__n451736364aa789bb8cb49f63]";
            internal const string __n459b4e4c9dcd22cede4602c3 = "[__n459b4e4c9dcd22cede4602c3]";
            internal const string __n521fafefed94a6a9e4e4c745 = "[__n521fafefed94a6a9e4e4c745]";
            internal const string __n546f06d16cfd941630642d8e = "[__n546f06d16cfd941630642d8e]";
            internal const string __n5aecb9d0e380d1140dc58efe = "[__n5aecb9d0e380d1140dc58efe]";
            internal const string __n72fb3deb64026d9f405ef1c2 = "[__n72fb3deb64026d9f405ef1c2]";
            internal const string __n79c8ea4c5bf0da197ee38355 = "[__n79c8ea4c5bf0da197ee38355]";
            internal const string __n7d03af5d98692c45e44a84dd = "[__n7d03af5d98692c45e44a84dd]";
            internal const string __n86320feead03cbf42e6846fd = "[__n86320feead03cbf42e6846fd]";
            internal const string __n88d860415d6581fb96dbfc45 = "[__n88d860415d6581fb96dbfc45]";
            internal const string __n8b4bc0eee05298e58c558bd6 = "[__n8b4bc0eee05298e58c558bd6]";
            internal const string __n8f49191a14579e221aba0b3f = "[__n8f49191a14579e221aba0b3f]";
            internal const string __n9270fc84fb244313e12313f8 = "[__n9270fc84fb244313e12313f8]";
            internal const string __n93c26030ab0e626a7f425f25 = "[__n93c26030ab0e626a7f425f25]";
            internal const string __n94e416082fd014cf43867ece = "[__n94e416082fd014cf43867ece]";
            internal const string __na50554c11c02a3b0f6684d35 = "[__na50554c11c02a3b0f6684d35]";
            internal const string __nafb81db3063cb019132e0d14 = "[__nafb81db3063cb019132e0d14]";
            internal const string __nb16e1e115e3464a69a54fe29 = "[__nb16e1e115e3464a69a54fe29]";
            internal const string __nbb7f4ed983993f43988827c6 = "[__nbb7f4ed983993f43988827c6]";
            internal const string __nc8b15f9e3913a66ba29ab3c8 = "[__nc8b15f9e3913a66ba29ab3c8]";
            internal const string __ncbb3d9257fc698dff1901cfa = "[__ncbb3d9257fc698dff1901cfa]";
            internal const string __nccb16efbdc8e2157a8b6ac63 = "[__nccb16efbdc8e2157a8b6ac63]";
            internal const string __nd4e7de0add894b2af325d4c9 = "[__nd4e7de0add894b2af325d4c9]";
            internal const string __nd6a5180d91238fbc9e7c30e9 = "[__nd6a5180d91238fbc9e7c30e9]";
            internal const string __nd709fd686b008b5448404081 = "[__nd709fd686b008b5448404081]";
            internal const string __nd8344dbbb84fc7e9adf02e9e = "[__nd8344dbbb84fc7e9adf02e9e]";
            internal const string __ne0b22b1005b761909d524140 = "[__ne0b22b1005b761909d524140]";
            internal const string __ne607f05cf57d64ee23be7aa2 = "[__ne607f05cf57d64ee23be7aa2]";
            internal const string __nefdbb692a9fdbbfda335408d = "[__nefdbb692a9fdbbfda335408d]";
            internal const string __nf307c8528e28ea89da00fd38 = "[__nf307c8528e28ea89da00fd38]";
            internal const string __nf9c03fcaf0a83d033d39b5fb = "[__nf9c03fcaf0a83d033d39b5fb]";
            internal const string __nfc534a1e09fa61f1a7da21ab = "[__nfc534a1e09fa61f1a7da21ab]";
            /// <summary>
            /// This is the last entry in ascending name order. Every name shares the __n prefix and
            /// the same length, so a new entry can be slotted in by that order, and a repeated name
            /// would not compile.
            /// </summary>
            internal const string __nff51bf6e6c73a6648fb5abfc = "[__nff51bf6e6c73a6648fb5abfc]";
        }
    }
}
