/*
 * Fetches geometry entities from a vector data source and reprojects them into the SRID the caller
 * asks for. Each service first gets a source in one of two ways. If the GeoDataSourceInfo already
 * carries a source object, that object is used, and a blank connection string on it is filled in.
 * Otherwise the dependency resolver builds one from ProviderClass, and its SourceUri is set. The
 * layer named by SourceLayerName is then queried, and a source SRID is found from the results or
 * from the source. When that SRID differs from the target, the injected factory builds a projector
 * with the malla returned by SridInfo.GetMalla. The static StdVectorService.Transform applies that
 * projector to the entity shapes, and both services share it.
 */
namespace ZenlaVo.Common.Vector.StdVectorService
{
    using System.Linq;
    using ZenlaVo.Common.GeoDataServices;
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.Types.Interfaces;

    /// <summary>
    /// Runs parameterised queries against sources that implement IQueryVectorSource and reprojects
    /// the results.
    /// </summary>
    public class StdQueryVectorService : IQueryVectorService
    {
        private readonly IDependencyResolver dependencyResolver;
        private readonly IGeoTrfFactory geoTrfFactory;

        /// <summary>
        /// The resolver is used only when the info's DataSource is not already a usable source; the
        /// factory builds every projector.
        /// </summary>
        public StdQueryVectorService(IDependencyResolver dependencyResolver, IGeoTrfFactory geoTrfFactory)
        {
            this.dependencyResolver = dependencyResolver;
            this.geoTrfFactory = geoTrfFactory;
        }

        public System.Collections.Generic.IList<ZenlaVo.Common.Types.Geometry.IGeometryEntity> GetTransformedData(GeoDataSourceInfo dataSourceInfo, int srid, object[] parameters, System.DateTime? date)
        {
            // Same query, but useMalla2005 is false, so the default malla chosen by
            // SridInfo.GetMalla applies.
            return this.GetTransformedData(dataSourceInfo, srid, parameters, date, false);
        }

        public System.Collections.Generic.IList<ZenlaVo.Common.Types.Geometry.IGeometryEntity> GetTransformedData(GeoDataSourceInfo dataSourceInfo, int srid, object[] parameters, System.DateTime? date, bool useMalla2005)
        {
            // Get data source from geoDataService
            var queryVectorSource = this.GetQueryVectorSource(dataSourceInfo);

            // Run query
            var entities = queryVectorSource.GetGeometries(dataSourceInfo.SourceLayerName, parameters, date);

            // Transform entities to our SRID
            if (entities != null && entities.Count > 0)
            {
                // The source SRID comes from the first entity that has a shape. If every shape is
                // null, FirstOrDefault yields 0. For example, shapes in 25830 with a target of
                // 4326 give a 25830 to 4326 projector.
                var sourceSrid = entities.Where(ge => ge.Shape != null).Select(ge => ge.Shape.SRID).FirstOrDefault();

                // An SRID of 0 on either side counts as unknown, so the entities are returned
                // untouched; equal SRIDs need no projection either.
                if (sourceSrid != 0 && srid != 0 && sourceSrid != srid)
                {
                    var sourceMalla = SridInfo.GetMalla(sourceSrid, useMalla2005);
                    var projector = this.geoTrfFactory.CreateProjector(sourceSrid, srid, sourceMalla);
                    StdVectorService.Transform(entities, projector, useMalla2005);
                }

                return entities;
            }

            // Null is returned both for a null result and for an empty list, so callers never get
            // an empty list from this method.
            return null;
        }

        public ZenlaVo.Common.Types.Geometry.LayerMetadata GetQueryMetadata(GeoDataSourceInfo dataSourceInfo)
        {
            var vdc = this.GetQueryVectorSource(dataSourceInfo);

            // GetQueryVectorSource returns null when the resolved provider is not a query source,
            // and metadata is then null too.
            if (vdc != null)
                return vdc.GetQueryMetadata(dataSourceInfo.SourceLayerName);

            return null;
        }

