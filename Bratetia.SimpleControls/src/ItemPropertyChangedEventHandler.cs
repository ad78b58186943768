using System;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Evento cuando se modifica una propiedad, o excursión en un Poi, observación en una foto, etc.
	/// </summary>
	public delegate void ItemPropertyChangedEventHandler(object sender,System.EventArgs ea);
}
