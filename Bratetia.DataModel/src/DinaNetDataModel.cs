using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Bratetia.Data;
using Bratetia.Geometry;

namespace Bratetia.DataModel
{
	/// <summary>
	/// The data model of the edition: one per process. It reads the layers through the data pump,
	/// with the changes of the current edit step laid over what is read, keeps the edit steps
	/// (current, undo and redo), the catalogue and the topologies, and finds the parents and
	/// children of the areas by their position.
	/// </summary>
	public class DinaNetDataModel
	{
		private static DinaNetDataModel instance;
		private static readonly object syncRoot = new object();

		internal readonly DinaNetDataPump dataPump = new DinaNetDataPump();
		internal readonly Stack<EditStep> undoStack = new Stack<EditStep>();
		internal readonly Stack<EditStep> redoStack = new Stack<EditStep>();
		private readonly Editor editor;
		private readonly AttributesManager attMgr;
		private readonly GeometryCollection selectedGeometries = new GeometryCollection();
		private readonly Hashtable hashLayersNotEditables = new Hashtable();
		private readonly Dictionary<long, Dictionary<long, DateTime>> deletesDiferida = new Dictionary<long, Dictionary<long, DateTime>>();
		private readonly Dictionary<long, long> idLayersDiferida = new Dictionary<long, long>();
		private List<long> fixedLayers = new List<long>();
		private EditStep currentEditStep;
		private Catalog catalog;
		private TopologySet topologySet;
		private long editLayerId;
		private bool edicionDiferida;

		private DinaNetDataModel()
		{
			editor = new Editor(this);
			attMgr = new AttributesManager(this);
		}

		public static DinaNetDataModel GetInstance()
		{
			if (instance == null)
				lock (syncRoot)
				{
					if (instance == null)
						instance = new DinaNetDataModel();
				}
			return instance;
		}

		public static DinaNetDataModel Instance
		{
			get { return GetInstance(); }
		}

		#region Eventos
		public event EventHandler OnCancelRequest = delegate { };
		public event EventHandler EditStepInitiated = delegate { };
		public event EventHandler EditStepCompleted = delegate { };
		public event EventHandler EditStepEnd = delegate { };
		public event EventHandler<DeleteMiniPolygonsEventArgs> DeleteMiniPolygons = delegate { };
		public event EventHandler<ConflictEventArgs> ConflictsFromDeferredEdition = delegate { };
		public static event EventHandler TopologyCheckBegin = delegate { };
		public static event EventHandler TopologyCheckEnd = delegate { };
		public static event EventHandler EditRulesBegin = delegate { };
		public static event EventHandler EditRulesEnd = delegate { };

		/// <summary>The sender of the edit step events is whoever created the step.</summary>
		internal void FireEditStepInitiated(object creator)
		{
			EditStepInitiated(creator, EventArgs.Empty);
		}

		internal void FireEditStepCompleted(object creator)
		{
			EditStepCompleted(creator, EventArgs.Empty);
		}

		internal void FireEditStepEnd(object creator)
		{
			EditStepEnd(creator, EventArgs.Empty);
		}

		public void OnDeleteMiniPolygons(DeleteMiniPolygonsEventArgs e)
		{
			DeleteMiniPolygons(this, e);
		}

		public void OnConflictsFromDeferredEdition(ConflictEventArgs e)
		{
			ConflictsFromDeferredEdition(this, e);
		}

		public static void OnTopologyCheckBegin(EventArgs e)
		{
			TopologyCheckBegin(null, e);
		}

		public static void OnTopologyCheckEnd(EventArgs e)
		{
			TopologyCheckEnd(null, e);
		}

		public static void OnEditRulesBegin(EventArgs e)
		{
			EditRulesBegin(null, e);
		}

		public static void OnEditRulesEnd(EventArgs e)
		{
			EditRulesEnd(null, e);
		}

		/// <summary>The geometries, by layer, that an edit step changed.</summary>
		public class DeleteMiniPolygonsEventArgs : EventArgs
		{
			public readonly Hashtable ChangedGeometries;

			public DeleteMiniPolygonsEventArgs(Hashtable changedGeometries)
			{
				ChangedGeometries = changedGeometries;
			}
		}

		/// <summary>The rows of the deferred edition that clash with the edited ones.</summary>
		public class ConflictEventArgs : EventArgs
		{
			public readonly DataTable Conflicts;

			public ConflictEventArgs(DataTable conflicts)
			{
				Conflicts = conflicts;
			}
		}

		/// <summary>What is being saved, with its action type and code.</summary>
		public class SavingEventArgs : EventArgs
		{
			public readonly DataSet Changes;
			public readonly short ActionType;
			public readonly string ActionCode;

