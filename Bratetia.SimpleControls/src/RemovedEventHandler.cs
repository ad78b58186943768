namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Evento cuando se acaba de borrar un elemento en una coleccion.
	/// </summary>
	public delegate void RemovedEventHandler(int index,object value);
}
