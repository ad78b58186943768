namespace Bratetia
{
	/// <summary>
	/// Modo de dibujo del icono de un símbolo.
	/// </summary>
	public enum UnitsMode
	{
		Auto,
		Normal,
		Stretch
	}
}
