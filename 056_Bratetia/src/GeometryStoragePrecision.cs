namespace Bratetia
{
	/// <summary>
	/// Precisión en el almacenamiento de coordenadas de geometrías
	/// </summary>
	public enum GeometryStoragePrecision
	{
		/// <summary>
		/// Precisión baja (4m)
		/// </summary>
		LOW,
		/// <summary>
		/// Precisión alta (10cm)
		/// </summary>
		HIGH,
		/// <summary>
		/// Precisión total en double
		/// </summary>
		FULLDOUBLEPRECISION=-1
	}
}
