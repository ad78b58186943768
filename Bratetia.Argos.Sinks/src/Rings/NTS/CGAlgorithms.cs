using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm;

namespace Bratetia.Argos.Sinks.Rings.NTS
{
    /// <summary>
    /// Computational-geometry tests on rings, handed on to NetTopologySuite.
    /// </summary>
    public class CGAlgorithms
    {
        /// <summary>
        /// True when the closed ring (first point repeated last, at least four points) winds
        /// counterclockwise.
        /// </summary>
        public bool IsCCW(IEnumerable<Coordinate> ring)
        {
            return Orientation.IsCCW(ring.ToArray());
        }
    }
}
