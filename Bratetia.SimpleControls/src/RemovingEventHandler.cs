namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Evento cuando se esta borrando un elemento en una coleccion.
	/// </summary>
	public delegate void RemovingEventHandler(int index,object value);
}
