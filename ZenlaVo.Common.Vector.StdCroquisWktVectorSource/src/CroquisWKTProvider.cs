using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.GeoDataServices;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.Sources;
using ZenlaVo.Common.Vector.StdVectorService;

namespace ZenlaVo.Common.Vector.StdCroquisWktVectorSource
{
	public class CroquisWKTProvider : IVectorProvider, IEditableVectorProvider, IEditStepCapable
	{
		private static string MSG_SelectXmlFile = "Seleccionar archivo XML";
		private static string MSG_XmlFiles = "Archivos CROQUIS WKT";
		private static string MSG_InvalidUri = "Uri incorrecta";

		private readonly IOpenFileProvider openFileProvider;
		private readonly IDependencyResolver resolver;
		private readonly IGeoTrfFactory geoTrfFactory;
		private readonly ILogger logger;
		private readonly INotification notification;
		private readonly IGeometryLibrary geometryLibrary;
		private readonly IPreferencesManager preferencesManager;
		private readonly VectorProviderInfo providerInfo;

		private static bool registeredSettings;
		private List<LayerMetadata> metadatas;

		private const string SourceClassName = "CroquisWKTVectorSource";

		private StdCroquisWKTVectorSource croquisVectorSource;
		private readonly StdVectorService.StdVectorService VectorService;
		private List<string> settingsPaths;

		static CroquisWKTProvider()
		{
			Helpers.TranslateMessages<CroquisWKTProvider>();
		}

		public CroquisWKTProvider( IOpenFileProvider openFileProvider, IGeoTrfFactory geoTrfFactory,
															 IDependencyResolver resolver, IDependencyContainer container,
															 ILogger logger, INotification notification, IGeometryLibrary geometryLibrary,
															 IPreferencesManager preferencesManager, bool readOnly = false )
		{
			this.openFileProvider = openFileProvider;
			this.resolver = resolver;
			this.geoTrfFactory = geoTrfFactory;
			this.logger = logger;
			this.notification = notification;
			this.geometryLibrary = geometryLibrary;
			this.preferencesManager = preferencesManager;
			this.VectorService = new StdVectorService.StdVectorService(this.resolver, this.geoTrfFactory);
			providerInfo = new VectorProviderInfo
			{
				Name = Name,
				DisplayName = DisplayName,
				HintAllowSelectLayersOnOpen = false,
				ReadOnly = readOnly
			};
			// The settings type is registered in the container once per process; the static flag
			// stays false if registration throws, so the next instance tries again.
			if (!registeredSettings)
			{
				try
				{
					// A failure here is swallowed on purpose, so a registration that already
					// exists does not stop the provider being built.
					container.AddComponent("CroquisWKTProviderSettings", typeof(IProviderSettings), typeof( CroquisWKTProviderSettings ), Lifestyle.Singleton);
					registeredSettings = true;
				}
				catch
				{
				}
			}
		}

		public string Name
		{
			get { return "CroquisWKT"; }
		}

		public string DisplayName
		{
			get { return "Archivos Croquis WKT"; }
		}

		public bool Tiled
		{
			get { return false; }
		}

		public int ID { get; set; }

		public Uri Url { get; set; }

		public string[] Layers
		{
			get { return GetSource().Layers; }
		}

		/// <summary>
		/// Tablas, es decir, capas sin geometría asociada
		/// </summary>
		public string[] Tables
		{
			get { return metadatas.Where(metadata => metadata.EntityType == GeometryType.None).Select(metadata => metadata.LayerName).ToArray(); }
		}

		/// <summary>
		/// Devuelve las propiedades del proveedor
		/// </summary>
		/// <returns></returns>
		public VectorProviderInfo GetProviderInfo()
		{
			return providerInfo;
		}

