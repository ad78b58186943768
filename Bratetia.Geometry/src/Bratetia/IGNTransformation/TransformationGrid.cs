namespace Bratetia.IGNTransformation
{
	/// <summary>
	/// Grids of the IGN ED50 / ETRS89 transformation. Each is read from the NTv2 file named after
	/// the member ("PeninsulaBalearesCanaryIs.gsb"...) in the folder of this assembly.
	/// </summary>
	public enum TransformationGrid
	{
		PeninsulaBalearesCanaryIs,
		TRANSFORMATION_GRID_EDM50,
		TRANSFORMATION_GRID_ETRS89
	}
}
