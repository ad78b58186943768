/*
 * Reads vector layers and attribute tables from a DinaNet data service over WCF, either from a
 * hosting process started locally for a .pcf file or from a remote .svc endpoint. Open picks the
 * mode from Url, creates the channel, then loads layer metadata and links code-list tables to the
 * attributes that use them. Each data call first probes the channel through EnableChannel and
 * reopens it when the probe fails. Results are deserialized with BinaryGeometrySerializer and kept
 * in the process-wide HttpRuntime cache, keyed by layer, column, code and day, which every
 * instance shares. Settings store the .pcf location relative to the project file and restore it as
 * an absolute path.
 */
using System;
using System.Web;
using System.IO;
using System.Diagnostics;
using System.ServiceModel;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.IO;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService;

namespace ZenlaVo.Common.Vector.DinanetWCF
{
	/// <summary>
	/// Provider for DinaNet databases; also implements IPrefetchAttributes so callers can load
	/// attributes for many DN_OID values in one service call.
	/// </summary>
	public class DinanetWCFProvider : IVectorProvider, IPrefetchAttributes
	{
		#region Campos
		private static string MSG_WcfServiceNotInstalled = @"El servicio DinanetWCF.WcfService no está instalado";

		private static string MSG_OpenFileUrlCaption = "Servicio WCF Datos Dinanet";
		private static string MSG_OpenFileUrlDescription = "Servicio WCF de Acceso a Datos Dinanet";
		private static string MSG_OpenFileUrl_UrlDescription = "Instalación en un servidor remoto";
		private static string MSG_OpenFileUrl_FileDescription = "Instalación local";

		/// <summary>
		/// Allowed starts true; OpenPcf refuses to open a .pcf file while it is false.
		/// </summary>
		static DinanetWCFProvider()
		{
			Allowed = true;
			Helpers.TranslateMessages<DinanetWCFProvider>();
		}

		private readonly IOpenFileUrlProvider openFileUrlProvider;
		private readonly IGeoTrfFactory geoTrfFactory;
		private readonly ILogger logger;
		private readonly IPreferencesManager preferencesManager;
		/// <summary>
		/// Null until Open has read the layers, so Layers, Tables, AssignAlias and GetInternalName
		/// need a successful Open first, while GetMetadata returns null before it.
		/// </summary>
		private List<LayerMetadata> layerMetadatas;

		/// <summary>
		/// Hosting process started for local .pcf files; stays null when connecting to a remote
		/// URL.
		/// </summary>
		private Process process;
		private IDinanetDataService dinanetDataService;
		/// <summary>
		/// Random identifier passed to the hosting process and appended to the local endpoint
		/// address, so client and host agree on the same address.
		/// </summary>
		string addressId;

		/// <summary>
		/// Shared counters over every instance; GetFromCache increments them and nothing in this
		/// class reads them.
		/// </summary>
		private static int cacheHits;
		private static int cacheMisses;

		private static string MSG_Not_Allowed = "Se ha deshabilitado el componente de acceso a bases de datos DinaNet";
		public static bool Allowed { get; set; }
		#endregion
		#region IProvider
		public string Name
		{
			get
			{
				return "DinanetWCF";
			}
		}

		public string DisplayName
		{
			get
			{
				return "Bases de datos DinaNet";
			}
		}

		public bool Tiled
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Layers with a geometry type; those with GeometryType.None are listed by Tables instead.
		/// </summary>
		public string[] Layers
		{
			get
			{
				return layerMetadatas
					.Where(layerMetadata => layerMetadata.EntityType != GeometryType.None)
					.Select(layerMetadata => layerMetadata.LayerName)
					.ToArray();
			}
		}

		public string[] Tables
		{
			get
			{
				return layerMetadatas
					.Where(layerMetadata => layerMetadata.EntityType == GeometryType.None)
					.Select(layerMetadata => layerMetadata.LayerName)
					.ToArray();
			}
		}

		public Uri Url { get; set; }

		public int ID { get; set; }

		public VectorProviderInfo GetProviderInfo()
		{
			return new VectorProviderInfo
			{
				Name = "DinanetWCF",
				DisplayName = "Dinanet Wcf Provider",
				Version = "2.1.0",

				HintAllowReselectLayers = true,
				ReadOnly = ReadOnly,
				SupportsTemporality = true,
			};
		}

