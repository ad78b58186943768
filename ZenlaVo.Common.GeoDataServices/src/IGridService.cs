namespace ZenlaVo.Common.GeoDataServices {

	using ZenlaVo.Common.Types.Geometry;

	/// <summary>
	/// Reads grid values reprojected to a requested SRID and box.
	/// </summary>
	public interface IGridService {
		/// <summary>
		/// Obtiene la información sobre la capa
		/// </summary>
		/// <param name="geoDataSourceInfo"></param>
		/// <param name="srid"></param>
		/// <param name="box"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="overResolution"></param>
		/// <returns></returns>
		double[,] GetTransformedGrid(GeoDataSourceInfo geoDataSourceInfo, int srid, DoubleBox box, int width, int height, out bool overResolution);

		/// <summary>
		/// Obtiene el valor nulo en los datos
		/// </summary>
		/// <param name="geoDataSourceInfo"></param>
		/// <returns></returns>
		double GetNoDataValue(GeoDataSourceInfo geoDataSourceInfo);
	}
}
