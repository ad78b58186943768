/*
 * Holds the project's single configuration object and saves or loads it as a "PCF" file with a
 * version header followed by named sections. GetInstance creates the object on demand by calling
 * ReadInstance on the stored path. SetPath and NewInstance drop or replace the object, and the
 * constructor itself publishes each new object as the shared instance. Write emits the sections in
 * the order of the sections array, and ReadFileSections matches them back by name into the data
 * and image configurations, queries, thematics, field formats, field properties and the static
 * alias collections of DataAliasManager and ImageAliasManager. A cached data dispatcher, guarded
 * by syncRoot, serves layer lookups. It is disposed whenever the data configuration is replaced or
 * reports a change, after which the layer aliases are recomputed.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using Bratetia.Data;
using Bratetia.Image;
using Bratetia.Network;
using Bratetia.AliasManager;
using Bratetia.Globalization;

namespace Bratetia
{
    /// <summary>
    /// Clase estática que almacena la información de configuración del proyecto incluyendo los datos de configuración
    /// de imágenes, cartografía, alias y demás
    /// </summary>
    public sealed class ProjectCfg
    {
        /// <summary>
        /// Path of the project file. It is null after NewInstance, so Write has nowhere to open
        /// until WriteAs or SetPath supplies a path.
        /// </summary>
        private static string path = null;
        /// <summary>
        /// Marked volatile so the unlocked null check in GetInstance reads the reference most
        /// recently written under the lock.
        /// </summary>
        private static volatile ProjectCfg instance = null;
        /// <summary>
        /// Shared lock for creating the instance and for every use of the cached data dispatcher.
        /// C# locks are reentrant per thread, so ReadInstance can run inside GetInstance's lock and
        /// take it again through GetColumns.
        /// </summary>
        private static object syncRoot = new Object();
        private Data.DataConfiguration dataCfg = new Data.DataConfiguration();
        private Image.ImageConfiguration imageCfg = new Image.ImageConfiguration();
        private QueryCollection queries = new QueryCollection();
        private ThematicCollection thematics = new ThematicCollection();
        private FieldFormatCollection formats = new FieldFormatCollection();
        /// <summary>
        /// Created on demand by SyncDataDispatcher. It is disposed and set to null by the Data
        /// setter, SetPath and OnDataConfigurationChanged, so the next access builds a fresh one
        /// over the current configuration.
        /// </summary>
        private Data.DataDispatcher syncDataDispatcher;
        private Image.ImageDispatcher syncImageDispatcher;
        /// <summary>
        /// Section names in write order. Write maps indexes 0 to 7 to the save methods and
        /// ReadFileSections compares names against the same entries, so a new section needs an
        /// entry here and a branch in both methods. Queries must stay before FieldsFormats:
        /// SaveQueries regenerates the formats before they are written, and LoadFieldFormats
        /// expands queries that must already be loaded.
        /// </summary>
        private string[] sections = { "ImagesInfo", "DataInfo", "LayerAlias", "ImageAlias", "Queries", "Thematics", "FieldsFormats", "FieldsProperties" };
        /// <summary>
        /// Set to false at the start of each file read and set to true only after every section has
        /// been read without an exception.
        /// </summary>
        private static bool loaded = false;
        /// <summary>
        /// When true, a failure while loading the DataInfo section disables the servers instead of
        /// aborting the whole load.
        /// </summary>
        private static bool openDisconnected = false;
        private FieldPropertyCollection fieldsProperties = new FieldPropertyCollection();
        private string guid;

        # region Eventos
		/// <summary>
		/// Both events start with an empty delegate, so raising them with no subscribers does not
		/// throw NullReferenceException. They are static, so they are raised with a null sender.
		/// </summary>
		public static event EventHandler ProjectChanged = delegate { };
        public static void RaiseEventProjectChanged() {
            ProjectChanged(null, new EventArgs());
        }

		public static event EventHandler DataConfigurationChanged = delegate { };
        public static void RaiseEventDataConfigurationChanged() {
            DataConfigurationChanged(null, new EventArgs());
        }
		# endregion

        /// <summary>
        /// Assigning instance here means that merely constructing an object, as ReadInstance does
        /// before any section is read, replaces the shared instance.
        /// </summary>
        private ProjectCfg()
        {
            instance = this;
            dataCfg.OnDataConfigurationChanged -= new Data.DataConfiguration.DataConfigurationChanged(OnDataConfigurationChanged);
            // Removing the handler before adding it keeps exactly one subscription.
            dataCfg.OnDataConfigurationChanged += new Data.DataConfiguration.DataConfigurationChanged(OnDataConfigurationChanged);
        }

        /// <summary>
        /// Indica si la configuración ha sido cargada correctamente
        /// </summary>
        public static bool Loaded
        {
            get { return loaded; }
        }
        public static bool OpenDisconnected
        {
            get { return openDisconnected; }
            set { openDisconnected = value; }
        }

        /// <summary>
        /// Devuelve o estabece la configuración de datos
        /// </summary>
        public Data.DataConfiguration Data
        {
            // Returns the shared instance's configuration, not this object's. The other
            // instance-backed accessors behave the same way.
            get { return instance.dataCfg; }
            set
            {
                // The cached dispatcher is disposed first so it is not left serving the old
                // configuration. The next SyncDataDispatcher access builds one over the new value.
                lock (syncRoot)
                {
                    if (syncDataDispatcher != null)
                    {
                        syncDataDispatcher.Dispose();
                        syncDataDispatcher = null;
                    }
                }
                instance.dataCfg = value;
                // Remove-then-add avoids a second subscription when the value assigned is the
                // configuration already held.
                instance.dataCfg.OnDataConfigurationChanged -= new Data.DataConfiguration.DataConfigurationChanged(OnDataConfigurationChanged);
                instance.dataCfg.OnDataConfigurationChanged += new Data.DataConfiguration.DataConfigurationChanged(OnDataConfigurationChanged);

                // The image configuration is given the new data configuration so both work from
                // the same one.
                if (instance.imageCfg != null)
                    instance.imageCfg.Data = value;
                // Recomputing aliases reads layer information through a new dispatcher, so
                // connection errors surface here to the setter's caller. LoadDataInfo's retry path
                // relies on this.
                UpdateLayerAlias();
            }
        }

        /// <summary>
        /// Devuelve o establece la configuración de imágenes
        /// </summary>
        public Image.ImageConfiguration Image
        {
            get { return instance.imageCfg; }
            // Unlike Data, replacing the image configuration resets no dispatcher and does not
            // hand it the data configuration.
            set { instance.imageCfg = value; }
        }

        /// <summary>
        /// Devuelve una referencia a un despachador de datos sincronizado que puede ser utilizado en contextos multi-thread
        /// </summary>
        public Data.DataDispatcher SyncDataDispatcher
        {
            get
            {
                // The lazy creation happens under the lock. Callers in this class also hold
                // syncRoot while using the returned dispatcher, because another thread can dispose
                // it through the Data setter, SetPath or OnDataConfigurationChanged.
                lock (syncRoot)
                {
                    if (syncDataDispatcher == null)
                        syncDataDispatcher = CreateDataDispatcher(true);
                }
                return syncDataDispatcher;
            }
        }

        /// <summary>
        /// Devuelve una referencia a un despachador de imágenes sincronizado que puede ser utilizado
        /// en contextos multi-thread
        /// </summary>
        public Image.ImageDispatcher SyncImageDispatcher
        {
            get
            {
                // Built on first access from the image and data configurations current at that
                // time. Replacing either configuration later does not rebuild it.
                if (syncImageDispatcher == null)
                    syncImageDispatcher = CreateImageDispatcher();
                return syncImageDispatcher;
            }
        }


        /// <summary>
        /// Devuelve o establece la colección de consultas
        /// </summary>
        public QueryCollection Queries
        {
            get { return instance.queries; }
            set { instance.queries = value; }
        }

        /// <summary>
        /// Devuelve o establece la colección de temáticos
        /// </summary>
        public ThematicCollection Thematics
        {
            get { return instance.thematics; }
            set { instance.thematics = value; }
        }

        /// <summary>
        /// Devuelve o establece la colección de propiedades de campo
        /// </summary>
        public FieldPropertyCollection FieldsProperties
        {
            // Uses this object's field directly, whereas LoadFieldsProperties writes through
            // instance. The two agree when this object is the shared instance.
            get { return fieldsProperties; }
            set { fieldsProperties = value; }
        }
        private void SaveFieldsProperties(BinaryWriter bw)
        {
            // The whole collection is serialized as one object into the section stream.
            Utils.WriteObject(instance.fieldsProperties, bw.BaseStream);
        }
        private void LoadFieldsProperties(BinaryReader br)
        {
            Object obj = Utils.ReadObject(br.BaseStream);
            // A null result keeps the default-constructed collection. UpdateIds is called only on
            // a collection that was actually loaded.
            if (obj != null)
            {
                instance.fieldsProperties = (FieldPropertyCollection)obj;
                instance.fieldsProperties.UpdateIds();
            }
        }


        /// <summary>
        /// Devuelve o establece la colección de formatos de campo
        /// </summary>
        public FieldFormatCollection Formats
        {
            get { return instance.formats; }
            set { instance.formats = value; }
        }


        /// <summary>
        /// Establece el GUID del proyecto
        /// </summary>
        public string GUID
        {
            // The GUID is write-only here.
            set { instance.guid = value; }
        }
        


        /// <summary>
        /// Devuelve la instancia única de la configuración
        /// </summary>
        /// <returns>Una referencia a la configuración del proyecto</returns>
        public static ProjectCfg GetInstance()
        {
            // Double-checked locking. The outer check avoids taking the lock once the instance
            // exists; the inner check stops two threads from both loading the file.
            if (instance == null)
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        try
                        {
							ReadInstance();
                        }
                        catch (Exception e)
                        {
                            // By the time of a failure, ReadInstance may already have published a
                            // partly loaded object through the constructor. Resetting to null
                            // makes the next call try the load again.
                            instance = null;
                            ExceptionHandler.ShowException(e);
                        }
                    }
                }
            // Returns null when loading failed. It also returns null when no path is set and
            // nothing was created before, because ReadInstance then returns without building an
            // object.
            return instance;
        }

        /// <summary>
        /// Devuelve la instancia única de la configuración
        /// </summary>
        /// <param name="CanShowExceptionForm">True si puede mostrar el formulario de excepciones, false en caso contrario</param>
        /// <returns></returns>
        public static ProjectCfg GetInstance(bool CanShowExceptionForm)
        {
            if (instance == null)
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        try
                        {
                            ReadInstance();
                        }
                        catch (Exception e)
                        {
                            instance = null;
                            // With false, the bare throw rethrows the original exception to the
                            // caller after instance has been cleared.
                            if (CanShowExceptionForm)
                                ExceptionHandler.ShowException(e);
                            else
                                throw;  //Lanza la excepción para que la maneje el caller
                        }
                    }
                }
            return instance;
        }

        /// <summary>
        /// Devuelve una nueva instancia de configuración de proyecto
        /// </summary>
        /// <returns></returns>
        public static ProjectCfg NewInstance()
        {
            // Clearing the path means a later Write has no target until WriteAs supplies one.
            // Listeners are told the project changed.
            path = null;
            instance = new ProjectCfg();
			RaiseEventProjectChanged();
            return instance;
        }


        /// <summary>
        /// Muestra una caja de diálogo para la selección de un proyecto
        /// </summary>
        /// <returns>La ruta del proyecto seleccionado</returns>
        public static string SelectProject()
        {
            // Shows a file dialog limited to *.pcf files. It returns the chosen file, or null when
            // the dialog is not confirmed with OK.
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Title = Translator.T("Seleccione Proyecto");
            openFile.DefaultExt = "pcf";
            openFile.Filter = Translator.T("Configuración de proyecto") + " DinaNet + (*.pcf)|*.pcf";
            openFile.Multiselect = false;
            DialogResult result = openFile.ShowDialog();

            string selProject = null;
            if (result == DialogResult.OK)
                selProject = openFile.FileName;
            
            return selProject;

        }

        /// <summary>
        /// Obtiene la ruta del fichero de la configuración de proyecto
        /// </summary>
        /// <returns>La ruta del fichero de la configuración de proyecto</returns>
        public static string GetPath()
        {
            return path;
        }

        /// <summary>
        /// Establece la ruta del fichero a cargar de disco
        /// </summary>
        public static void SetPath(string value)
        {
            // Setting any path, even the current one, drops the instance, so the next GetInstance
            // reads the file again.
            if (instance != null)
            {
                lock (syncRoot)
                {
                    // The dispatcher is disposed and CodelistManager cleared only when a
                    // dispatcher had been cached.
                    if (instance.syncDataDispatcher != null)
                    {
                        instance.syncDataDispatcher.Dispose();
                        instance.syncDataDispatcher = null;
						CodelistManager.Clear();
                    }
                }
                instance = null;
            }
            path = value;
        }

        /// <summary>
        /// Carga la configuración establecida por la ruta del fichero
        /// </summary>
        public static void ReadInstance()
        {
            // Everything inside this block is timed by BlockTimer. TraceTimes runs after the block
            // has been disposed.
            using (BlockTimer bt = new BlockTimer()) {
                //Almacena el puntero de la configuración de datos actual
                bool hasInst = false;
                // The id of the previous data configuration is kept so the method can later decide
                // whether listeners need notifying. The value -1 is only used when there was no
                // previous instance.
                long currentCfgId = -1;
                if (instance != null && instance.dataCfg != null)
                {
                    hasInst = true;
                    currentCfgId = instance.dataCfg.DataConfigurationId;
                }

                // With a null or empty path the method returns at once. The instance and the
                // loaded flag stay as they were, and no event is raised.
                if (path == null || path.Equals(""))
                    return;
                if (!File.Exists(path))
                    throw new FileNotFoundException(Translator.T("No existe fichero"), path);

                Stream stream = null;
                loaded = false;
                try
                {
                    stream = File.OpenRead(path);
                    BinaryReader br = new BinaryReader(stream);
                    // Utils.ReadVersion reads the "PCF" header written by Write. Convert.ToByte
                    // throws OverflowException for a version outside 0 to 255.
                    int iVer = Utils.ReadVersion(stream, "PCF");
                    Params.Version = System.Convert.ToByte(iVer);

                    // The fresh object becomes the shared instance immediately, so section loaders
                    // that write through instance fill this object.
                    instance = new ProjectCfg();

                    // BinaryReader.PeekChar returns -1 at the end of the stream. Each loop
                    // iteration consumes one section.
                    while (br.PeekChar() > -1)
                        instance.ReadFileSections(br);
                    loaded = true;
                }
                finally
                {
                    // The stream is closed even when a section fails. The exception then
                    // propagates, skipping column loading and the ProjectChanged event.
                    if (stream != null)
                        stream.Close();
                }

                // Runs after the file is closed: it reconciles layer aliases with the dispatcher
                // and refreshes each alias's column list.
                LoadColumns();

                // Notifies only when an instance existed before and the configuration id differs.
                // For example, a previous id of 3 and a loaded id of 3 send no notification.
                if (hasInst && currentCfgId != instance.dataCfg.DataConfigurationId)
                    instance.dataCfg.NotifyDataConfigurationChanged();

                RaiseEventProjectChanged();
            }
            BlockTimer.TraceTimes();
        }

        /// <summary>
        /// Devuelve los nombres completos de las imágenes declaradas en el sistema
        /// </summary>
        /// <returns>Un array con los nombres de las imágenes</returns>
        public string[] GetImageNames()
        {
            // Full image names as held by the image configuration.
            return instance.imageCfg.ImageNames.ToArray();
        }

        /// <summary>
        /// Devuelve la información de las capas cartográficas
        /// </summary>
        /// <returns>Un array con los objetos de metadatos de las capas</returns>
        public DataInfo[] GetDataInfo()
        {
            DataInfo[] dia;
            lock (syncRoot)
            {
				// Layers of type GT_LABELS are left out of the result.
				dia = this.GetGraphicLayers(this.SyncDataDispatcher.GetAllLayerInfo());
            }
            return dia;
        }

        public DataInfo[] GetAllLayersDataInfo() {
            DataInfo[] dia = null;
            lock (syncRoot) {
				// Returns every layer, copied into a new array.
				dia = this.GetAllLayers(this.SyncDataDispatcher.GetAllLayerInfo());
            }
            return dia;
        }

        /// <summary>
        /// Crea un despachador de datos configurado para su proyecto
        /// </summary>
        /// <returns>Una referencia al despachador de datos</returns>
        public Data.DataDispatcher CreateDataDispatcher()
        {

            // Each call builds a new dispatcher. Unlike SyncDataDispatcher, the result is not
            // cached.
            return CreateDataDispatcher(false);
        }

        /// <summary>
        /// Crea un despachador de imágenes
        /// </summary>
        /// <returns>Una referencia al despachador de imágenes</returns>
        public Image.ImageDispatcher CreateImageDispatcher()
        {
            // A new image dispatcher over the current image and data configurations on every call.
            return new ImageDispatcher(instance.imageCfg, instance.dataCfg);
        }

        /// <summary>
        /// Indica si existe alguna imagen
        /// </summary>
        /// <param name="name">El nombre completo de la imagen</param>
        /// <returns>True si existe la imagen, False en caso contrario</returns>
        public bool ExistsImage(string name)
        {
            // A null name is treated as empty. The comparison ignores case, so "local.orto"
            // matches "LOCAL.Orto".
            if (name == null)
                name = "";
            foreach (string imageName in instance.GetImageNames())
            {
                if (name.ToUpper().Equals(imageName.ToUpper()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Escribe la configuración del proyecto en un archivo
        /// </summary>
        public void Write()
        {
            FileStream stream = null;
            SectionBinaryWriter sbw = null;
            try
            {
                // FileMode.Create truncates an existing file. A null path, as after NewInstance,
                // makes FileStream throw, so WriteAs is the entry point in that case.
                stream = new FileStream(path, System.IO.FileMode.Create);
                BinaryWriter bw = new BinaryWriter(stream);
                // The header is written before any section so ReadInstance can check it first.
                Utils.WriteVersion(stream, "PCF");
                for (int i = 0; i < instance.sections.Length; i++)
                {
                    // Each section is wrapped in a SectionBinaryWriter carrying its name and
                    // disposed before the next one starts. The index chain below must follow the
                    // order of the sections array.
                    using (sbw = new SectionBinaryWriter(bw, instance.sections[i]))
                    {
                        if (i == 0)
                            SaveImagesInfo(sbw.SectionWriter);
                        else if (i == 1)
                            SaveDataInfo(sbw.SectionWriter);
                        else if (i == 2)
                            SaveLayerAliasInfo(sbw.SectionWriter);
                        else if (i == 3)
                            SaveImageAliasInfo(sbw.SectionWriter);
                        else if (i == 4)
                            SaveQueries(sbw.SectionWriter);
                        else if (i == 5)
                            SaveThematics(sbw.SectionWriter);
                        else if (i == 6)
                            SaveFieldFormats(sbw.SectionWriter);
                        else if (i == 7)
                            SaveFieldsProperties(sbw.SectionWriter);
                    }
                }
            }
            finally
            {
                // The file is closed even if a section fails part way, which can leave a partly
                // written file.
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Comprueba la validez de los orígenes de datos de vector declarados
        /// </summary>
        /// <returns></returns>
        public ArrayList CheckDataOrigins()
        {
            // Each entry is a two-string array: the server alias, then the status description
            // joined to the access description.
            ArrayList errors = new ArrayList();
            try
            {
                DataSourceStatus[] dsss = DataDispatcher.CheckDataSources(instance.dataCfg, false);
                foreach (DataSourceStatus dss in dsss)
                {
                    if (!dss.IsOk)
                    {
                        string[] errInfo = { dss.DataSource.ServerAlias, dss.Description + ": " + dss.DataSource.AccessDescription };
                        errors.Add(errInfo);
                    }
                }
            }
            catch (System.Exception e)
            {
                // An exception from the check adds one "***" entry holding the message. Entries
                // added before the exception are kept.
                string[] errInfo = { "***", e.Message };
                errors.Add(errInfo);
            }
            return errors;
        }

        /// <summary>
        /// Comprueba la validez de los orígenes de imágenes declarados
        /// </summary>
        /// <returns></returns>
        public ArrayList CheckImageOrigins()
        {
            // Local raster files are checked before remote servers, and both append entries of the
            // same two-string shape.
            ArrayList errors = new ArrayList();
            CheckLocalImages(errors);
            CheckRemoteImages(errors);
            return errors;

        }

        /// <summary>
        /// Devuelve el alias de la capa que se especifica 
        /// </summary>
        /// <param name="Id">El Id del servidor de datos y la capa</param>
        /// <returns>El alias de la capa</returns>
        public string GetLayerAlias(long Id)
        {
            // Exact id match over the static alias collection. A miss is logged and returns null.
            foreach (IdAliasValues iav in DataAliasManager.LayerAliasCollection)
            {
                if (iav.Id == Id)
                    return iav.Alias;
            }
            AppInfo.Log("Bratetia.ProjectCfg.GetLayerAlias: ID de capa no encontrado:" + Id);
            return null;
        }

        public string GetLayerNameTable(long Id)
        {
            foreach (IdAliasValues iav in DataAliasManager.LayerAliasCollection)
            {
                if (iav.Id == Id)
                    return iav.Nombre;
            }
            AppInfo.Log("Bratetia.ProjectCfg.GetLayerNameTable: ID de capa no encontrado:" + Id);
            return null;
        }

        /// <summary>
        /// Comprueba si existe un alias al identificador de capa
        /// </summary>
        /// <param name="id">El identificador a buscar</param>
        /// <param name="alias">El alias encontrado</param>
        /// <returns>True si existe el identificador, False si no exite el identificador</returns>
        public bool ExitsLayer(long id, ref string alias)
        {
            // On a miss the ref alias is left unchanged.
            foreach (IdAliasValues iav in DataAliasManager.LayerAliasCollection)
            {
                if (iav.Id == id)
                {
                    alias = iav.Alias;
                    return true;
                }
            }
            AppInfo.Log("Bratetia.ProjectCfg.ExitsLayer: Id de capa no encontrado: " + id);
            return false;
        }

        /// <summary>
        /// Comprueba si existe un alias al nombre de capa
        /// </summary>
        /// <param name="id">El Id de capa localizado</param>
        /// <param name="alias">El nombre alias de la capa localizada</param>
        /// <param name="name">El nombre de la capa a buscar</param>
        /// <returns>True si se localiza la capa, False en caso contrario</returns>
        public bool ExitsLayerByName(ref long id, ref string alias, string name)
        {
            foreach (IdAliasValues iav in DataAliasManager.LayerAliasCollection)
            {
                // The match is exact and case-sensitive. A null name never matches because of the
                // second condition, and on a miss id and alias stay untouched.
                if (iav.Nombre == name && name != null)
                {
                    id = iav.Id;
                    alias = iav.Alias;
                    return true;
                }
            }
            AppInfo.Log("Bratetia.ProjectCfg.ExitsLayerByName: Nombre de capa de tabla no encontrado: " + name);
            return false;
        }

        /// <summary>
        /// Devuelve el ID de la capa a partir del alias que se especifica
        /// </summary>
        /// <param name="alias">El alias de la capa</param>
        /// <returns>La capa solicitada</returns>
        public long GetLayerId(string alias)
        {
            // The comparison ignores case. A miss returns long.MinValue, which callers must test
            // for.
            foreach (IdAliasValues iav in DataAliasManager.LayerAliasCollection)
            {
                if (iav.Alias.ToUpper().Equals(alias.ToUpper()))
                    return iav.Id;
            }
            AppInfo.Log("Bratetia.ProjectCfg.GetLayerId: Alias de capa no encontrado: " + alias);
            return long.MinValue;
        }

        /// <summary>
        /// Devuelve el alias de la imágen que se especifica
        /// </summary>
        /// <param name="fullImageName">El nombre de la imagen origen.Imagen</param>
        /// <returns>La alias de la imágen</returns>
        public string GetImageAlias(string fullImageName)
        {
            foreach (NameAliasValues niv in ImageAliasManager.ImageAliasCollection)
            {
                // Both sides are trimmed and upper-cased before comparing.
                if (niv.Name.ToUpper().Trim().Equals(fullImageName.ToUpper().Trim()))
                    return niv.Alias;
            }
            AppInfo.Log("Bratetia.ProjectCfg.GetImageAlias: Valor no encontrado: " + fullImageName);
            return null;
        }

        /// <summary>
        /// Devuelve el nombre completo de la imágen a partir del alias
        /// </summary>
        /// <param name="alias">El alias de la imágen</param>
        /// <returns>La imágen solicitada</returns>
        public string GetFullImageName(string alias)
        {
            foreach (NameAliasValues niv in ImageAliasManager.ImageAliasCollection)
            {
                // Comparison ignores case but, unlike GetImageAlias, does not trim.
                if (niv.Alias.ToUpper().Equals(alias.ToUpper()))
                    return niv.Name;
            }
            AppInfo.Log("Bratetia.ProjectCfg.GetFullImageName: Alias no encontrado: " + alias);
            return null;
        }

        /// <summary>
        /// Obtiene el alias de la capa de información asociada a la imagen pasada por parámetro
        /// </summary>
        /// <param name="imageName">El nombre de la imagen</param>
        /// <returns>El alias de la capa</returns>
        public string GetImageLayerInfoAlias(string imageName)
        {
            // Splits the resolved name at its dots and uses only the first two parts.
            string nombre = ImageAliasManager.GetName(imageName); //requerido por si viene el alias en lugar del nombre completo
            string[] names = nombre.Split('.');
            string serverName = "";
            string shortImageName = "";
            // For example, "LOCAL.Orto" gives server "LOCAL" and image "Orto". "Orto" gives no
            // server and image "Orto". "SRV.a.b" gives image "a", and later parts are ignored.
            if (names.Length > 1)
            {
                serverName = names[0];
                shortImageName = names[1];
            }
            else
            {
                shortImageName = names[0];
            }

            // The "LOCAL" test is case-sensitive, so "local.X" is looked up among remote servers
            // and WMS providers.
            if (serverName.Equals("") || serverName.Equals("LOCAL"))
                return instance.GetLocalImageLayerInfoAlias(shortImageName);
            else
                return instance.GetRemoteImageLayerInfoAlias(serverName, shortImageName);
        }

        public long GetImageLayerInfoId(string imageName)
        {
            // An image with no layer-info match yields an empty alias. GetLayerId looks that alias
            // up like any other and returns long.MinValue when nothing matches.
            string infoAlias = instance.GetImageLayerInfoAlias(imageName);
            return GetLayerId(infoAlias);
        }

        /// <summary>
        /// Actualiza los "alias" de las capas a partir de los nuevos valores
        /// </summary>
        public void UpdateLayerAlias()
        {
            // Gets all layer information, labels included, from the cached dispatcher and
            // reconciles the alias collection with it.
            DataInfo[] dia = GetDataInfoArray();
            CalculateLayers(dia);
        }

        public void CalculateLayers(DataInfo[] dia)
        {
            // Stale aliases are removed before new ones are added, so names held by layers that no
            // longer exist don't force suffixes on new aliases.
            DeleteOldLayerAlias(dia);
            AddNewLayersAlias(dia);
        }
        public DataInfo[] GetDataInfoArray(bool isToAddNewServer)
        {
            // False returns null. Passing that null to CalculateLayers clears every layer alias.
            if (isToAddNewServer)
                return GetDataInfoArray();
            else return null;
        }

        /// <summary>
        /// Actualiza los alias de imágenes según los valores de configuración y los nunaves valores
        /// </summary>
        public void UpdateImageAlias()
        {
            // The suffix counter is shared by all images in one call and is not reset per image.
            int numRepeated = 0;
            DeleteOldImageAlias();
            foreach (string name in instance.GetImageNames())
            {
                if (!isInImageList(name, ImageAliasManager.ImageAliasCollection))
                {
                    string[] sName = name.Split('.');
                    // Assumes the full name contains a dot and uses the part after the first one
                    // as the alias.
                    string alias = sName[1];

                    //Calcular que no se repita
                    if (AliasRepetidoImagen(name, alias, ImageAliasManager.ImageAliasCollection))
                    {
                        // The suffix is applied once and the result is added without another
                        // check. For example, "A.Orto" takes "Orto", "B.Orto" then collides and
                        // becomes "Orto-0", and a later "C.Orto" becomes "Orto-1".
                        alias = sName[1] + "-" + numRepeated.ToString();
                        numRepeated++;
                    }

                    //Añadir el nuevo
                    ImageAliasManager.ImageAliasCollection.Add(new NameAliasValues(alias, name));
                }
            }
        }


        public void ReloadDataDispatcher()
        {
            lock (syncRoot)
            {
                // The getter creates the dispatcher first if none is cached, and the reload
                // happens while holding the lock.
                SyncDataDispatcher.Reload();
            }
        }

        /// <summary>
        /// Guarda el proyecto en una ruta externa
        /// </summary>
        /// <param name="pathName"></param>
        public void WriteAs(string pathName)
        {
            // The new path is kept, so later Write calls go to this file.
            path = pathName;
            instance.Write();
        }
        #region Métodos privados

        internal static ArrayList GetColumns(long idLayer)
        {
            // A non-positive id returns null rather than an empty list.
            if (idLayer <= 0)
                return null;
            try
            {
                DataTable dt;
                lock (syncRoot)
                {
                    // During ReadInstance the instance is already set, so GetInstance here returns
                    // it without starting another load.
                    dt = GetInstance().SyncDataDispatcher.GetTableStructure(idLayer);
                }
                ArrayList ret = new ArrayList();
                // A table with no structure gives an empty list.
                if (dt == null)
                    return ret;
                foreach (DataColumn dc in dt.Columns)
                {
                    // Columns whose trimmed name starts with "DN_", ignoring case, are left out.
                    // The rest are sorted with ArrayList's default comparer.
                    if (!dc.ColumnName.ToUpper().Trim().StartsWith("DN_"))
                        ret.Add(dc.ColumnName);
                }
                ret.Sort();
                return ret;
            }
            catch (System.Exception e)
            {
                throw e;
            }

        }

        internal DataInfo[] GetAllDataInfo()
        {
            DataInfo[] dia;
            lock (syncRoot)
            {
				// Takes the lock because the cached dispatcher can be disposed concurrently.
				dia = this.SyncDataDispatcher.GetAllLayerInfo();
            }
            return dia;
        }
        internal void SyncColumns(QueryColumn qcA)
        {
            // Finds the query that owns qcA. When none does, nothing changes.
            Query aQuery = instance.queries.FindQueryWColumn(qcA);
            if (aQuery != null)
            {
                long tableId = aQuery.Table;
                // Copies qcA's settings into every same-named column of every query on the same
                // table, including the owning query.
                foreach (Query query in instance.queries)
                {
                    if (query.Table == tableId && query.Columns != null)
                        foreach (QueryColumn qcB in query.Columns)
                        {
                            if (qcA.Name == qcB.Name)
                                qcB.GetCopy(qcA);
                        }
                }
            }
        }

        private DataInfo[] GetGraphicLayers(DataInfo[] layers)
        {
            ArrayList aux = new ArrayList();
            foreach (DataInfo di in layers)
            {
                // Label layers are filtered out. The result keeps the order of the input.
                if (di.Type != GType.GT_LABELS)
                    aux.Add(di);
            }
            DataInfo[] di_ret = new DataInfo[aux.Count];
            aux.CopyTo(di_ret);
            return di_ret;
        }
        /// <summary>
        /// The result is a new array, but it holds the same DataInfo objects as the input.
        /// </summary>
        private DataInfo[] GetAllLayers(DataInfo[] layers) {
            ArrayList aux = new ArrayList();
            foreach (DataInfo di in layers) {
                aux.Add(di);
            }
            DataInfo[] di_ret = new DataInfo[aux.Count];
            aux.CopyTo(di_ret);
            return di_ret;
        }

        private DataDispatcher CreateDataDispatcher(bool useCacheCatalog)
        {
                return new DataDispatcher(instance.dataCfg);
        }

        private static void LoadColumns()
        {
            // Aliases are reconciled first so that aliases read from the file and newly added ones
            // all get fresh column lists. Each alias costs one table-structure request.
            instance.UpdateLayerAlias();
            foreach (IdAliasValues iav in DataAliasManager.LayerAliasCollection)
                iav.Columns = GetColumns(iav.Id);
        }


        private void CheckRemoteImages(ArrayList errors)
        {
            ImageServerCollection serverCol = instance.imageCfg.RemoteImages;
            foreach (ImageServer srv in serverCol)
            {
                try
                {
                    // Sends a GET request to each server. Any exception is recorded as the server
                    // name plus the message and URL. The response content is not examined.
                    string url = srv.ServerUrl + "?function=getimageinfo";
                    using (UrlRequestEx request = new UrlRequestEx(url, "GET", 15000, null))
                    {

                        request.GetResponse();
                    }
                }
                catch (Exception imgE)
                {
                    string[] errInfo = { srv.Name, imgE.Message + ": "+ srv.ServerUrl };
                    errors.Add(errInfo);
                }
            }
        }

        private void CheckLocalImages(ArrayList errors)
        {
            ImageCollection imgCol = instance.imageCfg.LocalImages;
            foreach (Image.Image img in imgCol) {
                foreach (Raster r in img.Rasters) {
                    // One error entry is added for each raster whose file is missing.
                    if (!File.Exists(r.PathName)) {
                        string[] errInfo = { img.Name, Translator.T("No existe") + " " + r.PathName };
                        errors.Add(errInfo);
                    }
                }
            }
        }

        private void ReadFileSections(BinaryReader br)
        {
            // Each call handles one section, chosen by the name in its header. A name matching no
            // entry loads nothing.
            using (Bratetia.SectionBinaryReader sbr = new SectionBinaryReader(br)) {
                string name = sbr.SectionName;
                if (name == instance.sections[0])
                    LoadImagesInfo(sbr.SectionReader);
                else if (name == instance.sections[1])
                {
                    try
                    {
                        // The first attempt deserializes and assigns through the Data setter,
                        // which also recomputes aliases against the servers and can fail there.
                        LoadDataInfo(sbr.SectionReader, false);
                    }
                    catch (Exception e)
                    {
                        // The retry does not read the stream again. It disables each ProxyServer
                        // in the configuration Data holds at that point and shows the error, and
                        // loading continues with later sections.
                        if (openDisconnected)
                        {
                            LoadDataInfo(sbr.SectionReader, true);
                            Exception ex = new ApplicationException(e.Message + "\nSe deshabilitarán los servidores");
                            ExceptionHandler.ShowException(ex);
                        }
                        else
                            throw e;
                    }
                }
                else if (name == instance.sections[2])
                    LoadLayerAliasInfo(sbr.SectionReader);
                else if (name == instance.sections[3])
                    LoadImagesAliasInfo(sbr.SectionReader);
                else if (name == instance.sections[4])
                    LoadQueries(sbr.SectionReader);
                else if (name == instance.sections[5])
                    LoadThematics(sbr.SectionReader);
                else if (name == instance.sections[6])
                    LoadFieldFormats(sbr.SectionReader);
                else if (name == instance.sections[7])
                    LoadFieldsProperties(sbr.SectionReader);
            }
        }

        private void SaveImagesInfo(BinaryWriter bw)
        {
            // Goes through the Image getter, so it always writes the shared instance's image
            // configuration.
            Utils.WriteObject(instance.Image, bw.BaseStream);
        }

        private void SaveDataInfo(BinaryWriter bw)
        {
            Utils.WriteObject(instance.Data, bw.BaseStream);
        }

        private void SaveLayerAliasInfo(BinaryWriter bw)
        {
            Utils.WriteObject(DataAliasManager.LayerAliasCollection, bw.BaseStream);
        }

        private void SaveImageAliasInfo(BinaryWriter bw)
        {
            Utils.WriteObject(ImageAliasManager.ImageAliasCollection, bw.BaseStream);
        }

        /// <summary>
        /// Clearing first means formats are rebuilt entirely from the current queries on every
        /// save.
        /// </summary>
        void genFormats() {
            formats.Clear();
            foreach (Query qr in instance.queries) {
                if (qr.Type != QueryType.Labels) {
                    FormatQuery(qr);
                }
            }
        }
        private void FormatQuery(Query qr){
            // Columns are added only when FieldFormatLayer returns false for the query's table.
            if (!formats.FieldFormatLayer(qr.Table))
            {
                foreach (QueryColumn qc in qr.Columns)
                {
                    // A column qualifies when any of its settings differs from the default. For
                    // example, Factor 1.0 with an empty Alias and an empty Format is skipped,
                    // while Factor 0.5 is kept.
                    if (qc.Factor != 1.0 || qc.Alias != "" || qc.Format != "")
                        formats.Add(new FieldFormat(qr.Table, qc));
                }
            }
        }
        void SaveQueries(BinaryWriter bw)
        {
            System.Collections.ArrayList arrCols = new ArrayList();
            QueryColumnCollection emptyList = new QueryColumnCollection();
            // Params.Version is set to 1 before serializing the queries. ReadInstance sets it from
            // the file header instead.
            Params.Version = 1;
            genFormats();
            // Each non-label query's column list is kept aside in order, briefColumns is called,
            // and the shared empty collection is swapped in, so the serialized queries carry no
            // column lists.
            foreach (Query qr in instance.queries) {
                if (qr.Type != QueryType.Labels) {
                    arrCols.Add(qr.Columns);
                    qr.briefColumns();
                    qr.Columns = emptyList;
                }
            }
            // Label queries are removed from the live collection, going backwards so indexes stay
            // valid. They are not put back, so saving also drops them from memory.
            for (int i = instance.queries.Count - 1; i >= 0; i--)
            {
                Query qr = instance.queries[i];
                if (qr.Type == QueryType.Labels)
                    instance.queries.RemoveAt(i);
            }
            Utils.WriteObject(instance.queries, bw.BaseStream);
            short col = 0;
            // Because label queries are gone, the remaining queries line up one-to-one, in the
            // same order, with the saved column lists.
            foreach (Query qr in instance.queries) {
                if (qr.Type != QueryType.Labels) {
                    qr.Columns = (QueryColumnCollection)arrCols[col++];
                }
            }
        }
        private void SaveFieldFormats(BinaryWriter bw)
        {
            Utils.WriteObject(instance.formats, bw.BaseStream);
        }

        private void SaveThematics(BinaryWriter bw)
        {
            Utils.WriteObject(instance.thematics, bw.BaseStream);
        }

        private void LoadImagesInfo(BinaryReader br)
        {
            // Goes through the Image setter.
            instance.Image = (ImageConfiguration)Utils.ReadObject(br.BaseStream);
        }

        private void LoadDataInfo(BinaryReader br, bool opEnabled)
        {
            // With opEnabled true nothing is read. Only the configuration already held is changed.
            if (!opEnabled)
                instance.Data = (Data.DataConfiguration)Utils.ReadObject(br.BaseStream);
            if (opEnabled && instance.Data.ServerList != null)
            {
                // The server list is treated as an ArrayList of ProxyServer objects.
                foreach (ProxyServer prES in (ArrayList)instance.Data.ServerList)
                    prES.Enabled = false;
            }

        }

        private void LoadLayerAliasInfo(BinaryReader br)
        {
            // Replaces the static collection wholesale with the deserialized list.
            DataAliasManager.LayerAliasCollection = (ArrayList)Utils.ReadObject(br.BaseStream);
        }

        private void LoadImagesAliasInfo(BinaryReader br)
        {
            ImageAliasManager.ImageAliasCollection = (ArrayList)Utils.ReadObject(br.BaseStream);
        }

        private void LoadQueries(BinaryReader br)
        {
            // A null result keeps the existing queries.
            Object obj = Utils.ReadObject(br.BaseStream);
            if (obj != null)
                instance.queries = (QueryCollection)obj;
        }

        private void LoadThematics(BinaryReader br)
        {
            // No null check: the thematics become whatever was deserialized.
            instance.thematics = (ThematicCollection)Utils.ReadObject(br.BaseStream);
        }
        void expandColumns()
        {
        }
        /// <summary>
        /// Each query's columns are expanded using the field formats, undoing the emptied column
        /// lists that SaveQueries writes.
        /// </summary>
        void expandQuerys() {
            foreach (Query qr in instance.queries) {
                qr.expandColumns(formats);
            }
        }
        private void LoadFieldFormats(BinaryReader br) {
            Object obj = Utils.ReadObject(br.BaseStream);
            if (obj != null)
                instance.formats = (FieldFormatCollection)obj;
            // Expansion runs even when no formats object was read, using the collection already
            // held.
            expandQuerys();
        }

        private bool AliasRepetido(long id, string alias, ArrayList arrayList)
        {
            // Matching ignores case and surrounding spaces, and the last matching entry decides
            // the result. For example, with ("Roads", id 5) held, checking "roads " for id 9 gives
            // true, while checking it for id 5 gives false.
            bool ret = false;
            foreach (IdAliasValues niv in arrayList)
                if (niv.Alias.ToUpper().Trim() == alias.ToUpper().Trim())
                    ret = (id == niv.Id) ? false : true;
            return ret;
        }

        private bool AliasRepetidoImagen(string name, string alias, ArrayList arrayList)
        {
            bool ret = false;
            // Same rule as AliasRepetido, keyed by image name instead of id.
            foreach (NameAliasValues niv in arrayList)
                if (niv.Alias.ToUpper().Trim() == alias.ToUpper().Trim())
                    ret = (name == niv.Name) ? false : true;
            return ret;
        }

        private bool IsInAliasList(long id, ArrayList array)
        {
            // Exact id match.
            foreach (IdAliasValues iav in array)
            {
                if (iav.Id == id)
                    return true;
            }
            return false;
        }

        private bool isInImageList(string name, ArrayList array)
        {
            foreach (NameAliasValues niv in array)
            {
                // Exact, case-sensitive name match.
                if (niv.Name == name)
                    return true;
            }
            return false;
        }


        private void AddNewLayersAlias(DataInfo[] dia)
        {
            if (dia != null)
            {
                foreach (DataInfo di in dia)
                {
                    // Only layers without an alias entry get one. Existing aliases are kept even
                    // if the layer's name has since changed.
                    if (!IsInAliasList(di.Id, DataAliasManager.LayerAliasCollection))
                    {
                        //Calcular que no se repita
                        int numRepeated = 0;
                        string alias = di.Name;
                        // Tries suffixes until one is free. For example, "Roads" taken by id 5 and
                        // "Roads-0" taken by id 7 lead a new "Roads" with id 9 to "Roads-1".
                        while (AliasRepetido(di.Id, alias, DataAliasManager.LayerAliasCollection))
                        {
                            alias = di.Name + "-" + numRepeated.ToString();
                            numRepeated++;
                        }

                        //Añadir el nuevo
                        DataAliasManager.LayerAliasCollection.Add(new IdAliasValues(alias, di.Id, GetColumns(di.Id), alias, di.TableName));
                    }
                }
            }
        }

        private void DeleteOldLayerAlias(DataInfo[] dia)
        {
            // A null array clears every layer alias.
            if (dia != null)
            {
                if (DataAliasManager.LayerAliasCollection != null)
                {
                    // Iterates backwards so RemoveAt doesn't shift unvisited entries. The notFound
                    // flag becomes true when the id appears in dia, and entries where it stays
                    // false are removed.
                    for (int i = DataAliasManager.LayerAliasCollection.Count - 1; i >= 0; i--)
                    {
                        long idAlias = ((IdAliasValues)DataAliasManager.LayerAliasCollection[i]).Id;
                        bool notFound = false;
                        foreach (DataInfo di in dia)
                        {
                            if (di.Id == idAlias)
                                notFound = true;
                        }
                        if (!notFound)
                            DataAliasManager.LayerAliasCollection.RemoveAt(i);
                    }
                }
            }
            else
                DataAliasManager.LayerAliasCollection.Clear();
        }

        private DataInfo[] GetDataInfoArray()
        {
            DataInfo[] dia = null;
            // Delegates to GetAllDataInfo, which holds syncRoot while querying the dispatcher.
            dia = instance.GetAllDataInfo();

            return dia;
        }

        private void DeleteOldImageAlias()
        {
            // Removes image aliases whose name is no longer among the current image names. The
            // comparison is exact, and a null collection is skipped.
            if (ImageAliasManager.ImageAliasCollection != null)
            {
                for (int i = ImageAliasManager.ImageAliasCollection.Count - 1; i >= 0; i--)
                {
                    String nameAlias = ((NameAliasValues)ImageAliasManager.ImageAliasCollection[i]).Name;
                    bool notFound = false;
                    foreach (string name in instance.GetImageNames())
                    {
                        if (name == nameAlias)
                            notFound = true;
                    }
                    if (!notFound)
                        ImageAliasManager.ImageAliasCollection.RemoveAt(i);
                }
            }
        }

        private string[] GetAllImageNames()
        {
            // The array is sized from both counts, and both skip servers whose ImagesSrv is null,
            // so the size matches the fill. For example, 2 local images and a server with 3 images
            // give 5 slots.
            int arrayDim = instance.imageCfg.LocalImages.Count + instance.CountRemoteImg();
            string[] names = new string[arrayDim];
            arrayDim = 0;
            foreach (Image.Image img in instance.imageCfg.LocalImages)
                names[arrayDim++] = "LOCAL." + img.Name;
            foreach (ImageServer srv in instance.imageCfg.RemoteImages)
            {
                if (srv.ImagesSrv != null)
                {
                    foreach (ImageSrv imgS in srv.ImagesSrv)
                        names[arrayDim++] = srv.Name + "." + imgS.Name;
                }
            }
            return names;
        }

        private int CountRemoteImg()
        {
            int num = 0;
            foreach (ImageServer srv in instance.imageCfg.RemoteImages)
            {
                if (srv.ImagesSrv != null)
                    num += srv.ImagesSrv.Count;
            }
            return num;
        }

        private string[] GetLocalImageNames()
        {
            string[] names = new string[instance.imageCfg.LocalImages.Count];
            int cont = 0;
            // Local names get the "LOCAL." prefix that GetImageLayerInfoAlias recognises.
            foreach (Image.Image img in instance.imageCfg.LocalImages)
                names[cont++] = "LOCAL." + img.Name;
            return names;
        }

        private string GetLocalImageLayerInfoAlias(string imageName)
        {
            foreach (Image.Image img in instance.Image.LocalImages)
            {
                // Comparison ignores case and surrounding spaces. Returns the image's LayerInfo,
                // or "" when no local image matches.
                if (img.Name.Trim().ToUpper().Equals(imageName.Trim().ToUpper()))
                    return img.LayerInfo;
            }
            return "";
        }
        private string GetRemoteImageLayerInfoAlias(string serverName, string imageName)
        {
            foreach (ImageServer srv in instance.Image.RemoteImages)
            {
                // Remote image servers are searched first. When none of them gives a match, WMS
                // providers are searched.
                if (srv.Name.Trim().ToUpper().Equals(serverName.Trim().ToUpper()))
                {
                    foreach (ImageSrv img in srv.ImagesSrv)
                    {
                        if (img.Name.Trim().ToUpper().Equals(imageName.Trim().ToUpper()))
                            return img.LayerInfo;
                    }
                }
            }
            return GetWmsImageLayerInfoAlias(serverName, imageName);
        }

        private string GetWmsImageLayerInfoAlias(string serverName, string imageName)
        {
            foreach (Image.WMS.WmsImageProvider prov in instance.Image.WmsImageProviders)
            {
                if (prov.Name.Trim().ToUpper().Equals(serverName.Trim().ToUpper()))
                {
                    foreach (Image.WMS.WmsImage img in prov.Images)
                    {
                        // For WMS providers the image's own name serves as the layer info alias.
                        if (img.Name.Trim().ToUpper().Equals(imageName.Trim().ToUpper()))
                            return img.Name;
                    }
                }
            }
            return "";
        }

        private void OnDataConfigurationChanged(object sender, DataConfigurationChangedEventArgs e)
        {
            // Under the lock, the stale dispatcher is disposed and the aliases are recomputed,
            // which builds a new dispatcher through SyncDataDispatcher.
            lock (syncRoot)
            {
                if (instance.syncDataDispatcher != null)
                {
                    instance.syncDataDispatcher.Dispose();
                    instance.syncDataDispatcher = null;
                }
                instance.UpdateLayerAlias();
            }
            // The event is raised after the lock is released, so handlers do not run while holding
            // syncRoot.
            RaiseEventDataConfigurationChanged();
        }

        #endregion
    }
}
