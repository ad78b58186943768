/*
 * Defines a directory-selection step for an ISource with a title, which returns a bool.
 */
using System;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Types.Sources
{
    public interface ISelectDirectorySource
    {
        bool Open(ISource source, String title);
    }
}