			public SavingEventArgs(DataSet changes, short actionType, string actionCode)
			{
				Changes = changes;
				ActionType = actionType;
				ActionCode = actionCode;
			}
		}
		#endregion

		#region Componentes
		public Editor Editor
		{
			get { return editor; }
		}

		public AttributesManager AttMgr
		{
			get { return attMgr; }
		}

		/// <summary>Read from the data servers on first use.</summary>
		public Catalog Catalog
		{
			get
			{
				if (catalog == null)
					catalog = Catalog.GetCatalog();
				return catalog;
			}
		}

		internal TopologySet TopologySet
		{
			get
			{
				if (topologySet == null)
					topologySet = new TopologySet(this);
				return topologySet;
			}
		}

		public GeometryCollection SelectedGeometries
		{
			get { return selectedGeometries; }
		}

		/// <summary>Ids of the layers that may not be edited.</summary>
		public Hashtable HashLayersNotEditables
		{
			get { return hashLayersNotEditables; }
		}

		public long EditLayerId
		{
			get { return editLayerId; }
			set { editLayerId = value; }
		}

		public List<long> GetFixedLayers()
		{
			return fixedLayers;
		}

		public void SetFixedLayers(List<long> lyrIds)
		{
			fixedLayers = lyrIds;
		}
		#endregion

		#region Pasos de edición
		/// <summary>The step the edits go to; the first one is made on first use.</summary>
		public EditStep CurrentEditStep
		{
			get
			{
				if (currentEditStep == null)
					currentEditStep = new EditStep();
				return currentEditStep;
			}
			set { currentEditStep = value; }
		}

		/// <summary>The step before the current one, or null.</summary>
		public EditStep PreviousEditStep
		{
			get { return undoStack.Count > 0 ? undoStack.Peek() : null; }
		}

		/// <summary>
		/// The rows an edit step changed from the previous one: layer id to (DN_OID to the pair of
		/// the row in the step, null when deleted, and the row before it, null when new). A row
		/// the previous step doesn't hold is compared with its original version, which is given in
		/// a table named "OLD_" and the layer id.
		/// </summary>
		public static Hashtable EditStepChanges(EditStep editStep, EditStep previousEditStep)
		{
			Hashtable changes = new Hashtable();
			foreach (DataTable dt in editStep.DataSet.Tables)
			{
				long lyrId;
				if (!long.TryParse(dt.TableName, out lyrId) || !dt.Columns.Contains("DN_OID"))
					continue;
				Dictionary<object, DataRow> previousRows = new Dictionary<object, DataRow>();
				DataTable previousTable = previousEditStep == null ? null : previousEditStep.DataSet.Tables[dt.TableName];
				if (previousTable != null)
					foreach (DataRow dr in previousTable.Rows)
						previousRows[Oid(dr)] = dr;
				DataTable oldTable = null;
				Hashtable layerChanges = new Hashtable();
				foreach (DataRow dr in dt.Rows)
				{
					if (dr.RowState == DataRowState.Unchanged)
						continue;
					DataRow oldRow;
					if (previousRows.TryGetValue(Oid(dr), out oldRow))
					{
						if (SameRow(dr, oldRow))
							continue;
					}
					else if (dr.HasVersion(DataRowVersion.Original))
					{
						if (oldTable == null)
						{
							oldTable = dt.Clone();
							oldTable.TableName = "OLD_" + dt.TableName;
						}
						oldRow = oldTable.NewRow();
						foreach (DataColumn dc in dt.Columns)
							oldRow[dc.Ordinal] = dr[dc, DataRowVersion.Original];
						oldTable.Rows.Add(oldRow);
						oldRow.AcceptChanges();
					}
					layerChanges[Convert.ToInt64(Oid(dr))] = new DataRowPair(dr.RowState == DataRowState.Deleted ? null : dr, oldRow);
				}
				if (layerChanges.Count > 0)
					changes[lyrId] = layerChanges;
			}
			return changes;
		}

		private static object Oid(DataRow dr)
		{
			return dr.RowState == DataRowState.Deleted ? dr["DN_OID", DataRowVersion.Original] : dr["DN_OID"];
		}

