using System;
using System.Data;
using System.Resources;
using System.Windows.Forms;

using System.Data.Common;

using Oracle.DataAccess.Client;

using Bratetia.Data;

namespace Internals
{
	// Clase adaptadora que expone como IDataReader los resultados
	// obtenidos a través de un acceso ASPX.
	//
	// Las filas se almacenan previamente en un datatable y
	// no se usa nunca un datareader directamente.
	internal partial class AspxDataReader :IDataReader
	{
		// Identificador de la consulta en el origen de datos.
		internal long QueryHandle;

		// Buffer con los datos
		internal DataTable ResultTable;
			
		// Tabla de esquema
		internal DataTable SchemaTable;
		
		internal AccesoASPX Accessor;

		/// <summary>
		/// EndRow, StartRow and CurrentRow start at -1, so the first Read call falls through to a
		/// load.
		/// </summary>
		internal int EndRow = -1;
		internal int StartRow = -1;
		internal int CurrentRow = -1;
		internal bool Open = true;
		internal int BatchSize = 5000;
		
		public AspxDataReader() {}

		// resumen:
		// Libera el IDataReader y los objetos asociados al mismo,
		// Utilizar el metodo Close para dejar la conexión en pool, 
		// cuando loa datos del IDataReadaer no vayan a ser usados en la logica.
		public void Close()
		{
			// Reports the query handle to the accessor before the buffer is dropped. Accessor must
			// be set, or Close throws.
			Accessor.NotifyIdRequest( QueryHandle );
			Open = false;
			ResultTable = null;
		}
		
		// resumen:
		// Retorna la profundidad de anidamiento para la fila actual
		public int Depth
		{
			get
			{
				return 0;
			}
		}
		
		// resumen:
		// Retorna un tabla de esquema,
		// Para el IDataReader, o Null, si no exite una tabla de esquema.
		public DataTable GetSchemaTable()
		{
			return SchemaTable;
		}
		
		// resumen:
		// Determina si el IDataReader tiene la cocnexión cerrada
		public bool IsClosed
		{
			get
			{
				return !Open;
			}
			set
			{
			
			}
		}
		
		// resumen:
		// Siempre retorna false
		public bool NextResult()
		{
			return false;
		}
		
		// resumen:
		// Avanza el IDataReader hacia el registro siguiente.
		public bool Read()
		{
			// CurrentRow indexes the current block in ResultTable, not the whole result.
			if( this.CurrentRow + 1 < this.ResultTable.Rows.Count )
			{
				++this.CurrentRow;
				return true;
			}
			else if( ( this.ResultTable.Rows.Count ) < ( this.EndRow - this.StartRow + 1 ) )
				return false;
			else
			{
				// Primero intento cargar
				this.cargarBD();

				if( ResultTable.Rows.Count > 0 )
					return true;
				else
					return false;
			}
		}

		// Número de registros cambiados. Como no se usa dtata es irrelevamte. 
		public int RecordsAffected
		{
			get
			{
				return -1;
			}
		}

		// Cierra el lector con Close() si sigue abierto.
		public void Dispose()
		{
			if( Open )
				Close();
		}

		// resumen:
		// Retorna el numero de columnas en el IDataRecord actual.
		public int FieldCount
		{
			get
			{
				return ResultTable.Columns.Count;
			}
		}

		public bool GetBoolean(int i)
		{
			return (bool)this.ResultTable.Rows[this.CurrentRow][i];
		}
		
		public byte GetByte(int i)
		{
			return (byte)this.ResultTable.Rows[this.CurrentRow][i];
		}
		
		public long GetBytes( int i, long fieldOffset, byte[] buffer, int bufferoffset, int length )
		{
			throw new NotSupportedException();
		}
		
		public char GetChar(int i)
		{
			return (char)this.ResultTable.Rows[this.CurrentRow][i];
		}
		
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length )
		{
			throw new NotSupportedException();
		}

