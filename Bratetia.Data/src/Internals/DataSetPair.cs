using System.Data;

namespace Internals
{
	/// <summary>
	/// Guarda una referencia a un dataset completo y a uno de errores
	/// </summary>
	internal class DataSetPair
	{
		/// <summary>
		/// Dataset completo de datos
		/// </summary>
		private DataSet dsCompleto;
		/// <summary>
		/// Dataset de errores
		/// </summary>
		private DataSet dsErrores;

		public DataSetPair()
		{
			dsCompleto = null;
			dsErrores = null;
		}

		/// <summary>
		/// The first argument is the full data set and the second the error data set; either may be
		/// null.
		/// </summary>
		public DataSetPair(DataSet ds,DataSet ds1)
		{
			dsCompleto = ds;
			dsErrores  = ds1;
		}

		/// <summary>
		/// Holds the full data set.
		/// </summary>
		public DataSet FirstDataSet
		{
			set
			{
				dsCompleto = value;
			}
			get
			{
				return dsCompleto;
			}

		}

		/// <summary>
		/// Holds the error data set.
		/// </summary>
		public DataSet SecondDataSet
		{
			set
			{
				dsErrores = value;
			}
			get
			{
				return dsErrores;
			}
		}
  
	}
}
