/*
 * Opens vector files that are picked in a dialog or passed in, and turns them into layers. Each
 * file is sorted by extension into DDM, shapefile, Croquis WKT XML or KML/KMZ lists. DDM files and
 * shapefiles are each bundled into one provider whose URL joins the paths with ';', while each XML
 * and each KML/KMZ file gets its own provider. Every provider goes through OpenProvider, which
 * opens it, brackets the load with document notifications and creates the layers. AddGuideLayer
 * instead opens one single-layer file as a guide layer. The four lists are refilled on each call,
 * and readOnly keeps the choice from the last dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.DDM;
using ZenlaVo.Common.Vector.Sources.Shape;
using ZenlaVo.Common.Vector.StdCroquisWktVectorSource;
using ZenlaVo.Common.Vector.KML;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	public class CommandOpenVectorFile : CommandBase
    {
        private static string MSG_SelectOneVectorFile;
		private static string MSG_SelectVectorFiles;
		private static string MSG_AllVectorFiles;
		private static string MSG_DdmFiles;
		private static string MSG_ShapeFiles;
		private static string MSG_CroquisFiles;
		private static string MSG_KMLFiles;
		private static string MSG_KMZFiles;
		private static string MSG_Opening;
		private static string MSG_OpenedVectorLayer;
		private static string MSG_FileWithManyLayers;
		private static string MSG_FileWithNoLayers;
		private static string MSG_FileNotExists;
		private static string MSG_UnsupportedVectorFile;

		private readonly IGeoTrfFactory geoTrfFactory;
		private readonly ILogger logger;
		private readonly INotification notification;
		private readonly IFramework framework;
		private readonly ISelectProviderLayers selectProviderLayers;
		private readonly IOpenFileProvider openFileProvider;
		private readonly IAssignSRIDService assignSRID;
		private readonly ISelectItem selectItem;
		private readonly ISelectFileService selectFileService;
		private readonly IDependencyResolver resolver;
		private readonly IDependencyContainer container;
		/// <summary>
		/// Read once at construction; when set, the command is disabled and hidden, and CanEnable
		/// keeps it that way.
		/// </summary>
		private readonly bool functionalLimitation;

		/// <summary>
		/// Set from the dialog's read-only checkbox and passed only to the Shape and Croquis
		/// providers.
		/// </summary>
		private bool readOnly;
		List<string> ddms;
		List<string> shps;
		List<string> xmls;
		List<string> kmls;

		static CommandOpenVectorFile()
		{
			MSG_SelectOneVectorFile = "Seleccione un archivo conteniendo capas vectoriales";
			MSG_SelectVectorFiles = "Seleccione uno o varios archivos conteniendo capas vectoriales";
			MSG_AllVectorFiles = "Todos los archivos vectoriales";
			MSG_DdmFiles = "Archivos DDM";
			MSG_ShapeFiles = "Archivos SHAPE";
			MSG_CroquisFiles = "Archivos Croquis WKT";
			MSG_KMLFiles = "Archivos KML";
			MSG_KMZFiles = "Archivos KMZ";
			MSG_Opening = "Abriendo";
			MSG_OpenedVectorLayer = "Abierta la capa vectorial";
			MSG_FileWithManyLayers = "El archivo de capa guía contiene más de una capa vectorial.";
			MSG_FileWithNoLayers = "El archivo de capa guía no contiene una capa vectorial.";
			MSG_FileNotExists = "No existe el archivo '{0}'";
			MSG_UnsupportedVectorFile = "El archivo vectorial '{0}' es de un tipo no soportado";

			Helpers.TranslateMessages<CommandOpenVectorFile>();
		}

		public CommandOpenVectorFile(IFramework framework,
														ISelectProviderLayers selectProviderLayers,
														IOpenFileProvider openFileProvider, IAssignSRIDService assignSRID, ISelectItem selectItem, ISelectFileService selectFileService)
			: base(framework.CommandManager)
		{
			this.framework = framework;
			this.selectProviderLayers = selectProviderLayers;
			this.openFileProvider = openFileProvider;
			this.assignSRID = assignSRID;
			this.selectItem = selectItem;
			this.selectFileService = selectFileService;
			logger = framework.Logger;
			notification = framework.Notification;
			resolver = framework.Resolver;
			container = framework.Container;
			geoTrfFactory = framework.GeoTrfFactory;
			functionalLimitation = framework.PreferencesManager.FunctionalLimitation;
			Enabled = !functionalLimitation;
			Visible = !functionalLimitation;
			EnabledWithVisualization = true;
		}

		protected override bool CanEnable()
		{
			// Besides the limitation, the command also needs an open-file provider, which the KML
			// providers receive.
			return !functionalLimitation && openFileProvider != null;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			// Multiselect is on; a cancelled dialog yields null and nothing is opened.
			string[] fileNames = GetOpenFileNames(true);
			if(fileNames != null)
				ProcessFiles(fileNames);
		}

		public string[] GetOpenFileNames(bool multiSelect)
		{
			string title = multiSelect ? MSG_SelectVectorFiles : MSG_SelectOneVectorFile;
			string filter = GetFilter();

			using(var openFileDialog = new OpenFileDialog())
			{
				openFileDialog.Title = title;
				openFileDialog.CheckFileExists = true;
				openFileDialog.Multiselect = multiSelect;
				openFileDialog.Filter = filter;
				openFileDialog.SupportMultiDottedExtensions = true;
				openFileDialog.ShowReadOnly = true;
				DialogResult result = openFileDialog.ShowDialog();
				// Processes pending window messages before file loading starts on this thread.
				Application.DoEvents();
				string[] fileNames = result == DialogResult.OK ? openFileDialog.FileNames : null;
				// Recorded even when the dialog is cancelled.
				readOnly = openFileDialog.ReadOnlyChecked;
				return fileNames;
			}
		}


		/// <summary>
		/// Un filtro wide se compone de los items de descripción y de extension juntos entre '|'
		/// </summary>
		private static string GetFilter()
		{
			// Combinar todo en un filtro maestro con las diferentes descripciones y tipos de ficheros.
			var extensions = ".shp;*.xml;*.kml;*.kmz|";
			var ddmDescriptor = string.Empty;
			// DDM appears in the filter only in 32-bit processes. In 64-bit the result starts
			// "<all>|*.shp;*.xml;*.kml;*.kmz|<shape>|*.shp|…", while in 32-bit it starts
			// "<all>|*.ddm;*.shp;…|<ddm>|*.ddm|…".
			if(!Environment.Is64BitProcess)
			{
				extensions = ".ddm;*" + extensions;
				ddmDescriptor = MSG_DdmFiles + "|*.ddm|";
			}
			return MSG_AllVectorFiles + "|*" + extensions +
					ddmDescriptor +
				   MSG_ShapeFiles + "|*.shp|" +
				   MSG_CroquisFiles + "|*.xml|" +
				   MSG_KMLFiles + "|*.kml|" +
				   MSG_KMZFiles + "|*.kmz";
		}

		private void ClearFiles()
		{
			// New lists are built rather than cleared, so each call starts with all four lists
			// empty.
			ddms = new List<string>();
			shps = new List<string>();
			xmls = new List<string>();
			kmls = new List<string>();
		}

		/// <summary>
		/// Abre los archivos DDM en el hilo actual y el resto en un hilo en background
		/// </summary>
		public void BeginProcessFiles(string[] fileNames)
		{
			try
			{
				AddFiles(fileNames);
				OpenDDM();
				// DDM files are opened synchronously first; shapefiles, XML and KML follow on the
				// thread Helpers.BeginThread starts, outside this try.
				Helpers.BeginThread(OpenFiles);
			}
			catch(Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		public void ProcessFiles(string[] fileNames)
		{
			try
			{
				AddFiles(fileNames);
				OpenDDM();
				// Everything runs in order on the calling thread: DDM, shapefiles, XML, then KML.
				OpenFiles();
			}
			catch(Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		private void OpenFiles()
		{
			OpenSHP();
			OpenXML();
			OpenKML();
		}

		private void AddFiles(IEnumerable<string> fileNames)
		{
			ClearFiles();
			foreach(string fileName in fileNames)
				AddFile(fileName);
		}

		/// <summary>
		/// Se crea una capa guía con el contenido del archivo.
		/// </summary>
		public void AddGuideLayer(string file)
		{
			ClearFiles();
			// A relative path is resolved against the project only when a project file name is
			// set.
			if(!string.IsNullOrEmpty(Document.ProjectFileName))
				file = Document.ConvertFileToAbsolute(file);
			// A missing or unsupported file is logged by AddFile and nothing is opened.
			if(!AddFile(file))
				return;

			// Only one file was added, so just one list holds it; a .ddm or .kml guide file
			// reaches neither branch and opens nothing.
			if(xmls.Count > 0)
			{
				var xmlProviders = xmls.Select(GetCroquisWktProvider);
				// Any stops at the first XML provider that yields a guide layer, and Select builds
				// providers lazily.
				if(xmlProviders.Any(provider => OpenProviderForGuide(provider) != null))
					return;
			}
			if(shps.Count > 0)
			{
				var shpProvider = GetShapeProvider(shps);
				OpenProviderForGuide(shpProvider);
			}
		}

		private ShapeProvider GetShapeProvider(IEnumerable<string> filenames)
		{
			// All paths go into one URI, for example "C:\a.shp;C:\b.shp", and the provider splits
			// them itself.
			var url = new Uri(Helpers.ListToString(filenames, ";"));
			return new ShapeProvider(null, notification, geoTrfFactory, assignSRID, container, framework.GeometryLibrary, framework.Logger, readOnly) { Url = url };
		}

		private bool AddFile(string file)
		{
			if(!File.Exists(file))
			{
				logger.Log(LoggerLevel.Error, MSG_FileNotExists, file);
				return false;
			}
			var added = true;
			string extension = FileExtensions.GetExtension(file);
			// Matches lowercase literals; any other extension is logged and rejected.
			switch(extension)
			{
				case ".ddm":
					ddms.Add(file);
					break;
				case ".shp":
					shps.Add(file);
					break;
				case ".xml":
					xmls.Add(file);
					break;
				case ".kml":
				case ".kmz":
					kmls.Add(file);
					break;
				default:
					logger.Log(LoggerLevel.Error, MSG_UnsupportedVectorFile, file);
					added = false;
					break;
			}
			return added;
		}

		private void OpenDDM()
		{
			if(ddms.Count <= 0)
				return;
			var url = new Uri(Helpers.ListToString(ddms, ";"));
			// All DDM files share this one provider.
			var provider = new DDMProvider(null, logger, notification, geoTrfFactory, assignSRID, selectItem, selectFileService, container) { Url = url };
			OpenProvider(provider, false);
		}

		/// <summary>
		/// El provider recibe todos los archivos juntos en la url, separados por ';'.
		/// </summary>
		private void OpenSHP()
		{
			if(shps.Count <= 0)
				return;
			ShapeProvider provider = GetShapeProvider(shps);
			OpenProvider(provider, false);
		}

		private void OpenXML()
		{
			// Lazy Select: each Croquis provider is built just before it is opened.
			var xmlProviders = xmls.Select(GetCroquisWktProvider);
			foreach(CroquisWKTProvider xmlProvider in xmlProviders)
				OpenProvider(xmlProvider, false);
		}

		private CroquisWKTProvider GetCroquisWktProvider(string fileName)
		{
			return new CroquisWKTProvider(null, geoTrfFactory, resolver, container, logger, notification, framework.GeometryLibrary, framework.PreferencesManager, readOnly) { Url = new Uri(fileName) };
		}

		private void OpenKML()
		{
            // KML providers receive the open-file provider and no read-only flag.
            var kmlProviders = kmls.Select(fileName => new KMLProvider(openFileProvider, notification, geoTrfFactory, container, framework.GeometryLibrary, framework.XmlSerializationFactory) { Url = new Uri(fileName) });
			foreach(var kmlProvider in kmlProviders)
				OpenProvider(kmlProvider, false);
		}

		/// <summary>
		/// Los provider no guardan estado ni apertura porque pueden ser utilizados por distintas capas. Así pues no se pueden llevar
		/// al documento. El documento guarda la lista de capas cada una con su provider correspondiente.
		/// </summary>
		private void OpenProvider(IVectorProvider provider, bool allowLayerSelection)
		{
			using(notification.Begin(MSG_Opening + " " + provider.DisplayName))
			{
				// A provider that fails to open is unloaded before any notification or
				// visualization change, so it leaves no layers behind.
				if(!provider.Open())
				{
					provider.UnloadProvider();
					return;
				}
				// Layout is suspended on the selected visualization; if none exists at all, one is
				// created. If visualizations exist but none is selected, neither step happens.
				Visualization visualization = Document.SelectedVisualization;
				if(visualization != null)
					visualization.SuspendLayerLayout();
				else if(Document.Visualizations.Count == 0)
					Document.CreateVisualization();
				// From here on the finally block always resumes layout and sends
				// NotifyLoadedVectorProvider, even after the early return when no layers are
				// chosen.
				Document.NotifyLoadingVectorProvider(provider);
				try
				{
					string[] layersToOpen = provider.Layers;
					// Every call in this class passes false, so all of the provider's layers are
					// opened.
					if(allowLayerSelection)
					{
						layersToOpen = selectProviderLayers.SelectLayers(layersToOpen);
						if(layersToOpen == null || layersToOpen.Length == 0)
						{
							provider.UnloadProvider();
							return;
						}
					}
					// One vector layer per provider layer name, each with empty extra arguments
					// and the flag true, and each logged as it is created.
					foreach(VectorLayer layer in layersToOpen.Select(s => Document.CreateVectorLayer(provider, s, string.Empty, string.Empty, true)))
                        logger.Log(LoggerLevel.Info, MSG_OpenedVectorLayer + " " + layer);
				}
				finally
				{
					if(visualization != null)
						visualization.ResumeLayerLayout(true);
					// Selects the layer when the document holds exactly one, for example after the
					// first single-layer file is opened into an empty document.
					if(Document.VectorLayers.Count == 1)
						Document.SelectedVectorLayer = Document.VectorLayers[0];
					Document.NotifyLoadedVectorProvider(provider);
				}
			}
		}

		/// <summary>
		/// Se utiliza para crear capas guía a partir de ficheros de guía
		/// </summary>
		private VectorLayer OpenProviderForGuide(IVectorProvider provider)
		{
			using(notification.Begin(MSG_Opening + " " + provider.DisplayName))
			{
				if(!provider.Open())
				{
					provider.UnloadProvider();
					return null;
				}
				Visualization visualization = Document.SelectedVisualization;
				if(visualization != null)
					visualization.SuspendLayerLayout();
				else if(Document.Visualizations.Count == 0)
					Document.CreateVisualization();
				Document.NotifyLoadingVectorProvider(provider);
				try
				{
					var layersToOpen = provider.Layers;
					// A guide file must hold exactly one layer; either exception still runs the
					// finally block and propagates to AddGuideLayer's caller.
					if(layersToOpen.Length > 1)
						throw new Exception(MSG_FileWithManyLayers);
					if(layersToOpen.Length < 1)
						throw new Exception(MSG_FileWithNoLayers);

					var layerName = layersToOpen[0];
					// Returns the guide layer so AddGuideLayer's Any can stop; a failed Open
					// returns null and the search moves on.
					return Document.CreateGuideLayer(provider, layerName);
				}
				finally
				{
					if(visualization != null)
						visualization.ResumeLayerLayout(true);
					Document.NotifyLoadedVectorProvider(provider);
				}
			}
		}
    }
}