		/// <summary>
		/// Almacena la informacion referente a los parámetros particulares del proveedor
		/// </summary>
		/// <param name="properties"></param>
		public void StoreSettings( string projectName, VectorProviderProperties properties )
		{
			// Url may hold several files joined by ';', one entry per file, in the same order as
			// the saved paths.
			var listPath = Url.LocalPath.Split( new[] { ';' } ).ToList();
			
			// The paths read by LoadSettings are kept as they were written, so entries using
			// environment variables survive a save; only the first call without loaded settings
			// takes the current Url paths.
			if ( settingsPaths == null )
			{
				settingsPaths = listPath;
			}

			// With no project name the reference folder is empty, and the relative path is then
			// taken against that empty folder.
			string referencePath = string.IsNullOrEmpty( projectName ) ? string.Empty : System.IO.Path.GetDirectoryName( projectName );

			// Zip pairs saved paths with current paths by position; files added to the Url since
			// loading have no saved entry and are paired with their own current path.
			List<string> fixedPath = settingsPaths.Concat( listPath.Skip( settingsPaths.Count ) ).Zip( listPath, ( p, p1 ) =>
			{
				// An entry containing '%' is an unexpanded environment-variable path and is
				// written back unchanged; any other entry is rebuilt from the current path,
				// relative to the project folder.
				if ( p.Contains( "%" ) )
				{
					return p;
				}

				return Helpers.RelativePath( referencePath, p1);
			} ).ToList();

			properties.Settings = new CroquisWKTProviderSettings
			{
				Settings =
				{
					Paths = fixedPath,
					ReadOnly = ReadOnly
				}
			};
		}

		/// <summary>
		/// Configura los parámetros particulares del proveedor
		/// </summary>
		/// <param name="properties"></param>
		public void LoadSettings(string projectName, VectorProviderProperties properties)
		{
			var settings = properties.Settings as CroquisWKTProviderSettings;
			if (settings == null)
				return;

			ReadOnly = settings.Settings.ReadOnly;
			
			settingsPaths = settings.Settings.Paths;
			// Environment variables are expanded before the paths are made absolute against the
			// project, so a path such as "%DATA%\a.xml" resolves before relative handling.
			var expandedEnvVariablesPaths =
					settingsPaths.Select( Environment.ExpandEnvironmentVariables ).ToArray();
			var sPath = Helpers.ListToString( Helpers.GetAbsolutePaths( projectName, expandedEnvVariablesPaths ), ";" );

			// A bad path only logs the error; Url then keeps its previous value, which may be
			// null.
			try
			{
				Url = new Uri(sPath);
			}
			catch( UriFormatException ex )
			{
				ExceptionHandler.LogException( new System.Exception(MSG_InvalidUri + ": " + sPath, ex) );
			}
		}

		/// <summary>
		/// Manipula el evento ConfigureOpen
		/// </summary>
		/// <returns></returns>
		public bool ConfigureOpen()
		{
			string filter = MSG_XmlFiles + " (*.xml)|*.xml";
			var result = openFileProvider.Open( this, MSG_SelectXmlFile, filter, false );
			// The read-only choice made in the file dialog is copied into providerInfo, which
			// GetSource passes to the source when it is first created.
			ReadOnly = openFileProvider.AsReadOnly;
			return result;
		}

		/// <summary>
		/// Abre el proveedor
		/// </summary>
		/// <returns></returns>
		public bool Open()
		{
			var source = GetSource();
			// metadatas is only filled here; Tables, AssignAlias, GetMetadata and every name
			// lookup use it and throw while it is null, so Open must run first.
			metadatas = source.LayerMetadatas.ToList();
			return true;
		}

		/// <summary>
		/// Abre el proveedor asincronamente
		/// </summary>
		/// <param name="userData"></param>
		/// <param name="callback"></param>
		/// <returns></returns>
		public void OpenAsync( object userData, OpenAsyncCallback callback )
		{
			// Open runs synchronously and the callback is always called on the caller's thread
			// with Result true.
			Open();
			var openState = new OpenAsyncState
			{
				UserData = userData,
				Provider = this,
				Result = true
			};
			callback( openState );
		}

