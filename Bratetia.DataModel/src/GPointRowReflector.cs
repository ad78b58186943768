/*
 * Reads and writes point geometries kept in the DN_X and DN_Y columns; UpdateRow stores the Oid,
 * PK and coordinates and then refreshes the index.
 */
using System;
using System.Data;
using Bratetia.Geometry;

namespace Bratetia.DataModel
{
	public class GPointRowReflector : GeometryRowReflector
	{
		public GPointRowReflector(System.Data.DataRow dr) : base(dr)
		{
		}

		public override void UpdateRow(IGeometry ig)
		{
			GPoint gi = ig as GPoint;

			DN_OID = ig.Oid;
			DN_PK = ig.PK;

			DN_X = gi.X;
			DN_Y = gi.Y;
			this.UpdateIndex(this);
		}

		public override XBox GetGBox()
		{
			GPoint tl = new GPoint(DN_X, DN_Y);
			// The box is built from the single point, so it has no extent.
			return new XBox(tl);
		}

		public double DN_X
		{
			get { return Convert.ToDouble(Row["DN_X"]); }
			set { Row["DN_X"] = value; }
		}

		public double DN_Y
		{
			get { return Convert.ToDouble(Row["DN_Y"]); }
			set { Row["DN_Y"] = value; }
		}

		/// <summary>
		/// All four box bounds are aliases of DN_X or DN_Y, so writing DN_X1 also changes DN_X2 and
		/// DN_X.
		/// </summary>
		public override double DN_X1
		{
			get { return Convert.ToDouble(Row["DN_X"]); }
			set { Row["DN_X"] = value; }
		}

		public override double DN_X2
		{
			get { return Convert.ToDouble(Row["DN_X"]); }
			set { Row["DN_X"] = value; }
		}

		public override double DN_Y1
		{
			get { return Convert.ToDouble(Row["DN_Y"]); }
			set { Row["DN_Y"] = value; }
		}

		public override double DN_Y2
		{
			get { return Convert.ToDouble(Row["DN_Y"]); }
			set { Row["DN_Y"] = value; }
		}
	}
}
