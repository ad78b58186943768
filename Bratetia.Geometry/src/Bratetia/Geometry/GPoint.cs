/*
 * Extends the basic point with the bookkeeping a stored geometry needs: a free tag, a layer id, an
 * attached DataRow, an object id and a primary key. Setting Oid or PK also writes the value into
 * the matching column of an attached row, which keeps object and row in agreement. Equality,
 * serialization and unit scaling come from the XPoint base, and the scaling methods return their
 * results as GPoint.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.IO;

namespace Bratetia.Geometry
	{
	public class GPoint : XPoint	, IGeometry, IIndexable
	{
        Object _Tag;
		long _LyrId;
		DataRow _Row;
		long _Oid;
		long _PK;
		#region Constructors
		
		public GPoint()
		{
			x = 0;
			y = 0;
		}

		public GPoint(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public GPoint(XPoint p)
		{
			this.x = p.X;
			this.y = p.Y;
		}

		#endregion

		#region Implementation of IGeometry

		public object Tag
		{
			get
			{
				return _Tag;
			}
			set
			{
				_Tag = value;
			}
		}        
        
        public IGeometry Clone()
        {
            // Copies coordinates only; Tag, LyrId, Row, Oid and PK start at their defaults on the
            // copy.
            return new GPoint((XPoint)this);
        }

		public byte[] Pack()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			// Uses the base Pack, so the byte layout follows Params.GeometryStoragePrecision at
			// call time; ToArray still returns the bytes after the stream is closed.
			Pack(bw);
			bw.Close();
			ms.Close();
			return ms.ToArray();
		}

		public long LyrId
		{
			get
			{
				return _LyrId;
			}
			set
			{
				_LyrId = value;
			}
		}

		public DataRow Row
		{
			get
			{
				return _Row;
			}
			set
			{
				_Row = value;
			}
		}
		
		
		public long Oid
		{
			get
			{
				return _Oid;
			}
			set
			{
				_Oid = value;
				// The row is written only when its column is DBNull or holds a different value, so
				// setting the same id again leaves the row untouched.
				if (this._Row != null)
					if (_Row["Oid"] == System.DBNull.Value || System.Convert.ToInt64(_Row["Oid"]) != _Oid)
						_Row["Oid"] = _Oid;
			}
		}

		public long PK
		{
			get
			{
				return _PK;
			}
			set
			{
				this._PK = value;
				// Same rule as Oid, but against the "_PK" column, with the stored value converted
				// by Convert.ToInt64 for the comparison.
				if (_Row != null)
					if (_Row["_PK"] == System.DBNull.Value || System.Convert.ToInt64(_Row["_PK"]) != this.PK)
						_Row["_PK"] = _PK;
			}
		}

		public GType Type
		{
			get
			{
				return GType.Point;
			}
		}

		public void AssertValid()
		{}

		public void AssertValid(XBox xb)
		{}

		public Boolean Equals(IGeometry p)
		{
			// The cast to object sends the call to XPoint's tolerance-based Equals rather than
			// back into this overload.
			return( this.Equals((object)p) );
		}

		public void SetShape(IGeometry ig)
		{        
			// Only a GPoint argument works here; any other geometry throws InvalidCastException.
			this.X = ((GPoint)ig).X;
			this.Y = ((GPoint)ig).Y;          
		}

		public XPoint Centroid
		{
			get
			{
				// Returns this same instance, so changing the centroid moves the point.
				return( this );
			}
		}
		#endregion

		#region As Standard / Dinanet SRID
		/// <summary>
		/// These hide the XPoint versions so that a GPoint caller gets a GPoint back. One divides
		/// by Params.FacGeo and the other multiplies, so each undoes the other apart from
		/// floating-point rounding.
		/// </summary>
		public new IGeometry AsStandardGeo()
		{
			double newX = (this.X / Params.FacGeo);
			double newY = (this.Y / Params.FacGeo);
			return new GPoint( newX, newY );	
		}

		public new IGeometry AsDinanetGeo()
		{
			double newX = (this.X * Params.FacGeo);
			double newY = (this.Y * Params.FacGeo);

			return new GPoint( newX, newY );
		}
		#endregion

		#region WKT
		public new string AsWkt()
		{
			System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
			nfi.NumberDecimalSeparator = ".";
			return "POINT(" + X.ToString(nfi) + " " + Y.ToString(nfi) + ")";
		}
		#endregion
	}
}
