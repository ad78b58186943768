namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Evento cuando se esta insertando un elemento en una coleccion.
	/// </summary>
	public delegate void InsertingEventHandler(int index,object value);
}
