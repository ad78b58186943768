/*
 * Builds a catalog's table and relation definitions from rows loaded into DataTables and offers
 * lookups over them. TableDef reads one table row, sets its type from the composition code and
 * loads its ColumnDefs from a columns table filtered by its id. RelationDef resolves its parent
 * and child tables by id through the catalog's TableDefs, so tables must be loaded before
 * relations. Each relation keeps two pairs of index-aligned column lists: key columns that link
 * parent to child, and source columns whose values child columns inherit. RelationDefCollection
 * answers which relations and columns involve a table, and TopologyDef holds topology settings and
 * derives a snapping box around a point.
 */
using System;
using System.Collections;
using System.Data;

namespace Bratetia.DataModel
{
	#region RelationDef
	public class RelationDef 
	{
		private long				relationId = 0;
		private RelationType		relationType = RelationType.Generic;
		private TableDef			parentTable = null;
		private TableDef			childTable = null;
		/// <summary>
		/// Index-aligned pairs: entry i of parentColumns matches entry i of childColumns, and
		/// likewise for sourceColumns and inheritColumns.
		/// </summary>
		private ColumnDefCollection parentColumns = new ColumnDefCollection();
		private ColumnDefCollection childColumns = new ColumnDefCollection();
		private ColumnDefCollection sourceColumns = new ColumnDefCollection();
		private ColumnDefCollection inheritColumns = new ColumnDefCollection();
		private bool         optional = true;
        private bool         repeatable = false;

		/// <summary>
		/// dtRelationColumn and dtInheritColumn hold rows for all relations; each one is filtered
		/// below by this relation's number.
		/// </summary>
		internal RelationDef(DataRow dr, DataTable dtRelationColumn, DataTable dtInheritColumn, Catalog cat)
		{
			long parentTableId = (long)dr["dr_layer1"];
			long childTableId = (long)dr["dr_layer2"];
			short type = Convert.ToInt16(dr["dr_relation_type"]);
			relationId = (long) dr["dr_relation_number"];
			parentTable = cat.TableDefs.GetById(parentTableId);
			childTable = cat.TableDefs.GetById(childTableId);
			// Both ids must already be in cat.TableDefs; an unknown id ends construction with
			// ApplicationException.
			if (parentTable == null || childTable == null)
				throw new System.ApplicationException("parentTable == null OR childTable == null");
            object ob = dr["dr_optional"];
            optional = ob != null && (bool) ob;
            // A DBNull value here leaves repeatable false.
            ob = dr["dr_repetible"];
            repeatable = ob != null && !(ob is System.DBNull) && (bool)ob;

			// Type 1 links the two tables through their DN_OID columns, type 2 adds no key
			// columns, and any other value, including 0, is Generic and takes its key pairs from
			// dtRelationColumn.
			switch (type) 
			{
				case 1 :
					relationType = RelationType.Feature;
					AddOidRelationColumns();
					break;
				case 2 :
					relationType = RelationType.Geometric;
					break;
				default :
					relationType = RelationType.Generic;
					AddRelationColumns(dtRelationColumn);
					break;
			}
			// Inherited columns are loaded for every relation type, after the key columns.
			AddInheritColumns(dtInheritColumn);
		}
		public long RelationId
		{
			get { return relationId; }
		}

		public RelationType RelationType
		{
			get { return relationType; }
		}

		public TableDef ParentTable
		{
			get { return parentTable; }
		}

		public TableDef ChildTable
		{
			get { return childTable; }
		}

		public ColumnDefCollection ParentColumns
		{
			get { return parentColumns; }
		}

		public ColumnDefCollection ChildColumns
		{
			get { return childColumns; }
		}

		public ColumnDefCollection SourceColumns
		{
			get { return sourceColumns; }
		}

		public ColumnDefCollection InheritColumns
		{
			get { return inheritColumns; }
		}

		public bool Optional
		{
			get { return optional; }
		}

        public bool Repeatable
        {
            get { return repeatable; }
        }

		private void AddOidRelationColumns()
		{
			// Looked up by name, so both tables must have a DN_OID column or the constructor
			// fails.
			ColumnDef parentCl = parentTable.ColumnDefs.GetByName("DN_OID");
			ColumnDef childCl  = childTable.ColumnDefs.GetByName("DN_OID");
			if (parentCl == null || childCl == null)
				throw new System.ApplicationException("parentCl == null OR childCl == null");
			parentColumns.Add(parentCl);
			childColumns.Add(childCl);
		}

