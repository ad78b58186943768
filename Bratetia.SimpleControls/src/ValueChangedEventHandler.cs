using System;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Summary description for ValueChangedEventHandler.
	/// </summary>
	public delegate void ValueChangedEventHandler(object sender,System.EventArgs ea);
}
