/*
 * Exposes an XML data file whose records carry WKT geometry as an IVectorSource. Assigning
 * SourceUri loads everything at once: the path is split on semicolons, the first .xml entry
 * becomes the data file, an .xsd schema is looked for beside it, and each schema table becomes a
 * LayerMetadata. A single CroquisWKTFile is then built from the schema, the data file and that
 * metadata list. Afterwards most layer operations resolve the layer name against that file's
 * metadata and forward to it, throwing ArgumentException for unknown names. Edit-step calls and a
 * few queries instead do nothing, or return empty or null results, while no file is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Data;

using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Sources;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Vector.Sources;

namespace ZenlaVo.Common.Vector.StdCroquisWktVectorSource
{
    public class StdCroquisWKTVectorSource : IVectorSource
    {
        /// <summary>
        /// These message fields are static and not readonly, so the static constructor below is
        /// free to reassign them before any instance reads them.
        /// </summary>
        private static string MSG_FileDoesNotExist = "No existe el archivo";
        private static string MSG_LayerNotFound = "No se encontró la capa";
        private static string MSG_NoSchemaFound = "ATENCIÓN: No se ha encontrado ningún archivo con el esquema XML.\nTodos los valores serán de tipo string.";

        static StdCroquisWKTVectorSource()
        {
            // A static constructor runs once, before the type is first used, so whatever
            // Helpers.TranslateMessages does for this type is finished before any instance exists.
            Helpers.TranslateMessages<StdCroquisWKTVectorSource>();
        }

        private readonly ILogger logger;
        private readonly INotification notification;
        private readonly IGeoTrfFactory geoTrfFactory;
        private readonly IGeometryLibrary geometryLibrary;
        private readonly IPreferencesManager preferencesManager;

        private Uri sourceUri;
        /// <summary>
        /// Stays null until a load reaches LoadGeometries; every forwarding method below either
        /// checks it or goes through GetCroquisFile, which throws when it is null.
        /// </summary>
        private CroquisWKTFile croquisFile = null;

        /// <summary>
        /// LoadSchema assigns a new list on each load, and that new list is the one handed to
        /// CroquisWKTFile, so metadata from an earlier load is dropped.
        /// </summary>
        private List<LayerMetadata> metadatas = new List<LayerMetadata>();

        public StdCroquisWKTVectorSource(
            ILogger logger,
            INotification notification,
            IGeoTrfFactory geoTrfFactory,
            IGeometryLibrary geometryLibrary,
            IPreferencesManager preferencesManager,
            bool readOnly = false)
        {
            this.logger = logger;
            this.notification = notification;
            this.geoTrfFactory = geoTrfFactory;
            this.geometryLibrary = geometryLibrary;
            this.preferencesManager = preferencesManager;

            // ReadOnly is copied into each LayerMetadata and AttributeInfo only while the schema
            // is loaded, so it must be set before SourceUri for it to take effect.
            ReadOnly = readOnly;
        }

        #region IVectorSource

        public Uri SourceUri
        {
            get { return sourceUri; }
            set
            {
                sourceUri = value;
                // Loading happens synchronously inside the setter; a null Uri throws
                // NullReferenceException here, and LocalPath turns a file URI into the plain path
                // that LoadData splits.
                LoadData(sourceUri.LocalPath);
            }
        }

        /// <summary>
        /// Las capas disponibles.
        /// </summary>
        public LayerMetadata[] LayerMetadatas
        {
            get { return metadatas.ToArray(); }
        }

        /// <summary>
        /// Las capas disponibles.
        /// </summary>
        public string[] Layers
        {
            // Only tables with a WKT column count as layers; attribute-only tables still appear in
            // LayerMetadatas but are filtered out here because their EntityType is None.
            get { return metadatas.Where(metadata => metadata.EntityType != GeometryType.None).Select(metadata => metadata.LayerName).ToArray(); }
        }

        public bool ReadOnly { get; set; }

        public bool Open()
        {
			throw new NotImplementedException();
        }

        public bool OpenConnection()
        {
			throw new NotImplementedException();
        }

        public GeometryType GetGeometryType(string layerName)
        {
            throw new NotImplementedException();
        }

        public LayerMetadata GetMetadata(string layerName)
        {
            // Matches InternalName ignoring case, and returns null rather than throwing when no
            // layer matches.
            return metadatas.FirstOrDefault(metadata => string.Compare(metadata.InternalName, layerName, true) == 0);
        }

        public void NewEditStep(int editStepId)
        {
            // The edit-step methods here and below simply do nothing when no file has been loaded,
            // instead of throwing as GetCroquisFile would.
            if (croquisFile != null)
            {
                croquisFile.NewEditStep(editStepId);
            }
        }

        public void CommitEditStep(EditStepChanges changes)
        {
            if (croquisFile != null)
            {
                croquisFile.CommitEditStep(changes);
            }
        }

        public void CancelEditStep()
        {
            if (croquisFile != null)
            {
                croquisFile.CancelEditStep();
            }
        }

        public void Undo(int editStepId, EditStepChanges changes)
        {
            if (croquisFile != null)
            {
                croquisFile.Undo(editStepId, changes);
            }
        }

        public void Redo(int editStepId, EditStepChanges changes)
        {
            if (croquisFile != null)
            {
                croquisFile.Redo(editStepId, changes);
            }
        }

        public void ClearAllEditSteps()
        {
            if (croquisFile != null)
            {
                croquisFile.ClearAllEditSteps();
            }
        }

        public void InitializeEditSteps()
        {
            if (croquisFile != null)
            {
                croquisFile.InitializeEditSteps();
            }
        }

        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, int maxGeometries, DateTime? date)
        {
            // Only the layer name and extension are passed on, so srid, maxGeometries and date do
            // not change what this overload returns.
            return GetCroquisFile(layerName).GetGeometries(layerName, extension);
        }

        public IList<IGeometryEntity> GetGeometries(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            return GetCroquisFile(layerName).GetGeometries(layerName, filter);
        }

        public IGeometryEntity GetGeometry(string layerName, long id)
        {
            return GetCroquisFile(layerName).GetGeometry(layerName, id);
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName)
        {
            return GetCroquisFile(layerName).GetAllGeometries(layerName);
        }

        public IList<IGeometryEntity> GetAttributes(string tableName, IDictionary<string, string> filter, DateTime? date)
        {
            return GetCroquisFile(tableName).GetAttributes(tableName, filter);
        }

        public void UpdateAttributes(string tableName, IGeometryEntity values)
        {
            // The metadata lookup comes first; if the name is unknown it yields null and
            // GetCroquisFile then throws ArgumentException before any update is attempted.
            var metadata = GetMetadata(tableName);

            GetCroquisFile(tableName).UpdateAttributes(tableName, metadata, values);
        }

        public string[] GetFiles(string layerName)
        {
            List<string> retVal = new List<string>();

            // The result depends only on whether a file is loaded: one element, the data file
            // path, for any layerName, or an empty array.
            if (croquisFile != null)
            {
                retVal.Add(croquisFile.FilePath);
            }

            return retVal.ToArray();
        }

        public bool LayerModified(string layerName)
        {
            return GetCroquisFile(layerName).LayerModified(layerName);
        }

        public BoxEntity GetExtension(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            BoxEntity retVal = null;

            // Unlike the geometry queries, this returns null when nothing is loaded instead of
            // throwing.
            if (croquisFile != null)
            {
                retVal = croquisFile.GetExtension(layerName, filter);
            }

            return retVal;
        }

        public bool OpenSource()
        {
            throw new NotImplementedException();
        }

        public string ConnectionString { get; set; }

        public IGeometryEntity CreateGeometry(string layerName, IGeometryEntity newEntity)
        {
            return GetCroquisFile(layerName).CreateGeometry(layerName, newEntity);
        }

        public bool UpdateGeometry(string layerName, IGeometryEntity entity)
        {
            return GetCroquisFile(layerName).UpdateGeometry(layerName, entity);
        }

        public bool DeleteGeometry(string layerName, IGeometryEntity geometryEntity)
        {
            return GetCroquisFile(layerName).DeleteGeometry(layerName, geometryEntity);
        }

        public void Delete(string layerName, IDictionary<string, object> criteria)
        {
            throw new NotImplementedException();
        }

        public void Insert(string layerName, IEnumerable<IGeometryEntity> entities)
        {
            throw new NotImplementedException();
        }

        public void UnloadSource()
        {
        }

        public void UnloadProvider()
        {
        }

        public void UnloadLayer(string layerName)
        {
			if (croquisFile != null)
			{
				croquisFile.UnloadLayer(layerName);
			}
		}

        public bool Save(string layerName)
        {
            return GetCroquisFile(layerName).Save(layerName);
        }

        public void SaveAs(string layerName, string fileName)
        {
            GetCroquisFile(layerName).SaveAs(layerName, fileName);
        }

        public void SaveAs(string layerName, string fileName, IList<IGeometryEntity> entities)
        {
            GetCroquisFile(layerName).SaveAs(layerName, fileName, entities);
        }

        public int GetSourceSridForPoint(string layerName, DoublePoint wgs84LonLatPoint)
        {
            // Every layer is in the file's SRID (its METADATA), whatever point is asked about.
            var metadata = GetMetadata(layerName);
            // An unknown layer name gives 0 rather than an exception.
            return metadata == null ? 0 : metadata.SRID;
        }

        public void SaveToShape(LayerMetadata metadata, int srid, string fileName)
        {
            // The shape writer is given the target srid, while the entities are read by
            // InternalName through GetAllGeometries, which throws for an unknown layer.
            var saver = new SaveToShape(notification, geoTrfFactory, srid);
            var entities = GetAllGeometries(metadata.InternalName);

            // The extension is forced, so "out/plots.dbf" or "out/plots" both become
            // "out/plots.shp".
            string outFilename = Path.ChangeExtension(fileName, ".shp");

            saver.Save(metadata, entities, outFilename);
        }

        #endregion //IVectorSource

        #region Carga de datos

        /// <summary>
        /// Carga la fuente de datos (los archivos XML).
        /// </summary>
        /// <param name="path">El nombre del archivo.</param>
        private void LoadData(string path)
        {
            // A path such as "a.xsd;b.xml" splits into two entries; only the extension of each
            // entry decides its role.
            var files = path.Split(new[]{';'});

            if (files.Length == 0)
            {
                return;
            }

            string schemaFilename = "";
            string datasFileName = "";

            //buscamos el xml
            foreach (var file in files)
            {
                // The first entry ending in .xml becomes the data file; later .xml entries are
                // ignored, and with none the load stops without changing croquisFile.
                if (Helpers.Compare(Path.GetExtension(file), ".xml", true) == 0)
                {
                    datasFileName = file;
                    break;
                }
            }
            if (string.IsNullOrEmpty(datasFileName))
            {
                return;
			}
			// The schema is looked for beside the data file in a fixed order: for "data/plot.xml"
			// first "data/plot.xsd", then "data/Declaracion.xsd", then "data/Declaracion.wkt.xsd";
			// the first that exists wins.
			if (string.IsNullOrEmpty(schemaFilename))
            {
                //cambiar la extensión
                var schemaPath = Path.ChangeExtension(datasFileName, ".xsd");

                if (File.Exists(schemaPath))
                {
                    schemaFilename = schemaPath;
                }
				else
				{
					//Lo efectuamos sobre el directorio Declaracion
					schemaPath = Path.Combine(Path.GetDirectoryName(datasFileName), "Declaracion.xsd");

					if (File.Exists(schemaPath))
					{
						schemaFilename = schemaPath;
					}
					else
					{
						schemaPath = Path.Combine(Path.GetDirectoryName(datasFileName), "Declaracion.wkt.xsd");
						if (File.Exists(schemaPath))
						{
							schemaFilename = schemaPath;
						}
					}
				}
            }
			if (string.IsNullOrEmpty(schemaFilename))
            {
	            logger.Log(LoggerLevel.Warning, MSG_NoSchemaFound);
                // With no schema found, the first path entry is read as the schema instead; for
                // "a.xsd;b.xml" that is "a.xsd", and for a lone "b.xml" it is the data file
                // itself.
                schemaFilename = files[0];
            }

			// The order matters: LoadSchema fills metadatas, which LoadGeometries passes to the
			// new CroquisWKTFile.
			var schemaDataSet = LoadSchema(schemaFilename);
			LoadGeometries(schemaDataSet, datasFileName);
        }

		/// <summary>
		/// Carga los metadatos desde el xsd.
		/// </summary>
		/// <param name="fileName">El nombre del archivo.</param>
		/// <returns>El DataSet con los datos de los metadatos de las capas.</returns>
		private DataSet LoadSchema(string fileName)
		{
			if (!File.Exists(fileName))
			{
				// Loading aborts here with no state changed, so an earlier croquisFile and
				// metadatas remain in place.
				throw new ApplicationException(MSG_FileDoesNotExist + " " + fileName);
			}

			DataSet dataSet = new DataSet();
			// Only the schema is read, so the DataSet holds table and column definitions but no
			// rows.
			dataSet.ReadXmlSchema(fileName);

			metadatas = new List<LayerMetadata>();

			foreach (DataTable table in dataSet.Tables)
			{
				// The METADATA table is not a layer and gets no LayerMetadata; every other table
				// does, whether or not it has geometry.
				if (Helpers.Compare(table.TableName, "METADATA", true) != 0)
				{
					metadatas.Add(GetMetadata(table));
				}
			}

			return dataSet;
		}

        /// <summary>
        /// Carga los datos desde XML.
        /// </summary>
        /// <param name="dsSchema">The ds schema.</param>
        /// <param name="fileName">El nombre del archivo.</param>
		private void LoadGeometries(DataSet dsSchema, string fileName)
		{
			// Replaces any previously loaded file; GetCroquisFile and the forwarding methods use
			// only this instance from now on.
			croquisFile = new CroquisWKTFile(dsSchema, fileName, metadatas, notification, geoTrfFactory, geometryLibrary, preferencesManager);
		}

		/// <summary>
		/// Obtiene los metadatos desde una tabla del esquema.
		/// </summary>
		/// <param name="table">La tabla del esquema.</param>
		/// <returns>Los metadatos de la tabla.</returns>
		private LayerMetadata GetMetadata(DataTable table)
        {
            // The geometry type and attribute list come from the table's columns, and ReadOnly
            // decides both ReadOnly and CanSave, so a read-only source gives CanSave false.
            LayerMetadata metadata = new LayerMetadata
            {
                InternalName = table.TableName,
                EntityType = GetGeometryType(table.Columns),
                ReadOnly = ReadOnly,
                CanOverlap = false,
                AttributeInfos = GetAttributeInfos(table.Columns),
                CanSave = !ReadOnly,
                CanSaveAs = false,
                CanExportToShape = true,
                CanExportToKML = true,
                CanExportToCroquis = false
            };

            return metadata;
        }

        /// <summary>
        /// Gets the type of the geometry.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <returns></returns>
        private static GeometryType GetGeometryType(DataColumnCollection columns)
        {
            // The WKT column is the only thing checked: any table that has it is reported as
            // Polygon, whatever shapes its data holds.
            if (!columns.Contains("WKT"))
            {
                return GeometryType.None;
            }

            return GeometryType.Polygon;
        }

        /// <summary>
        /// Gets the attribute infos.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <returns></returns>
        private AttributeInfo[] GetAttributeInfos(DataColumnCollection columns)
        {
            List<AttributeInfo> retVal = new List<AttributeInfo>();

            foreach (DataColumn col in columns)
            {
                // WKT holds the geometry, so it is left out of the attribute list; the name check
                // ignores case.
                if (string.Compare(col.ColumnName, "WKT", true) != 0)
                {
                    string[] enumeration;
                    List<string> acceptableValues = null;
                    GetColType(col, out enumeration);
                    // An empty or absent enumeration leaves Enumeration null, meaning any value is
                    // accepted, rather than an empty list.
                    if (enumeration != null && enumeration.Length > 0)
                    {
                        acceptableValues = new List<string>();
                        acceptableValues.AddRange(enumeration);
                    }

                    retVal.Add(new AttributeInfo
                    {
                        Name = col.ColumnName,
                        ReadOnly = ReadOnly,
                        Enumeration = acceptableValues,
                        TypeFullName = col.DataType.FullName,
                        MaxLength = col.MaxLength,
                        DefaultValue = col.DefaultValue,
                        AutoIncrement = col.AutoIncrement,
                        AutoIncrementSeed = col.AutoIncrementSeed,
                        AutoIncrementStep = col.AutoIncrementStep,
                    });
                }
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Gets the type of the col.
        /// </summary>
        /// <param name="dc">The dc.</param>
        /// <param name="enumeration">The enumeration.</param>
        /// <returns></returns>
        private static Type GetColType(DataColumn dc, out string[] enumeration)
        {
            // DataColumn keeps the XSD simple type, including any enumeration facet, in a
            // non-public SimpleType property, which is only reachable through reflection.
            PropertyInfo prop = dc.GetType().GetProperty(
            "SimpleType", BindingFlags.NonPublic | BindingFlags.Instance);
            enumeration = null;

            // We could have failed due to a security error.
            if (prop != null)
            {
                // The property is there, but it's NonPublic
                object retValue;
                try
                {
                    retValue = prop.GetValue(dc, null);
                }
                catch
                {
                    // Any path that cannot read the facet still returns the declared DataType;
                    // every exit of this method returns that same type, and enumeration stays
                    // null.
                    return dc.DataType;
                }

                if (retValue != null)
                {
                    // The facet's value lists the allowed values separated by spaces, held in a
                    // non-public field whose name differs between runtimes.
                    FieldInfo propEn = retValue.GetType().GetField("enumeration", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (propEn == null)
                    {
                        // Mono's System.Data names the field _enumeration.
                        propEn = retValue.GetType().GetField("_enumeration", BindingFlags.NonPublic | BindingFlags.Instance);
                    }

                    if (propEn != null)
                    {
                        try
                        {
                            // For example, a field value of "A B C" gives the enumeration ["A",
                            // "B", "C"], and an empty value leaves it null.
                            string enString = propEn.GetValue(retValue).ToString();
                            if (!string.IsNullOrEmpty(enString))
                            {
                                enumeration = enString.Split(' ');
                            }
                        }
                        catch
                        {
                            // A failure while reading the field leaves enumeration null, so the
                            // column is treated as having no list of allowed values.
                            return dc.DataType;
                        }
                    }
                }
            }

            // In any other case return the declared type
            return dc.DataType;
        }

        #endregion //Carga de datos

        /// <summary>
        /// Obtiene el archivo que contiene la geometría de la capa seleccionada.
        /// </summary>
        /// <param name="layerName">El nombre de la capa.</param>
        /// <returns>El archivo que contiene la geometría de la capa seleccionada.</returns>
        internal CroquisWKTFile GetCroquisFile(string layerName)
        {
            if (croquisFile != null)
            {
                // The name is checked against the loaded file's own Metadatas, ignoring case, so
                // it must match an InternalName.
                foreach (var mdata in croquisFile.Metadatas)
                {
                    if (string.Compare(mdata.InternalName, layerName, true) == 0)
                    {
                        return croquisFile;
                    }
                }
            }

            // Both an unloaded source and an unknown layer name end here with ArgumentException.
            throw new ArgumentException(MSG_LayerNotFound + " " + layerName);
        }
    }
}
