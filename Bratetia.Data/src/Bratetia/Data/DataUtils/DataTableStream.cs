using System;
using System.Data;
using Bratetia.Globalization;

namespace Bratetia.Data.DataUtils
{
	/// <summary>
	/// Clase para escribir/leer un DataTable a/desde un stream
	/// </summary>
	public class DataTableStream
	{
		object[] oldDataRow = null;
		System.IO.Stream streamGlobal;
		DataTable dtGlobal;
		System.IO.BinaryWriter bwGlobal;
		int ncolsGlobal;
		short[] TypeCodeColsGlobal = null;
		bool[] usarSerializacionGlobal = null;
		bool incluirValoresAnterioresGlobal = false;
		// Identificador único para evitar confusión con otros streams
		private static int UNIQUE_ID = 987432910;
		// Versión del formato de este fichero:
		// 1: Primera versión
		// 2: Si los nulos que no eran nullable se excribian a saco y debia salir exepcion
		// 3: Escribe y lee los errores de valor por defecto y tamaños máximos de las columnas
		private static int VERSION = 3;

		/// <summary>
		/// Escribe las cabeceras del dt
		/// </summary>
		/// <param name="st">Stream en el que se almacenará</param>
		/// <param name="dtDef">DataTable del que se extraerá la definición</param>
		/// <param name="incluirValoresAnteriores">Indica si se deben incluir los valores anteriores de los datos</param>
		public void CallBackWriteHeader(System.IO.Stream st, DataTable dtDef, bool incluirValoresAnteriores)
		{
			if (this.oldDataRow != null)
			{
				throw new Exception(Translator.T("ERROR: Ya se ha iniciado la escritura de un Dt, debe cerrar el DT que está actualmente escribiendo"));
			}
			this.ncolsGlobal = dtDef.Columns.Count;
			this.oldDataRow = new object[this.ncolsGlobal];
			this.streamGlobal = st;
			this.dtGlobal = dtDef;
			this.incluirValoresAnterioresGlobal = incluirValoresAnteriores;
			this.bwGlobal = new System.IO.BinaryWriter(this.streamGlobal);
			this.WriteDtHeader(this.bwGlobal, this.dtGlobal, out this.TypeCodeColsGlobal, out this.usarSerializacionGlobal);
			this.bwGlobal.Write(this.incluirValoresAnterioresGlobal);
			// Se escribe un -1 en el número de registros: 
			//    así al escribir o leer callback, o no tener acceso a este valor hasta su conclusión sigue
			//    funcionando
			this.bwGlobal.Write(-1);
			this.oldDataRow = new object[ncolsGlobal];
			for (int i = 0; i < ncolsGlobal; i++)
				oldDataRow[i] = null;
		}

		/// <summary>
		/// Escribe una fila de un dt
		/// </summary>
		/// <param name="row"></param>
		public void CallBackWriteRow(DataRow row)
		{
			WriteDataRow(this.bwGlobal, this.dtGlobal, this.ncolsGlobal, this.usarSerializacionGlobal, this.TypeCodeColsGlobal, row, this.oldDataRow, this.incluirValoresAnterioresGlobal);
		}
		/// <summary>
		/// Cierra el dt escrito con el callback 
		/// </summary>
		public void CallBackWriteClose()
		{
			// Cierra el fichero
			bwGlobal.Write((byte)99);
			this.oldDataRow = null;
			this.streamGlobal = null;
			this.dtGlobal = null;
			this.bwGlobal = null;
			this.TypeCodeColsGlobal = null;
			this.usarSerializacionGlobal = null;
		}

		/// <summary>
		/// Escribe un datatable a un stream
		/// </summary>
		/// <param name="dt">Objeto dataTable a escribir</param>
		/// <param name="incluirValoresAnteriores">Indica si se deben incluir los valores anteriores. Habitualmente se desea false, para escribir menos.</param>
		public void Write(System.IO.Stream st, DataTable dt, bool incluirValoresAnteriores)
		{
			System.IO.BinaryWriter bw = new System.IO.BinaryWriter(st);

			// Numero de columnas....
			int ncols = dt.Columns.Count;
			short[] TypeCodeCols = null;
			bool[] usarSerializacion = null;

			// Identificar el tipo de cada columna y escribir cabecera en stream 
			this.WriteDtHeader(bw, dt, out TypeCodeCols, out usarSerializacion);

			// Header: ¿Se incluyen los valores antiguos?
			bw.Write(incluirValoresAnteriores);

			// Header: NumberOfRows
			// - El Header es el número de filas que de otra forma habría que volver a recorrer todo el 
			//   dataTable o algo equivalente para obtener el valor
			bw.Write(dt.Rows.Count);

			object[] oldDataRow = new object[ncols];
			for (int i = 0; i < ncols; i++)
				oldDataRow[i] = null;
			foreach (DataRow row in dt.Rows)
			{
				WriteDataRow(bw, dt, ncols, usarSerializacion, TypeCodeCols, row, oldDataRow, incluirValoresAnteriores);
			}
			// Cierra el fichero
			bw.Write((byte)99);
		}

