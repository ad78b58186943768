namespace Bratetia.DataServer.Croquis
{
	#region ErrInfo
	/// <summary>
	/// Clase para almacenar los errores que se generen al cargar los valores de las columnas de una tabla del croquis.
	/// </summary>
	public class ErrInfo
	{
		#region Atributos
		private int rowNumber;
		private string tableName = "";
		private string colName = "";
		private string dataType = "";
		private string message = "";
		#endregion

		/// <summary>
		/// Row number is 1-based as passed by CreateDNTable. Data type is the target column type
		/// name and message is the exception text.
		/// </summary>
		public ErrInfo(string tableName, string colName, int rowNumber, string dataType, string message)
		{
            this.tableName = tableName;
            this.colName = colName;
            this.rowNumber = rowNumber;
            this.dataType = dataType;
            this.message = message;
		}

		#region Propiedades
		public string TableName
		{
			set {tableName=value;}
			get {return tableName;}
		}
		public string ColName
		{
			set {colName=value;}
			get {return colName;}
		}		
		public int RowNumber
		{
			set {rowNumber = value;}
			get {return rowNumber;}
		}
		public string DataType
		{
			set {dataType = value;}
			get {return dataType;}
		}
		public string Message
		{
			set {message = value;}
			get {return message;}
		}

		#endregion
	}
	#endregion
}