		/// <summary>
		/// Cancela la petición
		/// </summary>
		public void CancelRequest()
		{
		}

		/// <summary>
		/// Crea una nuova capa en el proveedor
		/// </summary>
		/// <param name="layerMetadata"></param>
		/// <returns></returns>
		public bool CreateLayer( LayerMetadata layerMetadata )
		{
			return false;
		}

		/// <summary>
		/// Asigna un alias a una capa
		/// </summary>
		/// <param name="internalLayerName"></param>
		/// <param name="alias"></param>
		/// <returns></returns>
		public void AssignAlias( string internalLayerName, string alias )
		{
			// Aliases are matched by internal name and replace the display name, so later calls
			// must use the alias, which GetInternalName maps back.
			var metadata = metadatas.FirstOrDefault( metadata => Helpers.Compare( metadata.InternalName, internalLayerName, true ) == 0 );
			if ( metadata != null )
			{
				metadata.LayerName = alias;
			}
		}

		/// <summary>
		/// Implementa la modofocación de una capa
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="layerMetadata"></param>
		public void ModifyLayer( string layerName, LayerMetadata layerMetadata )
		{
		}

		/// <summary>
		/// Devuelve los metadatos de la capa
		/// </summary>
		/// <param name="layerName"></param>
		/// <returns></returns>
		public LayerMetadata GetMetadata( string layerName )
		{
			return metadatas.FirstOrDefault( metadata => Helpers.Compare( metadata.LayerName, layerName, true ) == 0 );
		}

		/// <summary>
		/// Devuelve las opciones de visualización de atributos de la capa
		/// </summary>
		/// <param name="layerName"></param>
		/// <returns></returns>
		public IList<AttributeVisualizationInfo> GetAttributesVisualization( string layerName )
		{
			return null;
		}

		/// <summary>
		/// Devuelve las URL de los tiles
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="extension"></param>
		/// <param name="srid"></param>
		/// <returns></returns>
		public TileData[] GetUrlTiles( string layerName, DoubleBox extension, int srid )
		{
			return null;
		}

		/// <summary>
		/// Busca datos por tile
		/// </summary>
		/// <param name="tileData"></param>
		/// <param name="userData"></param>
		/// <param name="callback"></param>
		/// <returns></returns>
		public object RequestTile( TileData tileData, object userData, Action<VectorData> callback )
		{
			return null;
		}

		/// <summary>
		/// Sólo proveedor de lectura
		/// </summary>
		public bool ReadOnly
		{
			get { return providerInfo.ReadOnly;}
			private set { providerInfo.ReadOnly = value; }
		}

		/// <summary>
		/// Devuelve el extensión total
		/// </summary>
		public DoubleBox GetTotalExtension( int srid )
		{
			var info = GetGeoDataSourceInfo();
			return VectorService.GetExtension( info, srid, null, null, false );
		}

		/// <summary>
		/// Devuelve la extensión de una capa
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="srid"></param>
		/// <returns></returns>
		public DoubleBox GetExtension( string layerName, int srid )
		{
			return GetExtension( layerName, srid, null, null );
		}

		/// <summary>
		/// Devuelve la extensión de una capa
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="srid"></param>
		/// <param name="criteria"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		public DoubleBox GetExtension( string layerName, int srid, IDictionary<string, string> criteria, DateTime? date )
		{
			var info = GetGeoDataSourceInfo(layerName);
			return VectorService.GetExtension( info, srid, criteria, date, false );
		}


