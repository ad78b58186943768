using System;
using System.Data;
using System.Data.SqlClient;

namespace Bratetia.Db_DataManager
{
    /// <summary>
    /// Wrapper del driver ADO .NET de SQL Server (System.Data.SqlClient).
    /// </summary>
    public class SqlDataManager : DbDataManager
    {
        public SqlDataManager(string strConnString) : this(new SqlConnection(strConnString)) { }
        public SqlDataManager(IDbConnection conn)
            : base(conn)
        {
            _dbType = "SQLServer";
            if (ICon.State != ConnectionState.Open)
            {
                Open();
            }
        }

        public override DbInfoProvider GetNewDbInfoProvider()
        {
            if (infoProvider == null)
            {
                infoProvider = new SqlDbInfoProvider(this);
            }
            return infoProvider;
        }

        public override DbDataManager Clone(bool open)
        {
            SqlDataManager newdb = new SqlDataManager(this.strConnString);
            if (open)
                newdb.Open();
            return newdb;
        }

        public override void Open()
        {
            if (ICon == null)
            {
                ICon = new SqlConnection();
                ICon.ConnectionString = this.strConnString;
            }
            else
            {
                try
                {
                    ICon.Close();
                }
                catch { };
            }
            ICon.Open();
        }

        public override void BeginTransaction()
        {
            if (this.idbTransaction != null)
            {
                throw new Exception("Ya hay una transacción abierta");
            }
            this.idbTransaction = this.ICon.BeginTransaction();
        }

        public override void CommitTransaction()
        {
            if (this.idbTransaction != null)
            {
                this.idbTransaction.Commit();
                this.idbTransaction = null;
            }
        }

        public override void RollbackTransaction()
        {
            if (this.idbTransaction != null)
            {
                this.idbTransaction.Rollback();
                this.idbTransaction = null;
            }
        }

        public override void DropDataBase(string dbName)
        {
            ExecuteSql("DROP DATABASE " + DecorateColumnName(dbName));
        }

        public override string GetServer()
        {
            return ((SqlConnection)ICon).DataSource;
        }

        public override IDataAdapter CreateDataAdapter(string sql)
        {
            SqlCommand cmd = (SqlCommand)ICon.CreateCommand();
            cmd.CommandText = sql;
            return CreateDataAdapter(cmd);
        }

        public override IDataAdapter CreateDataAdapter(IDbCommand cmd)
        {
            cmd.Transaction = idbTransaction;
            return new SqlDataAdapter((SqlCommand)cmd);
        }

        internal override string GetArgDelimiterForSP()
        {
            return "@";
        }

        internal override string GetColDelimiterForSP()
        {
            return "@";
        }

        internal override string DecorateColumnName(string rawColumnName)
        {
            return "[" + rawColumnName.Replace("]", "]]") + "]";
        }

        public override string ConvertDateTimeToString(DateTime dt)
        {
            return "CONVERT(DATETIME, '" + dt.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "', 126)";
        }

        internal override void AddParameter(IDbCommand cmd, string netType, string paramName, Object val)
        {
            AddParameterSP(cmd, netType, paramName, val, ParameterDirection.Input);
        }

