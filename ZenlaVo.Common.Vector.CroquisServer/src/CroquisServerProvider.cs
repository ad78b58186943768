/*
 * Declares an XML-serializable settings pair, holding a URL list and a layer-metadata list, and a
 * vector provider that registers that settings type with a dependency container when it is
 * constructed. The provider reports itself as read-only, not tiled and not for interactive use,
 * and exposes no tables or layers. Its open and configure calls report success. Its data, extent
 * and metadata queries return null, and its asynchronous calls ignore their callbacks. The
 * settings type reaches the provider through the container key "CroquisServerProviderSettings".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Vector.CroquisServer
{
	/// <summary>
	/// The constructor creates both lists, so a freshly built instance has empty, non-null lists.
	/// </summary>
	public class CroquisServerProviderInnerSettings
	{
		public CroquisServerProviderInnerSettings()
		{
			Urls = new List<string>();
			Metadatas = new List<LayerMetadata>();
		}

		/// <summary>
		/// Each URL serializes as an element named Url inside the Urls array element.
		/// </summary>
		[XmlArrayItem("Url")]
		public List<String> Urls { get; set; }

		[XmlArrayItem("Metadata")]
		public List<LayerMetadata> Metadatas { get; set; }
	}

	/// <summary>
	/// Binds the generic provider-settings base to the inner settings type; this concrete type is
	/// what the provider's constructor registers with the container.
	/// </summary>
	public class CroquisServerProviderSettings : ProviderSettings<CroquisServerProviderInnerSettings>
	{
	} 
	/// <summary>
	/// CroquisServerProvider
	/// </summary>
	public class CroquisServerProvider : IVectorProvider
	{
		/// <summary>
		/// The field is readonly and assigned only in the constructor, and it starts false for each
		/// new instance, so every constructed provider attempts the registration.
		/// </summary>
		private readonly bool registeredSettings;

		/// <summary>
		/// Constructor
		/// </summary>
        public CroquisServerProvider(IDependencyContainer container)
		{
			// ReadOnly has a private setter, and this is the only assignment to it in the code
			// shown, so the provider stays read-only.
			ReadOnly = true;

			if (!registeredSettings)
			{
				// Any exception from AddComponent is swallowed; construction still succeeds and
				// the flag stays false.
				try
				{
					// Registers the settings type as a transient IProviderSettings component under
					// a fixed key, so each resolve of that key yields a new settings object.
					container.AddComponent("CroquisServerProviderSettings", typeof(IProviderSettings), typeof(CroquisServerProviderSettings), Lifestyle.Transient);
					registeredSettings = true;
				}
				catch
				{
				}
			}
		}


		#region IVectorProvider Members
		public Uri Url { get; set; }

		public string Name
		{
			get { return "CroquisServer"; }

		}

		public string DisplayName
		{
			get { return "CroquisServer"; }

		}

		public bool Tiled
		{
			get { return false; }
		}

		/// <summary>
		/// A new empty array is returned on each call, so callers can enumerate it without a null
		/// check.
		/// </summary>
		public string[] Tables
		{
			get { return new string[] { }; }
		}

		/// <summary>
		/// Builds the descriptor from Name, DisplayName and ReadOnly, so it reflects whatever those
		/// properties report at call time.
		/// </summary>
		public VectorProviderInfo GetProviderInfo()
		{
			return new VectorProviderInfo()
			{
				Name = Name,
				DisplayName = DisplayName,
				InteractiveUsage = false,
				ReadOnly = ReadOnly
			};
		}

		public int ID { get; set; }

		public string[] Layers { get { return new string[] {}; } }

		/// <summary>
		/// Reports success without using Url or loading any data.
		/// </summary>
		public bool Open()
		{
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

		/// <summary>
		/// Returns null for every layer name, so callers must handle a missing metadata result.
		/// </summary>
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
			return false;
		}

		/// <summary>
		/// This extent query and the geometry and attribute queries below return null whatever the
		/// layer, SRID, criteria or date, rather than empty lists.
		/// </summary>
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

		public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
		{
			return null;
		}

		public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
		{
			return null;
		}


		public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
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

		/// <summary>
		/// The callback is never invoked, so callers waiting on it receive no VectorData.
		/// </summary>
		public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
		{
		}

		public IList<AttributeVisualizationInfo> GetAttributesVisualization(string layerName)
		{
			return null;
		}

		public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid)
		{
			return null;
		}

		#endregion 

		/// <summary>
		/// Sits outside the interface region; it returns null and does not invoke the callback.
		/// </summary>
		public object RequestTile(TileData tileData, object userData, Action<VectorData> callback)
		{
			return null;
		}

		public bool ReadOnly { get; private set; }
	}
}