        private ZenlaVo.Common.Types.Sources.IQueryVectorSource GetQueryVectorSource(GeoDataSourceInfo geoDataSourceInfo)
        {
            // A DataSource object attached to the info takes priority over resolving
            // ProviderClass.
            if (geoDataSourceInfo.DataSource is ZenlaVo.Common.Types.Sources.IQueryVectorSource)
            {
                if (geoDataSourceInfo.DataSource is ZenlaVo.Common.Types.Sources.IVectorSource)
                {
                    var vectorSource = geoDataSourceInfo.DataSource as ZenlaVo.Common.Types.Sources.IVectorSource;

                    // Only a blank connection string is replaced, and this writes into the
                    // DataSource object held by the info, so later calls see the change.
                    if (string.IsNullOrWhiteSpace(vectorSource.ConnectionString))
                        vectorSource.ConnectionString = geoDataSourceInfo.ConnectionString;
                }

                return geoDataSourceInfo.DataSource as ZenlaVo.Common.Types.Sources.IQueryVectorSource;
            }

            // The provider is resolved as IVectorSource, so it may lack the query interface; that
            // case is handled just below.
            var vdc = this.dependencyResolver.Resolve<ZenlaVo.Common.Types.Sources.IVectorSource>(geoDataSourceInfo.ProviderClass);
            vdc.SourceUri = geoDataSourceInfo.SourceUri;

            if (vdc is ZenlaVo.Common.Types.Sources.IQueryVectorSource)
                return vdc as ZenlaVo.Common.Types.Sources.IQueryVectorSource;

            return null;
        }
    }

    /// <summary>
    /// Fetches geometries by map extent or by attribute filter, and reprojects them and layer
    /// extents into the requested SRID.
    /// </summary>
    public class StdVectorService : IVectorService
    {
        private readonly IDependencyResolver dependencyResolver;
        private readonly IGeoTrfFactory geoTrfFactory;

        public StdVectorService(IDependencyResolver dependencyResolver, IGeoTrfFactory geoTrfFactory)
        {
            this.dependencyResolver = dependencyResolver;
            this.geoTrfFactory = geoTrfFactory;
        }

        public ZenlaVo.Common.Types.Geometry.LayerMetadata[] GetAllLayerMetadata(GeoDataSourceInfo geoDataSourceInfo)
        {
            return this.GetVectorSource(geoDataSourceInfo).LayerMetadatas;
        }

        public Types.Geometry.LayerMetadata GetLayerMetadata(GeoDataSourceInfo geoDataSourceInfo)
        {
            return this.GetVectorSource(geoDataSourceInfo).GetMetadata(geoDataSourceInfo.SourceLayerName);
        }

        public System.Collections.Generic.IList<ZenlaVo.Common.Types.Geometry.IGeometryEntity> GetTransformedData(GeoDataSourceInfo geoDataSourceInfo, int SRID, ZenlaVo.Common.Types.Geometry.DoubleBox extension, System.DateTime? date, bool useMalla2005 = false)
        {
            // BoundingBox need to be in 4326
            var bounds = extension;

            // The extent is moved to WGS84 here so its centre can be used to look up the source
            // SRID. This step always uses Malla2009, whatever useMalla2005 says.
            if (SRID != SridInfo.WGS84)
            {
                var projector = this.geoTrfFactory.CreateProjector(SRID, SridInfo.WGS84, Mallas.Malla2009);
                bounds = projector.Trf(extension);
            }

            // Get data source from geoDataService
            var vectorDataContract = this.GetVectorSource(geoDataSourceInfo);

            // The source reports its SRID for the centre of the WGS84 bounds. A negative value
            // means no SRID applies there, and the method returns null.
            var sourceSrid = vectorDataContract.GetSourceSridForPoint(geoDataSourceInfo.SourceLayerName, bounds.Center);

            if (sourceSrid < 0)
                return null;

            // One malla serves both projections below: the extent into source space and the
            // entities back out.
            var sourceMalla = SridInfo.GetMalla(sourceSrid, useMalla2005);

            // Transform bounds of map to sourceSrid to fetch it from source
            if (SRID != sourceSrid)
                extension = this.geoTrfFactory.CreateProjector(SRID, sourceSrid, sourceMalla).Trf(extension);

            // Extension now holds the extent in source coordinates, or the caller's extent when
            // the SRIDs match.
            System.Collections.Generic.IList<ZenlaVo.Common.Types.Geometry.IGeometryEntity> entities = vectorDataContract.GetGeometries(
                geoDataSourceInfo.SourceLayerName,
                sourceSrid,
                extension,
                0,
                date);

            // Entities are not null-checked here; Transform returns at once on a null list.
            if (SRID != sourceSrid)
            {
                // Transform entities to our SRID
                var projToTargetSridCrs = this.geoTrfFactory.CreateProjector(sourceSrid, SRID, sourceMalla);
                Transform(entities, projToTargetSridCrs, useMalla2005);
            }

            return entities;
        }

