namespace DinanetData.WcfService
{
    class AppInfo
    {
        internal const string Company = "Northwind Geodata";
        internal const string Copyright = "Copyright © " + Company + " 2009-2015";
        /// <summary>
        /// The trailing asterisk lets the build generate build and revision numbers when used as an
        /// assembly version.
        /// </summary>
        internal const string Version = "2.2.0.*";
    }
}
