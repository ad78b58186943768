using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Collections;
using ArcViewShapeFileDLLNET;


namespace Bratetia.DataServer.Shape
{
    /// <summary>
    /// Wraps a single dBase file. Jet reaches it through its folder and its file name. The file's
    /// records are read once into dtDatosCapa, and that table is then reused by the other members.
    /// </summary>
    public class Dbf
    {
        private string ConnectionString;
        private string DbfFile;
        private OleDbConnection Conn;

        public System.Data.DataTable dtDatosCapa = null;

        public OleDbCommand InsertCommand;

        public Dbf(string baseFileName)
        {
            // A missing file is created with zero length, so the path exists before Jet or the
            // shape reader open it.
            if (!File.Exists(baseFileName))
            {
                FileStream archivoDbf = new FileStream(baseFileName, FileMode.Create, FileAccess.Write);
                if (archivoDbf != null)
                    archivoDbf.Close();
            }
            DbfFile = baseFileName;
            String dir = System.IO.Path.GetDirectoryName(DbfFile); 

        }

        /// <summary>
        /// Jet's dBase driver treats the folder as the database and every .dbf file in it as a
        /// table. So Data Source is the directory, and the table name comes from dameTabla.
        /// </summary>
        public void Open()
        {
            try
            {
                Conn = new OleDbConnection();
                Conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                                        "Data Source= " + Path.GetDirectoryName(DbfFile) + ";" +
                                        "Extended Properties=\"DBASE 5.0\";";
                Conn.Open();
            }
            catch (Exception e)
            {
                // The Jet error is kept as the inner exception, and the message names the file.
                throw new Exception("Error abriendo conexión con el fichero " + DbfFile, e);
            }
        }

        public void Close()
        {
            Conn.Close();
        }

        //Genera la DataTable con los datos del fichero indicado por shapefile, generandola a partir de lecturas en memoria
        public DataTable getDbfTable()
        {
            // Records below this index are loaded one at a time with LoadDBFData. After row index
            // 32765 is added, the read mode switches to ReadInMemory, so MoveNext fills the fields
            // for the remaining rows.
            int RegistrosMemoria = 32766;
            // The table is built only on the first call. Later calls return the same instance,
            // even if the file has changed since.
            if (dtDatosCapa == null)
            {
                ShapeFilesFast shpFile = new ShapeFilesFast();
                // With None, moving through the records does not fill field values. That is why
                // LoadDBFData is called explicitly in the loop below.
                shpFile.ReadDataOnMove = ShapeFiles.eReadMode.None;
                OpenShape(shpFile);
                DataTable dtDatos = new DataTable();

                //dependiendo del cultura los tipo de datos cambian
                //por eso usamos un diccionario auxiliar que indicara en que cultura ha sido guardado el fichero dbf
                Dictionary<string, string> dictColsAux = GetDBFColumns(DbfFile);
                //primero añadimos las columnas
                for (int i = 1; i < shpFile.ShapeFields.Count + 1; i++)
                {
                    DataColumn colDatos;
                    // The column type comes from the runtime type of the current value when there
                    // is one. Otherwise it comes from the declared dBase field type.
                    if (shpFile.ShapeFields[i].Value != null)
                        colDatos = new DataColumn(shpFile.ShapeFields[i].FieldName, shpFile.ShapeFields[i].Value.GetType());
                    else
                        colDatos = CreateDataColumn(shpFile.ShapeFields[i]);

                    // The dictionary is keyed by the upper-case name. A column whose name matches
                    // a key is renamed to the spelling stored in the header, for example "NOMBRE"
                    // becomes "Nombre".
                    if (dictColsAux.ContainsKey(colDatos.ColumnName))
                        colDatos.ColumnName = dictColsAux[colDatos.ColumnName];

                    dtDatos.Columns.Add(colDatos);
                }

                //ahora rellenamos la data table con los datos del shape
                shpFile.OpenDbf();
                for (int i = 0; i < shpFile.RecordCount; i++)
                {
                    //creamos una fila vacia
                    DataRow row = dtDatos.NewRow();

                    if (i < RegistrosMemoria)
                        //cargamos los datos en memoria
                        shpFile.LoadDBFData();

                    // Values are looked up by FieldName, which can differ in case from the renamed
                    // column. DataTable resolves such a name case-insensitively when there is no
                    // exact match. A null value is stored as DBNull.
                    foreach (ShapeField field in shpFile.ShapeFields)
                        row[field.FieldName] = field.Value != null ? field.Value : DBNull.Value;

                    //añadimos a la tabla
                    dtDatos.Rows.Add(row);

                    if (i == RegistrosMemoria - 1)
                        shpFile.ReadDataOnMove = ShapeFiles.eReadMode.ReadInMemory;

                    //nos movemos al siguiente
                    shpFile.MoveNext();
                }
                shpFile.CloseDbf();

                // The table name is the lower-case file name without its extension, the same name
                // the SQL commands use.
                dtDatos.TableName = dameTabla(DbfFile);
                this.dtDatosCapa = dtDatos;

            }
               
                return dtDatosCapa;
        }

