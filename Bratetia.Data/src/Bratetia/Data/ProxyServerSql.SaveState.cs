namespace Bratetia.Data
{
    public abstract partial class ProxyServerSql
    {
        /// <summary>Application name and version of the last compatibility check ("NAME:VERSION").</summary>
        private string akj, akk;
        /// <summary>False once the table of proxy ranges has failed to load.</summary>
        private bool proxyRangesAvailable = true;
        /// <summary>When set, a save needs its pre-save hook.</summary>
        private bool saveHookRequired = false;
    }
}
