using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ZenlaVo.Common.KmlLibrary;
using ZenlaVo.Common.KmlLibrary.Abstract;
using ZenlaVo.Common.KmlLibrary.ExtendedData;
using ZenlaVo.Common.KmlLibrary.Feature;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.Sources.Kml;

namespace ZenlaVo.Common.Vector.KML
{
    /// <summary>
    /// Se utiliza para guardar las rutas de los archivos kml
    /// </summary>
    public class KMLProviderInnerSettings
    {
        /// <summary>
        /// Se necesita el constructor para serializar/deserializar
        /// </summary>
        public KMLProviderInnerSettings()
        {
            this.Paths = new List<string>();
        }

        /// <summary>
        /// Rutas de los archivos kml.
        /// </summary>
        [XmlArrayItem("Path")]
        public List<string> Paths { get; set; }
    }

    public class KMLProviderSettings : ProviderSettings<KMLProviderInnerSettings>
    {

    }
    /// <summary>
    /// Permite obtener datos de un archivos o varios archivos KML o KMZ
    /// </summary>
    public class KMLProvider : IVectorProvider
    {
        #region MSG
        private static string MSG_KMLFiles = "Archivos KML";
        private static string MSG_KMZFiles = "Archivos KMZ";
        private static string MSG_AllFiles = "Todos los archivos";
        private static string MSG_LayerNotFound = "No se encontró la capa";
        private static string MSG_LayerChangeForbidden = "Sólo se permite cambiar la estructura de una capa cuando está vacía";
        private static string MSG_Select = "Seleccione";
        private static string MSG_Opening = "Abriendo";
        #endregion

        #region Variables
        /// <summary>
        /// Indica si ya se registraron los Settings del proveedor
        /// </summary>
        private static bool registeredSettings;

        /// <summary>
        /// Libreria de geometría.
        /// </summary>
        private readonly IGeometryLibrary geometryLibrary;

        /// <summary>
        /// Objeto que permite crear el proyector
        /// </summary>
        private readonly IGeoTrfFactory geoTrfFactory;

        /// <summary>
        /// Manejador de notificaciones.
        /// </summary>
        private readonly INotification notification;

        /// <summary>
        /// Proveedor para seleccionar los archivos a abrir.
        /// </summary>
        private readonly IOpenFileProvider openFileProvider;

        /// <summary>
        /// Informacion general del proveedor.
        /// </summary>
        private readonly VectorProviderInfo providerInfo;

        /// <summary>
        /// Implementa el contrato IXmlSerializationFactory
        /// </summary>
        private readonly IXmlSerializationFactory xmlSerializationFactory;

        /// <summary>
        /// Lista de archivos KML cargados.
        /// </summary>
        private List<KMLFile> kmlFiles;

        /// <summary>
        /// Lista de rutas de los archivos KML tal como se guardaron en la configuración.
        /// </summary>
        private List<string> settingsPaths;
        #endregion