		public bool ConfigureOpen()
		{
			return openFileUrlProvider.Open(this, MSG_OpenFileUrlCaption, MSG_OpenFileUrlDescription,
				MSG_OpenFileUrl_FileDescription, MSG_OpenFileUrl_UrlDescription, "(*.pcf)|*.pcf");
		}

		/// <summary>
		/// Returns false only when Url is null; any failure while connecting or reading metadata
		/// kills a hosting process started here and rethrows the exception.
		/// </summary>
		public bool Open()
		{
			if (Url == null)
				return false;

			try
			{
				// File URLs start the local host, connect to it and open the .pcf; any other URL
				// is taken as a remote service with its data already open.
				if (Url.IsFile)
				{
					StartWcfHosting();
					OpenPcf(Url.LocalPath);
					ReadLayerMetadatas();
				}
				else
				{
					OpenUrl(Url.AbsoluteUri);
					ReadLayerMetadatas();
				}

				return true;
			}
			catch
			{
				KillWcfHosting();
				throw;
			}
		}

		/// <summary>
		/// Runs Open on the calling thread and invokes the callback with its result; an exception
		/// from Open skips the callback.
		/// </summary>
		public void OpenAsync(object userData, OpenAsyncCallback callback)
		{
			var result = Open();
			callback.Invoke(new OpenAsyncState { UserData = userData, Provider = this, Result = result });
		}

		public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
		{
		}

		public void CancelRequest()
		{
		}

		public LayerMetadata GetMetadata(string layerName)
		{
			if (layerMetadatas == null)
				return null;

			return layerMetadatas.FirstOrDefault(metadata => Helpers.Compare(metadata.LayerName, layerName, true) == 0);
		}

		/// <summary>
		/// Matches on InternalName and renames only the first matching layer; GetInternalName later
		/// maps the alias back for service calls.
		/// </summary>
		public void AssignAlias(string internalLayerName, string alias)
		{
			foreach (var metadata in layerMetadatas)
			{
				if (Helpers.Compare(metadata.InternalName, internalLayerName, true) == 0)
				{
					metadata.LayerName = alias;
					break;
				}
			}
		}

		public void StoreSettings(string projectName, VectorProviderProperties properties)
		{
			var setting = new DinanetWCFProviderSettings();

			var url = Url.AbsoluteUri;
			if (Url.IsFile)
			{
				var path = Url.LocalPath;
				var relativePath = Helpers.RelativePath(projectName, path);
				url = @"file:///" + relativePath;
			}

			setting.Settings.Pcf = url;
			properties.Settings = setting;
		}

		static bool registeredSettings = false;

		public DinanetWCFProvider(IOpenFileUrlProvider openFileUrlProvider, IGeoTrfFactory geoTrfFactory, IDependencyContainer container, ILogger logger, IPreferencesManager preferencesManager)
		{
			this.openFileUrlProvider = openFileUrlProvider;
			this.geoTrfFactory = geoTrfFactory;
			this.logger = logger;
			this.preferencesManager = preferencesManager;
			this.ReadOnly = true;

			// The static flag makes registration happen once per process; if AddComponent throws,
			// the flag stays false and the next instance tries again.
			if (!registeredSettings)
				try
				{
					container.AddComponent("DinanetWCFProviderSettings", typeof(IProviderSettings), typeof(DinanetWCFProviderSettings), Lifestyle.Singleton);
					registeredSettings = true;
				}
				catch (Exception)
				{
				}
		}

		public void LoadSettings(string projectName, VectorProviderProperties properties)
		{
			var setting = (DinanetWCFProviderSettings)properties.Settings;
			if (setting == null)
				return;

			var url = setting.Settings.Pcf;

			if (url.ToLower().StartsWith(@"file:///"))
			{
				var path = url.Substring(8);
				var absolutePath = Helpers.AbsolutePath(projectName, path);
				url = @"file:///" + absolutePath;
			}

			Url = new Uri(url);
		}

		public bool CreateLayer(LayerMetadata layerMetadata)
		{
			return false;
		}