		private void AddRelationColumns(DataTable dtRelationColumn)
		{
			DataView dv = new DataView( dtRelationColumn );
			// relationId is a long, so the filter is a plain numeric comparison; relation 42 gives
			// "rc_relation_number = 42".
			dv.RowFilter = "rc_relation_number = " + relationId.ToString();
			foreach (DataRowView drv in dv)
			{
				long parentColumnId = (long)drv["RC_COLUMN1"];
				long childColumnId = (long)drv["RC_COLUMN2"];
				ColumnDef parentCl = parentTable.ColumnDefs.GetById(parentColumnId);
				ColumnDef childCl = childTable.ColumnDefs.GetById(childColumnId);
				// A pair is added only when both ids resolve, which keeps the two lists the same
				// length and aligned; a pair with an unknown id is skipped without error.
				if (parentCl != null && childCl != null)
				{
					parentColumns.Add(parentCl);
					childColumns.Add(childCl);
				}
			}
		}

		private void AddInheritColumns(DataTable dtInheritColumn)
		{
			DataView dv = new DataView( dtInheritColumn );
			dv.RowFilter = "ac_relation_number = " + relationId.ToString();
			foreach (DataRowView drv in dv)
			{
				long sourceColumnId = (long)drv["ac_column1"];
				long inheritColumnId = (long)drv["ac_column2"];
				// Source columns come from the parent table and inherit columns from the child
				// table.
				ColumnDef sourceCol = parentTable.ColumnDefs.GetById(sourceColumnId);
				ColumnDef inheritCol = childTable.ColumnDefs.GetById(inheritColumnId);
				// As with key columns, both ids must resolve, which keeps index i of the two lists
				// paired; InheritColumn depends on that pairing.
				if (sourceCol != null && inheritCol != null)
				{
					sourceColumns.Add(sourceCol);
					inheritColumns.Add(inheritCol);
				}
			}
		}

		//Devuelve la columna que contiene la herencia de la columna pasada como parámetro.
		public ColumnDef InheritColumn(string sourceColumn)
		{
			// Matches by exact, case-sensitive name and returns the first hit: with source columns
			// [A, B] and inherit columns [X, Y], "B" gives Y, and an unknown name gives null.
			for (int i = 0; i < sourceColumns.Count; i++)
			{
				if (sourceColumns[i].ColumnName == sourceColumn )
					return inheritColumns[i];
			}
			return null;
		}
	}
	#endregion

	#region RelationDefCollection
	[Serializable()]
	public class RelationDefCollection : CollectionBase
	{
		public RelationDefCollection()
		{
		}

		public RelationDefCollection(RelationDefCollection value)
		{
			this.AddRange(value);
		}

		public RelationDefCollection(RelationDef[] value)
		{
			this.AddRange(value);
		}

		public RelationDef this[int index] 
		{
			get 
			{
				return ((RelationDef)(List[index]));
			}
			set 
			{ 
				List[index] = value;
			}
		}

		/// <summary>
		/// Returns the first relation whose parent and child ids both match, or null;
		/// Relations(long, long) gives the same result.
		/// </summary>
		public RelationDef GetByParentAndChild(long parentTableId, long childTableId)
		{
			foreach (RelationDef rd in this)
				if (rd.ParentTable.TableId == parentTableId && rd.ChildTable.TableId == childTableId)
					return rd;
			return null;
		}

		public int Add(RelationDef value) 
		{
			return List.Add(value);
		}

		public void AddRange(RelationDef[] value) 
		{
			for (int i = 0; (i < value.Length); i = (i + 1)) 
			{
				Add(value[i]);
			}
		}

		public void AddRange(RelationDefCollection value) 
		{
			for (int i = 0; (i < value.Count); i = (i + 1)) 
			{
				Add(value[i]);
			}
		}

		public bool Contains(RelationDef value) 
		{
			return List.Contains(value);
		}

