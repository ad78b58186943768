/*
 * No-op IOpenUrlProvider: Open reports success without doing anything, and OpenAsync returns
 * without invoking its callback.
 */
#region Imports

using System;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    public class EmptyOpenUrlProvider : IOpenUrlProvider
    {
        #region Methods

        public bool Open(IProvider provider, string caption)
        {
            return true;
        }

        public void OpenAsync(IProvider provider, string caption, Action<bool, IProvider> callback)
        {
        }

        #endregion
    }
}
