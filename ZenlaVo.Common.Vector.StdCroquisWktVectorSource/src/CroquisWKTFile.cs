/*
 * Loads an XML dataset file into in-memory geometry stores, serves per-layer queries and edits,
 * and writes the dataset back to XML. CroquisWKTFile reads the XML and merges in columns from a
 * schema dataset. It takes the SRID from the METADATA table, then turns each other table that
 * matches a metadata entry into either a CroquisWKTLayer (geometry layers) or a plain
 * GeometryStore (attribute tables whose EntityType is None). Edit-step calls go to every layer and
 * every table store. Layers keep an optional boolean read-only attribute and an optional numeric
 * change-state attribute in step with their entities. Saving clears the target tables, refills
 * them from the stores and writes the whole dataset as XML without schema.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Text;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Vector.Sources;
using ZenlaVo.Common.Vector.Sources.CroquisWkt;
using ZenlaVo.Common.Vector.Sources.Store;

namespace ZenlaVo.Common.Vector.StdCroquisWktVectorSource
{
	/// <summary>
	/// Owns one geometry DataTable: loads its rows into a GeometryStore, forwards queries and edits
	/// to that store, and writes the store back into the table on Save.
	/// </summary>
	internal class CroquisWKTLayer : IEditStepCapable
	{
		/// <summary>
		/// Attributes with these exact names are flagged as computed surface and perimeter fields
		/// and made read-only.
		/// </summary>
		private const string SurfaceAttribute = "DN_SURFACE";
		private const string PerimeterAttribute = "DN_PERIMETER";
		/// <summary>
		/// Thrown from LoadData when rows hold geometries from different families, such as polygons
		/// and lines.
		/// </summary>
		private static string MSG_DifferentGeometries = "La tabla contiene distintos tipos de geometría";
		private readonly System.Data.DataTable dataTable;
		private readonly string readOnlyName;
		private readonly string actuacionName;
		private readonly ZenlaVo.Common.Types.Geometry.AttributeInfo readOnlyAttr;
		private readonly ZenlaVo.Common.Types.Geometry.AttributeInfo actuacionAttr;
		/// <summary>
		/// Change-state values: 0 is set on every loaded entity, 1 by CreateGeometry, and 2 by
		/// UpdateGeometry unless the entity is already 1.
		/// </summary>
		private const int ACTUACION_UNCHANGED = 0;
		private const int ACTUACION_NEW = 1;
		private const int ACTUACION_MODIFIED = 2;

		public ZenlaVo.Common.Types.Geometry.LayerMetadata Metadata { get; private set; }
		public ZenlaVo.Common.Vector.Sources.Store.GeometryStore Store { get; private set; }

		/// <summary>
		/// Order matters here: Metadata must be set before the attribute helpers read it, and each
		/// attribute name must be read before the matching attribute lookup uses it. Store must
		/// exist before LoadData fills it.
		/// </summary>
		internal CroquisWKTLayer(System.Data.DataTable table, ZenlaVo.Common.Types.Geometry.LayerMetadata metadata, int fileId, ZenlaVo.Common.Types.Interfaces.INotification notification, IGeoTrfFactory geoTrfFactory, IGeometryLibrary geometryLibrary, IPreferencesManager preferencesManager)
		{
			// Store parameters
			this.dataTable = table;
			this.Metadata = metadata;

			SetSurfaceAttribute();
			SetPerimeterAttribute();
			this.readOnlyName = GetReadOnlyAttributeName(preferencesManager);
			this.readOnlyAttr = GetReadOnlyAttribute();
			this.actuacionName = GetActuacionAttribute(preferencesManager);
			this.actuacionAttr = GetActuacionAttribute();

			int tableId = Int32Generator.Generate("CroquisLayer");
			// Packs the file id into the high 16 bits and the table id into the low bits. For
			// example, fileId 3 and tableId 5 give 3<<16 = 196608, plus 5, which is 196613. The
			// parts stay apart only while tableId is below 65536.
			int actualId = (fileId << 16) + tableId;
			Store = new GeometryStore(actualId, metadata, metadata.SRID, geoTrfFactory, notification, geometryLibrary);

			LoadData();
		}

		#region EditSteps

		/// <summary>
		/// The edit-step members pass straight through to the store, which keeps all undo and redo
		/// state.
		/// </summary>
		public void NewEditStep(int editStepId)
		{
			Store.NewEditStep(editStepId);
		}

		public void CommitEditStep(EditStepChanges changes)
		{
			Store.CommitEditStep(changes);
		}

		public void CancelEditStep()
		{
			Store.CancelEditStep();
		}

		public void Undo(int editStepId, EditStepChanges changes)
		{
			Store.Undo(editStepId, changes);
		}

		public void Redo(int editStepId, EditStepChanges changes)
		{
			Store.Redo(editStepId, changes);
		}

		public void ClearAllEditSteps()
		{
			Store.ClearAllEditSteps();
		}

		public void InitializeEditSteps()
		{
			Store.InitializeEditSteps();
		}

		#endregion EditSteps

		public void Unload()
		{
			Store.Unload();
		}

		public bool Modified
		{
			get { return Store.Modified; }
		}

		public int Count
		{
			get { return Store.Count; }
		}

		internal ZenlaVo.Common.Types.Geometry.BoxEntity GetExtension(IDictionary<string, string> filter)
		{
			// A null or empty filter gives the extent of every geometry; otherwise only entities
			// that match the filter are joined. The result is null when the union yields no box.
			return filter == null || filter.Count == 0 ? GetTotalExtension() : GetExtensionForValues(filter);
		}

		/// <summary>
		/// Public getters pass true to the store, while the internal extent and save paths pass
		/// false.
		/// </summary>
		public IList<IGeometryEntity> GetAllGeometries()
		{
			return Store.GetAllGeometries(true);
		}

		public IList<IGeometryEntity> GetGeometries(DoubleBox extension)
		{
			return Store.GetGeometries(extension, true);
		}

		public IGeometryEntity GetGeometry(long ID)
		{
			return Store.GetGeometry(ID, true);
		}

		public IList<IGeometryEntity> GetGeometries(IDictionary<string, string> filter)
		{
			return Store.GetGeometries(filter, true);
		}

		public IGeometryEntity CreateGeometry(IGeometryEntity entity)
		{
			// Marks the entity as new (1) before the store adds it, so a later update keeps it at
			// 1.
			if (actuacionAttr != null)
				Metadata.SetValue(entity, actuacionName, ACTUACION_NEW);
			return Store.CreateGeometry(entity);
		}

		public bool UpdateGeometry(IGeometryEntity entity)
		{
			if (actuacionAttr != null)
			{
				// Get current value, and if not new, then is modified...
				object currentACT = Metadata.GetValue(entity, actuacionName);
				// Null, DBNull or an empty string count as 0. For example, a stored "1" stays new,
				// while 0 or 2 becomes 2. A non-numeric string makes Convert.ToInt32 throw before
				// the store is called.
				int actuacion = currentACT != null && currentACT != DBNull.Value && currentACT.ToString() != "" ? Convert.ToInt32(currentACT) : ACTUACION_UNCHANGED;
				if (actuacion != ACTUACION_NEW)
					Metadata.SetValue(entity, actuacionName, ACTUACION_MODIFIED);
			}
			return Store.UpdateGeometry(entity);
		}

		public bool DeleteGeometry(IGeometryEntity entity)
		{
			return Store.DeleteGeometry(entity);
		}

		/// <summary>
		/// Replaces every row of the table. A null list writes the store's full contents, and
		/// Modified is reset only after all rows are written.
		/// </summary>
		internal void Save(IList<IGeometryEntity> entities)
		{
			// Clear table
			dataTable.Rows.Clear();

			if (entities == null)
				entities = Store.GetAllGeometries(false);

			foreach (IGeometryEntity entity in entities)
				SaveEntity(entity);

			Store.Modified = false;
		}

		#region Helpers

		private void SaveEntity(IGeometryEntity entity)
		{
			// Copies the entity's ReadOnly flag into its attribute so the flag is saved with the
			// row.
			if (readOnlyAttr != null)
				Metadata.SetValue(entity, readOnlyName, entity.ReadOnly);
			DataRow row = dataTable.NewRow();
			CroquisWKTGeometry.Save(entity, row, Metadata);
			dataTable.Rows.Add(row);
		}

		private BoxEntity GetExtensionForValues(IDictionary<string, string> filter)
		{
			IList<IGeometryEntity> ents = Store.GetGeometries(filter, false);
			return GetExtension(ents);
		}

		private BoxEntity GetExtension(IEnumerable<IGeometryEntity> geometries)
		{
			// Returns null when Union yields no box, as GetExtension callers expect.
			DoubleBox result = DoubleBox.Union(geometries);
			return result == null ? null : new BoxEntity(Metadata.SRID, result);
		}

		private BoxEntity GetTotalExtension()
		{
			IList<IGeometryEntity> ents = Store.GetAllGeometries(false);
			return GetExtension(ents);
		}

		/// <summary>
		/// Builds entities from the rows, checks that all shapes share one geometry family,
		/// restores read-only flags and resets the change state. It then hands the list to the
		/// store.
		/// </summary>
		private void LoadData()
		{
			int row = 0;
			var entities = new List<IGeometryEntity>();
			if (dataTable.Rows.Count > 0)
			{
				GeometryType topType = GeometryType.None;
				// load geometries
				foreach (DataRow dataRow in dataTable.Rows)
				{
					// Increment the current row
					row++;

					// The row number starts at 1 for the first row and still advances when
					// ReadGeometry returns null for a row that is skipped.
					IGeometryEntity entity = CroquisWKTGeometry.ReadGeometry(dataRow, Metadata, row);
					if (entity == null)
						continue;

					if (entity.Shape != null)
					{
						// Families are compared, not exact types. Polygon followed by MultiPolygon
						// is accepted, but Polygon followed by Line throws. The throw leaves the
						// constructor, and no entity reaches the store. Entities without a shape
						// skip the check.
						GeometryType type = GetMultiType(entity);
						if (topType == GeometryType.None)
							topType = type;
						else if (topType != type)
							throw new Exception(MSG_DifferentGeometries);
					}

					entities.Add(entity);

					// copy readonly to entity
					if (readOnlyAttr != null)
					{
						object readOnlyValue = Metadata.GetValue(entity, readOnlyName);
						if (readOnlyValue != null && readOnlyValue != DBNull.Value)
						{
							string readOnlyString = readOnlyValue.ToString();
							bool readOnly;
							// bool.TryParse accepts only "true" or "false", in any case; any other
							// text leaves entity.ReadOnly as it was.
							if (readOnlyString != "" && bool.TryParse(readOnlyString, out readOnly))
								entity.ReadOnly = readOnly;
						}
					}

					// Clear actuacion -> ideally this should be done on save, not here, thats not so important though, because as soon as the info is changed again, the change will be real again... so...
					if (actuacionAttr != null)
						Metadata.SetValue(entity, actuacionName, ACTUACION_UNCHANGED);
				}
				// Runs only when the table has rows. A table whose rows all lack shapes is typed
				// MultiPolygon, and an empty table keeps its existing EntityType.
				Metadata.EntityType = topType == GeometryType.None ? GeometryType.MultiPolygon : topType;
			}
			// Called even when the list is empty, so the store always receives its original item
			// set.
			Store.AddOriginalItems(entities);
		}

		/// <summary>
		/// Keeps the change-state attribute only when it exists and is numeric, and hides it from
		/// browsing and copying. Any other case returns null, which turns off every change-state
		/// update in this class.
		/// </summary>
		private ZenlaVo.Common.Types.Geometry.AttributeInfo GetActuacionAttribute()
		{
			var attr = Metadata.TryGetAttributeInfo(actuacionName);
			if (attr == null)
				return null;
			if (!attr.Type.TypeIsNumeric())
				attr = null;
			else
			{
				attr.Browsable = false;
				attr.CanCopy = false;
			}
			return attr;
		}

		private static string GetActuacionAttribute(IPreferencesManager preferencesManager)
		{
			return preferencesManager.Preferences.Croquis.ActuacionAttribute;
		}

		/// <summary>
		/// Accepts the read-only attribute only when it is typed bool. It is then marked read-only,
		/// hidden and not copyable; otherwise null turns off read-only syncing.
		/// </summary>
		private ZenlaVo.Common.Types.Geometry.AttributeInfo GetReadOnlyAttribute()
		{
			var attr = Metadata.TryGetAttributeInfo(readOnlyName);
			if (attr == null)
				return null;
			if (attr.Type != typeof(bool))
				attr = null;
			else
			{
				attr.ReadOnly = true;
				attr.Browsable = false;
				attr.CanCopy = false;
			}
			return attr;
		}

		private string GetReadOnlyAttributeName(IPreferencesManager preferencesManager)
		{
			return preferencesManager.Preferences.Croquis.ReadOnlyAttribute;
		}

		/// <summary>
		/// No effect when the layer has no attribute with this name.
		/// </summary>
		private void SetPerimeterAttribute()
		{
			var layerAttribute = Metadata.TryGetAttributeInfo(PerimeterAttribute);
			if (layerAttribute != null)
			{
				layerAttribute.IsPerimeter = true;
				layerAttribute.ReadOnly = true;
			}
		}

		private void SetSurfaceAttribute()
		{
			var layerAttribute = Metadata.TryGetAttributeInfo(SurfaceAttribute);
			if (layerAttribute != null)
			{
				layerAttribute.IsSurface = true;
				layerAttribute.ReadOnly = true;
			}
		}

		/// <summary>
		/// Maps single and multi types to their multi family. Any other type gives None. A None
		/// after a family is set fails the check in LoadData, but a None on the first shape leaves
		/// the family unset.
		/// </summary>
		private static GeometryType GetMultiType(IGeometryEntity entity)
		{
			GeometryType type = GeometryType.None;
			switch (entity.Type)
			{
				case GeometryType.Polygon:
				case GeometryType.MultiPolygon:
					type = GeometryType.MultiPolygon;
					break;
				case GeometryType.Line:
				case GeometryType.MultiLine:
					type = GeometryType.MultiLine;
					break;
				case GeometryType.Point:
				case GeometryType.MultiPoint:
					type = GeometryType.MultiPoint;
					break;
			}
			return type;
		}

		#endregion Helpers
	}

	/// <summary>
	/// Represents one XML dataset file with its geometry layers and attribute-only tables, all
	/// looked up by case-insensitive name.
	/// </summary>
	public class CroquisWKTFile : IEditStepCapable
	{
		#region Variables

		#region Messages

		/// <summary>
		/// Assigned in the static constructor before Helpers.TranslateMessages runs for this type.
		/// </summary>
		private static string MSG_FileDoesNotExist;
		private static string MSG_LayerNotFound;
		private static string MSG_SRIDNotLoaded;

		#endregion

		private readonly INotification notification;
		private readonly IGeoTrfFactory geoTrfFactory;
		private readonly IGeometryLibrary geometryLibrary;
		private readonly IPreferencesManager preferencesManager;
		private DataSet dataSet;
		/// <summary>
		/// Read once from the METADATA table. It is copied into each geometry layer's metadata and
		/// used for the total-extent box.
		/// </summary>
		private int Srid;

		#endregion Variables

		#region Constructors

		static CroquisWKTFile()
		{
			MSG_FileDoesNotExist = "No existe el archivo";
			MSG_LayerNotFound = "No se encontró la capa o tabla";
			MSG_SRIDNotLoaded = "No se pudo cargar el SRID";
			Helpers.TranslateMessages<CroquisWKTFile>();
		}
		/// <summary>
		/// All fields are set before LoadData, which reads FilePath, Metadatas, FileId and the
		/// services.
		/// </summary>
		public CroquisWKTFile(System.Data.DataSet dsSchema, string fileName, IList<ZenlaVo.Common.Types.Geometry.LayerMetadata> metadatas,
			INotification notification, IGeoTrfFactory geoTrfFactory, IGeometryLibrary geometryLibrary, IPreferencesManager preferencesManager)
		{
			// Store attributes
			this.notification = notification;
			this.geoTrfFactory = geoTrfFactory;
			this.geometryLibrary = geometryLibrary;
			this.preferencesManager = preferencesManager;
			this.FilePath = fileName;
			this.Metadatas = metadatas;
			this.FileId = Int32Generator.Generate("CroquisWKTFile");

			LoadData(dsSchema);
		}

		#endregion Constructors

		#region Properties

		internal string FilePath { get; private set; }
		internal int FileId { get; private set; }
		internal IList<ZenlaVo.Common.Types.Geometry.LayerMetadata> Metadatas { get; private set; }
		internal List<CroquisWKTLayer> Layers { get; set; }
		internal List<GeometryStore> TableStores { get; private set; }

		#endregion

		#region 'IEditStepCapable' interface implementation

		/// <summary>
		/// Each edit-step call reaches every geometry layer first, then every attribute table, so
		/// both kinds of store keep the same step sequence.
		/// </summary>
		public void NewEditStep(int editStepId)
		{
			Layers.ForEach(layer => layer.NewEditStep(editStepId));
			TableStores.ForEach(layer => layer.NewEditStep(editStepId));
		}

		public void CommitEditStep(EditStepChanges changes)
		{
			Layers.ForEach(layer => layer.CommitEditStep(changes));
			TableStores.ForEach(layer => layer.CommitEditStep(changes));
		}

		public void CancelEditStep()
		{
			Layers.ForEach(layer => layer.CancelEditStep());
			TableStores.ForEach(layer => layer.CancelEditStep());
		}

		public void Undo(int editStepId, EditStepChanges changes)
		{
			Layers.ForEach(layer => layer.Undo(editStepId, changes));
			TableStores.ForEach(layer => layer.Undo(editStepId, changes));
		}

		public void Redo(int editStepId, EditStepChanges changes)
		{
			Layers.ForEach(layer => layer.Redo(editStepId, changes));
			TableStores.ForEach(layer => layer.Redo(editStepId, changes));
		}

		public void ClearAllEditSteps()
		{
			Layers.ForEach(layer => layer.ClearAllEditSteps());
			TableStores.ForEach(layer => layer.ClearAllEditSteps());
		}

		public void InitializeEditSteps()
		{
			Layers.ForEach(layer => layer.InitializeEditSteps());
			TableStores.ForEach(layer => layer.InitializeEditSteps());
		}

		#endregion

		public bool LayerModified(string name)
		{
			// Any modified attribute table makes this true whatever the name. The layer lookup
			// throws ArgumentException for an unknown name unless a table already returned true.
			return TableStores.Any(store => store.Modified) || GetCroquisLayer(name).Modified;
		}

		internal ZenlaVo.Common.Types.Geometry.BoxEntity GetExtension(string layerName, IDictionary<string, string> filter)
		{
			// A null or empty layer name gives the union of every layer's full extent.
			return !string.IsNullOrEmpty(layerName) ? GetBox(layerName, filter) : GetTotalExtension();
		}

		public IList<IGeometryEntity> GetGeometries(string layerName, DoubleBox extension)
		{
			return GetCroquisLayer(layerName).GetGeometries(extension);
		}

		public IGeometryEntity GetGeometry(string layerName, long id)
		{
			return GetCroquisLayer(layerName).GetGeometry(id);
		}

		public IList<IGeometryEntity> GetGeometries(string layerName, IDictionary<string, string> filter)
		{
			return GetCroquisLayer(layerName).GetGeometries(filter);
		}

		public IList<IGeometryEntity> GetAllGeometries(string layerName)
		{
			return GetCroquisLayer(layerName).GetAllGeometries();
		}

		public IList<IGeometryEntity> GetAttributes(string tableName, IDictionary<string, string> filter)
		{
			// Looks in the attribute-table stores, not the geometry layers.
			return GetTable(tableName).GetGeometries(filter, true);
		}

		public void UpdateAttributes(string tableName, LayerMetadata metadata, IGeometryEntity entity)
		{
			GetTable(tableName).UpdateGeometry(entity);
		}

		public IGeometryEntity CreateGeometry(string layerName, IGeometryEntity newEntity)
		{
			return GetCroquisLayer(layerName).CreateGeometry(newEntity);
		}

		public bool UpdateGeometry(string layerName, IGeometryEntity entity)
		{
			return GetCroquisLayer(layerName).UpdateGeometry(entity);
		}

		public bool DeleteGeometry(string layerName, IGeometryEntity entity)
		{
			return GetCroquisLayer(layerName).DeleteGeometry(entity);
		}

		#region Save

		internal bool Save(string layerName)
		{
			// Writes to the current path, and also rewrites all attribute tables.
			return SaveAs(layerName, FilePath);
		}

		/// <summary>
		/// Rewrites only this layer's table from the given entities, or from the store when null.
		/// Attribute tables are neither refilled nor reset, and FilePath is not changed.
		/// </summary>
		public void SaveAs(string layerName, string fileName, IList<IGeometryEntity> entities)
		{
			GetCroquisLayer(layerName).Save(entities);
			SaveDataSet(fileName);
		}

		/// <summary>
		/// Refills the layer's table and every attribute table, clears their Modified flags, writes
		/// the file and only then adopts fileName as the new path. Failures surface as exceptions,
		/// since the method otherwise returns true.
		/// </summary>
		public bool SaveAs(string layerName, string fileName)
		{
			GetCroquisLayer(layerName).Save(null);
			
			foreach (var store in TableStores)
			{
				// Uses each store's Name as the key for its table in the dataset.
				DataTable dt = dataSet.Tables[store.Name];
				dt.Rows.Clear();
				// Add rows
				foreach (var entity in store.GetAllGeometries(false))
				{
					DataRow row = dt.NewRow();
					CroquisWKTGeometry.WriteAttributes(entity, row, store.Metadata);
					dt.Rows.Add(row);
				}
				store.Modified = false;
			}
			SaveDataSet(fileName);
			FilePath = fileName;
			return true;
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Unloads the layer's store, then removes the layer and its metadata entry. The index
		/// helpers throw ArgumentException for an unknown name.
		/// </summary>
		internal void UnloadLayer(string layerName)
		{
			// Unload layer
			int index = IndexOfLayer(layerName);
			if (index != -1)
			{
				Layers[index].Unload();
				Layers.RemoveAt(index);
			}
			// Unload metadata
			index = IndexOfMetadata(layerName);
			if (index != -1)
			{
				Metadatas.RemoveAt(index);
			}
		}

		#endregion Internal Methods

		#region Local Methods

		private ZenlaVo.Common.Types.Geometry.BoxEntity GetBox(string layerName, IDictionary<string, string> filter)
		{
			return GetCroquisLayer(layerName).GetExtension(filter);
		}

		private BoxEntity GetTotalExtension()
		{
			BoxEntity result = null;
			if (Layers.Any())
			{
				// Each layer's full extent is computed in parallel, then all are joined into one
				// box.
				DoubleBox box = DoubleBox.Union(Layers.AsParallel().Select(layer => layer.GetExtension(null)).ToArray());
				if (box != null)
					result = new BoxEntity(Srid, box);
			}
			return result;
		}

		/// <summary>
		/// Load the data in to memory
		/// </summary>
		private void LoadData(DataSet dsSchema)
		{
			// The lists are created before anything else, so the lookup and edit-step fan-out work
			// even if every table is skipped.
			Layers = new List<CroquisWKTLayer>();
			TableStores = new List<GeometryStore>();

			// Load
			dataSet = LoadXml(dsSchema, FilePath);

			// Load the Coordinates System
			Srid = GetSrid();

            // Load tables
			foreach (DataTable croquisLayer in dataSet.Tables)
			{
				// the metadata table are not layers!
				if (croquisLayer.TableName.Compare("METADATA", true) == 0)
					continue;

				// Matching ignores case. An unmatched table is logged and skipped but stays in the
				// dataset, so it is written back unchanged on save.
				var metadata = Metadatas.FirstOrDefault(m => String.Compare(m.InternalName, croquisLayer.TableName, true) == 0);
				if (metadata == null)
				{
                    ExceptionHandler.LogException(new Exception(MSG_LayerNotFound+" "+croquisLayer.TableName));
                    continue;
				}

                // Metadata with a None entity type marks a plain attribute table. It gets a
                // store with SRID 0 and entities without shapes.
                if (metadata.EntityType != GeometryType.None)
				{
					// The SRID must be set before the layer is built, because the layer's
					// constructor passes metadata.SRID to its store.
					metadata.SRID = Srid;
                    var layer = new CroquisWKTLayer(croquisLayer, metadata, FileId, notification, geoTrfFactory, geometryLibrary, preferencesManager);
                    Layers.Add(layer);
				}
				else
				{
					// Create a GeometryStore for table
					int id = Int32Generator.Generate("CroquisTables");
					// Uses the same id packing as the layers, but with a separate generator key;
					// the store gets SRID 0.
					var layer = new GeometryStore((FileId << 16) + id, metadata, 0, geoTrfFactory, notification, geometryLibrary);
					TableStores.Add(layer);
					// Each row's ItemArray becomes the attribute values of an entity with a null
					// shape.
					var entities = croquisLayer.Rows.Cast<DataRow>().Select(row => new GeometryEntity(null, metadata, row.ItemArray)).Cast<IGeometryEntity>().ToArray();
					layer.AddOriginalItems(entities);
				}
			}
		}

		private int GetSrid()
		{
			try
			{
				// Takes the first row of METADATA. A missing table, row or column, a null value or
				// non-numeric text all surface as ArgumentException with the cause inside.
				return (Convert.ToInt32(dataSet.Tables["METADATA"].Rows[0]["SRID"]));
			}
			catch (Exception ex)
			{
				throw new ArgumentException(MSG_SRIDNotLoaded, ex);
			}
		}


		/// <summary>
		/// Load the data
		/// </summary>
		private static DataSet LoadXml(System.Data.DataSet dsSchema, string xmlFile)
		{
			// Throws if the file is missing. Constraints are off, so rows that break keys still
			// load. The XML is read with DTDs prohibited and no resolver, and Auto mode infers a
			// schema when the file has none.
			if (!File.Exists(xmlFile))
				throw new ApplicationException(MSG_FileDoesNotExist + " " + xmlFile);
			DataSet ds = new DataSet();
			ds.EnforceConstraints = false;
			var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
			using (XmlReader reader = XmlReader.Create(xmlFile, readerSettings))
				ds.ReadXml(reader, XmlReadMode.Auto);
			// Check if either, dsSchema was not given, or it contains the table, create the table in the xml dataset
			foreach (DataTable schemaTable in dsSchema.Tables)
			{
				// Tables absent from the file are added as empty clones of the schema table. For
				// present tables, only missing columns are appended with the schema's type and
				// settings, and existing columns keep their read types.
				DataTable dstTable = ds.Tables[schemaTable.TableName];
				if (dstTable == null)
				{
					dstTable = schemaTable.Clone();
					ds.Tables.Add(dstTable);
				}
				else
				{
					var columns = schemaTable.Columns.Cast<DataColumn>().Where(column => !dstTable.Columns.Contains(column.ColumnName))
						.Select(column => new DataColumn(column.ColumnName, column.DataType)
											  {
												  AllowDBNull = column.AllowDBNull,
												  MaxLength = column.MaxLength,
												  DefaultValue = column.DefaultValue,
												  AutoIncrement = column.AutoIncrement,
												  AutoIncrementSeed = column.AutoIncrementSeed,
												  AutoIncrementStep = column.AutoIncrementStep
											  }).ToArray();
					dstTable.Columns.AddRange(columns);
				}
			}
			return ds;
		}

		private ZenlaVo.Common.Types.Geometry.LayerMetadata GetLayerMetadata(string layerName)
		{
			int index = IndexOfMetadata(layerName);
			// Relies on IndexOfMetadata throwing for an unknown name, so the index is always valid
			// here.
			return Metadatas[index];
		}

		internal CroquisWKTLayer GetCroquisLayer(string layerName)
		{
			int index = IndexOfLayer(layerName);
			return Layers[index];
		}

		private int IndexOfLayer(string layerName)
		{
			// Matches InternalName without regard to case and throws instead of returning -1.
			for (int i = 0; i < Layers.Count; i++)
				if (String.Compare(Layers[i].Metadata.InternalName, layerName, true) == 0)
					return i;
			throw new ArgumentException(MSG_LayerNotFound + " " + layerName);
		}

		private GeometryStore GetTable(string tableName)
		{
			int index = IndexOfTable(tableName);
			return TableStores[index];
		}

		private int IndexOfTable(string tableName)
		{
			for (int i = 0; i < TableStores.Count; i++)
				if (String.Compare(TableStores[i].Name, tableName, true) == 0)
					return i;
			throw new ArgumentException(MSG_LayerNotFound + " " + tableName);
		}

		private int IndexOfMetadata(string layerName)
		{
			for (int i = 0; i < Metadatas.Count; i++)
				if (String.Compare(Metadatas[i].InternalName, layerName, true) == 0)
					return i;
			throw new ArgumentException(MSG_LayerNotFound + " " + layerName);
		}

		private void SaveDataSet(string fileName)
		{
			// File.Create overwrites any existing file. The dataset is written as indented
			// ISO-8859-1 XML with a standalone declaration and no schema. On reload, LoadXml
			// infers types and merges dsSchema columns again.
			using (FileStream fs = File.Create(fileName))
			{
				using (XmlTextWriter writer = new XmlTextWriter(fs, Encoding.GetEncoding("ISO-8859-1")))
				{
					writer.Formatting = Formatting.Indented;
					writer.WriteStartDocument(true);
					// write our dataset object into the opened file
					dataSet.WriteXml(writer, XmlWriteMode.IgnoreSchema);
					writer.Close();
				}
			}
		}

		#endregion Local Methods
	}
}
