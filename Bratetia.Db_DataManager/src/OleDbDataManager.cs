/*
 * Implements DbDataManager over OLE DB. It opens an OleDbConnection on construction, tracks one
 * transaction at a time, binds command parameters through .NET-type-name mappings, and inserts
 * rows one command per row with progress reports every 1000 rows. GetNativeType supplies the
 * OleDbType that AddParameter binds, GetNativeTypeString gives DDL type text, and GetNetType turns
 * numeric provider type codes, passed as strings, back into .NET type names. GetNewDbInfoProvider
 * creates one OleDbInfoProvider per manager and reuses it. Bulk copy, DropDataBase and
 * UpdateTableBD throw.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Xml.Schema;
using System.Collections;

namespace Bratetia.Db_DataManager
{
    /// <summary>
    /// Descripción breve de OleDbDataManager.
    /// </summary>
    public class OleDbDataManager : DbDataManager
    {
        /// <summary>
        /// Filled only by loadSystemTableSpace. validTableSpace reads it, so that method needs the
        /// list loaded first, or it dereferences null.
        /// </summary>
        private ArrayList SystemTableSpace;
        public int digitosEnteros = 12;
        public int digitosDecimales = 4;
        /// <summary>
        /// Sets how often progress is reported, not how statements are grouped: every row is still
        /// executed as its own command.
        /// </summary>
        private int maxInsertArray = 1000;
        /// <summary>
        /// The constructors chain from credentials to a connection string, then to an
        /// OleDbConnection, then to the base constructor.
        /// </summary>
        public OleDbDataManager(string server, string user, string password) : this(ConnectionStringBuilder(server, user, password)) { }
        public OleDbDataManager(string strConnString) : this(new System.Data.OleDb.OleDbConnection(strConnString)) { }
        public OleDbDataManager(IDbConnection conn)
            : base(conn)
        {
            _dbType = "OleDb";
            // The connection is opened during construction unless the caller passed one that is
            // already open.
            if (ICon.State != ConnectionState.Open)
            {
                Open();
            }
        }

        private static string ConnectionStringBuilder(string server, string user, string password)
        {
            // The values are concatenated as given, with no quoting.
            return "Provider=Microsoft.Jet.OLEDB.4.0;data source=" + server + ";User Id=" + user + ";password=" + password;
        }

        public override DbInfoProvider GetNewDbInfoProvider()
        {
            // Created on first request and cached in infoProvider, so later calls return the same
            // instance.
            if (infoProvider == null)
            {
                infoProvider = new OleDbInfoProvider(this);
            }
            return infoProvider;

        }



        /// <summary>
        /// Devuelve un nuevo DataManager
        /// </summary>
        public override DbDataManager Clone(bool open)
        {
            // The new manager's constructor already opens its connection, so passing open=true
            // calls Open again, which closes and reopens it.
            OleDbDataManager newdb = new OleDbDataManager(this.strConnString);
            if (open)
                newdb.Open();
            return newdb;
        }

        OleDbTransaction transaction;

        public override void BeginTransaction()
        {
            // The single field holds the current transaction, so a second BeginTransaction
            // replaces the reference to the first.
            transaction = ((System.Data.OleDb.OleDbConnection)ICon).BeginTransaction();
        }

        public override void CommitTransaction()
        {
            if (transaction != null)
            {
                // Without a transaction this does nothing. The field is cleared after commit, so a
                // repeated commit is a no-op.
                transaction.Commit();
                transaction = null;
            }
        }

        public override void RollbackTransaction()
        {
            if (transaction != null)
            {
                // Like commit, this does nothing without a transaction and clears the field
                // afterwards.
                transaction.Rollback();
                transaction = null;
            }
        }

        public override void DropDataBase(string dbName)
        {
            throw new Exception("Método no implementado en OleDb");
        }

        public override void Open()
        {
            //cerramos la conexión
            if (ICon == null)
            {
                // A missing connection is created from strConnString before opening.
                ICon = new OleDbConnection();
                ICon.ConnectionString = this.strConnString;
            }
            else
            {
                Close();
                int retries = 50;
                // Waits at most 50 × 10 ms = 500 ms for the close to finish; after that, Open is
                // attempted whatever the state.
                while (ICon.State != ConnectionState.Closed && retries-- > 0)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
            ICon.Open();

        }

        public override string GetServer()
        {
            return ((OleDbConnection)ICon).DataSource;
        }

        public override IDataAdapter CreateDataAdapter(string sql)
        {
            return new OleDbDataAdapter(sql, (OleDbConnection)ICon);
        }
        public override IDataAdapter CreateDataAdapter(IDbCommand cmd)
        {
            return new OleDbDataAdapter((OleDbCommand)cmd);
        }

        public override void BulkCopy(System.Data.DataTable dt)
        {
            throw new Exception("The method or operation is not implemented in OleDb.");
        }

        public override void BulkCopy(System.Data.DataTable dt, DataRowState state)
        {
            throw new Exception("The method or operation is not implemented in Oracle.");
        }


        internal override String GetArgDelimiterForSP()
        {
            // InsertArray replaces every "@" in the SQL text with this delimiter.
            return ":";
        }
        internal override String GetColDelimiterForSP()
        {
            // The prefix is empty, so parameter names equal the names passed in.
            return "";
        }

        internal override string DecorateColumnName(string rawColumnName)
        {
            return rawColumnName;
        }

        public override string ConvertDateTimeToString(DateTime dt)
        {
            // Produces a TO_DATE call with day/month/year and 24-hour time parts, followed by a
            // trailing space.
            return "TO_DATE('" + dt.ToString("dd/MM/yyyy") + " " + dt.ToString("HH:mm:ss") + "','DD/MM/YYYY HH24:MI:SS') ";
        }

        internal override void AddParameter(IDbCommand cmd, string netType, string paramName, Object val)
        {
            OleDbParameter p = new OleDbParameter();
            // System.Object resolves to the runtime type of val, so a null val throws
            // NullReferenceException here. Any type missing from GetNativeType throws as well.
            if (netType == "System.Object")
                p.OleDbType = (OleDbType)GetNativeType(val.GetType().ToString());
            else
                p.OleDbType = (OleDbType)GetNativeType(netType);

            p.Value = val;
            p.ParameterName = GetColDelimiterForSP() + paramName;
            p.SourceColumn = paramName;
            cmd.Parameters.Add(p);

        }

        internal override void AddParameterSP(IDbCommand cmd, string netType, string paramName, Object val, ParameterDirection pd)
        {
            OleDbParameter p = new OleDbParameter();
            if (netType == "System.Object")
                p.OleDbType = (OleDbType)GetNativeType(val.GetType().ToString());
            else
                p.OleDbType = (OleDbType)GetNativeType(netType);

            // The name gets the empty column prefix, so it equals paramName.
            p.ParameterName = GetColDelimiterForSP() + paramName;

            p.Direction = pd;
            // Output strings need a buffer size; 8000 is the VARCHAR maximum.
            if (p.OleDbType == OleDbType.VarChar && p.Direction != ParameterDirection.Input)
                p.Size = 8000;
            // Output and return parameters get no value; only input-capable directions carry val.
            if (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput)
                p.Value = val;
            cmd.Parameters.Add(p);

        }

        /// <summary>
        /// Adapta la cadena de texto, restringiendo su longitud.
        /// </summary>
        /// <param name="name">La cadena a adaptar.</param>
        /// <returns>La cadena resultado del ajuste.</returns>
        public override string getAdjustedName(string name)
        {
            // The default limit is 30 characters; for example, a 35-character name keeps its first
            // 30.
            return getAdjustedName(name, 30);
        }
        public override string getAdjustedName(string name, int lenght)
        {
            // A name at or under the limit is returned unchanged, and a null name throws
            // NullReferenceException.
            if (name.Length > lenght)
            {
                name = name.Substring(0, lenght);
            }
            return name;
        }


        public override int InsertArray(string sql, Object[] parametersValue, string[] netType)
        {
            string[] parametersName = new string[netType.Length];
            for (int i = 0; i < netType.Length; i++)
            {
                // Generates one name per netType entry: P0, P1, and so on.
                parametersName[i] = "P" + i.ToString();
            }
            return InsertArray(sql, parametersName, parametersValue, netType);
        }

        public override int InsertArray(string sql, string[] parametersName, Object[] parametersValue, string[] netType)
        {
            int j, k;
            int size = 0;
            OleDbCommand comando = (OleDbCommand)ICon.CreateCommand();
            string delim = GetArgDelimiterForSP();

            sql = sql.Replace("@", delim);

            comando.CommandText = sql;
            //realizamos un insert por 1000 filas
            int fromRow = 0;
            int toRow = 0;
            // Each element of parametersValue is an object[] row. For example, 2500 rows give 2
            // full batches plus 1 partial, covering rows 0–999, 1000–1999 and 2000–2499, with
            // progress reported at 1000, 2000 and 2500, then 2500 again at the end.
            int numbatch = (parametersValue.Length / maxInsertArray);
            if (parametersValue.Length % maxInsertArray > 0) numbatch++;
            for (int i = 0; i < numbatch; i++)
            {
                fromRow = i * maxInsertArray;
                toRow = fromRow + maxInsertArray;
                if (toRow > parametersValue.Length) toRow = parametersValue.Length;
                size = (toRow - fromRow);
                // Parameters are cleared per row because each row binds single values of its own.
                for (k = 0; k < size; k++)
                {
                    comando.Parameters.Clear();
                    for (j = 0; j < parametersName.Length; j++)
                        AddParameter(comando, netType[j], parametersName[j], ((Object[])parametersValue[k + fromRow])[j]);
                    comando.ExecuteNonQuery();
                }
                NotificarProgresoInsertArray(toRow, parametersValue.Length);
            }
            NotificarProgresoInsertArray(parametersValue.Length, parametersValue.Length);
            // Returns 1 whatever the number of rows, including when there are none.
            return 1;
        }

        public override int InsertArray(string sql, DataTable dt)
        {
            // Every column of the table becomes a parameter, named after the column.
            string[] colname = new string[dt.Columns.Count];
            for (int j = 0; j < dt.Columns.Count; j++)
                colname[j] = dt.Columns[j].ColumnName;

            return InsertArray(sql, colname, dt);
        }

        public override int InsertArray(string sql, string[] parametersName, DataTable dt)
        {
            int j, k;
            int size = 0;
            OleDbCommand comando = (OleDbCommand)ICon.CreateCommand();
            string delim = GetArgDelimiterForSP();

            sql = sql.Replace("@", delim);

            comando.CommandText = sql;
            //realizamos un insert por 1000 filas
            int fromRow = 0;
            int toRow = 0;
            int numbatch = (dt.Rows.Count / maxInsertArray);
            if (dt.Rows.Count % maxInsertArray > 0) numbatch++;
            for (int i = 0; i < numbatch; i++)
            {
                fromRow = i * maxInsertArray;
                toRow = fromRow + maxInsertArray;
                if (toRow > dt.Rows.Count) toRow = dt.Rows.Count;
                size = (toRow - fromRow);
                for (k = 0; k < size; k++)
                {
                    comando.Parameters.Clear();
                    for (j = 0; j < parametersName.Length; j++)
                        AddParameter(comando, dt.Columns[parametersName[j]].DataType.ToString(), parametersName[j], dt.Rows[k + fromRow][parametersName[j]]);
                    comando.ExecuteNonQuery();
                }
                NotificarProgresoInsertArray(toRow, dt.Rows.Count);
            }
            // A final progress report of total/total is sent even for an empty table.
            NotificarProgresoInsertArray(dt.Rows.Count, dt.Rows.Count);
            return 1;
        }



        /// <summary>
        /// The names are stored in upper case to match the upper-cased comparison in
        /// validTableSpace.
        /// </summary>
        private void loadSystemTableSpace()
        {
            SystemTableSpace = new ArrayList();
            SystemTableSpace.Add("SYSTEM");
            SystemTableSpace.Add("DRSYS");
            SystemTableSpace.Add("USERS");
            SystemTableSpace.Add("TOOLS");
            SystemTableSpace.Add("ODM");
            SystemTableSpace.Add("XDB");
            SystemTableSpace.Add("CWMLITE");
            SystemTableSpace.Add("UNDOTBS1");
        }


        /// <summary>
        /// Determina si un objeto pertenece a un espacio de sistema (DRSYS, OCTS, SYSTEM, TOOLS) o si es un objeto de usuario
        /// </summary>
        private bool validTableSpace(String name)
        {
            // The name is upper-cased before an exact membership test, so "system" counts as a
            // system space.
            return (!SystemTableSpace.Contains(name.ToUpper()));
        }

        /// <summary>
        /// Devuelve las tablas que no se encuentran bajo espacios de sistema, es decir 
        /// las tablas de usuario que se encuentran en la BD
        /// </summary>
        public ArrayList getAllTables()
        {
            ArrayList tablesName = new ArrayList();
            // The fourth restriction selects the table type. Only the TABLE_NAME column of each row is
            // collected.
            DataTable dtt = ((System.Data.OleDb.OleDbConnection)ICon).GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

            foreach (DataRow dr in dtt.Rows)
            {
                tablesName.Add(dr["TABLE_NAME"].ToString());
            }
            return tablesName;
        }

        /// <summary>
        /// Devuelve la conexión IDbConnection
        /// </summary>
        public IDbConnection GetIdbConnection()
        {
            return ICon;
        }

        public ArrayList getAllViews()
        {
            ArrayList ViewsName = new ArrayList();
            // The view list uses the same restriction layout with an empty type, and the TABLE_NAME
            // column is read.
            DataTable dtt = ((System.Data.OleDb.OleDbConnection)ICon).GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Views, new object[] { null, null, null, "" });

            foreach (DataRow dr in dtt.Rows)
            {
                ViewsName.Add(dr["TABLE_NAME"].ToString());
            }
            return ViewsName;
        }

        public override string GetNativeTypeString(string NetType)
        {
            // Every unmatched type throws, so the initial value is never returned on its own.
            // Int64, UInt64 and Decimal map to char text, not a numeric type.
            string tipo = "char";
            switch (NetType)
            {
                case "System.DateTime":
                    tipo = "timestamp";
                    break;
                case "System.Char":
                case "System.String":
                    tipo = "char";
                    break;
                case "System.Int64":
                case "System.UInt64":
                case "System.Decimal":
                    tipo = "char";
                    break;
                case "System.SByte":
                case "System.Byte":
                case "System.Int16":
                case "System.UInt16":
                case "System.Int32":
                    tipo = "integer";
                    break;
                case "System.Boolean":
                    tipo = "bit";
                    break;
                case "System.UInt32":
                    tipo = "numeric";
                    break;
                case "System.Single":
                case "System.Double":
                    tipo = "double";
                    break;
                case "System.Byte[]":
                    tipo = "image";
                    break;
                default:
                    throw new Exception(string.Format("No está implementada la conversión del tipo  {0}  a un tipo de dato compatible con Access.", NetType));
            }
            return tipo;
        }

        /// <summary>
        /// Types not listed, such as UInt32, SByte or Guid, throw, and AddParameter surfaces that
        /// error when it binds them.
        /// </summary>
        public override object GetNativeType(string NetType)
        {
            //cuidado con el NVARCHAR, creo q le pega mas a Char
            switch (NetType)
            {
                case "System.Double": return OleDbType.Double;
                case "System.String": return OleDbType.VarChar;
                case "System.Boolean": return OleDbType.Boolean;
                case "System.Byte": return OleDbType.TinyInt;
                case "System.DateTime": return OleDbType.Date;
                case "System.Decimal": return OleDbType.Decimal;
                case "System.Int64": return OleDbType.BigInt;
                case "System.Int32": return OleDbType.Integer;
                case "System.Int16": return OleDbType.SmallInt;
                case "System.Single": return OleDbType.Single;
                case "System.Byte[]": return OleDbType.Binary;
                case "System.Char": return OleDbType.Char;
                default: throw new Exception("Tipo de datos no soportado:" + NetType);

            }
        }

        public override string GetNetType(string dbType)
        {
            string minValue;
            string MaxValue;
            // The minimum and maximum are discarded; this implementation always sets them to empty
            // anyway.
            return GetNetType(dbType, out minValue, out MaxValue);
        }

        public override string GetNetType(string dbType, out string minValue, out string MaxValue)
        {
            minValue = "";
            MaxValue = "";
            // The code is matched as exact text, so a value with padding or leading zeros falls
            // through to the exception.
            switch (dbType)
            {
                case "5":
                    return "System.Double";
                case "130":
                    return "System.String";
                case "11":
                    return "System.Boolean";
                case "16":
                    return "System.SByte";
                case "17":
                    return "System.Byte";
                case "7":
                    return "System.DateTime";
                case "14":
                    return "System.Decimal";
                case "8":
                    return "System.Int64";
                case "3":
                    return "System.Int32";
                case "2":
                    return "System.Int16";
                case "4":
                    return "System.Single";
                case "128":
                    return "System.Byte[]";
                //http://www.connectionstrings.com/default.aspx?carrier=oracle
                case "131":
                    return "System.Int64"; //Oracle NUMERIC(38) 
                default: throw new Exception("Tipo de datos no soportado:" + dbType);
            }
        }

        public override int UpdateTableBD(DataTable dt, IDataAdapter da)
        {
            // Adapter-based updates are not supported by this manager.
            throw new NotSupportedException();
        }
    }
}
