/*
 * Writes an area geometry into its row the same way the line reflector does, plus the surface in
 * DN_SURFACE, the column whose presence makes GetReflector choose this class.
 */
using System;
using System.Data;
using Bratetia.Geometry;

namespace Bratetia.DataModel
{
	public class GAreaRowReflector : GLineRowReflector
	{
		public GAreaRowReflector(DataRow dr) : base(dr)
		{
		}

		public override void UpdateRow(IGeometry ig)
		{
			GArea gi = ig as GArea;
			
			DN_OID = ig.Oid;
			DN_PK = ig.PK;

			XBox xBox = gi.Box;
			Row["DN_GEOM"] = gi.Pack();
			DN_SURFACE = gi.Surface;
			DN_PERIMETER = gi.Perimeter;
			DN_X1 = xBox.X1;
			DN_X2 = xBox.X2;
			DN_Y1 = xBox.Y1;
			DN_Y2 = xBox.Y2;
			this.UpdateIndex(this);
		}

		public double DN_SURFACE
		{
			get { return Convert.ToDouble(Row["DN_SURFACE"]); }
			set { Row["DN_SURFACE"] = value; }
		}
	}
}
