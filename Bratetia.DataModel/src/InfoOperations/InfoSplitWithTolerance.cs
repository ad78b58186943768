/*
 * Holds two counters, joins and deleted geometries, which both start at 0 and are reset to 0 by
 * Initialize.
 */
namespace Bratetia.DataModel.InfoOperations
{
	public class InfoSplitWithTolerance
	{
		private int numJoins = 0;
		private int deleteGeometries = 0;

		public int NumJoins
		{
			get { return numJoins; }
			set { numJoins = value; }
		}
		public int DeleteGeometries
		{
			get { return deleteGeometries; }
			set { deleteGeometries = value; }
		}
		public void Initialize()
		{
			NumJoins = 0;
			DeleteGeometries = 0;
		}
	}
}
