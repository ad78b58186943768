/*
 * Wraps a DataTable of topology rows and gives typed access to them through TOPOLOGIES_Item, a
 * thin view over one DataRow. The constructor renames the given table in place, and adding,
 * removing and finding all work directly on its Rows. Each indexer or Find call wraps the row in a
 * new item, so items from separate calls are different objects over the same row. The Str_
 * properties return the column names the item accessors use.
 */
using System.Data;

namespace Bratetia.DataModel
{
	public class TOPOLOGIES
	{

		private System.Data.DataTable dt;
		
		//=============================
		//Public properties
		public DataTable Table
		{
			get{return dt;}
			// Unlike the constructor, assigning a table here does not rename it.
			set{dt = value;}
		}
		//**						**
		//=============================
		
		//=============================
		//Name of columns
		public string Str_NAME{get{return "NAME";}}
		public string Str_CLUSTER_TOLERANCE {get{return "CLUSTER_TOLERANCE";}}
		public string Str_LAYERS{get{return "LAYERS";}}
		public string Str_DN_PK{get{return "DN_PK";}}
	
		
		public string Str_DN_OID{get{return "DN_OID";}}
		
		public string Str_DN_VERSION{get{return "DN_VERSION";}}
		
		//**						**
		//=============================
		
		//=============================
		//Count
		public virtual int Count
		{
			get
			{
				return Table.Rows.Count;
			} 
		}
		//**						**
		//=============================
		
		//=============================
		//Indexer
		public virtual TOPOLOGIES_Item this[ int index ]
		{
			get
			{
				// Builds a new wrapper on each access; an index out of range throws from Rows.
				return(new TOPOLOGIES_Item(Table.Rows[index]));
			} 
		}
		//**						**
		//=============================
		
		//=============================
		// NAME: TOPOLOGIES_Constructor
		// DESC: New Instance
		//Constructor
		public TOPOLOGIES(DataTable dt)
		{
			this.dt = dt;
			// The caller's DataTable object is renamed too, since the same instance is kept.
			this.dt.TableName = "TOPOLOGIES";
		}
		//**						**
		//=============================
		
		//=============================
		// NAME: Add
		//
		public virtual void Add(TOPOLOGIES_Item v)
		{
			// The row must come from this table, for example through Table.NewRow; a row that
			// already belongs to a table throws.
			dt.Rows.Add(v.Row);
		}
		//**						**
		//=============================
		
		//=============================
		// NAME: Add
		//
		public virtual TOPOLOGIES_Item Add(string name, double cluster_tolerance, string layers, long dn_pk, long dn_oid, int dn_version)
		{
			TOPOLOGIES_Item tmp = new TOPOLOGIES_Item(this.dt.NewRow());
			// ItemArray fills columns by position, so the table's columns must be in the order
			// name, cluster tolerance, layers, DN_PK, DN_OID, DN_VERSION.
			tmp.Row.ItemArray = new object[]{name, cluster_tolerance, layers, dn_pk, dn_oid, dn_version};
			dt.Rows.Add(tmp.Row);
			return tmp;
		}
		//**						**
		//=============================
		
		//=============================
		// NAME: Remove
		//
		public virtual void Remove(TOPOLOGIES_Item v)
		{
			Table.Rows.Remove(v.Row);
		}
		//**						**
		//=============================
		
		//=============================
		// NAME: Find
		//
		public virtual TOPOLOGIES_Item Find(long dn_pk)
		{
			// Rows.Find needs a primary key on the table and matches its single key column against
			// dn_pk; with no match, the returned item's Row is null.
			return (new TOPOLOGIES_Item(this.dt.Rows.Find(new object[]{dn_pk})));
		}
		//**						**
		//=============================
	}


	public class TOPOLOGIES_Item
	{

		private readonly System.Data.DataRow dr;
		
		//=============================
		//Row Accessor
		public  DataRow Row {get{return(dr as DataRow);} }
		//**						**
		//=============================
		
		//=============================
		// NAME: TOPOLOGIES_Item_Constructor
		// DESC: New Instance
		//Constructor
		internal TOPOLOGIES_Item( DataRow dr)
		{
			this.dr = dr;	
		}
		//**						**
		//=============================
		
		
		//=============================
		// NAME: NAME
		//
		public virtual string NAME
		{
			set{ this.Row["NAME"]=value;}
			get{ return((string)Row["NAME"]); } 
		}
		//**						**
		//=============================
		
		//=============================
		// NAME: CLUSTER_TOLERANCE
		//
		public virtual double CLUSTER_TOLERANCE
		{
			set{ this.Row["CLUSTER_TOLERANCE"]= value;}
			get
			{ 
                // These casts need a stored value of exactly this type; DBNull or a value of
                // another numeric type throws InvalidCastException.
                return((double)Row["CLUSTER_TOLERANCE"]); 
			} 
		}
		//**						**
		//=============================
		
		//=============================
		// NAME: LAYERS
		//
		public virtual string LAYERS
		{
			set{ this.Row["LAYERS"]=value;}
			get{ return((string)Row["LAYERS"]); } 
		}
		//**						**
		//=============================


        public virtual long DN_PK
        {
            set { this.Row["DN_PK"] = value; }
            get { return ((long)Row["DN_PK"]); }
        }

		public virtual long DN_OID
		{
			set{ this.Row["DN_OID"]=value;}
			get { return ((long)Row["DN_OID"]); } 
		}
		
		//=============================
		// NAME: DN_VERSION
		//
		
		public virtual int DN_VERSION
		{
			set{ this.Row["DN_VERSION"]=value;}
			get { return((int)Row["DN_VERSION"]); } 
		}
		//**						**
		//=============================
		
	}
}
