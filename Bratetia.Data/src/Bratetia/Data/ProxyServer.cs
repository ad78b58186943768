using System;
using System.Data;
using Bratetia.Preferences;
using System.Collections;
using Bratetia.Geometry;
using Bratetia.SimpleControls;
using System.Data.Common;
using Bratetia.Network;
using Bratetia.Data.DataUtils;
using System.ComponentModel;
using Bratetia.Globalization;
using System.Windows.Forms;
using Bratetia.Spatial;

namespace Bratetia.Data
{
    public abstract class ProxyServer : GlobalizedObject
    {
        /// <summary>Catalogue tables geometry locking reads: no file holds their names, each stands for itself.</summary>
        public const string CAP_CATALOG = "CAP_CATALOG";
        public const string CAP_ORDERBYREFERENCELAYER = "CAP_ORDERBYREFERENCELAYER";
        //Desde esta clase se implementan todas las funciones del 
        //sistema de capas SIU que puede ser invocado externamente a la aplicación

        protected internal DataSet dsCatalogos;
        private long idUbicacion;
        public bool disabledTemporal;
        internal bool catalogChanged;
        internal long catalogHash;
        internal CodelistManager codelistManager;
        private GeometryStoragePrecision storagePrecision;
        private bool enabled = true;
        public UtilidadesBD _UtilBD = new UtilidadesBD();
        internal long cachedCatalogHash = -99L;
        private DateTime lastHashCheck = DateTime.Now;
        internal string defaultText = "";

        internal abstract int[] GetVersionsAtDate(long idLayer, string[] keys, string[] values, DateTime date);

        internal abstract DataSet GetDataWithCallback(long[] idLayers, int[] versions, DateTime date, DataCallBack dataCallBack, object parametros);

        internal abstract void SendChangesWithCallback(long[] idLayers, string[] verifyingAttributeName, string[] newAttributeValues, DateTime date, DataCallBack dataCallBack, object par, string keyDelete, string valueDelete, int version);
        internal abstract DataSet GetChangesDataSet(long[] idLayers, string[] verifyingAttributeName, string[] newAttributeValues, DateTime date, string codelistGeographicId, string codelistGeographicValueId, int idVersion);

        internal abstract DataSet GetChangesDataSet(long[] idLayers, string[] verifyingAttributeName, string[] newAttributeValues, DateTime date, string codelistGeographicId, string codelistGeographicValueId, int idVersion, bool onlyInEnvelope);

        /// <summary>
        /// Método utilizado por GeoConsulta para descargar datos de múltiples capas con información de resaltado y
        /// conservando las relaciones 
        /// </summary>
        internal abstract DataSet GetDataSetByLayers(long[] idLayers, long[] oids, DateTime date);

        internal abstract DataTable GetLayerDataTable(long layer, string[] attributeNames, string[] attributeValues, string token, DateTime date);

        internal abstract DataSet GetDataByVersions(long[] idLayers, int[] minVersions, int[] maxVersions, long[] firstPks, int[] numMaxRows);

        /// <summary>
        /// Recupera todos los datos propios del SIU.
        /// </summary>
        /// <returns>Objeto DataSet con los datos solicitados.</returns>
        public abstract DataSet GetCatalog();

        /// <summary>
        /// Indica si se puede establecer una conexión con la fuente de datos SIU.
        /// </summary>
        /// <returns>Si la fuente de datos responde</returns>
        public abstract bool TestConnection();

        internal abstract long GetRelationId(int tipoCon, string mensaje, long posibleId);

        /// <summary>
        /// Nombre de la categoría a la que pertenece esta conexión.
        /// </summary>
        public abstract string Category
        {
            get;
        }

        public abstract string AccessDescription
        {
            get;
        }

        internal abstract bool SupportsCodelistCache();

        /// <summary>
        /// Ventana de edición para los atributos de conexión de esta fuente
        /// </summary>
        /// <returns>El DialogResult de la edición de atributos</returns>
        public abstract DialogResult EditarAtributos();

        /// <summary>
        /// Boleano que indica si la conexión es única para que sólo pueda haber una conexión de este tipo.
        /// </summary>
        public abstract bool Singleton
        {
            get;
        }

