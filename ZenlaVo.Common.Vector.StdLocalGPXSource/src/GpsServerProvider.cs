/*
 * Serves GPX tracks and waypoints, held in memory as GpxVectorLayer objects in GpxVectorLayers, as
 * a read-only, untiled vector provider. OpenAsync reports success at once through its callback,
 * and LoadSettings fills the server address and per-layer metadata from stored
 * GpsServerProviderSettings. A map request goes from RequestData to DoRequestData. DoRequestData
 * marks the VisualVectorLayer passed as userData as done, gathers geometries from the GPX layers
 * in list order and hands them to the callback in one VectorData. BoxUnion merges layer extents
 * into one WGS84 box, and many other interface members throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Vector.StdLocalGPXSource
{
	public class GpsServerProvider : IVectorProvider
	{
		/// <summary>
		/// Layer metadata keyed by layer name, filled by LoadSettings; when a name repeats, the
		/// last entry read is kept.
		/// </summary>
		readonly Dictionary<string, LayerMetadata> metadatas = new Dictionary<string, LayerMetadata>();
		public IXmlSerializationFactory xmlSerializationFactory;

		/// <summary>
		/// Layers whose geometries DoRequestData merges and whose extents BoxUnion joins; nothing
		/// in this class adds to it, so callers fill it.
		/// </summary>
		public List<GpxVectorLayer> GpxVectorLayers = new List<GpxVectorLayer>();
		
        public GpsServerProvider (IXmlSerializationFactory xmlSerializationFactory)
		{
            this.xmlSerializationFactory = xmlSerializationFactory;
			// ReadOnly has a private setter and is set only here, so the provider always reports
			// itself read-only.
			ReadOnly = true;
		}

        #region IProvider<IVectorProvider> Members

		public Uri Url { get; set; }


		public int ID { get; set; }

		public bool Open()
		{
			throw new NotImplementedException();
		}

		public String GpxUnsavedFile;
		

		
		/// <summary>
		/// Set true when a request finds no layers, and reset to false at the start of each request
		/// that has layers.
		/// </summary>
		bool cancelled = false;

		/// <summary>
		/// No connection is made: the callback runs synchronously on the caller's thread with
		/// Result true, no exception and this provider, and userData is passed back unchanged.
		/// </summary>
		public void OpenAsync(object userData, OpenAsyncCallback callback)
		{
            var state = new OpenAsyncState
            {
                Exception = null,
                Provider = this,
                Result = true,
                UserData = userData
            };
            callback(state);
		}

		public void CancelRequest()
		{}

		public void UnloadProvider()
		{
			throw new NotImplementedException();
		}

		public string Name
		{
			get { return "GpsServer"; }
		}

		public string DisplayName
		{
			get { return "GPS Server"; }
		}

		public bool Tiled
		{
			get { return false; }
		}

		public string[] Layers { get; private set; }

		public string[] Tables { get; private set; }

		public VectorProviderInfo GetProviderInfo()
		{
			throw new NotImplementedException();
		}

		public bool ConfigureOpen()
		{
			throw new NotImplementedException();
		}

		public void StoreSettings(string projectName, VectorProviderProperties providerProperties)
		{
			throw new NotImplementedException();
		}

		public void LoadSettings(string projectName, VectorProviderProperties providerProperties)
		{
			// A Settings object of another type throws InvalidCastException here; a null Settings
			// leaves the provider unchanged.
			var settings = (GpsServerProviderSettings)providerProperties.Settings;
			if (settings == null)
				return;

			// The metadata is only read when the settings hold a server address.
			if (!String.IsNullOrEmpty(settings.Settings.Url))
			{
				// RelativeOrAbsolute lets a relative address be stored instead of throwing
				// UriFormatException.
				Url = new Uri(settings.Settings.Url, UriKind.RelativeOrAbsolute);

				foreach (var metadata in settings.Settings.Metadatas)
				{
					// Layers that have a geometry type but no SRID default to WGS84; layers of
					// type None keep SRID 0.
					if (metadata.EntityType != GeometryType.None && metadata.SRID == 0)
						metadata.SRID = SridInfo.WGS84;
					// Indexer assignment, so a duplicate LayerName replaces the earlier entry
					// instead of throwing.
					metadatas[metadata.LayerName] = metadata;
				}
			}
		}

		#endregion      

        #region IVectorProvider Members

		/// <summary>
		/// Ignores layerName: every layer gets a new metadata object with the single attribute
		/// toolTip, which matches the single text attribute that GpxVectorLayer.GetGeometries puts
		/// on each geometry.
		/// </summary>
		public LayerMetadata GetMetadata(string layerName)
		{
			var metadata = new LayerMetadata();
			var attributeInfos = new[] { new AttributeInfo { Name = "toolTip" } };
			metadata.AttributeInfos = attributeInfos;
			return metadata;
		}
        
		public void AssignAlias(string internalLayerName, string alias)
		{
		}

		public void ModifyLayer(string layerName, LayerMetadata layerMetadata)
		{
			throw new NotImplementedException();
		}

		public bool CreateLayer(LayerMetadata layerMetadata)
		{
			throw new NotImplementedException();
		}

		public DoubleBox GetTotalExtension(int srid)
		{
			throw new NotImplementedException();
		}

		public DoubleBox GetExtension(string layerName, int srid)
		{
			throw new NotImplementedException();
		}

		public DoubleBox GetExtension(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
		{
			throw new NotImplementedException();
		}

		public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
		{
			throw new NotImplementedException();
		}

		public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
		{
			throw new NotImplementedException();
		}

		public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
		{
			throw new NotImplementedException();
		}

		public IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date)
		{
			throw new NotImplementedException();
		}

		public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
		{
			throw new NotImplementedException();
		}

		public IGeometryEntity GetGeometry(string layerName, long geometryID, int srid, DateTime? date)
		{
			throw new NotImplementedException();
		}

		public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
		{
			throw new NotImplementedException();
		}

		public void UnloadLayer(string layerName)
		{
			throw new NotImplementedException();
		}

        public string[] GetFiles(string layerName)
        {
            throw new NotImplementedException();
		}

		public void UnloadFile(string layerName, string file)
		{
			throw new NotImplementedException();
		}

        public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
		{
			throw new NotImplementedException();
		}

        /// <summary>
        /// layerName is ignored, so any request returns the geometries of every GPX layer. srid and
        /// date reach DoRequestData but are not used there, and the shapes come out in Google
        /// Mercator as projected by GpxVectorLayer.GetGeometries.
        /// </summary>
        public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
		{
            DoRequestData(userData, extension, srid, date, callback);
		}

        public IList<AttributeVisualizationInfo> GetAttributesVisualization(string layerName)
		{
			throw new NotImplementedException();
		}

		public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid)
		{
			throw new NotImplementedException();
		}

        public object RequestTile(TileData tileData, object userData, Action<VectorData> callback)
		{
			throw new NotImplementedException();
		}

		public bool ReadOnly { get; private set; }
		#endregion

	    /// <summary>
	    /// Starts from a box built from the first layer's Extension and widens it with each later
	    /// layer; for extents (0,0,2,2) and (1,-1,3,1) the result is (0,-1,3,2). Returns null when
	    /// GpxVectorLayers is empty or when its first layer has neither track points nor waypoints.
	    /// </summary>
	    public BoxEntity BoxUnion()
	    {
	        var first = true;
	        BoxEntity union = null;
	        foreach (var layer in GpxVectorLayers)
	        {
	            // The first layer with no track points and no waypoints ends the loop, so that
	            // layer and every layer after it are left out of the union.
	            if (layer.Trkpts.Count == 0 && layer.Wpts.Count == 0)
                    break;
	            if (first)
	            {
	                union = new BoxEntity(SridInfo.WGS84,layer.Extension);
	                first = false;
	            }
	            else
	            {
	                if (layer.Extension.XMin < union.XMin)
	                    union.XMin = layer.Extension.XMin;
                    if (layer.Extension.XMax > union.XMax)
                        union.XMax = layer.Extension.XMax;
                    if (layer.Extension.YMin < union.YMin)
                        union.YMin = layer.Extension.YMin;
                    if (layer.Extension.YMax > union.YMax)
                        union.YMax = layer.Extension.YMax;
	            }
	        }
	        return union;
	    }

        /// <summary>
        /// A null callback returns before any layer state is touched.
        /// </summary>
        void DoRequestData(object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
        {
            if (callback == null)
                return;
            if (GpxVectorLayers == null || GpxVectorLayers.Count == 0)
	        {
	            // With no layers the layer is still marked Completed so it does not wait forever, but
	            // the callback is not called.
	            cancelled = true;
	            ((DinaMap.DocumentModel.VisualVectorLayer)userData).State = DinaMap.DocumentModel.LoadState.DONE;
                return;
	        }



            cancelled = false;

            // userData must be a VisualVectorLayer: another type throws InvalidCastException, and
            // null fails when ProgressPercent is set.
            var layer = (DinaMap.DocumentModel.VisualVectorLayer)userData;
            // Progress and state are set to complete before the geometries are built, so the layer
            // shows Completed while the data is still being collected.
            layer.ProgressPercent = 100;
            layer.State = DinaMap.DocumentModel.LoadState.DONE;

            if (cancelled)
                return;

            IList<IGeometryEntity> list = new List<IGeometryEntity>();
            foreach (var gpxVectorLayer in GpxVectorLayers)
            {
                var gpxList = gpxVectorLayer.GetGeometries(extension);
                // A null list means that layer's file failed to parse. The loop stops there, so
                // later layers add nothing, yet geometries already gathered from earlier layers
                // are still sent.
                if (gpxList == null)
                    break;
                foreach (var entity in gpxList)
                {
                    list.Add(entity);
                }
            }

            // The callback runs synchronously on the calling thread, with userData returned
            // alongside the merged list.
            callback(new VectorData(userData, list));
        }
	}
}
