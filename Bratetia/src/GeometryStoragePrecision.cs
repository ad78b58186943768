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
		FULLDOUBLEPRECISION=-1,
		/// <summary>
		/// The names the geometry library (Bratetia.Geometry) gives the same precisions, and a
		/// precision not set.
		/// </summary>
		Normal = LOW,
		Simple = LOW,
		Precise = HIGH,
		Full = HIGH,
		Uncompressed = FULLDOUBLEPRECISION,
		Undefined = 2,
		/// <summary>
		/// The DinaNet cache reader's names: whole units in Int32, hundredths (rounded to 2 decimals).
		/// </summary>
		Int32 = LOW,
		Int32Redondeo2D = HIGH
	}
}
