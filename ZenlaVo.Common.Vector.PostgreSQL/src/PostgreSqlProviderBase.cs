namespace ZenlaVo.Common.Vector.PostgreSQL
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ZenlaVo.Common.Types.Geometry;
    using DinaMap.Preferences;
    using ZenlaVo.Common.Types.Edit;
    using ZenlaVo.Common.Types.Sources;
    using ZenlaVo.Common.Data.Sql;
    using ZenlaVo.Common.Types.Interfaces;
    using ZenlaVo.Common.Types.Providers;
    using ZenlaVo.Common.Vector.PostgreSQLVectorSource;
    using ZenlaVo.Common.Vector.Sources.Store;

    /// <summary>
    /// Proveedor de datos utilizando postgis como datasource.
    /// </summary>
    public abstract class PostgreSqlProviderBase : IVectorSource, ISource, IVectorProvider, IProvider, IEditableVectorProvider, IEditStepCapable
    {
        /// <summary>
        /// The text shown by the notification while ConfigureOpen opens the database.
        /// </summary>
        private static string MSG_OpenPostgreSQLProvider = "Abriendo PostgreSQL";
        /// <summary>
        /// Shared by every provider deriving from this base, so the settings type is registered at
        /// most once per process.
        /// </summary>
        private static bool registeredSettings = false;
        private readonly IPreferencesManager preferencesManager;
        private readonly INotification notification;
        private readonly VectorProviderInfo providerInfo;
        /// <summary>
        /// Assigned by the derived constructor after this constructor returns. It is null for the
        /// whole of the base constructor.
        /// </summary>
        protected PostgreSqlVectorSourceBase VectorSource;


        /// <summary>
        /// Crea unanueva instancia de <see cref="PostgreSqlProviderBase"/>.
        /// </summary>
        /// <param name="preferencesManager">Administrador de preferencias.</param>
        /// <param name="container">Permite registrar el setting del proveedor en el contenedor de inversión de control.</param>
        /// <param name="notification">El notificador de cambios de estado del proveedor.</param>
        protected PostgreSqlProviderBase(IPreferencesManager preferencesManager, IDependencyContainer container, INotification notification)
        {
            this.preferencesManager = preferencesManager;
            this.notification = notification;
            // Name and DisplayName are abstract and are called here before the derived constructor
            // body runs. Their overrides must therefore not depend on fields the derived
            // constructor sets.
            this.providerInfo = new VectorProviderInfo
                               {
                                   Name = Name,
                                   DisplayName = DisplayName,
                                   HintAllowReselectLayers = true
                               };

            // A second provider instance skips registration. Registering twice under the same key
            // would otherwise hit the container again.
            if (registeredSettings)
            {
                return;
            }
            try
            {
                // The key is fixed, so both the plain and the schema provider register the same
                // settings type.
                container.AddComponent("PostgreSQLProviderSettings", typeof(IProviderSettings), typeof(PostgreSQLProviderSettings), Lifestyle.Singleton);
                // Set only after a successful registration. If AddComponent throws, the exception
                // is swallowed and the flag stays false, so the next instance tries again.
                registeredSettings = true;
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Nombre del proveedor.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Nombre para mostrar del proveedor.
        /// </summary>
        public abstract string DisplayName { get; }

        #region Propiedades de IProvider

        /// <summary>
        /// Determina si el proveedor tiene tiles o no.
        /// </summary>
        public bool Tiled
        {
            // Features come as vectors from the database, so tile requests get null (see
            // GetUrlTiles and RequestTile).
            get { return false; }
        }

        /// <summary>
        /// Nombre de las tablas en la base que poseen datos espaciales.
        /// </summary>
        public string[] Tables { get; private set; }

        /// <summary>
        /// Para login de database usa cadena de conexión de la base
        /// </summary>
        public Uri Url { get; set; }

        ///<summary>
        /// Id del proveedor, según base de metadatos
        ///</summary>
        public int ID { get; set; }
        #endregion

        #region Métodos de IVectorialSource

        /// <summary>
        /// Edits go straight to the vector source, not to the pending-edit store.
        /// </summary>
        bool IEditableVectorProvider.UpdateGeometry(string layerName, IGeometryEntity entity)
        {
            return VectorSource.UpdateGeometry(layerName, entity);
        }

        /// <summary>
        /// Unlike UpdateGeometry, this writes only to the layer's pending-edit store and never to
        /// the database. A layer with no table info or no store (a read-only one) silently ignores
        /// the call.
        /// </summary>
        public void UpdateAttributes(string layerName, IGeometryEntity entity)
        {
            var tableInfo = VectorSource.GetTableInfo(layerName);
            if (tableInfo != null)
            {
                if (tableInfo.Store != null)
                {
                    tableInfo.Store.UpdateGeometry(entity);
                }
            }
        }

        /// <summary>
        /// Deletion goes straight to the vector source, without going through the pending-edit
        /// store.
        /// </summary>
        bool IEditableVectorProvider.DeleteGeometry(string layerName, IGeometryEntity entity)
        {
            return VectorSource.DeleteGeometry(layerName, entity);
        }

        bool IEditableVectorProvider.LayerModified(string layerName)
        {
            return VectorSource.LayerModified(layerName);
        }

        bool IEditableVectorProvider.Save(string layerName)
        {
            return VectorSource.Save(layerName);
        }

        /// <summary>
        /// Does nothing on purpose: saving to a file is not supported for this provider.
        /// </summary>
        public void SaveAs(string layerName, string fileName)
        {
            //NotSupported
        }

        #endregion

        #region Métodos de EditStep
        /// <summary>
        /// Notifies a new Edit step
        /// </summary>
        /// <param name="editStepID">The new edit ID</param>
        public void NewEditStep(int editStepID)
        {
            // Only layers that got a store in CreateGeometryStoresAndLoadLayers take part. With a
            // read-only provider there are none, so every edit-step method does nothing.
            foreach (var store in GetStores(VectorSource))
            {
                ((IEditStepCapable)store).NewEditStep(editStepID);
            }
        }

        /// <summary>
        /// Evaluated again on every enumeration, so layers whose store was set or cleared since the
        /// last call are picked up.
        /// </summary>
        private static IEnumerable<IGeometryStore> GetStores(PostgreSqlVectorSourceBase vectorSource)
        {
            return vectorSource.TableInfos.Select(info => info.Store).Where(store => store != null);
        }

        /// <summary>
        /// Commits all the changes in the active edit step
        /// </summary>
        /// <param name="changes">The changes</param>
        public void CommitEditStep(EditStepChanges changes)
        {
            // Every store gets the same change list. Each store is expected to act only on the
            // entries for its own layer.
            foreach (var store in GetStores(VectorSource))
            {
                ((IEditStepCapable)store).CommitEditStep(changes);
            }
        }

        /// <summary>
        /// Cancel all the changes in the current edit step
        /// </summary>
        public void CancelEditStep()
        {
            foreach (var store in GetStores(VectorSource))
            {
                ((IEditStepCapable)store).CancelEditStep();
            }
        }

        /// <summary>
        /// Undos the specified edit step.
        /// </summary>
        /// <param name="editStepID">The edit step identifier.</param>
        /// <param name="changes">The change list to discard.</param>
        public void Undo(int editStepID, EditStepChanges changes)
        {
            // Undo is broadcast to all editable layers with the same step id, so step ids must be
            // shared across stores and not kept per layer.
            foreach (var store in GetStores(VectorSource))
            {
                ((IEditStepCapable)store).Undo(editStepID, changes);
            }
        }

        /// <summary>
        /// Redos the specified edit step.
        /// </summary>
        /// <param name="editStepID">The edit step identifier.</param>
        /// <param name="changes">The change list to apply.</param>
        public void Redo(int editStepID, EditStepChanges changes)
        {
            foreach (var store in GetStores(VectorSource))
            {
                ((IEditStepCapable)store).Redo(editStepID, changes);
            }
        }

        /// <summary>
        /// Commits all the edit steps. After call this function the undo & redo list
        /// should start with zero edits and a new edit step id
        /// </summary>
        public void ClearAllEditSteps()
        {
            // Runs on every store. After it returns, no layer keeps undo or redo history.
            foreach (var store in GetStores(VectorSource))
            {
                ((IEditStepCapable)store).ClearAllEditSteps();
            }
        }

        /// <summary>
        /// Initializes the EditSteps, and start clean with edit step = 1 without
        /// any other undo/redo information
        /// </summary>
        public void InitializeEditSteps()
        {
            // Resets each store's step numbering. Call it after the stores exist, that is after
            // Open; before that GetStores yields nothing.
            foreach (var store in GetStores(VectorSource))
            {
                ((IEditStepCapable)store).InitializeEditSteps();
            }
        }
        #endregion

        #region Métodos de ProviderCapable

        /// <summary>
        /// Información sobre el proveedor.
        /// </summary>
        /// <returns>Retorna un objeto con información sobre el proveedor.</returns>
        public VectorProviderInfo GetProviderInfo()
        {
            // The same instance is returned each time, so ReadOnly and Version changes made later
            // show up to holders of earlier references.
            return this.providerInfo;
        }

        /// <summary>
        /// Configura los datos de la fuente e incia la conexión.
        /// </summary>
        /// <returns>Retorna <see langword="true"/> cuando pudo establecer la conexión con la fuente.</returns>
        public bool ConfigureOpen()
        {
            // The notification scope is disposed even if opening throws.
            using (notification.Begin(MSG_OpenPostgreSQLProvider))
            {
                // Opening may change the source's read-only flag, so the flag is copied into the
                // provider info only after this call.
                var result = VectorSource.OpenDatabase();
                this.providerInfo.ReadOnly = VectorSource.ReadOnly;
                // The open result is returned as is. The provider info is updated whether or not
                // the open succeeded.
                return result;
            }
        }

        string[] IProvider.Layers
        {
            get { return VectorSource.Layers; }
        }

        /// <summary>
        /// Carga la información existente en la fuente.
        /// </summary>
        /// <returns>Retorna <see langword="true"/> cuando la operación pudo completarse en su totalidad.</returns>
        public bool Open()
        {
            // Must come first: it fills TableInfos and Version, which the next two steps read.
            VectorSource.LoadDatabaseInfo();
            // For example, a Version of "3.1" gives "PostGIS 3.1".
            this.providerInfo.Version = "PostGIS " + VectorSource.Version;

            // Read-only is checked inside, so settings loaded with ReadOnly = true must be applied
            // before Open, or no stores are created.
            CreateGeometryStoresAndLoadLayers();
            // Always true. A failure while loading shows up only as an exception.
            return true;
        }

        /// <summary>
        /// Inicia la carga de la información existente en la fuente de forma asincrónica.
        /// </summary>
        /// <param name="userData">Objeto de uso libre.</param>
        /// <param name="callback">La función a invocar cuando se completa la lectura.</param>
        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
            // Not actually asynchronous. The work runs on the caller's thread, and the callback
            // runs before this method returns.
            Open();
            // Result is always true, because Open never returns false.
            callback.Invoke(new OpenAsyncState
                            {
                                UserData = userData,
                                Provider = this,
                                Result = true,
                            });
        }

        /// <summary>
        /// Cancela la tarea de lectura asíncrona iniciada <see cref="OpenAsync">OpenAsync</see>.
        /// </summary>
        public void CancelRequest()
        {
        }
        void IProvider.UnloadProvider()
        {
            VectorSource.UnloadProvider();
        }

        /// <summary>
        /// Guarda la información del proveedor en el objeto de propiedades <see cref="VectorProviderProperties">VectorProviderProperties</see>.
        /// </summary>
        /// <param name="projectName">Nombre del proyecto activo (<see langword="null"/> cuando no existe un proyecto activo).</param>
        /// <param name="properties">La propiedades del proveedor.</param>
        public void StoreSettings(string projectName, VectorProviderProperties properties)
        {
            // Only the connection string and the read-only flag are persisted. Aliases and pending
            // edits are not saved with the project.
            var settings = new PostgreSQLProviderSettings
                           {
                                Settings =
                                     {
                                         ConnectionString = ConnectionString,
                                         ReadOnly = ReadOnly,
                                     }
                           };
            // This replaces any settings the properties object already held.
            properties.Settings = settings;
        }

        /// <summary>
        /// Carga la información almacenada en el objecto de propiedades <see cref="VectorProviderProperties">VectorProviderProperties</see>.
        /// </summary>
        /// <param name="projectName">Nombre del proyecto activo (<see langword="null"/> cuando no existe un proyecto activo).</param>
        /// <param name="properties">La propiedades del proveedor.</param>
        public void LoadSettings(string projectName, VectorProviderProperties properties)
        {
            // The cast throws InvalidCastException if the stored settings belong to another
            // provider type. Null settings leave the current values unchanged.
            var storedSettings = (PostgreSQLProviderSettings) properties.Settings;
            if (storedSettings != null)
            {
                var inner = storedSettings.Settings;
                // This goes to the database object, not to VectorSource.ConnectionString, which is
                // the value the getter returns.
                ConnectionString = inner.ConnectionString;
                // Also updates the provider info through the ReadOnly setter.
                ReadOnly = inner.ReadOnly;
            }
        }

        #endregion

        #region Métodos para la implementación de IProvider

        /// <summary>
        /// Obtiene información adicional del layer.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <returns>Retorna un objeto de tipo <see cref="LayerMetadata"/> con la información del layer.</returns>
        LayerMetadata IVectorProvider.GetMetadata(string layerName)
        {
            return VectorSource.GetMetadata(layerName);
        }

        /// <summary>
        /// Asigna un nombre amigable al nombre interno del layer.
        /// </summary>
        /// <param name="internalLayerName">Nombre interno del layer.</param>
        /// <param name="alias">El nombre amigable.</param>
        public void AssignAlias(string internalLayerName, string alias)
        {
            // Changes the LayerName on the metadata object the source returns. The rename sticks
            // only if the source hands out its own instance rather than a copy. An unknown layer
            // is ignored.
            var layerInfo = VectorSource.GetMetadata(internalLayerName);
            if (layerInfo != null)
                layerInfo.LayerName = alias;
        }

        /// <summary>
        /// Modifica las propiedades del layer.
        /// </summary>
        /// <param name="layerName">Nombre del layer a modificar.</param>
        /// <param name="layerMetadata">Las modificaciones a aplicar al layer.</param>
        public void ModifyLayer(string layerName, LayerMetadata layerMetadata)
        {
        }

        /// <summary>
        /// Crea un nuevo layer.
        /// </summary>
        /// <param name="layerMetadata">El layer a crear. El campo InternalName es el que determina el nombre con el cual crear el layer.</param>
        /// <returns>Retorna un <see cref="LayerMetadata"/> con la informacion del layer creado.</returns>
        public bool CreateLayer(LayerMetadata layerMetadata)
        {
            // Creating layers is not supported, so this always returns false.
            return false;
        }

        /// <summary>
        /// Retorna la extensión que abarca todos los datos del proveedor.
        /// </summary>
        /// <param name="srid">El datum pedido para la extensión.</param>
        /// <returns>Retorna la extensión que abarca todos los datos del proveedor.</returns>
        public DoubleBox GetTotalExtension(int srid)
        {
            // Layers whose EntityType is None have no geometry and are left out. The extents are
            // computed in parallel; the union does not depend on their order.
            return DoubleBox.Union(LayerMetadatas
                                       .Where(layerMetadata => layerMetadata.EntityType != GeometryType.None)
                                       .AsParallel()
                                       .Select(layerMetadata => GetExtension(layerMetadata.InternalName, srid)).ToArray());
        }

        /// <summary>
        /// Retorna la extensión que abarca todos los datos de un layer.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="srid">El datum pedido para la extensión.</param>
        /// <returns>Retorna la extensión que abarca todos los datos del layer.</returns>
        public DoubleBox GetExtension(string layerName, int srid)
        {
            // Turns an alias into the internal name first, so the metadata and extent lookups
            // below work with either form.
            layerName = VectorSource.GetInternalName(layerName);

            // Assumed to be non-null. An unknown layer throws NullReferenceException when its SRID
            // is read.
            var layerMetadata = VectorSource.GetMetadata(layerName);
            var extension = VectorSource.GetExtension(layerName);
            // Reprojects only when the layer's SRID differs from the one asked for. Otherwise the
            // source extent is returned as it is.
            if (layerMetadata.SRID != srid)
                extension = VectorSource.GeoTrfFactory.CreateProjector(layerMetadata.SRID, srid, Mallas.M2009)
                                .Trf(extension);
            return extension;
        }

        /// <summary>
        /// Retorna la extensión que abarca una parte de un layer.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="srid">El datum pedido para la extensión.</param>
        /// <param name="criteria">El conjunto de parejas columna-valor que especifican la información a retornar con sus respectivas extensiones.</param>
        /// <param name="date">La fecha y hora en la que se considerará válido los datos. Utilizar <see langword="null"/> para obtener siempre los datos mas recientes.</param>
        /// <returns>Retorna la extensión que abarca los datos del layer que antecumplen con los criterios especificados.</returns>
        public DoubleBox GetExtension(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
        {
            // Uses the SRID carried by the extent itself, not the layer metadata, to decide
            // whether to reproject.
            var extension = GetExtension(layerName, criteria, date);
            if (extension.SRID != srid)
                return VectorSource.GeoTrfFactory.CreateProjector(extension.SRID, srid, Mallas.M2009).Trf(extension);
            return extension;
        }

        /// <summary>
        /// Obtiene una lista de los objetos geométricos donde el bounding box intercede con la extensión especificada.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="srid">El datum pedido de la extensión.</param>
        /// <param name="extension">La extensión a tomar en cuenta para la obtención de la información.</param>
        /// <param name="date">La fecha y hora en la que se considerará válido los datos. Utilizar <see langword="null"/> para obtener siempre los datos mas recientes.</param>
        /// <returns>Retorna una lista con objetos geométricos del tipo <see cref="IGeometryEntity"/> en caso de encontrar información dentro de la extensión especificada, o <see langword="null"/> en caso de no encontrar información.</returns>
        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            // Assumed to be non-null. An unknown layer throws when its Store is read.
            var tableInfo = this.VectorSource.GetTableInfo(layerName);
            // This caps the rows read from the database. Entities added by the store merge can
            // still make the result longer.
            var maxGeometries = this.preferencesManager.Preferences.Providers.MaxGeometries;
            // The srid is passed to the source query as is; this overload does no client-side
            // reprojection.
            var geometries = this.GetGeometries(layerName, srid, extension, maxGeometries, date);
            if (tableInfo.Store != null)
            {
                // Overlays pending edits onto the database rows. The true flag is used by the
                // extent and full-layer reads, while criteria reads pass false.
                geometries = tableInfo.Store.Merge(geometries, true);
            }
            return geometries;
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            var tableInfo = VectorSource.GetTableInfo(layerName);

            // This overload already merges the pending-edit store, so reprojection covers the
            // edited entities as well.
            var geometries = this.GetGeometries(layerName, srid, extension, date);

            // An srid of zero or less means "keep the layer's own SRID". Reprojection happens only
            // when the layer's SRID differs.
            if (srid > 0 && tableInfo.SRID != srid)
            {
                var trf = VectorSource.GeoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.M2009);
                foreach (var geometry in geometries)
                {
                    // Changes the shapes in place on the returned entities. Nothing is copied.
                    geometry.Shape.ChangeSRID(trf);
                }
            }

            return geometries;
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
        {
            var tableInfo = VectorSource.GetTableInfo(layerName);

            var geometries = this.GetGeometries(layerName, criteria, date);

            if (tableInfo.Store != null)
            {
                // Merges before reprojecting, so stored edits are converted together with the
                // database rows.
                geometries = tableInfo.Store.Merge(geometries, false);
            }

            if (srid > 0 && tableInfo.SRID != srid)
            {
                var trf = VectorSource.GeoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.M2009);
                foreach (var geometry in geometries)
                {
                    geometry.Shape.ChangeSRID(trf);
                }
            }
            return geometries;
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date)
        {
            var tableInfo = VectorSource.GetTableInfo(layerName);

            // Calls the overload below, which merges the store and caps the count at the
            // MaxGeometries preference.
            var geometries = this.GetAllGeometries(layerName, date);

            if (srid > 0 && tableInfo.SRID != srid)
            {
                // One projector is built and reused for every geometry of the layer.
                var trf = VectorSource.GeoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.M2009);
                foreach (var geometry in geometries)
                {
                    geometry.Shape.ChangeSRID(trf);
                }
            }

            return geometries;
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
        {
            var tableInfo = VectorSource.GetTableInfo(layerName);
            var maxGeometries = this.preferencesManager.Preferences.Providers.MaxGeometries;
            // There is no extent filter: at most MaxGeometries rows of the whole layer are read.
            var geometries = this.VectorSource.GetGeometries(layerName, maxGeometries, date);
            if (tableInfo.Store != null)
            {
                // ver si tiene algun overwrite en el store
                geometries = tableInfo.Store.Merge(geometries, true);
            }
            return geometries;
        }

        public IGeometryEntity GetGeometry(string layerName, long geometryID, int srid, DateTime? date)
        {
            var tableInfo = VectorSource.GetTableInfo(layerName);

            var geometry = VectorSource.GetGeometry(layerName, geometryID, date);

            if (tableInfo.Store != null)
            {
                // As in the list reads, this runs before reprojection, so a pending edit (held in
                // the layer SRID) is reprojected too.
                geometry = tableInfo.Store.Merge(geometry);
            }

            // A geometry with a pending delete comes back null and is returned as such.
            if (geometry != null && srid > 0 && tableInfo.SRID != srid)
            {
                var trf = this.VectorSource.GeoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.M2009);
                geometry.Shape.ChangeSRID(trf);
            }

            return geometry;
        }
        /// <summary>
        /// Dado un punto en lat lon retornar el sridOrigen
        /// </summary>
        /// <param name="layerName">Layer target</param>
        /// <param name="wgs84LonLatPoint">Punto lat long</param>
        /// <returns>SRID origen</returns>
        public int GetSourceSridForPoint(string layerName, DoublePoint wgs84LonLatPoint)
        {
            return VectorSource.GetSourceSridForPoint(layerName, wgs84LonLatPoint);
        }

        /// <summary>
        /// Obtiene todos los metadatos de los layers.
        /// </summary>
        public LayerMetadata[] LayerMetadatas
        {
            // Comes straight from the source, so it is empty or stale until Open has loaded the
            // database info.
            get { return VectorSource.LayerMetadatas; }
        }
        #endregion

        #region Métodos para la implementación de IVectorialSource

        /// <summary>
        /// Obtiene información adicional del layer.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <returns>Retorna un objeto de tipo <see cref="LayerMetadata"/> con la información del layer.</returns>
        LayerMetadata IVectorSource.GetMetadata(string layerName)
        {
            return VectorSource.GetMetadata(layerName);
        }


        /// <summary>
        /// Retorna la extensión que abarca una parte de un layer.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="filter">El conjunto de parejas columna-valor que especifican la información a retornar con sus respectivas extensiones y el conjunto en barra para busquedas no exactas</param>
        /// <param name="date">La fecha y hora en la que se considerará válido los datos. Utilizar <see langword="null"/> para obtener siempre los datos mas recientes.</param>
        /// <returns>Retorna la extensión que abarca los datos del layer que antecumplen con los criterios especificados.</returns>
        public BoxEntity GetExtension(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            // The returned extent carries its own SRID, which the reprojecting overload above
            // relies on.
            return VectorSource.GetExtension(layerName, filter, date);
        }



        /// <summary>
        /// Prepara y/o abre la conexión con la fuente de datos.
        /// </summary>
        public bool OpenSource()
        {
            return VectorSource.OpenSource();
        }

        /// <summary>
        /// Obtiene o establece cadena de conexión de la base de datos.
        /// </summary>
        public string ConnectionString
        {
            // Read from the source, but the setter writes to the source's database object. The
            // getter shows a new value only if the source reflects that object.
            get { return VectorSource.ConnectionString; }
            set { VectorSource.Database.ConnectionString = value; }
        }

        /// <summary>
        /// Libera cualquier recurso utilizado (cierra conexiones, archivos, etc).
        /// </summary>
        public void UnloadSource()
        {
            VectorSource.UnloadSource();
        }

        void IVectorSource.UnloadProvider()
        {
            VectorSource.UnloadProvider();
        }

        void IVectorSource.UnloadLayer(string layerName)
        {
            VectorSource.UnloadLayer(layerName);
        }

        string[] IVectorProvider.GetFiles(string layerName)
        {
            return VectorSource.GetFiles(layerName);
        }

        bool IVectorSource.Save(string layerName)
        {
            return VectorSource.Save(layerName);
        }

        /// <summary>
        /// Guarda la información existente en la fuente.
        /// </summary>
        /// <param name="layerName">Nombre del layer que se guardará.</param>
        /// <param name="fileName">El nombre del archivo donde guardar.</param>
        /// <param name="entities">Los datos a guardar. Si el proveedor es dinamico usar <see langword="null"/>.</param>
        public void SaveAs(string layerName, string fileName, IList<IGeometryEntity> entities)
        {
            // Goes to the source, unlike the two-argument SaveAs, which does nothing.
            VectorSource.SaveAs(layerName, fileName, entities);
        }

        void IVectorProvider.UnloadLayer(string layerName)
        {
            VectorSource.UnloadLayer(layerName);
        }

        string[] IVectorSource.GetFiles(string layerName)
        {
            return VectorSource.GetFiles(layerName);
        }

        bool IVectorSource.LayerModified(string layerName)
        {
            return VectorSource.LayerModified(layerName);
        }
        /// <summary>
        /// Obtiene una lista de los objetos geométricos en la fuente que intercectan con la extensión especificada.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="SRID">El datum pedido de la extensión.</param>
        /// <param name="extension">La extensión a tomar en cuenta para la obtención de la información. Utilizar <see langword="null"/> para obtener la información sin tomar en cuenta una extensión particular.</param>
        /// <param name="maxGeometries">La cantidad máxima de objetos no solapados a retornar.</param>
        ///<param name="date">La fecha y hora en la que se considerará válido los datos. Utilizar <see langword="null"/> para obtener siempre los datos mas recientes.</param>
        /// <returns>Retorna una lista con objetos geométricos del tipo <see cref="IGeometryEntity"/> en caso de encontrar información, o <see langword="null"/> en caso de no encontrar información.</returns>
        public IList<IGeometryEntity> GetGeometries(string layerName, int SRID, DoubleBox extension, int maxGeometries, DateTime? date)
        {
            // Pending edits are not merged here. Use the overload without maxGeometries to see
            // them.
            return VectorSource.GetGeometries(layerName, SRID, extension, maxGeometries, date);
        }

        /// <summary>
        /// Retorna los objetos geométricos específicados por el filtro
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="filter">Las columnas y sus respectivos valores constituyendo el filtro a utilizar</param>
        /// <param name="date">La fecha y hora en la que se considerará válido los datos. Utilizar <see langword="null"/> para obtener siempre los datos mas recientes.</param>
        /// <returns>Retorna una lista con objetos geométricos del tipo <see cref="IGeometryEntity"/> en caso de encontrar información, o <see langword="null"/> en caso de no encontrar información.</returns>
        public IList<IGeometryEntity> GetGeometries(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            // Returns database rows only, without the pending-edit store.
            return VectorSource.GetGeometries(layerName, filter, date);
        }

        /// <summary>
        /// Retorna los atributos de los objetos específicados por el filtro
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="criteria">Las columnas y sus respectivos valores constituyendo el filtro a utilizar</param>
        /// <param name="date">La fecha y hora en la que se considerará válido los datos. Utilizar <see langword="null"/> para obtener siempre los datos mas recientes.</param>
        /// <returns>Retorna una lista con objetos geométricos del tipo <see cref="IGeometryEntity"/> en caso de encontrar información, o <see langword="null"/> en caso de no encontrar información.</returns>
        public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
        {
            var tableInfo = VectorSource.GetTableInfo(layerName);
            var geometries = this.VectorSource.GetAttributes(layerName, criteria, date);
            // Pending attribute edits replace the database values in the result (merge flag false,
            // as with criteria reads).
            if (tableInfo.Store != null)
            {
                // ver si tiene algun overwrite en el store
                geometries = tableInfo.Store.Merge(geometries, false);
            }
            return geometries;
        }

        /// <summary>
        /// Crea un nuevo objeto geométrico en la fuente.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="newEntity">El objeto geométrico a crear.</param>
        /// <returns>Retorna el mismo objeto si la escritura se completo correctamente o <see langword="null"/> en caso de un error.</returns>
        IGeometryEntity IVectorSource.CreateGeometry(string layerName, IGeometryEntity newEntity)
        {
            // Both CreateGeometry interface methods write straight to the source, without going
            // through the pending-edit store.
            return VectorSource.CreateGeometry(layerName, newEntity);
        }

        IGeometryEntity IEditableVectorProvider.CreateGeometry(string layerName, IGeometryEntity entity)
        {
            return VectorSource.CreateGeometry(layerName, entity);
        }

        /// <summary>
        /// Requiere que el objeto sea actualizado en la fuente.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="entity">El objeto geométrico a actualizar.</param>
        /// <returns>Retorna <see langword="true"/> si la operación se completo correctamente.</returns>
        bool IVectorSource.UpdateGeometry(string layerName, IGeometryEntity entity)
        {
            return VectorSource.UpdateGeometry(layerName, entity);
        }

        /// <summary>
        /// Requiere que el objeto sea eliminado en la fuente.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="geometryEntity">El objeto geométrico a eliminar.</param>
        /// <returns>Retorna <see langword="true"/> si la operación se completo correctamente.</returns>
        bool IVectorSource.DeleteGeometry(string layerName, IGeometryEntity geometryEntity)
        {
            return VectorSource.DeleteGeometry(layerName, geometryEntity);
        }

        /// <summary>
        /// Borrar la información del layer.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="criteria"> Condiciones de borrado, con el nombre de la columna y el valor</param>
        public void Delete(string layerName, IDictionary<string, object> criteria)
        {
            VectorSource.Delete(layerName, criteria);
        }

        /// <summary>
        /// Escribir un conjunto de objetos geométricos al layer especificado.
        /// </summary>
        /// <param name="layerName">Nombre del layer.</param>
        /// <param name="entities"> Objetos a escribir</param>
        public void Insert(string layerName, IEnumerable<IGeometryEntity> entities)
        {
            VectorSource.Insert(layerName, entities);
        }
        /// <summary>
        /// Libera cualquier recurso utilizado (cierra conexiones, archivos, etc).
        /// </summary>
        /// <param name="layerName">El nombre del layer.</param>
        /// <param name="file">El nombre del archivo de información asociada al layer.</param>
        public void UnloadFile(string layerName, string file)
        {
        }

        /// <summary>
        /// Guarda la información existente en la fuente de forma asincrónica.
        /// </summary>
        /// <param name="layerName">El nombre del layer.</param>
        /// <param name="userData">Datos libres del usuario.</param>
        /// <param name="callback">La funcion a llamar cuando se complete el guardado.</param>
        public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
        {
        }

        /// <summary>
        /// Requiere los datos de forma asincrónica.
        /// </summary>
        /// <param name="layerName">El nombre del layer.</param>
        /// <param name="userData">Datos libres del usuario.</param>
        /// <param name="extension">La extensión del objetos a solicitar.</param>
        /// <param name="srid">El datum en que se esta pidiendo la extensión.</param>
        /// <param name="date">Fecha y hora en que estaba vigente lo que se pide.</param>
        /// <param name="callback">La funcion a llamar cuando se complete la solicitud.</param>
        public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
        {
        }

        /// <summary>
        /// Obtiene la información de visualización de atributos.
        /// </summary>
        /// <param name="layerName">El nombre del layer.</param>
        /// <returns>Retorna un arreglo con la información de visualización de atributos de los diferentes enlaces</returns>
        public IList<AttributeVisualizationInfo> GetAttributesVisualization(string layerName)
        {
            // Attribute visualization is not provided, so callers must cope with null.
            return null;
        }

        /// <summary>
        /// Obtiene las direcciones donde se encuentran las imagenes de los tiles, para el layer, la extensión y el srid indicados.
        /// </summary>
        /// <param name="layerName">El nombre del layer.</param>
        /// <param name="extension">La extensión a tomar en cuenta para la obtención de las imagenes.</param>
        /// <param name="srid">El datum del system coordinado utilizado en la extensión.</param>
        /// <returns>Retorna un arreglo de TileData, en donde se encuentran las direcciones de las imagenes</returns>
        public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid)
        {
            //Retorna null ya que Postgis no esta preparado para tiles
            return null;
        }
        /// <summary>
        /// Requiere los datos de forma asincrónica.
        /// </summary>
        /// <param name="tileData">La información del tile a solicitar, con sus posiciones en los ejes (x, y, z)</param>
        /// <param name="userData">Datos libres del usuario.</param>
        /// <param name="callback">La funcion a llamar cuando se complete la solicitud.</param>
        /// <returns>El objeto que identifica la solicitud asincrónica.</returns>
        public object RequestTile(TileData tileData, object userData, Action<VectorData> callback)
        {
            // No request object exists, so the callback passed in is never invoked.
            return null;
        }

        /// <summary>
        /// Indica si se puede modificar el objeto.
        /// </summary>
        /// <returns>Retorna <see langword="true"/> si no se puede modificar el objeto.</returns>
        public bool ReadOnly
        {
            get { return VectorSource.ReadOnly; }
            // Keeps the source and the provider info in step. Setting it after Open does not add
            // or remove stores.
            set
            {
                VectorSource.ReadOnly = value;
                // Without this, GetProviderInfo would report the flag from the last ConfigureOpen.
                this.providerInfo.ReadOnly = value;
            }
        }

        /// <summary>
        /// Datos referentes a la fuente.
        /// </summary>
        public Uri SourceUri
        {
            get { return VectorSource.SourceUri; }
            set { VectorSource.SourceUri = value; }
        }
        #endregion
        #region Metodos de ConnectionCapable

        string[] ISource.Layers
        {
            get { return VectorSource.Layers; }
        }

        #endregion

        /// <summary>
        /// Determina si la fuente esta disponible e inicia la conexión.
        /// </summary>
        /// <returns>Retorna <see langword="true"/> cuando se puede acceder a la fuente.</returns>
        public bool OpenConnection()
        {
            return VectorSource.OpenConnection();
        }

        /// <summary>
        /// Retorna el tipo de información que contiene el objeto aparendemente vector.
        /// </summary>
        /// <param name="layerName">El nombre del layer</param>
        /// <returns>Ntorna el tipo de informacion que contiene el objeto</returns>
        public GeometryType GetGeometryType(string layerName)
        {
            return VectorSource.GetGeometryType(layerName);
        }

        /// <summary>
        /// Obtiene una lista de los objetos geométricos segun la query suministrada
        /// </summary>
        /// <param name="sourceQueryName">Nombre de la query.</param>
        /// <param name="parameters">Parámetros para ejecutar la query</param>
        /// <param name="dateTime">La fecha y hora en la que se considerará válido los datos. Utilizar <see langword="null"/> para obtener siempre los datos mas recientes.</param>
        /// <returns> resultado de la query</returns>
        public IList<IGeometryEntity> GetGeometries(string sourceQueryName, object[] parameters, DateTime? dateTime)
        {
            return VectorSource.GetGeometries(sourceQueryName, parameters, dateTime);
        }

        /// <summary>
        /// Obtiene información adicional del layer.
        /// </summary>
        /// <param name="sourceQueryName">El nombre del query</param>
        /// <returns>Retorna un objeto de tipo <see cref="LayerMetadata"/> con la información del layer.</returns>
        public LayerMetadata GetQueryMetadata(string sourceQueryName)
        {
            return VectorSource.GetQueryMetadata(sourceQueryName);
        }

        /// <summary>
        /// Retorna las querys disponibles en el source
        /// </summary>
        public string[] Queries
        {
            get { return VectorSource.Queries; }
        }

        private void CreateGeometryStoresAndLoadLayers()
        {
            // The stores are not readonly
            if (ReadOnly)
                return;

            // Leaves out tables whose EntityType is the zero value, tables without metadata, and
            // tables whose metadata is marked read-only. Those layers read straight from the
            // database.
            foreach (var tableInfo in VectorSource.TableInfos.Where(tableInfo => tableInfo.EntityType != 0 && tableInfo.Metadata != null && !tableInfo.Metadata.ReadOnly))
            {
                // Replaces any store the table already had, so calling Open again discards pending
                // edits. The store works in the layer's own SRID.
                tableInfo.Store = new PartialGeometryStore(0, tableInfo.Metadata, tableInfo.Metadata.SRID, VectorSource.GeoTrfFactory);
            }
        }
    }
}
