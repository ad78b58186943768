/*
 * Defines opening an ISource by URL with a caption, either blocking for a bool result or through a
 * callback that receives the outcome and the source.
 */
using System;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Types.Sources
{
    public interface IOpenUrlSource
    {
        bool Open(ISource source, string caption);
        void OpenAsync(ISource source, String caption, Action<Boolean, ISource> callback);
    }
}
