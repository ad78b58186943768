/*
 * The Oracle side of the data server. It opens and reopens the shared connection. It builds
 * commands and adapters tied to that connection, the current transaction and the command timeout.
 * It also writes the Oracle forms of dates, timestamps and parameter names. The command, adapter
 * and reader methods use Connection, so VerifyConnection must have run first. On the first
 * connection it loads the catalogue state in order: the key table reads the catalogue, and the
 * bounds read the parameter table.
 */
using System;
using System.Data;
using Bratetia.Data;
using Oracle.DataAccess.Client;

namespace Internals {
  /// <summary>
  /// How the Oracle server reaches its database: connection, commands, adapters and the Oracle
  /// forms of dates, identifiers and parameter names.
  /// </summary>
  internal partial class OracleServerSettings {
    /// <summary>
    /// The first call opens a new connection and loads the catalogue state. Later calls only reopen
    /// a closed connection and keep what was loaded. Both paths hand the connection to the
    /// catalogue builder when there is one.
    /// </summary>
    internal override void VerifyConnection() {
      if( Connection == null ) {
        OracleConnection oracleConnection = new OracleConnection( ConnectionStringWithCredentials );
        oracleConnection.Open();
        // Connection is set only after Open succeeds, so a failed open leaves it null and the next
        // call starts again from the top.
        Connection = oracleConnection;
        if( CatalogBuilder != null )
          CatalogBuilder.ICon = Connection;
        BatchCounter = GetDbCatalogVersion();
        dsCatalogos = GetCatalog();
        hashPermisos = UtilidadesBD.BuildKeyHashtable( Connection, dsCatalogos.Tables[Bratetia.Data.Internal.StringTable.di( 195 )] );
        dtDnParameters = UtilidadesBD.LoadTableFromConnection( Connection );
        cajaGenerada = UtilidadesBD.ParseBounds( dtDnParameters );
        // The index manager is made once and kept across reconnections.
        if( dnIxManager == null )
          dnIxManager = new AlphanumericDnixManager( this );
      } else if( Connection.State == ConnectionState.Closed ) {
        Connection.Open();
        if( CatalogBuilder != null )
          CatalogBuilder.ICon = Connection;
      }
      base.VerifyConnection();
    }

    /// <summary>Checks the credentials by opening and closing a connection of their own.</summary>
    internal override void SetCredentials( string user, string password ) {
      // The connection is disposed as soon as it opens, so wrong credentials show only as the
      // exception from Open.
      using( OracleConnection con = new OracleConnection( "Server=" + sServer + ";User Id=" + user + ";Password=" + password ) ) {
        con.Open();
      }
    }

    internal override string GetCodelistKey() {
      return Bratetia.Data.Internal.StringTable.di( 64898 );
    }

    internal override bool SupportsCodelistCache() {
      try {
        // Only an OracleException while opening gives false; any other exception propagates to the
        // caller.
        using( OracleConnection con = new OracleConnection( ConnectionStringWithCredentials ) ) {
          con.Open();
        }
        return true;
      } catch( OracleException ) {
        return false;
      }
    }

    internal override bool CanExecuteQuery() {
      return false;
    }

    internal override DateTime GetServerDate() {
      using( IDbCommand command = CreateCommand() ) {
        command.CommandText = "SELECT SYSDATE FROM DUAL";
        DateTime date = Convert.ToDateTime( command.ExecuteScalar() );
        // The time of day is dropped, so any SYSDATE on a given day becomes midnight of that day.
        return new DateTime( date.Year, date.Month, date.Day );
      }
    }

    internal override void HandleReaderFailure() {
      try {
        // Closing a broken connection may throw, so that error is ignored; the reopen below is not
        // guarded and throws when the server can't be reached.
        Connection.Close();
      } catch {
      }
      Connection.Open();
    }

    internal override void CloseConnection() {
      Connection.Close();
    }

    internal override void ResetCommandState() {
      if( Connection.State != ConnectionState.Open )
        Connection.Open();
    }

    internal override void FillTable( IDataAdapter adapter, DataTable table ) {
      OracleDataAdapter da = (OracleDataAdapter) adapter;
      try {
        da.Fill( table );
        // When no row comes back, FillSchema still gives the table the columns and key of the
        // source.
        if( table.Rows.Count == 0 )
          da.FillSchema( table, SchemaType.Source );
      } finally {
        // The adapter is disposed here, so callers must not use it again after FillTable.
        da.Dispose();
      }
    }