		public void ModifyLayer(string layerName, LayerMetadata layerMetadata)
		{
		}

		/// <summary>
		/// Always the same fixed extension box, transformed to the requested SRID when it differs;
		/// GetExtension(layerName, SRID) returns it for every layer.
		/// </summary>
		public DoubleBox GetTotalExtension(int SRID)
		{
			var box = BoxEntity.SIGPAC_EXTENSION;

			if (box.SRID != SRID)
			{
				var range = GetGeoTrf(box.SRID, SRID).Trf(box);
				box = new BoxEntity(SRID, range);
			}

			return box;
		}

		public DoubleBox GetExtension(string layerName, int SRID)
		{
			return GetTotalExtension(SRID);
		}

		/// <summary>
		/// The criteria must be a Dictionary&lt;string, string&gt; because of the cast; a missing
		/// date means the current moment.
		/// </summary>
		public DoubleBox GetExtension(string layerName, int SRID, IDictionary<string, string> criteria, System.DateTime? date)
		{
			layerName = GetInternalName(layerName);
			if (!date.HasValue)
				date = DateTime.Now;

			EnableChannel();
			var extension = dinanetDataService.GetExtension(layerName,
				(Dictionary<string, string>)criteria, date.Value);

			// The service returns the extension in its own SRID; it is turned into a polygon so
			// the reprojection works on a shape and the bounding box is taken afterwards.
			DoublePolygon polyBox = new DoublePolygon(extension.SRID,
				 new DoubleBox(extension.X1, extension.Y1, extension.X2, extension.Y2));

			if (polyBox.SRID != SRID)
			{
				var gf = GetGeoTrf(polyBox.SRID, SRID);
				polyBox.ChangeSRID(gf);
			}

			return polyBox.Box;
		}

		/// <summary>
		/// Geometries come back in the service's SRID for the UTM zone of the box center, not in
		/// the requested one; GetTransformedGeometries converts them afterwards.
		/// </summary>
		public IList<IGeometryEntity> GetGeometries(string layerName, int SRID, DoubleBox extension, DateTime? date)
		{
			EnableChannel();

			layerName = GetInternalName(layerName);
			if (!date.HasValue)
				date = DateTime.Now;

			var box = new DoubleBox(extension);
			var point = box.Center;
			point.SRID = SRID;
			// The zone of the box center selects the service SRID, so a box spanning two zones is
			// queried in the SRID of the zone holding its center.
			int zone = SridInfo.GetUtmZone(point.SRID, point, geoTrfFactory, true);

			int boxSrid = dinanetDataService.DataSRID(zone);

			// The request box is reprojected into the service SRID via a polygon, and the bounding
			// box of the result is sent.
			if (SRID != boxSrid)
			{
				var polyBox = new DoublePolygon(box) { SRID = SRID };
				var gf = GetGeoTrf(SRID, boxSrid);
				polyBox.ChangeSRID(gf);
				box = polyBox.Box;
			}

			var data = dinanetDataService.GetGeometriesByBox(layerName, box.XMin, box.YMin, box.XMax, box.YMax, date.Value);

			return GetGeometryEntities(layerName, date, data);
		}

		public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int SRID, DoubleBox extension, DateTime? date)
		{
			layerName = GetInternalName(layerName);
			if (!date.HasValue)
				date = DateTime.Now;

			var gs = GetGeometries(layerName, SRID, extension, date.Value);
			// ChangeSrid changes the shapes of the returned entities in place, so the list
			// returned is the same one GetGeometries produced.
			ChangeSrid(gs, SRID);
			return gs;
		}

