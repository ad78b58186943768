/*
 * Reports an exception under a caption; the longer overload also takes preformatted type, site,
 * message and trace strings.
 */
using System;

namespace ZenlaVo.Common.Types.Interfaces
{
    public interface IExceptionHandler
    {
        void HandleException(string caption, Exception exc);
        void HandleException(string caption, Exception exc, string type, string targetSite, string msg, string trace);
    }
}
