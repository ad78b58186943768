/*
 * Serves Oracle Spatial tables as a vector provider whose reads include pending edits. When the
 * provider is not read-only, each writable geometry table gets a PartialGeometryStore, either when
 * database info loads or when a single table is read later. The query methods fetch rows from the
 * database, merge them with that table's store, and then reproject the result to the requested
 * SRID. Edit-step calls go to every store that exists at the moment of the call. Open must run
 * before Layers returns any names, and StoreSettings and LoadSettings carry the connection string
 * and read-only flag through project settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.Sources.Store;

namespace ZenlaVo.Common.Vector.Oracle
{
	public class OracleProvider : OracleVectorSource, IVectorProvider, IEditableVectorProvider, IEditStepCapable
	{
		/// <summary>
		/// This method and the six edit-step methods after it share one pattern: each loops over
		/// Stores and makes the same call on every store, so a provider with no stores accepts all
		/// of them and does nothing.
		/// </summary>
		public void InitializeEditSteps()
		{
			foreach (IGeometryStore store in Stores)
			{
				store.InitializeEditSteps();
			}
		}

		public void NewEditStep(int editStepID)
		{
			foreach (IGeometryStore store in Stores)
			{
				store.NewEditStep(editStepID);
			}
		}

		public void CommitEditStep(EditStepChanges changes)
		{
			foreach (IGeometryStore store in Stores)
			{
				store.CommitEditStep( changes );
			}
		}

		public void CancelEditStep()
		{
			foreach (IGeometryStore store in Stores)
			{
				store.CancelEditStep();
			}
		}

		/// <summary>
		/// The same editStepID and changes object reach every store, so each store undoes only the
		/// part of the step it holds.
		/// </summary>
		public void Undo(int editStepID, EditStepChanges changes)
		{
			foreach (IGeometryStore store in Stores)
			{
				store.Undo(editStepID, changes);
			}
		}

		public void Redo(int editStepID, EditStepChanges changes)
		{
			foreach (IGeometryStore store in Stores)
			{
				store.Redo(editStepID, changes);
			}
		}

		public void ClearAllEditSteps()
		{
			foreach (IGeometryStore store in Stores)
			{
				store.ClearAllEditSteps();
			}
		}

		/// <summary>
		/// Stores is rebuilt from GetTableInfos on every access, so a store that ReadTableInfo
		/// attaches later takes part in the next edit-step call. Tables without a store
		/// (non-geometry, read-only, or on a read-only provider) are left out.
		/// </summary>
		private IEnumerable<IGeometryStore> Stores
		{
			get
			{
				return GetTableInfos().
					Where(info => info.Store != null).
					Select(info => info.Store);
			}
		}

		private const string Oracle_Name = "Oracle";
		private const string Oracle_DisplayName = "Oracle Spatial";

		private static string MSG_OpenOracle = "Abriendo Oracle Spatial";
		private static string MSG_LayerWithoutIDColumn = "La capa no tiene columna ID";

		/// <summary>
		/// Runs once per type, before the first instance or static member is used.
		/// </summary>
		static OracleProvider()
		{
			Helpers.TranslateMessages<OracleProvider>();
		}

		public OracleProvider(IDatabaseUserAuthentication authentication, IWkbReader wkbReader, IWkbWriter wkbWriter,
			IGeoTrfFactory geoTrfFactory, IDependencyContainer container, IPreferencesManager preferencesManager, INotification notification,
			IDateTimeService dateTimeService)
			: base(geoTrfFactory, wkbReader, wkbWriter, authentication, dateTimeService)
		{
			PreferencesManager = preferencesManager;
			Notification = notification;
			// ProviderInfo must exist before any assignment to ReadOnly on this class, because the
			// overriding setter also writes ProviderInfo.ReadOnly.
			ProviderInfo = new VectorProviderInfo(){Name = Name, DisplayName = DisplayName, HintAllowReselectLayers = true};
			// SettingsRegistered is static, so the settings component is registered once for all
			// instances. If AddComponent throws, the flag stays false and the next instance tries
			// again.
			if (!SettingsRegistered)
			{
				try
				{
					container.AddComponent("OracleProviderSettings", typeof (IProviderSettings), typeof (OracleProviderSettings),
										   Lifestyle.Transient);
					SettingsRegistered = true;
				}
				catch
				{
				}	
			}
		}

		private INotification Notification { get; set; }
		private IPreferencesManager PreferencesManager { get; set; }


		/// <summary>
		/// Stores are created only after the base has loaded the table infos, since
		/// CreateGeometryStores iterates GetTableInfos.
		/// </summary>
		protected override void LoadDatabaseInfo()
		{
			base.LoadDatabaseInfo();
			CreateGeometryStores();
		}

		/// <summary>
		/// Creates the geometry stores for all geometry tables.
		/// </summary>
		private void CreateGeometryStores()
		{
			// On a read-only provider no table gets a store, so every Merge branch below is
			// skipped.
			if(ReadOnly)
			{
				return;
			}

			foreach (TableInfo info in GetTableInfos().Where(info => IsGeometryTable(info) && IsWritableTable(info)))
			{
				SetGeometryStore(info);
			}
		}

		private static bool IsWritableTable(TableInfo tableInfo)
		{
			return !tableInfo.Metadata.ReadOnly;
		}

		/// <summary>
		/// Creates the geometry store for a geometry table.
		/// </summary>
		/// <param name="tableInfo">The geometry TableInfo to create the geometry store for.</param>
		private void SetGeometryStore(TableInfo tableInfo)
		{
			// The store takes the table's own metadata and SRID, so each geometry table has its
			// own store.
			var store = new PartialGeometryStore(0, tableInfo.Metadata, tableInfo.Metadata.SRID, GeoTrfFactory);
			tableInfo.Store = store;
		}

		/// <summary>
		/// Applies the same read-only, geometry and writable checks as CreateGeometryStores, so a
		/// table read on demand gets a store just like one loaded with the database info.
		/// </summary>
		protected override TableInfo ReadTableInfo(string layerName)
		{
			TableInfo tableInfo = base.ReadTableInfo(layerName);

			if (!ReadOnly && tableInfo != null)
			{
				if (IsGeometryTable(tableInfo))
				{
					if (IsWritableTable(tableInfo))
					{
						SetGeometryStore(tableInfo);
					}
				}
			}

			return tableInfo;
		}

		public void SaveAs(string layerName, string fileName)
		{
		}

		/// <summary>
		/// Attribute changes go only to the table's store. An unknown layer or a table without a
		/// store leaves the call with no effect.
		/// </summary>
		public void UpdateAttributes(string layerName, IGeometryEntity entity)
		{
			TableInfo tableInfo = GetTableInfo(layerName);

			if (tableInfo != null)
			{
				if (tableInfo.Store != null)
				{
					tableInfo.Store.UpdateGeometry(entity);
				}
			}
		}

		public Uri Url { get; set; }

		public int ID { get; set; }
		
		public override string[] Layers
		{
			get
			{
				// Before Open succeeds this returns an empty array, even if the base already knows
				// the tables.
				if (!_opened) return new string[0];
				return base.Layers;
			}
		}
		/// <summary>
		/// Open reads the version into ProviderInfo and then unlocks Layers. Whenever LoadVersion
		/// returns normally, Open returns true.
		/// </summary>
		public bool Open()
		{
			LoadVersion();
			ProviderInfo.Version = Version;
			_opened = true;
			return _opened;
		}
		bool _opened = false;

		/// <summary>
		/// Runs synchronously: the callback fires on the caller's thread before OpenAsync returns,
		/// and it reports Result = true whatever Open returned.
		/// </summary>
		public void OpenAsync(object userData, OpenAsyncCallback callback)
		{
			Open( );
			callback(new OpenAsyncState() { UserData= userData, Provider = this, Result = true });
		}

		public void CancelRequest()
		{
		}

		public override void UnloadProvider()
		{
			base.UnloadProvider();
		}

		public string Name { get { return Oracle_Name; } }
		public string DisplayName {get { return Oracle_DisplayName; }}
		public bool Tiled { get { return false; } }
		public static bool SettingsRegistered { get; private set; }

		public string[] Tables { get; private set; }

		public VectorProviderInfo GetProviderInfo()
		{
			return ProviderInfo;
		}

		/// <summary>
		/// The notification scope is disposed by the using block even when OpenDatabase throws.
		/// </summary>
		public bool ConfigureOpen()
		{
			using (Notification.Begin(MSG_OpenOracle))
			{
				return OpenDatabase();
			}
		}

		public void StoreSettings(string projectName, VectorProviderProperties providerProperties)
		{
			// The nested initializer has no new, so it sets ConnectionString and ReadOnly on the
			// Settings object that OracleProviderSettings already holds rather than creating
			// another one.
			var oracleSettings = new OracleProviderSettings
			{
				Settings =
				{
					ConnectionString = Database.ConnectionString,
					ReadOnly = ReadOnly
				}
			};
			providerProperties.Settings = oracleSettings;
		}

		public void LoadSettings(string projectName, VectorProviderProperties providerProperties)
		{
			// A Settings object of another type throws InvalidCastException here. A null Settings
			// passes the cast and is skipped by the check below.
			var oracleSettings = (OracleProviderSettings)providerProperties.Settings;
			if (oracleSettings != null)
			{
				DbProviderInnerSettings inner = oracleSettings.Settings;
				Database.ConnectionString = inner.ConnectionString;
				// Goes through the overriding ReadOnly setter, so ProviderInfo.ReadOnly follows
				// the loaded value.
				ReadOnly = inner.ReadOnly;
			}
		}

		public void AssignAlias(string internalLayerName, string alias)
		{
			// Only the metadata's LayerName is replaced by the alias; the internal name used for
			// lookups is left as it was.
			LayerMetadata metadata = GetMetadata(internalLayerName);
			if (metadata != null)
			{
				metadata.LayerName = alias;
			}
		}

		public void ModifyLayer( string layerName, LayerMetadata layerMetadata )
		{

		}

		/// <summary>
		/// The new modifier hides the base member of the same name, so code in this class reads and
		/// writes this private property.
		/// </summary>
		private new VectorProviderInfo ProviderInfo { get; set; }

		public bool CreateLayer( LayerMetadata layerMetadata )
		{
			return false;
		}

		public DoubleBox GetTotalExtension(int srid)
		{
			// Each geometry table's extent is fetched and transformed to srid in parallel. The
			// union is then built from the array, so the order in which tables finish does not
			// matter.
			DoubleBox[] extensions = GetTableInfos()
				.Where(IsGeometryTable)
				.AsParallel()
				.Select(table =>
				        	{
				        		return GetExtension(table.Metadata.InternalName, srid);
				        	}).ToArray();
			return DoubleBox.Union(extensions);
		}

		public DoubleBox GetExtension(string layerName, int srid)
		{
			LayerMetadata metadata = GetMetadata(layerName);
			// The extent is read in the layer's own SRID and then transformed to the requested
			// srid.
			DoubleBox extension = GetExtension(metadata.InternalName);
			extension = TransformExtension(extension, metadata.SRID, srid);
			return extension;
		}

		public DoubleBox GetExtension(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
		{
			var extension = GetExtension(layerName, criteria, date);
			// Here the source SRID comes from the returned extent itself rather than from the
			// layer metadata.
			return TransformExtension(extension, extension.SRID, srid);
		}

		public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
		{
			TableInfo tableInfo = GetTableInfo(layerName);
			// The database read is capped by the MaxGeometries preference before the store's edits
			// are merged in.
			int maxGeometries = PreferencesManager.Preferences.Providers.MaxGeometries;
			IList<IGeometryEntity> result = GetGeometries(layerName, srid, extension, maxGeometries, date);

			if (tableInfo.Store != null)
			{
				//Hay que hacer el merge en las coordenadas nuevas (transformadas)...
				result = tableInfo.Store.Merge(result, true);
			}

			return result;
		}

		public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
		{
			TableInfo tableInfo = GetTableInfo(layerName);

			// This calls the overload above, which already merges the store. ChangeSrid then
			// compares the table SRID with srid to decide whether to reproject.
			IList<IGeometryEntity> list = GetGeometries(layerName, srid, extension, date);
			ChangeSrid(srid, tableInfo, list);
			return list;
		}

		public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
		{
			TableInfo tableInfo = GetTableInfo(layerName);

			// The store holds its edits in the table's SRID, so ChangeSrid runs after the merge
			// and reprojects them with the rows.
			IList<IGeometryEntity> list = GetGeometries(layerName, criteria, date);

			if (tableInfo.Store != null)
			{
				list = tableInfo.Store.Merge(list, false);
			}

			ChangeSrid(srid, tableInfo, list);
			return list;
		}

		public IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date)
		{
			TableInfo tableInfo = GetTableInfo(layerName);

			// The two-argument overload below applies the MaxGeometries cap and the store merge;
			// reprojection comes last.
			IList<IGeometryEntity> list = GetAllGeometries(layerName, date);
			ChangeSrid(srid, tableInfo, list);
			return list;
		}

		public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
		{
			TableInfo tableInfo = GetTableInfo(layerName);
			int maxGeometries = PreferencesManager.Preferences.Providers.MaxGeometries;
			// There is no extent filter here: only the date condition and the MaxGeometries cap
			// limit the rows.
			IList<IGeometryEntity> result = GetGeometries(layerName, maxGeometries, date);

			if (tableInfo.Store != null)
			{
				result = tableInfo.Store.Merge(result, true);
			}

			return result;
		}

		public IGeometryEntity GetGeometry(string layerName, long geometryID, int srid, DateTime? date)
		{
			TableInfo tableInfo = GetTableInfo(layerName);

			IGeometryEntity entity = GetGeometry(layerName, geometryID, date);

			// Runs even when the database returned null, so an entity held only in the store can
			// still come back. It runs before the reprojection, so a pending edit is reprojected too.
			if (tableInfo.Store != null)
			{
				entity = tableInfo.Store.Merge(entity);
			}

			if (entity != null)
			{
				ChangeSrid(srid, tableInfo, new[] {entity});
			}

			return entity;
		}

		/// <summary>
		/// Attribute queries go through the same store merge as the criteria-based geometry query,
		/// with the flag set to false.
		/// </summary>
		public override IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
		{
			TableInfo tableInfo = GetTableInfo(layerName);
			IList<IGeometryEntity> result = base.GetAttributes(layerName, criteria, date);

			if (tableInfo.Store != null)
			{
				result = tableInfo.Store.Merge(result, false);
			}
			return result;
		}

		public override void UnloadLayer(string layerName)
		{
			base.UnloadLayer(layerName);
		}
		public override string[] GetFiles(string layerName)
		{
			return base.GetFiles(layerName);
		}
		public void UnloadFile(string layerName, string file)
		{
		}

		public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
		{
		}

		public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
		{
		}

		public IList<AttributeVisualizationInfo> GetAttributesVisualization( string layerName )
		{
			return new List<AttributeVisualizationInfo>( 0 );
		}

		public TileData[] GetUrlTiles( string layerName, DoubleBox extension, int srid )
		{
			return new TileData[ 0 ];
		}

		public object RequestTile(TileData tileData, object userData, Action<VectorData> callback)
		{
			return null;
		}

		public override bool ReadOnly
		{
			get { return base.ReadOnly; }
			// Writing the value to both the base and ProviderInfo keeps the provider's state and
			// the information it reports in agreement.
			set
			{
				base.ReadOnly = value;
				ProviderInfo.ReadOnly = value;
			}
		}

		/// <summary>
		/// Gets a single geometry at a given date.
		/// </summary>
		/// <param name="layerName">The layer where the geometry is located.</param>
		/// <param name="geometryId">The id of the geometry.</param>
		/// <param name="date">The date the geometry occurs. If a value is not provided, the current date is used.</param>
		/// <returns>Geometry if succeed; null otherwise.</returns>
		public IGeometryEntity GetGeometry(string layerName, long geometryId, DateTime? date)
		{
			// A missing date becomes the local current time, so the date condition filters at
			// "now".
			if (!date.HasValue)
			{
				date = DateTime.Now;
			}

			TableInfo tableInfo = GetTableInfo( layerName );

			// Without an ID column there is no way to build the lookup condition, so the layer
			// name is added to the error message.
			if( String.IsNullOrWhiteSpace( tableInfo.IdColumn ) )
			{
				throw new Exception(MSG_LayerWithoutIDColumn + " (" + layerName + ")");
			}

			// geometryId is a long, so only digits (and a minus sign) enter the SQL text; for
			// example, IdColumn "ID" and 42 give "(ID=42)".
			var condition = "(" + tableInfo.IdColumn + "=" + geometryId + ")";

			condition = AddDateCondition( tableInfo.Metadata, condition );

			// Only the first entity returned is used. A null or empty result makes the method
			// return null.
			IList<IGeometryEntity> entities = RetrieveGeometries( tableInfo, condition, 0, null, date );

			return entities != null && entities.Count > 0 ? entities[0] : null;
		}

		/// <summary>
		/// Gets all geometries from a layer, up to a maximum number of geometries.
		/// </summary>
		/// <param name="layerName">The layer where the geometries are.</param>
		/// <param name="maxGeometries">The maximum number of geometries to retrieve.</param>
		/// <param name="date">The date on which all geometries will occur. If a value is not provided, the current date is used.</param>
		/// <returns>A list containing the geometries.</returns>
		public IList<IGeometryEntity> GetGeometries(string layerName, int maxGeometries, DateTime? date)
		{
			if( !date.HasValue )
			{
				date = DateTime.Now;
			}

			TableInfo tableInfo = GetTableInfo( layerName );
			// The condition starts empty, so the date clause from AddDateCondition is the only
			// filter on the rows.
			string condition = AddDateCondition( tableInfo.Metadata, string.Empty );
			return RetrieveGeometries( tableInfo, condition, maxGeometries, null, date );
		}

		/// <summary>
		/// Calculates and transforms the spatial reference ID of a set of geometries from a layer.
		/// </summary>
		/// <param name="srid">The new SRID to transform all the geometries.</param>
		private void ChangeSrid(int srid, TableInfo tableInfo, IEnumerable<IGeometryEntity> list)
		{
			// A srid of 0 or less, or one equal to the table's SRID, leaves the shapes as they
			// are. For example, a table in 4326 asked for 25830 gets one projector, which is
			// reused for every entity.
			if (srid > 0 && tableInfo.SRID != srid)
			{
				IGeoTrf projector = GeoTrfFactory.CreateProjector(tableInfo.SRID, srid);
				foreach (IGeometryEntity entity in list)
				{
					// Shapes are changed in place, so the entities in the caller's list are the
					// ones that get reprojected.
					entity.Shape.ChangeSRID(projector);
				}
			}
		}
	}
}
