/*
 * Base for the classes that read and write a geometry stored in a DataRow. GetReflector picks the
 * subclass from the row's table columns, and GetGeometry unpacks the row into an IGeometry with
 * its Oid, PK and layer id. Each subclass's UpdateRow writes a geometry back and then calls
 * UpdateIndex, which refreshes the spatial index column from the subclass's bounding box.
 */
using System;
using System.Data;

using Bratetia.Geometry;
using Bratetia.Spatial;
using Bratetia.ObjectPool;


namespace Bratetia.DataModel
{
	public class GeometryRowReflector : DNRowReflector
	{
		/// <summary>
		/// Protected constructor for inheritance
		/// </summary>
		/// <param name="dr"></param>
		protected GeometryRowReflector(DataRow dr)
			: base(dr)
		{
		}

		public double DN_IX
		{
			get { return Convert.ToDouble(Row["DN_IX"]); }
			set { Row["DN_IX"] = value; }
		}

		/// <summary>
		/// Defaults for tables without box columns: reads give 0 and writes are ignored, while the
		/// subclasses map these onto real columns.
		/// </summary>
		public virtual double DN_X1
		{
			get { return 0;}
			set { }
		}
		
		public virtual double DN_X2
		{
			get { return 0; }
			set { }
		}
		
		public virtual double DN_Y1
		{
			get { return 0; }
			set { }
		}
		
		public virtual double DN_Y2
		{
			get { return 0; }
			set { }
		}

		public static GeometryRowReflector GetReflector(DataRow dr)
		{
			DataColumnCollection dcc = dr.Table.Columns;
			// Order matters: a table with both DN_SURFACE and DN_PERIMETER gets an area reflector,
			// and a row with none of the three columns raises ApplicationException.
			if (dcc["DN_SURFACE"] != null)
			{
				return new GAreaRowReflector(dr);
			}
			if (dcc["DN_PERIMETER"] != null)
			{
				return new GLineRowReflector(dr);
			}
			if(dcc["DN_X"] != null)
			{
				return new GPointRowReflector(dr);
			}
			else throw new ApplicationException("GeometryRowReflector->GetReflector: DataRow no es de tipo Geometría");
		}

		public IGeometry GetGeometry()
		{
			IGeometry ig = Unpacker.UnPack(Row);
			ig.Oid = DN_OID;
			ig.PK = DN_PK;
			if(Row != null)
			{
				string tableName = Row.Table.TableName;
				// The layer id is the table name read as a number, after any OLD_ prefix is
				// removed: "OLD_42" and "42" both give 42, and any other name makes long.Parse
				// throw.
				if(tableName.StartsWith("OLD_"))
				{
					tableName = tableName.Remove(0,4);
				}
				ig.LyrId = long.Parse(tableName);
			}
			else
			{
				ig.LyrId = 0;
			}
			return ig;
		}

		/// <summary>
		/// null in the base class; only the subclasses compute a box.
		/// </summary>
		public virtual XBox GetGBox() {return null;}

		/// <summary>
		/// Protected utility method for subclasses
		/// </summary>
		/// <param name="gRR"></param>
		protected void UpdateIndex(GeometryRowReflector gRR)
		{
			DataColumn dc = this.Row.Table.Columns["DN_IX"];
			// Tables without a DN_IX column keep no index value and are left untouched.
			if (dc != null)
			{
				Index ix = Index.GetInstance();
				double z = ix.ZCode(gRR.GetGBox());
				this.Row["DN_IX"] = z;
			}
		}
	}
}
