using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Geography
{
    /// <summary>
    /// Plain factory: each call builds and configures a new StdGeoTrf without caching; wrap it in
    /// CachedGeoTrfFactory to share instances.
    /// </summary>
    public class GeoTrfFactory : IGeoTrfFactory
    {
        /// <summary>
        /// Returns an unconfigured projector that the caller must set up.
        /// </summary>
        public IGeoTrf CreateProjector()
        {
            return new StdGeoTrf();
        }

        /// <param name="fromSrid">Origen de la proyección</param>
        /// <param name="toSrid">Destino de la proyección</param>
        /// <param name="malla">Párametro que indica las mallas de rejilla que se desean aplicar</param>
        public IGeoTrf CreateProjector(int fromSrid, int toSrid, Mallas malla = Mallas.Malla2009)
        {
            var res = new StdGeoTrf();
            // The grid choice is passed to the projector so ED50 conversions use the requested
            // NTv2 set.
            res.CreateProjector(fromSrid, toSrid, malla);
            return res;
        }


        /// <summary>
        ///   Creates a projector between two systems
        /// </summary>
        /// <param name="fromWkt"> source system </param>
        /// <param name="toWkt"> destination system, usually a system in meters </param>
        /// <param name="malla"> Indica si se desea usar mallas </param>
        public IGeoTrf CreateProjector(string fromWkt, string toWkt, Mallas malla = Mallas.Malla2009)
        {
            var res = new StdGeoTrf();
            res.CreateProjector(fromWkt, toWkt, malla);
            return res;
        }

        /// <summary>
        ///   Creates a projector between two systems
        /// </summary>
        /// <param name="fromWkt"> source system </param>
        /// <param name="toSrid"> destination system, usually a system in meters </param>
        /// <param name="malla"> Indica si se desea usar mallas </param>
        public IGeoTrf CreateProjector(string fromWkt, int toSrid, Mallas malla = Mallas.Malla2009)
        {
            var res = new StdGeoTrf();
            res.CreateProjector(fromWkt, toSrid, malla);
            return res;
        }

        /// <summary>
        ///   Creates a projector between two systems
        /// </summary>
        /// <param name="fromSrid"> source system </param>
        /// <param name="toWkt"> destination system, usually a system in meters </param>
        /// <param name="malla"> Indica si se desea usar mallas </param>
        public IGeoTrf CreateProjector(int fromSrid, string toWkt, Mallas malla = Mallas.Malla2009)
        {
            var res = new StdGeoTrf();
            res.CreateProjector(fromSrid, toWkt, malla);
            return res;
        }
    }
}
