using System;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Evento cuando se modifica el valor de cualquier fecha de un Poi, o excursión en un Poi, observación en una foto, etc.
	/// </summary>
	public delegate void DateChangedEventHandler(object sender,System.EventArgs ea);
}