		// resumen:
		// Return el valor de la columna especificada por su indice como IDataReader.
		public IDataReader GetData(int i)
		{
			throw new System.NotSupportedException();
		}

		// resumen:
		// Retorna el nombre del tipo de datos de la columna especificada por el indice.
		public string GetDataTypeName(int i)
		{
			return this.ResultTable.Columns[i].DataType.ToString();
		}

		// resumen:
		// Retorna el valor de la columna especificada por el indice como System.DateTime.
		public DateTime GetDateTime(int i)
		{
			return (DateTime)this.ResultTable.Rows[this.CurrentRow][i];
		}

		// resumen:
		// Retonar el valor de la columna especificada por el indice como Decimal.
		public decimal GetDecimal(int i)
		{
			return (decimal)this.ResultTable.Rows[this.CurrentRow][i];
		}

		// resumen:
		// Retorna el valor de la columna especificada por el indice como Double.
		public double GetDouble(int i)
		{
			return (double)this.ResultTable.Rows[this.CurrentRow][i];
		}

		// resumen:
		// Retorna System.Type del valor de la columna especificada pr el indice
		public Type GetFieldType(int i)
		{
			return this.ResultTable.Columns[i].DataType;
		}

		// resumen:
		// Retorna el valor de la columna especificada por el indice como Single
		public float GetFloat(int i)
		{
			return (float)this.ResultTable.Rows[this.CurrentRow][i];
		}
		
		public Guid GetGuid(int i)
		{
			throw new System.NotSupportedException();
		}
		
		public Int16 GetInt16(int i)
		{
			return (Int16)this.ResultTable.Rows[this.CurrentRow][i];
		}
		
		public Int32 GetInt32(int i)
		{
			return (Int32)this.ResultTable.Rows[this.CurrentRow][i];
		}
		
		public Int64 GetInt64(int i)
		{
			return (Int64)this.ResultTable.Rows[this.CurrentRow][i];
		}
		
		public string GetName(int i)
		{
			return this.ResultTable.Columns[i].ColumnName;
		}
		
		/// <summary>
		/// Matches names case-insensitively using the current culture's upper-casing. Returns -1
		/// when no column matches, instead of throwing.
		/// </summary>
		public int GetOrdinal(string name)
		{
			for( int i = 0; i < this.ResultTable.Columns.Count; ++i )
			{
				if( name.ToUpper() == this.ResultTable.Columns[i].ColumnName.ToUpper() )
					return i;
			}
			return -1;
		}
		
		public String GetString(int i)
		{
			return (string)this.ResultTable.Rows[this.CurrentRow][i];
		}
		
		public object GetValue(int i)
		{
			return this.ResultTable.Rows[this.CurrentRow][i];
		}

		/// <summary>
		/// If values is null, a local array is filled and then lost, and the count is still
		/// returned. Otherwise, at most values.Length columns are copied.
		/// </summary>
		public int GetValues(object[] values)
		{
			int n = this.ResultTable.Columns.Count;
			if( values == null )
				values = new object[n];
			int count = Math.Min( n, values.Length );
			for(int i=0;i<count;++i)
			{
				values[i] = GetValue(i);
			}
			return count;
		}
		
		// resumen:
		// Retorna un valor booleano que indica que el nuevo valor leido de la 
		// columna es Nulo.
		public bool IsDBNull(int i)
		{
			// Getters cast the stored object directly, so a DBNull or another boxed type throws
			// InvalidCastException. Check this first.
			return this.ResultTable.Rows[this.CurrentRow][i] == DBNull.Value;
		}
		
		// resumen:
		// Retorna el valor de la columna que tiene el nombre pasado como parametro.
		public object this[string name]
		{
			get
			{
				return this.ResultTable.Rows[this.CurrentRow][name];
			}
		}

		// resumen:
		// Retorna el valor de la columna que presenta el indice pasado como parametro.
		public object this[int i]
		{
			get
			{
				return this.ResultTable.Rows[this.CurrentRow][i];
			}
		}
	}
}
