/*
 * Declares the contract for one open database session. It exposes the owning ISqlDatabase, the
 * underlying DbConnection and the current transaction, and offers table and column lookup,
 * creation of commands, adapters and parameters, transaction control, schema queries, identifier
 * qualifying and Dapper-style Query and Execute calls. Because it extends IDisposable it can be
 * scoped with a using block, as SqlServerDatabase.Open does.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Data.Sql
{
    public interface ISqlConnection : IDisposable
    {
        ISqlDatabase Database { get; }
        DbConnection Connection { get; set; }
        DbTransaction Transaction { get; }
        ConnectionState State { get; }

        # region Table Data

        string[] GetTables();
        string[] GetViews();
        ColumnInfo[] GetColumns(string tableName);
        DataTable GetTable(string tableName);

        DbCommand CreateCommand(string sql);

        DbDataAdapter CreateAdapter(string sql);

        /// <summary>
        /// In the SQL Server implementation this attaches a SqlCommandBuilder, so the adapter gets
        /// insert, update and delete commands generated from its select text.
        /// </summary>
        void CreateDefaultAdapterCommands(DbDataAdapter adapter);

        DbParameter CreateParam(string paramName, DataColumn col, object value);

        DbParameter CreateParam(string paramName, Type type, object value);

        #endregion

        #region Tansaction

        DbTransaction BeginTransaction();
        DbTransaction BeginTransaction(IsolationLevel il);
        void CommitTransaction();
        void RollbackTransaction();

        #endregion

        # region Schema

        DataTable GetSchema(string collectioName);
        DataTable GetSchema(string collectioName, string[] restrictionValues);

        DataTable GetSchemaTable(string tableName);

        #endregion

        #region Sql

        /// <summary>
        /// These mirror the ISqlDatabase members of the same name.
        /// </summary>
        string QualifyTable(string tableName);
        string QualifyColumn(string columnName);
        string QualifyParam(string paramName);

        #endregion

        # region Dapper

        IEnumerable<T> Query<T>(string sql, object param = null);

        int Execute(string sql, object param = null);

        #endregion
    }
}
