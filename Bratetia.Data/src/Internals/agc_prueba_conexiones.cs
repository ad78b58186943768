/*
 * Describes spatial index metadata, a dialog and designer editor for SQL Server connection
 * settings, and a SQL Server data source that opens connections, runs queries, fills and updates
 * tables, bulk-inserts rows and manages transactions. SpatialIndexInfo values are built either
 * from explicit arguments or from a catalog DataRow, and DerivedSpatialIndexInfo copies most of
 * its values from a parent. SQLDBTypeEditor and SQLDataBase.EditarAtributos both open
 * SqlConnectionForm on a SQLDataBase instance. SQLDataBase keeps a shared Connection and
 * Transaction from its base class, and every command, adapter and bulk copy it creates is bound to
 * them and uses the same commandTimeout.
 */
namespace Internals {
  internal partial class SpatialIndexInfo {
    private string name;
    private string geoField;
    private byte spatialIndexType;
    private string tableNameForIndex;
    private OperationKind type;
    private int srid;
    /// <summary>
    /// Reads the values from a catalog row. Name and TableNameForIndex both come from the same
    /// column, SRID and index type are converted numerically, and the kind text goes through
    /// ParseKind. A missing column or a non-numeric value makes construction throw.
    /// </summary>
    public SpatialIndexInfo(System.Data.DataRow row)
      : this(row[EmbeddedDataLoader.di(77585)].ToString(), row[EmbeddedDataLoader.di(77585)].ToString(), row[EmbeddedDataLoader.di(78689)].ToString(), System.Convert.ToInt32(row[EmbeddedDataLoader.di(78724)]), System.Convert.ToByte(row[EmbeddedDataLoader.di(78733)]), ParseKind(row[EmbeddedDataLoader.di(65984)].ToString())) {
    }
    public SpatialIndexInfo(string name, string tableNameForIndex, string geoField, int srid, byte spatialIndexType, OperationKind type) {
      Name = name;
      TableNameForIndex = tableNameForIndex;
      GeoField = geoField;
      Srid = srid;
      SpatialIndexType = spatialIndexType;
      Type = type;
    }
    public string Name {
      get {
        return name;
      }
      protected set {
        name = value;
      }
    }
    public string GeoField {
      get {
        return geoField;
      }
      protected set {
        geoField = value;
      }
    }
    public byte SpatialIndexType {
      get {
        return spatialIndexType;
      }
      protected set {
        spatialIndexType = value;
      }
    }
    public string TableNameForIndex {
      get {
        return tableNameForIndex;
      }
      private set {
        tableNameForIndex = value;
      }
    }
    /// <summary>
    /// True only when the stored index type byte is exactly 1. Any other value, including 0, counts
    /// as non-geometry.
    /// </summary>
    public bool IsGeometryIndex {
      get {
        return SpatialIndexType == 1;
      }
    }
    /// <summary>
    /// Fills an embedded template with the table name and geometry field. The result is only as
    /// valid as those two strings, which are inserted as given.
    /// </summary>
    public string CreateIndexScript {
      get {
        return string.Format(EmbeddedDataLoader.di(78592), TableNameForIndex, GeoField);
      }
    }
    /// <summary>
    /// Uses the same two arguments as CreateIndexScript, so create and drop scripts always target
    /// the same table and field.
    /// </summary>
    public string DropIndexScript {
      get {
        return string.Format(EmbeddedDataLoader.di(78615), TableNameForIndex, GeoField);
      }
    }
    public OperationKind Type {
      get {
        return type;
      }
      protected set {
        type = value;
      }
    }
    public int Srid {
      get {
        return srid;
      }
      protected set {
        srid = value;
      }
    }
  }
  /// <summary>
  /// Index whose own name and geometry field come from a row. Its table name is the parent's Name,
  /// and the parent's SRID, index type and kind are inherited unchanged.
  /// </summary>
  internal class DerivedSpatialIndexInfo : SpatialIndexInfo {
    public DerivedSpatialIndexInfo(System.Data.DataRow row, SpatialIndexInfo parent)
      : base(row[EmbeddedDataLoader.di(78776)].ToString(), parent.Name, row[EmbeddedDataLoader.di(78795)].ToString(), parent.Srid, parent.SpatialIndexType, parent.Type) {
    }
  }
  internal partial class SqlConnectionForm : System.Windows.Forms.Form {
    private System.Windows.Forms.CheckBox integratedSecurityCheckBox;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private Bratetia.Data.SQLDataBase dataBase;
    private System.Windows.Forms.TextBox serverTextBox;
    private System.Windows.Forms.TextBox databaseTextBox;
    private System.Windows.Forms.TextBox userTextBox;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox passwordTextBox;
    private System.Windows.Forms.Label label4;
    private Bratetia.SimpleControls.Button button1;
    private Bratetia.SimpleControls.Button button2;
    private System.Windows.Forms.CheckBox storePasswordCheckBox;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox descriptionTextBox;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.TextBox aliasTextBox;
    private System.Windows.Forms.CheckBox enabledCheckBox;
    private System.ComponentModel.Container components;
    /// <summary>
    /// Translator.T runs after InitializeComponent so the controls exist before they are
    /// translated. The fields are then loaded from the database object. Password fills its box with
    /// the stored encrypted value, not plain text.
    /// </summary>
    internal SqlConnectionForm(Bratetia.Data.SQLDataBase dataBase) {
      InitializeComponent();
      Bratetia.Globalization.Translator.T(this);
      this.dataBase = dataBase;
      integratedSecurityCheckBox.Checked = dataBase.UseIntegratedSecurity;
      serverTextBox.Text = dataBase.ServerBD;
      aliasTextBox.Text = dataBase.ServerAlias;
      databaseTextBox.Text = dataBase.DB;
      userTextBox.Text = dataBase.User;
      passwordTextBox.Text = dataBase.Password;
      storePasswordCheckBox.Checked = dataBase.StorePassword;
      descriptionTextBox.Text = dataBase.Description;
      enabledCheckBox.Checked = dataBase.Enabled;
    }
    internal Bratetia.Data.SQLDataBase EditedDataBase {
      get {
        return dataBase;
      }
    }
    /// <summary>
    /// Disposes the designer container only on an explicit Dispose, then lets the base Form release
    /// its handle.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }
  }
}
namespace Bratetia.Data {
  /// <summary>
  /// Designer property editor that edits a SQLDataBase in SqlConnectionForm as a modal dialog.
  /// </summary>
  public class SQLDBTypeEditor : System.Drawing.Design.UITypeEditor {
    public SQLDBTypeEditor() {
    }
    /// <summary>
    /// A null property value is replaced by a new SQLDataBase so the form always has an object to
    /// bind. The instance given to the form is returned whatever button closed the dialog.
    /// </summary>
    public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value) {
      if (value == null) {
        value = new SQLDataBase();
      }
      Internals.SqlConnectionForm form = new Internals.SqlConnectionForm((SQLDataBase)value);
      form.ShowDialog();
      return form.EditedDataBase;
    }
    public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) {
      return System.Drawing.Design.UITypeEditorEditStyle.Modal;
    }
  }
  /// <summary>
  /// SQL Server data source. Connection, Transaction, commandTimeout and the catalog caches come
  /// from ProxyServerSql. VerifyConnection must run before the query methods, because they
  /// dereference Connection directly.
  /// </summary>
  public class SQLDataBase : ProxyServerSql, ICancelable {
    private string serverBD;
    private string serverAlias;
    private bool useIntegratedSecurity;
    private string database;
    private string user;
    private string encryptedPassword;
    private bool storePassword;
    private string description;
    private int maxPointRecords;
    private int maxOtherRecords;
    /// <summary>
    /// Command currently used by FillTable. CancelCurrentRequest cancels it, and FillTable clears
    /// it once the fill ends.
    /// </summary>
    private System.Data.SqlClient.SqlCommand currentCommand;
    private bool isCacheDatabase;
    /// <summary>
    /// Each new instance takes the next counter value, so the first one gets 1, the next 2, and so
    /// on.
    /// </summary>
    public int numInstancia = instanceCounter++;
    /// <summary>
    /// Marks the catalog as changed until VerifyConnection finds the catalog flag row set.
    /// </summary>
    public SQLDataBase() {
      catalogChanged = true;
    }
    private static int instanceCounter = 1;
    public override bool isCache {
      get {
        return isCacheDatabase;
      }
    }
    /// <summary>
    /// Filters one catalog table with a fixed expression and checks only the first matching row. It
    /// returns true when that row's flag column, upper-cased and trimmed, equals either of two
    /// marker strings. No matching row returns false.
    /// </summary>
    private bool IsCatalogFlagSet() {
      System.Data.DataSet catalog = GetCatalog();
      System.Data.DataRow[] rows = catalog.Tables[Internals.EmbeddedDataLoader.di(92)].Select(Internals.EmbeddedDataLoader.di(78910));
      if (rows == null || rows.Length == 0) {
        return false;
      }
      string flag = rows[0][Internals.EmbeddedDataLoader.di(178)].ToString().ToUpper().Trim();
      if (flag == Internals.EmbeddedDataLoader.di(14748) || flag == Internals.EmbeddedDataLoader.di(14751)) {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Returns only the date part, with the time set to midnight. If the query returns no row or a
    /// DBNull, the local machine's current date is used instead. For example, a server value at
    /// 14:30 becomes the same day at 00:00. Reader and command are released even when the query
    /// throws.
    /// </summary>
    internal override System.DateTime GetServerDate() {
      string sql = Internals.EmbeddedDataLoader.di(78961);
      System.Data.IDataReader reader = null;
      System.Data.IDbCommand command = null;
      System.DateTime date = System.DateTime.Now;
      try {
        command = CreateCommand();
        command.CommandText = sql;
        reader = command.ExecuteReader();
        if (reader.Read()) {
          if (reader[0] != System.DBNull.Value) {
            date = System.Convert.ToDateTime(reader[0]);
          }
        }
        return new System.DateTime(date.Year, date.Month, date.Day);
      } finally {
        if (reader != null) {
          reader.Close();
        }
        if (command != null) {
          command.Dispose();
        }
      }
    }
    /// <summary>
    /// Clearing dsCatalogos forces GetCatalog to reload instead of reusing a cached set. Nothing is
    /// caught, so a failure reaches the caller as an exception, and a normal return is always true.
    /// </summary>
    public override bool TestConnection() {
      dsCatalogos = null;
      GetCatalog();
      return true;
    }
    /// <summary>
    /// With no Connection yet, this opens one and loads the per-connection state in a fixed order.
    /// The catalog version, catalog, permission hashtable, cache flag, parameter table and bounds
    /// all need the open Connection. The setup statement runs after every open, and dnIxManager is
    /// created only once. An existing but closed connection is simply reopened and given the setup
    /// statement again. Any other state goes straight to the base check.
    /// </summary>
    internal override void VerifyConnection() {
      if (Connection == null) {
        string connectionString = GetConnectionString;
        // Without a stored password or integrated security, GetConnectionString has already done
        // its own PasswordManager lookup and appended credentials. This branch looks them up again
        // and appends a further user and password segment.
        if (!storePassword && !useIntegratedSecurity) {
          Bratetia.Preferences.PasswordData passwordData = Bratetia.Preferences.PasswordManager.GetPasswordData(Internals.EmbeddedDataLoader.di(75787), ToString(), ServerBD + Internals.EmbeddedDataLoader.di(13064) + DB);
          connectionString = connectionString + Internals.EmbeddedDataLoader.di(78994) + passwordData.User + Internals.EmbeddedDataLoader.di(11111) + passwordData.Password;
          System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString);
          sqlConnection.Open();
          Connection = sqlConnection;
          // CatalogBuilder must share the newly opened connection, so it is updated whenever
          // Connection is replaced.
          if (CatalogBuilder != null) {
            CatalogBuilder.ICon = Connection;
          }
        }
        else {
          System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(connectionString);
          sqlConnection.Open();
          Connection = sqlConnection;
          if (CatalogBuilder != null) {
            CatalogBuilder.ICon = Connection;
          }
        }
        BatchCounter = GetDbCatalogVersion();
        dsCatalogos = GetCatalog();
        hashPermisos = UtilidadesBD.BuildKeyHashtable(Connection, dsCatalogos.Tables[Internals.EmbeddedDataLoader.di(195)]);
        isCacheDatabase = UtilidadesBD.CheckConnectionFlag(Connection);
        dtDnParameters = UtilidadesBD.LoadTableFromConnection(Connection);
        cajaGenerada = UtilidadesBD.ParseBounds(dtDnParameters);
        ExecuteSql(Internals.EmbeddedDataLoader.di(79013));
        if (dnIxManager == null) {
          dnIxManager = new AlphanumericDnixManager(this);
        }
        // catalogChanged starts true in the constructor and is cleared only here, when the catalog
        // flag row is set.
        if (IsCatalogFlagSet()) {
          catalogChanged = false;
        }
      }
      else if (Connection.State == System.Data.ConnectionState.Closed) {
        Connection.Open();
        ExecuteSql(Internals.EmbeddedDataLoader.di(79013));
      }
      base.VerifyConnection();
    }
    /// <summary>
    /// Checks credentials by opening and immediately disposing a separate connection. An open
    /// failure propagates to the caller. When the password is stored, the connection string's own
    /// credentials are used and the arguments are not appended. Connection is never changed.
    /// </summary>
    internal override void SetCredentials(string userName, string password) {
      string connectionString = GetConnectionString;
      if (!storePassword) {
        Internals.ProxyCredentials credentials = Internals.ProxyCredentials.GetProxyCredentials(this, userName, password);
        connectionString = connectionString + Internals.EmbeddedDataLoader.di(78994) + credentials.UserName + Internals.EmbeddedDataLoader.di(11111) + credentials.Password;
      }
      using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(connectionString)) {
        connection.Open();
      }
    }
    /// <summary>
    /// Returns the first column of the first row as text, or an empty string when the query returns
    /// no row. Any failure reconnects through HandleReaderFailure and is rethrown. A
    /// ThreadAbortException is also logged first.
    /// </summary>
    internal override string GetCodelistKey() {
      string sql = Internals.EmbeddedDataLoader.di(79050);
      string key = "";
      System.Data.SqlClient.SqlCommand command = (System.Data.SqlClient.SqlCommand)CreateCommand();
      System.Data.SqlClient.SqlDataReader reader = null;
      try {
        try {
          command.Connection = (System.Data.SqlClient.SqlConnection)Connection;
          command.CommandText = sql;
          reader = command.ExecuteReader();
          if (reader.Read()) {
            key = reader[0].ToString();
          }
        } catch (System.Threading.ThreadAbortException abortException) {
          DataDispatcher.ErrorLogin(abortException);
          HandleReaderFailure();
          throw;
        } catch (System.Exception) {
          HandleReaderFailure();
          throw;
        }
      } finally {
        if (reader != null) {
          reader.Close();
        }
        if (command != null) {
          command.Dispose();
        }
      }
      return key;
    }
    /// <summary>
    /// True only when the first column of the first row parses to exactly 1. No row gives false. A
    /// value that is not an integer makes int.Parse throw, which is handled like any query failure:
    /// reconnect, then rethrow.
    /// </summary>
    internal override bool CanExecuteQuery() {
      string sql = Internals.EmbeddedDataLoader.di(79073);
      int value = 0;
      System.Data.SqlClient.SqlCommand command = (System.Data.SqlClient.SqlCommand)CreateCommand();
      System.Data.SqlClient.SqlDataReader reader = null;
      try {
        try {
          command.Connection = (System.Data.SqlClient.SqlConnection)Connection;
          command.CommandText = sql;
          reader = command.ExecuteReader();
          if (reader.Read()) {
            value = int.Parse(reader[0].ToString());
          }
        } catch (System.Threading.ThreadAbortException abortException) {
          DataDispatcher.ErrorLogin(abortException);
          HandleReaderFailure();
          throw;
        } catch (System.Exception) {
          HandleReaderFailure();
          throw;
        }
      } finally {
        if (reader != null) {
          reader.Close();
        }
        if (command != null) {
          command.Dispose();
        }
      }
      return value == 1;
    }
    /// <summary>
    /// Close errors are ignored, but Open is not guarded. If reopening fails, that exception
    /// replaces the one the caller was handling. The setup statement is rerun because the new
    /// session does not have it.
    /// </summary>
    internal override void HandleReaderFailure() {
      try {
        Connection.Close();
      } catch {}
      Connection.Open();
      ExecuteSql(Internals.EmbeddedDataLoader.di(79013));
    }
    internal override void CloseConnection() {
      try {
        Connection.Close();
      } catch {}
    }
    /// <summary>
    /// Only reopens a connection that is not open; a connection that is already open is left as it
    /// is.
    /// </summary>
    internal override void ResetCommandState() {
      if (Connection.State != System.Data.ConnectionState.Open) {
        Connection.Open();
      }
    }
    /// <summary>
    /// Opens the connection if needed, then stores the transaction. CreateCommand, CreateAdapter
    /// and InsertTable attach it until commit or rollback clears it.
    /// </summary>
    public override void OpenTransaction() {
      if (Connection.State != System.Data.ConnectionState.Open) {
        Connection.Open();
      }
      Transaction = Connection.BeginTransaction();
    }
    /// <summary>
    /// Committing with no open transaction does nothing. Transaction is cleared only after Commit
    /// returns, so a failed commit leaves it set.
    /// </summary>
    public override void CommitTransaction() {
      if (Transaction != null) {
        Transaction.Commit();
        Transaction = null;
      }
    }
    /// <summary>
    /// Rollback errors are ignored and Transaction is always cleared, so a later OpenTransaction
    /// starts fresh.
    /// </summary>
    public override void RollbackTransaction() {
      if (Transaction != null) {
        try {
          try {
            Transaction.Rollback();
          } catch {}
        } finally {
          Transaction = null;
        }
      }
    }
    /// <summary>
    /// Fills a table through the given adapter and always disposes that adapter, so callers must
    /// not reuse it. A column-less table whose name parses as a number, for example "42", first
    /// gets its columns from GetTableStructure(42). Two special column names are given a fixed type
    /// whatever their source type. An empty result loads the source schema so the table still has
    /// columns.
    /// </summary>
    internal override void FillTable(System.Data.IDataAdapter dataAdapter, System.Data.DataTable table) {
      System.Data.SqlClient.SqlDataAdapter adapter = (System.Data.SqlClient.SqlDataAdapter)dataAdapter;
      // Exposes the running command so CancelCurrentRequest can cancel it while Fill is in
      // progress.
      currentCommand = adapter.SelectCommand;
      try {
        try {
          table.BeginLoadData();
          long tableId;
          if (table.Columns.Count == 0) {
            if (long.TryParse(table.TableName, out tableId)) {
              System.Data.DataTable structure = GetTableStructure(tableId);
              table.Columns.Clear();
              foreach (System.Data.DataColumn column in structure.Columns) {
                if (column.ColumnName.ToUpper() == Internals.EmbeddedDataLoader.di(1827) || column.ColumnName.ToUpper() == Internals.EmbeddedDataLoader.di(1702)) {
                  table.Columns.Add(new System.Data.DataColumn(column.ColumnName, System.Type.GetType(Internals.EmbeddedDataLoader.di(5935))));
                }
                else {
                  table.Columns.Add(new System.Data.DataColumn(column.ColumnName, column.DataType));
                }
              }
            }
          }
          adapter.Fill(table);
          table.EndLoadData();
          if (table.Rows.Count == 0) {
            adapter.FillSchema(table, System.Data.SchemaType.Source);
          }
        } catch (System.Data.SqlClient.SqlException sqlException) {
          // The exception is swallowed and the table emptied only when all of these hold: no
          // transaction is open, ErrorCode equals the shown value, and either Class is 11 or
          // Number is 0. Everything else is rethrown.
          if (hayTransaccion || sqlException.ErrorCode != -2146232060 || sqlException.Class != 11 && sqlException.Number != 0) {
            throw;
          }
          table.Rows.Clear();
        } catch (System.Threading.ThreadAbortException abortException) {
          DataDispatcher.ErrorLogin(abortException);
          if (adapter.SelectCommand != null) {
            if (adapter.SelectCommand.Connection.State == System.Data.ConnectionState.Open) {
              adapter.SelectCommand.Cancel();
            }
          }
          throw;
        }
      } finally {
        adapter.Dispose();
        currentCommand = null;
      }
    }
    /// <summary>
    /// Every command created here is bound to the open transaction, if any, and uses the configured
    /// TimeOut.
    /// </summary>
    internal override System.Data.IDbCommand CreateCommand() {
      System.Data.SqlClient.SqlCommand command = (System.Data.SqlClient.SqlCommand)Connection.CreateCommand();
      if (Transaction != null) {
        command.Transaction = (System.Data.SqlClient.SqlTransaction)Transaction;
      }
      command.CommandTimeout = commandTimeout;
      return command;
    }
    internal override System.Data.IDataParameter CreateParameter() {
      return new System.Data.SqlClient.SqlParameter();
    }
    /// <summary>
    /// When typeName equals a marker string, the SQL type comes from the value's runtime type name,
    /// such as "System.Int32". Otherwise it comes from typeName itself. ToOleDbType throws for any
    /// unmapped name. The parameter is tied to the column through SourceColumn, and its name uses
    /// the provider prefix.
    /// </summary>
    internal override void AddCommandParameter(System.Data.IDbCommand command, string typeName, string columnName, object value) {
      System.Data.SqlClient.SqlParameter parameter = new System.Data.SqlClient.SqlParameter();
      if (typeName == Internals.EmbeddedDataLoader.di(74038)) {
        parameter.SqlDbType = (System.Data.SqlDbType)ToOleDbType(value.GetType().ToString());
      }
      else {
        parameter.SqlDbType = (System.Data.SqlDbType)ToOleDbType(typeName);
      }
      parameter.Value = value;
      parameter.ParameterName = GetParameterPrefix() + columnName;
      parameter.SourceColumn = columnName;
      ((System.Data.SqlClient.SqlCommand)command).Parameters.Add(parameter);
    }
    internal override System.Data.IDbCommand GetSelectCommand(System.Data.IDataAdapter adapter) {
      return ((System.Data.SqlClient.SqlDataAdapter)adapter).SelectCommand;
    }
    /// <summary>
    /// Builds an adapter on the shared connection with the configured timeout, enlisted in the
    /// current transaction if one is open.
    /// </summary>
    internal override System.Data.IDataAdapter CreateAdapter(string sql) {
      System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(sql, (System.Data.SqlClient.SqlConnection)Connection);
      adapter.SelectCommand.CommandTimeout = commandTimeout;
      if (Transaction != null) {
        adapter.SelectCommand.Transaction = (System.Data.SqlClient.SqlTransaction)Transaction;
      }
      return adapter;
    }
    /// <summary>
    /// The commands are generated with column names as parameter names and are then cloned. When
    /// the update text contains both marker strings, both the update and delete commands are cut 7
    /// characters past a third marker and a fixed ending is appended. The rebuilt commands replace
    /// the adapter's own. The batch size comes from fetchLimit, and Update returns the number of
    /// rows it changed.
    /// </summary>
    internal override int UpdateTable(System.Data.DataTable table, System.Data.IDataAdapter dataAdapter) {
      System.Data.SqlClient.SqlDataAdapter adapter = dataAdapter as System.Data.SqlClient.SqlDataAdapter;
      System.Data.SqlClient.SqlCommandBuilder builder = new System.Data.SqlClient.SqlCommandBuilder(adapter);
      System.Data.SqlClient.SqlCommand updateCommand = builder.GetUpdateCommand(true).Clone();
      System.Data.SqlClient.SqlCommand deleteCommand = builder.GetDeleteCommand(true).Clone();
      if (updateCommand.CommandText.IndexOf(Internals.EmbeddedDataLoader.di(79116)) >= 0) {
        if (updateCommand.CommandText.IndexOf(Internals.EmbeddedDataLoader.di(79131)) >= 0) {
          int position = updateCommand.CommandText.IndexOf(Internals.EmbeddedDataLoader.di(48539));
          string commandText = updateCommand.CommandText.Substring(0, position + 7);
          commandText += Internals.EmbeddedDataLoader.di(79156);
          updateCommand.CommandText = commandText;
          adapter.UpdateCommand = null;
          adapter.UpdateCommand = updateCommand;
          position = deleteCommand.CommandText.IndexOf(Internals.EmbeddedDataLoader.di(48539));
          commandText = deleteCommand.CommandText.Substring(0, position + 7);
          commandText += Internals.EmbeddedDataLoader.di(79156);
          deleteCommand.CommandText = commandText;
          adapter.DeleteCommand = null;
          adapter.DeleteCommand = deleteCommand;
        }
      }
      adapter.UpdateBatchSize = fetchLimit;
      return adapter.Update(table);
    }
    /// <summary>
    /// Bulk-inserts only rows in the Added state into the table with the DataTable's name, checking
    /// constraints, firing triggers and joining the current transaction. Each column maps to its
    /// catalog name, or to itself when the catalog returns an empty string. The return value counts
    /// every row in the table, including rows that were not written.
    /// </summary>
    internal override int InsertTable(System.Data.DataTable table, System.Data.IDataAdapter adapter) {
      using (System.Data.SqlClient.SqlBulkCopy bulkCopy = new System.Data.SqlClient.SqlBulkCopy((System.Data.SqlClient.SqlConnection)Connection, System.Data.SqlClient.SqlBulkCopyOptions.CheckConstraints | System.Data.SqlClient.SqlBulkCopyOptions.FireTriggers, (System.Data.SqlClient.SqlTransaction)Transaction)) {
        bulkCopy.DestinationTableName = table.TableName;
        bulkCopy.BulkCopyTimeout = commandTimeout;
        int index = 0;
        while (index < table.Columns.Count) {
          string sourceColumn = table.Columns[index].ColumnName;
          string destinationColumn = GetCatalogValue(table.TableName, sourceColumn);
          if (destinationColumn == "") {
            destinationColumn = sourceColumn;
          }
          System.Data.SqlClient.SqlBulkCopyColumnMapping mapping = new System.Data.SqlClient.SqlBulkCopyColumnMapping(sourceColumn, destinationColumn);
          bulkCopy.ColumnMappings.Add(mapping);
          index++;
        }
        // Tables that contain the marked column use smaller batches of 3000 rows; all others use
        // batches of 5000.
        if (table.Columns[Internals.EmbeddedDataLoader.di(20948)] != null) {
          bulkCopy.BatchSize = 3000;
        }
        else {
          bulkCopy.BatchSize = 5000;
        }
        bulkCopy.WriteToServer(table, System.Data.DataRowState.Added);
        // In test mode each insert pauses for one second.
        if (DataDispatcher.EnPruebas) {
          System.Threading.Thread.Sleep(1000);
        }
        bulkCopy.Close();
      }
      return table.Rows.Count;
    }
    /// <summary>
    /// Returns the same string as GetParameterPrefix.
    /// </summary>
    internal override string GetCurrentTimestamp() {
      return Internals.EmbeddedDataLoader.di(74144);
    }
    internal override string GetParameterPrefix() {
      return Internals.EmbeddedDataLoader.di(74144);
    }
    /// <summary>
    /// Wraps the name in two fixed delimiters and does not check what is inside it.
    /// </summary>
    internal override string FormatIdentifier(string identifier) {
      return Internals.EmbeddedDataLoader.di(79292) + identifier + Internals.EmbeddedDataLoader.di(6807);
    }
    /// <summary>
    /// Builds a date literal from two separately formatted parts of the same value, wrapped in
    /// fixed text.
    /// </summary>
    internal override string FormatDate(System.DateTime date) {
      return Internals.EmbeddedDataLoader.di(79295) + date.ToString(Internals.EmbeddedDataLoader.di(74216)) + Internals.EmbeddedDataLoader.di(2289) + date.ToString(Internals.EmbeddedDataLoader.di(74235)) + Internals.EmbeddedDataLoader.di(79332);
    }
    /// <summary>
    /// Despite its name, this returns SqlDbType values. The 11-entry lookup is built on first use
    /// and stored in a shared static, so every later call and instance reuses it. A null or unknown
    /// name throws an exception with a translated message that includes the name. The type name
    /// FillTable assigns to its two special columns maps to BigInt here.
    /// </summary>
    internal override object ToOleDbType(string typeName) {
      if (typeName != null) {
        if (Internals.LookupTables.ErrorIndexes == null) {
          System.Collections.Generic.Dictionary<string, int> indexes = new System.Collections.Generic.Dictionary<string, int>(11);
          indexes.Add(Internals.EmbeddedDataLoader.di(7137), 0);
          indexes.Add(Internals.EmbeddedDataLoader.di(5321), 1);
          indexes.Add(Internals.EmbeddedDataLoader.di(7027), 2);
          indexes.Add(Internals.EmbeddedDataLoader.di(7056), 3);
          indexes.Add(Internals.EmbeddedDataLoader.di(7106), 4);
          indexes.Add(Internals.EmbeddedDataLoader.di(22624), 5);
          indexes.Add(Internals.EmbeddedDataLoader.di(5935), 6);
          indexes.Add(Internals.EmbeddedDataLoader.di(6258), 7);
          indexes.Add(Internals.EmbeddedDataLoader.di(6123), 8);
          indexes.Add(Internals.EmbeddedDataLoader.di(7164), 9);
          indexes.Add(Internals.EmbeddedDataLoader.di(7079), 10);
          Internals.LookupTables.ErrorIndexes = indexes;
        }
        int index;
        if (Internals.LookupTables.ErrorIndexes.TryGetValue(typeName, out index)) {
          switch (index) {
            case 0:
              return System.Data.SqlDbType.Float;
            case 1:
              return System.Data.SqlDbType.Text;
            case 2:
              return System.Data.SqlDbType.Bit;
            case 3:
              return System.Data.SqlDbType.TinyInt;
            case 4:
              return System.Data.SqlDbType.DateTime;
            case 5:
              return System.Data.SqlDbType.Decimal;
            case 6:
              return System.Data.SqlDbType.BigInt;
            case 7:
              return System.Data.SqlDbType.Int;
            case 8:
              return System.Data.SqlDbType.SmallInt;
            case 9:
              return System.Data.SqlDbType.Real;
            case 10:
              return System.Data.SqlDbType.Image;
          }
        }
      }
      throw new System.Exception(string.Format(Bratetia.Globalization.Translator.T(Internals.EmbeddedDataLoader.di(79345)), typeName));
    }
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.Category("Internal")]
    public override string ToString() {
      if (serverAlias != null) {
        if (serverAlias.Length > 0) {
          return serverAlias;
        }
      }
      return Internals.EmbeddedDataLoader.di(79408);
    }
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.Category("Internal")]
    public override string Category {
      get {
        return Internals.EmbeddedDataLoader.di(11533);
      }
    }
    [System.ComponentModel.Category("Behavior")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Description("Descripcion de este acceso")]
    [System.ComponentModel.Browsable(false)]
    public override string AccessDescription {
      get {
        if (serverBD != null && serverBD.Length > 0) {
          return Internals.EmbeddedDataLoader.di(79433) + serverBD + Internals.EmbeddedDataLoader.di(79474) + database;
        }
        return Internals.EmbeddedDataLoader.di(79483);
      }
    }
    /// <summary>
    /// Always returns null; no bounds are computed here.
    /// </summary>
    public double[] Box() {
      return null;
    }
    [System.ComponentModel.Description("Indique el nombre, o la dirección IP, del servidor de BD")]
    [System.ComponentModel.DisplayName("Servidor de la BD")]
    [System.ComponentModel.Category("Conexión")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    public string ServerBD {
      get {
        return serverBD;
      }
      set {
        serverBD = value;
      }
    }
    [System.ComponentModel.DisplayName("Nombre Corto")]
    [System.ComponentModel.Category("General")]
    [System.ComponentModel.Description("Alias, o nombre breve y significativo con el que se desea nombrar a esta conexión.\nSi se define, será el nombre que se mostrará cuando el sistema le quiera informar sobre esta conexión")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    public override string ServerAlias {
      get {
        return serverAlias;
      }
      set {
        serverAlias = value;
      }
    }
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Description("Descripción abreviada de esta conexión y los datos que contiene")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Category("General")]
    [System.ComponentModel.DisplayName("Descripción")]
    public override string Description {
      get {
        return description;
      }
      set {
        description = value;
      }
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.DisplayName("Nombre de la BD")]
    [System.ComponentModel.Category("Conexión")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Description("Base de Datos")]
    public string DB {
      get {
        return database;
      }
      set {
        database = value;
      }
    }
    [System.ComponentModel.Description("Indique si desea utilizar la autenticación integrada de Windows")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.DisplayName("Autenticación de Windows")]
    [System.ComponentModel.Category("Conexión")]
    public bool UseIntegratedSecurity {
      get {
        return useIntegratedSecurity;
      }
      set {
        useIntegratedSecurity = value;
      }
    }
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Description("Usuario que se utilizará para abrir esta conexión")]
    [System.ComponentModel.DisplayName("Usuario")]
    [System.ComponentModel.Category("Conexión")]
    public string User {
      get {
        return user;
      }
      set {
        user = value;
      }
    }
    [System.ComponentModel.DisplayName("Password")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Description("Password")]
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.Category("Conexión")]
    public string Password {
      get {
        return encryptedPassword;
      }
      set {
        encryptedPassword = Bratetia.Cryptography.CryptographyUtils.EncryptString(value, DataDispatcher.GetDefaultLabel());
      }
    }
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Description("Tiempo de espera para cada petición en segundos")]
    [System.ComponentModel.Category("Conexión")]
    [System.ComponentModel.DisplayName("Tiempo de espera máximo")]
    public int TimeOut {
      get {
        return commandTimeout;
      }
      set {
        commandTimeout = value;
      }
    }
    [System.ComponentModel.Category("Conexión")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.DisplayName("Almacenar el password")]
    [System.ComponentModel.Description("Indique si desea guardar el password encriptado en el mismo fichero de configuración. o bien desea que se le pida el password cuando se vaya a abrir la conexión a la BD. Es más seguro no almacenar el password en el fichero.")]
    public bool StorePassword {
      get {
        return storePassword;
      }
      set {
        storePassword = value;
      }
    }
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Description("Número maximo de registros de entidades puntuales que se leerán.\nPonga 0 para que no exista límite")]
    [System.ComponentModel.DisplayName("Máximo Elementos Puntuales")]
    [System.ComponentModel.Category("Limitaciones")]
    public override int numMaximoPuntuales {
      get {
        return maxPointRecords;
      }
      set {
        maxPointRecords = value;
      }
    }
    [System.ComponentModel.Category("Limitaciones")]
    [System.ComponentModel.Description("Número maximo de registros de entidades no puntuales que se leerán.\nPonga 0 para que no exista límite")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DisplayName("Máximo Elementos No Puntuales")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    public override int numMaximoOtros {
      get {
        return maxOtherRecords;
      }
      set {
        maxOtherRecords = value;
      }
    }
    [System.ComponentModel.Category("Internal")]
    [System.ComponentModel.Browsable(false)]
    public string GetConnectionString {
      get {
        string suffix = Internals.EmbeddedDataLoader.di(79568) + defaultText.ToUpper().Trim();
        if (useIntegratedSecurity) {
          return Internals.EmbeddedDataLoader.di(10794) + serverBD + Internals.EmbeddedDataLoader.di(10819) + database + Internals.EmbeddedDataLoader.di(79607) + suffix;
        }
        string connectionString = Internals.EmbeddedDataLoader.di(10794) + serverBD + Internals.EmbeddedDataLoader.di(10819) + database + Internals.EmbeddedDataLoader.di(79785) + suffix;
        string currentPassword;
        if (storePassword) {
          currentPassword = Bratetia.Cryptography.CryptographyUtils.DecryptString(encryptedPassword, DataDispatcher.GetDefaultLabel());
        }
        else {
          Bratetia.Preferences.PasswordData passwordData = Bratetia.Preferences.PasswordManager.GetPasswordData(Internals.EmbeddedDataLoader.di(75787), ToString(), ServerBD + Internals.EmbeddedDataLoader.di(13064) + DB);
          Bratetia.Preferences.PasswordManager.StorePasswordAtHash(ServerBD + Internals.EmbeddedDataLoader.di(13064) + DB, passwordData);
          User = passwordData.User;
          currentPassword = passwordData.Password;
        }
        return connectionString + Internals.EmbeddedDataLoader.di(78994) + user + Internals.EmbeddedDataLoader.di(11111) + currentPassword;
      }
    }
    /// <summary>
    /// Clears the cached password for this server and database, then forces a full reconnect by
    /// dropping Connection. An SqlException is shown in a message box and returns false. Any other
    /// exception propagates.
    /// </summary>
    internal override bool SupportsCodelistCache() {
      Bratetia.Preferences.PasswordManager.ClearPasswordAtHash(ServerBD + Internals.EmbeddedDataLoader.di(13064) + DB);
      try {
        Connection = null;
        VerifyConnection();
      } catch (System.Data.SqlClient.SqlException sqlException) {
        System.Windows.Forms.MessageBox.Show(Internals.EmbeddedDataLoader.di(79915) + serverBD + Internals.EmbeddedDataLoader.di(79960) + sqlException.Message, Internals.EmbeddedDataLoader.di(74579));
        return false;
      }
      return true;
    }
    /// <summary>
    /// Edits this instance in the modal form and reports how the dialog was closed.
    /// </summary>
    public override System.Windows.Forms.DialogResult EditarAtributos() {
      Internals.SqlConnectionForm form = new Internals.SqlConnectionForm(this);
      form.ShowDialog();
      return form.DialogResult;
    }
    [System.ComponentModel.Category("Internal")]
    [System.ComponentModel.Browsable(false)]
    public override bool Singleton {
      get {
        return false;
      }
    }
    public override int Priority() {
      return 5;
    }
    public override string GetTypeUbication() {
      return Internals.EmbeddedDataLoader.di(45501);
    }
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.Category("Internal")]
    public override bool IsLocal {
      get {
        return true;
      }
    }
    /// <summary>
    /// Only has an effect while FillTable is running; at any other time currentCommand is null and
    /// nothing happens.
    /// </summary>
    public void CancelCurrentRequest() {
      if (currentCommand != null) {
        currentCommand.Cancel();
      }
    }
  }
}
