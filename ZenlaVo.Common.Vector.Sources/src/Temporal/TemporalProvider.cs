/*
 * Serves a single editable vector layer. CreateLayer copies the given metadata, sets its edit and
 * export flags and builds one GeometryStore. After that, each layer-scoped read or write maps a
 * display name to the internal name, checks it against that metadata and delegates to the store,
 * reprojecting extents or geometries when the caller's SRID differs from the store's. Edit-step
 * calls reach the store only once it exists. Settings persist just the metadata, and LoadSettings
 * rebuilds the layer from it, so it has to run before any layer is created on the instance.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Edit;
using Utils = ZenlaVo.Common.Types.Helpers;
using ZenlaVo.Common.Vector.Sources.Store;
using System.Collections;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Vector.Sources.Temporal
{
	public class TemporalProvider : IVectorProvider, IProvider, IEditableVectorProvider, IEditStepCapable
	{
		private static String MSG_TemporalLayerWithoutMetadata = "Creación de capa temporal sin datos";
		private static String MSG_OnlyOneLayerForEachTemporalProvider = "Cada instancia del provider Temporal sólo contiene una capa";
		private static String MSG_StructuralChangesOnlyWhenLayerIsEmpty = "Sólo se permite cambiar la estructura de una capa cuando está vacía";
		private static String MSG_LayerNotFound = "No se encontró la capa";

		static TemporalProvider()
		{
			Utils.TranslateMessages<TemporalProvider>();
		}

		#region IProvider Members

		public String Name
		{
			get { return "Temporal"; }
		}

		public String DisplayName
		{
			get { return "Capa vectorial temporal"; }
		}

		public bool Tiled
		{
			get { return false; }
		}

		public override string ToString()
		{
			return Name;
		}

		#endregion

		#region Atributos Privados

		private IGeoTrfFactory geoTrfFactory;
		private IGeometryLibrary geometryLibrary;
		private IXmlSerializationFactory xmlSerializationFactory;
		private INotification notification;
		private VectorProviderInfo providerInfo;

		private GeometryStore store;
		private LayerMetadata metadata;

		#endregion

		#region Constructors

		/// <summary>
		/// Static, so it is shared by every instance: the settings type is registered in the
		/// container once, and the flag is set only after AddComponent succeeds.
		/// </summary>
		static bool registeredSettings;

		public TemporalProvider(IGeoTrfFactory geoTrfFactory,
			IGeometryLibrary geometryLibrary, INotification notification,
			IXmlSerializationFactory xmlSerializationFactory, IDependencyContainer container)
		{
			this.geoTrfFactory = geoTrfFactory;
			this.geometryLibrary = geometryLibrary;
			this.notification = notification;
			this.xmlSerializationFactory = xmlSerializationFactory;
			providerInfo = new VectorProviderInfo()
			{
				Name = this.Name,
				DisplayName = this.DisplayName,
				HintAllowSelectLayersOnOpen = false,
				InteractiveUsage = false
			};
			if (!registeredSettings)
			{
				try
				{
					// If registration throws, the exception is swallowed and the flag stays false,
					// so the next instance tries again.
					container.AddComponent("TemporalProviderSettings", typeof(IProviderSettings), typeof(TemporalProviderSettings), Lifestyle.Transient);
					registeredSettings = true;
				}
				catch { } //Es posible que ya esté registrado.
			}
		}
		#endregion

		#region RequestTextProvider Members

		public int ID { get; set; }

		public Uri Url { get; set; }
		public String[] Layers
		{
			get
			{
				// Always returns exactly one element; before CreateLayer runs it is String.Empty.
				return new String[] { metadata != null ? metadata.LayerName : String.Empty };
			}
		}

		public String[] Tables
		{
			get { return new String[0]; }
		}

		public String[] GetFiles(String layerName)
		{
			return new String[0];
		}

		public void UnloadFile(String layerName, String file)
		{
		}

		public VectorProviderInfo GetProviderInfo()
		{
			return providerInfo;
		}

		/// <summary>
		/// Only the layer metadata goes into the settings; the store's geometries are not part of
		/// them.
		/// </summary>
		public void StoreSettings(string projectName, VectorProviderProperties properties)
		{
			if (properties != null)
			{
				var settings = new TemporalProviderSettings();
				settings.Settings.Metadata = metadata;
				properties.Settings = settings;
			}
		}

		/// <summary>
		/// The cast throws if Settings holds another type, and CreateLayer throws if this instance
		/// already has a layer or if the saved metadata is null.
		/// </summary>
		public void LoadSettings(string projectName, VectorProviderProperties properties)
		{
			if (properties != null)
			{
				var settings = (TemporalProviderSettings)properties.Settings;
				CreateLayer(settings.Settings.Metadata);
			}
		}

		public bool ConfigureOpen()
		{
			return false;
		}

		public bool Open()
		{
			return true;
		}

		/// <summary>
		/// Completes synchronously: the callback runs on the caller's thread before OpenAsync
		/// returns, always with Result true.
		/// </summary>
		public void OpenAsync(object userData, OpenAsyncCallback callback)
		{
			OpenAsyncState state = new OpenAsyncState();
			this.Open();
			state.UserData = userData;
			state.Provider = this;
			state.Result = true;
			callback(state);
		}

		public void CancelRequest()
		{
		}

		public void UpdateAttributes(String layerName, IGeometryEntity values)
		{
		}

		/// <summary>
		/// Matches against LayerName, the display name, ignoring case, without the internal-name
		/// mapping the other layer methods apply first.
		/// </summary>
		public LayerMetadata GetMetadata(String layerName)
		{
			if (metadata != null && String.Compare(metadata.LayerName, layerName, true) == 0)
				return metadata;
			else
				return null;
		}

		public IList<AttributeVisualizationInfo> GetAttributesVisualization(String layerName)
		{
			return null;
		}

		public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid)
		{
			return null;
		}

		public object RequestTile(TileData tileData, object userData, Action<VectorData> callback)
		{
			return null;
		}

		#endregion

		#region IVectorProvider Members

		public bool ReadOnly
		{
			get { return false; }
		}

		public bool CreateLayer(LayerMetadata layerMetadata)
		{
			// Null metadata throws, and so does a second call once a store exists, which limits
			// each instance to one layer.
			if (layerMetadata == null)
				throw new Exception(MSG_TemporalLayerWithoutMetadata);
			if (store != null)
				throw new Exception(MSG_OnlyOneLayerForEachTemporalProvider);
			// The flags below are set on the object returned by Clone, not on the caller's
			// argument, while the store's SRID is read from the argument.
			metadata = xmlSerializationFactory.Clone<LayerMetadata>(layerMetadata);
			metadata.ReadOnly = false;
			metadata.CanConfigureLayer = true;
			metadata.CanSave = false;
			metadata.CanSaveAs = false;
			metadata.CanExportToShape = true;
			metadata.CanExportToKML = true;
			metadata.CanExportToCroquis = true;
			int store_id = Int32Generator.Generate("TemporalFiles");
			store = new GeometryStore(store_id, metadata, layerMetadata.SRID, geoTrfFactory, notification, geometryLibrary);
			return true;
		}

		public void AssignAlias(String internalLayerName, String alias)
		{
			// Matches on the internal name and changes only the display name, so GetInternalName
			// later maps the alias back to the internal name.
			if (metadata != null && String.Compare(metadata.InternalName, internalLayerName, true) == 0)
				metadata.LayerName = alias;
		}

		public void ModifyLayer(String layerName, LayerMetadata layerMetadata)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			// Names and the three editing options are copied unconditionally. InternalName becomes
			// the new LayerName, so later calls must use the new name to pass CheckLayerName.
			metadata.InternalName = layerMetadata.LayerName;
			metadata.LayerName = layerMetadata.LayerName;
			metadata.CanOverlap = layerMetadata.CanOverlap;
			metadata.CopyOnDivide = layerMetadata.CopyOnDivide;
			metadata.ShareEdges = layerMetadata.ShareEdges;
			// The equality check runs after that copy, so a difference only in those fields counts
			// as no change and returns here.
			if (metadata.Equals(layerMetadata))
				return;
			// With geometries in the store, only changes accepted by TolerableChangesInMetadata
			// are allowed; an empty store accepts any new structure.
			if (store.Count > 0 && !TolerableChangesInMetadata(metadata, layerMetadata))
				throw new Exception(MSG_StructuralChangesOnlyWhenLayerIsEmpty);
			//Se modificó la estructura de la capa
			metadata.EntityType = layerMetadata.EntityType;
			metadata.SRID = layerMetadata.SRID;
			metadata.ClearAllAttributes();
			// The attribute list is cleared and rebuilt in the order of
			// layerMetadata.AttributeInfos.
			foreach (var att in layerMetadata.AttributeInfos)
				metadata.AddAtributeInfo(att);
		}

		/// <summary>
		/// Attributes are compared position by position with case-sensitive ordinal string
		/// comparison. For example, [A:int, B:string] against [B:string, A:int] returns false, even
		/// though the set of attributes is the same.
		/// </summary>
		private static bool TolerableChangesInMetadata(LayerMetadata metadata1, LayerMetadata metadata2)
		//Cambios admitidos cuando la capa está llena
		//NO se admite cambio en EntityType, ni en SRID, ni cambios de nombres o tipos de atributos
		{
			if (metadata1.EntityType != metadata2.EntityType || metadata1.SRID != metadata2.SRID ||
				metadata1.AttributeInfos.Length != metadata2.AttributeInfos.Length)
				return false;
			for (int i = 0; i < metadata1.AttributeInfos.Length; i++)
			{
				AttributeInfo att1 = metadata1.AttributeInfos[i];
				AttributeInfo att2 = metadata2.AttributeInfos[i];
				if (att1.Name != att2.Name || att1.TypeFullName != att2.TypeFullName)
					return false;
			}
			return true;
		}

		public DoubleBox GetTotalExtension(int SRID)
		{
			// Passes a null layer name, which the four-argument overload never reads; the store
			// must already exist.
			return GetExtension(null, SRID, null, null);
		}

		public DoubleBox GetExtension(string layerName, int SRID)
		{
			layerName = GetInternalName(layerName);
			return GetExtension(layerName, SRID, null, null);
		}

		/// <summary>
		/// Layer name and date are ignored; only the criteria reach the store.
		/// </summary>
		public DoubleBox GetExtension(string layerName, int SRID, IDictionary<string, string> criteria,
			DateTime? date)
		{
			BoxEntity entity = store.GetExtension(criteria); //(SRID del Store)
			if (entity == null)
			{
				//Valor por defecto en EPSG:23030
				DoubleBox defaultSpainBox = new DoubleBox(360500, 4400000, 500500, 4560000);
				// The fallback box is built in SRID 23030 and reprojected to the requested SRID,
				// so the entity already matches the SRID and the next block is skipped.
				if (23030 != SRID)
				{
					IGeoTrf projector = geoTrfFactory.CreateProjector(23030, SRID, Mallas.ED50);
					defaultSpainBox = projector.Trf(defaultSpainBox);
				}
				entity = new BoxEntity(SRID, defaultSpainBox);
			}
			// A real store extent in a different SRID is reprojected forward from the entity's
			// SRID to the requested one.
			if (entity.SRID != SRID)
			{
				IGeoTrf projector = geoTrfFactory.CreateProjector(entity.SRID, SRID, Mallas.ED50);
				entity = new BoxEntity(SRID, projector.Trf((DoubleBox)entity));
			}
			return entity;
		}

		public IList<IGeometryEntity> GetGeometries(String layerName, int SRID, DoubleBox extension, DateTime? date)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			// The query box is moved into the store's SRID with the inverse transform, but the
			// returned geometries stay in the store's SRID, unlike GetTransformedGeometries.
			if (store.SRID != SRID)
			{
				IGeoTrf projector = geoTrfFactory.CreateProjector(store.SRID, SRID, Mallas.ED50);
				extension = projector.TrfInv(extension);
			}
			return store.GetGeometries(extension, true);
		}

		public IList<IGeometryEntity> GetTransformedGeometries(String layerName, int SRID, DoubleBox extension, DateTime? date)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			IGeoTrf projector = null;
			if (store.SRID != SRID)
			{
				projector = geoTrfFactory.CreateProjector(store.SRID, SRID, Mallas.ED50);
				extension = projector.TrfInv(extension);
			}
			IList<IGeometryEntity> result = store.GetGeometries(extension, true);
			// The projector is non-null only when the SRIDs differ, so same-SRID results are
			// returned untouched.
			if (projector != null)
				Transform(result, projector);
			return result;
		}

		public IList<IGeometryEntity> GetTransformedGeometries(String layerName, int SRID, IDictionary<string, string> criteria, DateTime? date)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			// Filters by attribute criteria first, then reprojects the results only if the SRIDs
			// differ.
			IList<IGeometryEntity> result = store.GetGeometries(criteria, true);
			if (store.SRID != SRID)
			{
				IGeoTrf projector = geoTrfFactory.CreateProjector(store.SRID, SRID, Mallas.ED50);
				Transform(result, projector);
			}
			return result;
		}

		public IList<IGeometryEntity> GetAttributes(String layerName, IDictionary<string, string> criteria, DateTime? date)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			return store.GetGeometries(criteria, true);
		}

		public IList<IGeometryEntity> GetAllGeometries(String layerName, int SRID, DateTime? date)
		{
			IList<IGeometryEntity> result = GetAllGeometries(layerName, date);

			// Reprojection calls ChangeSRID on each returned entity's shape in place.
			if (store.SRID != SRID)
			{
				IGeoTrf projector = geoTrfFactory.CreateProjector(store.SRID, SRID, Mallas.ED50);
				Transform(result, projector);
			}
			return result;
		}

		public IList<IGeometryEntity> GetAllGeometries(String layerName, DateTime? date)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			return store.GetAllGeometries(true);
		}

		public IGeometryEntity GetGeometry(String layerName, long geometryID, int SRID, DateTime? date)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			IGeometryEntity result = store.GetGeometry(geometryID, true);
			// The source SRID comes from the shape itself rather than from store.SRID; a null
			// entity or null shape is returned as is.
			if (result != null && result.Shape != null && result.Shape.SRID != SRID)
			{
				IGeoTrf projector = geoTrfFactory.CreateProjector(result.Shape.SRID, SRID, Mallas.ED50);
				result.Shape.ChangeSRID(projector);
			}
			return result;
		}

		public void RequestData(String layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
		{
		}

		private static void Transform(IEnumerable<IGeometryEntity> entities, IGeoTrf geoTrf)
		{
			// A null list is ignored, and entities without a shape are skipped.
			if (entities != null)
			{
				foreach (IGeometryEntity entity in entities)
					if (entity.Shape != null)
						entity.Shape.ChangeSRID(geoTrf);
			}
		}

		public IGeometryEntity CreateGeometry(String layerName, IGeometryEntity newEntity)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			return store.CreateGeometry(newEntity);
		}

		public bool UpdateGeometry(String layerName, IGeometryEntity entity)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			return store.UpdateGeometry(entity);
		}

		public bool DeleteGeometry(String layerName, IGeometryEntity entity)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			return store.DeleteGeometry(entity);
		}

		public bool LayerModified(String layerName)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			return store.Modified;
		}

		public bool Save(String layerName)
		{
			// Reports success without writing anything.
			return true;
		}

		public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
		{
			throw new NotImplementedException();
		}

		public void SaveAs(String layerName, String fileName)
		{
		}

		public void UnloadProvider()
		{
			// Does nothing when no layer exists. Neither unload clears store or metadata, so
			// CreateLayer still refuses a second layer afterwards.
			if (store != null)
				store.Unload();
		}

		public void UnloadLayer(String layerName)
		{
			layerName = GetInternalName(layerName);
			CheckLayerName(layerName);
			// Unlike UnloadProvider, this requires the name to resolve to the current layer and
			// throws ArgumentException otherwise.
			store.Unload();
		}

		#endregion

		#region IEditStepCapable Members

		public void NewEditStep(int editStepID)
		{
			// Edit-step calls are dropped silently until CreateLayer has built the store.
			if (store != null)
				store.NewEditStep(editStepID);
		}

		public void CommitEditStep(EditStepChanges changes)
		{
			if (store != null)
				store.CommitEditStep(changes);
		}

		public void CancelEditStep()
		{
			if (store != null)
				store.CancelEditStep();
		}

		public void Undo(int editStepID, EditStepChanges changes)
		{
			if (store != null)
				store.Undo(editStepID, changes);
		}

		public void Redo(int editStepID, EditStepChanges changes)
		{
			if (store != null)
				store.Redo(editStepID, changes);
		}

		public void ClearAllEditSteps()
		{
			if (store != null)
				store.ClearAllEditSteps();
		}

		public void InitializeEditSteps()
		{
			if (store != null)
				store.InitializeEditSteps();
		}
		#endregion

		private void CheckLayerName(String layerName)
		{
			// A null metadata means no layer was created yet, so every name fails; otherwise the
			// comparison against InternalName ignores case.
			if (metadata == null || String.Compare(metadata.InternalName, layerName, true) != 0)
				throw new ArgumentException(MSG_LayerNotFound + " " + layerName);
		}

		/// <summary>
		/// Maps a display name to the internal name and passes any other name through unchanged, so
		/// callers may use either. For example, with LayerName "Roads" and InternalName "tmp1",
		/// both "Roads" and "tmp1" resolve to "tmp1" and pass CheckLayerName.
		/// </summary>
		private String GetInternalName(String layerName)
		{
			if (metadata != null && Utils.Compare(metadata.LayerName, layerName, true) == 0)
				return metadata.InternalName;
			return layerName;
		}
	}

	/// <summary>
	/// Payload persisted by StoreSettings and read back by LoadSettings.
	/// </summary>
	public class TemporalProviderInnerSettings
	{
		public LayerMetadata Metadata { get; set; }
	}

	public class TemporalProviderSettings : ProviderSettings<TemporalProviderInnerSettings>
	{ }
}