		/// <summary>
		/// Leer un datatable desde un stream
		/// </summary>
		/// <param name="st"></param>
		/// <returns></returns>
		public DataTable Read(System.IO.Stream st)
		{
			return Read(st, null, null);
		}

		/// <summary>
		/// Leer un datatable desde un stream
		/// </summary>
		/// <param name="st"></param>
		/// <param name="dc">DataCallback</param>
		/// <param name="parameters">DataCallback object</param>
		/// <returns></returns>
		public DataTable Read(System.IO.Stream st, DataCallBack dc, object parameters)
		{
			System.IO.BinaryReader br = new System.IO.BinaryReader(st);

			DataTable dt;
			short[] TypeCodeCols;

			// Parte: Definición
			this.ReadDtHeader(br, out dt, out TypeCodeCols);

			// HEADER: VersionsNewOld
			bool errIncluyeValoresAnteriores = br.ReadBoolean();


			// HEADER: NumberOfRows
			// No se utiliza: si se ha escrito con el callback su valor es -1
			int numReglasEsperadas = br.ReadInt32();

			// Parte Datos
			DataRow drLeida;
			int numCols = dt.Columns.Count;
			object[] oldDataRow = new object[numCols];
			// Caso excepcional: DataTable vacio
			if (numCols == 0)
			{
				// Lo único que puede haber escrito aunque tengamos encabezado sin columnas es el fin del fichero
				byte b = br.ReadByte();
				if (b != (byte)99)
				{
					throw new Exception(string.Format(Translator.T("Fallo al leer el fichero, no se ha localizado el fin del dt {0}"), dt.TableName));
				}
				return dt;
			}
			while (true)
			{
				// Leer fila
				drLeida = dt.NewRow();

				if (!errIncluyeValoresAnteriores)
				{
					if (!DataTableStream.ReadRow(br, numCols, TypeCodeCols, drLeida, oldDataRow))
						break;
					dt.Rows.Add(drLeida);
					drLeida.AcceptChanges();
					oldDataRow = drLeida.ItemArray;
				}
				else
				{
					if (!DataTableStream.ReadRow(br, numCols, TypeCodeCols, drLeida, oldDataRow))
						break;
					dt.Rows.Add(drLeida);
					System.Char estadoRegistro = br.ReadChar();
					switch (estadoRegistro)
					{
						case 'D':
							// Registro eliminado
							drLeida.AcceptChanges();
							drLeida.Delete();
							break;
						case 'M':
							// Registros modificados
							drLeida.AcceptChanges();
							bool leido = DataTableStream.ReadRow(br, numCols, TypeCodeCols, drLeida, oldDataRow);
							oldDataRow = drLeida.ItemArray;
							break;
						case 'A':
							// Registro insertado
							oldDataRow = drLeida.ItemArray;
							break;
						case '=':
							// Registro consultado pero en principio en este dataTable sin cambios
							drLeida.AcceptChanges();
							oldDataRow = drLeida.ItemArray;
							break;
					}
				}
				// Si se ha pasado un método se le entrega el registro y se vacía el dt
				if (dc != null)
				{
					dc(parameters, drLeida);
					dt.Clear();
				}
			}
			return dt;
		}

