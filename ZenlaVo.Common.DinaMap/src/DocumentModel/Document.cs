using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Xml;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
	/// <summary>
	/// Define documentos
	/// </summary>
	public class Document: IEditStepCapable
	{
		#region Private

		/// <summary>
		/// State shared by every provider opened in one asynchronous load. Counter holds how many
		/// provider callbacks are still pending. The callback that brings it to zero finishes the
		/// load.
		/// </summary>
		private class DocumentLoadData
		{
			public int Counter { get; set; }
			public DocumentSettings DocumentSettings { get; private set; }

			public DocumentLoadData(DocumentSettings documentSettings)
			{
				DocumentSettings = documentSettings;
				// The counter starts at the total number of vector and raster providers. For
				// example, 3 vector and 2 raster providers give 5, and the completion step runs on
				// the fifth callback.
				Counter= documentSettings.VectorProviders.Count + documentSettings.RasterProviders.Count;
			}
		}

		/// <summary>
		/// Per-provider state handed to OpenAsync and returned in OpenAsyncState.UserData. Only the
		/// layer list matching the provider kind is filled, so the other list stays null.
		/// </summary>
		private class ProviderLoadData
		{
			public DocumentLoadData DocumentLoadData { get; set; }
			public NotificationRegion Notif { get; set; }
			public List<VectorLayerSettings> VectorLayers { get; set; }
			public List<RasterLayerSettings> RasterLayers { get; set; }
		}

		private readonly IUndoRedoManager undoRedoManager;
		private readonly INotification notification;
		private readonly IXmlSerializationFactory xmlSerializationFactory;
		private readonly IDependencyResolver resolver;
		/// <summary>
		/// Static, so the counter is shared by every Document in the process. Loading raises it to
		/// the highest provider ID seen, so GetID hands out IDs above all loaded ones.
		/// </summary>
		static int globalID;
		private Dictionary<string, IRasterProvider> installedRasterProviders;
		private Dictionary<string, IVectorProvider> installedVectorProviders;
        private DocumentSettings settings;
        private VectorLayer selectedVectorLayer;
        private RasterLayer selectedRasterLayer;
        private VectorLayer guideLayer;
        private VisualTable selectedTable;
        private Visualization selectedVisualization;
        private string projectFileName;
        private string documentState;
		private List<VisualizationGroup> visualizationGroups;
		private IPreferencesManager preferencesManager;
        #endregion

        #region Traducción
        public static string MSG_VectorProviderNotRegistered;
        public static string MSG_VectorProviderRegistered;
        public static string MSG_RasterProviderNotRegistered;
        public static string MSG_RasterProviderRegistered;
        public static string MSG_Opening;
        public static string MSG_CantOpenVectorProvider;
        public static string MSG_VectorLayerCreated;
        public static string MSG_TableLayerCreated;
        public static string MSG_CantOpenRasterProvider;
        public static string MSG_RasterLayerCreated;
        public static string MSG_LoadingProject;
        public static string MSG_DateNotSpecified;

        /// <summary>
        /// Spanish defaults are assigned first and then replaced by Helpers.TranslateMessages.
        /// </summary>
        static Document()
		{
			MSG_VectorProviderNotRegistered = "No está disponible el proveedor vectorial";
			MSG_VectorProviderRegistered = "No se registró el proveedor vectorial {0} ({1}) porque ya está registrado ({2})";
			MSG_RasterProviderNotRegistered = "No está disponible el proveedor raster";
			MSG_RasterProviderRegistered = "No se registró el proveedor raster {0} ({1}) porque ya está registrado ({2})";
			MSG_Opening = "Abriendo";
			MSG_CantOpenVectorProvider = "Imposible abrir proveedor vectorial";
			MSG_VectorLayerCreated = "Creada la capa vectorial";
			MSG_TableLayerCreated = "Creada la tabla";
			MSG_CantOpenRasterProvider = "Imposible abrir proveedor raster";
			MSG_RasterLayerCreated = "Creada la capa raster";
			MSG_LoadingProject = "Cargando proyecto";
			MSG_DateNotSpecified = "No se ha especificado ninguna fecha";
			Helpers.TranslateMessages<Document>();
		}
		#endregion
		public Document(IUndoRedoManager undoRedoManager, ILogger logger,
		                INotification notification,
		                IGeoTrfFactory geoTrfFactory,
		                IXmlSerializationFactory xmlSerializationFactory, ISpatialIndexFactory spatialIndexFactory,
		                IDependencyResolver resolver, 
						IPreferencesManager preferencesManager)
		{
			UseFastTrf = false;
			SpatialIndexFactory = spatialIndexFactory;
		    this.undoRedoManager = undoRedoManager;
			Logger = logger;
		    this.notification = notification;
			GeoTrfFactory = geoTrfFactory;
			this.xmlSerializationFactory = xmlSerializationFactory;
		    this.resolver = resolver;
			settings = new DocumentSettings();
			VectorProviders = new List<IVectorProvider>();
			RasterProviders = new List<IRasterProvider>();
			VectorLayers = new List<VectorLayer>();
			TableLayers = new List<TableLayer>();
			RasterLayers = new List<RasterLayer>();
			Visualizations = new List<Visualization>();
			visualizationGroups = new List<VisualizationGroup>();
			this.preferencesManager = preferencesManager;
			installedVectorProviders = new Dictionary<string, IVectorProvider>();
			// Providers are registered by Name and the first one resolved wins. A later provider
			// with the same name is only logged as a warning.
			foreach (var installedVectorProvider in resolver.ResolveAll<IVectorProvider>())
			{
				var name = installedVectorProvider.Name;
				IVectorProvider provRegistered;
				if(installedVectorProviders.TryGetValue(name, out provRegistered))
					Logger.Log(LoggerLevel.Warning, MSG_VectorProviderRegistered, name, installedVectorProvider.GetType(), provRegistered.GetType());
				else
					installedVectorProviders.Add(name, installedVectorProvider);
			}
			installedRasterProviders = new Dictionary<string, IRasterProvider>();
			foreach (var installedRasterProvider in resolver.ResolveAll<IRasterProvider>())
			{
				var name = installedRasterProvider.Name;
				IRasterProvider provRegistered;
				if(installedRasterProviders.TryGetValue(name, out provRegistered))
					Logger.Log(LoggerLevel.Warning, MSG_RasterProviderRegistered, name, installedRasterProvider.GetType(), provRegistered.GetType());
				else
					installedRasterProviders.Add(name, installedRasterProvider);
			}
			// Snapshots the empty initial state so a new document is not reported as modified.
			Modified = false;
			// Brings the project preference in line with the combined read-only state at
			// construction.
			ProjectPreferences.ReadOnly = ReadOnly;
			// Registers this document with the undo manager, which then forwards edit steps here.
			undoRedoManager.Register(this);
		}


		/// <summary>
		/// Notifica los cambios en el nombre del documento
		/// </summary>
		public event EventHandler ProjectFileNameChanged = delegate {  };

		/// <summary>
		/// Evento disparado cuando se crea el documento
		/// </summary>
		public event EventHandler DocumentCreated = delegate {  };

		/// <summary>
		/// Evento disparado cuando el documento esta siendo cargado
		///  </summary>
		public event EventHandler DocumentLoading = delegate {  };

		/// <summary>
		/// Evento disparado cuando se ha cargado completamente el documento
		/// </summary>
		public event EventHandler DocumentLoaded = delegate {  };

		/// <summary>
		/// Evento disparado cuando se ha guardado el documento
		/// </summary>
		public event EventHandler DocumentSaved = delegate {  };

        /// <summary>
        /// Evento disparado cuando se cambió el SRID
        /// </summary>
        public event EventHandler<SRIDChangedEventArgs> SRIDChanged = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando se inicia la carga de un proveedor vectorial
        /// </summary>
        public event EventHandler<VectorProviderEventArgs> LoadingVectorProvider = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando se añade un proveedor vectorial
        /// </summary>
        public event EventHandler<VectorProviderEventArgs> VectorProviderAdded = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando finaliza la carga de un proveedor vectorial
        /// </summary>
        public event EventHandler<VectorProviderEventArgs> LoadedVectorProvider = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando se añade un proveedor raster
        /// </summary>
        public event EventHandler<RasterProviderEventArgs> RasterProviderAdded = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando se añade una capa vectorial
        /// </summary>
        public event EventHandler<VectorLayerEventArgs> VectorLayerAdded = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando se quita una capa vectorial
        /// </summary>
        public event EventHandler<VectorLayerEventArgs> VectorLayerRemoved = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando se cambian los metadatos de una capa vectorial
        /// </summary>
        public event EventHandler<VectorLayerEventArgs> VectorLayerMetadataChanged = delegate {  };
        
        /// <summary>
        /// Evento que ocurre cuando se cambia el nombre dado a una capa vectorial
        /// </summary>
        public event EventHandler<VectorLayerEventArgs> VectorLayerNameChanged = delegate {  };
        
        /// <summary>
        /// Evento que ocurre cuando cambia la fecha de la capa
        /// </summary>
        public event EventHandler<VectorLayerEventArgs> VectorLayerDateChanged = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando se añade una capa raster
        /// </summary>
        public event EventHandler<RasterLayerEventArgs> RasterLayerAdded = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando se quita una capa raster
        /// </summary>
        public event EventHandler<RasterLayerEventArgs> RasterLayerRemoved = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando se añade una vista
        /// </summary>
        public event EventHandler<VisualizationEventArgs> VisualizationAdded = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando se quita una vista
        /// </summary>
        public event EventHandler<VisualizationEventArgs> VisualizationRemoved = delegate {  };

        /// <summary>
        /// Evento que ocurre cuando se empieza a cargar la configuración de una vista
        /// </summary>
        public event EventHandler<VisualizationEventArgs> VisualizationLoadingSettings = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se termina de cargar la configuración de una vista
        /// </summary>
        public event EventHandler<VisualizationEventArgs> VisualizationLoadedSettings = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se cambia el nombre de la vista
        /// </summary>
        public event EventHandler<VisualizationEventArgs> VisualizationNameChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se cambia el grupo de la vista
        /// </summary>
        public event EventHandler<VisualizationEventArgs> VisualizationGroupChanged = delegate {};
        
        /// <summary>
        /// Evento que se desata cuando se va a pintar la visualización
        /// </summary>
        public event EventHandler<LayerPainterEventArgs> VisualizationBeginPaint = delegate {};

        /// <summary>
        /// Evento que se desata cuando se acaba de pintar la visualización
        /// </summary>
        public event EventHandler<LayerPainterEventArgs> VisualizationEndPaint = delegate {};
        
        /// <summary>
        /// Evento que ocurre cuando se añade una capa a la visualización
        /// </summary>
        public event EventHandler<VisualElementEventArgs> VisualizationLayerAdded = delegate {};

		/// <summary>
		/// Evento que ocurre cuando se remueve una capa de la visualización
		/// </summary>
        public event EventHandler<VisualElementEventArgs> VisualizationLayerRemoved = delegate {};
        
        /// <summary>
        /// Evento que ocurre el el orden de las capas en la visualización cambia
        /// </summary>
        public event EventHandler<VisualizationEventArgs> VisualizationLayerLayoutChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se cambia el nombre de una capa
        /// </summary>
        public event EventHandler<VisualElementEventArgs> VisualizationLayerNameChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se cambia el estado de visibilidad de una capa de la visualización
        /// </summary>
        public event EventHandler<VisualElementEventArgs> VisualizationLayerVisibleChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se cambia el estado de habilitación de una capa de la visualización
        /// </summary>
        public event EventHandler<VisualElementEventArgs> VisualizationLayerEnabledChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se cambia el progreso de carga del servicio
        /// </summary>
        public event EventHandler<VisualElementEventArgs> VisualizationLayerProgressPercentChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se cambia la opacidad de una capa de la visualización
        /// </summary>
        public event EventHandler<VisualElementEventArgs> VisualizationLayerOpacityChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se cambia el estado de una capa de la visualización
        /// </summary>
        public event EventHandler<VisualElementEventArgs> VisualizationLayerStateChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se cambia la capa seleccionada  la visualización
        /// </summary>
        public event EventHandler<VisualizationEventArgs> VisualizationSelectedElementChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se cambia la posición
        /// </summary>
        public event EventHandler<VisualizationPositionChangedEventArgs> VisualizationPositionChanged = delegate { };
        
        /// <summary>
        /// Evento que ocurre cuando se está cambiando la extensión
        /// </summary>
        public event EventHandler<VisualizationExtensionChangeEventArgs> VisualizationExtensionChanging = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se cambia la extensión
        /// </summary>
        public event EventHandler<VisualizationExtensionChangeEventArgs> VisualizationExtensionChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando cambia la vista seleccionada
        /// </summary>
        public event EventHandler SelectedVisualizationChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando cambia la tabla seleccionada
        /// </summary>
        public event EventHandler SelectedTableChanged = delegate { };

        /// <summary>
        /// Evento que ocurre cuando cambia la capa vectorial seleccionada
        /// </summary>
        public event EventHandler SelectedVectorLayerChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando cambia la capa raster seleccionada
        /// </summary>
        public event EventHandler SelectedRasterLayerChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se establece una capa guía
        /// </summary>
        public event EventHandler GuideLayerChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando cambia la capa padre
        /// </summary>
        public event EventHandler<VectorLayerEventArgs> ParentLayerChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando cambia la selección
        /// </summary>
        public event EventHandler<SelectionEventArgs> SelectionChanged = delegate {};

        /// <summary>
        /// Evento que ocurre cuando cambia la selección del subgeometrías
        /// </summary>
        public event EventHandler<SelectionSubGeometriesEventArgs> SelectionSubGeometriesChanged = delegate { };

        /// <summary>
        /// Evento que ocurre antes de crear geometrías
        /// </summary>
        public event EventHandler<GeometriesEventArgs> CreatingGeometries = delegate {};

        /// <summary>
        /// Evento que ocurre luego de crear geometrías
        /// </summary>
        public event EventHandler<GeometriesEventArgs> CreatedGeometries = delegate {};

        /// <summary>
        /// Evento que ocurre antes de actualizar geometrías
        /// </summary>
        public event EventHandler<GeometriesEventArgs> UpdatingGeometries = delegate {};

        /// <summary>
        /// Evento que ocurre después de actualizar geometrías
        /// </summary>
        public event EventHandler<GeometriesEventArgs> UpdatedGeometries = delegate {};

        /// <summary>
        /// Evento que ocurre antes de eliminar geometrías
        /// </summary>
        public event EventHandler<GeometriesEventArgs> DeletingGeometries = delegate {};

        /// <summary>
        /// Evento que ocurre después de eliminar geometrías
        /// </summary>
        public event EventHandler<GeometriesEventArgs> DeletedGeometries = delegate {};

        /// <summary>
        /// Evento que ocurre cuando se limpia el documento
        /// </summary>
        public event EventHandler ClearDocumentEvent = delegate {};

        /// <summary>
		/// Permite tener un registro de los eventos que requieren enviar mensajes al usuario
		/// </summary>
		public ILogger Logger { get; private set; }

        /// <summary>
        /// SRID del documento
        /// </summary>
        public int SRID
        {
            get { return settings.SRID; }
            set
            {
                // A changed SRID clears every selection and layer cache before SRIDChanged is
                // raised. Setting the same value does nothing.
                if (settings.SRID != value)
                {
                    ClearCaches();
                    int oldSRID = settings.SRID;
                    settings.SRID = value;
                    SRIDChanged(this, new SRIDChangedEventArgs(oldSRID, settings.SRID));
                }
            }
        }

        /// <summary>
        /// Indica si se debe usar la transformación rápida para las peticiones web
        /// </summary>
        public bool UseFastTrf { get; set; }

        /// <summary>
        /// Indica si el project esta firmado
        /// </summary>
        public bool IsSigned { get; set; }

        /// <summary>
        /// Indica si se cargó un fichero de proyecto para el visor
        /// </summary>
        public bool IsForVisor { get; set; }

        /// <summary>
        /// Configuración de los datos temáticos
        /// </summary>
        public ThematicsExtSettings ThematicExt { get; set; }

        /// <summary>
        /// Proveedores vectoriales
        /// </summary>
        public List<IVectorProvider> VectorProviders { get; private set; }

        /// <summary>
        /// Proveedores raster
        /// </summary>
        public List<IRasterProvider> RasterProviders { get; private set; }

        /// <summary>
        /// Lista de capas vectoriales
        /// </summary>
        public List<VectorLayer> VectorLayers { get; private set; }

        /// <summary>
        /// Lista de tablas
        /// </summary>
        public List<TableLayer> TableLayers { get; private set; }

        /// <summary>
        /// Lista de capas raster
        /// </summary>
        public List<RasterLayer> RasterLayers { get; private set; }

        /// <summary>
        /// Lista de visualizaciones
        /// </summary>
        public List<Visualization> Visualizations { get; private set; }

        /// <summary>
        /// Indica que se está cargado lo configuración del documento
        /// </summary>
        public bool LoadingSettings { get; private set; }
        
        /// <summary>
        /// Indica que se está cerrando el documento
        /// </summary>
        public bool Exiting { get; set; }
        
        public bool LoadingVisualizationSettings { get; set; }

        /// <summary>
        /// Lista de las fuentes de datos
        /// </summary>
        public DataSourceSettings[] DataSources { get { return settings.DataSources.ToArray(); } }

        /// <summary>
        /// Preferencias del proyecto
        /// </summary>
        public ProjectPreferences ProjectPreferences
        {
            get
            {
                return preferencesManager.Preferences.ProjectPreferences;
            }
            set
            {
                preferencesManager.Preferences.ProjectPreferences = value;
            }    
        }

        /// <summary>
        /// Propiedad de solo lectura
        /// </summary>
        public bool ReadOnly { get { return ProjectPreferences.ReadOnly || preferencesManager.Preferences.Startup.OpenAsReadOnly; } }
        
        /// <summary>
        /// proveedor de índice espacial para consultas
        /// </summary>
        public ISpatialIndexFactory SpatialIndexFactory { get; set; }

        /// <summary>
        /// proveedor de transformaciones
        /// </summary>
        public IGeoTrfFactory GeoTrfFactory { get; private set; }

        /// <summary>
        /// Indica si el documento fue modificado
        /// </summary>
		public bool Modified
		{
			// The document counts as modified when the current settings serialize differently from
			// the snapshot in documentState. Every read builds and serializes the full settings.
			get
			{
				var thisState = GetState();
				return String.Compare(documentState, thisState) != 0;
			}

			set
			{
				// Assigning false takes a new snapshot of the current state. Assigning true has no
				// effect.
				if (!value) documentState = GetState();
			}
		}
        #region Métodos privados
        /// <summary>
        /// Obtiene el estado actual del documento dinámico
        /// </summary>
        private string GetState()
		{
			// GetSettings rebuilds the shared settings object, so reading Modified also refreshes
			// settings.
			var docSettings = GetSettings(projectFileName, true);
			string thisState;
			thisState = xmlSerializationFactory.CreateXmlSerialization().Serialize(docSettings);
			return thisState;
		}

        /// <summary>
        /// Busca en el array de proveedores instalados
        /// </summary>
        /// <param name="name">el nombre del proveedor</param>
        /// <returns>el proveedor, caso contrario <c>null</c></returns>
        private IVectorProvider SearchInstalledVectorProvider(string name)
        {
            IVectorProvider provider;
            if (!installedVectorProviders.TryGetValue(name, out provider))
            {
                return null;
            }
            return provider;
        }

        /// <summary>
        /// Busca un Proveedor en el array
        /// </summary>
        /// <param name="ID">el identificador del proveedor a buscar</param>
        /// <returns>el proveedor encontrado, caso contrario <c>null</c></returns>
        public IVectorProvider SearchVectorProvider(int ID)
        {
            return VectorProviders.FirstOrDefault(provider => provider.ID == ID);
        }
        private IRasterProvider SearchInstalledRasterProvider(string name)
        {
            IRasterProvider provider;
            if (!installedRasterProviders.TryGetValue(name, out provider))
            {
                return null;
            }
            return provider;
        }

        /// <summary>
        /// Crear el proveedor vectorar
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private IVectorProvider CreateVectorProvider(string name)
        {
            // The installed instance is used only to confirm the name exists. A fresh instance is
            // resolved under Name plus "VectorProvider", so each document provider is its own
            // object.
            IVectorProvider provider = SearchInstalledVectorProvider(name);
            if (provider != null)
            {
                var forName = provider.Name + "VectorProvider";
                return resolver.Resolve<IVectorProvider>(forName);
            }
			// A name with no installed provider throws here. In the synchronous load this escapes
			// the per-provider try block.
			throw new Exception(MSG_VectorProviderNotRegistered + " " + name);
        }

        /// <summary>
        /// Crear el proveedor raster
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private IRasterProvider CreateRasterProvider(string name)
        {
            // Same pattern as CreateVectorProvider, resolving under Name plus "RasterProvider".
            IRasterProvider provider = SearchInstalledRasterProvider(name);
            if (provider != null)
            {
                var forName = provider.Name + "RasterProvider";
                return resolver.Resolve<IRasterProvider>(forName);
            }
			throw new Exception(MSG_RasterProviderNotRegistered + " " + name);
        }
        #endregion
        /// <summary>
        /// Listeners hear of the clear before anything is removed. Selections are reset before
        /// providers unload, so no reference to an unloaded layer remains.
        /// </summary>
        public void ClearDocument()
        {
            NotifyClearDocument();
            ProjectPreferences = new ProjectPreferences();
            SelectedVectorLayer = null;
            GuideLayer = null;
            BackupLayer = null;
            SelectedTable = null;
            RemoveAllVisualizations();
            UnloadAllProviders();
            // The undo history is reset after providers are unloaded.
            undoRedoManager.Initialize();
            settings.DataSources.Clear();
            ProjectFileName = string.Empty;
			// Takes the snapshot of the empty document, so a freshly cleared document is not
			// modified.
			Modified = false;
			// Restarts the sequence that names new visualizations.
			Int32Generator.Reset("Visualization");
			preferencesManager.LoadPreferences(null);
            DocumentCreated(this, EventArgs.Empty);
        }

        /// <summary>
        /// The layer lists are cleared before their providers are unloaded. The selected and guide
        /// layers are not touched here.
        /// </summary>
        public void UnloadAllProviders()
        {
            VectorLayers.Clear();
            TableLayers.Clear();
            foreach (var provider in VectorProviders)
            {
                provider.UnloadProvider();
            }
            VectorProviders.Clear();
            RasterLayers.Clear();
            foreach (var provider in RasterProviders)
            {
                provider.UnloadProvider();
            }
            RasterProviders.Clear();
        }

        /// <summary>
        /// Nombre del archivo de proyecto
        /// </summary>
        public virtual string ProjectFileName
        {
            get { return projectFileName; }
            private set
            { 
                // The comparison ignores case, so renaming to the same path in different case
                // raises no event. A null current name always takes the new value.
                if (projectFileName != null && projectFileName.Equals(value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
                projectFileName = value;
                ProjectFileNameChanged(this, EventArgs.Empty);
            }
        }
		public void NotifyProjectFileNameChanged()
		{
			ProjectFileNameChanged(this, EventArgs.Empty);
		}

        /// <summary>
        /// Obtiene o establece la ruta del fichero de proyecto
        /// </summary>
        public string ProjectPathName
        {
            // Null when no project file name is set.
            get { return !string.IsNullOrEmpty(projectFileName) ? Path.GetDirectoryName(projectFileName) : null; }
        }

        #region Cargar documento
        /// <summary>
        /// Carga el documento en segundo plano
        /// </summary>
        /// <param name="fileName">el fichero de carga</param>
        /// <param name="ambientFileName">La configuración ambiental</param>
        /// <param name="readOnly">indica si se abre como solo lectura</param>
        public void BeginLoadDocument(string fileName, DocumentAmbientSettings ambientFileName, bool readOnly = false)
        {
            // Runs LoadDocument on another thread. The caller returns at once, and completion is
            // signalled through DocumentLoaded.
            Helpers.BeginThread<string, DocumentAmbientSettings, bool>(LoadDocument, fileName, ambientFileName, readOnly);
        }

        /// <summary>
        /// Comprueba que no se esté cargando algún documento
        /// </summary>
        private void CheckNotLoadingProject()
        {
            if (LoadingSettings)
            {
                throw new Exception("Carga de proyecto en curso");
            }
        }

        /// <summary>
        /// Carga un documento del sistema de archivos
        /// </summary>
        /// <param name="fileName">el fichero del documento</param>
        /// <param name="ambientSettings">La configuración ambiental</param>
        /// <param name="readOnly">indica si se abre como solo lectura</param>
        public void LoadDocument(string fileName, DocumentAmbientSettings ambientSettings, bool readOnly = false)
        {
            try
            {
                using (notification.Begin(MSG_LoadingProject + " " + fileName))
                {
                    // The check runs inside the notification region, so a rejected load still
                    // shows and closes its notification.
                    CheckNotLoadingProject();
                    var fileContent = File.ReadAllText(fileName);
                    var xmlSerialization = xmlSerializationFactory.CreateXmlSerialization();
                    var documentSettings = xmlSerialization.Deserialize<DocumentSettings>(fileContent);

                    // The file is parsed again for root elements DocumentSettings does not cover.
                    // Any of Thematics, ServicesProviders or VisualComponentSettings marks the
                    // project as a viewer project, and IsForVisor is never set back to false here.
                    var xDoc = XDocument.Parse(fileContent);
                    if (xDoc.Root != null)
                    {
                        var xThematics = xDoc.Root.Element("Thematics");
                        var xGeoservices = xDoc.Root.Element("ServicesProviders");
                        var xSymbology = xDoc.Root.Element("VisualComponentSettings");
                        if (xThematics != null || xGeoservices != null || xSymbology != null)
                        {
                            IsForVisor = true;
                        }
                        if (xThematics != null)
                        {
                            ThematicExt = xmlSerialization.Deserialize<ThematicsExtSettings>(xThematics.ToString());
                        }
                    }
                    DocumentLoading(this, EventArgs.Empty);
                    // The finally block runs even if LoadSettings throws. The snapshot,
                    // preferences and DocumentLoaded still happen before the outer catch handles
                    // the exception, while ProjectFileName is set only on success.
                    try
                    {
                        LoadSettings(fileName, documentSettings, ambientSettings, readOnly);
                        ProjectFileName = fileName;
                    }
                    finally
                    {
                        // The snapshot comes from the settings as read from the file, not from the
                        // rebuilt document state.
                        documentState = xmlSerialization.Serialize(documentSettings);
                        // The preferences file sits beside the project with the extension
                        // replaced, for example map.prj gives map.preferences. When it is missing,
                        // null is passed instead.
                        string preferences = Path.ChangeExtension(fileName, "preferences");
                        if (!File.Exists(preferences))
                        {
                            preferences = null;
                        }
                        preferencesManager.LoadPreferences(preferences);
                        // The reload replaced the flag LoadSettings set, so the one asked for is
                        // added to ReadOnly, which, read after the reload, holds the project's flag
                        // and Startup.OpenAsReadOnly.
                        LoadProjectPreferences(fileName, documentSettings, readOnly || ReadOnly);
                        DocumentLoaded(this, EventArgs.Empty);
                        if (selectedVisualization != null)
                        {
                            // Visual groups are flattened first. A single visual vector layer is
                            // selected outright, otherwise the one named in
                            // ProjectPreferences.SelectedVectorLayer is chosen. With no match the
                            // selection becomes null.
                            var allVisualVectorLayers = selectedVisualization.VectorLayers.SelectMany(GetVisualVectorLayers).ToArray();
                            var selectedVisualVectorLayer = allVisualVectorLayers.Length == 1
                                ? allVisualVectorLayers.First()
                                : allVisualVectorLayers.FirstOrDefault(IsSelectedLayer);
                            SelectedVectorLayer = selectedVisualVectorLayer == null ? null : selectedVisualVectorLayer.Layer;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every load failure ends here, which is what lets BeginLoadDocument run this on
                // another thread.
                ExceptionHandler.HandleException(ex);
            }
        }

        private static IEnumerable<VisualVectorLayer> GetVisualVectorLayers(VisualElement visualElement)
        {
            // Any element that is not a layer is treated as a VisualGroup and expanded
            // recursively.
            return visualElement.ElementType != VisualElement.NodeVectorLayer
                ? ((VisualGroup)visualElement).SelectMany(GetVisualVectorLayers)
                : new[] {(VisualVectorLayer) visualElement};
        }

        private bool IsSelectedLayer(VisualVectorLayer layer)
        {
            // A blank preferred name matches nothing. Otherwise the names are compared ignoring
            // case.
            return !string.IsNullOrWhiteSpace(ProjectPreferences.SelectedVectorLayer) &&
                   layer.Name.Equals(ProjectPreferences.SelectedVectorLayer, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Carga un documento del sistema de archivos
        /// </summary>
        /// <param name="fileName">el fichero del documento</param>
        public void AsyncLoadDocument(string fileName)
        {
            // ProjectFileName and the snapshot are set as soon as the providers start opening,
            // before any has finished.
            CheckNotLoadingProject();
            var xmlSerialization = xmlSerializationFactory.CreateXmlSerialization();
            var documentSettings = xmlSerialization.DeserializeFromFile<DocumentSettings>(fileName);
            DocumentLoading(this, EventArgs.Empty);
            AsyncLoadSettings(fileName, documentSettings);
            ProjectFileName = fileName;
            documentState = xmlSerialization.Serialize(documentSettings);
        }
        #endregion

        #region Carga asíncrona
        /// <summary>
        /// Carga de forma asíncrona la configuración del documento
        /// </summary>
        /// <param name="fileName">el nombre del archivo</param>
        /// <param name="documentSettings">configuración del documento</param>
        public void AsyncLoadSettings(string fileName, DocumentSettings documentSettings)
        {
            AsyncLoadSettings(fileName, documentSettings, true);
        }

        /// <summary>
        /// Carga de forma asíncrona la configuración del documento
        /// </summary>
        /// <param name="fileName">el nombre del archivo</param>
        /// <param name="documentSettings">configuración del documento</param>
        /// <param name="clearContent">indica si se quiere limpiar el contenido de los documentos anteriores.</param>
        public void AsyncLoadSettings(string fileName, DocumentSettings documentSettings, bool clearContent)
        {
            // LoadingSettings stays true until Callback sees the last provider finish.
            LoadingSettings = true;
            if (clearContent)
            {
                ClearDocument();
            }
            // Assigned through the property so caches are cleared and SRIDChanged is raised. The
            // synchronous load writes settings.SRID directly and raises nothing.
            SRID = documentSettings.SRID;
            var documentLoadData = new DocumentLoadData(documentSettings);
            // With no providers no callback will run, so the load is completed here.
            if (documentLoadData.Counter == 0)
            {
                CompleteAsyncLoad(documentLoadData);
                return;
            }
            // Provider errors are logged, and a failed provider still counts toward completion.
            LoadVectorProviders(fileName, documentSettings, documentLoadData);
            try
            {
                LoadRasterProviders(documentSettings, documentLoadData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }
        }

        /// <summary>
        /// Inicia la apertura asíncrona de los proveedores vectoriales
        /// </summary>
        /// <param name="fileName">el nombre del fichero de carga</param>
        /// <param name="documentSettings">la configuración del documento</param>
        /// <param name="documentLoadData">los datos de la carga del documento</param>
        private void LoadVectorProviders(string fileName, DocumentSettings documentSettings, DocumentLoadData documentLoadData)
        {
            foreach (var providerSettings in documentSettings.VectorProviders)
            {
                IVectorProvider provider;
                NotificationRegion notif = null;
                try
                {
                    provider = CreateVectorProvider(providerSettings.Name);
                    notif = notification.Begin(MSG_Opening + " " + provider.DisplayName);
                    NotifyLoadingVectorProvider(provider);
                    provider.LoadSettings(fileName, providerSettings.Properties);
                    provider.ID = providerSettings.ID;
                    // Keeps globalID at least as large as any persisted provider ID. With IDs 3 and 7
                    // loaded, the next GetID returns 8.
                    if (globalID < provider.ID)
                    {
                        globalID = provider.ID;
                    }
                }
                catch (Exception ex)
                {
                    ProviderLoadFailed(documentLoadData, notif, ex);
                    continue;
                }
                var loadData = new ProviderLoadData
                                   {
                                       DocumentLoadData = documentLoadData,
                                       Notif = notif,
                                       VectorLayers = providerSettings.VectorLayers
                                   };
                // Callback can run after this method returns. Everything it needs travels in
                // loadData, including the notification region it must dispose.
                provider.OpenAsync(loadData, Callback);
            }
        }

        /// <summary>
        /// Inicia la apertura asíncrona de los proveedores raster
        /// </summary>
        /// <param name="documentSettings">la configuración del documento</param>
        /// <param name="documentLoadData">los datos de la carga del documento</param>
        private void LoadRasterProviders(DocumentSettings documentSettings, DocumentLoadData documentLoadData)
        {
            foreach (var providerSettings in documentSettings.RasterProviders)
            {
                IRasterProvider provider;
                NotificationRegion notif = null;
                try
                {
                    provider = CreateRasterProvider(providerSettings.Name);
                    notif = notification.Begin(MSG_Opening + " " + provider.Name);
                    provider.LoadSettings(providerSettings.Properties);
                    provider.ID = providerSettings.ID;
                    if (globalID < provider.ID)
                    {
                        globalID = provider.ID;
                    }
                }
                catch (Exception ex)
                {
                    ProviderLoadFailed(documentLoadData, notif, ex);
                    continue;
                }
                var loadData = new ProviderLoadData
                                   {
                                       DocumentLoadData = documentLoadData,
                                       Notif = notif,
                                       RasterLayers = providerSettings.RasterLayers
                                   };
                provider.OpenAsync(loadData, Callback);
            }
        }

        /// <summary>
        /// Se ejecuta cuando termina la apertura asíncrona de un proveedor
        /// </summary>
        /// <param name="state">el estado de la apertura</param>
        private void Callback(OpenAsyncState state)
        {
            var loadData = (ProviderLoadData)state.UserData;
            var documentLoadData = loadData.DocumentLoadData;
            // The counter is decremented before anything else, so failed opens and early returns
            // still count toward completion.
            documentLoadData.Counter--;
            try
            {
                if (state.Provider is IVectorProvider)
                {
                    var vectorProvider = (IVectorProvider)state.Provider;
                    // A provider that failed to open is only logged. It is not added and its
                    // layers are not created, but it still counts toward completion through the
                    // finally block.
                    if (!state.Result)
                    {
                        string message = MSG_CantOpenVectorProvider + " " + vectorProvider.DisplayName;
                        Logger.Log(LoggerLevel.Warning, message);
                        return;
                    }
                    AddVectorProvider(vectorProvider);
                    foreach (var layerSettings in loadData.VectorLayers)
                    {
                        var vectorLayer = CreateVectorLayer(vectorProvider, layerSettings);
                        Logger.Log(LoggerLevel.Info, MSG_VectorLayerCreated + " " + vectorLayer);
                    }
                    NotifyLoadedVectorProvider(vectorProvider);
                    return;
                }
                if (state.Provider is IRasterProvider)
                {
                    var rasterProvider = (IRasterProvider)state.Provider;
                    if (!state.Result)
                    {
                        string message = MSG_CantOpenRasterProvider + " " + rasterProvider.Name;
                        Logger.Log(LoggerLevel.Warning, message);
                        return;
                    }
                    // Raster providers join the document only after a successful asynchronous
                    // open.
                    RasterProviders.Add(rasterProvider);
                    NotifyRasterProviderAdded(rasterProvider);
                    foreach (var layerSettings in loadData.RasterLayers)
                    {
                        var rasterLayer = CreateRasterLayer(rasterProvider, layerSettings.LayerName, layerSettings.DisplayName, layerSettings.PriorityLevel);
                        Logger.Log(LoggerLevel.Info, MSG_RasterLayerCreated + " " + rasterLayer);
                    }
                }
            }
            finally
            {
                // Closes the notification region that LoadVectorProviders or LoadRasterProviders
                // opened for this provider, whether the open succeeded or not.
                if (loadData.Notif != null)
                {
                    loadData.Notif.Dispose();
                }
                // Only the last callback to finish runs this block. It builds the visualizations
                // once every provider has answered, appends the data sources, raises
                // DocumentLoaded and clears LoadingSettings.
                if (documentLoadData.Counter == 0)
                {
                    CompleteAsyncLoad(documentLoadData);
                }
            }
        }

        private void CompleteAsyncLoad(DocumentLoadData documentLoadData)
        {
            LoadVisualizations(documentLoadData.DocumentSettings, null);
            settings.DataSources.AddRange(documentLoadData.DocumentSettings.DataSources);
            DocumentLoaded(this, EventArgs.Empty);
            LoadingSettings = false;
        }

        private void ProviderLoadFailed(DocumentLoadData documentLoadData, NotificationRegion notif, Exception ex)
        {
            ExceptionHandler.LogException(ex);
            if (notif != null)
            {
                notif.Dispose();
            }
            documentLoadData.Counter--;
            if (documentLoadData.Counter == 0)
            {
                CompleteAsyncLoad(documentLoadData);
            }
        }
        #endregion

        #region Guardar documento
        /// <summary>
        /// Guarda un proyecto en el sistema de archivos
        /// </summary>
        /// <param name="fileName">el nombre del archivo</param>
        /// <param name="forceSave">indica si se debe forzar salvar el archivo</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void SaveDocument(string fileName, bool forceSave = false)
        {
            // Saving is refused while a load is in progress. Read-only documents are skipped
            // unless forceSave is true.
            CheckNotLoadingProject();
            if (!forceSave && ReadOnly)
            {
                return;
            }

            var documentSettings = GetSettings(fileName, true);
            var xmlSerialization = xmlSerializationFactory.CreateXmlSerialization();
            xmlSerialization.SerializeToFile(documentSettings, fileName);
            ProjectFileName = fileName;
            // Read-only is passed as false, but a read-only file attribute still sets it.
            LoadProjectPreferences(fileName, documentSettings, false);
            DocumentSaved(this, EventArgs.Empty);
            // The snapshot is taken after saving, so Modified reports false afterwards.
            documentState = xmlSerialization.Serialize(documentSettings);
        }

        /// <summary>
        /// Obtiene la configuracion del documento
        /// </summary>
        /// <param name="fileName">el nombre del archivo</param>
        /// <param name="saveVisualizations">indica si se deben salvar las vistas</param>
        /// <returns>la configuración del documento</returns>
        public DocumentSettings GetSettings(string fileName, bool saveVisualizations)
        {
            // Project preferences are copied into the settings before serialization, so the
            // snapshot and the saved file reflect them.
            if (ProjectPreferences != null)
            {
                ProjectSettings projectSettings = settings.ProjectSettings;
                projectSettings.GenerateShapefile = ProjectPreferences.GenerateShapefile;
                projectSettings.SelectedPrintingTemplate = ProjectPreferences.SelectedPrintingTemplate;
                projectSettings.SelectedVectorLayer = ProjectPreferences.SelectedVectorLayer;
            }
            // The provider, layer and visualization lists are rebuilt on every call. The same
            // settings instance is returned each time, so an earlier result changes when this runs
            // again.
            settings.VectorProviders.Clear();
            foreach (var provider in VectorProviders)
            {
                // A provider is written only if it has at least one layer not marked
                // ExcludeFromSettings. Its tables are dropped with it when it has no such layer.
                if (VectorLayers.Any(layer => layer.Provider == provider && !layer.ExcludeFromSettings))
                {
                    var providerSettings = new VectorProviderSettings
                                               {
                                                   Name = provider.Name,
                                                   ID = provider.ID
                                               };
                    provider.StoreSettings(fileName, providerSettings.Properties);
                    settings.VectorProviders.Add(providerSettings);
                    providerSettings.VectorLayers.Clear();
                    foreach (var layer in VectorLayers)
                    {
                        if (layer.Provider == provider && !layer.ExcludeFromSettings)
                        {
                            providerSettings.VectorLayers.Add(layer.GetSettings());
                        }
                    }
                    providerSettings.TableLayers.Clear();
                    foreach (var table in TableLayers)
                    {
                        if (table.Provider == provider)
                        {
                            providerSettings.TableLayers.Add(table.GetSettings());
                        }
                    }
                }                
            }
            settings.RasterProviders.Clear();
            foreach (var provider in RasterProviders)
            {
                var rasterSettings = new RasterProviderSettings {Name = provider.Name, ID = provider.ID};
                provider.StoreSettings(rasterSettings.Properties);
                settings.RasterProviders.Add(rasterSettings);
                rasterSettings.RasterLayers.Clear();
                foreach (var layer in RasterLayers)
                {
                    if (layer.Provider == provider)
                    {
                        rasterSettings.RasterLayers.Add(layer.GetSettings());
                    }
                }
            }
            // With saveVisualizations false the visualization list is left empty rather than
            // keeping earlier entries.
            settings.Visualizations.Clear();
            if (saveVisualizations)
            {
                Visualizations.ForEach(view => settings.Visualizations.Add(view.GetSettings()));
            }
            return settings;
        }

        #endregion

        #region ID's
        /// <summary>
        /// Obtiene un número secuencial
        /// </summary>
        /// <returns>valor del número secuencial</returns>
        public static int GetID()
        {
            // Interlocked.Increment returns the incremented value, so each call yields a distinct
            // ID even across threads.
            return Interlocked.Increment(ref globalID);
        }
        #endregion


        /// <summary>
        /// Añade un proveedor vectorial
        /// </summary>
        /// <param name="provider">el proveedor a añadir</param>
        internal void AddVectorProvider(IVectorProvider provider)
        {
        	// Se agregan las capas tablas
            if (provider.Tables != null)
            {
                // Only tables with non-null, browsable metadata become TableLayers.
                foreach (var tableName in provider.Tables)
                {
                    var metadata = provider.GetMetadata(tableName);
                    if (metadata != null && metadata.Browsable)
                    {
                        var table = new TableLayer(this, provider, metadata);
                        TableLayers.Add(table);
                    }
                }
            }

            // Tables are added before the provider is listed and announced, so VectorProviderAdded
            // handlers already see them.
            VectorProviders.Add(provider);
            NotifyVectorProviderAdded(provider);
        }
        /// <summary>
        /// Crea una capa vectorial
        /// </summary>
        /// <param name="provider">el proveedor</param>
        /// <param name="name">el nombre de la capa</param>
        /// <param name="alias">el alias de la capa</param>
        /// <param name="displayName">el nombre visible de la capa</param>
        /// <param name="addVectorLayer">establece si se agrega el proveedor a la lista de capas</param>
        /// <returns>instancia de la capa vectorial</returns>
        public VectorLayer CreateVectorLayer(IVectorProvider provider, string name, string alias, string displayName, bool addVectorLayer = true)
        {
            // An unknown provider is registered on first use. A provider whose ID is 0 gets a
            // fresh one from GetID.
            if (!VectorProviders.Contains(provider))
            {
                if (provider.ID == 0)
                {
                    provider.ID = GetID();
                }
                AddVectorProvider(provider);
            }
            var vectorLayer = new VectorLayer(this, provider, name, alias, displayName);
            // With addVectorLayer false the layer is built but not listed or announced.
            if (addVectorLayer)
            {
                VectorLayers.Add(vectorLayer);
                VectorLayerAdded(this, new VectorLayerEventArgs(vectorLayer));
            }
            return vectorLayer;
        }

        /// <summary>
        /// Obtiene una capa link desde una capa base
        /// </summary>
        /// <param name="layer">la capa base</param>
        /// <param name="date">la fecha para la que se desea el link</param>
        public VectorLayer AddLinkToLayer(VectorLayer layer, DateTime? date)
        {
            if (!date.HasValue)
            {
                throw new ArgumentException(MSG_DateNotSpecified, "date");
            }
            // A null date throws before LinkToDate is called. The linked layer is added like any
            // other layer.
            var vectorLayer = layer.LinkToDate(date);
            VectorLayers.Add(vectorLayer);
            VectorLayerAdded(this, new VectorLayerEventArgs(vectorLayer));
            return vectorLayer;
        }

        /// <summary>
        /// A guide layer becomes the document's GuideLayer and is excluded from saved settings.
        /// BackupLayer.SetDeclarationId runs after GuideLayer is assigned.
        /// </summary>
        public VectorLayer CreateGuideLayer(IVectorProvider provider, string name)
        {
            if (!VectorProviders.Contains(provider))
            {
                if (provider.ID == 0)
                {
                    provider.ID = GetID();
                }
                AddVectorProvider(provider);
            }
            var vectorLayer = new VectorLayer(this, provider, name, string.Empty, string.Empty);
            VectorLayers.Add(vectorLayer);
            // Guide layers are marked so GetSettings never persists them or their provider on
            // their account.
            vectorLayer.ExcludeFromSettings = true;
            GuideLayer = vectorLayer;
            if (BackupLayer != null)
            {
                BackupLayer.SetDeclarationId();
            }
            // VectorLayerAdded is raised last, once the guide layer and backup layer are already
            // updated.
            VectorLayerAdded(this, new VectorLayerEventArgs(vectorLayer));
            return vectorLayer;
        }

        /// <summary>
        /// Crea una capa vectorial.
        /// </summary>
        /// <param name="provider">el proveedor de la capa</param>
        /// <param name="layerSettings">la configuración de la capa</param>
        /// <param name="addVectorLayer"><c>true</c> indica que se debe añadir la capa vectorial.</param>
        private VectorLayer CreateVectorLayer(IVectorProvider provider, VectorLayerSettings layerSettings, bool addVectorLayer = true)
        {
            VectorLayer vectorLayer = CreateVectorLayer(provider, layerSettings.InternalName,
                                                         layerSettings.LayerName, layerSettings.DisplayName, addVectorLayer);
            vectorLayer.MaxGeometries = layerSettings.MaxGeometries;
            vectorLayer.StoreTopologyRules(layerSettings.ParentTopology);
            return vectorLayer;
        }
        /// <summary>
        /// Crea una tabla 
        /// </summary>
        /// <param name="provider">el proveedor</param>
        /// <param name="tableSettings">la configuración de la tabla</param>
        private TableLayer CreateTableLayer(IVectorProvider provider, TableLayerSettings tableSettings)
        {
            if (!VectorProviders.Contains(provider))
            {
                if (provider.ID == 0)
                {
                    provider.ID = GetID();
                }
                AddVectorProvider(provider);
            }
            // No table is created here. The lookup returns the TableLayer that AddVectorProvider
            // built from browsable metadata, or null when there is none.
            return SearchTableLayer(tableSettings.InternalName, provider);
        }

        /// <summary>
        /// Crea una capa raster
        /// </summary>
        /// <param name="provider">el proveedor</param>
        /// <param name="name">el nombre</param>
        /// <param name="alias">el alias</param>
        public RasterLayer CreateRasterLayer(IRasterProvider provider, string name, string alias)
        {
            if (!RasterProviders.Contains(provider))
            {
                if (provider.ID == 0)
                {
                    provider.ID = GetID();
                }
                RasterProviders.Add(provider);
                NotifyRasterProviderAdded(provider);
            }
            // This overload always uses priority level 0.
            var rasterLayer = new RasterLayer(this, provider, name, alias, 0);
            RasterLayers.Add(rasterLayer);
            RasterLayerAdded(this, new RasterLayerEventArgs(rasterLayer));
            return rasterLayer;
        }

        /// <summary>
        /// Crea una capa raster
        /// </summary>
        /// <param name="provider">el proveedor</param>
        /// <param name="name">el nombre</param>
        /// <param name="alias">el alias</param>
        /// <param name="priorityLevel">el nivel de prioridad en la conformación de la imagen (menor es más prioritario)</param>
        public RasterLayer CreateRasterLayer(IRasterProvider provider, string name, string alias, int priorityLevel)
        {
            if (!RasterProviders.Contains(provider))
            {
                if (provider.ID == 0)
                {
                    provider.ID = GetID();
                }
                RasterProviders.Add(provider);
                NotifyRasterProviderAdded(provider);
            }
            var rasterLayer = new RasterLayer(this, provider, name, alias, priorityLevel);
            RasterLayers.Add(rasterLayer);
            RasterLayerAdded(this, new RasterLayerEventArgs(rasterLayer));
            return rasterLayer;
        }

        /// <summary>
        /// Remove todas las capas vectoriales
        /// </summary>
        public void RemoveAllVectorLayers()
        {
            // Layers are unloaded here, but providers are only dropped from the list, not
            // unloaded.
            foreach (var layer in VectorLayers)
            {
                layer.Unload();
            }
            VectorLayers.Clear();
            TableLayers.Clear();
            VectorProviders.Clear();
        }

        /// <summary>
        /// Remove todas las capas raster
        /// </summary>
        public void RemoveAllRasterLayers()
        {
            // Raster layers and providers are dropped from the lists without unloading anything.
            RasterLayers.Clear();
            RasterProviders.Clear();
        }

        /// <summary>
        /// Elimina una capa vectorial de la lista, si el proveedor de la capa ya no es requerido, lo remueve de la lista de proveedores
        /// </summary>
        /// <param name="layer">la capa a eliminar</param>
        public void RemoveVectorLayer(VectorLayer layer)
        {
            // A layer not in the list is ignored without events.
            if (!VectorLayers.Remove(layer))
            {
                return;
            }
            // The selection and guide layer are cleared before the removal event, so handlers
            // never see a removed layer still selected.
            if (selectedVectorLayer == layer)
            {
                SelectedVectorLayer = null;
            }
            if (GuideLayer == layer)
            {
                GuideLayer = null;
            }
            VectorLayerRemoved(this, new VectorLayerEventArgs(layer));
            // The layer is unloaded after handlers of VectorLayerRemoved have run.
            layer.Unload();
            var provider = layer.Provider;
            // When this was the provider's last layer, the provider is removed and unloaded, and
            // its tables are dropped.
            if (!VectorLayers.Any(vectorLayer => vectorLayer.Provider == provider))
            {
                VectorProviders.Remove(provider);
                provider.UnloadProvider();
                if (SelectedTable != null && SelectedTable.Provider == provider)
                {
                    SelectedTable = null;
                }
                // Iterating backwards keeps indices valid while RemoveAt shrinks the list.
                for (int index = TableLayers.Count - 1; index >= 0; index--)
                {
                    if (TableLayers[index].Provider == provider)
                    {
                        TableLayers.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Elimina una capa raster de la lista, si el proveedor de la capa ya no es requerido, lo remueve de la lista de proveedores
        /// </summary>
        /// <param name="layer">la capa a eliminar</param>
        public void RemoveRasterLayer(RasterLayer layer)
        {
            if (!RasterLayers.Remove(layer))
            {
                return;
            }
            RasterLayerRemoved(this, new RasterLayerEventArgs(layer));
            var provider = layer.Provider;
            // The provider is unloaded only when no raster layer still uses it.
            if (!RasterLayers.Any(rasterLayer => rasterLayer.Provider == provider))
            {
                RasterProviders.Remove(provider);
                provider.UnloadProvider();
            }
        }

        /// <summary>
        /// Crea una vista en el documento
        /// </summary>
        public Visualization CreateVisualization()
        {
			// A new visualization copies the settings of the last one. If the guide layer is
			// missing from it, the guide layer is inserted visible at the top. The first
			// visualization instead receives every vector and raster layer.
			var lastVisualization = Visualizations.Count > 0 ? Visualizations[Visualizations.Count - 1] : null;
			var visualization = new Visualization(this, GeoTrfFactory, xmlSerializationFactory, resolver);
            AddVisualization(visualization);
			if (lastVisualization != null)
			{
				visualization.LoadSettings(lastVisualization.GetSettings(), false);
                if (GuideLayer != null)
                {
                    VisualVectorLayer guideLayer = visualization.SearchVectorLayer(GuideLayer);
                    if (guideLayer == null)
                    {
                        guideLayer= new VisualVectorLayer(visualization, GuideLayer);
                        guideLayer.Visible = true;
                        visualization.VectorLayers.Insert(0, guideLayer);
                    }
                }
			}
			else
			{
				foreach(var vectorLayer in VectorLayers)
					visualization.VectorLayers.Add(new VisualVectorLayer(visualization, vectorLayer));
				foreach (var rasterLayer in RasterLayers)
					visualization.RasterLayers.Add(new VisualRasterLayer(visualization, rasterLayer));
			}
			return visualization;
        }
        /// <summary>
        /// The ambient layout is applied before AddVisualization, so VisualizationAdded handlers
        /// see it.
        /// </summary>
        private void CreateVisualization(VisualizationSettings visualizationSettings, VisualizationAmbientSettings visualizationAmbientSettings)
        {
            var visualization = new Visualization(this, GeoTrfFactory, xmlSerializationFactory, resolver);
			if (visualizationAmbientSettings != null)
				visualization.ViewerLayout = visualizationAmbientSettings.ViewerLayout;
			AddVisualization(visualization);
            visualization.LoadSettings(visualizationSettings, true);
        }

        /// <summary>
        /// Añade una vista al documento
        /// </summary>
        /// <param name="visualization">la vista a añadir</param>
        public void AddVisualization(Visualization visualization)
        {
            Visualizations.Add(visualization);
            NotifyVisualizationAdded(visualization);
        }

        /// <summary>
        /// Elimina una vista del documento
        /// </summary>
        /// <param name="visualization">la vista a eliminar</param>
        public bool RemoveVisualization(Visualization visualization)
        {
            if (Visualizations.Remove(visualization))
            {
                if (selectedVisualization == visualization)
                {
                    // Selection is cleared before VisualizationRemoved is raised.
                    SelectedVisualization = null;
                }
                var group = visualization.Group;
                if (group != null)
                {
                    group.RemoveVisualization(visualization);
                    // A group left with no visualizations is removed from the document.
                    if (group.Count == 0)
                    {
                        visualizationGroups.Remove(group);
                    }
                }
                NotifyVisualizationRemoved(visualization);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Elimina todas las vistas del documento
        /// </summary>
        public void RemoveAllVisualizations()
        {
            // Runs backwards because RemoveVisualization shrinks the list.
            for (int index=Visualizations.Count-1; index>=0; index--)
            {
                RemoveVisualization(Visualizations[index]);
            }
        }

        /// <summary>
        /// Tabla seleccionada
        /// </summary>
        public VisualTable SelectedTable
        {
            get { return selectedTable; }
            set
            {
                if (selectedTable != value)
                {
                    selectedTable = value;
                    NotifySelectedTableChanged();
                }
            }
        }

        /// <summary>
        /// Vista seleccionada
        /// </summary>
        public Visualization SelectedVisualization
        {
            get { return selectedVisualization; }
            set
            {
                if (selectedVisualization != value)
                {
                    selectedVisualization = value;
                    NotifySelectedVisualizationChanged();
                }
            }
        }

        /// <summary>
        /// Capa vectorial seleccionada
        /// </summary>
        public VectorLayer SelectedVectorLayer
        {
            get { return selectedVectorLayer; }
            set
            {
                if (selectedVectorLayer != value)
                {
                    selectedVectorLayer = value;
                    NotifySelectedVectorLayerChanged();
                }
            }
        }

        /// <summary>
        /// Capa raster seleccionada
        /// </summary>
        public RasterLayer SelectedRasterLayer
        {
            get { return selectedRasterLayer; }
            set
            {
                if (selectedRasterLayer != value)
                {
                    selectedRasterLayer = value;
                    NotifySelectedRasterLayerChanged();
                }
            }
        }

        /// <summary>
        /// La capa guía
        /// </summary>
        public VectorLayer GuideLayer
        {
            get { return guideLayer; }
            private set
            {
                if (guideLayer != value)
                {
                    guideLayer = value;
                    NotifyGuideLayerChanged();
                    if (guideLayer != null)
                    {
                        // Visualizations are refreshed only when a guide layer is set, not when it
                        // is cleared.
                        Visualizations.ForEach(visualization => visualization.UpdateGuideLayerSettings());
                    }
                }
            }
        }

        /// <summary>
        /// La capa de respaldo
        /// </summary>
        public BackupLayer BackupLayer { get; private set; }

        /// <summary>
        /// Ajusta los cambios del nombre de la capa en las visualizaciones en un determinado grupo y hacia abajo
        /// </summary>
        /// <param name="group">el grupo que se quiere evaluar</param>
        /// <param name="layer">la capa a cambiar</param>
        /// <returns><c>true</c> si se encontró la capa en este o en un determinado elemento de variantes</returns>
        private static bool AdjustLayerNameChanged(IEnumerable<VisualElement> group, ILayer layer)
        {
            // Descends into groups recursively and stops at the first visual layer bound to the
            // given layer.
            foreach (var element in group)
            {
                if (element is VisualGroup)
                {
                    if (!AdjustLayerNameChanged(element as VisualGroup, layer))
                    {
                        continue;
                    }
                    return true;
                }
                var visualLayer = element as VisualVectorLayer;
                if (visualLayer != null && visualLayer.Layer == layer)
                {
                    visualLayer.LayerName = layer.LayerName;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asigna a un grupo a la vista
        /// </summary>
        /// <param name="visualization">la vista a procesar</param>
        internal void AssignGroup(Visualization visualization)
        {
            var currentGroup = visualization.Group;
            // A visualization already in a group of the same name is left as it is, and no event
            // is raised.
            if (currentGroup != null && Helpers.Compare(currentGroup.GroupName, visualization.GroupName, true)==0)
            {
                return;
            }
            try
            {
                // When a group with the new name exists, the visualization moves there, and its
                // old group is deleted if that leaves it empty.
                VisualizationGroup group = SearchGroup(visualization.GroupName);
                if (group != null)
                {
                    visualization.Group = group;
                    group.AddVisualization(visualization);
                    if (currentGroup != null)
                    {
                        currentGroup.RemoveVisualization(visualization);
                        if (currentGroup.Count == 0)
                        {
                            visualizationGroups.Remove(currentGroup);
                        }
                    }
                    return;
                }
                // si el grupo no existe y el grupo actual contiene sólo la vista en cuestión, entonces se modifica sólo el grupo
                if (currentGroup != null && currentGroup.Count == 1)
                {
                    // The sole member of a group renames the group in place instead of creating a
                    // new one.
                    currentGroup.GroupName = visualization.GroupName;
                    return;
                }
                // Otherwise a new group is created around the visualization, at the extension it
                // shows (the zoom reads the selected view's extension), when its old group has one.
                group = new VisualizationGroup(visualization);
                visualization.Group = group;
                visualizationGroups.Add(group);
                if (currentGroup != null && currentGroup.CurrentExtension != null)
                    group.CurrentExtension = currentGroup.CurrentExtension;
                if (currentGroup != null)
                {
                    currentGroup.RemoveVisualization(visualization);
                    // si el grupo queda vacío, se elimina
                    if (currentGroup.Count == 0)
                    {
                        visualizationGroups.Remove(currentGroup);
                    }
                }
            }
            finally
            {
                // Raised for every outcome inside the try, including the early returns.
                VisualizationGroupChanged(this, new VisualizationEventArgs(visualization));
            }
        }

        /// <summary>
        /// Busca un grupo en el documento
        /// </summary>
        /// <param name="name">el nombre del grupo</param>
        /// <returns>La instancia de <c>VisualizationGroup</c> si se encuentra, en caso contrario <c>null</c></returns>
        internal VisualizationGroup SearchGroup(string name)
        {
            return visualizationGroups.FirstOrDefault(g => Helpers.Compare(name, g.GroupName, true) == 0);
        }

        /// <summary>
        /// Busca una capa vectorial en la lista de capas vectoriales
        /// </summary>
        /// <param name="providerID">el identificador del proveedor</param>
        /// <param name="name">el nombre de la capa</param>
        /// <returns>la capa vectorial encontrada en la lista de capas vectoriales</returns>
        internal VectorLayer SearchVectorLayer(int providerID, string name)
        {
            return VectorLayers.FirstOrDefault(layer =>
                              layer.Provider.ID == providerID &&
                              Helpers.Compare(layer.LayerName, name, true) == 0);
        }

        /// <summary>
        /// Busca una capa vectorial en la lista de capas vectoriales
        /// </summary>
        /// <param name="name">el nombre de la capa</param>
        /// <returns>la capa vectorial encontrada en la lista de capas vectoriales</returns>
        public VectorLayer SearchVectorLayer(string name)
        {
            return VectorLayers.FirstOrDefault(layer => Helpers.Compare(layer.LayerName, name, true) == 0);
        }
        /// <summary>
        /// Busca una capa raster en la lista de capas raster
        /// </summary>
        /// <param name="providerID">el identificador del proveedor</param>
        /// <param name="name">el nombre de la capa</param>
        /// <returns>la capa raster encontrada en la lista de capas raster</returns>
        internal RasterLayer SearchRasterLayer(int providerID, string name)
        {
            return RasterLayers.FirstOrDefault(layer =>
                              layer.Provider.ID == providerID &&
                              Helpers.Compare(layer.LayerName, name, true) == 0);
        }

        /// <summary>
        /// Busca una capa raster en la lista de capas raster
        /// </summary>
        /// <param name="name">el nombre de la capa</param>
        /// <returns>la capa raster encontrada en la lista de capas raster</returns>
        public RasterLayer SearchRasterLayer(string name)
        {
            return RasterLayers.FirstOrDefault(layer => Helpers.Compare(layer.LayerName, name, true) == 0);
        }

        /// <summary>
        /// Busca todas las capas raster en la lista de capas raster
        /// </summary>
        /// <param name="name">el nombre de la capa</param>
        /// <returns>las capas raster encontradas en la lista de capas raster</returns>
        public RasterLayer[] SearchAllRasterLayer(string name)
        {
            return RasterLayers.Where(layer => Helpers.Compare(layer.LayerName, name, true) == 0).ToArray();
        }

        /// <summary>
        /// Busca una tabla en el documento
        /// </summary>
        /// <param name="name">el nombre de la tabla a buscar</param>
        /// <param name="provider">el proveedor que se busca</param>
        /// <returns>la tabla encotrada, caso contrario <c>null</c></returns>
        public TableLayer SearchTableLayer(string name, IVectorProvider provider = null)
        {
            // A null provider matches tables from any provider.
            return TableLayers.FirstOrDefault(t => (provider == null || t.Provider == provider) && Helpers.Compare(t.Name, name, true) == 0);
        }
        /// <summary>
        /// Busca un proveedor vectorial que tenga la tabla de nombre <paramref name="name"/>.
        /// El método toma el primer proveedor que encuentre.
        /// </summary>
        /// <param name="name">el nombre de la tabla</param>
        /// <returns>el proveedor vectorial que tenga al menos 
        /// una tabla con el nombre ser buscado, caso contrario <c>null</c></returns>
        public IVectorProvider SearchTableProvider(string name)
        {
			// Returns the first provider listing a matching table name, in VectorProviders order.
			return VectorProviders.FirstOrDefault(provider => provider.Tables != null && 
				provider.Tables.Any(table => Helpers.Compare(name, table, true) == 0));
        }

        /// <summary>
        /// Obtiene los metadatos de una tabla
        /// </summary>
        /// <param name="name">el nombre de la tabla</param>
        /// <returns>los metadatos, si la tabla existe, caso contrario <c>null</c></returns>
        public LayerMetadata GetTableMetadata(string name)
        {
            var provider = SearchTableProvider(name);
            if (provider == null)
            {
                return null;
            }
            return provider.GetMetadata(name);
        }

        /// <summary>
        /// Obtiene los metadatos de la capa o tabla seleccionada
        /// Establecida para trabajar con la capa de respaldo
        /// </summary>
        /// <param name="name">  el nombre de la capa o tabla</param>
        /// <returns>los metadatos, si la tabla existe, en caso contrario null</returns>
        public LayerMetadata GetLayerOrTableMetadata(string name)
        {
            // A vector layer with the name takes precedence over a table with the same name.
            VectorLayer layer = SearchVectorLayer(name);
            if (layer == null)
            {
                return GetTableMetadata(name);
            }
            return layer.Metadata;
        }

        #region Undo/Redo
        /// <summary>
        /// Edit-step calls reach only providers that implement IEditStepCapable. Other providers
        /// are skipped.
        /// </summary>
        public void NewEditStep(int editStepID)
        {
            foreach (var provider in VectorProviders.OfType<IEditStepCapable>())
            {
                provider.NewEditStep(editStepID);
            }
        }
        public void CommitEditStep(EditStepChanges changes)
        {
            foreach (var provider in VectorProviders.OfType<IEditStepCapable>())
            {
                provider.CommitEditStep(changes);
            }
        }
        public void CancelEditStep()
        {
            foreach (var provider in VectorProviders.OfType<IEditStepCapable>())
            {
                provider.CancelEditStep();
            }
        }
        public void Undo(int editStepID, EditStepChanges changes)
        {
            foreach (var provider in VectorProviders.OfType<IEditStepCapable>())
            {
                provider.Undo(editStepID, changes);
            }
            // Caches and selections are cleared after undo, redo or step reset, because the data
            // may have changed under them.
            ClearCaches();
        }
        public void Redo(int editStepID, EditStepChanges changes)
        {
            foreach (var provider in VectorProviders.OfType<IEditStepCapable>())
            {
                provider.Redo(editStepID, changes);
            }
            ClearCaches();
        }
        public void ClearAllEditSteps()
        {
            foreach (var provider in VectorProviders.OfType<IEditStepCapable>())
            {
                provider.ClearAllEditSteps();
            }
            ClearCaches();
        }
        public void InitializeEditSteps()
        {
            foreach (var provider in VectorProviders.OfType<IEditStepCapable>())
            {
                provider.InitializeEditSteps();
            }
            ClearCaches();
        }
        #endregion

        /// <summary>
        /// Limpia la cache de las capas
        /// </summary>
        public void ClearCaches()
        {
            // Clearing caches also empties each vector layer's geometry and sub-geometry
            // selections.
            VectorLayers.ForEach(delegate(VectorLayer layer)
            {
                layer.Selection.Clear();
                layer.SelectionSubGeometries.Clear();
                layer.ClearCache();
            });
            RasterLayers.ForEach(delegate(RasterLayer layer)
            {
                layer.ClearCache();
            });
        }

        #region Manejo de las fuentes de datos
        /// <summary>
        /// Busca una fuente de datos
        /// </summary>
        /// <param name="file">el fichero a buscar</param>
        /// <returns>la fuente de datos si se encuentra, en caso contrario <c>null</c></returns>
        public DataSourceSettings FindDataSource(string file)
        {
            // Data sources are stored relative to the project file when possible, so lookups
            // convert the path the same way first.
            file = ConvertFileToRelative(file);
            var index = IndexOfDataSource(file);
            if (index != -1)
            {
                return settings.DataSources[index];
            }
            return null;
        }

        /// <summary>
        /// Añade una fuente de datos
        /// </summary>
        /// <param name="file">el nombre del fichero de datos</param>
        /// <param name="enabled">indica si está habilitado</param>
        public void AddDataSource(string file, bool enabled = true)
        {
            file = ConvertFileToRelative(file);
            // Adding a file already present is ignored, and its Enabled value stays as it was.
            if (IndexOfDataSource(file) != -1)
            {
                return;
            }
            settings.DataSources.Add(new DataSourceSettings {FileName = file, Enabled = enabled});
        }

        /// <summary>
        /// Habilita o no el uso del fichero como fuente de datos
        /// </summary>
        /// <param name="file">el nombre de la fuente de datos</param>
        /// <param name="enabled">indica si está habilitado</param>
        public void EnableDataSource(string file, bool enabled)
        {
            var dataSource = FindDataSource(file);
            if (dataSource != null)
            {
                dataSource.Enabled = enabled;
            }
        }
        
        /// <summary>
        /// Elimina una fuente de datos
        /// </summary>
        /// <param name="file">el nombre del fichero a eliminar</param>
        public bool RemoveDataSource(string file)
        {
            file = ConvertFileToRelative(file);
            var index = IndexOfDataSource(file);
            if (index == -1)
            {
                return false;
            }
            settings.DataSources.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Busca el índice de la fuente de datos
        /// </summary>
        /// <returns>el índice de la fuente de datos</returns>
        private int IndexOfDataSource(string file)
        {
            for (int index=0; index < settings.DataSources.Count; index++)
            {
                if (Helpers.Compare(file, settings.DataSources[index].FileName, true) == 0)
                {
                    return index;
                }
            }
            return -1;
        }
        #endregion

        #region Convertir paths
        /// <summary>
        /// Método que convierte una ruta en relativa
        /// </summary>
        public string ConvertFileToRelative(string name)
        {
            // Only rooted paths are converted, and only when a project file name is set. Anything
            // else is returned unchanged.
            if (string.IsNullOrEmpty(ProjectFileName) || string.IsNullOrEmpty(name) || !Path.IsPathRooted(name))
            {
                return name;
            }
            return Helpers.RelativePath(Path.GetDirectoryName(ProjectFileName), name);
        }

        /// <summary>
        /// Covierte una ruta relativa a absoluta
        /// </summary>
        public string ConvertFileToAbsolute(string name)
        {
            // Without a project file name, or for an empty name, the input is returned as it is.
            if (string.IsNullOrEmpty(ProjectFileName) || string.IsNullOrEmpty(name))
            {
                return name;
            }
            return Helpers.GetAbsolutePaths(ProjectFileName, new[]{name})[0];
        }
        #endregion

        #region Guardar todas las capas modificadas
        public bool AnyLayerIsModified()
        {
            return VectorLayers.Any(LayerIsModified);
        }

        public void SaveAllLayers()
        {
            // The modified-layer filter may run in parallel, but the foreach body still calls Save
            // one layer at a time on this thread.
            var layers = VectorLayers.Where(LayerIsModified).AsParallel();
            foreach (var layer in layers)
            {
                layer.Save();
            }
        }

        private static bool LayerIsModified(VectorLayer layer)
        {
            // Layers without metadata or with read-only metadata never count as modified.
            return layer.Metadata != null && !layer.Metadata.ReadOnly && layer.IsModified();
        }
        #endregion

        #region LoadSettings
        /// <summary>
        /// The short overload always clears the existing document first.
        /// </summary>
        public void LoadSettings(string fileName, DocumentSettings documentSettings, DocumentAmbientSettings ambientSettings, bool readOnly = false)
        {
            LoadSettings(fileName, documentSettings, ambientSettings, true, readOnly);
        }

        /// <summary>
        /// Carga la configuración del documento
        /// </summary>
        /// <param name="fileName">el nombre del archvo</param>
        /// <param name="docSettings">configuración del documento</param>
        /// <param name="ambientSettings">La configuración ambiental</param>
        /// <param name="clearContent">indica si se quiere limpiar el contenido de los documentos anteriores.</param>
        /// <param name="readOnly">indica si se abre como solo lectura</param>
        public void LoadSettings(string fileName, DocumentSettings docSettings, DocumentAmbientSettings ambientSettings, bool clearContent, bool readOnly)
        {
            // LoadingSettings makes CheckNotLoadingProject reject saves and loads while this runs.
            // The finally block clears it even on failure.
            LoadingSettings = true;
            try
            {
                if (clearContent)
                {
                    ClearDocument();
                }
                // Set directly, so no SRIDChanged event is raised and caches are not cleared.
                settings.SRID = docSettings.SRID;
                // Data sources are appended, so without clearContent they add to the existing
                // list.
                settings.DataSources.AddRange(docSettings.DataSources);

                // Preferences load before providers, so ReadOnly and the selected layer name are
                // known while layers are built.
                LoadProjectPreferences(fileName, docSettings, readOnly);
                LoadVectorProviders(fileName, docSettings);
                LoadRasterProviders(docSettings);
                // Visualizations are built after every provider, so their layer references can be
                // resolved.
                LoadVisualizations(docSettings, ambientSettings);
                // Topology rules are adjusted last because they can refer to any other loaded
                // layer.
                VectorLayers.ForEach(layer => layer.AdjustTopologyRules());
            }
            finally
            {
                LoadingSettings = false;
            }
        }
        #endregion

        /// <summary>
        /// Carga la capa de respaldo desde la configuración
        /// </summary>
        /// <param name="bps">la configuración de la capa</param>
		public void LoadBackupLayer(BackupProviderSettings bps)
		{
            // Nothing changes when the backup layer stays the same. It is rebuilt only when the
            // provider ID, the first layer's internal name, ExcludeNullGeometries or IdColumn
            // differ. Passing null drops it.
            var hadBackupLayer = BackupLayer != null;
            var hasBackupLayer = bps != null;
            if (hadBackupLayer)
            {                
                if (bps == null)
                {
                    BackupLayer = null;
                }
                else if (bps.ID != BackupLayer.Provider.ID ||
                         bps.VectorLayers[0].InternalName != BackupLayer.InternalName || 
						 bps.ExcludeNullGeometries != BackupLayer.ExcludeNullGeometries ||
						 bps.IdColumn != BackupLayer.IdColumn)
                {
                    // The old backup provider is taken out of VectorProviders before the new one
                    // is opened.
                    VectorProviders.Remove(BackupLayer.Provider);
                    LoadBackupProviderSettings(bps);
                }
            }
            else if (hasBackupLayer)
            {
                LoadBackupProviderSettings(bps);
            }
		}
        private void LoadBackupProviderSettings(BackupProviderSettings bps)
        {
            Logger.Log("Cargando la capa de respaldo en {0}...", bps.Name);
            IVectorProvider provider = CreateVectorProvider(bps.Name);
            // OpenProvider adds the provider to VectorProviders only if it opens. If it fails,
            // BackupLayer keeps its previous value.
            if (OpenProvider(ProjectFileName, provider, bps))
            {
                // Only the first layer in the backup settings is used. The layer is created
                // without entering VectorLayers and without raising VectorLayerAdded.
                var vectorLayerSettings = bps.VectorLayers.First();
                var vectorLayer = CreateVectorLayer(provider, vectorLayerSettings, false);
                BackupLayer = new BackupLayer(vectorLayer, bps.IdColumn, bps.ExcludeNullGeometries);
                Logger.Log("Cargada la capa de respaldo {0}...", BackupLayer.LayerName);
            }
        }

		/// <summary>
		/// Carga la configuración del documento
		/// </summary>
		/// <param name="fileName">el nombre del archvo</param>
		/// <param name="docSettings">configuración del documento</param>
		/// <param name="readOnly">indica si se abre como solo lectura</param>
		private void LoadProjectPreferences(string fileName, DocumentSettings docSettings, bool readOnly = false)
		{
			// The persisted project settings overwrite the matching preference values.
			ProjectSettings projectSettings = docSettings.ProjectSettings;
			ProjectPreferences.GenerateShapefile = projectSettings.GenerateShapefile;
			ProjectPreferences.SelectedPrintingTemplate = projectSettings.SelectedPrintingTemplate;
			ProjectPreferences.SelectedVectorLayer = projectSettings.SelectedVectorLayer;
			if (!String.IsNullOrEmpty(fileName))
			{
				ProjectPreferences.Path = fileName;
				ProjectPreferences.CreationDate = File.GetCreationTime(fileName);
				ProjectPreferences.ModificationDate = File.GetLastWriteTime(fileName);
				FileAttributes attributes = File.GetAttributes(fileName);
				// A read-only file attribute forces read-only mode. It can only add the flag,
				// never clear a requested one.
				readOnly |= attributes.HasFlag(FileAttributes.ReadOnly);
			}
			ProjectPreferences.ReadOnly = readOnly;
		}

		/// <summary>
		/// Carga la configuración de los proveedores vectoriales
		/// </summary>
		/// <param name="fileName">el nombre del fichero de carga</param>
		/// <param name="documentSettings">la configuración del documento</param>
        private void LoadVectorProviders(string fileName, DocumentSettings documentSettings)
        {
            foreach (var providerSettings in documentSettings.VectorProviders)
            {
                IVectorProvider provider = CreateVectorProvider(providerSettings.Name);
                using (notification.Begin(MSG_Opening + " " + provider.DisplayName))
                {
                    NotifyLoadingVectorProvider(provider);
                    try
                    {
                        // When the provider fails to open, its layers and tables are skipped, but
                        // the finally block still raises LoadedVectorProvider.
                        if (!OpenProvider(fileName, provider, providerSettings))
                        {
                            continue;
                        }
                        foreach (var layerSettings in providerSettings.VectorLayers)
                        {
                            var vectorLayer = CreateVectorLayer(provider, layerSettings);
                            Logger.Log(LoggerLevel.Info, MSG_VectorLayerCreated + " " + vectorLayer);
                        }
                        foreach (var tableSettings in providerSettings.TableLayers)
                        {
                            var tableLayer = CreateTableLayer(provider, tableSettings);
                            if (tableLayer != null)
                            {
                                Logger.Log(LoggerLevel.Info, MSG_TableLayerCreated + " " + tableLayer);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one provider is logged and the remaining providers still
                        // load.
                        ExceptionHandler.LogException(ex);                        
                    }
                    finally
                    {
                        NotifyLoadedVectorProvider(provider);
                    }
                }
            }
        }

        /// <summary>
        /// Abre el proveedor vectorial
        /// </summary>
        /// <param name="fileName">el nombre del archivo de carga</param>
        /// <param name="provider">el proveedor</param>
        /// <param name="providerSettings">la configuración de la capa</param>
        /// <returns><c>true</c> si se pudo abrir el proveedor, en caso contrario <c>false</c></returns>
        private bool OpenProvider(string fileName, IVectorProvider provider, VectorProviderSettings providerSettings)
        {
            // Settings and ID are applied before Open so the provider opens with its persisted
            // configuration. The provider joins VectorProviders only when Open returns true.
            provider.LoadSettings(fileName, providerSettings.Properties);
            provider.ID = providerSettings.ID;
            if (globalID < provider.ID)
            {
                globalID = provider.ID;
            }
            bool result = provider.Open();
            if (result)
            {
                AddVectorProvider(provider);
                return result;
            }
            string message = MSG_CantOpenVectorProvider + " " + provider.DisplayName;
            Logger.Log(LoggerLevel.Warning, message);
            return result;
        }

        /// <summary>
        /// Carga la configuración de los proveedores raster
        /// </summary>
		/// <param name="documentSettings">La configuración del documento</param>
        private void LoadRasterProviders(DocumentSettings documentSettings)
        {
            foreach (var providerSettings in documentSettings.RasterProviders)
            {
                IRasterProvider provider = CreateRasterProvider(providerSettings.Name);
                using (notification.Begin(MSG_Opening + " " + provider.Name))
                {
					try
					{
                        provider.LoadSettings(providerSettings.Properties);
                        provider.ID = providerSettings.ID;
                        if (globalID < provider.ID)
                        {
                            globalID = provider.ID;
                        }
                        // Raster providers are added without an explicit open step, unlike vector
                        // providers.
                        RasterProviders.Add(provider);
                        NotifyRasterProviderAdded(provider);
                        foreach (var layerSettings in providerSettings.RasterLayers)
                        {
                            var rasterLayer = CreateRasterLayer(provider, layerSettings.LayerName, layerSettings.DisplayName, layerSettings.PriorityLevel);
                            Logger.Log(LoggerLevel.Info, MSG_RasterLayerCreated + " " + rasterLayer);
                        }
					}
					catch (Exception ex)
					{
						ExceptionHandler.LogException(ex);
					}
                }
            }
        }

        /// <summary>
        /// Crea las visualizaciones
        /// </summary>
        /// <param name="docSettings">la configuración del documento</param>
        private void LoadVisualizations(DocumentSettings docSettings, DocumentAmbientSettings ambientSettings)
        {
            foreach (var visualizationSettings in docSettings.Visualizations)
            {
                var visualizationAmbientSettings = SearchVisualization(ambientSettings, visualizationSettings.Name);
				CreateVisualization(visualizationSettings, visualizationAmbientSettings);
            }
			// Each group takes its extent from the ambient settings of its first visualization.
			// Empty groups are skipped.
			foreach (var group in visualizationGroups)
			{
				if (group.Visualizations.Count == 0)
				{
					continue;
				}
				var visualization = group.Visualizations[0];
                VisualizationAmbientSettings visualizationAmbientSettings = SearchVisualization(ambientSettings, visualization.Name);
				if (visualizationAmbientSettings != null)
				{
					BoxEntity extension = visualizationAmbientSettings.GetExtension();
					// An extent with zero or negative width or height is ignored and the group
					// keeps its current one.
					if (extension.Width > 0 && extension.Height > 0)
					{
						group.CurrentExtension = extension;
					}
				}
			}
            // The first visualization is selected only when nothing is selected yet.
            if (Visualizations.Count > 0 && selectedVisualization == null)
            {
                SelectedVisualization = Visualizations[0];
            }
        }

        /// <summary>
        /// Busca la configuración ambiental de una visualización
        /// </summary>
        /// <param name="ambientSettings">la configuración ambiental</param>
        /// <param name="name">el nombre de la visualización a buscar</param>
        /// <returns><c>VisualizationAmbientSettings</c> si se encontró la configuración ambiental de la visualización, en caso contrario <c>null</c></returns>
        private static VisualizationAmbientSettings SearchVisualization(DocumentAmbientSettings ambientSettings, string name)
        {
            // Without ambient settings no visualization gets a layout or extent from them.
            if (ambientSettings == null)
            {
                return null;
            }
			foreach (var vas in ambientSettings.Visualizations)
            {
                // Visualization names are matched ignoring case under the current culture. The
                // first match wins.
                if (String.Compare(name, vas.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return vas;
                }
            }
            return null;
        }

        #region Eventos
        /// <summary>
        /// Se desata cuando se comienza a cargar la lista de capas de un proveedor vectorial
        /// </summary>
        /// <param name="provider">el proveedor que se está cargando</param>
        public void NotifyLoadingVectorProvider(IVectorProvider provider)
        {
            LoadingVectorProvider(this, new VectorProviderEventArgs(provider));
        }

        /// <summary>
        /// Evento disparado cuando se añade un proveedor
        /// </summary>
        private void NotifyVectorProviderAdded(IVectorProvider provider)
        {
            VectorProviderAdded(this, new VectorProviderEventArgs(provider));
        }

        /// <summary>
        /// Se desata cuando termina de cargar el proveedor vectorial
        /// </summary>
        /// <param name="provider">el proveedor que se cargó</param>
        public void NotifyLoadedVectorProvider(IVectorProvider provider)
        {
            LoadedVectorProvider(this, new VectorProviderEventArgs(provider));
        }

        /// <summary>
        /// Evento disparado cuando se añade un proveedor
        /// </summary>
        private void NotifyRasterProviderAdded(IRasterProvider provider)
        {
            RasterProviderAdded(this, new RasterProviderEventArgs(provider));
        }

        /// <summary>
        /// Notifica que la capa vectorial seleccionada cambió
        /// </summary>
        public void NotifySelectedVectorLayerChanged()
        {
            SelectedVectorLayerChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notifica que la capa raster seleccionada cambió
        /// </summary>
        private void NotifySelectedRasterLayerChanged()
        {
            SelectedRasterLayerChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notificar la limpieza del documento
        /// </summary>
        private void NotifyClearDocument()
        {
            ClearDocumentEvent(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Notifca que la capa guía ha cambiado
        /// </summary>
        private void NotifyGuideLayerChanged()
        {
            GuideLayerChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notificar que la tabla seleccionada cambió
        /// </summary>
        private void NotifySelectedTableChanged()
        {
            SelectedTableChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notifica que la vista seleccionada cambió
        /// </summary>
        private void NotifySelectedVisualizationChanged()
        {
            SelectedVisualizationChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notifica que los metadatos de una capa han cambiado
        /// </summary>
        /// <param name="layer">la capa a la que se le cambiaron los metadatos</param>
        internal void NotifyVectorLayerMetadataChanged(VectorLayer layer)
        {
            VectorLayerMetadataChanged(this, new VectorLayerEventArgs(layer));
        }

        /// <summary>
        /// Notificar que se cambió el nombre de la capa
        /// </summary>
        /// <param name="layer">la capa que se renombró</param>
        internal void NotifyVectorLayerRenamed(VectorLayer layer)
        {
            // Visual layer names are updated before VectorLayerNameChanged, so handlers read the
            // new names.
            foreach (var visualization in Visualizations)
            {
                AdjustLayerNameChanged(visualization.VectorLayers, layer);
            }
            VectorLayerNameChanged(this, new VectorLayerEventArgs(layer));
        }

        /// <summary>
        /// Notifica que la capa padre ha cambiado
        /// </summary>
        internal void NotifyParentLayerChanged(VectorLayer layer)
        {
            ParentLayerChanged(this, new VectorLayerEventArgs(layer));
        }

        /// <summary>
        /// Notifica que la fecha de una capa se cambió
        /// </summary>
        /// <param name="layer">la capa a la que se le cambio la fecha</param>
        internal void NotifyVectorLayerDateChanged(VectorLayer layer)
        {
            VectorLayerDateChanged(this, new VectorLayerEventArgs(layer));
        }

        /// <summary>
        /// Notifica que la selección de geometrías en una capa ha cambiado
        /// </summary>
        /// <param name="selection">la selección que ha cambiado</param>
        internal void NotifySelectionChanged(Selection selection)
        {
            SelectionChanged(this, new SelectionEventArgs(selection));
        }

        /// <summary>
        /// Notifica que la selección de subgeometrías en una capa ha cambiado
        /// </summary>
        /// <param name="selection">la selección que ha cambiado</param>
        internal void NotifySelectionChanged(SelectionSubGeometries selection)
        {
            SelectionSubGeometriesChanged(this, new SelectionSubGeometriesEventArgs(selection));
        }

        /// <summary>
        /// Notifica que la vista fue añadida
        /// </summary>
        /// <param name="visualization">la vista añadida</param>
        private void NotifyVisualizationAdded(Visualization visualization)
        {
            VisualizationAdded(this, new VisualizationEventArgs(visualization));
        }

        /// <summary>
        /// Notifica que la vista fue eliminada
        /// </summary>
        /// <param name="visualization">la vista eliminada</param>
        private void NotifyVisualizationRemoved(Visualization visualization)
        {
            VisualizationRemoved(this, new VisualizationEventArgs(visualization));
        }

        /// <summary>
        ////// Notifica que la vista empezó a cargar su configuración
        /// </summary>
        /// <param name="visualization">la vista</param>
        internal void NotifyVisualizationLoadingSettings(Visualization visualization)
        {
            // The flag stays true until NotifyVisualizationLoadedSettings runs.
            LoadingVisualizationSettings = true;
            VisualizationLoadingSettings(this, new VisualizationEventArgs(visualization));
        }

        /// <summary>
        ////// Notifica que la vista terminó de cargar su configuración
        /// </summary>
        /// <param name="visualization">la vista</param>
        internal void NotifyVisualizationLoadedSettings(Visualization visualization)
        {
            LoadingVisualizationSettings = false;
            VisualizationLoadedSettings(this, new VisualizationEventArgs(visualization));
        }

        /// <summary>
        ////// Notifica que la vista cambio de nombre
        /// </summary>
        /// <param name="visualization">la vista</param>
        internal void NotifyVisualizationNameChanged(Visualization visualization)
        {
            VisualizationNameChanged(this, new VisualizationEventArgs(visualization));
        }

        /// <summary>
		/// Notifica que el nombre del grupo de la vista cambió
        /// </summary>
        /// <param name="visualization">la vista que cambió</param>
        internal void NotifyVisualizationGroupChanged(Visualization visualization)
        {
            AssignGroup(visualization);
        }

        /// <summary>
        /// Notifica que se va a pintar la visualización
        /// </summary>
        /// <param name="e"></param>
        internal void NotifyVisualizationBeginPaint(LayerPainterEventArgs e)
        {
            VisualizationBeginPaint(this, e);
        }

        /// <summary>
        /// Notifica que se pinto la visualización
        /// </summary>
        /// <param name="e"></param>
        internal void NotifyVisualizationEndPaint(LayerPainterEventArgs e)
        {
            VisualizationEndPaint(this, e);
        }

        /// <summary>
        /// Notifica que una capa fue añadida
        /// </summary>
        /// <param name="element">el elemento añadido</param>
        internal void NotifyVisualizationLayerAdded(VisualElement element)
        {
            VisualizationLayerAdded(this, new VisualElementEventArgs(element));
        }

        /// <summary>
        /// Notifica que una capa fue eliminada
        /// </summary>
        /// <param name="element">el elemento eliminado</param>
        internal void NotifyVisualizationLayerRemoved(VisualElement element)
        {
            VisualizationLayerRemoved(this, new VisualElementEventArgs(element));
        }

        /// <summary>
        /// Notifica que el orden de las capas en la visualización cambió
        /// </summary>
        /// <param name="visualization">la visualización en la que ocurrió el evento</param>
        internal void NotifyVisualizationLayerLayoutChanged(Visualization visualization)
        {
            VisualizationLayerLayoutChanged(this, new VisualizationEventArgs(visualization));
        }
        
        /// <summary>
        /// Notifica que la posición en la visualización cambió
        /// </summary>
        /// <param name="visualization">la visualización en la que ocurrió el evento</param>
        /// <param name="position">la posición</param>
        public void NotifyVisualizationPositionChanged(Visualization visualization, DoublePoint position)
        {
            VisualizationPositionChanged(this, new VisualizationPositionChangedEventArgs(visualization, position));
        }

        /// <summary>
        /// Notifca que la extensión está cambiando
        /// </summary>
        /// <param name="visualization">la visualización a la que se le cambio la extensión</param>
        /// <param name="extension">la extensión</param>
        internal void NotifyVisualizationExtensionChanging(Visualization visualization, BoxEntity extension)
        {
            VisualizationExtensionChanging(this, new VisualizationExtensionChangeEventArgs(visualization, extension));
        }

        /// <summary>
        /// Notifica que se cambió la extensión
        /// </summary>
        /// <param name="visualization">la visualización a la que se le cambio la extensión</param>
        /// <param name="extension">la extensión</param>
        internal void NotifyVisualizationExtensionChanged(Visualization visualization, BoxEntity extension)
        {
            VisualizationExtensionChanged(this, new VisualizationExtensionChangeEventArgs(visualization, extension));
        }
        
        /// <summary>
        /// Notifica que se cambió el estado de habilitación de la capa
        /// </summary>
        /// <param name="element">la capa en la que ocurrió el evento</param>
        internal void NotifyVisualizationLayerEnabledChanged(VisualElement element)
        {
            VisualizationLayerEnabledChanged(this, new VisualElementEventArgs(element));
        }

        /// <summary>
        /// Notifica que cambió el progreso del servicio
        /// </summary>
        /// <param name="element">la capa en la que ocurrió el evento</param>
        internal void NotifyVisualizationLayerProgressPercentChanged(VisualElement element)
        {
            VisualizationLayerProgressPercentChanged(this, new VisualElementEventArgs(element));
        }

        /// <summary>
        /// Notifica que se cambió el estado de visibilidad de la capa
        /// </summary>
        /// <param name="element">la capa en la que ocurrió el evento</param>
        internal void NotifyVisualizationLayerVisibleChanged(VisualElement element)
        {
            VisualizationLayerVisibleChanged(this, new VisualElementEventArgs(element));
        }

        /// <summary>
        /// Notifica que el nombre de una capa de una visualización se cambió
        /// </summary>
        /// <param name="element">el elemento</param>
        internal void NotifyVisualizationLayerNameChanged(VisualElement element)
        {
            VisualizationLayerNameChanged(this, new VisualElementEventArgs(element));
        }

        /// <summary>
        /// Notifica que la opacidad de una capa de una visualización se cambió
        /// </summary>
        /// <param name="element">el elemento</param>
        internal void NotifyVisualizationLayerOpacityChanged(VisualElement element)
        {
            VisualizationLayerOpacityChanged(this, new VisualElementEventArgs(element));
        }

        /// <summary>
        /// Notifica que el estado de un elemento en una visualización se cambió. No cambia la posición del elemento.
        /// </summary>
        /// <param name="element">el elemento</param>
        internal void NotifyVisualizationLayerStateChanged(VisualElement element)
        {
            VisualizationLayerStateChanged(this, new VisualElementEventArgs(element));
        }

        /// <summary>
        /// Notifica que la capa actual cambió
        /// </summary>
        /// <param name="visualization">la visualización en la que ocurrió el evento</param>
        internal void NotifyVisualizationSelectedElementChanged(Visualization visualization)
        {
            VisualizationSelectedElementChanged(this, new VisualizationEventArgs(visualization));
        }

        /// <summary>
        /// Notifica que se van a crear geometrías, y devuelve <c>true</c> si se pueden crear
        /// </summary>
        /// <param name="layer">la capa a la que se le notifica</param>
        /// <param name="entities">la lista de geometrías a crear</param>
        public bool NotifyCreatingGeometries(VectorLayer layer, IEnumerable<IGeometryEntity> entities)
        {
            var args = new GeometriesEventArgs(layer, entities);
            CreatingGeometries(this, args);
            // A single handler setting Cancel is enough to stop the creation.
            return !args.Cancel;
        }

        /// <summary>
        /// Notifica que se crearon geometrías en una capa
        /// </summary>
        /// <param name="layer">la capa a la que se le notifica</param>
        /// <param name="entities">la lista de geometrías creadas</param>
        internal void NotifyCreatedGeometries(VectorLayer layer, IEnumerable<IGeometryEntity> entities)
        {
            CreatedGeometries(this, new GeometriesEventArgs(layer, entities));
        }

        /// <summary>
        /// Notifica que se van a eliminar geometrías en una capa, el método devuelve <c>false</c> si el evento fue cancelado y 
        /// no se deben eliminar las geometrías
        /// </summary>
        /// <param name="layer">la capa a la que se le notifica</param>
        /// <param name="entities">la lista de geometrías a eliminar</param>
        public bool NotifyDeletingGeometries(VectorLayer layer, IEnumerable<IGeometryEntity> entities)
        {
            var args = new GeometriesEventArgs(layer, entities);
            DeletingGeometries(this, args);
            return !args.Cancel;
        }

        /// <summary>
        /// Notifica que se eliminaron geometrías de una capa
        /// </summary>
        /// <param name="layer">la capa a la que se le notifica</param>
        /// <param name="entities">la lista de geometrías eliminadas</param>
        internal void NotifyDeletedGeometries(VectorLayer layer, IEnumerable<IGeometryEntity> entities)
        {
            DeletedGeometries(this, new GeometriesEventArgs(layer, entities));
        }

        /// <summary>
        /// Notifica que se van a actualizar geometrías en una capa, el método devuelve <c>false</c> si el evento fue cancelado y 
        /// no se debe actualizar la geometría
        /// </summary>
        /// <param name="layer">la capa a la que se le notifica</param>
        /// <param name="entities">la lista de geometrías a actualizar</param>
        public bool NotifyUpdatingGeometries(VectorLayer layer, IEnumerable<IGeometryEntity> entities)
        {
            var args = new GeometriesEventArgs(layer, entities);
            UpdatingGeometries(this, args);
            return !args.Cancel;
        }

        /// <summary>
        /// Notifica que se actualizaron geometrías en una capa
        /// </summary>
        /// <param name="layer">la capa a la que se le notifica</param>
        /// <param name="entities">la lista de geometrías actualizadas</param>
        internal void NotifyUpdatedGeometries(VectorLayer layer, IEnumerable<IGeometryEntity> entities)
        {
            UpdatedGeometries(this, new GeometriesEventArgs(layer, entities));
        }

        #endregion
    }
}