		/// <summary>
		/// Devuelve las geometrias contenidas dentro de una extensión y una capa dada en uns determinada fecha
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="srid"></param>
		/// <param name="extension"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		public IList<IGeometryEntity> GetGeometries( string layerName, int srid, DoubleBox extension, DateTime? date )
		{
            layerName = GetInternalName( layerName );
            var croquis = GetSource().GetCroquisFile(layerName).GetCroquisLayer(layerName);
			// The search box is projected into the store's SRID, not the geometries out of it, so
			// the returned geometries stay in the store's SRID.
			if ( srid != croquis.Store.SRID )
			{
				var extensionProjector = geoTrfFactory.CreateProjector( srid, croquis.Store.SRID, Mallas.ED50Alfanumerica );
				extension = extensionProjector.Trf( extension );
			}
            return croquis.GetGeometries(extension);
		}

        public IList<IGeometryEntity> GetTransformedGeometries( string layerName, int srid, DoubleBox extension, DateTime? date )
		{
            var info = GetGeoDataSourceInfo(layerName);
            return VectorService.GetTransformedData(info, srid, extension, date, false);
		}

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
        {
            var info = GetGeoDataSourceInfo(layerName);
            return VectorService.GetTransformedData(info, srid, criteria, date, false);
        }

		/// <summary>
		/// Devuelve todas las geometrias de una capa indicada a partir de una fecha
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="srid"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		public IList<IGeometryEntity> GetAllGeometries( string layerName, int srid, DateTime? date )
		{
			var geometries = GetAllGeometries( layerName, date );
			// The projector is built from the SRID of the first geometry with a shape, on the
			// assumption that every geometry in the layer shares it.
			var projector = geometries.Where( geo => geo != null && geo.Shape != null ).Take( 1 ).Select( geo => geoTrfFactory.CreateProjector( geo.Shape.SRID, srid, Mallas.ED50Alfanumerica ) ).FirstOrDefault();
			// With no shaped geometry nothing is projected and the list is returned as loaded.
			if ( projector != null )
			{
				StdVectorService.StdVectorService.Transform( geometries, projector, false );
			}

			return geometries;
		}


		/// <summary>
		/// Devuelve todas las geometrias de una capa indicada a partir de una fecha
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		public IList<IGeometryEntity> GetAllGeometries( string layerName, DateTime? date )
		{
			layerName = GetInternalName( layerName );
			return GetSource().GetAllGeometries( layerName );
		}

		/// <summary>
		/// Devuelve una geometria por SEQ y a partir de una fecha
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="geometryId"></param>
		/// <param name="srid"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		public IGeometryEntity GetGeometry( string layerName, long geometryId, int srid, DateTime? date )
		{
			layerName = GetInternalName( layerName );
			var geometry = GetSource().GetGeometry( layerName, geometryId );
			// The entity returned by the source is reprojected in place through ChangeSRID.
			if ( geometry != null && geometry.Shape != null && geometry.Shape.SRID != srid )
			{
				IGeoTrf projector = geoTrfFactory.CreateProjector( geometry.Shape.SRID, srid, Mallas.ED50Alfanumerica );
				geometry.Shape.ChangeSRID( projector );
			}
			return geometry;
		}

		/// <summary>
		/// Solicita datos
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="userData"></param>
		/// <param name="extension"></param>
		/// <param name="srid"></param>
		/// <param name="date"></param>
		/// <param name="callback"></param>
		public void RequestData( string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback )
		{
		}

		/// <summary>
		/// Devuelve los atributos que cumplan un criterio y a partir de una fecha concreta
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="criteria"></param>
		/// <param name="date"></param>
		/// <returns></returns>
		public IList<IGeometryEntity> GetAttributes( string layerName, IDictionary<string, string> criteria, DateTime? date )
		{
			layerName = GetInternalName( layerName );
			return GetSource().GetAttributes( layerName, criteria, date );
		}

		/// <summary>
		/// Actualiza los atributos de una entidad
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="entity"></param>
		public void UpdateAttributes( string layerName, IGeometryEntity entity )
		{
			layerName = GetInternalName( layerName );
			GetSource().UpdateAttributes( layerName, entity );
		}

