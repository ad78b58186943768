/*
 * Builds an in-memory catalog of table, relation and code-list relation definitions from one
 * catalog DataSet obtained from a DataDispatcher. Both factory methods fetch the DataSet and then
 * fill the three collections in a fixed order. Tables come first, because each CodeListRelationDef
 * looks up its tables and columns through this catalog's TableDefs while it is being built. After
 * construction the collections are exposed only through read-only properties.
 */
using System.Data;

using Bratetia.Data;
using Bratetia.Pools;

namespace Bratetia.DataModel 
{
	/// <summary>
	/// Catálogo de definiciones de tablas, relaciones y listas de códigos.
	/// </summary>
	public class Catalog 
	{
		private TableDefCollection tableDefs = new TableDefCollection();
		private RelationDefCollection relationDefs = new RelationDefCollection();
		private CodeListRelationDefCollection codeListRelationDefs = new CodeListRelationDefCollection();

		private Catalog()
		{
		}

		public static Catalog GetCatalog()
		{
			ProjectCfg pc = ProjectCfg.GetInstance();
			// Without a project configuration no catalog is built and callers get null; the
			// configuration object is not otherwise used here.
			if (pc == null) 
				return null;
            
            DataSet dSetCatalog;
            
            // The pooled dispatcher is disposed as soon as the catalog DataSet has been read,
            // before any definitions are built.
            using (PoolDataDisp pd = new PoolDataDisp())
            {
                dSetCatalog = pd.DataDispatcher.GetCatalog(951753);
            }

            Catalog cat = new Catalog();
			cat.AddTables   (dSetCatalog);
			cat.AddRelations(dSetCatalog);
			cat.AddCodeListRelations(dSetCatalog);
			return cat;
		}

        public static Catalog GetCatalog(DataDispatcher dataDispatcher)
        {
            DataSet dSetCatalog = dataDispatcher.GetCatalog(951753);

            Catalog cat = new Catalog();
            cat.AddTables(dSetCatalog);
            cat.AddRelations(dSetCatalog);
            cat.AddCodeListRelations(dSetCatalog);
            return cat;
        }

		public TableDefCollection TableDefs 
		{
			get {return tableDefs;}
		}
		public RelationDefCollection RelationDefs
		{
			get {return relationDefs;}
		}
		public CodeListRelationDefCollection CodeListRelationDefs
		{
			get {return codeListRelationDefs;}
		}

		private void AddTables(DataSet dSetCatalog)
		{						
			DataTable dtLayers  = dSetCatalog.Tables["DN_LAYER"];
			DataTable dtColumns = dSetCatalog.Tables["DN_COLUMN"];
			TableDef tDef;

			// A layer row whose TableDef cannot be built is skipped, and the loop goes on with the
			// remaining rows.
			foreach (DataRow dr in dtLayers.Rows)
			{
				try
				{
                    tDef = new TableDef(dr, dtColumns);
					tableDefs.Add(tDef);
				}
				catch {}
			}
		}
		private void AddRelations(DataSet dSetCatalog)
		{			
			DataTable dtRel     = dSetCatalog.Tables["DN_RELATION"];
			DataTable dtRelCols = dSetCatalog.Tables["DN_RELATION_COLUMN"];
			DataTable dtAttrGrp = dSetCatalog.Tables["DN_ATTRIBUTE_COPY"];
			RelationDef rDef;
            			
			foreach (DataRow dr in dtRel.Rows)
			{
				try
				{
					rDef = new RelationDef(dr, dtRelCols, dtAttrGrp, this);
                    RelationDefs.Add(rDef);
				}
				catch {}
			}
		}
		private void AddCodeListRelations(DataSet dSetCatalog)
		{			
			DataTable dtCodeList = dSetCatalog.Tables["DN_CODELIST"];
			DataTable dtCodeRel  = dSetCatalog.Tables["DN_CODELIST_RELATION"];

			foreach (DataRow drCodeList in dtCodeList.Rows)
			{
				try
				{
					DataView dv = new DataView(dtCodeRel);
					// Each code list is matched to its relation rows through CO_LAYER. For a code
					// list row with CO_LAYER 12 the filter is CR_CODELIST = 12, and each matching
					// row yields one definition; a row that fails to build is skipped on its own.
					dv.RowFilter = "CR_CODELIST = " + drCodeList["CO_LAYER"];
					foreach (DataRowView drvCodeRelation in dv)
					{
						try
						{ 
							codeListRelationDefs.Add(new CodeListRelationDef(drCodeList, drvCodeRelation.Row, this));
						}
						catch {}
					}
				}
				catch {}
			}
		}	}
}
