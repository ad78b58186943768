/*
 * Presents a SpatiaLite file opened through System.Data.SQLite as a server that can only be read.
 * It builds the layer catalog and its attribute rows, writes SQL for spatial box queries, and
 * turns each geometry blob it reads into the packed geometry, z-code, box, coordinate and
 * perimeter columns that callers expect. VerifyConnection has to run before any member that uses
 * Connection or catalogDictionary, because it opens the file, fills catalogDictionary from
 * DNPARAMETROS and DNCATALOGO, and loads the catalogs. Rows read through FillTable/LoadData or
 * RecorreCursor pass through SetRowValues to SetGeoField, which reprojects them from the layer or
 * cache SRID. Query boxes go the other way: Transform moves integer boxes into a layer SRID before
 * SQL is built, and TransformToChache rounds database boxes back to integers. Members for writes,
 * transactions and change tracking do nothing, return null or throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MoGlobalization = Bratetia.Globalization;
using Bratetia.Cryptography;
using Bratetia.Db_DataManager;
using Bratetia.Geometry;
using Bratetia.Geometry.Transformations;
using Bratetia.Spatial;
using Internals;

namespace Bratetia.Data.Server.SpatialLite
{
    /// <summary>
    /// Read-only access to a SpatiaLite database.
    /// </summary>
    public class SpatialLiteDataBase : ProxyServerSql, ICacheManager, ICancelable
    {
        #region Private fields

        /// <summary>
        /// Number format used when box coordinates are written into SQL text. The constructor
        /// removes group separators and sets a dot decimal, so 1234567.5 is written as "1234567.5"
        /// rather than with the Spanish comma.
        /// </summary>
        private NumberFormatInfo nfi = new CultureInfo("es-ES", false).NumberFormat;
        /// <summary>
        /// Holds the encrypted form set through Password; only GetConnectionString decrypts it.
        /// </summary>
        private string password = string.Empty;
        /// <summary>
        /// Index used by SetGeoField to compute DNZCODE; LoadData fetches it again from
        /// Index.GetInstance at the start of every load.
        /// </summary>
        private Index spatialIndex = Index.GetInstance();
        private const string iCacheName = "Cache SpatialLite OGC";
        /// <summary>
        /// Columns that SetRowValues fills by decoding the DNGEO blob when the reader does not
        /// return them. The first such column met in a row decodes the geometry once, and that one
        /// decode writes all of the columns that apply.
        /// </summary>
        private List<string> columnasNoAtributos;
        /// <summary>
        /// Geometry column names in both casings. A layer whose geo field matches one of these
        /// takes its box straight from the reader's box columns (see AntesDeGuardar), and has its
        /// box attributes retyped in CreateAttribute.
        /// </summary>
        private List<string> geoFieldsNames;
        /// <summary>
        /// The four box columns, in the order the XBox constructor receives them in GetLayerBox:
        /// xmin, ymin, xmax, ymax.
        /// </summary>
        private List<string> boxFieldsNames;
        /// <summary>
        /// Cache SRID, loaded on first use; 0 means it has not been read yet (see CacheSrid).
        /// </summary>
        private int cacheSrid;
        /// <summary>
        /// Set by CancelCurrentRequest and cleared at the start of LoadData, whose read loop stops
        /// once it is true.
        /// </summary>
        private bool cancelCall;
        /// <summary>
        /// Spatial index info for each layer, keyed by upper-case name. SetDBInfo builds it during
        /// the first VerifyConnection, and it stays null until then, so any lookup made earlier
        /// throws.
        /// </summary>
        private Dictionary<string, SpatialIndexInfo> catalogDictionary;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public SpatialLiteDataBase()
        {
            TamBloquePeticionOids = 20;
            // The culture's own separators are overridden here, so only these two settings decide
            // how nfi prints numbers.
            nfi.NumberGroupSeparator = "";
            nfi.NumberDecimalSeparator = ".";
            geoFieldsNames = new List<string>();
            geoFieldsNames.Add(Constants.GEO_COLUMN);
            geoFieldsNames.Add(Constants.GEO_COLUMNMAY);
            geoFieldsNames.Add(Constants.GEOMETRY);
            geoFieldsNames.Add(Constants.GEOMETRYMAY);
            boxFieldsNames = new List<string>();
            boxFieldsNames.Add("DNXMIN");
            boxFieldsNames.Add("DNYMIN");
            boxFieldsNames.Add("DNXMAX");
            boxFieldsNames.Add("DNYMAX");
            // DNZCODE, the two coordinate columns, the four box columns, DNSRID and DNPERIMETRO:
            // all are computed from geometry, not read as ordinary attributes, and
            // DevuelveColumnas leaves them out of the select list.
            columnasNoAtributos = new List<string>();
            columnasNoAtributos.Add("DNZCODE");
            columnasNoAtributos.Add(Constants.CD_COORD_X);
            columnasNoAtributos.Add(Constants.CD_COORD_Y);
            columnasNoAtributos.AddRange(boxFieldsNames);
            columnasNoAtributos.Add("DNSRID");
            columnasNoAtributos.Add("DNPERIMETRO");
        }

        #endregion

        #region Protected members

        ///<summary>
        /// SRID of the cache
        /// </summary>
        [Browsable(false)]
        public int CacheSrid
        {
            get
            {
                // GetCacheSrid returns 0 on any failure. An unreadable catalog row therefore
                // leaves cacheSrid at 0, and the query runs again on the next access.
                if (cacheSrid == 0) cacheSrid = GetCacheSrid();
                return cacheSrid;
            }
        }

        /// <summary>
        /// Connection server
        /// </summary>
        [Category("Conexión")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Indique La ruta del fichero de base de datos SQLite.")]
        [DisplayName("Servidor de la BD")]
        [Browsable(true)]
        public string Path { get; set; }

        [Category("Internal")]
        [Browsable(false)]
        public override string Category
        {
            get { return _UtilBD.razor; }
        }

        /// <summary>
        /// Descripcion de este acceso
        /// </summary>
        [Description("Descripcion de este acceso")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(false)]
        [Category("Behavior")]
        public override string AccessDescription
        {
            get
            {
                // With Path set to "map.sqlite", the description is the localized local-database
                // prefix followed by "map.sqlite". With no path, it is a prompt for the connection
                // parameters.
                if (!string.IsNullOrEmpty(Path))
                    return strings.accesBaseDatosLocalSQLITE + Path;

                return strings.operationDescriptionSQLiteParametrosConexion;
            }
        }

        /// <summary>
        /// ServerAlias
        /// </summary>
        [DisplayName("Nombre Corto")]
        [Category("General")]
        [Browsable(true)]
        [Description("Alias, o nombre breve y significativo con el que se desea nombrar a esta conexión.\nSi se define, será el nombre que se mostrará cuando el sistema le quiera informar sobre esta conexión")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public override string ServerAlias { get; set; }

        /// <summary>
        /// Description of this connection
        /// </summary>
        [Category("General")]
        [Browsable(true)]
        [Description("Descripción abreviada de esta conexión y los datos que contiene")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Descripción")]
        public override string Description { get; set; }

        /// <summary>
        /// Connection password
        /// </summary>
        [Browsable(false)]
        [Category("Conexión")]
        [DisplayName("Password")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Password")]
        public string Password
        {
            // The setter encrypts with the default label, and the getter returns that encrypted
            // text unchanged. GetConnectionString is the only place it is turned back into plain
            // text.
            get { return password; }
            set { password = CryptographyUtils.EncryptString(value, DataDispatcher.GetDefaultLabel()); }
        }

        /// <summary>
        /// Gets or sets the time to wait while trying to execute a command, before terminating the attempt and generating an error.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Tiempo de espera máximo")]
        [Category("Conexión")]
        [Description("Tiempo de espera para cada petición en segundos")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public int TimeOut
        {
            // Backed by the base class commandTimeout field; the property description gives the
            // unit as seconds.
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }

        /// <summary>
        /// Numero Maximo de Puntuales
        /// </summary>
        [Description("Número maximo de registros de entidades puntuales que se leerán.\nPonga 0 para que no exista límite")]
        [Category("Limitaciones")]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Máximo Elementos Puntuales")]
        public override int numMaximoPuntuales { get; set; }


        /// <summary>
        /// Numero Maximo de Otros
        /// </summary>
        [Browsable(true)]
        [Description("Número maximo de registros de entidades no puntuales que se leerán.\nPonga 0 para que no exista límite")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Máximo Elementos No Puntuales")]
        [Category("Limitaciones")]
        public override int numMaximoOtros { get; set; }

        /// <summary>
        /// Get connection string
        /// </summary>
        [Browsable(false)]
        [Category("Internal")]
        public string GetConnectionString
        {
            get
            {
                // An unset Path gives an empty string, and GetConnection assigns it as the
                // connection string unchanged.
                if (string.IsNullOrEmpty(Path))
                    return string.Empty;
                // An empty stored password stays empty. Otherwise it is decrypted with the same
                // default label the setter used. New=True and Compress=False are passed to SQLite
                // as written.
                string connectionString = string.Format("Data Source={0};New=True;Compress=False;Password={1}", Path, string.IsNullOrEmpty(password) ? password : CryptographyUtils.DecryptString(password, DataDispatcher.GetDefaultLabel()));
                return connectionString;
            }
        }

        [Category("Internal")]
        [Browsable(false)]
        public override bool IsLocal
        {
            get { return true; }
        }

        [Category("Internal")]
        [Browsable(false)]
        public override bool Singleton
        {
            get { return false; }
        }

        internal override DateTime GetServerDate()
        {
            // Server time is the local clock, since IsLocal reports a local file.
            return DateTime.Now;
        }

        #region LOAD DATA SQLITE

        /// <summary>
        /// Fills the data into the Database
        /// </summary>
        /// <param name="adp"></param>
        /// <param name="table"></param>
        private void LoadDataInternal(IDataAdapter adp, DataTable table)
        {
            spatialIndex = Index.GetInstance();
            SQLiteDataAdapter da = (SQLiteDataAdapter)adp;
            DataTable dt = new DataTable();
            da.Fill(dt);
            if (table.Columns.Count == 0)
            {
                da.FillSchema(table, SchemaType.Mapped);

            }
            byte ixType = GetCatalogIxType(table.TableName);
            int extraSrid = 0;
            if (ixType >= 1 && ixType <= 3)
            {
                extraSrid = GetCacheSrid();
            }
            bool boxFromReader = AntesDeGuardar(GetLayerGeoField(table.TableName));
            foreach (object obj in dt.Rows)
            {
                DataRow oriDR = (DataRow)obj;
                bool gotGeo = false;
                DataRow destDR = table.NewRow();

                foreach (DataColumn destDC in table.Columns)
                {
                    if (dt.Columns.Contains(destDC.ColumnName))
                    {
                        if (boxFromReader)
                        {
                            if (boxFieldsNames.Contains(destDC.ColumnName, StringComparer.InvariantCultureIgnoreCase))
                            {
                                if (gotGeo)
                                    continue;
                                XBox box = GetLayerBox(oriDR);
                                SetLayerBox(box, destDR, CacheSrid, ixType);
                                gotGeo = true;
                                continue;
                            }
                        }
                        if (destDC.DataType.ToString() == "System.Byte[]")
                        {
                            SetGeoField((byte[])oriDR[destDC.ColumnName], destDR, extraSrid, ixType);
                        }
                        else
                        {
                            destDR[destDC.ColumnName] = oriDR[destDC.ColumnName];
                        }
                    }
                    else if (columnasNoAtributos.Contains(destDC.ColumnName) && !gotGeo)
                    {
                        SetGeoField((byte[])oriDR["DNGEO"], destDR, extraSrid, ixType);
                        gotGeo = true;
                    }
                }
                table.Rows.Add(destDR);
            }
        }

        /// <summary>
        /// Every table load made through the base class goes through LoadData, which converts
        /// geometry columns as rows arrive.
        /// </summary>
        internal override void FillTable(IDataAdapter adp, DataTable table)
        {
            LoadData(adp, table);
        }

        /// <summary>
        /// Loads a DataTable from the adapter's select command one reader row at a time, through
        /// SetRowValues. CancelCurrentRequest can stop it between rows.
        /// </summary>
        private void LoadData(IDataAdapter adp, DataTable table)
        {
            // Clears any earlier cancel request, so an old request does not stop this load.
            cancelCall = false;

            spatialIndex = Index.GetInstance();
            SQLiteDataAdapter da = (SQLiteDataAdapter)adp;
            // An empty destination table first gets its schema from the select command, so
            // SetRowValues has columns to walk.
            if (table.Columns.Count == 0)
            {
                da.FillSchema(table, SchemaType.Mapped);
            }

            // A table name that parses as a number is taken as a layer id and gives that layer's
            // index type. Names such as DNVERSION give 0, and SetGeoField writes nothing for type
            // 0.
            byte ixType = GetCatalogIxType(table.TableName);

            // Reading with a data reader instead of Fill lets the loop check cancelCall before
            // each row.
            SQLiteDataReader dr = da.SelectCommand.ExecuteReader();
            // BeginLoadData suspends notifications, index upkeep and constraint checks while rows
            // are added. EndLoadData restores them, and AcceptChanges then marks every loaded row
            // as unchanged.
            table.BeginLoadData();
            DataRow destDR;
            // True when the layer's geo field is one of geoFieldsNames; the box columns are then
            // taken from the reader's DNXMIN to DNYMAX instead of from the geometry.
            bool boxFromReader = AntesDeGuardar(GetLayerGeoField(table.TableName));
            // Source SRID for reprojection: the entry for this table name in catalogDictionary, or
            // CacheSrid when the name is not a key.
            int curSRid = GetCatalogSrid(table.TableName);
            while (!cancelCall && dr.Read())
            {
                destDR = table.NewRow();

                SetRowValues(ixType, dr, curSRid, destDR, boxFromReader);

                table.Rows.Add(destDR);
            }
            da.SelectCommand.Cancel();
            dr.Close();

            table.EndLoadData();
            table.AcceptChanges();

            // A cancelled load leaves the table empty rather than half filled; the rows are
            // cleared after they were accepted.
            if (cancelCall)
            {
                table.Rows.Clear();
            }
        }

        /// <summary>
        /// Example: if catalogDictionary holds "ROADS" with Srid 4326, GetCatalogSrid("roads")
        /// gives 4326, because the name is upper-cased first. An unknown name gives CacheSrid.
        /// </summary>
        private int GetCatalogSrid(string layer)
        {
            SpatialIndexInfo ogc;
            int srid = CacheSrid;
            if (catalogDictionary.ContainsKey(layer.ToUpper()))
            {
                ogc = catalogDictionary[layer.ToUpper()];
                srid = ogc.Srid;
            }
            return srid;
        }

        /// <summary>
        /// Tests only whether layerName is in geoFieldsNames, ignoring case. Callers pass a layer's
        /// geo field name, or an empty string for names that are not numeric.
        /// </summary>
        private bool AntesDeGuardar(string layerName)
        {
            return geoFieldsNames.Contains(layerName, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Fills one destination row from the reader's current row and returns whether any derived
        /// geometry columns were written. Each destination column is matched by name, and null
        /// values are skipped, so the column keeps its default. gotGeo makes the box conversion or
        /// the DNGEO decode happen at most once per row, even though several columns can trigger
        /// it.
        /// </summary>
        private bool SetRowValues(byte ixType, IDataReader dr, int extraSrid, DataRow row, bool boxFromReader = false)
        {
            bool gotGeo = false;
            foreach (DataColumn destDC in row.Table.Columns)
            {
                // Relies on GetOrdinal giving a negative value for a column the query did not
                // return. Such columns go to the derived-column branch below.
                int ordinal = dr.GetOrdinal(destDC.ColumnName);
                if (ordinal >= 0)
                {
                    if (!dr.IsDBNull(ordinal))
                    {
                        // With boxFromReader, the first of DNXMIN, DNYMIN, DNXMAX and DNYMAX met
                        // reads all four from the reader, reprojects them with SetLayerBox and
                        // writes them. The other three columns are then skipped.
                        if (boxFromReader && boxFieldsNames.Contains(destDC.ColumnName, StringComparer.InvariantCultureIgnoreCase))
                        {
                            if (gotGeo)
                                continue;
                            XBox box = GetLayerBox(dr);
                            SetLayerBox(box, row, extraSrid, ixType);
                            gotGeo = true;
                            continue;
                        }

                        switch (destDC.DataType.ToString())
                        {
                            case "System.Int64":
                                row[destDC.ColumnName] = Convert.ToInt64(dr.GetInt64(ordinal));
                                break;

                            case "System.Byte[]":
                                // A blob column is decoded as a SpatiaLite geometry by
                                // SetGeoField, which writes the derived columns instead of copying
                                // the bytes.
                                SetGeoField((byte[])dr[destDC.ColumnName], row, extraSrid, ixType);
                                break;
                            default:
                                row[destDC.ColumnName] = dr[destDC.ColumnName];
                                break;

                        }
                    }
                }
                else if (columnasNoAtributos.Contains(destDC.ColumnName) && !gotGeo)
                {
                    // Reached when a derived column such as DNZCODE is missing from the reader.
                    // The DNGEO blob is decoded once and reprojected from CacheSrid, not from
                    // extraSrid. A null DNGEO fails the byte[] cast.
                    SetGeoField((byte[])dr["DNGEO"], row, CacheSrid, ixType);

                    gotGeo = true;
                }
            }
            return gotGeo;
        }

        /// <summary>
        /// Reads the SRID of catalog row 0 as the cache SRID. Any failure gives 0: no row makes
        /// ExecuteScalar return null, which converts to 0, and a DBNull value throws in Convert and
        /// is caught.
        /// </summary>
        private int GetCacheSrid()
        {
            try
            {
                IDbCommand command = CreateCommand();
                command.CommandText = "SELECT " + Constants.SRID_COLUMN_NAME + " FROM " + Constants.DNCATALOG_TABLE_NAME + " WHERE " + Constants.ID_FIELD + "=0;";
                object ret = command.ExecuteScalar();
                return Convert.ToInt32(ret);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Example: "12" reads NDIXTYPE for layer 12, such as 3 for an area layer. "DNVERSION" does
        /// not parse as a number and gives 0.
        /// </summary>
        private byte GetCatalogIxType(string tableName)
        {
            long pintyper = 0;
            if (long.TryParse(tableName, out pintyper))
            {
                return Convert.ToByte(GetLayerInfo(Convert.ToInt64(tableName))["NDIXTYPE"]);
            }
            return 0;

        }

        /// <summary>
        /// Returns the layer's geo column name taken from its layer info. Names that are not
        /// numeric give an empty string.
        /// </summary>
        private string GetLayerGeoField(string tableName)
        {
            long pintyper = 0;
            if (long.TryParse(tableName, out pintyper))
            {
                return GetLayerInfo(Convert.ToInt64(tableName))[Constants.GEOCOLUMN].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Both overloads need all four box columns present and stored as double. The unboxing cast
        /// throws for null, or for a value boxed as any other numeric type.
        /// </summary>
        private XBox GetLayerBox(IDataReader dr)
        {
            return new XBox((double)dr["DNXMIN"], (double)dr["DNYMIN"], (double)dr["DNXMAX"], (double)dr["DNYMAX"]);
        }

        private XBox GetLayerBox(DataRow dr)
        {
            return new XBox((double)dr["DNXMIN"], (double)dr["DNYMIN"], (double)dr["DNXMAX"], (double)dr["DNYMAX"]);
        }

        /// <summary>
        /// Reprojects the box from srid to the SRID that GetSRID picks for the box's first corner,
        /// using Extended box mode, then writes the four converted bounds back into the row.
        /// </summary>
        private void SetLayerBox(XBox box, DataRow dr, int srid, short it)
        {
            XBox xboxChange = Transformations.ChangeSRID(box, srid, GetSRID(box.P1, srid), Transformations.BoxProjectionMode.Extended);
            dr["DNXMIN"] = xboxChange.X1;
            dr["DNXMAX"] = xboxChange.X2;
            dr["DNYMIN"] = xboxChange.Y1;
            dr["DNYMAX"] = xboxChange.Y2;
        }

        /// <summary>
        /// Decodes a SpatiaLite blob by index type and writes the derived columns. Type 1 (point)
        /// writes DNZCODE and the X and Y columns. Type 2 (line) and type 3 (area) also write the
        /// repacked geometry to DNGEO, the box and DNPERIMETRO. Any other type writes nothing. The
        /// geometry is reprojected from extraSrid to the SRID GetSRID chooses for its first point
        /// before the z-code, box and perimeter are taken, so all of them are in that target
        /// system.
        /// </summary>
        private void SetGeoField(byte[] geoField, DataRow dr, int extraSrid, short ixType)
        {
            bool ToGeographycal = false;
            switch (ixType)
            {
                case 1:
                    {
                        XPoint oPoint = PolyBoolOp.SpatialLiteToXPoint(geoField, ToGeographycal);
                        oPoint = Transformations.ChangeSRID(oPoint, extraSrid, GetSRID(oPoint, extraSrid));
                        dr["DNZCODE"] = spatialIndex.ZCode(oPoint.Box);
                        dr[Constants.CD_COORD_X] = oPoint.X;
                        dr[Constants.CD_COORD_Y] = oPoint.Y;
                        break;
                    }
                case 2:
                    {
                        GLine oLine = PolyBoolOp.SpatialLiteToGLine(geoField, ToGeographycal);
                        oLine = Transformations.ChangeSRID(oLine, extraSrid, GetSRID(oLine.Box.P1, extraSrid));
                        dr["DNGEO"] = oLine.Pack();
                        dr["DNZCODE"] = spatialIndex.ZCode(oLine.Box);
                        dr["DNXMIN"] = oLine.X1;
                        dr["DNXMAX"] = oLine.X2;
                        dr["DNYMIN"] = oLine.Y1;
                        dr["DNYMAX"] = oLine.Y2;
                        dr["DNPERIMETRO"] = oLine.Perimeter;
                        break;
                    }
                case 3:
                    {
                        GArea oArea = PolyBoolOp.SpatialLiteToGArea(geoField, ToGeographycal);
                        oArea = Transformations.ChangeSRID(oArea, extraSrid, GetSRID(oArea.Box.P1, extraSrid));
                        dr["DNGEO"] = oArea.Pack();
                        dr["DNZCODE"] = spatialIndex.ZCode(oArea.Box);
                        dr["DNXMIN"] = oArea.X1;
                        dr["DNXMAX"] = oArea.X2;
                        dr["DNYMIN"] = oArea.Y1;
                        dr["DNYMAX"] = oArea.Y2;
                        dr["DNPERIMETRO"] = oArea.Perimeter;
                        break;
                    }
            }
        }

        #endregion

        #region Load Catalog in spatialite

        /// <summary>
        /// Does nothing when CatalogBuilder is null; otherwise sets the three builder flags to true
        /// before the catalog is built.
        /// </summary>
        protected override void ConfigureCatalogBuilder()
        {
            if (CatalogBuilder != null)
            {
                CatalogBuilder.SupportTablesWithOutViews = true;
                CatalogBuilder.DeleteNotExistingLayers = true;
                CatalogBuilder.IgnoreErrors = true;
            }
        }

        /// <summary>
        /// When we have loaded the catalogs, we must add rows to DNATTRIBUTES that have not a correspondence in the previous table
        /// </summary>
        protected override void LoadCatalog()
        {
            // The base load runs first, so AddNotFoundAttributes can adjust the attribute rows it
            // produced.
            base.LoadCatalog();
            this.dsCatalogos = AddNotFoundAttributes(this.dsCatalogos);
        }

        /// <summary>
        /// For each catalog row: if CSITIO is a geometry column name, the layer's box attributes
        /// are retyped, and then every layer gets its missing derived-column attributes added.
        /// AcceptChanges at the end marks the added and edited rows as unchanged. The same DataSet
        /// is changed in place and returned.
        /// </summary>
        private DataSet AddNotFoundAttributes(DataSet dsCatalogos)
        {
            long layerid = 0;
            short tipo = 0;
            long orden = 0;
            string sitio = string.Empty;
            foreach (DataRow drCat in dsCatalogos.Tables[Constants.CATALOG_TABLE_NAME].Rows)
            {
                layerid = Convert.ToInt64(drCat[Constants.ID_FIELD]);
                orden = Convert.ToInt64(drCat[Constants.LAYER_FIELD]);
                tipo = Convert.ToInt16(drCat["NTIPO"]);
                sitio = drCat["CSITIO"].ToString().ToUpper();
                // The index type decides in CreateBoxAttributes whether point columns or box
                // columns are added.
                byte ixtype = Convert.ToByte(drCat[Constants.IX_ID]);
                if (geoFieldsNames.Contains(sitio, StringComparer.InvariantCultureIgnoreCase))
                {
                    CreateAttribute(layerid, dsCatalogos);
                }
                this.CreateBoxAttributes(layerid, orden, tipo, ixtype, dsCatalogos);
            }
            dsCatalogos.AcceptChanges();
            return dsCatalogos;
        }

        /// <summary>
        /// Among the layer's attribute rows, those whose field name is exactly a box column name
        /// (case-sensitive) are set to INTEGER, with the full int range and zero length. No rows
        /// are added here.
        /// </summary>
        private void CreateAttribute(long layerId, DataSet dsCatalogos)
        {
            List<DataRow> attrs = new List<DataRow>(dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Select(string.Format("{0}={1}",Constants.ATT_LAYER_FIELD, layerId)));
            string field;
            foreach (DataRow drAtt in attrs)
            {
                field = drAtt[Constants.ATT_FIELD].ToString();
                if (boxFieldsNames.Contains(field))
                {
                    drAtt[Constants.ATT_NTYPE] = Constants.INTEGER;
                    drAtt[Constants.ATT_MIN_VALUE] = int.MinValue;
                    drAtt[Constants.ATT_MAX_VALUE] = int.MaxValue;
                    drAtt[Constants.ATT_MAX_LENGTH] = 0;
                }
            }
        }

        /// <summary>
        /// Tests, ignoring case, whether any of the given attribute rows names field.
        /// </summary>
        private bool ExistsAttr(List<DataRow> attrs, string field)
        {
            return attrs.Count(p => p[Constants.ATT_FIELD].ToString().Equals(field, StringComparison.InvariantCultureIgnoreCase)) > 0;
        }

        /// <summary>
        /// As we have added the "cajas" to DNATTRIBUTES, we must add them to pseudo-DN-columns too
        /// </summary>
        /// <param name="layerId"></param>
        /// <param name="layerOrden"></param>
        /// <param name="layerType"></param>
        /// <param name="ixType"></param>
        /// <param name="dsCatalogos"></param>
        private void CreateBoxAttributes(long layerId, long layerOrden, short layerType, short ixType, DataSet dsCatalogos)
        {
            List<DataRow> attrs = new List<DataRow>(dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Select(string.Format("{0}={1}", Constants.ATT_LAYER_FIELD, layerId)));
            // Only index types 1 to 3 get derived attributes. Keys start at the key for the next
            // column number and rise by one for each row actually added; column numbers rise the
            // same way. Example: a line layer (type 2) with 5 attributes and none of the derived
            // ones gets DNZCODE at attKey as column 5, then DNXMIN, DNXMAX, DNYMIN, DNYMAX,
            // DNPERIMETRO and DNSRID at attKey+1 to attKey+6, as columns 6 to 11.
            if (ixType > 0 && ixType < 4)
            {
                int columnNumber = attrs.Count;
                int tableCreationCount = 0;
                long attKey = DnCatalogBuilder.GetColumnNumber(layerOrden, layerType, columnNumber);
                if (!ExistsAttr(attrs, "DNZCODE"))
                {
                    dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Rows.Add(attKey, layerId, "DNZCODE", Constants.DOUBLE, double.MinValue, double.MaxValue, 0, false, columnNumber);
                    tableCreationCount++;
                }
                if (ixType == 1)
                {
                    // Point layers do not keep a DNGEO attribute; it is removed from both the
                    // table and the snapshot list. columnNumber was counted before the removal, so
                    // it still includes that row.
                    DataRow drToDelete = attrs.FirstOrDefault(drAt => drAt[Constants.ATT_FIELD].ToString().Equals("DNGEO", StringComparison.InvariantCultureIgnoreCase));
                    if (drToDelete != null)
                    {
                        dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Rows.Remove(drToDelete);
                        attrs.Remove(drToDelete);
                    }
                    if (!ExistsAttr(attrs, Constants.CD_COORD_X))
                    {
                        dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Rows.Add(attKey + tableCreationCount, layerId, Constants.CD_COORD_X, Constants.INTEGER, int.MinValue, int.MaxValue, 0, false, columnNumber + tableCreationCount);
                        tableCreationCount++;
                    }
                    if (!ExistsAttr(attrs, Constants.CD_COORD_Y))
                    {
                        dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Rows.Add(attKey + tableCreationCount, layerId, Constants.CD_COORD_Y, Constants.INTEGER, int.MinValue, int.MaxValue, 0, false, columnNumber + tableCreationCount);
                        tableCreationCount++;
                    }
                }
                else
                {
                    if (!ExistsAttr(attrs, "DNXMIN"))
                    {
                        dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Rows.Add(attKey + tableCreationCount, layerId, "DNXMIN", Constants.INTEGER, int.MinValue, int.MaxValue, 0, false, columnNumber + tableCreationCount);
                        tableCreationCount++;
                    }
                    if (!ExistsAttr(attrs, "DNXMAX"))
                    {
                        dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Rows.Add(attKey + tableCreationCount, layerId, "DNXMAX", Constants.INTEGER, int.MinValue, int.MaxValue, 0, false, columnNumber + tableCreationCount);
                        tableCreationCount++;
                    }
                    if (!ExistsAttr(attrs, "DNYMIN"))
                    {
                        dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Rows.Add(attKey + tableCreationCount, layerId, "DNYMIN", Constants.INTEGER, int.MinValue, int.MaxValue, 0, false, columnNumber + tableCreationCount);
                        tableCreationCount++;
                    }

                    if (!ExistsAttr(attrs, "DNYMAX"))
                    {
                        dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Rows.Add(attKey + tableCreationCount, layerId, "DNYMAX", Constants.INTEGER, int.MinValue, int.MaxValue, 0, false, columnNumber + tableCreationCount);
                        tableCreationCount++;
                    }

                    // DNPERIMETRO is checked with a Select on the attribute table itself, not on
                    // the snapshot list that the other checks use.
                    if (dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Select(string.Format("{0}={1} AND {2}='{3}'", Constants.ATT_LAYER_FIELD, layerId, Constants.ATT_FIELD, "DNPERIMETRO")).Length == 0)
                    {
                        dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Rows.Add(attKey + tableCreationCount, layerId, "DNPERIMETRO", Constants.DOUBLE, double.MinValue, double.MaxValue, 0, false, columnNumber + tableCreationCount);
                        tableCreationCount++;
                    }

                    if (!ExistsAttr(attrs, "DNSRID"))
                    {
                        // DNSRID is added as BINARY, with empty strings for the range and length
                        // values and true in the flag position, unlike the numeric columns.
                        dsCatalogos.Tables[Constants.ATT_TABLE_NAME].Rows.Add(attKey + tableCreationCount, layerId, "DNSRID", Constants.BINARY, string.Empty, string.Empty, string.Empty, true, columnNumber + tableCreationCount);
                        tableCreationCount++;
                    }
                }
            }
        }

        #endregion

        internal override string FormatDate(DateTime date)
        {
            // Produces an SQLite unixepoch call in whole seconds, for example
            // unixepoch('2000-01-31 13:05:00'). SQLite before 3.42 gives NULL for 'subsec'.
            return "unixepoch('" + date.ToString("yyyy-MM-dd") + " " + date.ToString("HH:mm:ss") + "')";
        }

        /// <summary>
        /// The command comes from the shared Connection, so this needs VerifyConnection to have run
        /// first.
        /// </summary>
        internal override IDataAdapter CreateAdapter(string cmdText)
        {
            SQLiteCommand comando = (SQLiteCommand)CreateCommand();
            comando.CommandText = cmdText;
            return new SQLiteDataAdapter(comando);
        }

        /// <summary>
        /// Returns the adapter's own SelectCommand; an adapter that is not an SQLiteDataAdapter
        /// fails the cast.
        /// </summary>
        internal override IDbCommand GetSelectCommand(IDataAdapter adapter)
        {
            return ((SQLiteDataAdapter)adapter).SelectCommand;
        }

        /// <summary>
        /// Connection must already be set. CreateAdapter, GetCacheSrid and RecorreCursor all get
        /// their commands through here.
        /// </summary>
        internal override IDbCommand CreateCommand()
        {
            return Connection.CreateCommand();
        }

        internal override void AddCommandParameter(IDbCommand comando, string dbType, string name, object val)
        {
            SQLiteParameter dbParameter = new SQLiteParameter();
            dbParameter.ParameterName = name;
            dbParameter.Value = val;
            dbParameter.DbType = (DbType)ToOleDbType(dbType);
            dbParameter.ParameterName = GetParameterPrefix() + name;
            dbParameter.SourceColumn = name;
            ((SQLiteCommand)comando).Parameters.Add(dbParameter);
        }

        internal override IDataParameter CreateParameter()
        {
            return new SQLiteParameter();
        }

        internal override string GetCurrentTimestamp()
        {
            return "@";
        }

        internal override string GetParameterPrefix()
        {
            return "@";
        }

        /// <summary>
        /// Names go into the SQL exactly as given, without quoting.
        /// </summary>
        internal override string FormatIdentifier(string name)
        {
            return name;
        }
        #pragma warning disable 1591
        /// <summary>
        /// Maps type names to DbType values, returned as object. Several spellings share one type;
        /// for example "double[]" and "Double" both map to Double. Any other name throws, and so
        /// does AddCommandParameter when it is given one.
        /// </summary>
        internal override object ToOleDbType(string strType)
        {
            switch (strType)
            {
                case "varchar":
                case Constants.STRING:
                    return DbType.String;
                case "short":
                case Constants.BYTE:
                    return DbType.Byte;
                case Constants.INT16:
                    return DbType.Int16;
                case Constants.INTEGER:
                    return DbType.Int32;
                case "NUMBER":
                case Constants.INT64:
                    return DbType.Int64;
                case Constants.DECIMAL:
                    return DbType.Decimal;
                case "Double":
                case "double":
                case "double[]":
                case Constants.DOUBLE:
                    return DbType.Double;

                case "Single":
                case Constants.SINGLE:
                    return DbType.Single;
                case Constants.DATE_TIME:
                    return DbType.DateTime;
                case Constants.BINARY:
                case "byte[]":
                    return DbType.Binary;
                case Constants.BOOLEAN:
                    return DbType.Boolean;
                case Constants.CLSID:
                    return DbType.Object;

                default:
                    throw new System.Exception(string.Format("Invalid Type Number: DataAttributeType unknow {0}", strType));
            }
        }
        #pragma warning restore 1591

        internal override bool CanExecuteQuery()
        {
            return true;
        }

        /// <summary>
        /// On the first call this opens the file, builds catalogDictionary, hands the connection to
        /// the catalog builder, then loads the catalog version, the catalogs with derived
        /// attributes, hashPermisos, the parameter table and its bounds, and creates dnIxManager if
        /// needed. SetDBInfo runs right after Open because its adapters draw commands from
        /// Connection. Later calls only reopen a closed connection. The base check runs every time.
        /// </summary>
        internal override void VerifyConnection()
        {
            if (Connection == null)
            {
                Connection = GetConnection();
                Connection.Open();
                SetDBInfo();

                if (CatalogBuilder != null)
                {
                    CatalogBuilder.ICon = Connection;
                }

                BatchCounter = this.GetDbCatalogVersion();

                dsCatalogos = AddNotFoundAttributes(GetCatalog());
                hashPermisos = UtilidadesBD.BuildKeyHashtable(Connection, dsCatalogos.Tables[Constants.CATALOG_TABLE_NAME]);

                dtDnParameters = UtilidadesBD.LoadTableFromConnection(Connection);
                cajaGenerada = UtilidadesBD.ParseBounds(dtDnParameters);
                if (dnIxManager == null)
                {
                    dnIxManager = new AlphanumericDnixManager(this);
                }
            }
            else if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            base.VerifyConnection();
        }

        private void SetDefaultPolyBoolOpMode()
        {
            Environment.CurrentDirectory = GetSpatialiteDllPath();
            string spatialite3_0_1 = "SELECT EnableGeoTransPolyBoolOp();";
            using (IDbCommand comando5 = Connection.CreateCommand())
            {
                comando5.CommandText = spatialite3_0_1;
                int p5 = comando5.ExecuteNonQuery();
            }
        }

        private void SetDBInfo()
        {
            catalogDictionary = new Dictionary<string, SpatialIndexInfo>();
            // Each DNPARAMETROS row whose parametro is SRID_CACHE becomes a SpatialIndexInfo keyed
            // by its upper-case name; a repeated name makes Dictionary.Add throw.
            SQLiteDataAdapter adapter = (SQLiteDataAdapter)CreateAdapter("SELECT * FROM DNPARAMETROS WHERE parametro='SRID_CACHE'");
            DataTable dt = new DataTable();
            adapter.Fill(dt);
            SpatialIndexInfo ogc;
            foreach (DataRow dr in dt.Rows)
            {
                ogc = new SpatialIndexInfo(dr);
                catalogDictionary.Add(ogc.Name.ToUpper(), ogc);
            }
            // Catalog rows with Orden 0 and NIXTYPE 1 get a DerivedSpatialIndexInfo whose parent
            // is found by CNITEM. That parent must already be in the dictionary from the first
            // query, or the indexer throws KeyNotFoundException.
            adapter = (SQLiteDataAdapter)CreateAdapter("SELECT * FROM DNCATALOGO WHERE  Orden=0 AND NIXTYPE=1");
            dt = new DataTable();
            adapter.Fill(dt);
            foreach (DataRow dr in dt.Rows)
            {
                SpatialIndexInfo parent = catalogDictionary[dr["CNITEM"].ToString().ToUpper()];
                SpatialIndexInfo pointCatalog = new DerivedSpatialIndexInfo(dr, parent);
                catalogDictionary.Add(pointCatalog.Name.ToUpper(), pointCatalog);
            }
        }
        /// <summary>
        /// Get the directory of the application
        /// </summary>
        /// <returns></returns>
        private string GetSpatialiteDllPath()
        {
            return System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Does nothing, so the catch blocks that call it only rethrow, after logging in the
        /// ThreadAbortException case.
        /// </summary>
        internal override void HandleReaderFailure()
        {
        }

        internal override void ResetCommandState()
        {
            Connection.Open();
        }

        internal override void CloseConnection()
        {
            Connection.Close();
        }

        /// <summary>
        /// Writes are rejected outright, in line with _readOnly returning true.
        /// </summary>
        internal override int UpdateTable(DataTable table, IDataAdapter adp)
        {
            throw new NotSupportedException();
        }

        internal override int InsertTable(DataTable tabla, IDataAdapter adapter)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Tests the connection by reading the catalog
        /// </summary>
        /// <returns></returns>
        public override bool TestConnection()
        {
            // Returns true whenever GetCatalog completes. A failure shows up as whatever
            // GetCatalog throws, never as false.
            DataSet ds = GetCatalog();
            return true;
        }

        internal override bool SupportsCodelistCache()
        {
            // Opens a separate connection only to check that the file can be read. An
            // SQLiteException shows a message box naming ServerAlias and returns false; other
            // exceptions propagate. On success the test connection is closed, not kept.
            SQLiteConnection connection = this.GetConnection();
            try
            {
                connection.Open();
            }
            catch (SQLiteException ex)
            {
                System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(string.Format(MoGlobalization.Translator.T("La base de datos {0} no ha podido ser leida. \nSQLite dice:{1}"), ServerAlias, ex.Message), "Error de Conexión");
                return false;
            }
            connection.Close();
            return true;
        }

        /// <summary>
        /// Returns a connection to SpatiaLite engine.
        /// </summary>
        /// <returns>An SQLite Connection Object.</returns>
        private SQLiteConnection GetConnection()
        {
            // Creates the connection through the provider factory registered as
            // System.Data.SQLite; it is left closed here, and VerifyConnection opens it.
            DbConnection dbCon = AdoProviderFactories.GetFactory("System.Data.SQLite").CreateConnection();
            dbCon.ConnectionString = GetConnectionString;
            return (SQLiteConnection)dbCon;
        }
        /// <summary>
        /// "Propiedades" form. For user information about this layer
        /// </summary>
        /// <returns></returns>
        public override DialogResult EditarAtributos()
        {
            // The form is modal, and its result is returned once it closes.
            FrmSpatiaLite f = new FrmSpatiaLite(this);
            f.ShowDialog();
            return f.DialogResult;
        }

        /// <summary>
        /// Priority
        /// </summary>
        /// <returns></returns>
        public override int Priority()
        {
            return 5;
        }

        /// <summary>
        /// Get type ubication
        /// </summary>
        /// <returns></returns>
        public override string GetTypeUbication()
        {
            return "SpatialLite";
        }

        /// <summary>
        /// Credentials are ignored; the only password used is the one held in Password.
        /// </summary>
        internal override void SetCredentials(string userName, string userPassword)
        {
        }

        /// <summary>
        /// To return if this acces is readonly or not
        /// </summary>
        /// <value></value>
        public override bool _readOnly
        {
            get { return true; }
        }

        /// <summary>
        /// To return if this acces is a cache or not
        /// </summary>
        /// <value></value>
        public override bool isCache
        {
            get { return false; }
        }

        internal override string GetCodelistKey()
        {
            return string.Empty;
        }

        /// <summary>
        /// To string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null or empty alias falls back to the fixed type name.
            if (ServerAlias != null)
                if (ServerAlias.Length > 0)
                    return ServerAlias;

            return "SpatialLite";
        }

        /// <summary>
        /// Returns a HashCode according to this conection catalogs and parameters
        /// </summary>
        /// <returns>The hash code</returns>
        public override long GetCatalogHashCode()
        {
            // Sum of three hash codes: the location id, the VERSION value in DNVERSION and the
            // catalog version. A change in any of them usually changes the result. Each call
            // queries the database twice.
            return IdUbicacion.GetHashCode()
                            + GetCatalogVersionValue().GetHashCode()
                            + GetDbCatalogVersion().GetHashCode();
        }

        private object GetCatalogVersionValue()
        {
            // The DNVERSION schema is cloned from the empty catalog template, so LoadData skips
            // FillSchema and fills these typed columns. If DNVERSION has no rows, Rows[0] throws.
            IDataAdapter adapter = CreateAdapter("SELECT * FROM DNVERSION");
            DataTable table = EmptyCatalogManager.GetEmptyDBCatalog().Tables["DNVERSION"].Clone();
            FillTable(adapter, table);
            return table.Rows[0]["VERSION"];
        }

        /// <summary>
        /// Construye la sql para las query.
        /// </summary>
        /// <param name="RecordCount"></param>
        /// <param name="iLayer"></param>
        /// <param name="box"></param>
        /// <param name="TipoConexion"></param>
        /// <param name="date"></param>
        /// <param name="SubTipoCon"></param>
        /// <returns></returns>
        public override string ConstruyeSqlData(out int RecordCount, long iLayer, int[] box, string TipoConexion, object date, string SubTipoCon)
        {
            string comando = _UtilBD.razor
                             + _UtilBD.ordenSelect;
            string tabla = GetTypeUbication();
            string snp = string.Empty;
            string inst = string.Empty;
            string where = string.Empty;
            RecordCount = ConstruyeSelect(ref comando, ref snp, tabla, iLayer, null, 0);
            string layerTable = ((string)GetAttributeLayer(iLayer, Constants.GEO_COLUMN, iLayer, Constants.CSITIO));
            comando = comando + _UtilBD.From + layerTable + _UtilBD.where + snp;

            // Throws KeyNotFoundException when the layer's table is not in catalogDictionary.
            SpatialIndexInfo lay = catalogDictionary[layerTable.ToUpper()];
            // The integer query box is reprojected into the layer SRID, giving doubles in the
            // order x1, y1, x2, y2.
            double[] bounds = Transform(box, lay.Srid);

            string query;
            switch (lay.SpatialIndexType)
            {
                // Type 1 fills _UtilBD.boxIntersect with the index script, then x2, x1, y2 and y1,
                // formatted with nfi so decimals use a dot. Example: bounds {10.5, 20, 30, 40}
                // fill arguments 1 to 4 with 30, 10.5, 40 and 20.
                case 1:
                    NumberFormatInfo lnfi = nfi;
                    string strBoxQuery = _UtilBD.boxIntersect;
                    object[] objArgBox = new object[5];
                    objArgBox[0] = lay.CreateIndexScript;
                    objArgBox[1] = bounds[2];
                    objArgBox[2] = bounds[0];
                    objArgBox[3] = bounds[3];
                    objArgBox[4] = bounds[1];
                    where = string.Format(lnfi, strBoxQuery, objArgBox);
                    inst = string.Format(_UtilBD.comillas, where);
                    break;
                case 2:
                    // Type 2 builds an MBR from the bounds in their stored order, such as
                    // "BuildMBR(10.5,20,30,40)", and compares it with the layer column through
                    // DNRectify inside a NOT.
                    query = string.Format(nfi, "BuildMBR({0},{1},{2},{3})", bounds[0], bounds[1], bounds[2], bounds[3]);
                    where = string.Format("NOT(DNRectify ( {0} ) = DNRectify ({1}))", lay.Name, query);
                    inst = string.Format(_UtilBD.comillas, where);
                    break;
                // Any other index type throws, naming the layer.
                default:
                    throw new Exception(string.Format("[TPC_AccessIxTypeNotSupported]Internal Error: The index type '{0}' is not supported yet by this dll", lay.Name));
            }
            comando = comando + inst;
            // The date condition is appended only for temporal layers, so other layers ignore
            // date.
            if (IsTemporal(iLayer))
            {
                comando = comando + _UtilBD.AppendDateValue(date, 1, TipoConexion, SubTipoCon);
            }

            return comando;
        }

        /// <summary>
        /// Selects the layer's CreateIndexScript expression for rows that match keys and values.
        /// The date goes into the filter only for temporal layers. The catalog lookup throws for a
        /// layer not in catalogDictionary.
        /// </summary>
        public override string ConstruyeSqlBox(long layerAlias, string[] keys, string[] values, object date, string tipoCon, string subTipoCon)
        {
            string sql;
            string layerName = (string)GetAttributeLayer(layerAlias, Constants.GEO_COLUMN, layerAlias, Constants.CSITIO);
            string filtro;
            SpatialIndexInfo catalog = catalogDictionary[layerName.ToUpper()];

            if (IsTemporal(layerAlias))
            {
                filtro = _UtilBD.BuildColumnClause(keys, values, date, tipoCon, subTipoCon, null);
            }
            else
            {
                filtro = _UtilBD.BuildColumnClause(keys, values, null, tipoCon, subTipoCon, null);
            }

            sql = string.Format("SELECT {0} FROM {1} WHERE {2}", catalog.CreateIndexScript, catalog.Name, filtro);

            return sql;
        }

        internal override int[] GetVersionsAtDate(long iLayer, string[] keys, string[] values, DateTime date)
        {
            IDataReader dr = null;
            VerifyConnection();
            IDbCommand comando = null;
            double[] box = null;
            int[] intbox = null;
            try
            {
                comando = CreateCommand();
                string layerName = (string)GetAttributeLayer(iLayer, Constants.GEO_COLUMN, iLayer, Constants.CSITIO);
                // Key values are mapped for the layer before the SQL is built, and the
                // connection's type name is passed as the connection kind.
                values = MapKeyValues(keys, values, iLayer);
                comando.CommandText = ConstruyeSqlBox(iLayer, keys, values, date, Connection.GetType().ToString(), "");
                dr = comando.ExecuteReader();
                box = new double[4];
                bool validBbox = false;
                // Only the first row counts. No row, or a null in its first column, leaves
                // validBbox false and the method returns null. The four values are parsed from
                // their string form in the current culture, the same culture ToString used to
                // write them.
                if (dr.Read())
                {
                    if (dr[0] != DBNull.Value)
                    {
                        box[0] = Double.Parse(dr[0].ToString());
                        box[1] = Double.Parse(dr[1].ToString());
                        box[2] = Double.Parse(dr[2].ToString());
                        box[3] = Double.Parse(dr[3].ToString());
                        validBbox = true;
                    }
                }
                SpatialIndexInfo layer = catalogDictionary[layerName.ToUpper()];
                if (validBbox)
                {
                    // Converts the box from the layer SRID into a rounded integer box (see
                    // TransformToChache).
                    intbox = TransformToChache(box, layer.Srid);
                }
                else
                {
                    intbox = null;
                }
            }
            catch (ThreadAbortException ex)
            {
                // ThreadAbortException is logged first. Both catch paths call HandleReaderFailure
                // and rethrow, and finally closes the reader and disposes the command.
                DataDispatcher.ErrorLogin(ex);
                HandleReaderFailure();
                throw;
            }
            catch (Exception)
            {
                HandleReaderFailure();
                throw;
            }
            finally
            {
                if (dr != null)
                    dr.Close();

                if (comando != null)
                    comando.Dispose();
            }
            return intbox;
        }

        /// <summary>
        /// Streams rows to the callback one at a time. dt holds only the current row while dcb
        /// runs, so afterwards it holds the last row read, or none, and that table is added to ds.
        /// </summary>
        public override void RecorreCursor(DataSet ds, IDbConnection db, DataCallBack dcb, object parameters, long idLayer, string sSql, int permisoEscritura)
        {
            IDataReader dr = null;
            IDbCommand comando = CreateCommand();
            comando.CommandText = sSql;
            DataTable dt = GetTableStructure(idLayer);
            DataRow row = null;
            byte LayerType = GetCatalogIxType(idLayer.ToString());
            // -1 resets the column values; any other value adds a default column built from it.
            if (permisoEscritura == -1)
            {
                UtilidadesBD.ResetColumnValues(dt);
            }
            else
            {
                UtilidadesBD.AddDefaultColumn(dt, permisoEscritura);
            }
            try
            {

                dr = comando.ExecuteReader();
                // Reprojection uses the layer's SRID from catalogDictionary, or CacheSrid. Box
                // columns are never taken from the reader here, because boxFromReader is passed as
                // false.
                int cachedSrid = GetCatalogSrid(idLayer.ToString());
                while (dr.Read())
                {
                    row = dt.NewRow();
                    SetRowValues(LayerType, dr, cachedSrid, row, false);

                    dt.Rows.Clear();
                    dt.Rows.Add(row);
                    dcb(parameters, row);
                }
                ds.Tables.Add(dt);
            }
            catch (ThreadAbortException ex)
            {
                // Same handling as in GetVersionsAtDate: log a thread abort, call
                // HandleReaderFailure, rethrow.
                DataDispatcher.ErrorLogin(ex);
                HandleReaderFailure();
                throw;
            }
            catch (Exception)
            {
                HandleReaderFailure();
                throw;
            }
            finally
            {
                // Errors while closing or disposing are ignored, so an exception from the read
                // loop is the one that propagates.
                try
                {
                    if (dr != null)
                        dr.Close();
                    if (comando != null)
                        comando.Dispose();
                }
                catch {}
                
            }
        }

        /// <summary>
        /// Wraps the base reader in a SpatialDataReader with the layer's index info, CacheSrid,
        /// GetSRID, the z-code index and the noPoints flag. Unlike OpenDataReader, a layer missing
        /// from catalogDictionary throws here.
        /// </summary>
        internal override IDataReader OpenVersionReader(long tableName, int[] box, DateTime date, string TipoCon)
        {
            string layerName = (string)GetAttributeLayer(tableName, Constants.GEO_COLUMN, tableName, Constants.CSITIO);
            SpatialIndexInfo layerCatalog = catalogDictionary[layerName.ToUpper()];
            bool noPoints = AntesDeGuardar(GetLayerGeoField(tableName.ToString()));
            return new SpatialDataReader(base.OpenVersionReader(tableName, box, date, TipoCon), layerCatalog, CacheSrid, GetSRID, spatialIndex, noPoints);
        }

        internal override IDataReader OpenDataReader(long tableName, string[] Keys, string[] Values, DateTime date, string strInicio, string strFin)
        {
            string layerName = (string)GetAttributeLayer(tableName, Constants.GEO_COLUMN, tableName, Constants.CSITIO);
            SpatialIndexInfo layerCatalog = null;
            if (catalogDictionary.ContainsKey(layerName.ToUpper()))
            {
                layerCatalog = catalogDictionary[layerName.ToUpper()];
            }
            // A layer not in catalogDictionary passes a null catalog to the wrapper. noPoints uses
            // the same geo-field test that sets boxFromReader in LoadData.
            bool noPoints = AntesDeGuardar(GetLayerGeoField(tableName.ToString()));
            return new SpatialDataReader(base.OpenDataReader(tableName, Keys, Values, date, strInicio, strFin), layerCatalog, CacheSrid, GetSRID, spatialIndex, noPoints);
        }

        /// <summary>
        /// The source SRID comes from the first corner's coordinates, and both corners are
        /// converted with it. The result is x1, y1, x2, y2 in destinySrid, still as doubles.
        /// </summary>
        private double[] Transform(int[] box, int destinySrid)
        {
            XPoint P1 = new XPoint(box[0], box[1]);
            XPoint P2 = new XPoint(box[2], box[3]);
            int SorceSrid = SRID.GetDinanetSridFromDinanetCoordinate(P1);
            int DestinySrid = destinySrid;
            P1 = Transformations.ChangeSRID(P1, SorceSrid, DestinySrid);
            P2 = Transformations.ChangeSRID(P2, SorceSrid, DestinySrid);
            double[] bx = new double[4];
            bx[0] = P1.X1;
            bx[1] = P1.Y1;
            bx[2] = P2.X1;
            bx[3] = P2.Y1;
            return bx;
        }

        /// <summary>
        /// Reverse of Transform: the target SRID is chosen from the first corner given in the cache
        /// SRID. The box is widened to whole units, with floor for the lower corner and ceiling for
        /// the upper. Example: converted corners (10.7, 20.2) and (30.1, 40.9) give {10, 20, 31,
        /// 41}.
        /// </summary>
        private int[] TransformToChache(double[] Box, int cacheSrid)
        {
            XPoint P1 = new XPoint(Box[0], Box[1]);
            XPoint P2 = new XPoint(Box[2], Box[3]);
            int SourceSrid = cacheSrid;
            int DestinySrid = SRID.GetDinanetSrid(P1, SourceSrid);
            P1 = Transformations.ChangeSRID(P1, SourceSrid, DestinySrid);
            P2 = Transformations.ChangeSRID(P2, SourceSrid, DestinySrid);
            int[] returnbox = new int[4];
            returnbox[0] = (int)Math.Floor(P1.X1);
            returnbox[1] = (int)Math.Floor(P1.Y1);
            returnbox[2] = (int)Math.Ceiling(P2.X1);
            returnbox[3] = (int)Math.Ceiling(P2.Y1);
            return returnbox;
        }

        /// <summary>
        /// Returns a string with the columns, separated by commas, that we wish to obtain from the table
        /// </summary>
        /// <param name="idLayer">The layer id</param>
        /// <returns>The list of columns</returns>
        protected override string DevuelveColumnas(long idLayer)
        {
            // Example: columns ID, NAME, DNZCODE and GEOMETRY, with catalog GeoField GEOMETRY,
            // give ID, NAME and "GEOMETRY AS GEO_COLUMN" joined by _UtilBD.coma; DNZCODE is left
            // out. With no catalog entry every column is listed and none is aliased. A geo field
            // that is not among the table's columns is appended at the end with the alias.
            string columnas = "";
            string delimitador = "";
            string layerName = (string)GetAttributeLayer(idLayer, Constants.GEO_COLUMN, idLayer, Constants.CSITIO);
            SpatialIndexInfo catalog = null;
            if (catalogDictionary.ContainsKey(layerName.ToUpper()))
            {
                catalog = catalogDictionary[layerName.ToUpper()];
            }
            bool containingGeoField = false;
            string geoWithName = "{0} AS GEO_COLUMN";
            DataTable dataTable = GetTableStructure(idLayer);
            string actualAttrName;
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                actualAttrName = dataTable.Columns[i].ColumnName;
                // The column name is upper-cased before the lookup, so only upper-case entries of
                // columnasNoAtributos can match.
                if (catalog == null || !columnasNoAtributos.Contains(actualAttrName.ToUpper()))
                {
                    if (catalog != null && actualAttrName.Equals(catalog.GeoField, StringComparison.InvariantCultureIgnoreCase))
                    {
                        columnas = columnas + delimitador + string.Format(geoWithName, actualAttrName);
                        containingGeoField = true;
                    }
                    else
                    {
                        columnas = columnas + delimitador + actualAttrName;
                    }
                    delimitador = _UtilBD.coma;
                }
            }
            if (catalog != null && !containingGeoField)
            {
                columnas = columnas + delimitador + string.Format(geoWithName, catalog.GeoField);
            }
            return columnas;
        }

        ///<summary>
        /// Returns the last version stored in the history table
        ///</summary>
        /// <param name="idSource">Source id</param>
        /// <param name="considerarVersionConsolidada">Whether to consider the consolidated version</param>
        /// <returns>The last version, or -1 if there is none</returns>
        public override int GetLastVersionBySource(long idSource, bool considerarVersionConsolidada)
        {
            // Reads MAX(DNFIN) from the history table through FillTable. No row or a NULL maximum
            // returns -1, a nonzero maximum is returned as is, and a maximum of 0 reaches the
            // exception at the end.
            string sqlMaxGVr = "";
            sqlMaxGVr = "SELECT MAX(DNFIN) AS VERSION FROM " + Constants.H_TABLE_NAME;
            DataTable dttablaMaximaVersionGeneracion = new DataTable();

            IDataAdapter adapter = CreateAdapter(sqlMaxGVr);
            FillTable(adapter, dttablaMaximaVersionGeneracion);

            if (dttablaMaximaVersionGeneracion == null || dttablaMaximaVersionGeneracion.Rows.Count == 0 || dttablaMaximaVersionGeneracion.Rows[0][0] == System.DBNull.Value)
                return -1;
            if (dttablaMaximaVersionGeneracion.Rows.Count != 0)
            {
                int intVersionGeneracion = Convert.ToInt32(dttablaMaximaVersionGeneracion.Rows[0][0]);
                if (intVersionGeneracion != 0)
                {
                    return intVersionGeneracion;
                }
            }
            throw new ApplicationException("Error interno del sistema");
        }

        /// <summary>
        /// Chooses the target SRID for a point given its source SRID. SetGeoField and SetLayerBox
        /// call it, and it is also passed as a delegate to SpatialDataReader.
        /// </summary>
        private int GetSRID(XPoint p, int cachedSrid)
        {
            return SRID.GetDinanetSrid(p, cachedSrid);
        }

        /// <summary>
        /// Returns a DataTable with the statistic generation
        /// </summary>
        /// <returns>Always null</returns>
        public override DataTable GetDmodStatistic(DateTime initialDate, DateTime endDate, long idSource, string user, long[] layers, long idGeographicCodelist, long oidGeographicCodelist)
        {
            return null;
        }

        /// <summary>
        /// Returns a Dataset with the changes between versions. Not supported by this access.
        /// </summary>
        /// <returns>Always null</returns>
        public override System.Data.DataSet GetD_Mod(long idSource, long[] idLayers, XBox box, int firstVersion, int maxVersion)
        {
            return null;
        }
        /// <summary>
        /// Returns the information of one layer that has use to generate incrementals. Not supported by this access.
        /// </summary>
        /// <returns>Always null</returns>
        public override System.Data.DataSet GetD_Mod_Upload(long idLayer, int minVersion, int maxVersion, string operation)
        {
            return null;
        }

        /// <summary>
        /// Returns the information of one layer by version. Not supported by this access.
        /// </summary>
        /// <returns>Always null</returns>
        public override System.Data.DataSet GetDataByVersion(long idLayer, int minVersion, int maxVersion, long firstPk, int numMaxRows)
        {
            return null;
        }

        /// <summary>
        /// Not supported by this access.
        /// </summary>
        public override int GetNextVersionWithDataInDmod(long idLayer, int fromVersion)
        {
            // Throws for every layer and version.
            throw new Exception("Versiones consecutivas no validas. Alguna de las versiones no es del mismo tipo.");
        }

        /// <summary>
        /// Returns the layer data. Not supported by this access.
        /// </summary>
        /// <returns>Always null</returns>
        public override System.Data.DataTable GetDataByLayerBoxVersion(Int64 idSource, Int64 idLayer, XBox box, int version, long firstPk, int numMaxRows)
        {
            return null;
        }

        /// <summary>
        /// The transaction methods do nothing; nothing is ever written, since UpdateTable and
        /// InsertTable throw.
        /// </summary>
        public override void OpenTransaction()
        {
        }

        public override void CommitTransaction()
        {
        }

        public override void RollbackTransaction()
        {
        }

        /// <summary>
        /// Every delete path throws the translated TPC_CodeListOperationNotPosible message.
        /// </summary>
        public override void MasiveDeleteByGeographicCodelist(long[] layers, long idGeographicCodelist, long oidGeographicCodelist)
        {
            throw new Exception(MoGlobalization.Translator.T("TPC_CodeListOperationNotPosible"));
        }

        public override string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory)
        {
            throw new Exception(MoGlobalization.Translator.T("TPC_CodeListOperationNotPosible"));
        }

        public override string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory, DateTime enddate)
        {
            throw new Exception(MoGlobalization.Translator.T("TPC_CodeListOperationNotPosible"));
        }

        public override DataSet DataChangesByGeographicCodelist(long[] idLayer, long idLayerGeographicCodelist, long[] oidsGeographicCodelist, long minVersion, long maxVersion)
        {
            return null;
        }

        /// <summary>
        /// Conflict checks and saving throw the TPC_SpatiaLiteNoGeneraIncrementales message for any
        /// input.
        /// </summary>
        public override DataTable VerifyConflict(DataSet ds)
        {
            throw new Exception(MoGlobalization.Translator.T("TPC_SpatiaLiteNoGeneraIncrementales"));
        }

        public override void DataSave(ArrayList lstLayersChanges, DateTime date,
            ref DataSet dsRespuesta, bool upload, bool masiveImport,
            bool romperTemporalidadEnUpdate, bool romperTemporalidadEnMasiveImport,string InstanceApplicationId)
        {
            throw new Exception(MoGlobalization.Translator.T("TPC_SpatiaLiteNoGeneraIncrementales"));
        }

#pragma warning disable 1591
        public override void SetSecurity(DataRow dr, long idLayer)
        {
            // Every row gets NPERMISO 0, whatever the layer.
            dr["NPERMISO"] = 0;
        }

        #pragma warning restore 1591
        #region ICancelable Members

        /// <summary>
        /// Cancel.
        /// </summary>
        public void CancelCurrentRequest()
        {
            // Only sets the flag. LoadData sees it before reading the next row, stops, and clears
            // the rows already loaded. RecorreCursor and the readers from OpenDataReader do not
            // check it.
            cancelCall = true;
        }

        #endregion

        #endregion
    }
}