		/// <summary>
		/// Crea una entidad geométrica
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="newEntity"></param>
		/// <returns></returns>
		public IGeometryEntity CreateGeometry( string layerName, IGeometryEntity newEntity )
		{
			layerName = GetInternalName( layerName );
			return GetSource().CreateGeometry( layerName, newEntity );
		}

		/// <summary>
		/// Actualiza una entidad geométrica
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="entity"></param>
		/// <returns></returns>
		public bool UpdateGeometry( string layerName, IGeometryEntity entity )
		{
			layerName = GetInternalName( layerName );
			return GetSource().UpdateGeometry( layerName, entity );
		}

		/// <summary>
		/// Elimina una entidad geométrica
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="entity"></param>
		/// <returns></returns>
		public bool DeleteGeometry( string layerName, IGeometryEntity entity )
		{
			layerName = GetInternalName( layerName );
			return GetSource().DeleteGeometry( layerName, entity );
		}

		/// <summary>
		/// Indica si la capa ha sido editada
		/// </summary>
		/// <param name="layerName"></param>
		/// <returns></returns>
		public bool LayerModified( string layerName )
		{
			layerName = GetInternalName( layerName );
			return GetSource().LayerModified( layerName );
		}

		/// <summary>
		/// Guarda los cambios
		/// </summary>
		/// <param name="layerName"></param>
		/// <returns></returns>
		public bool Save( string layerName )
		{
			layerName = GetInternalName( layerName );
			var source = GetSource();
			var result = source.Save( layerName );

			// The shapefile is only written after the XML save succeeds and when the project
			// preferences ask for it.
			if ( result && preferencesManager.Preferences.ProjectPreferences.GenerateShapefile )
			{
				// layerName is already internal here, so the metadata is matched by internal name.
				var metadata = metadatas.FirstOrDefault( m => Helpers.Compare( m.InternalName, layerName, true ) == 0 );
				var fullpath = source.GetCroquisFile( layerName ).FilePath;
				source.SaveToShape( metadata, metadata.SRID, fullpath );
			}
			return result;
		}

		/// <summary>
		/// Guarda asincronamente
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="userData"></param>
		public void AsyncSave( string layerName, object userData, Action<VectorData> callback)
		{
		}

		/// <summary>
		/// Guarda con un nombre de fichero
		/// </summary>
		/// <param name="layerName"></param>
		/// <param name="fileName"></param>
		public void SaveAs( string layerName, string fileName )
		{
			layerName = GetInternalName( layerName );
			var source = GetSource();
			source.SaveAs( layerName, fileName );

			if ( preferencesManager.Preferences.ProjectPreferences.GenerateShapefile )
			{
				var metadata = metadatas.FirstOrDefault( m => Helpers.Compare( m.InternalName, layerName, true ) == 0 );
				source.SaveToShape( metadata, metadata.SRID, fileName );
			}
			// After SaveAs the provider points at the new file, but the source created earlier
			// keeps its own SourceUri.
			Url = new Uri( fileName );
		}

		/// <summary>
		/// Descarga el proveedor
		/// </summary>
		public void UnloadProvider()
		{
			GetSource().UnloadProvider();
		}

		/// <summary>
		/// Descarga la capa
		/// </summary>
		/// <param name="layerName"></param>
		public void UnloadLayer( string layerName )
		{
			layerName = GetInternalName( layerName );
			GetSource().UnloadLayer( layerName );
		}

		/// <summary>
		/// Obtiene los ficheros que componen una capa
		/// </summary>
		/// <param name="layerName"></param>
		public string[] GetFiles( string layerName )
		{
			layerName = GetInternalName( layerName );
			return GetSource().GetFiles( layerName );
		}

		/// <summary>
		/// Descarga un fichero eliminándolo de la capa
		/// </summary>
		/// <param name="layerName"></param>
		public void UnloadFile( string layerName, string file )
		{
			layerName = GetInternalName( layerName );
			// The whole layer is unloaded; file is not used.
			GetSource().UnloadLayer( layerName );
		}

