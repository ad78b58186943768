/*
 * Memoizes projectors from an inner factory of type T, built once with its parameterless
 * constructor, in a thread-safe dictionary keyed by source system, target system and grid choice.
 * Each keyed request looks up or builds the shared projector and wraps it in a fresh CachedGeoTrf.
 * That wrapper's own CreateProjector calls come back through this factory, so they also use the
 * cache. Count and Clear act only on the dictionary, and wrappers already handed out keep the
 * projector they hold after a Clear.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Geography
{
    public class CachedGeoTrfFactory<T> : IGeoTrfFactory where T : IGeoTrfFactory, new()
    {
        private readonly IGeoTrfFactory geoTrfFactory;
        /// <summary>
        /// Source and target are boxed as object. Tuple equality compares boxed ints by value, so
        /// two calls with (4326, 25830, Malla2009) share one entry, while 4326 and the string
        /// "4326" are distinct keys.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<object, object, Mallas>, IGeoTrf> Cache;

        public CachedGeoTrfFactory()
        {
            geoTrfFactory = new T();
            Cache = new ConcurrentDictionary<Tuple<object, object, Mallas>, IGeoTrf>();
        }

        public int Count
        {
            get { return Cache.Count; }
        }

        public void Clear()
        {
            Cache.Clear();
        }

        /// <summary>
        /// Bypasses the cache and returns the inner factory's projector as built.
        /// </summary>
        public IGeoTrf CreateProjector()
        {
            return geoTrfFactory.CreateProjector();
        }

        /// <summary>
        /// Projectors are cached by the inputs themselves, so only equal requests share a cached
        /// projector.
        /// </summary>
        public IGeoTrf CreateProjector(int fromSRID, int toSRID, Mallas malla = Mallas.Malla2009)
        {
            var key = Tuple.Create<object, object, Mallas>(fromSRID, toSRID, malla);
            // Under contention GetOrAdd may run the builder more than once, but only one result is
            // stored, and that stored projector is what every caller gets.
            return new CachedGeoTrf(this, Cache.GetOrAdd(key, _ => geoTrfFactory.CreateProjector(fromSRID, toSRID, malla)));
        }

        public IGeoTrf CreateProjector(string fromWkt, string toWkt, Mallas malla = Mallas.Malla2009)
        {
            var key = Tuple.Create<object, object, Mallas>(fromWkt, toWkt, malla);
            // String WKT is compared by content, so textually different WKT for the same system
            // produce separate cache entries.
            return new CachedGeoTrf(this, Cache.GetOrAdd(key, _ => geoTrfFactory.CreateProjector(fromWkt, toWkt, malla)));
        }

        public IGeoTrf CreateProjector(string fromWkt, int toSRID, Mallas malla = Mallas.Malla2009)
        {
            var key = Tuple.Create<object, object, Mallas>(fromWkt, toSRID, malla);
            return new CachedGeoTrf(this, Cache.GetOrAdd(key, _ => geoTrfFactory.CreateProjector(fromWkt, toSRID, malla)));
        }

        public IGeoTrf CreateProjector(int fromSRID, string toWkt, Mallas malla = Mallas.Malla2009)
        {
            var key = Tuple.Create<object, object, Mallas>(fromSRID, toWkt, malla);
            return new CachedGeoTrf(this, Cache.GetOrAdd(key, _ => geoTrfFactory.CreateProjector(fromSRID, toWkt, malla)));
        }

        /// <summary>
        /// What the cache hands out: it projects with the shared projector, and re-aiming it takes
        /// the cached projector of the new pair instead of changing the shared one.
        /// </summary>
        private class CachedGeoTrf : IGeoTrf
        {
            /// <summary>
            /// Holds the caching factory, not the inner one, so re-aiming goes through the cache.
            /// </summary>
            private readonly IGeoTrfFactory factory;
            /// <summary>
            /// Reassigned by each CreateProjector overload below; other holders of the previous
            /// projector are unaffected.
            /// </summary>
            private IGeoTrf geoTrf;

            public CachedGeoTrf(IGeoTrfFactory factory, IGeoTrf geoTrf)
            {
                this.factory = factory;
                this.geoTrf = geoTrf;
            }

            public int FromSRID { get { return geoTrf.FromSRID; } }
            public int ToSRID { get { return geoTrf.ToSRID; } }
            public Mallas Malla { get { return geoTrf.Malla; } }

            public void CreateProjector(int fromSRID, int toSRID, Mallas malla = Mallas.Malla2009)
            {
                geoTrf = factory.CreateProjector(fromSRID, toSRID, malla);
            }

            public void CreateProjector(string fromWkt, string toWkt, Mallas malla = Mallas.Malla2009)
            {
                geoTrf = factory.CreateProjector(fromWkt, toWkt, malla);
            }

            public void CreateProjector(string fromWkt, int toSRID, Mallas malla = Mallas.Malla2009)
            {
                geoTrf = factory.CreateProjector(fromWkt, toSRID, malla);
            }

            public void CreateProjector(int fromSRID, string toWkt, Mallas malla = Mallas.Malla2009)
            {
                geoTrf = factory.CreateProjector(fromSRID, toWkt, malla);
            }

            /// <summary>
            /// All four transforms delegate to whichever projector geoTrf currently references.
            /// </summary>
            public DoublePoint Trf(DoublePoint x) { return geoTrf.Trf(x); }
            public DoublePoint TrfInv(DoublePoint point) { return geoTrf.TrfInv(point); }
            public DoubleBox Trf(DoubleBox box) { return geoTrf.Trf(box); }
            public DoubleBox TrfInv(DoubleBox box) { return geoTrf.TrfInv(box); }
        }
    }
}
