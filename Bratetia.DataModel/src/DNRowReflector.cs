/*
 * Wraps a single DataRow and gives typed read/write access to its DN_ columns. DN_OID and DN_PK
 * are read and written directly. The optional date, version and permission columns fall back to
 * fixed default values when the column is absent or holds DBNull. Their setters do nothing when
 * the column is missing. GetReflector picks a geometry-specific subclass from the columns the
 * row's table carries, and UpdateRow is the hook those subclasses override.
 */
using System;
using System.Data;

using Bratetia.Geometry;

namespace Bratetia.DataModel
{
	public class DNRowReflector
	{
		protected DataRow dr;

		/// <summary>
		/// Protected, so instances come from GetReflector or from subclasses.
		/// </summary>
		protected DNRowReflector(DataRow dr)
		{
			Row = dr;
		}

        public DataRow Row
        {
            get { return dr; } set { dr = value; }
        }

        public long DN_OID
        {
            get { return Convert.ToInt64(Row["DN_OID"]); } set { Row["DN_OID"] = value; }
        }

        public long DN_PK
        {
            get { return Convert.ToInt64(Row["DN_PK"]); } set { Row["DN_PK"] = value; }
        }

        public DateTime DN_INITIALDATE
        {
            get
            {
                DataColumn c = Row.Table.Columns["DN_INITIALDATE"];
                // An absent column or DBNull reads as DateTime.MinValue, and the setter stores
                // MinValue back as DBNull, so an unset date survives a read/write round trip.
                if (c == null) return DateTime.MinValue;
                object o = Row[c];
                if (o == DBNull.Value) return DateTime.MinValue;
                return Convert.ToDateTime(o);
            }
            set
            {
                DataColumn c = Row.Table.Columns["DN_INITIALDATE"];
                if (c == null) return;
                if (value == DateTime.MinValue) Row[c] = DBNull.Value;
                else Row["DN_INITIALDATE"] = value;
            }
        }

        public DateTime DN_ENDDATE
        {
            get { 
                DataColumn c = Row.Table.Columns["DN_ENDDATE"];
                // Here the default is DateTime.MaxValue instead, and writing MaxValue stores
                // DBNull.
                if (c == null) return DateTime.MaxValue;
                object o = Row[c]; 
                if (o == DBNull.Value) return DateTime.MaxValue;
                return Convert.ToDateTime(o); 
            }
            set
            {
                DataColumn c = Row.Table.Columns["DN_ENDDATE"];
                if (c == null) return;
                if (value == DateTime.MaxValue) Row[c] = DBNull.Value;
                else Row["DN_ENDDATE"] = value;
            }
        }

		public int DN_VERSION
		{
			get 
			{
				DataColumn c = Row.Table.Columns["DN_VERSION"];
				// Reads -1 when absent or null, but the setter writes -1 as a real number rather
				// than DBNull.
				if(c==null) return -1;
				object o = Row[c];
				if(o==DBNull.Value) return -1;
				return Convert.ToInt32(Row[c]);
			}
			set 
			{ 
				DataColumn c = Row.Table.Columns["DN_VERSION"];
				if(c==null) return;
				Row[c] = value; 
			}
		}

		public int DN_PERMISSIONMASK
		{
			get
			{
				DataColumn c = Row.Table.Columns["DN_PERMISSIONMASK"];
				// Reads 0 when absent or null; the setter stores any value unchanged.
				if(c==null) return 0;
				object o = Row[c];
				if(o==DBNull.Value) return 0;
				return Convert.ToInt32(o);
			}
			set 
			{ 
				DataColumn c = Row.Table.Columns["DN_PERMISSIONMASK"];
				if(c==null) return;
				Row[c] = value; 
			}
		}

		public static DNRowReflector GetReflector(DataRow dr)
		{
			DataColumnCollection dc = dr.Table.Columns;
			// Checks run in this order, so a table with both DN_SURFACE and DN_X gets a
			// GAreaRowReflector; a table with none of the four columns throws.
			if(dc["DN_SURFACE"]!=null) return new GAreaRowReflector(dr);
			if(dc["DN_PERIMETER"]!=null) return new GLineRowReflector(dr);
			if(dc["DN_X"]!=null) return new GPointRowReflector(dr);
			if(dc["DN_PK"]!=null) return new DNRowReflector(dr);

			throw new ApplicationException("DNRowReflector->GetReflector: DataRow no es de tipo DinaNet.");
		}

		/// <summary>
		/// Does nothing in the base class.
		/// </summary>
		public virtual void UpdateRow(IGeometry ig)
		{
		}
	}
}