        internal override void AddParameterSP(IDbCommand cmd, string netType, string paramName, Object val, ParameterDirection pd)
        {
            SqlParameter p = new SqlParameter();
            if (netType == "System.Object")
                p.SqlDbType = (SqlDbType)GetNativeType(val.GetType().ToString());
            else
                p.SqlDbType = (SqlDbType)GetNativeType(netType);
            p.ParameterName = GetColDelimiterForSP() + paramName;
            p.SourceColumn = paramName;
            p.Direction = pd;
            // Output strings need a buffer size; 8000 is the VARCHAR maximum.
            if (p.SqlDbType == SqlDbType.VarChar && p.Direction != ParameterDirection.Input)
                p.Size = 8000;
            if (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput)
                p.Value = val ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        public override string getAdjustedName(string name)
        {
            return getAdjustedName(name, 128);
        }

        public override string getAdjustedName(string name, int lenght)
        {
            if (name.Length > lenght)
            {
                name = name.Substring(0, lenght);
            }
            return name;
        }

        public override void BulkCopy(DataTable dt)
        {
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)iCon, SqlBulkCopyOptions.Default, (SqlTransaction)idbTransaction))
            {
                bulkCopy.DestinationTableName = dt.TableName;
                foreach (DataColumn dc in dt.Columns)
                    bulkCopy.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                bulkCopy.BatchSize = 5000;
                bulkCopy.WriteToServer(dt);
            }
        }

        public override void BulkCopy(DataTable dt, DataRowState state)
        {
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)iCon, SqlBulkCopyOptions.Default, (SqlTransaction)idbTransaction))
            {
                bulkCopy.DestinationTableName = dt.TableName;
                foreach (DataColumn dc in dt.Columns)
                    bulkCopy.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                bulkCopy.BatchSize = 5000;
                bulkCopy.WriteToServer(dt, state);
            }
        }

        public override int InsertArray(string sql, Object[] parametersValue, string[] netType)
        {
            string[] parametersName = new string[netType.Length];
            for (int i = 0; i < netType.Length; i++)
            {
                parametersName[i] = "P" + i.ToString();
            }
            return InsertArray(sql, parametersName, parametersValue, netType);
        }

        public override int InsertArray(string sql, string[] parametersName, Object[] parametersValue, string[] netType)
        {
            SqlCommand cmd = NewInsertCommand(sql);
            int rowCount = parametersValue.Length;
            for (int r = 0; r < rowCount; r++)
            {
                object[] pars = (object[])parametersValue[r];
                for (int c = 0; c < pars.Length; c++)
                {
                    if (r == 0)
                        AddParameter(cmd, netType[c], parametersName[c], pars[c]);
                    else
                        cmd.Parameters[c].Value = pars[c] ?? DBNull.Value;
                }
                cmd.ExecuteNonQuery();
                if ((r % numRowsToNotify) == 0)
                    NotificarProgresoSiTarda(r, rowCount, ref lastNotifyTime);
            }
            NotificarProgresoInsertArray(rowCount, rowCount);
            return 1;
        }

        public override int InsertArray(string sql, DataTable dt)
        {
            string[] colname = new string[dt.Columns.Count];
            for (int j = 0; j < dt.Columns.Count; j++)
                colname[j] = dt.Columns[j].ColumnName;
            return InsertArray(sql, colname, dt);
        }

        public override int InsertArray(string sql, string[] parametersName, DataTable dt)
        {
            SqlCommand cmd = NewInsertCommand(sql);
            int rowCount = dt.Rows.Count;
            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < parametersName.Length; c++)
                {
                    if (r == 0)
                        AddParameter(cmd, dt.Columns[parametersName[c]].DataType.ToString(), parametersName[c], dt.Rows[r][parametersName[c]]);
                    else
                        cmd.Parameters[c].Value = dt.Rows[r][parametersName[c]];
                }
                cmd.ExecuteNonQuery();
                if ((r % numRowsToNotify) == 0)
                    NotificarProgresoSiTarda(r, rowCount, ref lastNotifyTime);
            }
            NotificarProgresoInsertArray(rowCount, rowCount);
            return 1;
        }

        private SqlCommand NewInsertCommand(string sql)
        {
            SqlCommand cmd = (SqlCommand)ICon.CreateCommand();
            if (DefaultCommandTimeOut > 20)
                cmd.CommandTimeout = DefaultCommandTimeOut;
            cmd.CommandText = sql.Replace("@", GetArgDelimiterForSP());
            cmd.Transaction = (SqlTransaction)idbTransaction;
            lastNotifyTime = DateTime.Now;
            return cmd;
        }

        public override string GetNativeTypeString(string NetType)
        {
            switch (NetType)
            {
                case "System.DateTime": return "datetime";
                case "System.Char":
                case "System.String": return "varchar";
                case "System.Int64":
                case "System.UInt64": return "bigint";
                case "System.Decimal": return "decimal";
                case "System.SByte":
                case "System.Byte": return "tinyint";
                case "System.Int16": return "smallint";
                case "System.UInt16":
                case "System.Int32": return "int";
                case "System.UInt32": return "bigint";
                case "System.Boolean": return "bit";
                case "System.Single": return "real";
                case "System.Double": return "float";
                case "System.Byte[]": return "varbinary(max)";
                case "System.Guid": return "uniqueidentifier";
                default:
                    throw new Exception(string.Format("No está implementada la conversión del tipo  {0}  a un tipo de dato compatible con SQL Server.", NetType));
            }
        }

        public override object GetNativeType(string NetType)
        {
            switch (NetType)
            {
                case "System.Double": return SqlDbType.Float;
                case "System.String": return SqlDbType.VarChar;
                case "System.Boolean": return SqlDbType.Bit;
                case "System.Byte": return SqlDbType.TinyInt;
                case "System.DateTime": return SqlDbType.DateTime;
                case "System.Decimal": return SqlDbType.Decimal;
                case "System.Int64": return SqlDbType.BigInt;
                case "System.Int32": return SqlDbType.Int;
                case "System.Int16": return SqlDbType.SmallInt;
                case "System.Single": return SqlDbType.Real;
                case "System.Byte[]": return SqlDbType.VarBinary;
                case "System.Char": return SqlDbType.Char;
                case "System.Guid": return SqlDbType.UniqueIdentifier;
                default: throw new Exception("Tipo de datos no soportado:" + NetType);
            }
        }

        public override string GetNetType(string dbType)
        {
            string minValue;
            string maxValue;
            return GetNetType(dbType, out minValue, out maxValue);
        }

        public override string GetNetType(string dbType, out string minValue, out string maxValue)
        {
            minValue = " ";
            maxValue = " ";
            switch (dbType.ToUpper())
            {
                case "FLOAT":
                    minValue = "-1.79e+308";
                    maxValue = "1.79e+308";
                    return "System.Double";
                case "REAL":
                    minValue = "-3.40e+38";
                    maxValue = "3.40e+38";
                    return "System.Single";
                case "CHAR":
                case "NCHAR":
                case "VARCHAR":
                case "NVARCHAR":
                case "TEXT":
                case "NTEXT":
                    minValue = "0";
                    return "System.String";
                case "BIT":
                    minValue = "0";
                    maxValue = "1";
                    return "System.Boolean";
                case "TINYINT":
                    minValue = "0";
                    maxValue = "255";
                    return "System.Byte";
                case "DATE":
                case "DATETIME":
                case "DATETIME2":
                case "SMALLDATETIME":
                    return "System.DateTime";
                case "MONEY":
                case "SMALLMONEY":
                case "DECIMAL":
                case "NUMERIC":
                    minValue = "-1e+38";
                    maxValue = "1e+38";
                    return "System.Decimal";
                case "BIGINT":
                    minValue = "-9223372036854775808";
                    maxValue = "9223372036854775807";
                    return "System.Int64";
                case "INT":
                    minValue = "-2147483648";
                    maxValue = "2147483647";
                    return "System.Int32";
                case "SMALLINT":
                    minValue = "-32768";
                    maxValue = "32767";
                    return "System.Int16";
                case "BINARY":
                case "VARBINARY":
                case "IMAGE":
                case "GEOMETRY":
                case "GEOGRAPHY":
                    return "System.Byte[]";
                case "UNIQUEIDENTIFIER":
                    return "System.Guid";
                case "SQL_VARIANT":
                    return "System.Object";
                default: throw new Exception("Tipo de datos no soportado:" + dbType);
            }
        }

        public override int UpdateTableBD(DataTable dt, IDataAdapter da)
        {
            SqlDataAdapter sda = (SqlDataAdapter)da;
            using (SqlCommandBuilder builder = new SqlCommandBuilder(sda))
            {
                return sda.Update(dt);
            }
        }
    }
}
