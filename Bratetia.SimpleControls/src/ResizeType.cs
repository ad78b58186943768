namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Summary description for ResizeType.
	/// </summary>
	internal enum ResizeType : byte
	{
		/// <summary>
		/// One value per side of a control.
		/// </summary>
		N,
		S,
		E,
		W
	}
}
