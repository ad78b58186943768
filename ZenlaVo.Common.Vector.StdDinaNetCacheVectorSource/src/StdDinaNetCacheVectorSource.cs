/*
 * A read-only IVectorSource that serves layers, attributes and extents from a cache read by
 * CacheReader. Setting SourceUri loads the cache, and nearly every query then delegates to the
 * loaded cacheReader, so SourceUri must be set first. Outside a desktop process, all instances
 * share one static reader built on the first load, and later paths do not replace it. Shapes and
 * boxes are tagged with PeninsulaSrid or with WGS84, split at an X value of -12. Write operations
 * return false or throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Sources;

namespace ZenlaVo.Common.Vector.StdDinaNetCacheVectorSource
{
    public class StdDinaNetCacheVectorSource : IVectorSource
    {
        /// <summary>
        /// Process-wide reader, used only when Helpers.IsDesktopApp() is false. It is created once
        /// and then reused by every instance.
        /// </summary>
        private static CacheReader staticCacheReader;
        private CacheReader cacheReader;
        private Uri sourceUri;

        /// <summary>
        /// The setter loads the data at once from the URI's LocalPath, so assigning null throws.
        /// </summary>
        public Uri SourceUri
        {
            get { return sourceUri; }
            set
            {
                sourceUri = value;
                LoadData(sourceUri.LocalPath);
            }
        }

        /// <summary>
        /// Layers whose entity type is None (tables) are left out of this list.
        /// </summary>
        public string[] Layers
        {
            get
            {
                return
                    LayerMetadatas.Where(metadata => metadata.EntityType != GeometryType.None)
                        .Select(metadata => metadata.LayerName)
                        .ToArray();
            }
        }

        public bool OpenConnection()
        {
            return false;
        }

        public GeometryType GetGeometryType(string layerName)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// The layer name is ignored. A point whose X is -12 or more, or NaN, gets PeninsulaSrid;
        /// for example X = -3 gives PeninsulaSrid, while X = -15 gives WGS84.
        /// </summary>
        public int GetSourceSridForPoint(string layerName, DoublePoint wgs84LonLatPoint)
        {
            bool isPeninsula = !(wgs84LonLatPoint.X < -12);
            return isPeninsula ? PeninsulaSrid : SridInfo.WGS84;
        }

        /// <summary>
        /// maxGeometries is not passed on, so the reader decides how many geometries come back.
        /// </summary>
        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, int maxGeometries, DateTime? date)
        {
            return cacheReader.GetGeometries(layerName, srid, extension, date);
        }

        public IList<IGeometryEntity> GetGeometries(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            return cacheReader.GetGeometries(layerName, filter, date);
        }

        /// <summary>
        /// Builds shapeless entities, one per matching row. ToArray runs the query inside the using
        /// block, so every row is read before the DataTable is disposed.
        /// </summary>
        public IList<IGeometryEntity> GetAttributes(string tableName, IDictionary<string, string> filter, DateTime? date)
        {
            using (DataTable dataTable = cacheReader.DataTableByAttributes(tableName, filter, date))
            {
                var metadata = GetMetadata(tableName);
                return dataTable.Rows.Cast<DataRow>().Select(row => GetGeometryEntity(row, metadata)).ToArray();
            }
        }

        public LayerMetadata[] LayerMetadatas { get { return cacheReader.LayerMetadatas; } }
        public LayerMetadata GetMetadata(string layerName)
        {
            return cacheReader.GetLayerMetadata(layerName);
        }

        /// <summary>
        /// A null or empty filter returns the extent of the whole cache; otherwise the extent is
        /// the union of the boxes of the matching rows.
        /// </summary>
        public BoxEntity GetExtension(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            if (filter != null && filter.Count > 0)
                return GetBox(layerName, filter, date);
            else
                return GetTotalExtension();
        }

        public bool OpenSource()
        {
            throw new NotImplementedException();
        }

        public string ConnectionString { get; set; }
        /// <summary>
        /// The setter discards the value, so the source always reports read-only.
        /// </summary>
        public bool ReadOnly { get { return true; } set { } }

        public bool UpdateGeometry(string layerName, IGeometryEntity entity)
        {
            return false; // Actualmente la cache es de solo lectura
        }

        public bool DeleteGeometry(string layerName, IGeometryEntity geometryEntity)
        {
            return false; // Actualmente la cache es de solo lectura
        }

        public void Delete(string layerName, IDictionary<string, object> criteria)
        {
            throw new NotImplementedException();
        }

        public void Insert(string layerName, IEnumerable<IGeometryEntity> entities)
        {
            throw new NotImplementedException();
        }

        public IGeometryEntity CreateGeometry(string layerName, IGeometryEntity newEntity)
        {
            throw new NotImplementedException();
        }

        public void UnloadProvider()
        {
            // DinaNetCache no admite descarga con provider
        }
        public void UnloadSource()
        {
            // DinaNetCache no admite descarga de fuentes
        }

        public void UnloadLayer(string layerName)
        {
            // DinaNetCache no admite descarga de layers
        }

        public bool Save(string layerName)
        {
            throw new NotImplementedException();
        }
        public void SaveAs(string layerName, string fileName, IList<IGeometryEntity> entities)
        {
            throw new NotImplementedException();
        }
        public string[] GetFiles(string layerName)
        {
            return null;
        }

        public bool LayerModified(string layerName)
        {
            throw new NotImplementedException();
        }

        public StdDinaNetCacheVectorSource(IGeoTrfFactory geoTrfFactory)
        {
            this.geoTrfFactory = geoTrfFactory;
        }        

        /// <summary>
        /// Reads 0 until SourceUri has been set and a reader exists.
        /// </summary>
        public int PeninsulaSrid { get { if (cacheReader != null) return cacheReader.PeninsulaSrid; else return 0; } }

        /// <summary>
        /// Builds a projector from PeninsulaSrid to toSrid, passing the value from
        /// SridInfo.GetMalla for the source SRID.
        /// </summary>
        public IGeoTrf GetCacheProjector(int toSrid)
        {
            var mallaCacheSource = SridInfo.GetMalla(PeninsulaSrid, true);
            return geoTrfFactory.CreateProjector(PeninsulaSrid, toSrid, mallaCacheSource);
        }

        /// <summary>
        /// The entity gets a null shape. ID is set from DN_OID only when the metadata lists that
        /// attribute; otherwise it keeps its default.
        /// </summary>
        private static IGeometryEntity GetGeometryEntity(DataRow row, LayerMetadata metadata)
        {
            var attributes = metadata.AttributeInfos.Select(attributeInfo => row[attributeInfo.Name]).ToArray();
            var entity = new GeometryEntity(null, metadata, attributes);
            if (metadata.ExistAttribute("DN_OID"))
            {
                entity.ID = Convert.ToInt64(row["DN_OID"]);
            }

            return entity;
        }

        private readonly IGeoTrfFactory geoTrfFactory;

        /// <summary>
        /// Splits dataDir on ';', so several cache directories can be given in one path. On the
        /// desktop each instance gets its own reader.
        /// </summary>
        private void LoadData(string dataDir)
        {
            string[] paths = dataDir.Split(';');
            if (!Helpers.IsDesktopApp())
            {
                if (staticCacheReader == null)
                    staticCacheReader = new CacheReader(paths);
                cacheReader = staticCacheReader;
            }
            else
            {
                cacheReader = new CacheReader(paths);
            }
        }

        /// <summary>
        /// The total extent is always tagged with PeninsulaSrid.
        /// </summary>
        private BoxEntity GetTotalExtension()
        {
            DoubleBox boxSource = cacheReader.TotalExtension;
            return new BoxEntity(PeninsulaSrid, boxSource);
        }
        
        /// <summary>
        /// Returns null when the union of the row boxes is null. A box with XMin of -12 or more is
        /// tagged PeninsulaSrid, and one with XMax below -12 is tagged WGS84.
        /// </summary>
        private BoxEntity GetBox(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            IEnumerable<DoubleBox> boxes;
            using (DataTable dataTable = cacheReader.DataTableByAttributes(layerName, filter, date))
            {
                boxes = dataTable.Rows.Cast<DataRow>().Select(GetBox);
            }
            var box = DoubleBox.Union(boxes);
            if (box == null) return null;
            bool itsPeninsula = box.XMin >= -12;
            if (itsPeninsula)
                return new BoxEntity(PeninsulaSrid, box);
            bool itsCanary = box.XMax < -12;
            if (itsCanary)
                return new BoxEntity(SridInfo.WGS84, box);
            // Mixed case, for example XMin = -15 and XMax = -10. The two right-hand corners are
            // projected to WGS84, and the result keeps the original XMin and YMin, takes the
            // larger projected X and uses the projected top corner's Y.
            var toLatLon = GetCacheProjector(SridInfo.WGS84);
            //mixted
            DoublePoint point = new DoublePoint(box.XMax, box.YMin);
            DoublePoint point2 = new DoublePoint(box.XMax, box.YMax);
            point = toLatLon.Trf(point);
            point2 = toLatLon.Trf(point2);
            return new BoxEntity(SridInfo.WGS84, box.XMin, box.YMin, Math.Max(point2.X, point.X), point2.Y);
        }

        /// <summary>
        /// Each DN_X1, DN_Y1, DN_X2 and DN_Y2 value is scaled down by the reader's FacGeo.
        /// </summary>
        private DoubleBox GetBox(DataRow row)
        {
            return new DoubleBox(GetCoordinate(row["DN_X1"]), GetCoordinate(row["DN_Y1"]), GetCoordinate(row["DN_X2"]), GetCoordinate(row["DN_Y2"]));
        }
        
        private double GetCoordinate(object value)
        {
            // For example, a stored 1234500 with a FacGeo of 100 gives 12345.
            return Convert.ToDouble(value) / cacheReader.FacGeo;
        }
    }
}