        #region Constructor
        /// <summary>
        /// Inicializa una nueva instancia de <see cref="KMLProvider"/>.
        /// </summary>
        public KMLProvider(IOpenFileProvider openFileProvider, INotification notification, IGeoTrfFactory geoTrfFactory, IDependencyContainer container, IGeometryLibrary geometryLibrary,
            IXmlSerializationFactory xmlSerializationFactory)
        {
            this.openFileProvider = openFileProvider;
            this.notification = notification;
            this.geoTrfFactory = geoTrfFactory;
            this.geometryLibrary = geometryLibrary;
            this.xmlSerializationFactory = xmlSerializationFactory;
            this.kmlFiles = new List<KMLFile>();

            this.providerInfo = new VectorProviderInfo
            {
                Name = this.Name,
                DisplayName = this.DisplayName,
                HintAllowReselectLayers = true,
                ReadOnly = true,
                SupportsTemporality = false
            };


            // The settings type is registered with the container only once per process. If
            // registration throws, the flag stays false and the next constructor tries again.
            if (!registeredSettings)
            {
                // register settings for this provider
                try
                {
                    container.AddComponent("KMLProviderSettings", typeof(IProviderSettings), typeof(KMLProviderSettings),
                    Lifestyle.Transient);
                    registeredSettings = true;
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Propiedades

        /// <summary>
        /// Identificador del proveedor
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Url con los paths de los archivos KML/KMZ
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// Retrieves the available layers in the provider.
        /// </summary>
        /// <value>An array with the available layers in the provider</value>
        public string[] Layers => this.kmlFiles.Where(file => file.Metadata.EntityType != GeometryType.None).Select(file => file.Metadata.LayerName).ToArray();
        #endregion

        #region Métodos

        #region Open

        /// <summary>
        /// Abre los archivos KML y KMZ incluidos en la propiedad Uri
        /// </summary>
        /// <returns>True si se abrió exitosamente el archivo y False en caso contrario</returns>
        public bool Open()
        {
            this.kmlFiles = new List<KMLFile>();
            // Url.LocalPath holds every file path joined by ';'; empty entries are dropped, so a
            // trailing or doubled separator adds no file. Paths are lower-cased before reading,
            // and the file-name layer names derived below inherit that casing.
            var uriList = this.Url.LocalPath.ToLowerInvariant().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            // With no path there is nothing to open, and the previous file list has already been
            // replaced by an empty one.
            if (uriList.Length == 0)
                return false;

            var msg = $"{MSG_Opening} {MSG_KMLFiles}";
            using (var region = this.notification.Begin(msg))
            {
                foreach (var uristring in uriList)
                {
                    var kml = new KMZReader(this.xmlSerializationFactory).ReadFile(uristring);
                    var listaSchema = kml.GetListSchema();
                    // A document without schemas becomes a single layer named after the file,
                    // holding all of its top-level features in one folder.
                    if (listaSchema.Count < 1)
                    {
                        var folder = new Folder { Features = kml.Features };
                        var fileNamewithExtension = uristring.Split('\\', '/');
                        // The layer name is the text after the last backslash or slash, up to
                        // the first dot; for "c:\maps\rivers.v2.kml" it is "rivers".
                        var fileName = fileNamewithExtension[fileNamewithExtension.Length - 1].Split('.')[0];
                        msg = $"{MSG_Opening} {uristring}";
                        region.SendMessage(msg);
                        var file = this.GetKmlFile(fileName, uristring, folder);
                        this.kmlFiles.Add(file);
                    }
                    else
                    {
                        //Se hace conjetura que todas las capas están configuradas bajo Document, teniendo en la raiz 
                        //Schemas y Fierders.
                        //Por cada schema encontrado asumimos que hay al menos un placemark que lo utiliza.
                        var schemaPlaceMarksmap = new Dictionary<string, List<Placemark>>();
                        var firstLayerOfFile = this.kmlFiles.Count;
                        foreach (var schema in listaSchema)
                        {
                            msg = $"{MSG_Opening} {uristring}";
                            region.SendMessage(msg);
                            var schemaId = schema.id;

                            // Each schema becomes its own layer, named by the schema id, and its
                            // table is created from the schema before any placemark is assigned.
                            var kmlFile = this.GetKmlFile(schemaId, uristring);
                            // Dictionary.Add throws if two schemas in the same file share an id.
                            schemaPlaceMarksmap.Add(schemaId, new List<Placemark>());
                            kmlFile.CreateTable(schema);
                            this.kmlFiles.Add(kmlFile);
                        }

                        //El resto de placemarks, que no se hayan procesado anteriormente se agrupan como es hecho en Folders
                        var placemarks = new List<AFeature>();
                        foreach (var placemark in kml.GetPlacemarks())
                        {
                            if (placemark.ExtendedData != null)
                            {
                                // A placemark joins a schema layer only when its schemaUrl is
                                // exactly "#" plus the layer name. A placemark with no match, or
                                // with no extended data, goes to the file-named catch-all layer.
                                var file = this.kmlFiles.Find(
                                    auxFile => $"#{auxFile.Name}" == placemark.ExtendedData.SchemaData?.schemaUrl);
                                if (file != null)
                                    schemaPlaceMarksmap[file.Name].Add(placemark);
                                else
                                    placemarks.Add(placemark);
                            }
                            else
                                placemarks.Add(placemark);
                        }

                        // The catch-all layer is created only when some placemarks had no schema,
                        // so a file whose placemarks all match schemas adds no layer named after
                        // the file.
                        if (placemarks.Count > 0)
                        {
                            var folder = new Folder();
                            folder.Features = new List<AFeature>();
                            folder.Features.AddRange(placemarks);
                            var fileNamewithExtension = uristring.Split('\\', '/');
                            var fileName = fileNamewithExtension[fileNamewithExtension.Length - 1].Split('.')[0];
                            var file = this.GetKmlFile(fileName, uristring, folder);
                            this.kmlFiles.Add(file);
                        }

                        // This loop runs only over the layers added for this file, and only names
                        // present in this file's schema map receive placemarks. A schema with no
                        // placemarks is left empty.
                        foreach (var file in this.kmlFiles.Skip(firstLayerOfFile))
                        {
                            if (schemaPlaceMarksmap.ContainsKey(file.Name) && schemaPlaceMarksmap[file.Name].Count > 0)
                                file.SetPlacemark(schemaPlaceMarksmap[file.Name]);
                        }

                    }
                    // Empty layers are removed after each file, including schema layers that no
                    // placemark referenced.
                    this.kmlFiles.RemoveAll(file => file.Count < 1);
                }
            }


            return true;
        }

        /// <summary>
        /// Every layer starts in SRID 4326, and the metadata is forced read-only with saving
        /// disabled, matching the provider's ReadOnly flag.
        /// </summary>
        private KMLFile GetKmlFile(string name, string path, Folder folder = null)
        {
            var file = folder == null
                ? new KMLFile(name, path, this.geoTrfFactory, this.notification, this.geometryLibrary, SridInfo.WGS84)
                : new KMLFile(name, path, folder, this.geoTrfFactory, this.notification, this.geometryLibrary, SridInfo.WGS84);

            file.Metadata.CanSave = false;
            file.Metadata.CanSaveAs = false;
            file.Metadata.ReadOnly = true;
            return file;
        }

        /// <summary>
        /// Abre el proveedor de manera asincrona
        /// </summary>
        /// <param name="userData">Datos específicos de quien realiza el llamado</param>
        /// <param name="callback">Método del llamador a llamar al finalizar la operación</param>
        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
            // The file is read synchronously on the calling thread, and the callback reports
            // what Open returned.
            var result = this.Open();
            callback(new OpenAsyncState
            {
                UserData = userData,
                Provider  = this,
                Result = result
            });
        }

        #endregion

        /// <summary>
        /// Permite cancelar una petición realizada al proveedor
        /// </summary>
        public void CancelRequest()
        {
        }

        /// <summary>
        /// El proveedor ha finalizado su tarea y se su va a desaparecer se debe utilizar para liberar
        /// recursos ocupados por el proveedor
        /// </summary>
        public void UnloadProvider()
        {
            foreach (var file in this.kmlFiles)
                file.Unload();

            this.kmlFiles.Clear();
        }
        /// <summary>
        /// Devuelve el nombre del proveedor el cual debe ser invariante
        /// </summary>
        public string Name => "KML";

        /// <summary>
        /// Devuelve el nombre que es mostrado en la interface. Si se se utiliza algun recurso
        /// que dependa de la interface este nombre puede ser gestionado por dicho recurso
        /// </summary>
        public string DisplayName => "Archivos KML";

        /// <summary>
        /// Devuelve <b>true</b> si el proveedor sirve datos en un formato tesalado como puede ser un WMS,
        /// <b>false</b> en caso contrario.
        /// </summary>
        public bool Tiled => false;

        /// <summary>
        /// Determina el listado de tablas.
        /// </summary>
        public string[] Tables => this.kmlFiles.Where(file => file.Metadata.EntityType == GeometryType.None).Select(file => file.Metadata.LayerName).ToArray();

        /// <summary>
        /// Devuelve las propiedades de configuración del proveedor de una capa
        /// </summary>
        /// <returns></returns>
        public VectorProviderInfo GetProviderInfo()
        {
            return this.providerInfo;
        }

        /// <summary>
        /// Permite configurar el proveedor
        /// </summary>
        /// <returns><b>true</b> si la confiuguración no fue cancelada, <b>false</b> en caso contrario.</returns>
        public bool ConfigureOpen()
        {
            string msg = $"{MSG_Select} {MSG_KMLFiles}";
            string filter = $"{MSG_KMLFiles} (*.kml)|*.kml|"
                          + $"{MSG_KMZFiles} (*.kmz)|*.kmz|"
                          + $"{MSG_AllFiles} (*.*)|*.*";
            return this.openFileProvider.Open(this, msg, filter, true);
        }

        /// <summary>
        /// Guarda en XML la ruta donde se encuentra los archivos KML/KMZ
        /// </summary>
        /// <param name="projectName">Ruta del proyecto actual.</param>
        /// <param name="providerProperties">Propiedades del proveedor</param>
        public void StoreSettings(string projectName, VectorProviderProperties providerProperties)
        {
            // Coloca la ruta relativa de los archivos Kml\kmz

            List<string> paths = null;
            if (this.Url != null)
            {
                // The same ';'-separated list that Open reads. Split here keeps empty entries,
                // unlike in Open, so a trailing ';' yields an empty token.
                var pathTokens = this.Url.LocalPath.Split(';').ToList();

                // The paths from the first save, or those loaded by LoadSettings, are kept as the
                // reference. Later saves pair them with the current Url by position.
                if (this.settingsPaths == null)
                    this.settingsPaths = pathTokens;
                else if (this.settingsPaths.Count < pathTokens.Count)
                    this.settingsPaths = this.settingsPaths.Concat(pathTokens.Skip(this.settingsPaths.Count)).ToList();

                // Without a project name the reference directory is an empty string.
                string referencePath = string.IsNullOrEmpty(projectName)?string.Empty:
                     System.IO.Path.GetDirectoryName(projectName)
                     ;
                // A stored path containing '%' is written back unchanged, so environment-variable
                // paths survive a save. Any other path is rewritten relative to the project
                // folder. Paths added since the reference was taken are appended to it first.
                paths = this.settingsPaths.Zip(pathTokens, (path, fileName) => path.Contains("%")?path
                    :Helpers.RelativePath(referencePath, fileName)).ToList();
            }
            // When Url is null, Paths is set to null, replacing the empty list the settings
            // constructor created.
            providerProperties.Settings = new KMLProviderSettings
            {
                Settings =
                {
                    Paths = paths
                }
            };
        }
        /// <summary>
        /// Carga la configuración del proveedor
        /// </summary>
        /// <param name="projectName">Ruta del proyecto actual.</param>
        /// <param name="properties">Propiedades del proveedor actual a abrir.</param>
        public void LoadSettings(string projectName, VectorProviderProperties properties)
        {
            // This cast throws InvalidCastException if Settings holds another provider's settings
            // type. Null settings return early and leave the state unchanged.
            var settingsValues = (KMLProviderSettings)properties.Settings;
            if (settingsValues == null)
                return;

            // These raw paths, possibly with '%' variables, are kept so StoreSettings can write
            // them back unchanged.
            this.settingsPaths = settingsValues.Settings.Paths;

            // Environment variables are expanded before the paths are made absolute against the
            // project and joined with ';' into the Url that Open reads.
            string[] paths = this.settingsPaths.Select(Environment.ExpandEnvironmentVariables).ToArray();

            string path = Helpers.ListToString(Helpers.GetAbsolutePaths(projectName, paths), ";");
            try
            {
                // If the joined path is not a valid Uri, the error is only logged and Url keeps
                // its previous value.
                this.Url = new Uri(path);
            }
            catch (UriFormatException fe)
            {
                ExceptionHandler.LogException(new Exception("Uri incorrecta: " + path, fe));
            }
        }

        /// <summary>
        ///   Obtiene la información de metadatos de la capa.
        /// </summary>
        /// <param name="layerName"> Nombre de la capa. </param>
        /// <returns> Metadatos de la capa </returns>
        public LayerMetadata GetMetadata(string layerName)
        {
            return this.kmlFiles.Where(file => Helpers.Compare(file.Metadata.LayerName, layerName, true) == 0).Select(file => file.Metadata).FirstOrDefault();
        }

        /// <summary>
        ///   Asigna un alias a la capa.
        /// </summary>
        /// <param name="internalLayerName"> Nombre interno de la capa. </param>
        /// <param name="alias"> Alias asignado a la capa </param>
        public void AssignAlias(string internalLayerName, string @alias)
        {
            foreach (var kmlFile in this.kmlFiles)
            {
                if (Helpers.Compare(kmlFile.Metadata.InternalName, internalLayerName, true) == 0)
                {
                    kmlFile.Metadata.LayerName = alias;
                    return;
                }
            }
        }

        /// <summary>
        ///   Modifica los metadatos de la capa.
        /// </summary>
        /// <param name="layerName"> Nombre de la capa. </param>
        /// <param name="metadata"> Metadatos de la capa </param>
        /// <exception cref="Exception"> Si la capa tiene registros y se intenta cambiar su estructura. </exception>
        public void ModifyLayer(string layerName, LayerMetadata metadata)
        {
            // Callers pass the display name (alias). Lookups by file use the internal name, which
            // GetInternalName resolves; an unknown name is passed through as given.
            layerName = GetInternalName(layerName);
            KMLFile file = this.GetFile(layerName);

            // These four properties are copied before the equality check, so they are applied even
            // when the method then returns or throws.
            file.Metadata.LayerName = metadata.LayerName;
            file.Metadata.CanOverlap = metadata.CanOverlap;
            file.Metadata.CopyOnDivide = metadata.CopyOnDivide;
            file.Metadata.ShareEdges = metadata.ShareEdges;

            // Si no hubo cambio en los metadatos de la estructura, no hay nada qué hacer
            if (file.Metadata.Equals(metadata))
                return;

            // No se puede cambiar la estructura de una capa con registros
            if (file.Count > 0 && !TolerableChangesInMetadata(file.Metadata, metadata))
                throw new Exception(MSG_LayerChangeForbidden);

            file.Metadata.EntityType = metadata.EntityType;
            file.Metadata.SRID = metadata.SRID;
            // The attribute list is rebuilt in the order given by the new metadata.
            file.Metadata.ClearAllAttributes();
            foreach (AttributeInfo attributeInfo in metadata.AttributeInfos)
                file.Metadata.AddAtributeInfo(attributeInfo);
        }

        /// <summary>
        ///   Crea una capa con los metadatos indicados por el usuario. Este proveedor no permite crear capas.
        /// </summary>
        /// <param name="layerMetadata"> Metadatos de la capa </param>
        public bool CreateLayer(LayerMetadata layerMetadata)
        {
            return false;
        }


        /// <summary>
        ///   Obtiene la extensión del total de datos, buscando en todas las capas.
        /// </summary>
        /// <param name="srid"> El sistema de coordenadas del valor de retorno </param>
        /// <returns> La extensión </returns>
        public DoubleBox GetTotalExtension(int srid)
        {
            return GetExtension(null, srid, null, null);
        }


        /// <summary>
        ///   Obtiene la extensión de una capa.
        /// </summary>
        /// <param name="layerName"> El nombre de la capa </param>
        /// <param name="srid"> El sistema de coordenadas del valor de retorno </param>
        /// <returns> La extensión </returns>
        public DoubleBox GetExtension(string layerName, int srid)
        {
            layerName = GetInternalName(layerName);
            return GetExtension(layerName, srid, null, null);
        }

        /// <summary>
        /// Obtiene la  extensión de una capa seleccionada
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <param name="srid">Sistema de coordenadas id geodésico, id proyectado o srid</param>
        /// <param name="criteria">Por cumplir</param>
        /// <param name="date">Por cumplir</param>
        /// <returns>La extensión</returns>
        public DoubleBox GetExtension(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            BoxEntity box = null;
            // A null or empty name means the union of every layer's extent. Layers with no extent
            // are skipped, and the result is null when no layer has one.
            if (!string.IsNullOrEmpty(layerName))
                box = GetFile(layerName).GetExtension(criteria);
            else
                foreach (var kmlFile in kmlFiles)
                {
                    var box1 = kmlFile.GetExtension(criteria);
                    if (box == null)
                        box = box1;
                    else if (box1 != null)
                        box.Expand(box1);
                }

            if ((box != null) && (box.SRID != srid))
            {
                // The box is reprojected only when it is non-null and its SRID differs from the
                // requested one. A null box is returned as null.
                IGeoTrf transformer = geoTrfFactory.CreateProjector(box.SRID, srid, Mallas.WGS_84);
                box = new BoxEntity(srid, transformer.Trf(box));
            }

            return box;
        }

        /// <summary>
        /// Obtiene todos los elementos de una capa seleccionada que caigan dentro de una solicitud
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <param name="srid">Sistema de coordenadas id geodésico, id proyectado o srid</param>
        /// <param name="extension">Extensión de la solicitud</param>
        /// <param name="date">Por cumplir</param>
        /// <returns>Lista de geometrías obtenida</returns>
        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            var file = this.GetFile(layerName);
            if (file.SRID != srid)
            {
                // Si el mapa está en otro sistema de referencia, proyectamos a la capa para
                // poder consultar los objetos geográficos que caen dentro de la extensión dada.
                extension = this.geoTrfFactory.CreateProjector(file.SRID, srid, Mallas.WGS_84).TrfInv(extension);
            }
            return file.GetGeometries(extension, true);
        }

        /// <summary>
        /// Obtiene todos los elementos de una capa seleccionada que caigan dentro de una solicitud en un 
        /// sistema de coordenadas dado
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <param name="srid">Sistema de coordenadas id geodésico, id proyectado o srid</param>
        /// <param name="extension">Extensión de la solicitud</param>
        /// <param name="date">Por cumplir</param>
        /// <returns></returns>
        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            var file = this.GetFile(layerName);
            IGeoTrf transformer = null;
            if (file.SRID != srid)
            {
                // Si el mapa está en otro sistema de referencia, proyectamos a la capa para
                // poder consultar los objetos geográficos que caen dentro de la extensión dada.
                transformer = geoTrfFactory.CreateProjector(file.SRID, srid, Mallas.WGS_84);
                // The same inverse transform is applied to the query extent. The forward transform
                // below then moves the results into the requested SRID.
                extension = transformer.TrfInv(extension);
            }

            var geometries = file.GetGeometries(extension, true);

            // The transformer exists only when the SRIDs differ, so geometries already in the
            // requested system are not touched.
            if (transformer != null)
                Transform(geometries, transformer);

            return geometries;
        }

