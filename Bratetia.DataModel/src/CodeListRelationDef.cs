/*
 * Links one attribute column of a table to a code table, holding the code table's key and
 * description columns, optional filter columns on both sides and an optional value delimiter. The
 * constructor reads the ids from a DN_CODELIST row and a DN_CODELIST_RELATION row and resolves
 * them through the catalog's table definitions, so the referenced tables must already be in the
 * catalog.
 */
using System;
using System.Data;

namespace Bratetia.DataModel 
{
	/// <summary>
	/// Definición de una relación de un atributo de una tabla
	/// con una tabla de códigos predefinido
	/// </summary>
	public class CodeListRelationDef
	{
        private TableDef   table;
        private ColumnDef  column;
		private ColumnDef  columnFilter;
        private TableDef   codeTable;
		private ColumnDef  codeColumnKey;
		private ColumnDef  codeColumnDescripcion;
		private ColumnDef  codeColumnFilter;

        /// <summary>
        /// Empty unless the relation row gives a CR_DELIMITER value.
        /// </summary>
        private string delimiter = "";

        public CodeListRelationDef(DataRow drCodeTable, DataRow drCodeRelation, Catalog cat)
		{
            long codeTableId           = (long)drCodeTable["CO_LAYER"];
            long codeTableKeyId        = (long)drCodeTable["CO_KEY_COLUMN"];
            long codeTableDescriptonId = (long)drCodeTable["CO_DESCRIPTION_COLUMN"];
            // Zero marks an absent selector column on either side, and the value stays zero when
            // the column holds DBNull.
            long codeTableSelectorId   = 0;

            long tableId      = (long)drCodeRelation["CR_LAYER"];
            long tableColId   = (long)drCodeRelation["CR_COLUMN"];
            long tableSelector = 0;    // Columna de la tabla por la que se filtran los códigos
            
            if (drCodeTable["CO_SELECTOR_COLUMN"] != DBNull.Value)
                codeTableSelectorId = (long)drCodeTable["CO_SELECTOR_COLUMN"];

            if (drCodeRelation["CR_SELECTOR_COLUMN"] != DBNull.Value)
                tableSelector = (long)drCodeRelation["CR_SELECTOR_COLUMN"];

            if (drCodeRelation["CR_DELIMITER"] != DBNull.Value)
                delimiter = drCodeRelation["CR_DELIMITER"].ToString();

            // Sacamos las definiciones de las tablas y de las columnas de la 
            // relación
            codeTable  = cat.TableDefs.GetById(codeTableId);
            codeColumnKey = codeTable.ColumnDefs.GetById(codeTableKeyId);
            codeColumnDescripcion = codeTable.ColumnDefs.GetById(codeTableDescriptonId);

            // Failures in these lookups, or in the casts above, are not caught here, so the
            // constructor ends with an exception.
            table  = cat.TableDefs.GetById(tableId);
            column = table.ColumnDefs.GetById(tableColId);
            try
            {
                // Filtering is set only when both the table and the code table name a selector
                // column; otherwise ColumnFilter and CodeColumnFilter stay null. A failed lookup
                // inside this block is swallowed, so ColumnFilter may be set while
                // CodeColumnFilter is still null.
                if (tableSelector == 0 || codeTableSelectorId == 0)
                    return;

                columnFilter = table.ColumnDefs.GetById(tableSelector);
                codeColumnFilter = codeTable.ColumnDefs.GetById(codeTableSelectorId);
            }
			catch{}
		}
		public TableDef Table
		{
			get {return table;}
		}
		public ColumnDef Column
		{
			get {return column;}
		}
		public ColumnDef ColumnFilter
		{
			get { return columnFilter; }
		}
		public TableDef CodeTable
		{
			get {return codeTable;}
		}
		public ColumnDef CodeColumnKey
		{
			get {return codeColumnKey;}
		}
		public ColumnDef CodeColumnDescripcion
		{
			get {return codeColumnDescripcion;}
		}
		public ColumnDef CodeColumnFilter
		{
			get { return codeColumnFilter; }
		}
        public string Delimiter
        {
            get { return delimiter; }
        }
	}
}
