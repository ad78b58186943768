namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Evento cuando se esta borrando una coleccion.
	/// </summary>
	public delegate void ClearingEventHandler();
}