        /// <summary>
        /// Alias de la fuente/servidor.
        /// No permite duplicados, nunca llega sin nada.
        /// Si se deja vacío un alias de servidor se genera uno automáticamente que es la concatenación 
        /// de su tipo y su IdUbicacion.
        /// Si se deja otro campo vacío, por defecto es su alias de servidor.
        /// El alias es modificable.
        /// </summary>
        public abstract string ServerAlias
        {
            get;
            set;
        }

        /// <summary>
        /// Descripción de la fuente/servidor.
        /// No permite duplicados, nunca llega sin nada.
        /// Si se deja vacío un alias de servidor se genera uno automáticamente que es la concatenación 
        /// de su tipo y su IdUbicacion.
        /// Si se deja otro campo vacío, por defecto es su alias de servidor.
        /// El alias es modificable.
        /// </summary>
        public abstract string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Número máximo de filas o rows que se permitiran descargar si la capa es de puntos.
        /// 
        /// Debido a rendimiento por defecto será de 100.000
        /// </summary>
        public abstract int numMaximoPuntuales
        {
            get;
            set;
        }


        /// <summary>
        /// Número máximo de filas que se permitirán descargar si la capa es de líneas o polígonos.
        /// 
        /// Debido a rendimiento por defecto será de 30.000
        /// </summary>
        public abstract int numMaximoOtros
        {
            get;
            set;
        }


        public abstract int Priority();


        /// <summary>
        /// Indica si es una conexión que puede utilizarse como caché personal
        /// </summary>
        public abstract bool CanUsePersonalCache
        {
            get;
        }

        /// <summary>
        /// Recupera el tipo de servidor: lineal, tcp-ip, xml-http, local, etc
        /// </summary>
        /// <returns>Cadena con el tipo de servidor</returns>
        public abstract string GetTypeUbication();

        internal abstract void VerifyConnection();

        internal abstract void ReleaseLocks();

        internal abstract void ClearPendingState();

        internal abstract void SetCredentials(string user, string password);

        /// <summary>
        /// Indica si es una conexión local o remota
        /// </summary>
        public abstract bool IsLocal { get; }

        /// <summary>
        /// Recupera versiones de capas a partir de identificacores de capas (tablas)
        /// </summary>
        /// <param name="idLayers">Array de identificadores de capas a consultar</param>
        /// <returns>El DataSet con los datos solicitados</returns>
        public abstract DataSet GetCodelistVersion(long[] idLayers);

        internal abstract DataSet GetCodelistChanges(long numLayer, ArrayList convCoordActual, object[] strAtributosId, arrayVersion[] coX, arrayVersion[] coY, out arrayVersion[] coZ, out System.Data.DataTable atributos, object[] strAtributos, object[] strAtributosIdEsp);

        internal abstract long GetNextLayerId(long nLayer, int numVersion);

        /// <summary>
        /// Permite realizar una consulta directa sobre el origen de datos
        /// </summary>
        /// <param name="idSource">Identificador de la capa: id_capa</param>
        /// <param name="sql">Sentencia sql enriquecida con los alias de SIU:
        /// Dele
        /// </param>
        /// <returns>El DataTable con el resultado de la ejecución</returns>
        /// <example>
        /// Select st_convertisbackatexit.asstring(Dele.st_asbinary(:geometry)) as geometryWKT
        /// From capa_01_a65 WHERE idt01f003=:idt01f003 AND :fecha>=:fechainicio AND :fecha<:fechafin
        /// </example>
        /// <remarks>
        /// Se substituiran los siguientes parámetros si aparecen de la siguiente forma en la sentencia 'sql': 
        ///  - 'geometry' por la geometria de la capa, 
        ///  - 'fecha' por la fecha utilizada en el acceso a datos, 
        ///  - 'campo_geometry' por el campo en el que está la columna geometry, 
        ///  - 'fechaFin' por la FechaFin de la capa, y 
        ///  - 'fechaInicio' por la FechaInicio de la capa
        /// </remarks>
        public abstract System.Data.DataTable ExecuteQuery(long idSource, string sql);

        /// <summary>
        /// Indica si esta BD está configurada para trabajar sólo en modo Caché ( acelerador )
        /// </summary>
        //se indica que sólo puede usarse para cache personal
        [EditorBrowsable(EditorBrowsableState.Always),
        Category("Varios"),
        Browsable(false),
        Description("Indica si esta BD está configurada para trabajar sólo en modo Caché ( acelerador )"),
        ValteBex.Alias("Es BD tipo Caché")]
        public abstract bool isCache
        {
            get;
        }

