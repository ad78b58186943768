namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Evento cuando se acaba de insertar un elemento en una coleccion.
	/// </summary>
	public delegate void InsertedEventHandler(int index,object value);
}