        /// <summary>
        /// Gets the transformed data.
        /// </summary>
        /// <param name="geoDataSourceInfo">The geo data source info.</param>
        /// <param name="SRID">The SRID.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="date">The date.</param>
        /// <param name="useMalla2005">if set to <c>true</c> [use malla2005].</param>
        /// <returns>The list of geometry entities.</returns>
        public System.Collections.Generic.IList<ZenlaVo.Common.Types.Geometry.IGeometryEntity> GetTransformedData(GeoDataSourceInfo geoDataSourceInfo, int SRID, System.Collections.Generic.IDictionary<string, string> filter, System.DateTime? date, bool useMalla2005 = false)
        {
            // Get data source from geoDataService
            var vectorDataContract = this.GetVectorSource(geoDataSourceInfo);

            // Run query
            var entities = vectorDataContract.GetGeometries(geoDataSourceInfo.SourceLayerName, filter, date);

            // Transform entities to our SRID
            if (entities != null && entities.Count > 0)
            {
                // Same source-SRID rule as in the query service: the first non-null shape decides,
                // and 0 means none was found.
                var sourceSrid = entities.Where(ge => ge.Shape != null).Select(ge => ge.Shape.SRID).FirstOrDefault();

                // Unlike the query service, a target SRID of 0 is not excluded here.
                if (sourceSrid != 0 && SRID != sourceSrid)
                {
                    var sourceMalla = SridInfo.GetMalla(sourceSrid, useMalla2005);
                    var projector = this.geoTrfFactory.CreateProjector(sourceSrid, SRID, sourceMalla);
                    Transform(entities, projector, useMalla2005);
                }
            }

            // Null and empty lists pass through unchanged, unlike the query service, which maps
            // empty to null.
            return entities;
        }

        public ZenlaVo.Common.Types.Geometry.DoubleBox GetExtension(GeoDataSourceInfo geoDataSourceInfo, int SRID, System.Collections.Generic.IDictionary<string, string> filter, System.DateTime? date, bool useMalla2005 = false)
        {
            // Get data source from geoDataService
            var vectorDataContract = this.GetVectorSource(geoDataSourceInfo);

            // Run query
            var entity = vectorDataContract.GetExtension(geoDataSourceInfo.SourceLayerName, filter, date);

            if (entity == null)
                return null;

            // The extent entity carries its own SRID, so no lookup by point is needed.
            var sourceSrid = entity.SRID;

            if (sourceSrid == SRID)
                return entity;

            var sourceMalla = SridInfo.GetMalla(sourceSrid, useMalla2005);
            var projector = this.geoTrfFactory.CreateProjector(sourceSrid, SRID, sourceMalla);
            // The entity is cast to DoubleBox so that the projector transforms it as a box.
            return projector.Trf((Types.Geometry.DoubleBox)entity);
        }

        /// <summary>
        /// Unlike GetQueryVectorSource, this returns the resolved provider without any interface
        /// check.
        /// </summary>
        private Types.Sources.IVectorSource GetVectorSource(GeoDataSourceInfo geoDataSourceInfo)
        {
            if (geoDataSourceInfo.DataSource is Types.Sources.IVectorSource)
            {
                var vectorSource = geoDataSourceInfo.DataSource as Types.Sources.IVectorSource;

                if (string.IsNullOrWhiteSpace(vectorSource.ConnectionString))
                    vectorSource.ConnectionString = geoDataSourceInfo.ConnectionString;

                return vectorSource;
            }

            var vdc = this.dependencyResolver.Resolve<Types.Sources.IVectorSource>(geoDataSourceInfo.ProviderClass);
            vdc.SourceUri = geoDataSourceInfo.SourceUri;

            return vdc;
        }

        /// <summary>
        /// Applies the projector in place to every entity whose shape is non-null; null entities
        /// and null shapes are skipped.
        /// </summary>
        public static void Transform(System.Collections.Generic.IEnumerable<ZenlaVo.Common.Types.Geometry.IGeometryEntity> geometries, ZenlaVo.Common.Types.Interfaces.IGeoTrf geoTrf, bool useMalla2005 = false)
        {
            if (geometries == null)
                return;

            foreach (var _entity in geometries)
            {
                if (_entity == null || _entity.Shape == null)
                    continue;

                // The check below uses each entity's own SRID, so a list with mixed SRIDs is
                // tested entity by entity against the projector's FromSRID.
                var sourceSrid = _entity.Shape.SRID;

                // Project Entities to target Malla / Srid if needed
                if (sourceSrid != geoTrf.FromSRID)
                {
                    var sourceMalla = SridInfo.GetMalla(sourceSrid, useMalla2005);

                    geoTrf.CreateProjector(sourceSrid, geoTrf.ToSRID, sourceMalla);
                }

                // ChangeSRID receives the geoTrf passed into this method for every remaining
                // shape, whether or not its SRID matched FromSRID.
                _entity.Shape.ChangeSRID(geoTrf);
            }
        }
    }
}
