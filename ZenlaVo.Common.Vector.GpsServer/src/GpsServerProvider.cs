/*
 * Implements a read-only, non-tiled vector provider that registers its settings class with the
 * dependency container and otherwise reports a fixed identity. The constructor sets ReadOnly and
 * adds GpsServerProviderSettings to the container as a transient IProviderSettings component.
 * GetProviderInfo then copies Name, DisplayName and ReadOnly into the info it returns. The layer
 * and table lists are empty arrays, and the geometry, extent, metadata, file and tile queries
 * return null. The open, settings and unload calls do no work, so callers receive null from the
 * data queries rather than empty collections.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Vector.GpsServer
{
    public class GpsServerProvider : IVectorProvider
    {
        /// <summary>
        /// Starts false for every new instance and is set only inside the constructor, after
        /// AddComponent returns without throwing.
        /// </summary>
        private readonly bool registeredSettings = false;

        public GpsServerProvider(IDependencyContainer container)
        {
            // This is the only assignment through the private setter, so every instance reports
            // itself as read-only, including in GetProviderInfo.
            ReadOnly = true;

            if (!registeredSettings)
            {
                // Any exception thrown by AddComponent is caught and discarded, so construction
                // still completes and registeredSettings stays false.
                try
                {
                    container.AddComponent("GpsServerProviderSettings", typeof (IProviderSettings),
                                           typeof (GpsServerProviderSettings), Lifestyle.Transient);
                    registeredSettings = true;
                }
                catch
                {
                }
            }
        }

        #region IVectorProvider Members

        public Uri Url { get; set; }

        public int ID { get; set; }

        public string[] Layers
        {
            // Builds a new empty array on each read, so callers never get null here, unlike
            // GetFiles.
            get { return new string[0]; }
        }

        public bool Open()
        {
            // Reports success at once without contacting Url.
            return true;
        }

        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
        }

        public void CancelRequest()
        {
        }

        public void UnloadProvider()
        {
        }


        #endregion

        #region IProvider Members

        public string Name
        {
            get { return "GpsServer"; }
        }

        public string DisplayName
        {
            get { return "GpsServer"; }
        }

        public bool Tiled
        {
            get { return false; }
        }

        public string[] Tables
        {
            get { return new string[0]; }
        }

        public VectorProviderInfo GetProviderInfo()
        {
            // InteractiveUsage is fixed at false, and ReadOnly mirrors the value set in the
            // constructor, so the returned info always describes a read-only provider.
            return new VectorProviderInfo
                       {
                           Name = Name,
                           DisplayName = DisplayName,
                           InteractiveUsage = false,
                           ReadOnly = ReadOnly
                       };
        }

        public bool ConfigureOpen()
        {
            return true;
        }

        public void StoreSettings(string projectName, VectorProviderProperties providerProperties)
        {
        }

        public void LoadSettings(string projectName, VectorProviderProperties providerProperties)
        {
        }

        public LayerMetadata GetMetadata(string layerName)
        {
            return null;
        }

        public void AssignAlias(string internalLayerName, string alias)
        {
        }

        public void ModifyLayer(string layerName, LayerMetadata layerMetadata)
        {
        }

        public bool CreateLayer(LayerMetadata layerMetadata)
        {
            // Refuses layer creation, which matches the read-only flag.
            return false;
        }

        public DoubleBox GetTotalExtension(int srid)
        {
            return null;
        }

        public DoubleBox GetExtension(string layerName, int srid)
        {
            return null;
        }

        public DoubleBox GetExtension(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
        {
            return null;
        }

        /// <summary>
        /// Callers must handle a null list here, as with the other geometry and attribute queries
        /// that follow.
        /// </summary>
        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            return null;
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension,
                                                               DateTime? date)
        {
            return null;
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid,
                                                               IDictionary<string, string> criteria, DateTime? date)
        {
            return null;
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date)
        {
            return null;
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
        {
            return null;
        }

        public IGeometryEntity GetGeometry(string layerName, long geometryID, int srid, DateTime? date)
        {
            return null;
        }

        public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
        {
            return null;
        }

        public bool ReadOnly { get; private set; }


        public void UnloadLayer(string layerName)
        {
        }

        public string[] GetFiles(string layerName)
        {
            return null;
        }

        public void UnloadFile(string layerName, string file)
        {
        }


        public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
        {
        }

        #endregion

        #region Asynchrone acess

        /// <summary>
        /// Returns without invoking callback, so this request delivers no VectorData.
        /// </summary>
        public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
        {
        }


        public IList<AttributeVisualizationInfo> GetAttributesVisualization(string layerName)
        {
            return null;
        }

        #endregion

        #region Tiles

        public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid)
        {
            return null;
        }

        /// <summary>
        /// Starts no request and never invokes callback; the returned handle is null.
        /// </summary>
        public object RequestTile(TileData tileData, object userData, Action<VectorData> callback)
        {
            return null;
        }

        #endregion
    }
}
