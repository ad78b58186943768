/*
 * Holds one field-level failure recorded while copying rows into a layer table: table, column, row
 * number, column data type and exception message; WKTServer creates one per failed value and keeps
 * them in its Errors list.
 */
using System;

namespace Bratetia.DataServer.WKT {
	#region  CLASS ErrInfo
	public class ErrInfo {
			
		#region  MEMBER VARIABLES
		private int rowNumber;
		private string tableName = "";
		private string colName = "";
		private String dataType = "";
		private string message = "";

		#endregion
  
		#region  CONSTRUCTORS
		/// <summary>
		/// Arguments are stored unchanged; WKTServer passes the 1-based source row number and the
		/// target column's type name.
		/// </summary>
		public ErrInfo(string tableName , string colName , int rowNumber , string dataType , string message)
		{
            this.tableName = tableName; 
            this.colName = colName;
            this.rowNumber = rowNumber;
            this.dataType = dataType;
            this.message = message;
		}
		#endregion

		#region  PROPERTIES
        public string TableName
        {
            get { return tableName;}
            set { tableName = value;}
        }

		public string ColName {
			get {return colName;}
			set {colName = value;}
		}

		public int RowNumber
		{
			get {return rowNumber;}
			set {rowNumber = value;}
		}

		public string DataType
		{
            get { return dataType; }
            set { dataType = value; }
		}

        public string Message
		{
            get { return message; }
            set { message = value; }
		}
		#endregion
	}
	#endregion
}