		private void WriteDtHeader(System.IO.BinaryWriter bw, DataTable dt, out short[] TypeCodeCols, out bool[] usarSerializacion)
		{
			// Numero de columnas....
			int ncols = dt.Columns.Count;
			TypeCodeCols = new short[ncols];

			// 1. Escribo cabeceras
			// Identificador de tipo de stream
			bw.Write(UNIQUE_ID);
			// Escribe la versión: Para incompatibilidades o extensiones de nuevas versiones futuras
			bw.Write(VERSION);
			// Nombre del dt
			bw.Write(dt.TableName);
			// Número de campos
			bw.Write(ncols);

			// Para cada campo, guardo nombre, tipo (parseable) y códigotipo (para control)
			for (int i = 0; i < ncols; i++)
			{
				// Guardar propiedades de cada campo
				bw.Write(dt.Columns[i].ColumnName);
				// Código de tipo de la columna
				TypeCodeCols[i] = (short)Type.GetTypeCode(dt.Columns[i].DataType);
				bw.Write(dt.Columns[i].DataType.FullName);
				bw.Write(TypeCodeCols[i]);
			}

			// Averiguar y guardar si en la posición i del nuevo DataRow se trata de datos que tenga que 
			// ser serializados como objeto

			// Serializar lo que se pueda
			usarSerializacion = this.GetCamposSerializables(TypeCodeCols, dt.Columns);

			for (int i = 0; i < ncols; i++)
			{
				// Guardar propiedades de cada campo
				bw.Write(usarSerializacion[i]);
			}

			// Version 3: AllowDBNull, valores por defecto de columnas, longitud maximas de characters
			if (VERSION >= 3)
			{
				WriteDtHeader_Version3(bw, dt, usarSerializacion, ncols);
			}
		}
		private void WriteDtHeader_Version3(System.IO.BinaryWriter bw, DataTable dt, bool[] usarSerializacion, int ncols)
		{
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			System.IO.BinaryWriter bw2 = new System.IO.BinaryWriter(ms);

			foreach (DataColumn dc in dt.Columns)
			{
				bw2.Write(dc.AllowDBNull);
			}

			// Extraer nº de valores por defecto
			short cdef = 0;
			short clenmax = 0;

			foreach (DataColumn dc in dt.Columns)
			{
				if (dc.DefaultValue != DBNull.Value)
				{
					if (dc.DefaultValue != null && !"".Equals(dc.DefaultValue))
						cdef++;
				}
				if (dc.DataType.FullName == "System.String")
					clenmax++;
			}

			bw2.Write(cdef);
			for (short j = 0; j < ncols; j++)
			{
				if (dt.Columns[j].DefaultValue != DBNull.Value)
				{
					if (dt.Columns[j].DefaultValue != null)
					{
						if (!"".Equals(dt.Columns[j].DefaultValue))
						{
							bw2.Write(j);
							WriteRow_data(bw2, usarSerializacion[j], dt.Columns[j].DataType.IsArray, (short)Type.GetTypeCode(dt.Columns[j].DataType), dt.Columns[j].DefaultValue);
						}
					}
				}
			}

			// Extraer nº de longitudes máximas
			bw2.Write(clenmax);
			for (short j = 0; j < ncols; j++)
			{
				if (dt.Columns[j].DataType.FullName == "System.String")
				{
					bw2.Write(j);
					bw2.Write(dt.Columns[j].MaxLength);
				}
			}

			bw.Write((int)bw2.BaseStream.Length);
			byte[] bvalor = new byte[bw2.BaseStream.Length];
			long pos = bw2.Seek(0, System.IO.SeekOrigin.Begin);
			int leidos = bw2.BaseStream.Read(bvalor, 0, bvalor.Length);
			bw.Write(bvalor);
		}

		private void ReadDtHeader(System.IO.BinaryReader br, out DataTable dt, out short[] TypeCodeCols)
		{
			// Leer cabecera
			if (UNIQUE_ID != br.ReadInt32())
			{
				throw new Exception(Translator.T("El fichero no esta codificado correctamente"));
			}

			// Leer y comprobar versiones
			int vFichero = br.ReadInt32();
			if (vFichero < VERSION)
			{
				if (vFichero != 2)
				{
					throw new Exception(string.Format(Translator.T("El fichero es de una versión {0} no soportada por esta versión {1}"), vFichero.ToString(), VERSION.ToString()));
				}
			}

			dt = new DataTable(br.ReadString());

			int ncols = br.ReadInt32();
			TypeCodeCols = new short[ncols];
			// Cosas sueltas
			string colName, colTypeXml;
			DataColumn dc;
			for (int i = 0; i < ncols; i++)
			{
				colName = br.ReadString();
				colTypeXml = br.ReadString();
				dc = new DataColumn(colName, ObtenerTipo(colTypeXml));
				TypeCodeCols[i] = br.ReadInt16();
				dt.Columns.Add(dc);
			}
			// Cosas que vienen en la 3ª parte de la cabecera
			bool[] usarSerializacionTemp = new bool[ncols];
			for (int i = 0; i < ncols; i++)
			{
				usarSerializacionTemp[i] = br.ReadBoolean();
			}
			bool[] usarSerializacion = this.GetCamposSerializables(TypeCodeCols, dt.Columns);
			for (int i = 0; i < ncols; i++)
			{
				if (usarSerializacion[i] && !usarSerializacionTemp[i])
				{
					throw new System.NotSupportedException(
						string.Format(Translator.T("Tipo de dato no recibido ni serializable:{0}.{1}"), dt.Columns[i].ColumnName, dt.Columns[i].DataType.Name)
						);
				}
			}

			// Si la versión era inferior a V3 ignorar validación de errores
			if (VERSION < 3 && vFichero >= 3)
			{
				int lenvd = br.ReadInt32();
				long posActual = br.BaseStream.Seek(lenvd, System.IO.SeekOrigin.Current);
				return;
			}

			if (vFichero >= 3)
			{
				ReadDtHeader_Version3(br, dt);
			}
		}

