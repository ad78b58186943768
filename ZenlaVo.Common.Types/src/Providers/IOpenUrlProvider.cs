/*
 * Opens a URL into an IProvider, either returning a bool directly or asynchronously through a
 * callback that receives the result and the provider.
 */
using System;

namespace ZenlaVo.Common.Types.Providers
{
    public interface IOpenUrlProvider
    {
        bool Open(IProvider provider, string caption);
        void OpenAsync(IProvider provider, string caption, Action<bool, IProvider> callback);
    }
}
