namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Evento cuando se acaba de borrar una coleccion
	/// </summary>
	public delegate void ClearedEventHandler();
}
