namespace Bratetia.Data
{
	public class AspCommErrorRecoveryArgs
	{
		/// <summary>
		/// Mensaje descriptivo del error
		/// </summary>
		public string message;
		/// <summary>
		/// Texto explicativo de la excepción producida (por compatibilidad co mLegacy)
		/// </summary>
		public string exceptionText;
		/// <summary>
		/// Numero de veces que se ha reintentado el acceso a los datos
		/// </summary>
		public int numReintento;
		/// <summary>
		/// Indica si se produjo un error o no
		/// </summary>
		public byte Error;
		/// <summary>
		/// Constructor por defecto
		/// </summary>
		public AspCommErrorRecoveryArgs()
		{
		}
	}
}
