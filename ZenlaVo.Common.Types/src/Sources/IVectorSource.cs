/*
 * Defines an editable vector data source built on ISource. It exposes layer metadata and extents,
 * and reads geometries by box, by filter or as attributes. Writes go through create, update and
 * delete of single entities and through bulk insert and criteria-based delete, with save, save-as
 * and modified checks per layer. Separate unload methods release a layer, the source or the
 * provider.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Sources
{
    public interface IVectorSource : ISource
    {
        int GetSourceSridForPoint(string layerName, DoublePoint wgs84LonLatPoint);

        LayerMetadata[] LayerMetadatas { get; }
        LayerMetadata GetMetadata(string layerName);
        BoxEntity GetExtension(string layerName, IDictionary<string, string> filter, DateTime? date);
        bool OpenSource();

        string ConnectionString { get; set; }
        bool ReadOnly { get; set; }

        void UnloadSource();
        void UnloadProvider();
        void UnloadLayer(string layerName);
        bool Save(string layerName);
        void SaveAs(string layerName, string fileName, IList<IGeometryEntity> entities);
        string[] GetFiles(string layerName);
        bool LayerModified(string layerName);

        /// <summary>
        /// The box is given in the SRID that is passed, and maxGeometries is the requested upper
        /// bound on the number of returned entities.
        /// </summary>
        IList<IGeometryEntity> GetGeometries(string layerName, int SRID, DoubleBox extension,
                                             int maxGeometries, DateTime? date);

        IList<IGeometryEntity> GetGeometries(string layerName, IDictionary<string, string> filter, DateTime? date);
        IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> filter, DateTime? date);

        IGeometryEntity CreateGeometry(string layerName, IGeometryEntity newEntity);
        bool UpdateGeometry(string layerName, IGeometryEntity entity);
        bool DeleteGeometry(string layerName, IGeometryEntity geometryEntity);
        /// <summary>
        /// The criteria map holds object values, unlike the string-valued filters that the read
        /// methods take.
        /// </summary>
        void Delete(string layerName, IDictionary<string, object> criteria);
        void Insert(string layerName, IEnumerable<IGeometryEntity> entities);
    }
}
