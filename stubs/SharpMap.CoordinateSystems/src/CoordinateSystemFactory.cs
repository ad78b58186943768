// Stand-in for SharpMap's CoordinateSystemFactory: reads a WKT definition with ProjNET and
// gives it back through the GeoAPI interfaces.
using System;
using GeoAPI.CoordinateSystems;
using Pn = ProjNet.CoordinateSystems;

namespace SharpMap.CoordinateSystems
{
    public class CoordinateSystemFactory
    {
        private readonly Pn.CoordinateSystemFactory factory = new Pn.CoordinateSystemFactory();

        /// <summary>Throws when the text is no coordinate system ProjNET reads.</summary>
        public ICoordinateSystem CreateFromWkt(string wkt)
        {
            var cs = factory.CreateFromWkt(wkt);
            if (cs == null)
                throw new ArgumentException("WKT is no coordinate system", nameof(wkt));
            return CoordinateSystem.Wrap(cs);
        }
    }
}