    internal override IDbCommand CreateCommand() {
      OracleCommand command = (OracleCommand) Connection.CreateCommand();
      // With binding by name, parameters match their ":name" placeholders whatever order they were
      // added in.
      command.BindByName = true;
      command.Transaction = tran;
      command.CommandTimeout = commandTimeout;
      return command;
    }

    internal override IDataParameter CreateParameter() {
      return new OracleParameter();
    }

    internal override void AddCommandParameter( IDbCommand command, string typeName, string columnName, object value ) {
      OracleParameter parameter = new OracleParameter();
      // For the type name read from the string table, the Oracle type comes from the runtime type
      // of value, so value must not be null there.
      parameter.OracleDbType = (OracleDbType) ToOleDbType( typeName == Bratetia.Data.Internal.StringTable.di( 74038 ) ? value.GetType().ToString() : typeName );
      parameter.Value = value;
      // For example, column NOMBRE becomes the parameter ":NOMBRE".
      parameter.ParameterName = GetParameterPrefix() + columnName;
      parameter.SourceColumn = columnName;
      ( (OracleCommand) command ).Parameters.Add( parameter );
    }

    internal override IDbCommand GetSelectCommand( IDataAdapter adapter ) {
      return ( (OracleDataAdapter) adapter ).SelectCommand;
    }

    internal override IDataAdapter CreateAdapter( string sql ) {
      OracleDataAdapter da = new OracleDataAdapter( sql, (OracleConnection) Connection );
      da.SelectCommand.CommandTimeout = commandTimeout;
      da.SelectCommand.Transaction = tran;
      return da;
    }

    internal override int UpdateTable( DataTable table, IDataAdapter adapter ) {
      OracleDataAdapter da = (OracleDataAdapter) adapter;
      // The builder derives the insert, update and delete commands from the adapter's select
      // command.
      OracleCommandBuilder builder = new OracleCommandBuilder( da );
      da.InsertCommand = builder.GetInsertCommand();
      da.UpdateCommand = builder.GetUpdateCommand();
      da.DeleteCommand = builder.GetDeleteCommand();
      return da.Update( table );
    }

    internal override int InsertTable( DataTable table, IDataAdapter adapter ) {
      using( OracleBulkCopy bulkCopy = new OracleBulkCopy( (OracleConnection) Connection ) ) {
        bulkCopy.DestinationTableName = table.TableName;
        foreach( DataColumn column in table.Columns ) {
          // Each column goes to the destination the catalogue names for it; an empty entry keeps
          // the column's own name.
          string destination = GetCatalogValue( table.TableName, column.ColumnName );
          bulkCopy.ColumnMappings.Add( new OracleBulkCopyColumnMapping( column.ColumnName, destination == "" ? column.ColumnName : destination ) );
        }
        // Only rows marked Added are written, yet the count returned is every row of the table.
        bulkCopy.WriteToServer( table, DataRowState.Added );
      }
      return table.Rows.Count;
    }

    internal override string GetCurrentTimestamp() {
      return "SYSDATE";
    }

    internal override string GetParameterPrefix() {
      return ":";
    }

    internal override string FormatIdentifier( string name ) {
      return name;
    }

    internal override string FormatDate( DateTime date ) {
      // The HH24 mask matches the 24-hour HH pattern, so afternoon times keep their hour.
      return "TO_DATE('" + date.ToString( "yyyy-MM-dd HH:mm:ss" ) + "','YYYY-MM-DD HH24:MI:SS')";
    }

    /// <summary>Maps the CLR type names of the layer columns to Oracle types.</summary>
    internal override object ToOleDbType( string typeName ) {
      switch( typeName ) {
        case "System.Double": return OracleDbType.Double;
        case "System.String": return OracleDbType.Varchar2;
        // Boolean and Byte both map to the Oracle Byte type.
        case "System.Boolean":
        case "System.Byte": return OracleDbType.Byte;
        case "System.DateTime": return OracleDbType.Date;
        case "System.Decimal": return OracleDbType.Decimal;
        case "System.Int64": return OracleDbType.Int64;
        case "System.Int32": return OracleDbType.Int32;
        case "System.Int16": return OracleDbType.Int16;
        case "System.Single": return OracleDbType.Single;
        case "System.Byte[]": return OracleDbType.Blob;
        // Any other type name throws, and the message names the type; AddCommandParameter lets
        // this exception pass on.
        default: throw new Exception( string.Format( Bratetia.Globalization.Translator.T( "Tipo de campo no soportado: {0}" ), typeName ) );
      }
    }
  }
}