		private static System.Type ObtenerTipo(string nombreTipo)
		{
			System.Type t = System.Type.GetType(nombreTipo);
			if (t != null)
				return t;
			foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				t = asm.GetType(nombreTipo);
				if (t != null)
					return t;
			}
			return null;
		}

		private void ReadDtHeader_Version3(System.IO.BinaryReader br, DataTable dt)
		{
			int lenvd = br.ReadInt32();
			byte[] bvalor = br.ReadBytes(lenvd);
			System.IO.MemoryStream ms = new System.IO.MemoryStream(bvalor);
			System.IO.BinaryReader br2 = new System.IO.BinaryReader(ms);

			foreach (DataColumn dc in dt.Columns)
			{
				dc.AllowDBNull = br2.ReadBoolean();
			}

			short clen = br2.ReadInt16();
			for (short j = 0; j < clen; j++)
			{
				short colvd = br2.ReadInt16();
				byte dataCode = br2.ReadByte();
				object ovalor = null;
				ReadRow_data(br2, (short)Type.GetTypeCode(dt.Columns[colvd].DataType), dataCode, ref ovalor);
				dt.Columns[colvd].DefaultValue = ovalor;
			}

			clen = br2.ReadInt16();
			for (short j = 0; j < clen; j++)
			{
				short colml = br2.ReadInt16();
				int columnMaxLength = br2.ReadInt32();
				dt.Columns[colml].MaxLength = columnMaxLength;
			}

		}
		/// <summary>
		/// Establece si cada campo es o no serializable
		/// </summary>
		/// <param name="TypeCodeCols"></param>
		/// <param name="dc"></param>
		/// <returns></returns>
		public bool[] GetCamposSerializables(short[] TypeCodeCols, System.Data.DataColumnCollection dc)
		{
			bool[] usarSerializacion = new bool[TypeCodeCols.Length];
			for (int i = 0; i < TypeCodeCols.Length; i++)
			{
				usarSerializacion[i] = false;
				switch ((System.TypeCode)TypeCodeCols[i])
				{
					case System.TypeCode.Boolean:
						break;
					case System.TypeCode.Byte:
						break;
					case System.TypeCode.Int16:
						break;
					case System.TypeCode.Int32:
						break;
					case System.TypeCode.Int64:
						break;
					case System.TypeCode.Single:
						break;
					case System.TypeCode.Double:
						break;
					case System.TypeCode.Decimal:
						break;
					case System.TypeCode.DateTime:
						break;
					case System.TypeCode.String:
						break;
					case System.TypeCode.Object:
						if (dc[i].DataType.FullName == "System.Data.DataSetDateTime")
							break;
						if (dc[i].DataType.FullName == "System.Xml.XmlNode")
							break;
						usarSerializacion[i] = true;
						break;
					default:
						usarSerializacion[i] = true;
						break;
				}
			}
			return usarSerializacion;

		}

