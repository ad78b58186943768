namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Summary description for MarkResize.
	/// </summary>
	internal enum MarkResize : byte
	{
		/// <summary>
		/// Eight handles: four corners and four edge midpoints, clockwise from top left.
		/// </summary>
		LT,
		T,
		RT,
		R,
		RB,
		B,
		LB,
		L
	}
}
