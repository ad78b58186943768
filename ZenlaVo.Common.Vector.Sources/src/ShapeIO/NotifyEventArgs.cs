// Stand-in for the progress arguments of the old NetTopologySuite shapefile reader and writer
// (not served); raised by the ShapeIO readers and writers of this folder.
using System;

namespace ZenlaVo.Common.ShapeIO
{
    public enum NotifyAction
    {
        CurrentItem
    }

    /// <summary>
    /// Raised once per record read or written; a listener sets Cancel to stop the run.
    /// </summary>
    public class NotifyEventArgs : EventArgs
    {
        public NotifyAction Action { get; set; }

        public long CurrentItem { get; set; }

        public long MaxItems { get; set; }

        public bool Cancel { get; set; }
    }
}
