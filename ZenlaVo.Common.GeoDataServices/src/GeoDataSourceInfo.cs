using System;

namespace ZenlaVo.Common.GeoDataServices {
	/// <summary>
	/// Identifies one data source; equality and hashing use the layer name, provider class, URI and
	/// connection string.
	/// </summary>
	public class GeoDataSourceInfo {
		public string SourceLayerName;
		public string ProviderClass;
		public Uri SourceUri;
		public string ConnectionString;

		/// <summary>
		/// DataSource en caso de usar geosource.sp
		/// </summary>
		public object DataSource;

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The object to compare with the current object.. </param><filterpriority>2</filterpriority>
		public override bool Equals(Object obj)
		{
			if (obj == null) {
				return false;
			} else if (this == obj) {
				return true;
			} else if (obj.GetType() != typeof(GeoDataSourceInfo)) {
				return false;
			} else {
				return Equals((GeoDataSourceInfo) obj);
			}
		}

		private bool Equals(GeoDataSourceInfo obj)
		{
			if (obj == null) {
				return false;
			} else if (this == obj) {
				return true;
			} else {
				return Object.Equals(obj.SourceLayerName, SourceLayerName) && Object.Equals(obj.ProviderClass, ProviderClass) && Object.Equals(obj.SourceUri, SourceUri) && Object.Equals(obj.ConnectionString, ConnectionString);
			}
		}

		/// <summary>
		/// Serves as a hash function for a particular type. </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object" />.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override int GetHashCode()
		{
			// Combines the same four fields Equals compares, with null counted as 0 and 397 as the
			// multiplier, so equal infos always hash alike.
			return (((SourceLayerName != null ? SourceLayerName.GetHashCode() : 0) * 397 ^ (ProviderClass != null ? ProviderClass.GetHashCode() : 0)) * 397 ^ (SourceUri != null ? SourceUri.GetHashCode() : 0)) * 397 ^ (ConnectionString != null ? ConnectionString.GetHashCode() : 0);
		}
	}
}