		private static void ReadRow_data(System.IO.BinaryReader br, short TypeCode, byte dataCode, ref object data)
		{
			switch (dataCode)
			{
				case 0x1:
					switch ((System.TypeCode)TypeCode)
					{
						case System.TypeCode.Int32:
							data = br.ReadInt32();
							break;
						case System.TypeCode.Byte:
							data = br.ReadByte();
							break;
						case System.TypeCode.Int16:
							data = br.ReadInt16();
							break;
						case System.TypeCode.Int64:
							data = br.ReadInt64();
							break;
						case System.TypeCode.String:
							data = br.ReadString();
							break;
						case System.TypeCode.Double:
							data = br.ReadDouble();
							break;
						case System.TypeCode.Single:
							data = br.ReadSingle();
							break;
						case System.TypeCode.Decimal:
							data = br.ReadDecimal();
							break;
						case System.TypeCode.Boolean:
							data = br.ReadBoolean();
							break;
						case System.TypeCode.DateTime:
							data = new DateTime(br.ReadInt64());
							break;
						default:
							throw new Exception(string.Format(Translator.T("ERROR no codificado: No es posible escribir el tipo {0} como  {1}"), data.GetType().Name, TypeCode.ToString()));
					}
					break;
				case 0x2:
					int bytelen = br.ReadInt32();
					data = br.ReadBytes(bytelen);
					break;
				case 0x6:
					System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					data = formatter.Deserialize(br.BaseStream);
					break;
				default:
					throw new Exception(string.Format(Translator.T("ERROR no codificado: No es posible escribir el tipo {0} como  {1}"), data.GetType().Name, TypeCode.ToString()));
			}
		}

		//Leer registro
		/// <summary>
		/// Lee una fila del archivo
		/// </summary>
		/// <param name="br">Lector</param>
		/// <param name="numCols">Numero de columnas</param>
		/// <param name="TypeCodeCols">Tipo del código de columna, existe gracias al header</param>
		/// <param name="oldDataRow">Valores leidos anteriormente</param>
		/// <param name="row">Fila que se vuelca a los datos</param>
		public static bool ReadRow(System.IO.BinaryReader br, int numCols, short[] TypeCodeCols, System.Data.DataRow row, object[] oldDataRow)
		{
			// Cada registro es una fila del dt
			object data = null;
			for (int z = 0; z < numCols; z++)
			{
				byte dataCode = br.ReadByte();
				switch (dataCode)
				{
					case 11:
					case 12:
					case 13:
					case 14:
					case 15:
						break;
					case 0x0:
						row[z] = System.DBNull.Value;
						break;
					case 0x1:
						// Dato estándar
						data = null;
						DataTableStream.ReadRow_data(br, TypeCodeCols[z], dataCode, ref data);
						row[z] = data;
						break;
					case 0x2:
						// Array de bytes
						data = null;
						DataTableStream.ReadRow_data(br, TypeCodeCols[z], dataCode, ref data);
						row[z] = data;
						break;
					case 0x5: // Mismo valor que su fila precedente
						row[z] = oldDataRow[z];
						break;
					case 0x6:
						// Dato serializado con el binaryFormatter
						data = null;
						DataTableStream.ReadRow_data(br, TypeCodeCols[z], dataCode, ref data);
						row[z] = data;
						break;
					case 99:
						// Fin del dt
						if (z != 0)
							throw new Exception(Translator.T("Se ha localizado el fin del dt y NO es la primera columna. Ha habido un error de lectura"));
						return false;
					default:
						throw new Exception(string.Format(Translator.T("ERROR no codificado: No es posible escribir el tipo {0} como  {1}"), row[z].GetType().Name, TypeCodeCols[z].ToString()));
				}// switch
			}
			return true;
		}

		//Escribir registro
		private static void WriteRow_data(System.IO.BinaryWriter bw, bool usarSerializacion, bool isArray, short TypeCode, object data)
		{
			if (isArray)
			{
				bw.Write((byte)0x2);
				bw.Write(((byte[])data).Length);
				bw.Write((byte[])data);
				return;
			}
			if (usarSerializacion)
			{
				bw.Write((byte)0x6);
				System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Serialize(bw.BaseStream, data);
				return;
			}

			switch ((System.TypeCode)TypeCode)
			{
				case System.TypeCode.Int32:
					bw.Write((byte)0x1);
					bw.Write((int)data);
					break;
				case System.TypeCode.Byte:
					bw.Write((byte)0x1);
					bw.Write((byte)data);
					break;
				case System.TypeCode.Int16:
					bw.Write((byte)0x1);
					bw.Write((Int16)data);
					break;
				case System.TypeCode.Int64:
					bw.Write((byte)0x1);
					bw.Write((Int64)data);
					break;
				case System.TypeCode.String:
					bw.Write((byte)0x1);
					bw.Write((System.String)data);
					break;
				case System.TypeCode.Double:
					bw.Write((byte)0x1);
					bw.Write((double)data);
					break;
				case System.TypeCode.Single:
					bw.Write((byte)0x1);
					bw.Write((Single)data);
					break;
				case System.TypeCode.Decimal:
					bw.Write((byte)0x1);
					bw.Write((System.Decimal)data);
					break;
				case System.TypeCode.Boolean:
					bw.Write((byte)0x1);
					bw.Write((System.Boolean)data);
					break;
				case System.TypeCode.DateTime:
					bw.Write((byte)0x1);
					bw.Write(((DateTime)data).Ticks);
					break;
				case System.TypeCode.Object: // Los objetos se serializan antes de llegar aquí
				default:
					throw new Exception(string.Format(Translator.T("ERROR no codificado: No es posible escribir el tipo {0}"), data.GetType().Name));
			}
		}