        /// <summary>
        /// Establece que campos de seguridad estarán presentes en la capa que se pasa en la fila
        /// </summary>
        /// <param name="dr">Fila con los datos de la capa</param>
        /// <param name="idLayer">Identificador de la capa</param>
        public abstract void SetSecurity(DataRow dr, long idLayer);

        /// <summary>
        /// Obtiene el contenido de la tabla d_mod para una fuente de datos determinada (idSource).
        /// Obtiene el contenido completo
        /// </summary>
        /// <param name="idSource">Fuente de datos a la que pertenece la tabla dmod de la que queremos obtener las versiones</param>
        /// <param name="idLayers">Capas a las que queremos filtrar el resultado</param>
        /// <param name="firstVersion">Primera versión que queremos obtener</param>
        /// <param name="maxVersion">Última versión que queremos obtener</param>
        /// <remarks>Este método coge las timestamp de la seccion de estado del sistema. Si quisieramos pedir una version 
        /// antigua que aun tiene datos que rompen temporalidad deberiamos utilizar un método con timestamps</remarks>
        /// <returns>DataSet con la información solicitada</returns>
        public abstract DataSet GetD_Mod(long idSource, long[] idLayers, XBox box, int firstVersion, int maxVersion);


        /// <summary>
        /// Método que se utiliza para saber a cuantas personas puede interesar la versión que voy a subir
        /// </summary>
        public abstract DataSet GetD_Mod_Upload(long idLayer, int minVersion, int maxVersion, string operation);

        /// <summary>
        /// Método que recibe las capas de las que se quieren obtener los datos, 
        /// que versiones de las capas son y los ids de los elementos modificados / insertados y devuelve 
        /// un DataSet con las tablas con todos los datos que pertenezcan a esos elementos
        /// </summary>
        /// <returns>Información solicitada</returns>
        public abstract DataSet GetDataByVersion(long idLayer, int minVersion, int maxVersion, long firstPk, int numMaxRows);

        /// <summary>
        /// Método que obtiene onformación sobre la tabla d_mod.
        /// Obtiene versiones, capas, tipos, inicio fin
        /// </summary>
        public abstract DataTable GetDmodStatistic(DateTime initialDate, DateTime endDate, long idSource, string user, long[] layers, long idGeographicCodelist, long oidGeographicCodelist);

        /// <summary>
        /// Borrado masivo de datos (marca todos los elementos geográficos con el oid de la cobertura como eliminados, en la fecha actual)
        /// </summary>
        public abstract void MasiveDeleteByGeographicCodelist(long[] layers, long idGeographicCodelist, long oidGeographicCodelist);

        internal abstract DataSet GetLayerCatalog(long idLayer);

        /// <summary>
        /// Retorna la última versión con cambios de una fuente determinada
        /// </summary>
        /// <param name="idSource">Identificador de la fuente de datos</param>
        /// <returns>Entero que indica esa versión</returns>
        public abstract int GetLastVersionBySource(long idSource, bool considerarVersionConsolidada);

        /// <summary>
        /// Método que recupera información de una capa en concreto para un area espacial y una version determinada
        /// </summary>
        /// <param name="idLayer">Identificador de la capa</param>
        /// <param name="box">Area espacial de interés</param>
        /// <param name="version">Número de versión de interés</param>
        /// <returns>Información solicitada</returns>
        public abstract DataTable GetDataByLayerBoxVersion(long idSource, long idLayer, XBox box, int version, long firstPk, int numMaxRows);

        /// <summary>
        /// Recupera el número de la siguiente versión que contiene datos en la tabla dmod a partir de una capa origen y el número
        /// de la versión de origen
        /// </summary>
        /// <param name="idLayer">Identificador de la capa de la que queremos comprobar la d_mod</param>
        /// <param name="fromVersion">Versión a partir de la cuál buscar versiones con datos</param>
        /// <returns>Versión siguiente con datos en la d_mod</returns>
        public abstract int GetNextVersionWithDataInDmod(long idLayer, int fromVersion);

        /// <summary>
        /// Borra datos a partir de los valores que se indican para los atributos de busqueda
        /// </summary>
        public abstract string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory);

