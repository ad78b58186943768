using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Providers
{
    /// <summary>
    /// Contract a vector data source implements so the map can read, edit, save and tile its
    /// layers.
    /// </summary>
    public interface IVectorProvider : IProvider
    {
        /// <summary>
        /// This is the publication name for the layer, it's value must be defined in Tables property
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Text shown to the user, kept apart from Name, which must match an entry in Tables.
        /// </summary>
        string DisplayName { get; }
        /// <summary>
        /// Is this provider type of Tiled provider or not
        /// </summary>
        bool Tiled { get; }
        string[] Tables { get; }

        /// <summary>
        /// Describes the provider as a whole, separate from the per-layer metadata returned by
        /// GetMetadata.
        /// </summary>
        VectorProviderInfo GetProviderInfo();

        /// <summary>
        /// Asks if the provider must create a new provider after the user function or use the same provider
        /// </summary>
        bool ConfigureOpen();
        
        /// <summary>
        /// Settings are keyed by project name, so the same provider can hold different settings per
        /// project.
        /// </summary>
        void StoreSettings(string projectName, VectorProviderProperties providerProperties);
        void LoadSettings(string projectName, VectorProviderProperties providerProperties);

        LayerMetadata GetMetadata(string layerName);
        /// <summary>
        /// The internal layer name stays the lookup key; the alias only changes what is shown.
        /// </summary>
        void AssignAlias(string internalLayerName, string alias);
        void ModifyLayer(string layerName, LayerMetadata layerMetadata);
        bool CreateLayer(LayerMetadata layerMetadata);

        /// <summary>
        /// The extent covers every layer at once, given in the requested srid.
        /// </summary>
        DoubleBox GetTotalExtension(int srid);
        DoubleBox GetExtension(string layerName, int srid);
        /// <summary>
        /// Only geometries matching the criteria and date bound this extent; a null date sets no
        /// date limit.
        /// </summary>
        DoubleBox GetExtension(string layerName, int srid, IDictionary<string, string> criteria, 
						       DateTime? date);
        IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date);
        /// <summary>
        /// Same query as GetGeometries, with results meant to come back in the requested srid.
        /// </summary>
        IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension, DateTime? date);
        IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, 
		                                                IDictionary<string, string> criteria, DateTime? date);
        IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date);
        /// <summary>
        /// This overload takes no srid, so geometries keep the layer's own reference system.
        /// </summary>
        IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date);
        /// <summary>
        /// Get a specific item from a vector layer using it's id.
        /// </summary>
        IGeometryEntity GetGeometry(string layerName, long geometryID, int srid, DateTime? date);
        /// <summary>
        /// Returns entities found by attribute criteria alone, with no spatial extent.
        /// </summary>
        IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date);

        void UnloadLayer(string layerName);
        string[] GetFiles(string layerName);
        void UnloadFile(string layerName, string file);
        /// <summary>
        /// The result arrives through the callback, with userData handed back so the caller can
        /// match the reply.
        /// </summary>
        void AsyncSave(string layerName, object userData, Action<VectorData> callback);
        /// <summary>
        /// Unlike the other queries, date here is not nullable, so a date is always supplied.
        /// </summary>
        void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date,
                         Action<VectorData> callback);

        IList<AttributeVisualizationInfo> GetAttributesVisualization(string layerName);

        TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid);
        /// <summary>
        /// The returned object is a handle for the pending request; the data itself comes through
        /// the callback.
        /// </summary>
        object RequestTile(TileData tileData, object userData, Action<VectorData> callback);

        bool ReadOnly { get; }

    }
}