		/// <summary>
		/// Escribe un registro en un archivo. Simplifica el uso de metodo de escritura de lectura
		/// </summary>
		/// <param name="bw">Writer perteneciente al archivo</param>
		/// <param name="dt">Tabla con información de los registros</param>
		/// <param name="numCols">Numero de columnas</param>
		/// <param name="TypeCodeCols">Tipo del código de columna, existe gracias al header</param>
		/// <param name="row">DataRow con la información a escribir</param>
		/// <param name="oldDataRow">Valores leidos anteriormente</param>
		/// <param name="drv">Version de datarow que se guarda: original / current</param>
		public static void WriteRow(System.IO.BinaryWriter bw, System.Data.DataTable dt, int numCols, bool[] usarSerializacion, short[] TypeCodeCols, System.Data.DataRow row, object[] oldDataRow, System.Data.DataRowVersion drv)
		{
			// Por cada fila de un dataTable...
			//   ¿Qué es una fila?
			//     - Un conjunto de datos
			//     - Con un estado
			for (int i = 0; i < numCols; i++)
			{
				if (!(object.Equals(row[i, drv], System.DBNull.Value)))
				{
					if (oldDataRow[i] != null)
					{
						if (oldDataRow[i].Equals(row[i, drv]))
						{
							bw.Write((byte)0x5);
							continue;
						}
					}
					// Escribir resto de tipos de datos
					DataTableStream.WriteRow_data(bw, usarSerializacion[i], dt.Columns[i].DataType.IsArray, TypeCodeCols[i], row[i, drv]);
				}// if (row[i] != System.DBNull.Value)
				else
				{
					// Valor nulo: no se transmite el objeto
					bw.Write((byte)0);
				}
			}
		}

		/// <summary>
		/// En segundo plano unifica la funcionalidad de escritura de registro
		/// </summary>
		/// <param name="bw">Writer</param>
		/// <param name="dt">DataTable</param>
		/// <param name="numCols">Número de columnas</param>
		/// <param name="usarSerializacion">Indica si se usa el binaryserializer</param>
		/// <param name="TypeCodeCols">Tipo de código de las columnas</param>
		/// <param name="row">DataRow</param>
		/// <param name="oldDataRow">Valor anterior</param>
		/// <param name="incluirValoresAnteriores">Indica si se guardan los valores anteriores</param>
		private static void WriteDataRow(System.IO.BinaryWriter bw, System.Data.DataTable dt, int numCols, bool[] usarSerializacion, short[] TypeCodeCols, System.Data.DataRow row, object[] oldDataRow, bool incluirValoresAnteriores)
		{
			// Por cada fila de un dataTable...
			//   ¿Qué es una fila?
			//     - Un conjunto de datos
			//     - Con un estado
			if (!incluirValoresAnteriores)
			{
				WriteRow(bw, dt, numCols, usarSerializacion, TypeCodeCols, row, oldDataRow, System.Data.DataRowVersion.Current);
				oldDataRow = row.ItemArray;
				return;
			}
			switch (row.RowState)
			{
				case System.Data.DataRowState.Deleted:
					// Registro eliminado
					WriteRow(bw, dt, numCols, usarSerializacion, TypeCodeCols, row, oldDataRow, System.Data.DataRowVersion.Original);
					bw.Write('D');
					break;
				case System.Data.DataRowState.Modified:
					// Registros modificados
					WriteRow(bw, dt, numCols, usarSerializacion, TypeCodeCols, row, oldDataRow, System.Data.DataRowVersion.Original);
					bw.Write('M');
					WriteRow(bw, dt, numCols, usarSerializacion, TypeCodeCols, row, oldDataRow, System.Data.DataRowVersion.Current);
					oldDataRow = row.ItemArray;
					break;
				case System.Data.DataRowState.Added:
					//Registro insertado
					WriteRow(bw, dt, numCols, usarSerializacion, TypeCodeCols, row, oldDataRow, System.Data.DataRowVersion.Current);
					bw.Write('A');
					oldDataRow = row.ItemArray;
					break;
				case System.Data.DataRowState.Unchanged:
					// Registro que no ha cambiado, primeros registros de un dt que se ha obtenido de la base de
					// datos y solo ha pasado por estado de consulta
					WriteRow(bw, dt, numCols, usarSerializacion, TypeCodeCols, row, oldDataRow, System.Data.DataRowVersion.Current);
					bw.Write('=');
					oldDataRow = row.ItemArray;
					break;
				default:
					// System.Data.DataRowState.Detached: la fila no pertenece al dt y no se escribe
					break;
			}
		}