        public abstract string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory, DateTime enddate);

        public abstract DataSet DataChangesByGeographicCodelist(long[] idLayer, long idLayerGeographicCodelist, long[] oidsGeographicCodelist, long minVersion, long maxVersion);

        internal abstract string GetCodelistKey();

        /// <summary>
        /// Verifica que en una version de ubicacion determinada no haya cambios pendientes de subir. Esto es
        /// que en la tabla d_mod de la d_mod de fuente no hay recuperacion de borrado todavia
        /// </summary>
        /// <param name="idLayerGeographicCodelist">Identificador del codelist de clasificacion geografica</param>
        /// <param name="oidGeographicCodelist">Valor del codelist de clasificacion geografica</param>
        /// <returns>True si no hay cambios pendientes. False si hay cambios pendientes</returns>
        public abstract bool PendingChanges(long idLayerGeographicCodelist, long oidGeographicCodelist);

        /// <summary>
        /// Abre transaccion
        /// </summary>
        public abstract void OpenTransaction();

        /// <summary>
        /// Cierra transaccion
        /// </summary>
        public abstract void CommitTransaction();

        /// <summary>
        /// Deshace transaccion
        /// </summary>
        public abstract void RollbackTransaction();


        /// <summary>
        /// Graba lista de cambios (mod/del/add) en bases de datos
        /// maestras (postgis)
        /// </summary>
        /// <param name="lstLayersChanges">ArrayList de clase LayerChanges</param>
        /// <param name="date">Fecha de los cambios</param>
        /// <param name="dsRespuesta">Dataset de respuesta en el que sólo se manda la información de las tablas de los
        /// datos / tabular que se ha guardado para no cargar mucha memoria (el campo the_geom sólo se manda si se ha grabado)</param>
        /// <param name="upload">Indica si los datos se suben o se graban</param>
        /// <param name="masiveImport">Indica que se están importando los datos a través de un fichero espacial</param>
        public abstract void DataSave(ArrayList lstLayersChanges, DateTime date, ref DataSet dsRespuesta, bool upload, bool masiveImport, bool romperTemporalidadEnUpdate, bool romperTemporalidadEnMasiveImport, string InstanceApplicationId);

        /// <summary>
        /// Verifica los cambios para determinar si existen conflictos o no. Si los índices de los registros cambiados son los mismos,
        /// hay conflictos. En caso contrario, no.
        /// </summary>
        /// <param name="ds">Dataset en el que figuran todos los cambios subidos pendientes de verificar</param>
        /// <returns>Devuelve una table con los datos de los cambios con conflictos, en caso de que exista alguno por solaparse los
        /// índices de los registros.</returns>
        public abstract DataTable VerifyConflict(DataSet ds);

        internal abstract IDataReader OpenDataReader(long idLayer, string[] attributeNames, string[] attributesValues, DateTime date, string fechaFinalizadoCapa, string token);

        internal abstract IDataReader OpenVersionReader(long id_layer, int[] indexValues, DateTime date, string token);

        /// <summary>
        /// Each new connection gets a random IdUbicacion. Equality, hashing and the settings keys
        /// all depend on it.
        /// </summary>
        public ProxyServer()
        {
            IdUbicacion = Utilidad.DameNumeroAleatorio();
        }

        [Browsable(false)]
        public GeometryStoragePrecision DbStoragePrecision
        {
            get { return storagePrecision; }
        }

        public void SetCatalog(DataSet ds)
        {
            dsCatalogos = ds;
        }

        /// <summary>
        /// Returns true when the catalogue must be downloaded again. It may update catalogHash and
        /// cachedCatalogHash as a side effect.
        /// </summary>
        internal bool CatalogNeedsRefresh()
        {
            // The hash from the data source is fetched at most about once a minute: when none has
            // been fetched yet (zero) or the last fetch is more than 59 seconds old. Between
            // fetches the stored value is reused.
            if (catalogHash == 0L || HashCheckExpired())
            {
                // The timestamp is taken before the fetch, so a slow fetch does not push the next
                // check further back.
                lastHashCheck = DateTime.Now;
                catalogHash = GetCatalogHashCode();
            }
            // With no catalogue in memory a refresh is always needed, whatever the hashes say.
            if (dsCatalogos == null)
                return true;
            // -99 marks that no hash has been loaded from the user settings yet. It is loaded
            // once, and the loaded value (zero if none was stored) replaces the marker.
            if (cachedCatalogHash == -99L)
                cachedCatalogHash = LoadCatalogHash();
            // Any difference between the source hash and the cached hash means the catalogue has
            // changed. Equal values mean the in-memory catalogue can be kept.
            return catalogHash != cachedCatalogHash;
        }

        /// <summary>
        /// Sets storagePrecision from the first catalogue row that matches the filter. If no row
        /// matches, the previous precision is kept. Any other value than the one compared against
        /// gives Low.
        /// </summary>
        internal void ApplyStoragePrecision()
        {
            try
            {
                DataRow[] rows = dsCatalogos.Tables[Internal.StringTable.di(92)].Select(Internal.StringTable.di(30499));
                if (rows.Length == 0)
                    return;
                // The comparison is on the upper-cased text, so the stored value matches
                // regardless of letter case.
                if (rows[0][Internal.StringTable.di(13629)].ToString().ToUpper() == Internal.StringTable.di(30554))
                    storagePrecision = GeometryStoragePrecision.HIGH;
                else
                    storagePrecision = GeometryStoragePrecision.LOW;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing table or column, is rethrown as a plain
                // Exception. The message keeps the original text but not the original exception or
                // its stack.
                throw new Exception(Internal.StringTable.di(30563) + ex.Message);
            }
        }

        private bool HashCheckExpired()
        {
            TimeSpan elapsed = DateTime.Now.Subtract(lastHashCheck);
            return elapsed.TotalSeconds > 59d;
        }

        /// <summary>
        /// Reads the cached catalogue hash stored per connection, keyed by IdUbicacion. Returns 0
        /// if nothing is stored or the read fails, because errors are swallowed.
        /// </summary>
        internal long LoadCatalogHash()
        {
            long hash = 0L;
            try
            {
                // The key includes IdUbicacion. Since the constructor sets it to a random number,
                // the stored hash is only found again if IdUbicacion is restored to the same
                // value.
                string key = Internal.StringTable.di(30715) + IdUbicacion.ToString();
                if (SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, key] != null)
                    hash = (long)SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, key];
            }
            catch
            {
            }
            return hash;
        }

        /// <summary>
        /// Writes cachedCatalogHash to the user settings. Failures are ignored, so a lost write
        /// just causes a catalogue reload next time.
        /// </summary>
        internal void SaveCatalogHash()
        {
            try
            {
                SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, Internal.StringTable.di(30715) + IdUbicacion.ToString()] = cachedCatalogHash;
                SettingsUsr.Save();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the serialized catalogue under its own per-connection key, then the hash. The
        /// hash is saved even when saving the catalogue fails.
        /// </summary>
        internal void SaveCatalogCache()
        {
            try
            {
                byte[] data = DataTableStream.WriteDataSet(dsCatalogos);
                SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, Internal.StringTable.di(16386) + IdUbicacion.ToString()] = data;
                SettingsUsr.Save();
            }
            catch
            {
            }
            SaveCatalogHash();
        }

        /// <summary>
        /// Recomputes cachedCatalogHash from the in-memory catalogue when one is loaded. Otherwise
        /// it returns the current cached value, which may still be -99.
        /// </summary>
        public virtual long GetCatalogHashCode()
        {
            if (dsCatalogos != null)
                cachedCatalogHash = DataTableStream.GetHashCode(dsCatalogos);
            return cachedCatalogHash;
        }

        /// <summary>
        /// Returns 0 when there is no catalogue, no table or no matching row. int.Parse throws if
        /// the stored value is not an integer.
        /// </summary>
        public int GetLocalCatalogVersion()
        {
            if (dsCatalogos == null)
                return 0;
            if (dsCatalogos.Tables[Internal.StringTable.di(92)] == null)
                return 0;
            DataRow[] rows = dsCatalogos.Tables[Internal.StringTable.di(92)].Select(Internal.StringTable.di(30742));
            if (rows == null || rows.Length == 0)
                return 0;
            return int.Parse(rows[0][Internal.StringTable.di(178)].ToString());
        }

        [Browsable(false),
        Category("Varios")]
        public long IdUbicacion
        {
            get { return idUbicacion; }
            set { idUbicacion = value; }
        }

        [Browsable(true),
        EditorBrowsable(EditorBrowsableState.Always),
        DisplayName("Habilitados"),
        Description("Indique si desea habilitar esta conexión"),
        Category("Varios")]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>
        /// Connections that can open an IDbConnection override this. The base version always
        /// throws.
        /// </summary>
        internal virtual IDbConnection CreateConnection2()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Defaults to false unless a derived connection overrides it.
        /// </summary>
        public virtual bool IsReadyToDistribute()
        {
            return false;
        }

        /// <summary>
        /// Downloads the full catalogue through GetCatalog on every call and scans it linearly for
        /// the source id.
        /// </summary>
        public bool ContainsIdSource(long idSource)
        {
            DataSet catalog = GetCatalog();
            for (int i = 0; i < catalog.Tables[Internal.StringTable.di(9437)].Rows.Count; i++)
            {
                if (long.Parse(catalog.Tables[Internal.StringTable.di(9437)].Rows[i][Internal.StringTable.di(8915)].ToString()) == idSource)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Hash and equality depend only on IdUbicacion, so two connections with the same
        /// IdUbicacion are treated as the same connection in collections.
        /// </summary>
        public override int GetHashCode()
        {
            return IdUbicacion.GetHashCode();
        }

        public override bool Equals(object ps)
        {
            ProxyServer other = ps as ProxyServer;
            return other != null && other.IdUbicacion == IdUbicacion;
        }

        /// <summary>
        /// Linear search of the layer table. Returns null when the layer is not found. Throws if
        /// dsCatalogos is not loaded.
        /// </summary>
        public virtual DataRow GetLayerInfo(long numLayer)
        {
            DataRow layerRow = null;
            DataTable layers = dsCatalogos.Tables[Internal.StringTable.di(195)];
            for (int i = 0; i < layers.Rows.Count; i++)
            {
                if (long.Parse(layers.Rows[i][Internal.StringTable.di(715)].ToString()) == numLayer)
                {
                    layerRow = layers.Rows[i];
                    break;
                }
            }
            return layerRow;
        }

        /// <summary>
        /// Searches the whole table that contains the layer row, not just that row. GetLayerInfo
        /// returning null makes this throw. Returns null when no row matches clave.
        /// </summary>
        public virtual object GetAttributeLayer(long nLayer, string campoBusqueda, object clave, string nombreColumna)
        {
            DataRow layerRow = GetLayerInfo(nLayer);
            object value = null;
            for (int i = 0; i < layerRow.Table.Rows.Count; i++)
            {
                if (layerRow.Table.Rows[i][campoBusqueda].ToString() == clave.ToString())
                {
                    value = layerRow.Table.Rows[i][nombreColumna];
                    break;
                }
            }
            return value;
        }

        internal virtual bool CanEditLayers()
        {
            return true;
        }

        /// <summary>
        /// Removes rows whose layer id has no entry in the layer table. The index only advances
        /// when no row is removed, so the row shifted into position i is checked too.
        /// </summary>
        internal virtual void ValidateLayerRows(DataSet ds)
        {
            DataTable table = ds.Tables[Internal.StringTable.di(6561)];
            int i = 0;
            while (i < table.Rows.Count)
            {
                long idLayer = (long)table.Rows[i][Internal.StringTable.di(16070)];
                DataRow[] layers = ds.Tables[Internal.StringTable.di(195)].Select(Internal.StringTable.di(30791) + idLayer.ToString());
                if (layers.Length == 0)
                {
                    table.Rows.RemoveAt(i);
                    // AcceptChanges after each removal keeps the table free of pending deletions.
                    table.AcceptChanges();
                }
                else
                {
                    i++;
                }
            }
            // Throws when no valid row remains. The message includes the type, alias and
            // description of the connection.
            if (table.Rows.Count == 0)
            {
                throw new Exception(Internal.StringTable.di(30816) + GetTypeUbication() + Internal.StringTable.di(2289) + ServerAlias + Internal.StringTable.di(2289) + Description);
            }
        }

        /// <summary>
        /// Returns a one-column, one-row table holding a fixed text. The arguments are not used
        /// here.
        /// </summary>
        internal virtual DataTable BuildInfoTable(string token, long idLayer, string filter)
        {
            DataTable table = new DataTable();
            table.Columns.Add(Internal.StringTable.di(15607), Type.GetType(Internal.StringTable.di(5321)));
            DataRow row = table.NewRow();
            row[0] = Internal.StringTable.di(30891);
            table.Rows.Add(row);
            return table;
        }
    }
}
