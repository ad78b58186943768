/*
 * Names four Win32 window message codes, each holding the standard numeric identifier Windows
 * assigns that message.
 */
namespace Bratetia.Win32Api
{
	#region Espacios de nombres
	using System.Drawing.Imaging;
	using System.Drawing.Drawing2D;
	#endregion

	
	#region Librer’as nativas de Win32 --------------------------------------------
	/// <summary>
	/// Being internal, these names are visible only inside this assembly.
	/// </summary>
	internal enum MESSAGES // Mensajes (n—) de Windows
	{
		WM_PAINT      = 0x000F,
		WM_MOUSEMOVE  = 0x200,
		WM_ERASEBKGND = 0x14,
		WM_NCPAINT    = 0x85,
	} // enum MESSAGES
	#endregion
}