        private void OpenShape(ShapeFilesFast shpFile)
        {
            // The .shp path is the dbf's with its extension changed. The dbf side is closed
            // straight away and reopened later with OpenDbf.
            shpFile.OpenShape(Path.ChangeExtension(DbfFile, ".shp"), ShapeFiles.eNew.CreateNew, ShapeFiles.eShapeType.Null);
            shpFile.CloseDbf();
        }

        /// <summary>
        /// Abre el fichero de datos y nos devuelve un diccionario con el nombre de cada columna
        /// en mayúsculas como clave y el nombre original de la columna como valor
        /// </summary>
        public Dictionary<String, String> GetDBFColumns(string dbfFile) {
            // Reads the field descriptors straight from the header bytes. The top three bits of
            // the first byte choose the layout. Values 3 and 4 skip 67 bytes and use 48-byte
            // descriptors. Any other value skips 31 bytes, so the header is 32 bytes with the byte
            // already read, and uses 32-byte descriptors.
            int secondHeadPart;
            int recordLength;
            byte when_tabla_no_data = 0;
            byte when_tabla__finalizada = (byte)((char)13);

            Dictionary<string, string> dic = new Dictionary<string, string>(); //Diccionario de entrada

            StreamReader reader = new StreamReader(dbfFile);
            BinaryReader bReader = new BinaryReader(reader.BaseStream);
            try
            {
                byte DBFType = bReader.ReadByte();
                // Process the first byte in the bits 5,6 and 7.
                // After shifting the byte 5 times right, we have
                // 5 insignificant place values that are all zeros, leaving
                // just the bits that are significant: 0,1 and 2.
                DBFType = (byte)(DBFType >> 5);
                switch (DBFType)
                {
                    case 3:
                        secondHeadPart = 67;
                        recordLength = 48;
                        break;
                    case 4:
                        secondHeadPart = 67;
                        recordLength = 48;
                        break;
                    default:
                        secondHeadPart = 31;
                        recordLength = 32;
                        break;
                }
                bReader.BaseStream.Seek(secondHeadPart, SeekOrigin.Current);
                byte[] chkByte = new byte[recordLength];
                chkByte = bReader.ReadBytes(recordLength);
                String fieldName;

                // A descriptor that starts with 0x0D ends the field list.
                while (chkByte[0] != when_tabla__finalizada)
                {
                    fieldName = "";
                    int K = 0;
                    // The name runs up to the first zero byte of the descriptor.
                    for (K = 0; chkByte[K] != when_tabla_no_data; K++)
                    {
                       fieldName = fieldName + ((char)chkByte[K]);
                    }

                    // Add throws when two names match ignoring case. The catch below then returns
                    // the entries gathered so far.
                    dic.Add(fieldName.ToUpper(),  fieldName);

                    chkByte = bReader.ReadBytes(recordLength);
                }

                bReader.Close();
                reader.Close();
            }
            catch (Exception)
            {
                //devolvemos el diccionario tal como esté
            }

            return dic;


        }