		/// <summary>
		/// Método que analiza si la serializacion y deserializacion de un DataTabme se hace correctamente
		/// </summary>
		/// <param name="dt">Datatable con la información</param>
		/// <param name="mensajeComparacion">String vinculado, con información de los fallos de comparación</param>
		public bool CheckDataTableSerialization(System.Data.DataTable dt, ref string mensajeComparacion)
		{
			// Por muy estúpido que parezca escribo y leo el fichero para verificar los datos
			System.IO.FileStream f = new System.IO.FileStream("c:\\elipgr\\prueba.dt", System.IO.FileMode.Create);
			this.Write(f, dt, true);
			long p = f.Length;
			f.Close();

			System.Data.DataTable dt2 = new System.Data.DataTable(string.Format("Dt_Prueba.{0}", dt.TableName, dt.TableName));

			System.IO.FileStream f2 = new System.IO.FileStream("c:\\elipgr\\prueba.dt", System.IO.FileMode.Open);
			dt2 = this.Read(f2);
			f2.Close();

			return AreDataTablesEqual(dt, dt2, ref mensajeComparacion);
		}

		/// <summary>
		/// Método que averigua si dos DataTable son iguales tanto en definición como en datos almacenados
		/// </summary>
		/// <param name="dt1">Primer Datatable</param>
		/// <param name="dt2">Segundo DataTable</param>
		/// <param name="mensajeComparacion">String vinculado, con información sobre los fallos de comparación</param>
		public bool AreDataTablesEqual(System.Data.DataTable dt1, System.Data.DataTable dt2, ref string mensajeComparacion)
		{
			// Comparar definicion 
			//  - numero de registros de dt
			if (dt1.Rows.Count != dt2.Rows.Count)
			{
				mensajeComparacion = "ERROR - El numero de filas del dataTable no es el mismo.";
				return false;
			}
			//  - definicion de las columnas
			//     - Tipo campo
			for (int i = 0; i < dt1.Columns.Count; i++)
			{
				short t1, t2;
				t1 = (short)System.Type.GetTypeCode(dt1.Columns[i].DataType);
				t2 = (short)System.Type.GetTypeCode(dt1.Columns[i].DataType);
				if (t1 != t2)
				{
					mensajeComparacion = "ERROR - El tipo de la columna " + i.ToString()
						+ " denominada " + dt1.Columns[i].ColumnName + " de DataType fuente "
						+ dt1.Columns[i].DataType + "es distinto a dataTable destino que se espera para la conversión " + dt2.Columns[i].DataType;
					return false;
				}
			}
			// Comparar Datos
			for (int i = 0; i < dt1.Rows.Count; i++)
			{
				// 1. Verificar que el dato coincide en sí a parte del estado:
				// 1.1 Primero comprobamos que coincidan los estados
				if (dt1.Rows[i].RowState != dt2.Rows[i].RowState)
				{
					mensajeComparacion = "No coinciden los estados del registro " + i.ToString() + "sin cambios seria " + dt1.Rows[i].RowState.ToString()
						+ " y con cambios " + dt2.Rows[i].RowState.ToString();
					return false;
				}
				// 1.2 Por cada fila debemos comprobar la que tiene un estado modified, o delete tiene valor sin cambios y con cambios que no son iguales
				if (dt1.Rows[i].RowState == System.Data.DataRowState.Deleted
					|| dt1.Rows[i].RowState == System.Data.DataRowState.Modified
					)
				{
					if (!AreDataRowsEqual(dt1, dt2, i, System.Data.DataRowVersion.Original, ref mensajeComparacion))
						return false;
				}
				if (dt1.Rows[i].RowState == System.Data.DataRowState.Modified
					|| dt1.Rows[i].RowState == System.Data.DataRowState.Added
					|| dt1.Rows[i].RowState == System.Data.DataRowState.Unchanged
					)
				{
					if (!AreDataRowsEqual(dt1, dt2, i, System.Data.DataRowVersion.Current, ref mensajeComparacion))
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Método que averigua si dos DataRows son iguales con la DataRowVersion indicada
		/// </summary>
		/// <param name="dt1">Primer objeto DataTable</param>
		/// <param name="dt2">Segundo objeto DataTable</param>
		/// <param name="row">Fila sobre la que se están analizando las cosas</param>
		/// <param name="drv">DataRowVersion que se está comparando</param>
		/// <param name="mensajeComparacion">Texto que detalla las diferencias entre los DataRow</param>
		/// <returns></returns>
		private bool AreDataRowsEqual(System.Data.DataTable dt1, System.Data.DataTable dt2, int row, System.Data.DataRowVersion drv, ref string mensajeComparacion)
		{
			for (int j = 0; j < dt1.Columns.Count; j++)
			{
				if (!(dt1.Rows[row][j, drv].Equals(dt2.Rows[row][j, drv])))
				{
					mensajeComparacion = string.Format(Translator.T("ERROR - No coinciden los valores del registro {0} de la version {1} y columna {2}: fuente={3} destino={4}")
						, row.ToString(), drv.ToString(), dt1.Columns[j].ColumnName, dt1.Rows[row][j, drv], dt2.Rows[row][j, drv]);
					return false;
				}
			}
			return true;
		}
		public static System.Data.DataSet ReadDataSet(byte[] byteXml)
		{
			if (byteXml == null || byteXml.Length < 4)
			{
				return null;
			}
			System.IO.MemoryStream ms = new System.IO.MemoryStream(byteXml);
			System.IO.BinaryReader br = new System.IO.BinaryReader(ms);
			int numTables = br.ReadInt32();
			System.Data.DataSet dsResultado = new System.Data.DataSet();
			DataUtils.DataTableStream dtsTransferencia = new DataUtils.DataTableStream();
			for (int i = 0; i < numTables; i++)
			{
				dsResultado.Tables.Add(dtsTransferencia.Read(ms));
			}
			return dsResultado;
		}
		public static byte[] WriteDataSet(System.Data.DataSet ds)
		{
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
			bw.Write(ds.Tables.Count);
			DataUtils.DataTableStream dtsTransferencia = new DataUtils.DataTableStream();
			for (int i = 0; i < ds.Tables.Count; i++)
				dtsTransferencia.Write(ms, ds.Tables[i], false);
			return ms.GetBuffer();
		}
		public static void WriteDataSetToStream(System.Data.DataSet ds, System.IO.Stream stream, bool includeOldRowValues)
		{
			System.IO.BinaryWriter bw = new System.IO.BinaryWriter(stream);
			bw.Write(ds.Tables.Count);
			DataUtils.DataTableStream dtsTransferencia = new DataUtils.DataTableStream();
			for (int i = 0; i < ds.Tables.Count; i++)
				dtsTransferencia.Write(stream, ds.Tables[i], includeOldRowValues);
		}

		public static void WriteDataSetToFile(System.Data.DataSet ds, string path, bool includeOldRowValues)
		{
			System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Create);
			WriteDataSetToStream(ds, stream, includeOldRowValues);
			stream.Close();
		}

		public static System.Data.DataSet ReadDataSetFromStream(System.IO.Stream stream)
		{
			System.IO.BinaryReader br = new System.IO.BinaryReader(stream);
			int numTables = br.ReadInt32();
			System.Data.DataSet dsResultado = new System.Data.DataSet();
			DataUtils.DataTableStream dtsTransferencia = new DataUtils.DataTableStream();
			for (int i = 0; i < numTables; i++)
			{
				dsResultado.Tables.Add(dtsTransferencia.Read(stream));
			}
			return dsResultado;
		}

		public static System.Data.DataSet ReadDataSetFromFile(string path)
		{
			System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open);
			System.Data.DataSet ds = ReadDataSetFromStream(stream);
			stream.Close();
			return ds;
		}
		public static long GetHashCode(System.Data.DataSet ds)
		{
			byte[] buffer = WriteDataSet(ds);
			return GetHashCode(buffer);
		}
		public static long GetHashCode(byte[] b)
		{
			long hash = 0;
			for (int i = 0; i < b.Length; i++)
			{
				hash += i * b[i].GetHashCode();
			}
			return hash;
		}
	}
}