		public void CopyTo(RelationDef[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(RelationDef value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, RelationDef value) 
		{
			List.Insert(index, value);
		}

		public void Remove(RelationDef value) 
		{
			List.Remove(value);
		}

		public bool IsInherit(long tableId, string columnName)
		{
			// True when any relation whose child is tableId lists columnName among its inherited
			// columns; names compare case-sensitively, and an empty collection gives false.
			foreach (RelationDef relation in this)
			{
                if (relation.ChildTable.TableId == tableId)
                {
                    foreach (ColumnDef col in relation.InheritColumns)
                    {
                        if (col.ColumnName == columnName)
                            return true;
                    }
                }
			}
			return false;
		}

		public bool IsInherit(long tableId, string columnName, RelationType relationType)
		{
			foreach (RelationDef relation in this)
			{
				// Same search, limited to relations of the given type.
				if (relation.ChildTable.TableId == tableId && relation.RelationType == relationType)
                {
                    foreach (ColumnDef col in relation.InheritColumns)
                    {
                        if (col.ColumnName == columnName)
                            return true;
                    }
                }

			}
			return false;
		}

		public bool IsSource(long tableId, string columnName)
		{
            // Mirrors IsInherit on the parent side: it checks relations whose parent is tableId
            // and looks through their source columns.
            foreach (RelationDef relation in this)
            {
                if (relation.ParentTable.TableId == tableId)
                {
                    foreach (ColumnDef col in relation.SourceColumns)
                    {
                        if (col.ColumnName == columnName)
                            return true;
                    }
                }				
            }
            return false;
		}

		public bool IsSource(long tableId, string columnName, RelationType relationType)
		{
			foreach (RelationDef relation in this)
			{
				if (relation.ParentTable.TableId == tableId && relation.RelationType == relationType)
				{
					foreach (ColumnDef col in relation.SourceColumns)
					{
						if (col.ColumnName == columnName)
							return true;
					}
				}
			}
			return false;
		}

		public RelationDef Relations(long parentTableId, long childTableId)
		{
			foreach (RelationDef relation in this)
			{
                if (relation.ParentTable.TableId == parentTableId && relation.ChildTable.TableId == childTableId)
                    return relation;
			}
			return null;
		}

		public RelationDefCollection ChildRelations(long parentTableId)
		{
			// Always returns a new collection holding the matching RelationDef references in
			// collection order; it is empty when nothing matches.
			RelationDefCollection relations = new RelationDefCollection();
			foreach (RelationDef relation in this)
			{
                if (relation.ParentTable.TableId == parentTableId)
                {
                    relations.Add(relation);
                }
			}
			return relations;
		}

		public RelationDefCollection ChildRelations(long parentTableId, RelationType relationType)
		{
			RelationDefCollection relations = new RelationDefCollection();
			foreach (RelationDef relation in this)
			{
				if (relation.ParentTable.TableId == parentTableId && relation.RelationType == relationType)
				{
					relations.Add(relation);
				}
			}
			return relations;
		}
	}
	#endregion

	#region TableDef
	public class TableDef 
	{
		private long              tableId = 0;
		private long              tableSource = 0;
		private string            tableName = "";
		private string            tableDesc = "";
		private TableType         tableType;
		private ColumnDefCollection columnDefs = new ColumnDefCollection();

		internal TableDef(DataRow drTable, DataTable dtColumns)
		{
			// These casts need the columns to hold exactly long, string and byte values; any other
			// numeric type throws InvalidCastException.
			tableId = (long) drTable["dc_layer_number"];
			tableName = (string) drTable["dc_tablename"];
			tableDesc = (string) drTable["dc_name"];
			tableSource = (long) drTable["dc_source"];
			byte tableCompType = (byte) drTable["dc_comp_type"];
			// Code 0 is a plain table, and a code list only when dc_iscodelist is non-null and
			// true; codes 1 to 3 are point, line and area layers. Any other code leaves tableType
			// at the enum's default value.
			switch ( tableCompType )
			{
				case 0 :
					bool isCodeList = 
						! (drTable["dc_iscodelist"] is System.DBNull) && (bool) drTable["dc_iscodelist"];
					if (isCodeList)
						tableType = TableType.CodeList;
					else
						tableType = TableType.Alphanumeric;
					break;
				case 1 :
					tableType = TableType.DnPoint;
					break;
				case 2 :
					tableType = TableType.DnLine;
					break;
				case 3 :
					tableType = TableType.DnArea;
					break;
			}
			DataView dv = new DataView( dtColumns );
			// dtColumns holds the columns of all tables; this filter keeps only this table's
			// columns, and sorting by dc_order sets the order of ColumnDefs.
			dv.RowFilter = "dc_layer_number = " + tableId;
			dv.Sort = "dc_order";
			foreach (DataRowView drv in dv)
			{
				// Each ColumnDef receives this TableDef while the table is still being built.
				columnDefs.Add(new ColumnDef(this, drv.Row));
			}
		}

		public long TableId
		{
			get { return tableId; }
		}

		public string TableName
		{
			get { return tableName; }
		}

		public string TableDesc
		{
			get { return tableDesc; }
		}

		public long TableSource
		{
			get { return tableSource; }
		}

		public TableType TableType
		{
			get { return tableType; }
		}

		public ColumnDefCollection ColumnDefs
		{
			get { return columnDefs; }
		}

		public bool IsLayer
		{
			// Code lists and alphanumeric tables are not layers; only the three geometric types
			// count as layers.
			get { return tableType == TableType.DnPoint || tableType == TableType.DnLine || tableType == TableType.DnArea; }
		}

	}
	#endregion

	#region TableDefCollection
	[Serializable()]
	public class TableDefCollection : CollectionBase
	{
		/// <summary>
		/// A linear scan that returns the first table with the id, or null; RelationDef uses that
		/// null to reject unknown ids.
		/// </summary>
		public TableDef GetById(long id)
		{
			foreach (TableDef td in this)
				if (td.TableId == id)
					return td;
			return null;
		}

		public TableDef GetByAlias(string alias)
		{
			// Matches TableDesc, not TableName, ignoring case through ToUpper, so "roads" finds a
			// table described as "Roads". alias must not be null.
			string where = alias.ToUpper();
			foreach (TableDef td in this)
				if (td.TableDesc.ToUpper() == where)
					return td;
			return null;
		}

		public TableDefCollection()
		{
		}

		public TableDefCollection(TableDefCollection value)
		{
			this.AddRange(value);
		}

		public TableDefCollection(TableDef[] value)
		{
			this.AddRange(value);
		}

		public TableDef this[int index] 
		{
			get 
			{
				return ((TableDef)(List[index]));
			}
			set 
			{ 
				List[index] = value;
			}
		}

		public int Add(TableDef value) 
		{
			return List.Add(value);
		}

		public void AddRange(TableDef[] value) 
		{
			for (int i = 0; (i < value.Length); i = (i + 1)) 
			{
				Add(value[i]);
			}
		}

		public void AddRange(TableDefCollection value) 
		{
			for (int i = 0; (i < value.Count); i = (i + 1)) 
			{
				Add(value[i]);
			}
		}

		public bool Contains(TableDef value) 
		{
			return List.Contains(value);
		}

		public void CopyTo(TableDef[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(TableDef value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, TableDef value) 
		{
			List.Insert(index, value);
		}

		public void Remove(TableDef value) 
		{
			List.Remove(value);
		}
	}
	#endregion

	#region TopologyDef
    public class TopologyDef : Bratetia.Globalization.GlobalizedObject
    {
    
        /// <summary>
        /// The numbered display names keep these properties in this order when they are listed
        /// alphabetically by display name.
        /// </summary>
        [System.ComponentModel.DisplayName("1: Nombre")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.ReadOnly(false)]

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        private string m_Name = string.Empty;

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.ReadOnly(false)]
        [System.ComponentModel.DisplayName("2: Tipo")]

        public GType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        private GType m_Type = GType.None;

       
        /// <summary>
        /// Distance added to both UTM coordinates in GetClusterBox, in projected units.
        /// </summary>
        private double clusterTolerance = 0;
        
        [System.ComponentModel.DisplayName("3: Tolerancia (m)")]
        [System.ComponentModel.ReadOnly(false)]
        [System.ComponentModel.Browsable(true)]
        
        public double ClusterTolerance
        {
            get { return clusterTolerance; }
            set { clusterTolerance = value; }
        }

        [System.ComponentModel.ReadOnly(false)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("4: ID's de Capas")]

        public LongCollection LyrIds
        {
            get { return lyrIds; }
            set { lyrIds = value; }
        }

        private LongCollection lyrIds = new LongCollection();


        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("5: ID's de capas fijas para el snapping")]
        [System.ComponentModel.ReadOnly(false)]

        public LongCollection FixedLyrIds
        {
            get { return fixedLyrIds; }
            set { fixedLyrIds = value; }
        }

        private LongCollection fixedLyrIds = new LongCollection();

        #region *** INTERFAZ ***

        public Geometry.XBox GetClusterBox(Bratetia.Geometry.XBox gb)
        {
            // Only the box's center is used; the box's size has no effect on the result.
            Bratetia.Geometry.XPoint newCenter = gb.Center;
            return GetClusterBox( newCenter );
        }

        public Geometry.XBox GetClusterBox(Bratetia.Geometry.XPoint gp)
        {
            // With ClusterTolerance 2, a point projected to (500000, 4000000) gives the corner
            // (500002, 4000002), which is then converted back to geographic coordinates.
            Geometry.UtmProjector up = Geometry.UtmProjector.GetInstance();
            Geometry.XPoint mp = up.GeoToUtm(gp);
            mp.X += ClusterTolerance;
            mp.Y += ClusterTolerance;
            // The inverse projection uses the zone of the original point instead of a zone
            // computed from the offset point.
            Geometry.XPoint resultPoint = up.UtmToGeo(mp, up.GetUtmZone(gp)); 
            Geometry.XBox resultBox = new Bratetia.Geometry.XBox(gp, resultPoint);
            resultBox.Center = gp;
            return resultBox;
        }

        #endregion

        public TopologyDef()
            : base()
        {

        }

        public override string ToString()
        {
            // The object's text is its Name, which stays empty until it is set.
            return Name; 
        }
    }
	#endregion
    
}