		private static bool SameRow(DataRow dr, DataRow other)
		{
			if (dr.RowState == DataRowState.Deleted || other.RowState == DataRowState.Deleted)
				return dr.RowState == other.RowState;
			foreach (DataColumn dc in dr.Table.Columns)
			{
				object a = dr[dc.Ordinal], b = other[dc.Ordinal];
				if (a is byte[] && b is byte[] ? !((byte[])a).SequenceEqual((byte[])b) : !Equals(a, b))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The areas to repaint or recompute: the boxes of the geometries, before and after, of
		/// the changed rows of the layers with geometry.
		/// </summary>
		public GAreaCollection CalculateDirtyAreas(Hashtable changes)
		{
			GAreaCollection dirtyAreas = new GAreaCollection();
			foreach (long lyrId in changes.Keys)
			{
				if (GetLayerType(lyrId) == GType.None)
					continue;
				foreach (DataRowPair drp in ((Hashtable)changes[lyrId]).Values)
					foreach (DataRow dr in new DataRow[] { drp.NewRow, drp.OldRow })
						if (dr != null && dr.RowState != DataRowState.Deleted)
							dirtyAreas.Add(new GArea(GeometryRowReflector.GetReflector(dr).GetGeometry().Box));
			}
			return dirtyAreas;
		}

		/// <summary>
		/// Lays the rows of the current edit step over the rows read (matched by primary key):
		/// edited rows replace the ones read, deleted ones are deleted, new ones are added. With
		/// mergeAllTables, edited tables that were not read are added too.
		/// </summary>
		public void MergeCurrentEditStep(DataSet ds)
		{
			MergeCurrentEditStep(ds, true);
		}

		public void MergeCurrentEditStep(DataSet ds, bool mergeAllTables)
		{
			if (ds == null)
				return;
			foreach (DataTable edited in CurrentEditStep.DataSet.Tables)
			{
				DataTable dt = ds.Tables[edited.TableName];
				if (dt != null)
					dt.Merge(edited, false, MissingSchemaAction.Ignore);
				else if (mergeAllTables)
					ds.Merge(edited);
			}
		}
		#endregion

		#region Catálogo
		public GType GetLayerType(long lyrId)
		{
			return dataPump.GetLayerType(lyrId);
		}

		public string GetTableName(long tableId)
		{
			TableDef td = Catalog.TableDefs.GetById(tableId);
			return td == null ? null : td.TableName;
		}

		/// <summary>Id of the table with that name or alias, -1 if none.</summary>
		public long GetLayerId(string tableName)
		{
			return DinaNetDataPump.TableIdFromName(this, tableName);
		}

		/// <summary>The tables holding the attributes of a layer's geometries.</summary>
		public long[] AttributeTableIds(long lyrId)
		{
			RelationDefCollection relations = Catalog.RelationDefs.ChildRelations(lyrId, RelationType.Feature);
			long[] ids = new long[relations.Count];
			for (int i = 0; i < ids.Length; i++)
				ids[i] = relations[i].ChildTable.TableId;
			return ids;
		}

		public long[] CodeListIds()
		{
			List<long> ids = new List<long>();
			foreach (TableDef td in Catalog.TableDefs)
				if (td.TableType == TableType.CodeList)
					ids.Add(td.TableId);
			return ids.ToArray();
		}

		/// <summary>The layer above in its topology, 0 if none.</summary>
		public long GetParentLayerId(long lyrId)
		{
			return TopologySet.GetParentLyrId(lyrId);
		}

		/// <summary>The layer below in its topology, 0 if none.</summary>
		public long GetChildLayerId(long lyrId)
		{
			return TopologySet.GetChildLyrId(lyrId);
		}
		#endregion

		#region Consultas
		public DataTable GetTableStructure(long tableId)
		{
			return dataPump.GetTableStructure(tableId);
		}

		public XBox GBoxByAttributes(long lyrId, SortedList attributes, DateTime date)
		{
			return dataPump.GBoxByAttributes(lyrId, attributes, date);
		}

		public DataTable DataByGBox(long lyrId, XBox box, DateTime date)
		{
			return dataPump.GeometriesByGbox(lyrId, box, date);
		}

		public DataTable DataByOid(long lyrId, long[] oids, DateTime date)
		{
			return dataPump.DataByOid(lyrId, oids, date);
		}

		/// <summary>The rows whose attributes (name to value) have the values given.</summary>
		public DataSet DataByAttributes(long lyrId, SortedList attributes, DateTime date)
		{
			string[] keys = new string[attributes.Count];
			string[] values = new string[attributes.Count];
			for (int i = 0; i < keys.Length; i++)
			{
				keys[i] = Convert.ToString(attributes.GetKey(i));
				values[i] = Convert.ToString(attributes.GetByIndex(i));
			}
			return dataPump.DataByAttributes(new long[] { lyrId }, keys, values, date);
		}

		/// <summary>The geometries of a layer in a box, with the current edits.</summary>
		private GeometryCollection Geometries(long lyrId, XBox box, DateTime date)
		{
			GeometryCollection gc = new GeometryCollection();
			DataTable dt = dataPump.GeometriesByGbox(lyrId, box, date);
			if (dt != null)
				foreach (DataRow dr in dt.Rows)
					if (dr.RowState != DataRowState.Deleted)
						gc.Add(GeometryRowReflector.GetReflector(dr).GetGeometry());
			return gc;
		}

		public static GAreaCollection ExtractGAreas(GeometryCollection gc)
		{
			GAreaCollection gac = new GAreaCollection();
			foreach (IGeometry ig in gc)
				if (ig is GArea)
					gac.Add((GArea)ig);
			return gac;
		}

		/// <summary>The geometries of a layer whose centroid lies in the area.</summary>
		public GeometryCollection ChildrenGeometries(long lyrId, GArea parent, DateTime date)
		{
			GeometryCollection children = new GeometryCollection();
			foreach (IGeometry ig in Geometries(lyrId, parent.Box, date))
				if (parent.Contains(ig.Centroid))
					children.Add(ig);
			return children;
		}

		/// <summary>The areas of a layer that hold the point.</summary>
		public GeometryCollection ParentGeometries(long lyrId, XPoint point, DateTime date)
		{
			GeometryCollection parents = new GeometryCollection();
			foreach (IGeometry ig in Geometries(lyrId, new XBox(point, 1), date))
				if (ig is GArea && ((GArea)ig).Contains(point))
					parents.Add(ig);
			return parents;
		}

		/// <summary>The areas of the child layer inside each area.</summary>
		public GAreaCollection GetChildren(GArea parent, DateTime date)
		{
			long childLyrId = GetChildLayerId(parent.LyrId);
			if (childLyrId == 0)
				return new GAreaCollection();
			return ExtractGAreas(ChildrenGeometries(childLyrId, parent, date));
		}

		public GAreaCollection GetChildren(GAreaCollection parents, DateTime date)
		{
			GAreaCollection children = new GAreaCollection();
			foreach (GArea parent in parents)
				children.AddRange(GetChildren(parent, date));
			return children;
		}

		/// <summary>The areas of the parent layer that hold each area's centroid, each once.</summary>
		public GAreaCollection GetParents(GArea child, DateTime date)
		{
			long parentLyrId = GetParentLayerId(child.LyrId);
			if (parentLyrId == 0)
				return new GAreaCollection();
			return ExtractGAreas(ParentGeometries(parentLyrId, child.Centroid, date));
		}

		public GAreaCollection GetParents(GAreaCollection children, DateTime date)
		{
			GAreaCollection parents = new GAreaCollection();
			List<long> oids = new List<long>();
			foreach (GArea child in children)
				foreach (GArea parent in GetParents(child, date))
					if (!oids.Contains(parent.Oid))
					{
						oids.Add(parent.Oid);
						parents.Add(parent);
					}
			return parents;
		}

		/// <summary>The parcels (areas of the parent layer) of an enclosure, as of today.</summary>
		public GAreaCollection GetParcelasOfRecinto(GArea recinto)
		{
			return GetParents(recinto, DateTime.Today);
		}

		/// <summary>The areas of a layer that overlap the area, as of today.</summary>
		public GAreaCollection OverlappingGAreas(GArea ga, long lyrId)
		{
			return ExtractGAreas(Geometries(lyrId, ga.Box, DateTime.Today).ExtractOverlapping(ga));
		}

		/// <summary>
		/// The geometries in the box of the layers in topology with the layer; the layer itself
		/// only when withLayer.
		/// </summary>
		public GeometryCollection OverlappingRelatedGeometries(long lyrId, XBox box, DateTime date, bool withLayer)
		{
			GeometryCollection gc = new GeometryCollection();
			foreach (long relatedId in TopologySet.RelatedLayers(lyrId))
				if (withLayer || relatedId != lyrId)
					gc.AddRange(Geometries(relatedId, box, date));
			return gc;
		}
		#endregion

		#region Edición diferida
		/// <summary>Whether the edits go to the deferred edition's tables.</summary>
		public bool EdicionDiferida
		{
			get { return edicionDiferida; }
			set { edicionDiferida = value; }
		}

		/// <summary>The deletes of each deferred layer: DN_PK to the date of the delete.</summary>
		public Dictionary<long, Dictionary<long, DateTime>> DeletesDiferida
		{
			get { return deletesDiferida; }
		}

		/// <summary>
		/// The id, in the deferred edition's catalogue, of the table with the layer's name; -1 if
		/// it has none.
		/// </summary>
		public long GetIdLayerDiferida(long lyrId)
		{
			long idDif;
			if (!idLayersDiferida.TryGetValue(lyrId, out idDif))
			{
				idDif = -1;
				string tableName = GetTableName(lyrId);
				using (PoolDataDispDiferido pool = new PoolDataDispDiferido())
					foreach (TableDef td in Catalog.GetCatalog(pool.DataDispatcher).TableDefs)
						if (string.Equals(td.TableName, tableName, StringComparison.InvariantCultureIgnoreCase))
							idDif = td.TableId;
				idLayersDiferida[lyrId] = idDif;
			}
			return idDif;
		}
		#endregion
	}
}
