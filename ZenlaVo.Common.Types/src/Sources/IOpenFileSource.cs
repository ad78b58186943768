/*
 * Defines an open-file step that takes an ISource, a title, a filter and a multi-select flag, and
 * returns a success flag.
 */
using System;

namespace ZenlaVo.Common.Types.Sources
{
    public interface IOpenFileSource
    {
        Boolean Open(ISource source, String title, String filter, Boolean multiSelect);
        bool CheckFileExists { get; set; }
    }
}
