/*
 * Pairs a DataRow with the box x1, y1 to x2, y2 under which BuildIndex places it in the spatial
 * Indexer, and returns both to GetDataRowsByBox; all values are fixed at construction.
 */
using System.Data;

namespace Bratetia.Data
{
	public partial class GenericDataProvider
	{
		public class ISItem : Bratetia.Geometry.IIndexable
		{
			double x1;
			double y1;
			double x2;
			double y2;
			DataRow row;

			public ISItem(double x1, double y1, double x2, double y2, DataRow dataRow)
			{
				this.x1 = x1;
				this.y1 = y1;
				this.x2 = x2;
				this.y2 = y2;
				this.row = dataRow;
			}
			
			public double X1 
			{ 
				get { return x1; }
			}

			public double X2
			{
				get { return x2; }
			}

			public double Y1
			{
				get { return y1; }
			}

			public double Y2
			{
				get { return y2; }
			}

			public DataRow DataRow
			{
				get { return row; }
			}
		}

	}
}
