using System.Collections.Generic;
using Microsoft.SqlServer.Types;


namespace Indexing
{
    /// <summary>
    /// Orientation of the rings ChangeRingOrientationSink buffers.
    /// </summary>
    internal class RingOrientationHelper
    {
        /// <summary>
        /// True when the ring turns clockwise (negative signed area, shoelace formula).
        /// </summary>
        internal bool CheckRingOrientation(List<PlanarPoint> ring)
        {
            double twiceArea = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                PlanarPoint a = ring[i];
                PlanarPoint b = ring[(i + 1) % ring.Count];
                twiceArea += a.X * b.Y - b.X * a.Y;
            }
            return twiceArea < 0;
        }
    }
}