        /// <summary>
        /// Obtiene todos los elementos de una capa seleccionada que cumplan con ciertos criterios en un 
        /// sistema de coordenadas dado
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <param name="srid">Sistema de coordenadas id geodésico, id proyectado o srid</param>
        /// <param name="criteria">Criterios que deben cumplir las geometrías solicitadas</param>
        /// <param name="date">Por cumplir</param>
        /// <returns>Listas de geometrias obtenidas</returns>
        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            var file = this.GetFile(layerName);
            var geometries = file.GetGeometries(criteria, true);
            if (file.SRID != srid)
            {
                // Si el mapa está en otro sistema de referencia, proyectamos los objetos geográficos
                // al sistema de coordenadas solicitado.
                var geoTrf = this.geoTrfFactory.CreateProjector(file.SRID, srid, Mallas.WGS_84);
                // Reprojection changes the shapes returned by the layer in place through
                // ChangeSRID.
                Transform(geometries, geoTrf);
            }
            return geometries;
        }

        /// <summary>
        /// Obtiene todos los elementos de una capa seleccionada en un sistema de coordinadas dado
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <param name="srid">Sistema de coordenadas id geodésico, id proyectado o srid</param>
        /// <param name="date">Por cumplir</param>
        /// <returns></returns>
        public IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            var file = this.GetFile(layerName);
            var geometries = file.GetAllGeometries();
            if (file.SRID != srid)
            {
                // Si el mapa está en otro sistema de referencia, proyectamos los objetos geográficos
                // al sistema de coordenadas solicitado.
                var geoTrf = this.geoTrfFactory.CreateProjector(file.SRID, srid, Mallas.WGS_84);
                Transform(geometries, geoTrf);
            }
            return geometries;
        }


        /// <summary>
        ///   Obtiene todos los elementos de una capa seleccionada en su sistema de coordinadas actual.
        /// </summary>
        /// <param name="layerName"> Nombre de la capa </param>
        /// <param name="date"> Por cumplir </param>
        /// <returns> Un arreglo de las geometrías </returns>
        public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            var file = GetFile(layerName);
            return file.GetAllGeometries();
        }


        /// <summary>
        ///   Obtiene una geometria por su ID
        /// </summary>
        /// <param name="layerName"> Nombre de la capa </param>
        /// <param name="geometryID"> ID de la geometria </param>
        /// <param name="srid"> Sistema de coordenadas id geodésico, id proyectado o srid </param>
        /// <param name="date"> Por cumplir </param>
        /// <returns> La geometría </returns>
        public IGeometryEntity GetGeometry(string layerName, long geometryID, int srid, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            var geometry = GetFile(layerName).GetGeometry(geometryID);

            if ((geometry != null) && (geometry.Shape != null) && (geometry.Shape.SRID != srid))
            {
                // The projector uses the shape's own SRID rather than the layer's, and shapes with
                // no geometry are returned as they are.
                var geoTrf = this.geoTrfFactory.CreateProjector(geometry.Shape.SRID, srid, Mallas.WGS_84);
                geometry.Shape.ChangeSRID(geoTrf);
            }
            return geometry;
        }


        /// <summary>
        /// Obtiene los atributos de una capa en su sistema de coordinadas actual
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <param name="criteria">Por cumplir</param>
        /// <param name="date">Por cumplir</param>
        /// <returns></returns>
        public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
        {
            layerName = this.GetInternalName(layerName);
            return this.GetFile(layerName).GetGeometries(criteria, true);
        }

        /// <summary>
        /// Quita de la memoria una capa para que no pueda ser usada
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        public void UnloadLayer(string layerName)
        {
            layerName = GetInternalName(layerName);
            // An unknown name is ignored without error.
            int i = IndexOfFile(layerName);
            if (i != -1)
            {
                kmlFiles[i].Unload();
                kmlFiles.RemoveAt(i);
            }
        }

        /// <summary>
        ///   Devuelve los kml/kmz cargados.
        /// </summary>
        /// <param name="layerName"> El nombre de la capa. </param>
        /// <returns> Una lista con las rutas completas a los kml/kmz cargados. </returns>
        public string[] GetFiles(string layerName)
        {
            layerName = GetInternalName(layerName);
            return new string[]
                       {
                           GetFile(layerName).FileName
                       };
        }

        /// <summary>
        ///   Descarga un kml de una capa en especial.
        /// </summary>
        /// <param name="layerName"> el nombre de la capa. </param>
        /// <param name="file"> el nombre completo del archivo kml que se cargó. </param>
        public void UnloadFile(string layerName, string file)
        {
            layerName = GetInternalName(layerName);
            // The file argument is not used; the whole layer is unloaded.
            this.UnloadLayer(layerName);
        }

        /// <summary>
        /// Solicita la información del servidor
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <param name="userData">Información propia del usuario para devolver con el llamado asíncrono</param>
        /// <param name="extension">Extensión de los datos requeridos</param>
        /// <param name="srid">ZenlaVo Id de la geomfetría, o código de EPSG</param>
        /// <param name="date">Fecha de acceso a la versión</param>
        /// <param name="callback">Método a invocar cuando la solicitud haya terminado</param>
        public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
        {
        }

        /// <summary>
        /// Guarda los cambios realizados de forma asíncrona
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <param name="userData">Información propia del usuario para devolver con el llamado asíncrono</param>
        /// <param name="callback">Método a invocar cuando la solicitud haya terminado correctamente. Tendrá el objeto solicitado
        /// o @null si las extensiones son diferentes.</param>
        public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
        {
        }

        /// <summary>
        /// Determina si el proveedor es de solo lectura
        /// </summary>
        /// <returns>true en caso de que si sea de solo lectura false en caso contrario</returns>
        public bool ReadOnly => this.providerInfo.ReadOnly;

        /// <summary>
        /// Lista de atributos de las capas.
        /// </summary>
        /// <param name="layerName">Ruta del archivo.</param>
        /// <returns>Lista de atributos disponibles.</returns>
        public IList<AttributeVisualizationInfo> GetAttributesVisualization(string layerName)
        {
            return null;
        }

        /// <summary>
        /// Obtiene las teselas de una capa. Este proveedor no sirve teselas.
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <param name="extension">Extensión de la solicitud</param>
        /// <param name="srid">Sistema de coordenadas id geodésico, id proyectado o srid</param>
        /// <returns>Siempre null.</returns>
        public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid)
        {
            return null;
        }

        /// <summary>
        /// Solicita una tesela. Este proveedor no sirve teselas.
        /// </summary>
        /// <param name="tileData">Datos de la tesela</param>
        /// <param name="userData">Información propia del usuario para devolver con el llamado asíncrono</param>
        /// <param name="callback">Método a invocar cuando la solicitud haya terminado</param>
        /// <returns>Siempre null.</returns>
        public object RequestTile(TileData tileData, object userData, Action<VectorData> callback)
        {
            return null;
        }

        /// <summary>
        /// Obtiene la capa KML de manera local
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <returns>Una Capa KML</returns>
        private KMLFile GetFile(string layerName)
        {
            var result = TryGetFile(layerName);
            if (result != null)
                return result;
            throw new ArgumentException(MSG_LayerNotFound + " " + layerName);
        }

        /// <summary>
        /// Intenta obtener los datos de la capa
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <returns>Una capa KML</returns>
        private KMLFile TryGetFile(string layerName)
        {
            int i = IndexOfFile(layerName);
            if (i != -1)
                return this.kmlFiles[i];
            return null;
        }

        /// <summary>
        /// Obtiene el indice de donde puede ser localizada la capa KML
        /// </summary>
        /// <param name="layerName">Nombre de la capa.</param>
        /// <returns>Número de la posiciono -1 si no se encuentra.</returns>
        private int IndexOfFile(string layerName)
        {
            for (int i = 0; i < this.kmlFiles.Count; i++)
            {
                // Matching uses the layer's Name, which is the schema id or the file name,
                // compared with case ignored by the third argument. Callers must convert display
                // names first.
                if (Helpers.Compare(this.kmlFiles[i].Name, layerName, true) == 0)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Obtiene el nombre interno que se le ha dado a una capa
        /// </summary>
        /// <param name="layerName">Nombre externo de la capa</param>
        /// <returns>Nombre interno de la capa.</returns>
        private string GetInternalName(string layerName)
        {
            foreach (var kmlFile in this.kmlFiles)
            {
                // The first layer whose display name matches, ignoring case, wins. A name matching
                // no alias is returned as given, so internal names also work.
                if (Helpers.Compare(kmlFile.Metadata.LayerName, layerName, true) == 0)
                    return kmlFile.Metadata.InternalName;
            }

            return layerName;
        }

        /// <summary>
        /// Permite saber si los cambios que se pretenden hacer a los metadatos de una capa no afectan su forma interna
        /// </summary>
        /// <param name="metadata1">Metadatos con cambios.</param>
        /// <param name="metadata2">Metadatos de control.</param>
        /// <returns>True en caso de que la forma no varie.</returns>
        private static bool TolerableChangesInMetadata(LayerMetadata metadata1, LayerMetadata metadata2)
        {

            // Attributes are compared by position, so the same attributes in a different order
            // count as a structural change.
            if (metadata1.EntityType != metadata2.EntityType
                    || metadata1.SRID != metadata2.SRID
                    || metadata1.AttributeInfos.Length != metadata2.AttributeInfos.Length)
                return false;
            for (int i = 0; i < metadata1.AttributeInfos.Length; i++)
            {
                AttributeInfo a1 = metadata1.AttributeInfos[i];
                AttributeInfo a2 = metadata2.AttributeInfos[i];
                if (a1.Name != a2.Name || a1.TypeFullName != a2.TypeFullName)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Permite hacer la transofrmación de las coordenadas de los objetos 
        /// </summary>
        /// <param name="geometries">Lista de objetos por transformar.</param>
        /// <param name="geoTrf">Proyección de los datos.</param>
        private static void Transform(IEnumerable<IGeometryEntity> geometries, IGeoTrf geoTrf)
        {
            // A null list is accepted and does nothing, and entries without a Shape are skipped.
            if (geometries == null)
                return;
            foreach (var geometry in geometries)
            {
                if (geometry.Shape != null)
                    geometry.Shape.ChangeSRID(geoTrf);
            }
        }
        #endregion
    }
}
