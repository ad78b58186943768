namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Summary description for ResizeEvHandler.
	/// </summary>
	public delegate void ResizeEvHandler(object sender,ResizeEvArgs e);
}
