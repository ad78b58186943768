/*
 * Carries a connection string and a read-only flag for a database provider.
 */
#region Imports

using ZenlaVo.Common.Types.Interfaces;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    public class DbProviderInnerSettings
    {
        #region Properties

        public string ConnectionString { get; set; }

        public bool ReadOnly { get; set; }

        #endregion
    }
}
