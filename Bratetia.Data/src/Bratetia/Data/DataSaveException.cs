/*
 * Exception for a failed save; callers may attach an error table.
 */
using System;

namespace Bratetia.Data
{
	public class DataSaveException : Exception
	{
		public System.Data.DataTable dtErrores;

		public DataSaveException(string mensaje) : base(mensaje)
		{
		}
	}
}