		public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int SRID, IDictionary<string, string> criteria, DateTime? date)
		{
			layerName = GetInternalName(layerName);
			if (!date.HasValue)
				date = DateTime.Now;

			var gs = GetGeometries(layerName, criteria, date.Value);
			ChangeSrid(gs, SRID);
			return gs;
		}

		public IList<IGeometryEntity> GetAllGeometries(string layerName, int SRID, DateTime? date)
		{
			return null;
		}

		public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
		{
			return null;
		}

		public IGeometryEntity GetGeometry(string layerName, long geometryId, int SRID, DateTime? date)
		{
			return null;
		}

		/// <summary>
		/// A single-criterion query is served from the cache when possible; an entry with no Shape
		/// counts as a remembered empty result and yields an empty list.
		/// </summary>
		public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
		{
			layerName = GetInternalName(layerName);
			if (!date.HasValue)
				date = DateTime.Now;

			if (criteria.Count == 1)
			{
				var kv = criteria.First();
				string key = kv.Key;
				string code = kv.Value;

				var entity = GetFromCache(layerName, key, code, date);
				if (entity != null)
				{
					var res = new List<IGeometryEntity>();
					if (entity.Shape != null)
						res.Add(entity);
					return res;
				}
			}

			EnableChannel();
			// The criteria must be a Dictionary<string, string> because of the cast.
			var gs = BinaryGeometrySerializer.Read(dinanetDataService.GetAttributesByFilter(layerName, (Dictionary<string, string>)criteria, date.Value));

			// Only unique lookups are cached: with one criterion and zero or one result, the
			// result or an empty GeometryEntity is stored under that key; larger results are not
			// cached.
			if (criteria.Count == 1 && gs.Count <= 1)
			{
				var kv = criteria.First();
				string key = kv.Key;
				string code = kv.Value;
				var entity = gs.Count != 0 ? gs[0] : new GeometryEntity { };
				InsertIntoCache(layerName, key, code, entity, date);
			}
			return gs;
		}
        public IList<AttributeVisualizationInfo> GetAttributesVisualization(string layerName)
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
		#region IVectorProvider
		public bool ReadOnly { get; private set; }

		public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
		{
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
		#endregion
		#region IUnloadable
		/// <summary>
		/// Closes the .pcf on the service before stopping the local hosting process.
		/// </summary>
		public void UnloadProvider()
		{
			dinanetDataService.ClosePcf();
			KillWcfHosting();
		}
		#endregion
		#region Helpers
		/// <summary>
		/// Any earlier hosting process is stopped first, so each provider owns at most one; the
		/// call then blocks for one second after starting the new one.
		/// </summary>
		private void StartWcfHosting()
		{
			KillWcfHosting();

			addressId = Guid.NewGuid().ToString();

			process = new Process();
			process.StartInfo.FileName = this.WcfHosting;
			process.StartInfo.Arguments = addressId;
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			process.Start();

			System.Threading.Thread.Sleep(1000);
		}

		/// <summary>
		/// Looks up the hosting executable in the 32-bit registry view, then the 64-bit one, and
		/// throws when neither gives an existing file.
		/// </summary>
		private string WcfHosting
		{
			get
			{
				var result = GetWcfHosting(Microsoft.Win32.RegistryView.Registry32);
				if (string.IsNullOrEmpty(result))
					result = GetWcfHosting(Microsoft.Win32.RegistryView.Registry64);
				if (string.IsNullOrEmpty(result))
					throw new ApplicationException(MSG_WcfServiceNotInstalled);
				return result;
			}
		}

		private static string GetWcfHosting(Microsoft.Win32.RegistryView registryView)
		{
			var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, registryView).OpenSubKey(@"Software\Sigpac\DinanetData.WcfService");
			if (key != null)
			{
				// Returns the path only when the file it names exists on disk.
				var result = key.GetValue("AppHosting").ToString();
				if (File.Exists(result))
				{
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds the channel to the local host at the address ending in addressId; a null or empty
		/// path only reconnects the channel without opening a file, as ReopenChannel uses it.
		/// </summary>
		private void OpenPcf(string pcfFile)
		{
			if (!Allowed)
				throw new Exception(MSG_Not_Allowed);

			var channel = GetChannel();
			channel.Endpoint.Address = new EndpointAddress(@"http://localhost:8080/DinanetDataWcf/" + addressId);

			dinanetDataService = channel.CreateChannel();
			System.Threading.Thread.Sleep(1000);

			if (String.IsNullOrEmpty(pcfFile))
				return;

			try
			{
				dinanetDataService.OpenPcf(pcfFile);
			}
			catch (FaultException)
			{
				throw;
			}
			catch (CommunicationException ex)
			{
				if (logger != null)
				{
					logger.Log(ex);
					logger.Log("Reintentando la comunicación con el servicio WCF...");
				}
				System.Threading.Thread.Sleep(3000);
				dinanetDataService.OpenPcf(pcfFile);
			}
		}

		/// <summary>
		/// Timeouts come from the user's WCF preferences; the rest of the binding is read from the
		/// named configuration file.
		/// </summary>
		private CustomClientChannel<IDinanetDataService> GetChannel()
		{
			var wcf = preferencesManager.Preferences.WCF;
			return new CustomClientChannel<IDinanetDataService>("ZenlaVo.Common.Vector.DinanetWCF.dll.config", wcf.SendTimeout, wcf.ReceiveTimeout);
		}

		/// <summary>
		/// A URL not ending in ".svc" gets "/service.svc" appended, adding the slash only when
		/// missing, so a base ending in "/data" becomes "/data/service.svc".
		/// </summary>
		private void OpenUrl(string url)
		{
			if (!url.ToLower().EndsWith(".svc"))
			{
				if (!url.EndsWith("/"))
					url += @"/";

				url += @"service.svc";
			}

			var channel = GetChannel();
			channel.Endpoint.Address = new EndpointAddress(url);
			dinanetDataService = channel.CreateChannel();
			System.Threading.Thread.Sleep(1000);
		}

		/// <summary>
		/// DataSRID(30) serves as a cheap probe; any exception from it is logged and the channel is
		/// rebuilt before the caller uses dinanetDataService.
		/// </summary>
		private void EnableChannel()
		{
			try
			{
				dinanetDataService.DataSRID(30);
			}
			catch (Exception ex)
			{
				if (logger != null)
					logger.Log(ex);

				ReopenChannel();
			}
		}

		/// <summary>
		/// Errors while reopening are logged and swallowed, so the caller's next service call
		/// raises the error instead.
		/// </summary>
		private void ReopenChannel()
		{
			try
			{
				if (Url.IsFile)
					OpenPcf(null);
				else
					OpenUrl(Url.AbsoluteUri);
			}
			catch (Exception ex)
			{
				if (logger != null)
					logger.Log(ex);
			}
		}

		/// <summary>
		/// One LayerInfo call is made per layer; layers for which the service returns null are left
		/// out. SetCodeLists must run afterwards because it looks tables up through GetMetadata.
		/// </summary>
		private void ReadLayerMetadatas()
		{
			var layerNames = dinanetDataService.Layers();
			// The SRID for UTM zone 30 is read once and offered, together with WGS84, for every
			// geometric layer.
			var peninsulaSrid = dinanetDataService.DataSRID(30);
			layerMetadatas = layerNames
					.Select(layerName => new { layerName, layerInfo = dinanetDataService.LayerInfo(layerName) })
					.Where(t => t.layerInfo != null)
					.Select(t => GetLayerMetadata(t.layerInfo, t.layerName, peninsulaSrid))
					.ToList();

			SetCodeLists();
		}

		private static LayerMetadata GetLayerMetadata(LayerInfo layerInfo, string layerName, int peninsulaSrid)
		{
			var layerMetadata = new LayerMetadata
			{
				LayerName = layerName,
				InternalName = layerName,
				EntityType = GeometryTypeFromString(layerInfo.EntityType),
				ReadOnly = true,
				CanConfigureLayer = false,
				CanSave = false,
				CanSaveAs = false,
				CanExportToShape = false,
				CanExportToKML = false,
				CanExportToCroquis = false,
				SupportsTemporality = true
			};

			if (layerMetadata.EntityType != GeometryType.None)
			{
				layerMetadata.SRIDList.Add(peninsulaSrid);
				layerMetadata.SRIDList.Add(SridInfo.WGS84);
			}

			foreach (var a in layerInfo.AttributeInfos)
			{
				var attributeInfo = new ZenlaVo.Common.Types.Geometry.AttributeInfo
				{
					Name = a.Name,
					TypeFullName = a.TypeFullName,
					ReadOnly = a.ReadOnly,
					CanCopy = a.CanCopy,
					IsSurface = (a.Name == "DN_SURFACE")
				};
				layerMetadata.AddAtributeInfo(attributeInfo);
			}

			// Tables without geometry are hidden from browsing; geometric layers get a default
			// maximum range chosen by name.
			if (layerMetadata.EntityType == GeometryType.None)
			{
				layerMetadata.Browsable = false;
			}
			else
			{
				layerMetadata.DefaultMaxRange = CustomDefaultMaxRange(layerName);
			}

			return layerMetadata;
		}

		/// <summary>
		/// Matches prefixes on the upper-cased name, so "parcela_x" becomes "PARCELA_X" and returns
		/// 3000; names matching no prefix get 30000.
		/// </summary>
		private static double CustomDefaultMaxRange(string layerName)
		{
			layerName = layerName.ToUpper();
			if (layerName.StartsWith("OLIVO") || layerName.StartsWith("ARBOL"))
				return 1000;

			if (layerName.StartsWith("RECINTO") || layerName.StartsWith("T$RECINTO"))
				return 1000;

			if (layerName.StartsWith("PARCELA"))
				return 3000;

			if (layerName.StartsWith("T$SVF"))
				return 3000;

			if (layerName.StartsWith("POLIGONO"))
				return 20000;

			if (layerName.StartsWith("SUPERFICIE_ELEGIBLE"))
				return 20000;

			return 30000;
		}

		/// <summary>
		/// Each code table is first sought with the _FEGA suffix and, when that table is absent,
		/// without it; a code list stays null when neither exists and SetCodeList then skips it.
		/// </summary>
		private void SetCodeLists()
		{
			var ccProvincia = GetCodeList("PROVINCIA_SP_FEGA", "PROVINCIA", null, "NOMBRE");
			var ccMunicipio = GetCodeList("MUNICIPIO_SP_FEGA", "MUNICIPIO", new string[] { "PROVINCIA" }, "NOMBRE");
			var ccUsoSigpac = GetCodeList("COD_USOSIGPAC_FEGA", "COD_USO", null, "DESCRIPCION");
			var ccCodCategoria = GetCodeList("COD_CATEGORIA_OLIVAR_FEGA", "COD_CATEGORIA", null, "DESCRIPCION");
			var ccCodOrigen = GetCodeList("COD_ORIGEN_OLIVO_FEGA", "COD_ORIGEN", null, "DESCRIPCION");

			if (ccProvincia == null)
				ccProvincia = GetCodeList("PROVINCIA_SP", "PROVINCIA", null, "NOMBRE");

			if (ccMunicipio == null)
				ccMunicipio = GetCodeList("MUNICIPIO_SP", "MUNICIPIO", new string[] { "PROVINCIA" }, "NOMBRE");
			if (ccUsoSigpac == null)
				ccUsoSigpac = GetCodeList("COD_USOSIGPAC", "COD_USO", null, "DESCRIPCION");
			if (ccCodCategoria == null)
				ccCodCategoria = GetCodeList("COD_CATEGORIA_OLIVAR", "COD_CATEGORIA", null, "DESCRIPCION");
			if (ccCodOrigen == null)
				ccCodOrigen = GetCodeList("COD_ORIGEN_OLIVO", "COD_ORIGEN", null, "DESCRIPCION");

			var tables = new string[]
				{
					"PROVINCIA", "PROVINCIA_FEGA",
					"MUNICIPIO", "MUNICIPIO_FEGA",
					"POLIGONO", "POLIGONO_FEGA",
					"PARCELA", "PARCELA_FEGA",
					"RECINTO", "RECINTO_FEGA",
					"ATRIB_RECINTO", "ATRIB_RECINTO_FEGA",
					"ARBOL_FS", "ARBOL_FS_FEGA",
					"OLIVO", "OLIVO_FEGA",
					"CONTEO_OLIVAR", "CONTEO_OLIVAR_FEGA",
					"CONTEO_FS", "CONTEO_FS_FEGA"
				};

			// Every table gets the PROVINCIA list, all but the PROVINCIA tables also get
			// MUNICIPIO, and ATRIB_RECINTO tables get USO_SIGPAC.
			foreach (var t in tables)
			{
				SetCodeList(t, "PROVINCIA", ccProvincia);
				if (!t.StartsWith("PROVINCIA"))
					SetCodeList(t, "MUNICIPIO", ccMunicipio);

				if (t.StartsWith("ATRIB_RECINTO"))
					SetCodeList(t, "USO_SIGPAC", ccUsoSigpac);

				if (t.StartsWith("OLIVO"))
				{
					SetCodeList("OLIVO_FEGA", "CATEGORIA", ccCodCategoria);
					SetCodeList("OLIVO_FEGA", "ORIGEN", ccCodOrigen);
				}
			}
		}

		/// <summary>
		/// Does nothing when the code list, the table or the attribute is missing, so tables absent
		/// from the open database are ignored.
		/// </summary>
		private void SetCodeList(string table, string attribute, CodeListInfo codeListInfo)
		{
			if (codeListInfo == null)
				return;

			var metadata = GetMetadata(table);
			if (metadata == null)
				return;

			var attributeInfo = metadata.TryGetAttributeInfo(attribute);
			if (attributeInfo != null)
				attributeInfo.CodeList = codeListInfo;
		}

		/// <summary>
		/// Returns null when the code table is not among the loaded layers, which triggers the
		/// fallback in SetCodeLists.
		/// </summary>
		private CodeListInfo GetCodeList(string codeTable, string codeColumn, string[] filterCodes, string descColumn)
		{
			if (GetMetadata(codeTable) == null)
				return null;

			return new CodeListInfo
			{
				TableName = codeTable,
				CodeName = codeColumn,
				FilterCodes = filterCodes,
				DescName = descColumn
			};
		}

		/// <summary>
		/// Any string other than the four listed, including null, maps to None, so such layers are
		/// listed as tables.
		/// </summary>
		private static GeometryType GeometryTypeFromString(string gType)
		{
			switch (gType)
			{
				case "NONE":
					return GeometryType.None;
				case "POINT":
					return GeometryType.Point;
				case "LINESTRING":
					return GeometryType.Line;
				case "POLYGON":
					return GeometryType.Polygon;
			}
			return GeometryType.None;
		}

		/// <summary>
		/// Errors while stopping the process, such as one that already ended, are only logged.
		/// </summary>
		private void KillWcfHosting()
		{
			try
			{
				if (process != null && !process.HasExited)
					process.Kill();
			}
			catch (Exception ex)
			{
				if (logger != null)
					logger.Log(ex);
			}
		}

		/// <summary>
		/// Null data yields an empty list; otherwise every deserialized entity is also cached by
		/// its DN_OID.
		/// </summary>
		private static List<IGeometryEntity> GetGeometryEntities(string layerName, DateTime? date, byte[] data)
		{
			List<IGeometryEntity> list = new List<IGeometryEntity>();
			if (data != null)
			{
				list = BinaryGeometrySerializer.Read(data);
				InsertIntoCacheByOid(layerName, list, date);
			}
			return list;
		}

		public IList<IGeometryEntity> GetGeometries(string layerName, IDictionary<string, string> criteria, DateTime? date)
		{
			layerName = GetInternalName(layerName);
			if (!date.HasValue)
				date = DateTime.Now;

			// A cached entity counts here only when it has a Shape, because attribute-only or
			// empty entries stored by GetAttributes and PrefetchAttributes carry none.
			if (criteria.Count == 1)
			{
				var enumerator = criteria.GetEnumerator();
				enumerator.MoveNext();
				string column = enumerator.Current.Key;
				string code = enumerator.Current.Value;
				IGeometryEntity entity = GetFromCache(layerName, column, code, date);
				if (entity != null && entity.Shape != null)
					return new List<IGeometryEntity> { entity };
			}

			EnableChannel();
			// The criteria must be a Dictionary<string, string> because of the cast.
			var data = dinanetDataService.GetGeometriesByFilter(layerName, (Dictionary<string, string>)criteria, date.Value);

			return GetGeometryEntities(layerName, date, data);
		}

		/// <summary>
		/// Reprojects in place only shapes not already in toSrid, building one transformer per
		/// source SRID within the call.
		/// </summary>
		private void ChangeSrid(IEnumerable<IGeometryEntity> gs, int toSrid)
		{
			var shapes = gs
				.Where(gE => gE.Shape.SRID != toSrid)
				.Select(gE => gE.Shape);

			var cache = new Dictionary<int, IGeoTrf>();

			foreach (IGeometryShape shape in shapes)
			{
				IGeoTrf gf;
				var srid = shape.SRID;
				if (!cache.TryGetValue(srid, out gf))
				{
					gf = this.GetGeoTrf(srid, toSrid);
					cache[srid] = gf;
				}
				shape.ChangeSRID(gf);
			}
		}

		/// <summary>
		/// The grids for the source SRID are passed to the factory along with both SRIDs.
		/// </summary>
		private IGeoTrf GetGeoTrf(int fromSrid, int toSrid)
		{
			var mallas = SridInfo.GetMalla(fromSrid, true);
			return geoTrfFactory.CreateProjector(fromSrid, toSrid, mallas);
		}

		/// <summary>
		/// Maps a display name or alias back to the service's internal name, compared
		/// case-insensitively; unknown names are returned unchanged.
		/// </summary>
		private string GetInternalName(string layerName)
		{
			foreach (var metadata in layerMetadatas)
			{
				if (string.Compare(metadata.LayerName, layerName, true) == 0)
					return metadata.InternalName;
			}

			return layerName;
		}

		/// <summary>
		/// Keys look like "RECINTO:DN_OID:42" followed by the date formatted as ":dd/MM/yyyy", so
		/// the time of day is dropped and all requests on the same day share an entry.
		/// </summary>
		private static string GetKey(string layerName, string column, string code, DateTime? date)
		{
			var key = layerName + @":" + column + @":" + code;
			if (date.HasValue)
				key += date.Value.ToString(@":dd/MM/yyyy");
			return key;
		}

		private static void InsertIntoCacheByOid(string layerName, ICollection<IGeometryEntity> entities, DateTime? date)
		{
			if (entities == null || entities.Count == 0)
				return;

			foreach (var entity in entities)
				InsertIntoCache(layerName, "DN_OID", entity.ID.ToString(), entity, date);
		}

		/// <summary>
		/// Null entities are not stored; an existing entry with the same key is replaced.
		/// </summary>
		private static void InsertIntoCache(string layerName, string column, string code, IGeometryEntity entity, DateTime? date)
		{
			if (entity == null)
				return;

			var key = GetKey(layerName, column, code, date);

			HttpRuntime.Cache.Insert(key, entity);

		}

		private static IGeometryEntity GetFromCache(string layerName, string column, string code, DateTime? date)
		{
			var key = GetKey(layerName, column, code, date);
			var entity = HttpRuntime.Cache.Get(key) as IGeometryEntity;

			if (entity != null)
			{
				cacheHits++;
				return entity;
			}

			cacheMisses++;
			return entity;
		}

		/// <summary>
		/// Only DN_OID prefetches are handled; any other column returns at once without a service
		/// call.
		/// </summary>
		public void PrefetchAttributes(string tableName, string columnName, List<long> values, DateTime? date)
		{
			if (Helpers.Compare(columnName, "DN_OID", true) != 0)
				return;

			tableName = GetInternalName(tableName);
			if (!date.HasValue)
				date = DateTime.Now;

			// obviamos los valores que ya están en la cache
			var oids = values
				.Where(value => GetFromCache(tableName, columnName, value.ToString(), date) == null)
				.ToArray();

			if (!oids.Any())
				return;

			EnableChannel();
			var data = dinanetDataService.GetAttributesByOids(tableName, oids, date.Value);

			// GetGeometryEntities caches every entity the service returned under its DN_OID.
			var numEntities = GetGeometryEntities(tableName, date, data).Count;

			// si en los valores "nuevos" hay alguno que no devuelve el servicio
			// generamos objetos vacíos y los introducimos en la cache para no
			// volver una y otra vez a llamar al servicio de datos
			if (numEntities < oids.Count())
			{
				foreach (var value in oids)
				{
					var code = value.ToString();
					var key = GetKey(tableName, columnName, code, date);
					if (HttpRuntime.Cache.Get(key) == null)
						InsertIntoCache(tableName, columnName, code, new GeometryEntity(), date);
				}
			}
		}
		#endregion
	}
}
