using System.Data;
using Bratetia;
using Bratetia.Spatial;
using Bratetia.Geometry;

namespace Bratetia.DataModel
{
	public class DataRowPair
	{
		private DataRow newRow, oldRow;
		public DataRow NewRow{set{newRow=value;} get{return newRow;}}
		public DataRow OldRow{set{oldRow=value;} get{return oldRow;}}
		/// <summary>
		/// Leaves both rows null until the properties are set.
		/// </summary>
		public DataRowPair(){}
		/// <summary>
		/// Stores both rows through the properties without checks, so either argument may be null.
		/// </summary>
		public DataRowPair( DataRow drNew , DataRow drOld)
		{
			NewRow=drNew;
			OldRow=drOld;
		}
	}
}
