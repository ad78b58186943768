using System.Data;

namespace Bratetia.DB
{
	/// <summary>
	/// Data files read into a DataSet.
	/// </summary>
	public static class Access
	{
		/// <summary>
		/// Reads an XML data file; with readSchema its inline schema must be there, otherwise the
		/// schema is read if present or inferred from the data.
		/// </summary>
		public static DataSet LoadXml(string fileName, bool readSchema)
		{
			DataSet ds = new DataSet();
			ds.ReadXml(fileName, readSchema ? XmlReadMode.ReadSchema : XmlReadMode.Auto);
			return ds;
		}
	}
}
