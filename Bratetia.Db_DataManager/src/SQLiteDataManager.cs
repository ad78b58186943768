using System;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace Bratetia.Db_DataManager
{
    /// <summary>
    /// Wrapper de el driver nativo ADO .NET para el manejo de la base de datos Sqlite
    /// </summary>
    public class SQLiteDataManager : DbDataManager
    {

        /// <summary>
        /// Inicializa el objeto a partir de la ruta de el archivo y de la contraseña 
        /// que se haya puesto en el Owner
        /// </summary>
        /// <param name="path"></param>
        /// <param name="password"></param>
        public SQLiteDataManager(String path, String password)
            : this(CreateConnectionstring(path, password))
        {
        }
        /// <summary>
        /// Inicializa el objeto a partir de la cadena de conexión normal, para permitir otros tipos de conexiones
        /// </summary>
        /// <param name="connectionstring"></param>
        public SQLiteDataManager(String connectionstring)
            : this(new SQLiteConnection(connectionstring))
        {
        }
        /// <summary>
        /// Inicializa el objeto a partir de una conexión ADO, Permite utilizar el DbManager con una conexión abierta.
        /// </summary>
        /// <param name="con"></param>
        public SQLiteDataManager(IDbConnection con) : base(con)
        {
            // Opens the connection unless it is already open, so every constructor path leaves the
            // manager open and an already-open connection is kept as it is.
            _dbType = "SQLITE";
            if (ICon.State != ConnectionState.Open)
            {
                Open();
            }
        }

        /// <summary>
        /// Builds "data source=&lt;path&gt;;" and appends "Password=&lt;password&gt;;" only when
        /// the password is not an empty string; a null password still takes the password branch.
        /// </summary>
        private static String CreateConnectionstring(String path, String password)
        {
            StringBuilder sb = new StringBuilder(String.Format("data source={0};", path));
            if (password != String.Empty)
            {
                sb.AppendFormat("Password={0};", password);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Abre la conexión a la base de datos.
        /// </summary>
        public override void Open()
        {
            // With no connection yet, a new one is built from the stored connection string;
            // otherwise the current one is closed and reopened, so calling Open twice reopens
            // rather than failing.
            if (ICon == null)
            {
                ICon = new SQLiteConnection();
                ICon.ConnectionString = strConnString;
            }
            else
            {
                // A failure while closing is swallowed so the following Open still runs.
                try
                {
                    ICon.Close();
                }
                catch { };
            }
            ICon.Open();
        }
        /// <summary>
        /// Devuelve el objeto de informacion de esquema de la base de datos ligada a este ORM
        /// </summary>
        /// <returns></returns>
        public override DbInfoProvider GetNewDbInfoProvider()
        {
            // The info provider is created once and cached, so later calls return the same
            // instance.
            if (infoProvider == null)
            {
                infoProvider = new DBInfoProvider.SQLiteDbInfoProvider(this);
            }
            return infoProvider;
        }
        /// <summary>
        /// Crea el objeto DataAdapter que consumirá el SQL recibido por parámetro
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override IDataAdapter CreateDataAdapter(string sql)
        {
            // The command comes from the connection and is cast to SQLiteCommand, so this only
            // works while the connection is a SQLite one.
            SQLiteCommand cmd = (SQLiteCommand)iCon.CreateCommand();
            cmd.CommandText = (sql);
            return CreateDataAdapter(cmd);
        }
        /// <summary>
        /// Crea el objeto DataAdapter que consumirá el Sql contenido en el comando recibido por parámetro
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public override IDataAdapter CreateDataAdapter(IDbCommand cmd)
        {
            return new SQLiteDataAdapter((SQLiteCommand)cmd);
        }
        /// <summary>
        /// Agrega un parámetro al comando recibido usando el tipo .NET 
        /// </summary>
        /// <param name="cmd">comando al que se le añadirá el parámetro</param>
        /// <param name="netType">Tipo .NET del parámetro</param>
        /// <param name="paramName">Nombre del parámetro</param>
        /// <param name="val">Valor del parámetro</param>
        internal override void AddParameter(IDbCommand cmd, string netType, string paramName, object val)
        {
            this.AddParameterSP(cmd, netType, paramName, val, ParameterDirection.Input);
        }
        /// <summary>
        /// Agrega un parámetro al comando recibido usando el tipo .NET 
        /// </summary>
        /// <param name="cmd">comando al que se le añadirá el parámetro</param>
        /// <param name="netType">Tipo .NET del parámetro</param>
        /// <param name="paramName">Nombre del parámetro</param>
        /// <param name="val">Valor del parámetro</param>
        /// <param name="pd">Tipo de parámetro: Entrada, Salida, Entrada/Salida</param>
        internal override void AddParameterSP(IDbCommand cmd, string netType, string paramName, object val, ParameterDirection pd)
        {
            SQLiteParameter par = new SQLiteParameter(paramName);
            par.Value = val;
            // The DbType comes from the .NET type name; an unsupported name throws before the
            // parameter is added to the command.
            par.DbType = GetNativeTypePair(netType);
            par.Direction = pd;
            cmd.Parameters.Add(par);
        }
        /// <summary>
        /// convierte un tipo .NET al nombre de tipo de Sqlite usado en las sentencias de creación.
        /// </summary>
        /// <param name="NetType"></param>
        /// <returns></returns>
        public override object GetNativeType(string NetType)
        {
            return getTypeStringForCreateStatement(NetType);
        }
        /// <summary>
        /// convierte un tipo nativo definido en System.Data.DbType para Sqlite
        /// </summary>
        /// <param name="NetType"></param>
        /// <returns></returns>
        private System.Data.DbType GetNativeTypePair(string NetType)
        {
            // Maps .NET type names to DbType values; the name must match exactly, as in
            // "System.Int32", or an exception is thrown.
            switch (NetType)
            {
                case "System.String":
                case "System.Char":
                    return System.Data.DbType.String;
                case "System.Byte":
                    return System.Data.DbType.Byte;
                case "System.Int16":
                    return System.Data.DbType.Int16;
                case "System.Int32":
                    return System.Data.DbType.Int32;
                case "System.Int64":
                    return System.Data.DbType.Int64;
                case "System.Decimal":
                    return System.Data.DbType.Decimal;
                case "System.Double":
                    return System.Data.DbType.Double;
                case "System.Single":
                    return System.Data.DbType.Single;
                case "System.DateTime":
                    return System.Data.DbType.DateTime;
                case "System.Byte[]":
                    return System.Data.DbType.Binary;
                case "System.Boolean":
                    return System.Data.DbType.Boolean;
                case "System.Object":
                    return System.Data.DbType.Object;
                default:
                    throw new Exception(string.Format("Tipo de datos no soportado{0}", NetType));
            }
        }
        /// <summary>
        /// Convierte .NET a tipos para poner al princpipio de las columnas.
        /// </summary>
        /// <param name="NetType"></param>
        /// <returns></returns>
        public string getTypeStringForCreateStatement(string NetType)
        {
            // Column type names for CREATE statements. Both String and Char become CHAR, and both
            // Byte[] and Object become BINARY, so this mapping cannot be reversed one to one.
            switch (NetType)
            {
                case "System.String":
                case "System.Char":
                    return "CHAR";
                case "System.Byte":
                    return "TINYINT";
                case "System.Int16":
                    return "SMALLINT";
                case "System.Int32":
                    return "INT";
                case "System.Int64":
                    return "BIGINT";
                case "System.Decimal":
                    return "DECIMAL";
                case "System.Double":
                    return "DOUBLE";
                case "System.Single":
                    return "REAL";
                case "System.DateTime":
                    return "DATETIME";
                case "System.Byte[]":
                    return "BINARY";
                case "System.Boolean":
                    return "BOOL";
                case "System.Object":
                    return "BINARY";
                default:
                    throw new Exception(string.Format("Tipo de datos no soportado{0}", NetType));
            }
        }
        /// <summary>
        /// convierte un tipo .NET a un tipo de la base de datos.
        /// </summary>
        /// <param name="NetType"></param>
        /// <returns></returns>
        public override string GetNativeTypeString(string NetType)
        {
            return GetNativeType(NetType).ToString();
        }
        /// <summary>
        /// convierte un tipo Sqlite a un tipo .NET
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public override string GetNetType(string dbType)
        {
            string s, s1;
            return GetNetType(dbType, out s, out s1);
        }
        /// <summary>
        /// convierte un tipo Sqlite a un tipo .NET
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public override string GetNetType(string dbType, out string minValue, out string maxValue)
        {
            // A single space in minValue or maxValue means no range applies; date types keep that
            // value for both.
            minValue = " ";
            maxValue = " ";

            // The lookup is case-insensitive because of ToUpper; a null dbType throws before the
            // switch is reached.
            switch (dbType.ToUpper())
            {
                //DOUBLE
                case "DOUBLE":
                case "FLOAT":
                    minValue = "-5e-324";
                    maxValue = "+1.7e+308";
                    return "System.Double";
                //STRING
                case "STRING":
                case "TEXT":
                case "NCHAR":
                case "CHAR":
                case "NVARCHAR":
                case "VARCHAR":
                    minValue = "0";
                    maxValue = " ";
                    return "System.String";

                //BOOLEAN
                case "YESNO":
                case "LOGICAL":
                case "BOOL":
                case "BOOLEAN":
                case "BIT":
                    minValue = "0";
                    maxValue = "1";
                    return "System.Boolean";
                //BYTE
                case "BYTE":
                case "TINYINT":
                    minValue = "0";
                    maxValue = "255";
                    return "System.Byte";

                //DATETIME
                case "DATE":
                case "DATETIME":
                case "SMALLDATETIME":
                    return "System.DateTime";
                //DECIMAL
                case "MONEY":
                case "DECIMAL":
                    minValue = "1e-28";
                    maxValue = "7.9e+28";
                    return "System.Decimal";
                //INT64
                case "INTEGER":
                case "INT64":
                case "BIGINT":
                    minValue = "-9223372036854775807";
                    maxValue = "9223372036854775807";
                    return "System.Int64";
                //INT32
                case "INT":
                case "INT32":
                    minValue = "-2147483648";
                    maxValue = "2147483647";
                    return "System.Int32";
                //INT16
                case "INT16":
                case "SMALLINT":
                    minValue = "-32768";
                    maxValue = "32767";
                    return "System.Int16";

                //BYTE[]
                case "GEOMETRY":
                case "BINARY":
                case "VARBINARY":
                case "IMAGE":
                    minValue = " ";
                    maxValue = " ";
                    return "System.Byte[]";
                //OBJECT
                case "VARIANT":
                    minValue = " ";
                    maxValue = " ";
                    return "System.Object";

                //COMODINES
                //DECIMAL
                case "NUMERIC":
                    minValue = "1e-28";
                    maxValue = "7.9e+28";
                    return "System.Decimal";
                //SINGLE
                case "REAL":
                    minValue = "-5.0e-324";
                    maxValue = "1.7e+308";
                    return "System.Single";
                default:
                    throw new Exception("Tipo de datos no soportado:" + dbType);

            }
        }
        /// <summary>
        /// Token de paso de parámetros de los Stored procedures. Es '@' para este proveedor.
        /// </summary>
        /// <returns></returns>
        internal override string GetArgDelimiterForSP()
        {
            return "@";
        }
        /// <summary>
        /// Token de paso de parámetros de los Stored procedures. Es '@' para este proveedor.
        /// </summary>
        /// <returns></returns>
        internal override string GetColDelimiterForSP()
        {
            return "@";
        }
        /// <summary>
        /// Transforma a través de la Sintaxis de la base de datos,
        /// el texto pasado por argumento a un valor que puede ser substituido en una consulta.
        /// El nombre traducido es el mismo, mientras no presente problemas de codificación.       
        /// </summary>
        /// <returns></returns>
        internal override string DecorateColumnName(string rawColumnName)
        {
            return rawColumnName;
        }
        /// <summary>
        /// Convierte una fecha .NET a una fecha de esta base de datos.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public override string ConvertDateTimeToString(DateTime dt)
        {
            String fecha;
            // Date and time are formatted with the invariant culture, giving for example
            // datetime('2020-01-31 13:05:09'), which keeps the time of day.
            fecha = "datetime('" + dt.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + " " + dt.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')";
            return fecha;
        }
        /// <summary>
        /// Comienza una transacción de bbdd
        /// </summary>
        public override void BeginTransaction()
        {
            // Only one transaction may be open at a time; a second BeginTransaction throws until
            // the first is committed or rolled back.
            if (this.idbTransaction != null)
            {
                throw new Exception("Ya hay una transacción abierta");
            }
            this.idbTransaction = this.ICon.BeginTransaction();
        }
        /// <summary>
        /// Hace commit de una transacción de Bbdd.
        /// </summary>
        public override void CommitTransaction()
        {
            if (this.idbTransaction != null)
            {
                // Errors during commit are swallowed, and the transaction field is cleared either
                // way, so a new transaction can always be started afterwards.
                try
                {
                    this.idbTransaction.Commit();
                }
                catch (Exception)
                {
                }
                this.idbTransaction = null;
            }
        }
        /// <summary>
        /// Hace rollback de una transacción de bbdd
        /// </summary>
        public override void RollbackTransaction()
        {
            if (this.idbTransaction != null)
            {
                // Errors during rollback are swallowed, and the field is cleared either way.
                try
                {
                    this.idbTransaction.Rollback();
                }
                catch (Exception)
                {
                }
                this.idbTransaction = null;
            }
        }
        /// <summary>
        /// Realiza el drop de la base de datos pasada, dado que sólo es un fichero salta una excepción al realizar esta acción.
        /// </summary>
        /// <param name="dbName">Nombre de la base de datos pasada por parámetro.</param>
        public override void DropDataBase(string dbName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Devuelve el nombre de la base de datos de la conexión de este objeto.
        /// </summary>
        /// <returns></returns>
        public override string GetServer()
        {
            // Returns the Database property of the connection, not a server name.
            return iCon.Database;
        }
        /// <summary>
        /// Nos devuelve el Nombre que le indiquemos respetandome las normas del fabricante.
        /// </summary>
        /// <param name="name">Nombre al que se le hará el ajuste.</param>
        /// <returns>Devuelve el nombre de la tabla que se le pase como parámetro.</returns>
        public override string getAdjustedName(string name)
        {
            return name;
        }

        /// <summary>
        /// Nos devuelve el Nombre que le indiquemos respetandome las normas del fabricante en un lenght.
        /// </summary>
        /// <param name="name">Nombre al que se le hará el ajuste en la longitud deseada.</param>
        /// <returns>Devuelve el nombre de la tabla que se le pase como parámetro.</returns>
        public override string getAdjustedName(string name, int lenght)
        {
            // Throws ArgumentOutOfRangeException when the requested length is longer than the
            // name.
            return name.Substring(0, lenght);
        }
        #region metodos de actualizacion
        /// <summary>
        /// Vuelva todos los cambios de la DataTable en la tabla correspondiente, 
        /// si tenemos un ds con ántibos datatabla tenemos que realizar el ds.Tables[NombreTabla]
        /// </summary>
        /// <param name="dt">Datatable con los cambios a realizar.</param>
        public override void BulkCopy(DataTable dt)
        {
            // Inserts every row of the table using the table's own name; this is not limited to
            // changed rows.
            InsertArray(dt, dt.TableName);
        }

        /// <summary>
        /// Vuelva todos los cambios de la DataTable en la tabla correspondiente, 
        /// si tenemos un ds con ántibos datatabla tenemos que realizar el ds.Tables[NombreTabla]
        /// </summary>
        /// <param name="dt">Datatable con los cambios a realizar.</param>
        /// <param name="State">Estado del registro.</param>
        public override void BulkCopy(DataTable dt, DataRowState State)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Inserción masiva de datos. Insertar de una vez un array de valores
        /// en una consulta parametrizada, como en el BCP de microsoft.
        /// </summary>
        /// <param name="sql">Consulta.</param>
        /// <param name="parametersValue">Parámetros.</param>
        /// <param name="netType">Tipo de .Net necesario para cada tipo de columna.</param>
        /// <returns>Número de registros afectados.</returns>
        public override int InsertArray(string sql, object[] parametersValue, string[] netType)
        {
            string[] names = new string[netType.Length];
            for (int ci = 0; ci < netType.Length; ci++)
            {
                // Builds positional parameter names P0, P1, ... so they match @P0, @P1, ... in the
                // SQL.
                names[ci] = "P" + ci.ToString();
            }
            return this.InsertArray(sql, names, parametersValue, netType);
        }
        /// <summary>
        /// Inserción masiva de datos. Insertar de una vez un array de valores
        /// en una consulta parametrizada, como en el BCP de microsoft.
        /// </summary>
        /// <param name="sql">Consulta.</param>
        /// <param name="parametersName">Nombre de los datos.</param>
        /// <param name="parametersValue">Parámetros.</param>
        /// <param name="netType">Tipo de .Net necesario para cada tipo de columna.</param>
        /// <returns>Número de registros afectados.</returns>
        public override int InsertArray(string sql, string[] parametersName, object[] parametersValue, string[] netType)
        {
            int r = 0;
            int c = 0;
            object[] pars = null;
            SQLiteCommand cmd = (SQLiteCommand)this.ICon.CreateCommand();
            // The command timeout is only overridden when the default is greater than 20 seconds;
            // otherwise the provider default is used.
            if (this.DefaultCommandTimeOut > 20)
            {
                cmd.CommandTimeout = this.DefaultCommandTimeOut;
            }
            string s = this.GetArgDelimiterForSP();
            // The "@" marker is replaced by the provider delimiter, which for SQLite is also "@".
            sql = sql.Replace("@", s);
            cmd.CommandText = sql;
            this.lastNotifyTime = System.DateTime.Now;
            int rowCount = parametersValue.Length;
            for (r = 0; r < rowCount; r++)
            {
                // Each element of parametersValue must itself be an object[] holding one row, with
                // values in the same order as netType and parametersName.
                pars = (object[])parametersValue[r];
                for (c = 0; c < pars.Length; c++)
                {
                    // Parameters are created only on the first row, which fixes their types; later
                    // rows only update the values by position. Every row must therefore have the
                    // same length as the first.
                    if (r == 0)
                    {
                        this.AddParameter(cmd, netType[c], parametersName[c], pars[c]);
                    }
                    else
                    {
                        cmd.Parameters[c].Value = pars[c];
                    }
                }

                // Each execution joins the manager's open transaction when one exists; with no
                // transaction, every row commits on its own.
                cmd.Transaction = (SQLiteTransaction)this.idbTransaction;
                cmd.ExecuteNonQuery();
                // Progress is checked every numRowsToNotify rows, starting with row 0;
                // NotificarProgresoSiTarda receives lastNotifyTime by reference.
                if ((r % numRowsToNotify) == 0)
                {
                    NotificarProgresoSiTarda(r, rowCount, ref lastNotifyTime);
                }
            }
            NotificarProgresoInsertArray(rowCount, rowCount);
            // Always returns 1, whatever the number of rows inserted; a final progress notice
            // reports completion first.
            return 1;
        }

        /// <summary>
        /// Inserción masiva de datos. Insertar de una vez un datatable.
        /// en una consulta parametrizada, como en el BCP de microsoft.
        /// </summary>
        /// <param name="sql">Consulta.</param>
        /// <param name="dt">Tabla de datos.</param>
        /// <returns>Número de registros afectados.</returns>
        public override int InsertArray(string sql, DataTable dt)
        {
            string[] parametersName = new string[dt.Columns.Count];
            for (int ci = 0; ci < dt.Columns.Count; ci++)
            {
                // Column names are used as parameter names, so the SQL must reference @ColumnName
                // for each column.
                parametersName[ci] = dt.Columns[ci].ColumnName;
            }
            return this.InsertArray(sql, parametersName, dt);
        }
        /// <summary>
        /// Inserción masiva de datos. Insertar de una vez un datatable
        /// en una consulta parametrizada, como en el BCP de microsoft.
        /// </summary>
        /// <param name="sql">Consulta.</param>
        /// <param name="parametersName">Nombre de las columnas en dt y la consulta sql (<sql>).</param>
        /// <param name="dt">Datatable de datos.</param>
        /// <returns>Número de registros afectados.</returns>
        public override int InsertArray(string sql, string[] parametersName, DataTable dt)
        {
            int r = 0;
            int c = 0;
            SQLiteCommand cmd = (SQLiteCommand)this.ICon.CreateCommand();
            if (this.DefaultCommandTimeOut > 20)
            {
                cmd.CommandTimeout = this.DefaultCommandTimeOut;
            }
            string s = this.GetArgDelimiterForSP();
            sql = sql.Replace("@", s);
            cmd.CommandText = sql;
            this.lastNotifyTime = System.DateTime.Now;
            int rowCount = dt.Rows.Count;
            for (r = 0; r < rowCount; r++)
            {
                for (c = 0; c < parametersName.Length; c++)
                {
                    if (r == 0)
                    {
                        // Parameter types come from the DataType of the table columns, and are set
                        // from the first row only.
                        this.AddParameter(cmd, dt.Columns[parametersName[c]].DataType.ToString(), parametersName[c], dt.Rows[r][parametersName[c]]);
                    }
                    else
                    {
                        // Parameters are matched by position in parametersName, not by name.
                        cmd.Parameters[c].Value = dt.Rows[r][parametersName[c]];
                    }
                }

                cmd.Transaction = (SQLiteTransaction)this.idbTransaction;
                cmd.ExecuteNonQuery();
                if ((r % numRowsToNotify) == 0)
                {
                    this.NotificarProgresoSiTarda(r, rowCount, ref this.lastNotifyTime);
                }
            }
            NotificarProgresoInsertArray(rowCount, rowCount);
            return 1;
        }
        #endregion
        /// <summary>
        /// Este metodo copia la conexion tal cual en información y marca
        /// el objeto devuelto como owner, asi con el cierre de este
        /// se cerrará la conexión correspondiente.
        /// </summary>
        /// <param name="open">Indica si se quiere la conexión abierta o no.</param>
        /// <returns>Copia de la conexión indicada.</returns>
        public override DbDataManager Clone(bool open)
        {
            // The clone is built from the connection string only, and its constructor already
            // opens it, so open == true makes Open close and reopen it.
            SQLiteDataManager sql = new SQLiteDataManager(this.strConnString);
            if (open)
            {
                sql.Open();
            }
            return sql;
        }

        public override int UpdateTableBD(DataTable dt, IDataAdapter da)
        {
            throw new NotSupportedException();
        }
        protected override DataTable DameTablaDeDataAdapter(IDataAdapter da)
        {
            DataSet ds = new DataSet();
            // The schema is filled first, then CheckStructure corrects column types from the
            // reader schema before any row is loaded.
            DataTable dtNew = da.FillSchema(ds, SchemaType.Mapped)[0];
            IDataReader dr = ((SQLiteDataAdapter)da).SelectCommand.ExecuteReader();
            var dtTypes = dr.GetSchemaTable();
            this.CheckStructure(dtNew, dtTypes);
            dtNew.BeginLoadData();
            while (dr.Read())
            {
                DataRow newDr = dtNew.NewRow();

                foreach (DataColumn dc in dtNew.Columns)
                {
                    // Int64 columns are read with GetInt64; any read failure, such as a NULL
                    // value, stores DBNull instead of throwing.
                    int ordinal = dr.GetOrdinal(dc.ColumnName);
                    string columnType = dr.GetDataTypeName(ordinal);
                    string dataType = dc.DataType.ToString();
                    switch (dataType)
                    {
                        case "System.Int64":
                            try
                            {
                                newDr[dc.ColumnName] = Convert.ToInt64(dr.GetInt64(dr.GetOrdinal(dc.ColumnName)));
                            }
                            catch
                            {
                                newDr[dc.ColumnName] = DBNull.Value;
                            }
                            break;
                        default:
                            newDr[dc.ColumnName] = dr[dc.ColumnName];
                            break;
                    }
                }
                dtNew.Rows.Add(newDr);
            }
            dtNew.EndLoadData();
            dr.Close();
            return dtNew;
        }

        private void CheckStructure(DataTable dt, DataTable dt2)
        {
            foreach (DataColumn dc in dt.Columns)
            {
                // Looks up the reader schema row by column name; a column missing from the schema
                // throws IndexOutOfRange. Only columns reported as "Int64" are retyped to Int64.
                string dataTypeName = dt2.Select(string.Format("ColumnName='{0}'", dc.ColumnName))[0]["DataTypeName"].ToString();
                switch (dataTypeName)
                {
                    case "Int64":
                        dc.DataType = typeof(Int64);
                        break;
                }
            }
        }
    }
}
