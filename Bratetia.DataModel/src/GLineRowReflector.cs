/*
 * Reads and writes line geometries: UpdateRow stores the Oid, PK, packed shape, perimeter and the
 * four bounding-box columns, then recalculates DN_IX. The box properties map onto the DN_X1 to
 * DN_Y2 columns, and GetGBox rebuilds the box from them.
 */
using System;
using Bratetia.Geometry;

namespace Bratetia.DataModel
{
	public class GLineRowReflector : GeometryRowReflector
	{
		public GLineRowReflector(System.Data.DataRow dr) : base(dr)
		{
		}

		public override void UpdateRow(IGeometry ig)
		{
			GLine gi = ig as GLine;

			DN_OID = ig.Oid;
			DN_PK = ig.PK;

			XBox xBox = gi.Box;
			Row["DN_GEOM"] = gi.Pack();
			DN_PERIMETER = gi.Perimeter;
			DN_X1 = xBox.X1;
			DN_X2 = xBox.X2;
			DN_Y1 = xBox.Y1;
			DN_Y2 = xBox.Y2;
			// Called last because the index is computed from GetGBox, which reads the box columns
			// just written.
			this.UpdateIndex(this);
		}
		public override XBox GetGBox()
		{
			// DN_X1 and DN_Y1 form one corner and DN_X2 and DN_Y2 the opposite one.
			GPoint tl = new GPoint(DN_X1, DN_Y1);
			GPoint br = new GPoint(DN_X2, DN_Y2);
			return new XBox(tl, br);
		}

		public override double DN_X1
		{
			get { return Convert.ToDouble(Row["DN_X1"]); }
			set { Row["DN_X1"] = value; }
		}

		public override double DN_X2
		{
			get { return Convert.ToDouble(Row["DN_X2"]); }
			set { Row["DN_X2"] = value; }
		}

		public override double DN_Y1
		{
			get { return Convert.ToDouble(Row["DN_Y1"]); }
			set { Row["DN_Y1"] = value; }
		}

		public override double DN_Y2
		{
			get { return Convert.ToDouble(Row["DN_Y2"]); }
			set { Row["DN_Y2"] = value; }
		}

		public double DN_PERIMETER
		{
			get { return Convert.ToDouble(Row["DN_PERIMETER"]); }
			set { Row["DN_PERIMETER"] = value; }
		}
	}
}