        /// <summary>
        /// Used only when the first record's value is null, so the type has to come from the
        /// declared field type.
        /// </summary>
        private static DataColumn CreateDataColumn(ShapeField sf)
        {
            DataColumn column = new DataColumn(sf.FieldName);

            switch (sf.FieldType)
            {
                case ShapeFiles.DBFType.DBFType_OLE:
                case ShapeFiles.DBFType.DBFType_Number:
                case ShapeFiles.DBFType.DBFType_Float:
                    column.DataType = typeof(System.Double);
                    break;
                case ShapeFiles.DBFType.DBFType_Date:
                    column.DataType = typeof(System.DateTime);
                    break;
                case ShapeFiles.DBFType.DBFType_Character:
                    column.DataType = typeof(System.String);
                    break;
                case ShapeFiles.DBFType.DBFType_Logical:
                    column.DataType = typeof(System.Boolean);
                    break;
                case ShapeFiles.DBFType.DBFType_Currency:
                    column.DataType = typeof(System.Int64);
                    break;
                case ShapeFiles.DBFType.DBFType_Integer:
                    column.DataType = typeof(System.Int32);
                    break;
                case ShapeFiles.DBFType.DBFType_DoubleFloat:
                    column.DataType = typeof(System.Single);
                    break;
                default:
                    column.DataType = typeof(System.Object);
                    break;
            }
            return column;
        }

        /// <summary>
        /// Devuelve las columnas de la tabla cuyo nombre no empieza por "DN_"
        /// </summary>
        public ArrayList AddColumnNoDinanet()
        {
            ArrayList columnas = new ArrayList();
            DataTable dt;
            if (this.dtDatosCapa != null)
                dt = dtDatosCapa;
            else
                dt = getDbfTable();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (!dt.Columns[i].ColumnName.StartsWith("DN_"))
                    columnas.Add(dt.Columns[i]);
            }
            return columnas;
        }

        /// <summary>
        /// Escribe un registro en el fichéro dbf
        /// </summary>
        public void WriteRecord(DataRow fila)
        {
            Object[] valoresFila = fila.ItemArray;

            String strInsert = "INSERT INTO " + dameTabla(DbfFile) + " ";
            String cad1 ="";
            String cad2="";
            String prefijo = "";
            for (int i = 0; i < valoresFila.Length; i++)
            {

               string campo = fila.Table.Columns[i].ColumnName;
               string tipo = fila.Table.Columns[i].DataType.ToString();
               String campo10 = "";
               if (campo.Length > 10)
               {
                   campo10 = campo.Substring(0, 10);
               }
               else
               {
                   campo10 = campo;
               }

               

               if (dtDatosCapa.Columns.Contains(campo) || dtDatosCapa.Columns.Contains(campo10) )
               {
                   cad1 += prefijo + campo10;
                   // An empty string, including DBNull.ToString(), is sent as SQL null.
                   if (valoresFila[i].ToString() == "")
                   {
                       cad2 += prefijo + "null";
                   }
                   else if (tipo == "System.DateTime" || tipo == "System.String")
                   {
                       // Single quotes are doubled so the value stays inside the literal.
                       cad2 += prefijo + "'" + valoresFila[i].ToString().Replace("'", "''") + "'";
                   }
                   else
                   {
                       // A decimal comma becomes a dot, for example "3,5" is sent as 3.5.
                       cad2 += prefijo + valoresFila[i].ToString().Replace(",", ".");
                   }
                   prefijo = " ,";
               }
            }
            strInsert += "(" + cad1 + ") VALUES (" + cad2 + ")";

            // The command text is replaced on each call. The command's connection has to be open
            // already.
            InsertCommand.CommandText = strInsert;
            InsertCommand.ExecuteNonQuery();
        }
        /// <summary>
        /// Obtiene os valores de la dataRowView correspondiente a un número de record recibido por parámetro
        /// </summary>
        /// <param name="numRecord"></param>
        public DataRow getDataForNumRecord(int numRecord)
        {
            DataTable dt;
            if (this.dtDatosCapa != null)
                dt = dtDatosCapa;
            else
                dt = getDbfTable();
            // numRecord is a zero-based row index. An index past the end throws from
            // DataRowCollection.
            return dt.Rows[numRecord];
        }

