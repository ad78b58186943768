/*
 * Represents one document layer whose geometries come from an IVectorProvider. Its names and
 * topology rules live in a VectorLayerSettings, its metadata is loaded lazily, and it keeps
 * selection objects plus a single-box geometry cache guarded by cacheLock. The private constructor
 * builds a read-only "linked" view of another layer at a given date. That view forwards names and
 * parent to the source layer and passes its Date to every provider geometry query. Edits go
 * through an IEditableVectorProvider, with Document notifications before (which can veto) and
 * after, and then the cache is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Xml;
using ZenlaVo.Common.DinaMap.Preferences;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
	public class VectorLayer : ILayer
	{
		/// <summary>
		/// Public mutable texts used in exceptions, default names and progress messages; the static
		/// constructor hands the type to Helpers.TranslateMessages before any instance exists.
		/// </summary>
		public static string MSG_VectorLayer = "Capa Vectorial";
		public static string MSG_CreatingGeometry = "Creando geometría";
		public static string MSG_DeletingGeometry = "Borrando geometría";
		public static string MSG_UpdatingGeometry = "Actualizando geometría";
		public static string MSG_LayerAlreadyLinked = "La capa ya está enlazada";
		public static string MSG_CantAssignDate = "Sólo se puede asignar Fecha a una capa enlazada";
		public static string MSG_LayerWithoutMetadata = "La capa no tiene Metadatos";
		public static string MSG_NoLayerOrProvider = "Capa nula o sin provider";
		public static string MSG_ProviderDoesNotSupportTemporality = "El provider no soporta temporalidad";
		public static string MSG_UnsupportedOnLinkedLayers = "No disponible en capas enlazadas";

		private readonly VectorLayerSettings settings;
		private LayerMetadata metadata;
		private VectorLayer parentLayer;
		private readonly VectoLayerCache cache;

		static VectorLayer()
		{
			Helpers.TranslateMessages<VectorLayer>();
		}

		private readonly object cacheLock = new object();

		/// <summary>
		/// A null or empty name is replaced by MSG_VectorLayer plus a number from the "VectorLayer"
		/// generator, for example "Capa Vectorial 3".
		/// </summary>
		public VectorLayer(Document document, IVectorProvider provider, string name, string alias, string displayName)
		{
			Document = document;
			Provider = provider;
			if (string.IsNullOrEmpty(name))
			{
				int n = Int32Generator.Generate("VectorLayer");
				name = MSG_VectorLayer + " " + n;
			}
			this.settings = new VectorLayerSettings
			{
				InternalName = name,
				LayerName = alias,
				DisplayName = displayName
			};
			// Runs after settings is assigned because the name getters read it; an empty alias
			// registers InternalName as the alias through the LayerName fallback.
			Provider.AssignAlias(InternalName, LayerName);
			Selection = new Selection(document, this);
			SelectionSubGeometries = new SelectionSubGeometries(document, this);
			cache = new VectoLayerCache(document);
			// Matching ignores case, so a provider named "postgresql" also counts as restricted.
			restrictedProvider = RestrictedProviderNames.Contains(Provider.Name, StringComparer.InvariantCultureIgnoreCase);
		}

		private static readonly string[] RestrictedProviderNames = new[] { "Oracle", "PostgreSQL", "Spatialite", "SqlServer" };
		private readonly bool restrictedProvider;

		/// <summary>
		/// Preconditions are checked in this order and each throws; a layer that is already a link
		/// cannot be linked again.
		/// </summary>
		private VectorLayer(VectorLayer layer, DateTime? date)
		{
			if (layer == null)
				throw new Exception(MSG_NoLayerOrProvider);
			if (!layer.SupportsTemporality)
				throw new Exception(MSG_ProviderDoesNotSupportTemporality);
			if (layer.LinkedLayer != null)
				throw new Exception(MSG_LayerAlreadyLinked);
			if (layer.Metadata == null)
				throw new Exception(MSG_LayerWithoutMetadata);

			// clone metadata
			var xmlSerialization = new XmlSerialization();
			// Round-tripping through XML gives this view its own metadata object, so setting
			// ReadOnly and Date leaves the source layer's metadata untouched; CanSave and
			// CanSaveAs are then copied from the source after the round trip.
			var xml = xmlSerialization.Serialize(layer.Metadata);
			metadata = xmlSerialization.Deserialize<LayerMetadata>(xml);
			metadata.ReadOnly = true;
			metadata.Date = date;
			metadata.CanSave = layer.Metadata.CanSave;
			metadata.CanSaveAs = layer.Metadata.CanSaveAs;

			Document = layer.Document;
			Provider = layer.Provider;
			LinkedLayer = layer;
			ExcludeFromSettings = true;

			// A separate settings snapshot: MaxGeometries is copied once here and is not forwarded
			// later, unlike the name properties.
			settings = new VectorLayerSettings
			{
				InternalName = layer.InternalName,
				LayerName = layer.LayerName,
				DisplayName = layer.DisplayName,
				MaxGeometries = layer.MaxGeometries,
				ParentTopology = layer.settings.ParentTopology
			};

			Selection = new Selection(Document, this);
			SelectionSubGeometries = new SelectionSubGeometries(Document, this);
			cache = new VectoLayerCache(Document);
			restrictedProvider = RestrictedProviderNames.Contains(Provider.Name, StringComparer.InvariantCultureIgnoreCase);
		}

		public Document Document { get; private set; }
		public IVectorProvider Provider { get; private set; }
		public Selection Selection { get; private set; }
		public SelectionSubGeometries SelectionSubGeometries { get; private set; }

		/// <summary>
		/// On a linked view both get and set act on the source layer.
		/// </summary>
		public string InternalName
		{
			get
			{
				if (LinkedLayer != null)
					return LinkedLayer.InternalName;
				return settings.InternalName;
			}
			internal set
			{
				if (LinkedLayer != null)
					LinkedLayer.InternalName = value;
				else
					settings.InternalName = value;
			}
		}

		/// <summary>
		/// Falls back to InternalName when no alias is set. Setting it on an unlinked layer
		/// re-registers the provider alias and notifies the document.
		/// </summary>
		public string LayerName
		{
			get
			{
				if (LinkedLayer != null)
					return LinkedLayer.LayerName;
				if (string.IsNullOrEmpty(settings.LayerName))
					return InternalName;
				return settings.LayerName;
			}
			set
			{
				if (LinkedLayer != null)
					LinkedLayer.LayerName = value;
				else
				{
					settings.LayerName = value;
					Provider.AssignAlias(InternalName, LayerName);
					Document.NotifyVectorLayerRenamed(this);
				}
			}
		}

		/// <summary>
		/// Fallback chain: DisplayName, then LayerName, then InternalName, so with only
		/// InternalName "roads" set, all three return "roads".
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (LinkedLayer != null)
					return LinkedLayer.DisplayName;
				if (string.IsNullOrEmpty(settings.DisplayName))
					return LayerName;
				return settings.DisplayName;
			}
			set
			{
				if (LinkedLayer != null)
					LinkedLayer.DisplayName = value;
				else
					settings.DisplayName = value;
			}
		}

		public int MaxGeometries
		{
			get { return settings.MaxGeometries; }
			set { settings.MaxGeometries = value; }
		}

		/// <summary>
		/// Loaded from the provider by LayerName on first access and kept until ChangeMetadata
		/// resets it; a null result is fetched again on the next access.
		/// </summary>
		public LayerMetadata Metadata
		{
			get
			{
				if ((metadata == null))
					metadata = Provider.GetMetadata(LayerName);
				return metadata;
			}
		}

		public VectorLayer ParentLayer
		{
			get
			{
				if (LinkedLayer != null)
					return LinkedLayer.ParentLayer;
				return parentLayer;
			}
			// Only an actual change stores the parent, updates settings and notifies the document,
			// so assigning the same layer twice sends no notification.
			set
			{
				if (LinkedLayer != null)
					LinkedLayer.ParentLayer = value;
				else if (ParentLayer != value)
				{
					parentLayer = value;
					settings.SetParentLayer(value);
					Document.NotifyParentLayerChanged(this);
				}
			}
		}

		/// <summary>
		/// Copies the three fields into a new object so later changes to the argument do not alter
		/// the stored rules; null clears them.
		/// </summary>
		internal void StoreTopologyRules(ParentTopologySettings topology)
		{
			if (topology == null)
			{
				settings.ParentTopology = null;
				return;
			}
			settings.ParentTopology = new ParentTopologySettings
			{
				ParentLayerName = topology.ParentLayerName,
				ParentLayerProviderID = topology.ParentLayerProviderID,
				ShareEdges = topology.ShareEdges,
			};
		}

		/// <summary>
		/// Resolves the stored parent provider ID and name to a layer of the Document; a zero ID,
		/// empty name or unknown layer discards the rules entirely.
		/// </summary>
		internal void AdjustTopologyRules()
		{
			var topology = settings.ParentTopology;
			if (topology != null)
			{
				VectorLayer parentLayer = null;
				if (topology.ParentLayerProviderID != 0 && !string.IsNullOrEmpty(topology.ParentLayerName))
				{
					parentLayer = Document.SearchVectorLayer(topology.ParentLayerProviderID, topology.ParentLayerName);
				}
				if (parentLayer == null)
				{
					settings.ParentTopology = null;
					return;
				}
				ParentLayer = parentLayer;
			}
		}


		public bool ShareEdges
		{
			get { return settings.GetShareEdges(); }
			set { settings.SetShareEdges(value); }
		}

		/// <summary>
		/// A linked view is always temporal; otherwise the metadata flag is checked first, which
		/// may load metadata, and then the provider capabilities.
		/// </summary>
		public bool SupportsTemporality
		{
			get
			{
				if (LinkedLayer != null)
					return true;
				if (Metadata != null && Metadata.SupportsTemporality)
					return true;
				if (Provider != null)
				{
					var providerCapabilities = Provider.GetProviderInfo();
					if (providerCapabilities != null)
						return providerCapabilities.SupportsTemporality;
				}
				return false;
			}
		}

		internal bool ExcludeFromSettings
		{
			get;
			set;
		}

		/// <summary>
		/// Unlinked layers have no date and reject assignment. A changed date clears the cache
		/// first so geometries read for the old date are not served again.
		/// </summary>
		public DateTime? Date
		{
			get
			{
				if (LinkedLayer == null)
					return null;
				if (metadata == null)
					throw new Exception(MSG_LayerWithoutMetadata);
				return metadata.Date;
			}
			set
			{
				if (LinkedLayer == null)
					throw new Exception(MSG_CantAssignDate);
				if (metadata == null)
					throw new Exception(MSG_LayerWithoutMetadata);
				if (metadata.Date != value)
				{
					ClearCache();
					metadata.Date = value;
					Document.NotifyVectorLayerDateChanged(this);
				}
			}
		}

		public bool IsLink
		{
			get { return LinkedLayer != null; }
		}

		public VectorLayer LinkedLayer { get; set; }

		/// <summary>
		/// Throws through the private constructor when this layer is itself a link, has no metadata
		/// or lacks temporality.
		/// </summary>
		internal VectorLayer LinkToDate(DateTime? date)
		{
			return new VectorLayer(this, date);
		}

		public VectorLayerSettings GetSettings()
		{
			return settings;
		}

		/// <summary>
		/// A cache hit needs a non-empty cache with the same SRID whose box fully contains the
		/// request: with a cached box of X 0..100, Y 0..100, a request for X 10..50, Y 20..30 is
		/// served from the cache, while X 90..110 goes to the provider.
		/// </summary>
		public IList<IGeometryEntity> GetGeometriesContainedInBox(DoubleBox box, int toSRID)
		{
			lock (cacheLock)
			{
				if (cache.Entities != null && cache.Entities.Count > 0 && cache.CacheBox != null
					&& cache.CacheBox.SRID == toSRID
					&& cache.CacheBox.XMin <= box.XMin
					&& cache.CacheBox.XMax >= box.XMax
					&& cache.CacheBox.YMin <= box.YMin
					&& cache.CacheBox.YMax >= box.YMax)
				{
					return cache.FindGeometriesContainedInBox(box, toSRID);
				}
			}

			// The provider is queried outside the lock so a slow read does not block other cache
			// users; both branches pass Date so linked views read their own date.
			var geometries = Document.UseFastTrf ?
				Provider.GetGeometries(LayerName, toSRID, box, Date)
			:	Provider.GetTransformedGeometries(LayerName, toSRID, box, Date);

			lock (cacheLock)
			{
				// For restricted providers a result that reaches the preference limit is never
				// cached and the earlier cache is kept; with MaxGeometries 5000 and 5000 results,
				// DrawGeometries false returns an empty list.
				if (restrictedProvider)
				{
					var pref = IoC.Resolve<IPreferencesManager>().Preferences.Providers;
					int n = pref.MaxGeometries;
					var draw = pref.DrawGeometries;
					if (n > 0 && geometries.Count >= n)
					{
						return draw ? geometries : new List<IGeometryEntity>();
					}
				}

				// The cache holds one box at a time, so each provider result replaces the previous
				// contents instead of merging with them.
				ClearCache();
				cache.Add(box, toSRID, geometries);
				return geometries;
			}
		}

		/// <summary>
		/// These queries bypass the cache and always go to the provider; GetExtension is the only
		/// one that passes no Date.
		/// </summary>
		public IList<IGeometryEntity> GetGeometries(IDictionary<string, string> filter, int toSRID)
		{
			return Provider.GetTransformedGeometries(LayerName, toSRID, filter, Date);
		}

		public IList<IGeometryEntity> GetAllGeometries(int toSRID)
		{
			return Provider.GetAllGeometries(LayerName, toSRID, Date);
		}

		public IGeometryEntity GetGeometry(long ID, int toSRID)
		{
			return Provider.GetGeometry(LayerName, ID, toSRID, Date);
		}

		public DoubleBox GetExtension(int SRID)
		{
			return Provider.GetExtension(LayerName, SRID);
		}

		/// <summary>
		/// Clears the cache under the lock and then forces a garbage collection.
		/// </summary>
		public void ClearCache()
		{
			lock (cacheLock)
			{
				cache.Clear();
				System.GC.Collect();
			}
		}

		/// <summary>
		/// Linked views never unload anything, so dropping a dated view leaves the source layer
		/// loaded in the provider.
		/// </summary>
		public void Unload()
		{
			if (LinkedLayer != null)
				return;
			Provider.UnloadLayer(LayerName);
		}

		public void UnloadFile(string fileName)
		{
			if (LinkedLayer != null)
				return;
			Provider.UnloadFile(LayerName, fileName);
		}

		/// <summary>
		/// Links and layers on non-editable providers always report unmodified.
		/// </summary>
		public virtual bool IsModified()
		{
			if (LinkedLayer != null)
				return false;
			var provider = Provider as IEditableVectorProvider;
			if (provider == null)
				return false;
			return provider.LayerModified(LayerName);
		}

		/// <summary>
		/// Returns false for non-editable providers, zero changes, a veto from any pre-notification
		/// (checked create, delete, update in order) or a cancel. A cancel stops midway with
		/// earlier operations already applied and skips cache clearing and post-notifications.
		/// </summary>
		public bool PerformEditOperations(GeometryEditOperations geo, INotification notification)
		{
			var provider = Provider as IEditableVectorProvider;
			if (provider == null)
				return false;

			int geoCount = geo.Changes;
			if (geoCount == 0)
				return false;

			if (geo.Created.Count > 0 && !Document.NotifyCreatingGeometries(this, geo.Created))
				return false;
			if (geo.Deleted.Count > 0 && !Document.NotifyDeletingGeometries(this, geo.Deleted))
				return false;
			if (geo.Updated.Count > 0 && !Document.NotifyUpdatingGeometries(this, geo.Updated))
				return false;

			using (var n = notification.Begin(""))
			{
				// One counter runs across all three lists: 2 created and 1 deleted give "1 / 3",
				// "2 / 3", then "3 / 3" for the deletion.
				int geoIndex = 0;

				for (int i = 0; i < geo.Created.Count; ++i)
				{
					string msg = MSG_CreatingGeometry + " " + (++geoIndex) + " / " + geoCount;
					n.SendMessage(msg);
					if (n.Cancelled)
						return false;
					// Each created entry is replaced by what the provider returns, so the
					// post-notification receives the provider's geometries.
					geo.Created[i] = provider.CreateGeometry(LayerName, geo.Created[i]);
				}

				foreach (var g in geo.Deleted)
				{
					string msg = MSG_DeletingGeometry + " " + (++geoIndex) + " / " + geoCount;
					n.SendMessage(msg);
					if (n.Cancelled)
						return false;
					provider.DeleteGeometry(LayerName, g);
				}

				foreach (var g in geo.Updated)
				{
					string msg = MSG_UpdatingGeometry + " " + (++geoIndex) + " / " + geoCount;
					n.SendMessage(msg);
					if (n.Cancelled)
						return false;
					provider.UpdateGeometry(LayerName, g);
				}
			}

			ClearCache();
			if (geo.Created.Count > 0)
				Document.NotifyCreatedGeometries(this, geo.Created);
			if (geo.Deleted.Count > 0)
				Document.NotifyDeletedGeometries(this, geo.Deleted);
			if (geo.Updated.Count > 0)
				Document.NotifyUpdatedGeometries(this, geo.Updated);
			return true;
		}

		public override string ToString()
		{
			// Reached only when DisplayName, LayerName and InternalName are all empty, because of
			// the fallback chain.
			if (string.IsNullOrEmpty(DisplayName))
				return LayerName + "  (" + Provider.Name + ")";
			return DisplayName + "  (" + Provider.Name + ")";
		}

		public void ChangeMetadata(LayerMetadata newMetadata)
		{
			// The name comparison ignores case and uses the current LayerName, taken before the
			// provider modifies the layer.
			if (LinkedLayer != null)
				throw new Exception(MSG_UnsupportedOnLinkedLayers);
			var originalMetadata = Metadata;
			bool differentLayerName = Helpers.Compare(LayerName, newMetadata.LayerName, ignoreCase: true) != 0;
			Provider.ModifyLayer(LayerName, newMetadata);
			if (originalMetadata != null)
				InternalName = originalMetadata.InternalName;
			if (differentLayerName)
			{
				LayerName = newMetadata.LayerName;
				Document.NotifyVectorLayerRenamed(this);
			}
			// Resetting the field makes the next Metadata access reload from the provider under
			// the possibly new LayerName.
			metadata = null;
			Document.NotifyVectorLayerMetadataChanged(this);
		}

		public virtual void Save()
		{
			if (LinkedLayer != null)
				return;
			var provider = Provider as IEditableVectorProvider;
			if (provider == null)
				return;
			// When this is the document's guide layer, saving it also saves the backup layer if
			// one exists.
			if (provider.LayerModified(LayerName))
			{
				provider.Save(LayerName);
				if (this.Document.GuideLayer == this && this.Document.BackupLayer != null)
				{
					this.Document.BackupLayer.Save();
				}
			}
		}

		public void SaveAs(ILayerIO layerIO)
		{
			// An empty file name means nothing is saved. The current LayerName is captured here
			// and the write runs on a separate thread.
			string filename = layerIO.GetSaveAsFileName();
			if (!string.IsNullOrEmpty(filename))
				Helpers.BeginThread<string, string>(this.SaveAs, LayerName, filename);
		}

		private void SaveAs(string layerName, string fileName)
		{
			try
			{
				var provider = Provider as IEditableVectorProvider;
				if (provider != null)
					provider.SaveAs(layerName, fileName);
			}
			catch (Exception ex)
			{
				// Exceptions on the worker thread cannot reach the caller, so they go to the
				// shared handler.
				ExceptionHandler.HandleException(ex);
			}
		}

		public void SaveMetadata(ILayerMetadataIO layerMetadataIO)
		{
			// Passes the field as it is, without triggering a provider load.
			layerMetadataIO.SaveMetadata(metadata);
		}
	}
}
