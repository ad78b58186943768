namespace ZenlaVo.Common.Vector.SqlServer
{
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
	using ZenlaVo.Common.Vector.Sources;
	using ZenlaVo.Common.Vector.Sources.Store;
	using ZenlaVo.Common.Vector.SqlServerVectorSource;

	/// <summary>
	/// Defines the <see cref="SqlServerProvider" />.
	/// </summary>
	public class SqlServerProvider : SqlServerVectorSource, IVectorProvider, IEditableVectorProvider, IEditStepCapable
	{
		/// <summary>
		/// Defines the MSG_OpenSqlServer.
		/// </summary>
		private static string MSG_OpenSqlServer = "Abriendo SQLServer";

		/// <summary>
		/// Defines the registeredSettings.
		/// </summary>
		private static bool registeredSettings = false;

		/// <summary>
		/// Defines the geoTrfFactory.
		/// </summary>
		private readonly IGeoTrfFactory geoTrfFactory;

		/// <summary>
		/// Defines the preferencesManager.
		/// </summary>
		private readonly IPreferencesManager preferencesManager;

		/// <summary>
		/// Defines the notification.
		/// </summary>
		private readonly INotification notification;

		/// <summary>
		/// Defines the providerInfo.
		/// </summary>
		private readonly VectorProviderInfo providerInfo;

		/// <summary>
		/// Initializes static members of the <see cref="SqlServerProvider"/> class.
		/// </summary>
		static SqlServerProvider()
		{
			//Register to use the translation mechanism.
			Helpers.TranslateMessages<SqlServerProvider>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlServerProvider"/> class.
		/// </summary>
		/// <param name="authentication">The authentication<see cref="IDatabaseUserAuthentication"/>.</param>
		/// <param name="geoTrfFactory">The geoTrfFactory<see cref="IGeoTrfFactory"/>.</param>
		/// <param name="container">The container<see cref="IDependencyContainer"/>.</param>
		/// <param name="preferencesManager">The preferencesManager<see cref="IPreferencesManager"/>.</param>
		/// <param name="notification">The notification<see cref="INotification"/>.</param>
		/// <param name="dateTimeService">The dateTimeService<see cref="IDateTimeService"/>.</param>
		public SqlServerProvider(IDatabaseUserAuthentication authentication, IGeoTrfFactory geoTrfFactory, IDependencyContainer container, IPreferencesManager preferencesManager, INotification notification, IDateTimeService dateTimeService)
			: base (geoTrfFactory, authentication, dateTimeService)
		{
			this.geoTrfFactory = geoTrfFactory;
			this.preferencesManager = preferencesManager;
			this.notification = notification;

			// The provider info is built once and the same instance is returned by
			// GetProviderInfo, so the ReadOnly setter below has to keep its ReadOnly flag in step
			// with the provider.
			this.providerInfo = new VectorProviderInfo { Name = this.Name, DisplayName = this.DisplayName, HintAllowReselectLayers = true };

			// The settings type is registered with the container once per process. The flag is
			// static, so every later instance skips the registration. It is set only after the
			// registration call returns without an exception, so a failing registration is tried
			// again by the next instance.
			if (!registeredSettings)
			{
				try
				{
					container.AddComponent("SqlServerProviderSettings", typeof(IProviderSettings), typeof(SqlServerProviderSettings), Lifestyle.Transient);
					registeredSettings = true;
				}
				catch {	}
			}
		}

		/// <summary>
		/// The UpdateAttributes.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="entity">The entity<see cref="IGeometryEntity"/>.</param>
		public void UpdateAttributes(string layerName, IGeometryEntity entity)
		{
			// Attribute changes are written only to the layer's edit store. Layers without a
			// store, or names that do not resolve to a table, are ignored.
			var tableInfo = this.GetTableInfo(layerName);
			if (tableInfo != null && tableInfo.Store != null)
			{
				tableInfo.Store.UpdateGeometry(entity);
			}
		}

		/// <summary>
		/// The SaveAs.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="fileName">The fileName<see cref="string"/>.</param>
		public void SaveAs(string layerName, string fileName)
		{

		}

		#region IEditStepCapable Members
		/// <summary>
		/// The NewEditStep.
		/// </summary>
		/// <param name="editStepID">The editStepID<see cref="int"/>.</param>
		public void NewEditStep(int editStepID)
		{
			// Each edit-step operation is forwarded to every layer that has a store, so all
			// editable layers move through the same step IDs together. The stores are cast to
			// IEditStepCapable, so a store must implement that interface.
			foreach ( var tableInfo in TableInfos)
			{
				if (tableInfo.Store != null)
				{
					((IEditStepCapable)tableInfo.Store).NewEditStep(editStepID);
				}
			}
		}

		public void CommitEditStep(EditStepChanges changes)
		{
			foreach (var tableInfo in TableInfos)
			{
				if (tableInfo.Store != null)
				{
					((IEditStepCapable)tableInfo.Store).CommitEditStep(changes);
				}
			}
		}

		/// <summary>
		/// The CancelEditStep.
		/// </summary>
		public void CancelEditStep()
		{
			foreach (var tableInfo in TableInfos)
			{
				if (tableInfo.Store != null)
				{
					((IEditStepCapable)tableInfo.Store).CancelEditStep();
				}
			}
		}

		/// <summary>
		/// The Undo.
		/// </summary>
		/// <param name="editStepID">The editStepID<see cref="int"/>.</param>
		/// <param name="changes">The changes<see cref="EditStepChanges"/>.</param>
		public void Undo(int editStepID, EditStepChanges changes)
		{
			foreach (var tableInfo in TableInfos)
			{
				if (tableInfo.Store != null)
				{
					((IEditStepCapable)tableInfo.Store).Undo(editStepID, changes);
				}
			}
		}

		/// <summary>
		/// The Redo.
		/// </summary>
		/// <param name="editStepID">The editStepID<see cref="int"/>.</param>
		/// <param name="changes">The changes<see cref="EditStepChanges"/>.</param>
		public void Redo(int editStepID, EditStepChanges changes)
		{
			foreach (var tableInfo in TableInfos)
			{
				if (tableInfo.Store != null)
				{
					((IEditStepCapable)tableInfo.Store).Redo(editStepID, changes);

				}
			}
		}

		/// <summary>
		/// The ClearAllEditSteps.
		/// </summary>
		public void ClearAllEditSteps()
		{
			foreach (var tableInfo in TableInfos)
			{
				if (tableInfo.Store != null)
				{
					((IEditStepCapable)tableInfo.Store).ClearAllEditSteps();
				}
			}
		}

		/// <summary>
		/// The InitializeEditSteps.
		/// </summary>
		public void InitializeEditSteps()
		{
			foreach (var tableInfo in TableInfos)
			{
				if (tableInfo.Store != null)
				{
					((IEditStepCapable)tableInfo.Store).InitializeEditSteps();
				}
			}

		}
		#endregion

		#region IVectorProvider Members
		/// <summary>
		/// Gets the Name.
		/// </summary>
		public string Name { get { return "SqlServer"; } }

		/// <summary>
		/// Gets the DisplayName.
		/// </summary>
		public string DisplayName { get { return "SqlServer";} }

		/// <summary>
		/// Gets a value indicating whether Tiled.
		/// </summary>
		public bool Tiled { get {return false; } }

		/// <summary>
		/// Gets or sets the Tables.
		/// </summary>
		public string[] Tables { get; private set; }

		/// <summary>
		/// Gets or sets the Url.
		/// </summary>
		public Uri Url { get; set; }

		/// <summary>
		/// Gets or sets the ID.
		/// </summary>
		public int ID { get; set; }

		/// <summary>
		/// The GetProviderInfo.
		/// </summary>
		/// <returns>The <see cref="VectorProviderInfo"/>.</returns>
		public VectorProviderInfo GetProviderInfo()
		{
			return this.providerInfo;
		}

		/// <summary>
		/// The ConfigureOpen.
		/// </summary>
		/// <returns>The <see cref="bool"/>.</returns>
		public bool ConfigureOpen()
		{
			// The notification scope stays open only while the database is being opened and is
			// disposed when the call returns.
			using (this.notification.Begin(MSG_OpenSqlServer))
			{
				return this.OpenDatabase();
			}
		}

		/// <summary>
		/// The Open.
		/// </summary>
		/// <returns>The <see cref="bool"/>.</returns>
		public bool Open()
		{
			// Database information has to be loaded first, because the stores are created from the
			// table list and the metadata that this load fills in.
			this.LoadDatabaseInfo();
			this.CreateGeometryStoresAndLoadLayers();
			return true;
		}

		/// <summary>
		/// The OpenAsync.
		/// </summary>
		/// <param name="userData">The userData<see cref="object"/>.</param>
		/// <param name="callback">The callback<see cref="OpenAsyncCallback"/>.</param>
		public void OpenAsync(object userData, OpenAsyncCallback callback)
		{
			// The open runs synchronously on the caller's thread, and the callback always reports
			// success because Open always returns true.
			this.Open();
			callback.Invoke(new OpenAsyncState { UserData = userData, Provider = this, Result = true });
		}

		/// <summary>
		/// The CancelRequest.
		/// </summary>
		public void CancelRequest()
		{

		}
		#endregion

		#region IProviderStore Members
		#region Settings
		/// <summary>
		/// The StoreSettings.
		/// </summary>
		/// <param name="projectName">The projectName<see cref="string"/>.</param>
		/// <param name="properties">The properties<see cref="VectorProviderProperties"/>.</param>
		public void StoreSettings(string projectName, VectorProviderProperties properties)
		{
			var settings = new SqlServerProviderSettings();
			// Only the connection string and the read-only flag are saved. Tables, URL and aliases
			// are not part of the stored settings.
			settings.Settings.ConnectionString = this.Database.ConnectionString;
			settings.Settings.ReadOnly = this.ReadOnly;

			properties.Settings = settings;
		}

		/// <summary>
		/// The LoadSettings.
		/// </summary>
		/// <param name="projectName">The projectName<see cref="string"/>.</param>
		/// <param name="properties">The properties<see cref="VectorProviderProperties"/>.</param>
		public void LoadSettings(string projectName, VectorProviderProperties properties)
		{
			// The cast requires the stored settings to be of this provider's settings type. When
			// no settings are stored the connection is left unchanged.
			var settings = (SqlServerProviderSettings)properties.Settings;
			if (settings != null)
			{
				var innerSettings = settings.Settings;
				this.Database.ConnectionString = innerSettings.ConnectionString;
				// This goes through the overridden ReadOnly setter, so the provider info picks up
				// the restored value too.
				this.ReadOnly = innerSettings.ReadOnly;
			}
		}
		#endregion Settings

		/// <summary>
		/// The AssignAlias.
		/// </summary>
		/// <param name="internalLayerName">The internalLayerName<see cref="string"/>.</param>
		/// <param name="alias">The alias<see cref="string"/>.</param>
		public void AssignAlias(string internalLayerName, string alias)
		{
			// The alias replaces the layer's display name in its metadata, while the internal name
			// used for lookups stays the same.
			var metadata = this.GetMetadata(internalLayerName);
			if(metadata != null)
			{
				metadata.LayerName = alias;
			}
		}

		#region Create
		/// <summary>
		/// The ModifyLayer.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="layerMetadata">The layerMetadata<see cref="LayerMetadata"/>.</param>
		public void ModifyLayer(string layerName, LayerMetadata layerMetadata)
		{

		}

		/// <summary>
		/// The CreateLayer.
		/// </summary>
		/// <param name="layerMetadata">The layerMetadata<see cref="LayerMetadata"/>.</param>
		/// <returns>The <see cref="bool"/>.</returns>
		public bool CreateLayer(LayerMetadata layerMetadata)
		{
			return false;
		}
		#endregion Create

		#region Extension
		/// <summary>
		/// The GetTotalExtension.
		/// </summary>
		/// <param name="srid">The srid<see cref="int"/>.</param>
		/// <returns>The <see cref="DoubleBox"/>.</returns>
		public DoubleBox GetTotalExtension(int srid)
		{
			// Layers with no geometry type (None) are left out of the total extent. The remaining extents
			// are computed in parallel, each already converted to the requested SRID, and then
			// joined into one box.
			var boxes = (from layerMetadata in this.LayerMetadatas.Where(metadata => metadata.EntityType != GeometryType.None).AsParallel()
						 select this.GetExtension(layerMetadata.InternalName, srid)
						 ).ToArray();

			// The result is the union of all layer boxes. For boxes spanning x 0 to 10 and x 5 to
			// 20, the union spans x 0 to 20.
			return DoubleBox.Union(boxes);
		}

		/// <summary>
		/// The GetExtension.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="srid">The srid<see cref="int"/>.</param>
		/// <returns>The <see cref="DoubleBox"/>.</returns>
		public DoubleBox GetExtension(string layerName, int srid)
		{
			// The name passed in is mapped to its internal name first, because metadata and
			// extents are looked up by internal name. Aliases set through AssignAlias therefore
			// also resolve here.
			layerName = this.GetInternalName(layerName);
			var metadata = this.GetMetadata(layerName);
			var extension = this.GetExtension(layerName);

			// The stored extent is in the layer's own SRID, and it is converted only when a
			// different SRID is requested. Unlike the geometry reads, a target SRID of zero or
			// less is not treated as "keep as is" here.
			if (metadata.SRID != srid)
			{
				var trf = this.geoTrfFactory.CreateProjector(metadata.SRID, srid, Mallas.Mallas2009);
				extension = trf.Trf(extension);
			}
			return extension;
		}

		/// <summary>
		/// The GetExtension.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="srid">The srid<see cref="int"/>.</param>
		/// <param name="criteria">The criteria<see cref="IDictionary{string, string}"/>.</param>
		/// <param name="date">The date<see cref="DateTime?"/>.</param>
		/// <returns>The <see cref="DoubleBox"/>.</returns>
		public DoubleBox GetExtension(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
		{
			var boxEntity = this.GetExtension(layerName, criteria, date);

			// The filtered extent carries its own SRID, and that SRID, not the layer metadata,
			// decides whether conversion is needed.
			if (boxEntity.SRID != srid)
			{
				var trf = this.geoTrfFactory.CreateProjector(boxEntity.SRID, srid, Mallas.Mallas2009);
				return trf.Trf(boxEntity);
			}

			return boxEntity;
		}
		#endregion Extension

		#region IGeometryExtractor Members
		/// <summary>
		/// The GetGeometries.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="srid">The srid<see cref="int"/>.</param>
		/// <param name="extension">The extension<see cref="DoubleBox"/>.</param>
		/// <param name="date">The date<see cref="DateTime?"/>.</param>
		/// <returns>The <see cref="IList{IGeometryEntity}"/>.</returns>
		public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
		{
			var tableInfo = this.GetTableInfo(layerName);
			// The number of geometries read from the database is capped by the MaxGeometries
			// preference, so a large extent can return fewer rows than the table holds.
			var maxGeometries = this.preferencesManager.Preferences.Providers.MaxGeometries;
			var geometries = base.GetGeometries(layerName, srid, extension, maxGeometries, date);
			if (tableInfo.Store != null)
			{
				// Entities held in the layer's edit store are merged over the database result, so
				// unsaved edits show up in what is returned.
				geometries = tableInfo.Store.Merge(geometries, true);
			}
			return geometries;
		}

		/// <summary>
		/// The GetTransformedGeometries.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="srid">The srid<see cref="int"/>.</param>
		/// <param name="extension">The extension<see cref="DoubleBox"/>.</param>
		/// <param name="date">The date<see cref="DateTime?"/>.</param>
		/// <returns>The <see cref="IList{IGeometryEntity}"/>.</returns>
		public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
		{
			var tableInfo = this.GetTableInfo(layerName);
			var geometries = GetGeometries(layerName, srid, extension, date);

			// GetGeometries has already merged edited entities from the store, so the reprojection
			// applies to database rows and store entries alike.
			if (srid > 0 && tableInfo.SRID != srid)
			{
				var trf = this.geoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.Mallas2009);
				foreach (var geometryEntity in geometries)
				{
					geometryEntity.Shape.ChangeSRID(trf);
				}
			}
			return geometries;
		}

		/// <summary>
		/// The GetTransformedGeometries.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="srid">The srid<see cref="int"/>.</param>
		/// <param name="criteria">The criteria<see cref="IDictionary{string, string}"/>.</param>
		/// <param name="date">The date<see cref="DateTime?"/>.</param>
		/// <returns>The <see cref="IList{IGeometryEntity}"/>.</returns>
		public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
		{
			var tableInfo = this.GetTableInfo(layerName);
			var geometries = base.GetGeometries(layerName, criteria, date);
			if (tableInfo.Store != null)
			{
				// Here the merge flag is false, while the extent-based and full-layer reads pass
				// true. The attribute read below also passes false.
				geometries = tableInfo.Store.Merge(geometries, false);
			}
			// Shapes are reprojected in place through ChangeSRID, so the returned entities carry
			// the target SRID rather than the table's.
			if (srid > 0 && tableInfo.SRID != srid)
			{
				var trf = this.geoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.Mallas2009);
				foreach (var geometryEntity in geometries)
				{
					geometryEntity.Shape.ChangeSRID(trf);
				}
			}

			return geometries;
		}

		/// <summary>
		/// The GetAllGeometries.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="srid">The srid<see cref="int"/>.</param>
		/// <param name="date">The date<see cref="DateTime?"/>.</param>
		/// <returns>The <see cref="IList{IGeometryEntity}"/>.</returns>
		public IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date)
		{
			var tableInfo = this.GetTableInfo(layerName);
			var geometries = GetAllGeometries(layerName, date);

			if (srid > 0 && tableInfo.SRID != srid)
			{
				var trf = this.geoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.Mallas2009);
				foreach (var geometryEntity in geometries)
				{
					geometryEntity.Shape.ChangeSRID(trf);
				}
			}

			return geometries;
		}

		/// <summary>
		/// The GetAllGeometries.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="date">The date<see cref="DateTime?"/>.</param>
		/// <returns>The <see cref="IList{IGeometryEntity}"/>.</returns>
		public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
		{
			var tableInfo = this.GetTableInfo(layerName);
			var maxGeometries = this.preferencesManager.Preferences.Providers.MaxGeometries;
			var geometries = base.GetGeometries(layerName, maxGeometries, date);
			if (tableInfo.Store != null)
			{
				geometries = tableInfo.Store.Merge(geometries, true);
			}
			return geometries;
		}

		/// <summary>
		/// The GetGeometry.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="geometryID">The geometryID<see cref="long"/>.</param>
		/// <param name="srid">The srid<see cref="int"/>.</param>
		/// <param name="date">The date<see cref="DateTime?"/>.</param>
		/// <returns>The <see cref="IGeometryEntity"/>.</returns>
		public IGeometryEntity GetGeometry(string layerName, long geometryID, int srid, DateTime? date)
		{
			var tableInfo = this.GetTableInfo(layerName);
			var geometry = base.GetGeometry(layerName, geometryID, date);

			if (tableInfo.Store != null)
			{
				// The store merge runs before the reprojection, so a pending edit (held in the
				// table's SRID) is reprojected too.
				geometry = tableInfo.Store.Merge(geometry);
			}

			// Reprojection happens only when a positive target SRID is asked for and it differs
			// from the table's SRID. A target of zero or less returns the shapes in the table's
			// own reference system. A geometry with a pending delete comes back null.
			if (geometry != null && srid > 0 && tableInfo.SRID != srid)
			{
				var trf = this.geoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.Mallas2009);
				geometry.Shape.ChangeSRID(trf);
			}
			return geometry;
		}

		/// <summary>
		/// The GetAttributes.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="criteria">The criteria<see cref="IDictionary{string, string}"/>.</param>
		/// <param name="date">The date<see cref="DateTime?"/>.</param>
		/// <returns>The <see cref="IList{IGeometryEntity}"/>.</returns>
		public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
		{
			var tableInfo = this.GetTableInfo(layerName);
			var geometries = base.GetAttributes(layerName, criteria, date);
			if (tableInfo.Store != null)
			{
				geometries = tableInfo.Store.Merge(geometries, false);
			}
			return geometries;
		}
		#endregion IGeometryExtractor Members

		/// <summary>
		/// The UnloadFile.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="file">The file<see cref="string"/>.</param>
		public void UnloadFile(string layerName, string file)
		{
		}

		#region IAsyncVectorStorage Members
		/// <summary>
		/// The AsyncSave.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="userData">The userData<see cref="object"/>.</param>
		/// <param name="callback">The callback<see cref="Action{VectorData}"/>.</param>
		public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
		{
		}
		#endregion IAsyncVectorStorage Members
		#endregion IProviderStore Members

		#region IAsyncVectorSource Members

		/// <summary>
		/// The RequestData.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <param name="userData">The userData<see cref="object"/>.</param>
		/// <param name="extension">The extension<see cref="DoubleBox"/>.</param>
		/// <param name="srid">The srid<see cref="int"/>.</param>
		/// <param name="date">The date<see cref="DateTime"/>.</param>
		/// <param name="callback">The callback<see cref="Action{VectorData}"/>.</param>
		public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
		{

		}
		#endregion IAsyncVectorSource Members

		#region ITileOverlayProvider Members

		/// <summary>
		/// The GetAttributesVisualization.
		/// </summary>
		/// <param name="layerName">The layerName<see cref="string"/>.</param>
		/// <returns>The <see cref="IList{AttributeVisualizationInfo}"/>.</returns>
		public IList<AttributeVisualizationInfo> GetAttributesVisualization(string layerName)
		{
			return null;
		}

        /// <summary>
        /// The GetUrlTiles.
        /// </summary>
        /// <param name="layerName">The layerName<see cref="string"/>.</param>
        /// <param name="extension">The extension<see cref="DoubleBox"/>.</param>
        /// <param name="srid">The srid<see cref="int"/>.</param>
        /// <returns>The <see cref="TileData[]"/>.</returns>
        public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid)
		{
			return null;
		}
		/// <summary>
		/// The RequestTile.
		/// </summary>
		/// <param name="tileData">The tileData<see cref="TileData"/>.</param>
		/// <param name="userData">The userData<see cref="object"/>.</param>
		/// <param name="callback">The callback<see cref="Action{VectorData}"/>.</param>
		/// <returns>The <see cref="object"/>.</returns>
		public object RequestTile(TileData tileData, object userData, Action<VectorData> callback)
		{
			return null;
		}

		#endregion ITileOverlayProvider Members

		#region ReadOnly BehaviorOverride

		/// <summary>
		/// Gets or sets a value indicating whether ReadOnly.
		/// </summary>
		public override bool ReadOnly
		{
			get { return base.ReadOnly; }
			set
			{
				base.ReadOnly = value;
				// The read-only state is mirrored into the provider info so that callers holding
				// that object see the same value as this provider.
				this.providerInfo.ReadOnly = value;
			}
		}
		#endregion ReadOnly BehaviorOverride

		#region Private Methods

		/// <summary>
		/// The CreateGeometryStoresAndLoadLayers.
		/// </summary>
		private void CreateGeometryStoresAndLoadLayers()
		{
			// When the whole provider is read-only no store is created at all, so edit steps, undo
			// and redo reach no layer and reads return only what the database holds.
			if (this.ReadOnly)
			{
				return;
			}

			foreach (var tableInfo in this.TableInfos)
			{
				if (tableInfo.EntityType != GeometryType.None && tableInfo.Metadata != null && !tableInfo.Metadata.ReadOnly)
				{
					// An edit store is created only for a layer whose entity type is not None,
					// that has metadata, and whose metadata is not read-only. Layers that fail any
					// of these keep a null Store, and every edit-step and merge call in this class
					// skips a layer with a null Store.
					tableInfo.Store = new PartialGeometryStore(0, tableInfo.Metadata, tableInfo.Metadata.SRID, this.geoTrfFactory);
				}
			}
		}
		#endregion Private Methods
	}
}