        /// <summary>
        /// Borra todas las filas de la tabla 
        /// </summary>
        public void BorraTabla()
        {
            // Opens the connection on first use and reuses it afterwards.
            if (Conn == null) Open();
            OleDbCommand command = Conn.CreateCommand();
            command.CommandText = "DELETE * FROM " + dameTabla(DbfFile);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Recupera el nombre de la tabla
        /// </summary>
        private String dameTabla(String nombreFichdbf) {
            // Keeps the text after the last backslash or slash, lower-cases it and removes ".shp" and
            // ".dbf" anywhere in it. For example "C:\Datos\Rios.DBF" becomes "rios".
            String[] camino = nombreFichdbf.Split('\\', '/');
            camino[camino.Length - 1] = camino[camino.Length - 1].ToLower().Replace(".shp", ""); //para eliminar los .shp
            return camino[camino.Length - 1].ToLower().Replace(".dbf", ""); //para eliminar los .dbf
        }

        /// <summary>
        /// Construimos el comando insert que escribirá en el fichero dbf
        /// </summary>
        /// <returns></returns>
        public OleDbCommand BuildInsertCommand(DataColumnCollection columns)
        {
            OleDbCommand comando = new OleDbCommand();

            // OLE DB parameters are positional, so there is one "?" per column. The parameters
            // below must be added in the same order as the columns, for example "Values(?,?,?)"
            // for three columns.
            string strInsert = "Insert into " + dameTabla(DbfFile) + " Values(";
            for (int i = 0; i < columns.Count; i++)
            {
                strInsert += "?,";
            }

            // Removes the trailing comma before closing the list.
            strInsert = strInsert.Substring(0, strInsert.Length - 1) + ")";
            comando.CommandText = strInsert;
            
            for (int i = 0; i < columns.Count; i++)
            {
                //creamos los parametros de esas columnas
                OleDbType tipo = DameTipoCampo(columns[i].DataType.ToString());
                OleDbParameter par = new OleDbParameter(columns[i].ColumnName, tipo);
                // Each parameter allows null, so DBNull values can be bound.
                par.IsNullable = true;
                comando.Parameters.Add(par);

            }
            if (Conn == null) Open();
            comando.Connection = this.Conn;
            return comando;
        }

        /// <summary>
        /// Maps a .NET type name to the OleDbType used for a parameter. In each case the last
        /// assignment is the value returned. Types that are not listed map to Char.
        /// </summary>
        private OleDbType DameTipoCampo(string tipo)
        {
            OleDbType tipoCampo;
            switch (tipo)
            {
                case "System.DateTime":
                    tipoCampo = OleDbType.DBTimeStamp;
                    break;
                case "System.String":
                    tipoCampo = OleDbType.Char;
                    break;
                case "System.Int64":
                    tipoCampo = OleDbType.Integer;
                    tipoCampo = OleDbType.Numeric;
                    break;
                case "System.Int32":
                    tipoCampo = OleDbType.Integer;
                    tipoCampo = OleDbType.Numeric;
                    break;
                case "System.Boolean":
                    tipoCampo = OleDbType.Boolean;
                    break;
                case "System.Double":
                    tipoCampo = OleDbType.Double;
                    tipoCampo = OleDbType.Numeric;
                    break;
                default:
                    tipoCampo = OleDbType.Char;
                    break;
            }
            return tipoCampo;

        }
    }
}
