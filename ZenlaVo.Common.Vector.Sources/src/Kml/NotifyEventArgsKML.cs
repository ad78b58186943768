/*
 * Progress state shared by one read or write: which stage, items done out of total, and a Cancel
 * flag that handlers set.
 */
using System;
using ZenlaVo.Common.KmlLibrary.Feature;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Vector.Sources.Kml
{
    public class NotifyEventArgsKML : EventArgs
    {
        public string FileName { get; set; }

        public NotifyAction Action { get; set; }

        public long CurrentItem { get; set; }

        public long MaxItems { get; set; }

        public bool Cancel { get; set; }
    }
}