		#region IEditStepCapable Members

		public  void NewEditStep( int editStepId )
		{
			GetSource().NewEditStep( editStepId );
		}

		public  void CommitEditStep( EditStepChanges changes )
		{
			GetSource().CommitEditStep( changes );
		}

		public  void CancelEditStep()
		{
			GetSource().CancelEditStep();
		}

		public  void Undo( int editStepId, EditStepChanges changes )
		{
			GetSource().Undo( editStepId, changes );
		}

		public  void Redo( int editStepId, EditStepChanges changes )
		{
			GetSource().Redo( editStepId, changes );
		}

		public  void ClearAllEditSteps()
		{
			GetSource().ClearAllEditSteps();
		}

		public  void InitializeEditSteps()
		{
			GetSource().InitializeEditSteps();
		}

        #endregion

    	public override string ToString()
		{
			return Name;
		}

		#region Private members
		/// <summary>
		/// Obtiene la fuente (StdCroquisWKTVectorSource)
		/// </summary>
		/// <returns></returns>
		private StdCroquisWKTVectorSource GetSource()
		{
			// The source is created lazily once, taking Url and ReadOnly as they are at that
			// moment; later changes to either do not reach it.
			if ( this.croquisVectorSource == null  )
			{
				this.croquisVectorSource = new StdCroquisWKTVectorSource( this.logger, this.notification, this.geoTrfFactory, this.geometryLibrary, this.preferencesManager, ReadOnly )
				{
					SourceUri = Url
				};
			}
			return this.croquisVectorSource;
		}

		/// <summary>
		/// Obtiene un objeto GeoDataSourceInfo para la repository es usada por el servicio
		/// </summary>
		/// <param name="layerName"></param>
		/// <returns></returns>
		private GeoDataSourceInfo GetGeoDataSourceInfo( string layerName = null )
		{
			// An empty layer name gives an empty SourceLayerName, which GetTotalExtension uses for
			// the whole source.
			var layerTableName = HelperString.IsNullOrEmpty(layerName) ? string.Empty : GetInternalName(layerName);
			return new GeoDataSourceInfo
			{
				SourceLayerName = layerTableName,
				ProviderClass = SourceClassName,
				SourceUri = Url,
				DataSource = croquisVectorSource
			};
		}

		/// <summary>
		/// Obtiene el nombre interno del layer a partir de su nombre
		/// </summary>
		/// <param name="layerName"></param>
		/// <returns></returns>
		private string GetInternalName( string layerName )
		{
			// Names are compared ignoring case; a name with no metadata is passed on unchanged and
			// taken as already internal.
			var metadata = metadatas.FirstOrDefault( metadata => Helpers.Compare( metadata.LayerName, layerName, true) == 0 );
			if (metadata != null)
				return metadata.InternalName;

			return layerName;
		}

		#endregion
	}

	/// <summary>
	/// Configuraciones internas del proveedor WKT
	/// </summary>
	public class CroquisWktProviderInnerSettings
	{
		/// <summary>
		/// Rutas
		/// </summary>
		[XmlArrayItem("Path")]
		public List<string> Paths { get; set; }

		/// <summary>
		/// Modo lectura
		/// </summary>
        public bool ReadOnly { get; set; }

		/// <summary>
		/// Constructor empty
		/// </summary>
		public CroquisWktProviderInnerSettings()
		{
			// Paths starts as an empty list so deserialised settings with no Path items never
			// leave it null.
			Paths = new List<string>();
		}
	}

	/// <summary>
	/// Envoltorio de CroquisWktProviderInnerSettings para que se pueda serializar
	/// </summary>
	public class CroquisWKTProviderSettings : ProviderSettings<CroquisWktProviderInnerSettings>
	{
		public CroquisWKTProviderSettings(){}
	}
}
