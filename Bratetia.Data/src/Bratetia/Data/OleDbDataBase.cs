/*
 * An OleDb-backed data source that plugs into ProxyServerSql by supplying the OleDb-specific
 * pieces the base class calls: the connection, commands, adapters, parameters, date and timestamp
 * text, and type mapping. The first VerifyConnection opens an OleDbConnection from the string held
 * in an OleDbConnectionString, then loads the catalog, permissions, connection flag, parameters
 * and bounds. It also copies the provider name that GetParameterPrefix, GetCurrentTimestamp and
 * FormatDate branch on. Calcularclave reserves blocks of ids through a counter row, re-reading and
 * retrying while its update affects no rows. The attributed properties are what a property grid
 * shows, and ConnectionString is edited through OleDbConnectionStringTypeEditor.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using Bratetia.Spatial;
using Bratetia.Data;
using Bratetia.Data.Internal;
using Internals;

namespace Bratetia.Data
{
    /// <summary>
    /// Also implements ICacheManager, and isCache reports the flag read from the database on first
    /// connection.
    /// </summary>
    public class OleDbDataBase : ProxyServerSql, ICacheManager
    {
        private string m_sServer;
        private string m_sAlias;
        private string m_sDescripcion;
        private int m_numMaximoPuntuales;
        private int m_numMaximoOtros;
        /// <summary>
        /// Starts as an empty OleDbConnectionString, so the getters that read through it have an
        /// object before anything is assigned.
        /// </summary>
        OleDbConnectionString m_ocsConnectionString = new OleDbConnectionString();
        /// <summary>
        /// Drives the provider-specific formatting methods; it is filled from
        /// m_ocsConnectionString.Provider only when VerifyConnection builds a new connection, or
        /// directly through the Provider property.
        /// </summary>
        private string m_sProvider = "";
        /// <summary>
        /// Stays false until VerifyConnection reads it with UtilidadesBD.CheckConnectionFlag.
        /// </summary>
        bool m_bAttachToCache;
        public OleDbDataBase()
        {
            catalogChanged = true;
        }
        public override bool isCache
        {
            get { return m_bAttachToCache; }
        }
        internal override System.DateTime GetServerDate()
        {
            // Uses the local machine clock, not the database, and drops the time part, so 14:30
            // today yields today at 00:00.
            DateTime Today = System.DateTime.Now;
            return new DateTime(Today.Year, Today.Month, Today.Day);
        }
        public override bool TestConnection()
        {
            // Any exception from GetCatalog propagates to the caller; when none is thrown, the
            // result is true.
            DataSet dsBaseDatos = GetCatalog();
            return true;
        }
        /// <summary>
        /// Hace efectiva la conexión
        /// </summary>
        internal override void VerifyConnection()
        {
            #region Conexión
            // The full setup runs only while Connection is null; afterwards a call only reopens a
            // closed connection and reloads nothing.
            if (Connection == null)
            {
                string s = GetConnectionString;
                OleDbConnection oleDbConnection = new OleDbConnection(GetConnectionString);
                // Open runs before Connection is assigned, so if it throws, Connection stays null
                // and the next call repeats the whole setup.
                oleDbConnection.Open();
                Connection = oleDbConnection;

                if (CatalogBuilder != null)
                {
                    CatalogBuilder.ICon = Connection;
                }
                // These loaders all take Connection, so they must follow its assignment;
                // ParseBounds reads dtDnParameters and so must follow the load just before it.
                BatchCounter = GetDbCatalogVersion();
                this.dsCatalogos = GetCatalog();
                hashPermisos = UtilidadesBD.BuildKeyHashtable(Connection, dsCatalogos.Tables[StringTable.di(195)]);
                m_bAttachToCache = UtilidadesBD.CheckConnectionFlag(Connection);
                dtDnParameters = UtilidadesBD.LoadTableFromConnection(Connection);
                cajaGenerada = UtilidadesBD.ParseBounds(dtDnParameters);
                // The provider is copied only here, so replacing or editing ConnectionString after
                // the first connection leaves m_sProvider unchanged unless Provider is set.
                m_sProvider = m_ocsConnectionString.Provider;
                if (dnIxManager == null)
                    dnIxManager = new AlphanumericDnixManager(this);
            }
            else if (Connection.State == ConnectionState.Closed)
            {
                // Reopening does not refresh the catalog, permissions or provider loaded on the
                // first connection.
                Connection.Open();
                if (CatalogBuilder != null)
                {
                    CatalogBuilder.ICon = Connection;
                }

            }
            #endregion
            // The base step runs in every path, after the connection has been created or reopened.
            base.VerifyConnection();
        }

        internal override void SetCredentials(string sConnection, string sSql)
        {
        }
        internal override void HandleReaderFailure()
        {
        }
        /// <summary>
        /// Connection is closed but kept, so a later VerifyConnection takes the reopen path rather
        /// than the full setup.
        /// </summary>
        internal override void CloseConnection()
        {
            Connection.Close();
        }
        internal override void ResetCommandState()
        {
            // Expects Connection to be closed; OleDbConnection.Open throws if the connection is
            // already open.
            Connection.Open();
        }
        internal override void FillTable(IDataAdapter ida, DataTable dt)
        {
            OleDbDataAdapter da = (OleDbDataAdapter)ida;
            try
            {
                dt.BeginLoadData();

                long lNLayer = 0;
                // Columns are prebuilt only for an empty table whose name parses as a layer
                // number. For example, a table named "12" gets the structure from
                // GetTableStructure(12), while a non-numeric name leaves the adapter to infer the
                // columns.
                if (dt.Columns.Count == 0)
                {
                    if (long.TryParse(dt.TableName, out lNLayer))
                    {
                        DataTable dtInfo = GetTableStructure(lNLayer);
                        dt.Columns.Clear();
                        foreach (DataColumn dc in dtInfo.Columns)
                        {
                            // Two specific column names get a fixed type from the string table
                            // instead of the type reported by the layer structure.
                            if (dc.ColumnName.ToUpper() == StringTable.di(1827) || dc.ColumnName.ToUpper() == StringTable.di(1702))
                            {
                                dt.Columns.Add(new DataColumn(dc.ColumnName, Type.GetType(StringTable.di(5935))));
                            }
                            else
                            {
                                dt.Columns.Add(new DataColumn(dc.ColumnName, dc.DataType));
                            }
                        }
                    }
                }

                int n = da.Fill(dt);
                dt.EndLoadData();
                // When the query returns no rows, FillSchema adds the source schema, so an empty
                // result still has the source's columns.
                if (dt.Rows.Count == 0)
                {
                    DataTable db=da.FillSchema(dt, System.Data.SchemaType.Source);
                }
            }
            catch (System.Threading.ThreadAbortException eThread)
            {
                // On a thread abort the error is logged and a running select is cancelled while
                // its connection is open, and then the abort is rethrown.
                DataDispatcher.ErrorLogin(eThread);
                //Parar el comando actual
                if (da.SelectCommand != null)
                    if (da.SelectCommand.Connection.State == ConnectionState.Open)
                        da.SelectCommand.Cancel();
                throw;
            }
            finally
            {
                // The adapter is disposed here in every path, so a caller cannot reuse the adapter
                // it passed in.
                da.Dispose();
            }

        }
        internal override IDbCommand CreateCommand()
        {
            // The command is enlisted in the current Transaction when one exists and gets the
            // shared commandTimeout, matching CreateAdapter.
            OleDbCommand odc = (OleDbCommand)Connection.CreateCommand();
            if (Transaction != null)
                odc.Transaction = (OleDbTransaction)Transaction;
            odc.CommandTimeout = commandTimeout;
            return odc;
        }
        internal override IDataParameter CreateParameter()
        {
            return new OleDbParameter();
        }
        internal override void AddCommandParameter(IDbCommand idc, string sTipoCampo, string sNombreCampo, object oValor)
        {
            OleDbParameter odp = new OleDbParameter();

            // For one marker type string, the OleDb type comes from the runtime type name of
            // oValor, so a null value throws in this branch.
            if (sTipoCampo == StringTable.di(74038))
                odp.OleDbType = (OleDbType)ToOleDbType(oValor.GetType().ToString());
            else
                odp.OleDbType = (OleDbType)ToOleDbType(sTipoCampo);
            odp.Value = oValor;
            // The name carries the provider-specific prefix, while SourceColumn keeps the bare
            // field name so adapters can map the parameter to its column.
            odp.ParameterName = GetParameterPrefix() + sNombreCampo;
            odp.SourceColumn = sNombreCampo;//Para los dataAdapter
            OleDbParameter ip = ((OleDbCommand)idc).Parameters.Add(odp);
        }
        internal override IDbCommand GetSelectCommand(IDataAdapter ida)
        {
            return ((OleDbDataAdapter)ida).SelectCommand;
        }


        internal override IDataAdapter CreateAdapter(string sSql)
        {
            // The adapter's select command gets the same timeout and transaction as the commands
            // from CreateCommand.
            OleDbDataAdapter da = new OleDbDataAdapter(sSql, (OleDbConnection)Connection);
            da.SelectCommand.CommandTimeout = commandTimeout;
            if (Transaction != null)
                da.SelectCommand.Transaction = (OleDbTransaction)Transaction;
            return da;
        }
        internal override int UpdateTable(DataTable dt, IDataAdapter ida)
        {
            OleDbDataAdapter da = ida as OleDbDataAdapter;
            // The command builder derives the insert command from the adapter's select command.
            OleDbCommandBuilder cb = new OleDbCommandBuilder(da);
            int nplus = -1;
            try
            {
                da.InsertCommand = cb.GetInsertCommand();
                // Records whether the generated insert text contains a certain marker, which
                // decides the message if Update then fails.
                nplus = da.InsertCommand.CommandText.IndexOf(StringTable.di(53));

                return da.Update(dt);
            }
            catch (System.Exception e)
            {
                // The fixed message is used only when the marker was found. Otherwise only the
                // original message is rethrown, and when GetInsertCommand itself fails, nplus is
                // still -1 and that path is taken.
                if (nplus >= 0)
                {
                    throw new System.Exception(StringTable.di(74065));
                }
                else
                    throw new System.Exception(e.Message);
            }
        }

        internal override int InsertTable(DataTable dt, IDataAdapter ida)
        {
            // Inserts use the same path as updates, since the adapter's Update applies each
            // pending row change.
            return UpdateTable(dt, ida);

        }
        internal override string FormatIdentifier(string idbpNom)
        {
            // Identifiers are passed through unchanged, without quoting.
            return idbpNom;
        }
        internal override string GetCurrentTimestamp()
        {
            // The first two providers share one value, the third has its own, and any other
            // m_sProvider value throws ArgumentException.
            if (m_sProvider == StringTable.di(73698))
                return StringTable.di(74144);
            else if (m_sProvider == StringTable.di(73728))
                return StringTable.di(74144);
            else if (m_sProvider == StringTable.di(73762))
                return StringTable.di(13064);
            else
                throw new System.ArgumentException(String.Format(Bratetia.Globalization.Translator.T(StringTable.di(74147)), m_sProvider));

        }
        internal override string GetParameterPrefix()
        {
            // The third provider uses no prefix, so its parameter names are the bare field names.
            if (m_sProvider == StringTable.di(73698))
                return StringTable.di(74144);
            else if (m_sProvider == StringTable.di(73728))
                return StringTable.di(74144);
            else if (m_sProvider == StringTable.di(73762))
                return "";
            else
                throw new System.ArgumentException(String.Format(Bratetia.Globalization.Translator.T(StringTable.di(74147)), m_sProvider));
        }

        internal override string FormatDate(DateTime datetime)
        {
            // Joins the date-format and time-format parts with a separator and wraps the result in
            // provider-specific delimiters. The first two providers use one delimiter on both
            // sides.
            if (m_sProvider == StringTable.di(73698))
                return StringTable.di(53) + datetime.ToString(StringTable.di(74216)) + StringTable.di(2289) + datetime.ToString(StringTable.di(74235)) + StringTable.di(53);
            else if (m_sProvider == StringTable.di(73728))
                return StringTable.di(2729) + datetime.ToString(StringTable.di(74216)) + StringTable.di(2289) + datetime.ToString(StringTable.di(74235)) + StringTable.di(2729);
            else if (m_sProvider == StringTable.di(73762))
                return StringTable.di(74252) + datetime.ToString(StringTable.di(74216)) + StringTable.di(2330) + datetime.ToString(StringTable.di(74235)) + StringTable.di(74271);
            else
                throw new System.ArgumentException(String.Format(Bratetia.Globalization.Translator.T(StringTable.di(74147)), m_sProvider));
        }
        internal override object ToOleDbType(string sTipoCampo)
        {
            // Maps the internal type names to OleDbType, and any unknown name throws; the result
            // is returned as object, so callers cast it, as AddCommandParameter does.
            switch (sTipoCampo)
            {
                case tunitsBd.stringdoble: return OleDbType.Double;
                case tunitsBd.stringcadena: return OleDbType.VarChar;
                case tunitsBd.stringbooleano: return OleDbType.Boolean;
                case tunitsBd.stringbyte: return OleDbType.TinyInt;
                case tunitsBd.stringfecha: return OleDbType.DBDate;
                case tunitsBd.stringdecimal: return OleDbType.Decimal;
                case tunitsBd.stringentero64: return OleDbType.BigInt;
                case tunitsBd.stringentero32: return OleDbType.Integer;
                case tunitsBd.stringentero16: return OleDbType.SmallInt;
                case tunitsBd.stringfloat: return OleDbType.Single;
                case tunitsBd.stringbinary: return OleDbType.Binary;
                default: throw new System.Exception(String.Format(Bratetia.Globalization.Translator.T(StringTable.di(74324)), sTipoCampo));
            }

        }
        public override string ToString()
        {
            // The alias is shown only when it is non-null and non-empty; otherwise a fixed text is
            // returned.
            if (this.m_sAlias != null)
                if (m_sAlias.Length > 0)
                    return m_sAlias;
            return StringTable.di(74385);
        }
        [
        Category("Internal"),
        Browsable(false)
        ]
        public override string Category
        {
            get { return StringTable.di(11533); }
        }
        [
        Editor(typeof(OleDbConnectionStringTypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
        Category("Conexión"),
        DisplayName("Cadena de conexión"),
        Browsable(true),
        Description("Definición de la conexión OleDb")
        ]
        public OleDbConnectionString ConnectionString
        {
            // In a property grid, the editor calls EditarAtributos on this same object, which
            // updates its string and its Provider.
            get { return m_ocsConnectionString; }
            // Replacing the object does not update m_sProvider; that happens only on a first
            // VerifyConnection or through Provider.
            set { m_ocsConnectionString = value; }
        }
        [
        Category("Behavior"),
        Browsable(false),
        Description("Descripcion de este acceso"),
        EditorBrowsable(EditorBrowsableState.Always)
        ]
        public override string AccessDescription
        {
            get
            {
                // A non-empty string is wrapped between two fixed texts; an empty one gives a
                // different fixed text.
                if (m_ocsConnectionString.ConnectionString.Length > 0)
                    return StringTable.di(74402) + m_ocsConnectionString.ConnectionString + StringTable.di(52685);
                else
                    return StringTable.di(74433);
            }
        }
        [
        Category("Internal"),
        Browsable(false)
        ]
        public string ServerBD
        {
            get { return m_sServer; }
            set { m_sServer = value; }
        }

        [
        Browsable(false),
        Category("Internal")
        ]
        public string Provider
        {
            get { return m_sProvider; }
            set { m_sProvider = value; }
        }
        [
        DisplayName("Nombre Corto"),
        EditorBrowsable(EditorBrowsableState.Always),
        Category("General"),
        Description("Alias, o nombre breve y significativo con el que se desea nombrar a esta conexión.\nSi se define, será el nombre que se mostrará cuando el sistema le quiera informar sobre esta conexión"),
        Browsable(true)
        ]
        public override string ServerAlias
        {
            get { return m_sAlias; }
            set { m_sAlias = value; }
        }

        [
        DisplayName("Descripción"),
        EditorBrowsable(EditorBrowsableState.Always),
        Category("General"),
        Browsable(true),
        Description("Descripción abreviada de esta conexión y los datos que contiene")
        ]
        public override string Description
        {
            get { return m_sDescripcion; }
            set { m_sDescripcion = value; }
        }

        [
        DisplayName("Máximo Elementos Puntuales"),
        EditorBrowsable(EditorBrowsableState.Always),
        Category("Limitaciones"),
        Browsable(true),
        Description("Número maximo de registros de entidades puntuales que se leerán.\nPonga 0 para que no exista límite")
        ]
        public override int numMaximoPuntuales
        {
            get { return m_numMaximoPuntuales; }
            set { m_numMaximoPuntuales = value; }
        }

        [
        DisplayName("Máximo Elementos No Puntuales"),
        EditorBrowsable(EditorBrowsableState.Always),
        Category("Limitaciones"),
        Browsable(true),
        Description("Número maximo de registros de entidades no puntuales que se leerán.\nPonga 0 para que no exista límite")
        ]
        public override int numMaximoOtros
        {
            get { return m_numMaximoOtros; }
            set { m_numMaximoOtros = value; }
        }
        /// <summary>
        /// Devuelve la cadena de conexión pura
        /// </summary>
        [
        Browsable(false),
        Category("Internal")
        ]
        public string GetConnectionString
        {
            // The raw string read through the wrapper; both VerifyConnection and
            // SupportsCodelistCache open their connections with it.
            get { return m_ocsConnectionString.ConnectionString; }
        }
        [
        Browsable(false),
        Category("Internal")
        ]
        public override bool Singleton
        {
            get { return false; }
        }
        [
        Browsable(false),
        Category("Internal")
        ]
        public override bool IsLocal
        {
            get { return true; }
        }
        internal override string GetCodelistKey()
        {
            return StringTable.di(64898);
        }
        internal override bool SupportsCodelistCache()
        {
            // Opens a separate connection only as a probe; it is closed at once and Connection is
            // not touched.
            OleDbConnection conn = new OleDbConnection(GetConnectionString);
            try
            {
                conn.Open();
            }
            catch (OleDbException e)
            {
                // Only an OleDbException is turned into a message box naming m_sServer and the
                // error, with a false result; other exceptions propagate.
                DialogResult a = MessageBox.Show(String.Format(Bratetia.Globalization.Translator.T(StringTable.di(74518)), m_sServer, e.Message), StringTable.di(74579));
                return false;
            }
            conn.Close();
            return true;
        }
        public override int Priority()
        {
            return 5;
        }
        internal override bool CanExecuteQuery()
        {
            return false;
        }

        public override string GetTypeUbication()
        {
            return StringTable.di(45508);
        }

        public override DialogResult EditarAtributos()
        {
            ConnectionEditorForm f = new ConnectionEditorForm(this);
            // The form edits this instance, and the result returned is the one the form sets.
            DialogResult Aceptar = f.ShowDialog();
            return f.DialogResult;
        }
        public override object GetAttributeLayer(long nLayer, string campoBusqueda, object clave, string nombreColumna)
        {
            return base.GetAttributeLayer(nLayer, campoBusqueda, clave, nombreColumna);
        }
        public override System.Data.DataRow GetLayerInfo(long numLayer)
        {
            return base.GetLayerInfo(numLayer);
        }

        internal override long GetRelationId(int cuantos, string campoClave, long clave_solicitada)
        {
            // Forwards the count and key field to Calcularclave, widening cuantos from int to
            // long.
            return Calcularclave(cuantos, campoClave);
        }
        /// <summary>
        /// Función para calcular un valor incremental a partir de los valores existentes en la tabla de claves generadas
        /// garantizando/verificando que será único en la BBDD aunque se esté con otros usuarios utilizando la misma BBDD al mismo tiempo.
        /// </summary>
        /// <param name="cuantos">Número de identificadores que se "reservarán" para su uso exclusivo.</param>                           
        /// <param name="campoclave">Campo clave para el que se generan los identificadores.</param>
        /// <returns></returns>
        private long Calcularclave(long cuantos, string campoclave)
        {
            long nuevoid = 0;
            string columna = campoclave.ToUpper();
            // A count of zero or less returns -1 without any database access.
            if (cuantos <= 0) return -1;
            // Any key field that starts with this name shares the counter row of that exact name.
            if (columna.StartsWith(StringTable.di(1702)))
            {
                if (columna != StringTable.di(1702))
                    columna = StringTable.di(1702);
            }
            // Single quotes are doubled because the name is placed inside a SQL string literal, so
            // O'X becomes O''X.
            columna = columna.Replace("'", "''");

            // Counts the counter rows for the column and creates a starting row when there are
            // none, so the read below finds a value.
            object odone = GetOneValueFromSelect(StringTable.di(74634) + columna + StringTable.di(2729), 0);
            if (Convert.ToInt32(odone) == 0)
            {
                ExecuteSql(StringTable.di(74739) + columna + StringTable.di(74860));
            }
            int filas = 0;
            // The update is built from both the new value and the value just read, and the loop
            // repeats while it affects no rows. A value that another session has already moved
            // past is therefore read again.
            while (filas == 0)
            {
                object o = GetOneValueFromSelect(StringTable.di(74869) + columna + StringTable.di(2729), -1, -1);

                nuevoid = Convert.ToInt64(o);
                // A -1 here is the default passed to GetOneValueFromSelect, returned when no value
                // is read, so the counter row is reported as missing.
                if (nuevoid == -1)
                {
                    throw new System.Exception(StringTable.di(74982) + columna + StringTable.di(2729));
                }
                // With nuevoid 100 and cuantos 5, the counter moves to 105 and this caller owns
                // ids 100 to 104.
                long idsiguiente = nuevoid + cuantos;

                filas = ExecuteSql(StringTable.di(75130) + idsiguiente + StringTable.di(75205) + columna + StringTable.di(75244) + nuevoid);
            }

            // Returns the first id of the reserved block.
            return nuevoid;
        }
    }
}
