/*
 * Loads croquis XML files into in-memory layer tables and writes them back to XML. On open, the
 * first token of the DN_GEOM text, or a CROQUIS column, picks the format, and older files are
 * translated first. Each source table that the static AddSchema registered is then cloned into a
 * DataSet. Geometry rows are expanded to one row per area and stamped with DN_ bookkeeping values,
 * and the DataSet is handed with its bounding box to the layer manager. The schema table and the
 * DN_PK counter are static, so all instances share them, and a table is loaded only if AddSchema
 * registered it first. On save, rows sharing a RELATED_OID are merged back into one XML row whose
 * geometry is written as delta-coded coordinate text in format 2 or 3.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using System.Xml;

using Bratetia.DataModel;
using Bratetia.DataServer.Croquis;
using Bratetia.DB;
using Bratetia.Geometry;
using Bratetia.Geometry.Transformations;
using Bratetia.DinaNetConfig;

using Bratetia.Data;

// abertura y cierre
// lectura de datos


namespace Bratetia.DataServer.Croquis
{
	/// <summary>
	/// Summary description for CroquisServer.
	/// </summary>
	/// 
	public class CroquisServer : GenericDataProvider,IGenericDataProviderMustImplement
	{
        #region constants
        /// <summary>
        /// Used both as a column name that marks a table as croquis data and as the section name of
        /// the format setting read in SaveFile.
        /// </summary>
        private const string CROQUIS_ID = "CROQUIS";
        private const string VERSION_ID = "version";
        private const string DECLARACION_DATASET = "DECLARACION";
        private const string RELATED_OID_FIELD = "RELATED_OID";
        private const string TOTAL_SURFACE_FIELD = "TOTAL_SURFACE";
        private const string DN_GEOM_FIELD = "DN_GEOM";
        private const string DN_SURFACE_FIELD = "DN_SURFACE";
        private const string DN_PK_FIELD = "DN_PK";
        private const string DN_OID_FIELD = "DN_OID";
        private const string DN_VERSION_FIELD = "DN_VERSION";
        private const string DN_INITIALDATE_FIELD = "DN_INITIALDATE";
        private const string DN_ENDDATE_FIELD = "DN_ENDDATE";
        private const string DN_PERMISSIONMASK_FIELD = "DN_PERMISSIONMASK";
        private const string DN_FIELD_PREFIX = "DN_";

        /// <summary>
        /// Format numbers written as the first token of the geometry text and read back by FromRow;
        /// SaveFile accepts only these two and falls back to 3.
        /// </summary>
        private const short FORMAT_V2 = 2;
        private const short FORMAT_V3 = 3;
        #endregion

		#region Atributos

		//Variables
		private ErrInfoCollection errors = new ErrInfoCollection();

        /// <summary>
        /// Holds the DataSet built by the most recent OpenCroquisFile call; each open replaces it,
        /// so with several files open only the last one is kept here.
        /// </summary>
        private DataSet dnDataSet;
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Category("Internal")]
        public DataSet DnDataSet
        {
            get { return dnDataSet; }
            set { dnDataSet = value; }
        }
		
    	#region Internal
		/// <summary>
		/// Static counter for DN_PK, shared by every instance and raised with
		/// Interlocked.Increment, so the first key handed out is 2 and keys stay unique across all
		/// files loaded in the process.
		/// </summary>
		static private long dnPk = 1;
		#endregion


		#endregion

		#region Constructor

		public CroquisServer()
		{
			_Name = "CroquisServer";		
		}
		#endregion

		#region Nuevos objetos publicos utilizados

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category ("Internal")]
		public ErrInfoCollection Errors
		{
			set {errors = value;}
			get {return errors;}
		}

		#endregion

		#region Redefinidas

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category ("Internal")]
		public override Hashtable HashTableSchemas
		{
            get
            {
                return hsTableSchemas;
            }
            // Setting forces DN_PK and DN_OID of every incoming schema to Int64, matching the long
            // values CreateDNTable writes; the value is stored in the static table, so it replaces
            // the schemas for all instances.
            set
            {
                GenericDataProvider.TableSchemasItem TSI;
                foreach (DictionaryEntry DE in value)
                {
                    TSI = (GenericDataProvider.TableSchemasItem)DE.Value;
                    TSI.EsquemaCapa.Columns[DN_PK_FIELD].DataType = Type.GetType("System.Int64");
                    TSI.EsquemaCapa.Columns[DN_OID_FIELD].DataType = Type.GetType("System.Int64");
                }
                hsTableSchemas = value;
            }
		}
		/// <summary>
		/// Keyed by the upper-cased original table name; each value is a TableSchemasItem whose
		/// table has been renamed to its numeric layer id.
		/// </summary>
		static private System.Collections.Hashtable hsTableSchemas = new System.Collections.Hashtable();
		
		static public Hashtable GetHsTableSchemas()
		{
			return hsTableSchemas;
		}
       
		[System.ComponentModel.Description("Descripción del acceso")]
		[System.ComponentModel.Category ("Behavior")]
        [System.ComponentModel.Browsable(false)]
		public override string AccessDescription
		{
			get
			{
				return "Servidor Croquis";
			}
		}

		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category ("Internal")]
		public override bool Singleton
		{
			get
			{
				return true;
			}
		}
		
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Category ("Internal")]
		public override string ToString()
		{
			return "Servidor CROQUIS";
		}

		#endregion

		#region Funciones

		public override string[] GetDefaultExtensions()
		{
			return new string[]{"xml"};
		}
		#region LeerFichero
		// no soportado en CROQUIS
		public override DataTable ReadFile(long idLayer, string filename, int sridOrigen)
		{

			// Always null; files are loaded only through OpenCroquisFile.
			return null;
		}
		#endregion

		#region VerInfFichero
		/// <summary>
		/// Only the file size is filled in; srid is unused, and a missing file throws.
		/// </summary>
		public override FileHeader GetFileHeader(string filename, int srid)
		{
			FileInfo fi = new FileInfo(filename);
			if (!fi.Exists)
				throw new Exception("No existe el fichero: " + filename);
			FileHeader  fh = new FileHeader();
			fh.Size = fi.Length;
			return fh;
		}
		#endregion
		
		#region AbrirFichero
		/// <summary>
		/// Método que abre un fichero
		/// </summary>
		public override void OpenFile()
		{
            System.Windows.Forms.OpenFileDialog ofdFileDialog = new System.Windows.Forms.OpenFileDialog();
            ofdFileDialog.Filter = "Ficheros XML|*.xml|Todos|*.*";
            // The file is opened only when the dialog returns OK; cancelling does nothing.
            if (DialogResult.OK == ofdFileDialog.ShowDialog())
            {
                String fileName = ofdFileDialog.FileName;
                OpenCroquisFile(fileName);
            }
		}
		#endregion

        public void OpenCroquisFile(string fileName)
        {
            // Drops any earlier load of the same path before it is added again further down.
            layerManager.RemoveFile(fileName);
            DataSet dsCroquis = Bratetia.DB.Access.LoadXml(fileName, false);
            // 1. Diferenciar entre croquis versión 1, 2 y 3.
            int I = 0, esVersion2 = 0;
            // Every column of every table is checked and each hit overwrites esVersion2, so the
            // last matching column wins: a CROQUIS column sets 1, and a DN_GEOM column sets the
            // first ';' token of the geometry text, e.g. "3;30|..." gives 3, while an empty text
            // gives 1.
            foreach (DataTable dt in dsCroquis.Tables)
            {
                DataTable dtt = dsCroquis.Tables[I];
                foreach (System.Data.DataColumn dc in dtt.Columns)
                {
                    if (dc.ColumnName == CROQUIS_ID)
                    {
                        //Utiliza los identificadores en vez de los codigos.
                        esVersion2 = 1;
                    }
                    else
                    {
                        if (dc.ColumnName == DN_GEOM_FIELD)
                        {
                            String datos;
                            try
                            {
                                // Geometry is read from the first row of the first table; if that
                                // lookup throws because there are no rows or no DN_GEOM column
                                // there, the first row of the second table is used.
                                datos = dsCroquis.Tables[0].Rows[0][DN_GEOM_FIELD].ToString();
                            }
                            catch
                            {
                                // el croquis puede no tener secciones resueltas y el componente FILE utilizar dos tablas.
                                //	NOM:VC40	PREF:VC10	NOM:VC80	PL_REF:VC12	IMGCAP:VC4	IMGREG:VC4	SUP_HA:VC10	SUP_SHA:VC10		DN_GEOM:VC4096
                                datos = dsCroquis.Tables[1].Rows[0][DN_GEOM_FIELD].ToString();
                            }
                            String[] valor = datos.Split(';');

                            if (datos == "")
                            {
                                esVersion2 = 1;
                            }
                            else
                            {
                                /* Numero de Anillos para 
                                    * - Versión 2 =Número de trozos de croquis
                                    * - Versión 3 =Número de parcelas/secciones.*/

                                esVersion2 = System.Convert.ToInt32(valor[0]);
                            }
                        }
                    }
                }
                I++;
            }

            // Only the value 1 triggers translation; formats 2 and 3 go straight to
            // CreateDNDataSet, whose FromRow parses them.
            if (esVersion2 == 1)
            {
                // El croquis es de versión 1, tenemos que traducir la tabla de peso y la de catálogo antes de ser dibujadas.
                dsCroquis = CroquisOldVersion.TraduceFicheroCroquis(dsCroquis);
            }

            // Source tables with no schema registered under their upper-cased name are left out of
            // the result.
            DataSet dsCroquisDN = CreateDNDataSet(dsCroquis);
            // Calcular la caja de los datos del XML
            Bratetia.Geometry.XBox box = null;
            // A table's BOX property is null when none of its areas had a non-zero extent; the
            // non-null boxes are merged with Union.
            foreach (DataTable dt in dsCroquisDN.Tables)
            {
                dt.ExtendedProperties["Date"] = DateTime.Today;
                Bratetia.Geometry.XBox boxDT = (Bratetia.Geometry.XBox)dt.ExtendedProperties["BOX"];
                if (boxDT != null)
                {
                    if (box == null)
                        box = boxDT;
                    else
                        box.Union(boxDT);
                }
            }

            FileInfo fi = new FileInfo(fileName);

            DataFileInfo dfi = new DataFileInfo(fileName);
            dfi.Tamano = fi.Length;
            // The zone is set to 30 whatever the file contains.
            dfi.Huso = 30;
            // With no box at all, the widest int range is used; otherwise coordinates are
            // truncated to int, e.g. 431234.9 becomes 431234.
            dfi.CajaFichero = (box == null ? new int[] { int.MinValue, int.MinValue, int.MaxValue, int.MaxValue } :
                new int[] { (int)box.P1.X, (int)box.P1.Y, (int)box.P2.X, (int)box.P2.Y });

            dfi.DatosFichero = dsCroquisDN;
            dfi.ReIndex();

            // 2. Implementando en el dataServer la opción de que la forma del xml quede encapsulada por un id y fecha de baja
            this.AddSchema(dfi);

            // 3. Añadiendo al LayerManager el fichero que se abre por este dataserver
            layerManager.AddFile(fileName, dfi, null);

            // Cargar en la propiedad el Dataset - necesario para guardar nuevamente en XML
            dnDataSet = dsCroquisDN;
            // Renamed to the same DataSet name that SaveFile writes.
            dnDataSet.DataSetName = DECLARACION_DATASET;
        }

        /// <summary>
        /// Scans the shared schema table for entries that have a DN_GEOM column and refreshes their
        /// layer name from the data model; the last such entry met in Hashtable order, which is
        /// unspecified, is attached to the file info, or null if there is none.
        /// </summary>
        private void AddSchema(DataFileInfo dfi)
        {
            Hashtable hsSchemas = GetHsTableSchemas();
            IEnumerator enumerador = hsSchemas.GetEnumerator();
            TableSchemasItem tsi = null;

            while (enumerador.MoveNext())
            {
                DictionaryEntry de = (DictionaryEntry)enumerador.Current;

                if (de.Value != null && ((TableSchemasItem)de.Value).EsquemaCapa.Columns.Contains(DN_GEOM_FIELD))
                {
                    tsi = (TableSchemasItem)de.Value;
                    tsi.NombreCapa = DinaNetDataModel.GetInstance().GetTableName(tsi.IdLayer);
                }
            }

            dfi.OptionalFileInfo = tsi;
        }

        /// <summary>
        /// Registers each table of a schema DataSet. It normalises the DN_ columns, derives a
        /// numeric layer id, renames the table to that id and stores it under its upper-cased
        /// original name.
        /// </summary>
        static internal void AddSchema(System.Data.DataSet dsSchema)
        {
            foreach (DataTable dt in dsSchema.Tables)
            {
                AddDNColumns(dt);

                string tableName = dt.TableName.ToUpper();

                string TableName2 = tableName;
                // A name that is already registered throws ApplicationException here, before
                // Hashtable.Add would raise its own ArgumentException; calling this twice with the
                // same schema fails on its first table.
                if (hsTableSchemas[TableName2] != null)
                {
                    throw new ApplicationException(TableName2 + ": Capa repetida");
                }

                // Formato de IDS:
                // (X+1) DNDBObjectTypes + (HashCode del DataSet NOMBRE_SIN_EXTENSION*1073741824 = X * 2^30
                // + (HadhCode del nombre de capa (siempre dentro de ese DataSet) en dinanet)
                // el +1 es para evitar las coincidencias con números cercanos a 0. Antes de añadirse a 
                // DNDataModel , el DNDataLayer sumará 1 - integrando esto a la comprobación en DNDataModel.GetTableName

                Int64 pow = (Int64)System.Math.Pow(2,30);
                // Id is 2^30 times the absolute hash of the DataSet name plus the absolute hash of
                // the table name; e.g. hashes 5 and -7 give 5*1073741824+7 = 5368709127. Both
                // factors are below 2^31, so the result fits in Int64, but Math.Abs throws
                // OverflowException for a hash of int.MinValue.
                Int64 id_croquis = pow * Math.Abs(dsSchema.DataSetName.GetHashCode())
                      + Math.Abs(tableName.GetHashCode());

                // GetSavingTable later parses this name with Int64.Parse to look up the layer name
                // again.
                dt.TableName = id_croquis.ToString();

                GenericDataProvider.TableSchemasItem ht = new GenericDataProvider.TableSchemasItem();
                // AddDNColumns has already removed any source DN_GEOM and added its own only to
                // croquis tables, so both tests pick the same tables: type 3 for croquis tables, 0
                // for the rest.
                if (dt.Columns[DN_GEOM_FIELD] != null)
                    ht.Tipo = 3;
                else if (dt.Columns[CROQUIS_ID] != null)
                    ht.Tipo = 3;
                else
                    ht.Tipo = 0;
                ht.EsquemaCapa = dt;
                ht.AditionalLayerInfo = null;
                ht.IdLayer = id_croquis;
                ht.NombreCapa = TableName2;

                hsTableSchemas.Add(TableName2, ht);
            }
        }

        private DataSet CreateDNDataSet(DataSet ds)
        {
            DataSet dsDN = new DataSet();

            foreach (DataTable dt in ds.Tables)
            {
                string tableName = dt.TableName.ToUpper();
                GenericDataProvider.TableSchemasItem tsi = (GenericDataProvider.TableSchemasItem)
                    this.HashTableSchemas[tableName];

                if (tsi != null)
                    CreateDNTable(tsi, dt, dsDN);
            }
            // The output keeps the source DataSet name, and its tables follow source order.
            dsDN.DataSetName = ds.DataSetName;

            return dsDN;
        }

        private void CreateDNTable(GenericDataProvider.TableSchemasItem tsi, DataTable dt, DataSet dsDN)
        {
            Bratetia.Geometry.XBox box = null;
            // Errors are cleared for each table, so after a load of several tables Errors holds
            // only the entries of the last one.
            errors.Clear();

            // Clone copies the schema's columns and constraints but no rows.
            DataTable dtDN = tsi.EsquemaCapa.Clone();
            dsDN.Tables.Add(dtDN);

            if (dtDN.Columns[DN_GEOM_FIELD] != null)
            {
                dtDN.Columns.Add(RELATED_OID_FIELD, Type.GetType("System.Int64"));
                dtDN.Columns.Add(TOTAL_SURFACE_FIELD, Type.GetType("System.Double"));
                // RELATED_OID holds the DN_OID of the first area made from the same source row, so
                // this default view shows one row per source row: the row of its first area.
                dtDN.DefaultView.RowFilter = String.Format("{0}={1}", DN_OID_FIELD, RELATED_OID_FIELD);
            }

            for (int I = 0; I < dt.Rows.Count; I++)
            {
                DataRow drDN = dtDN.NewRow();
                DataRow drOriginal = dt.Rows[I];

                // Columns are walked from last to first; DN_ columns are skipped here and filled
                // after the geometry is parsed.
                for (int J = dtDN.Columns.Count - 1; J >= 0; J--)
                {
                    DataColumn dcDN = dtDN.Columns[J];
                    String column = dcDN.ColumnName.ToUpper();
                    if (!column.StartsWith(DN_FIELD_PREFIX))
                    {
                        // Si es --> es un campo columna que no ha de ser guardada.
                        // (Campos especiales)
                        if (column.Equals(TOTAL_SURFACE_FIELD) && dt.Columns.Contains(DN_SURFACE_FIELD))
                        {
                            double surface = string.IsNullOrEmpty(drOriginal[DN_SURFACE_FIELD].ToString())
                                                 ? 0
                                                 : Utils.FieldDouble(drOriginal, DN_SURFACE_FIELD);
                            drDN[TOTAL_SURFACE_FIELD] = surface;
                        }
                        else
                        {
                            try
                            {
                                DataColumn dcOriginal = dt.Columns[column];
                                // Empty source values are not copied, and a non-nullable column
                                // that is still null then gets a default instance of its type from
                                // Utils.CreateObject.
                                if (dcOriginal != null && !string.IsNullOrEmpty(drOriginal[dcOriginal].ToString()))
                                    drDN[column] = drOriginal[dcOriginal];
                                if (drDN.IsNull(column) && !dcDN.AllowDBNull)
                                    drDN[column] = Utils.CreateObject(dcDN.DataType.ToString());
                            }
                            catch (Exception ex)
                            {
                                // A failed conversion is logged with a 1-based row number and the
                                // column is left as it was, so loading goes on.
                                ErrInfo error = new ErrInfo(dtDN.TableName, column, I + 1, dtDN.Columns[column].DataType.ToString(), ex.Message);
                                errors.Add(error);
                            }
                        }
                    }
                }

                if (dtDN.Columns[DN_GEOM_FIELD] != null)
                {
                    long idRelated = 0;

                    // FromRow returns one empty area when the geometry text is missing or empty,
                    // so each source row gives at least one row; a text with several areas gives
                    // one row per area, each a copy of the attributes in drDN.
                    GAreaCollection areas = FromRow(drOriginal);
                    for (int K = 0; K < areas.Count; K++)
                    {
                        DataRow newdrDN = dtDN.NewRow();
                        for (int L = 0; L < drDN.ItemArray.Length; L++)
                            newdrDN[L] = drDN[L];
                        areas[K].Row = newdrDN;
                        // The reflector writes the area's geometry columns into the copy; the
                        // label and the box merge below happen only for areas with a non-zero
                        // width or height.
                        new GAreaRowReflector(newdrDN).UpdateRow(areas[K]);

                        XBox box2 = areas[K].Box;
                        if (box2.Height != 0 || box2.Width != 0)
                        {
                            // creación de la geometría del texto
                            GLabel label = new GLabel();
                            label.P1 = label.P2 = areas[K].Centroid;
                            areas[K].Row["DN_LBL"] = label.Pack();

                            if (box == null) box = box2; else box.Union(box2);
                        }

                        // Each area row gets its own DN_OID, and the first one becomes RELATED_OID
                        // for every row of this source row; e.g. if three areas receive OIDs 40,
                        // 41 and 42, all three carry RELATED_OID 40, which AddRows uses to merge
                        // them on save.
                        newdrDN[DN_OID_FIELD] = base.GetDnOid(tsi.IdLayer);

                        if (K == 0) idRelated = (long)newdrDN[DN_OID_FIELD];

                        newdrDN[DN_PK_FIELD] = Interlocked.Increment(ref dnPk);
                        newdrDN[DN_VERSION_FIELD] = 1;
                        // Validity runs from ten years before load time to DateTime.MaxValue; the
                        // version is 1 and the permission mask is 5.
                        newdrDN[DN_INITIALDATE_FIELD] = System.DateTime.Now.AddYears(-10);
                        newdrDN[DN_ENDDATE_FIELD] = DateTime.MaxValue;
                        newdrDN[DN_PERMISSIONMASK_FIELD] = 5;
                        newdrDN[RELATED_OID_FIELD] = idRelated;
                        dtDN.Rows.Add(newdrDN);
                    }
                }
                else
                {
                    // toda creación de texto es de punto
                    DataRow newdrDN = dtDN.NewRow();
                    // Non-geometry tables copy the row once and get the same DN_ stamps, but no
                    // RELATED_OID, since such a table has no such column.
                    for (int L = 0; L < drDN.ItemArray.Length; L++)
                        newdrDN[L] = drDN[L];
                    newdrDN[DN_OID_FIELD] = base.GetDnOid(tsi.IdLayer);
                    newdrDN[DN_PK_FIELD] = Interlocked.Increment(ref dnPk);
                    newdrDN[DN_VERSION_FIELD] = 1;
                    newdrDN[DN_INITIALDATE_FIELD] = System.DateTime.Now.AddYears(-10);
                    newdrDN[DN_ENDDATE_FIELD] = DateTime.MaxValue;
                    newdrDN[DN_PERMISSIONMASK_FIELD] = 5;
                    dtDN.Rows.Add(newdrDN);
                }
            }

            // AcceptChanges marks every loaded row Unchanged. BOX stays null if no area had an
            // extent. NAME keeps the source table name, because this table is named by the numeric
            // id.
            dtDN.AcceptChanges();
            dtDN.ExtendedProperties["BOX"] = box;
            dtDN.ExtendedProperties["NAME"] = dt.TableName;
        }


        /// <summary>
        /// Any column whose name starts with DN_, in any case, is removed, then the standard DN_
        /// set is added. The loop runs backwards so RemoveAt does not shift columns not yet
        /// checked, and the croquis test runs first because the removal deletes DN_GEOM.
        /// </summary>
        private static void AddDNColumns(DataTable dt)
        {
            bool isCroquisTable = (dt.Columns[DN_GEOM_FIELD] != null || dt.Columns[CROQUIS_ID] != null);

            for (int I = dt.Columns.Count - 1; I >= 0; I--)
                if (dt.Columns[I].ColumnName.ToUpper().StartsWith(DN_FIELD_PREFIX))
                    dt.Columns.RemoveAt(I);

            dt.Columns.Add(DN_PK_FIELD, Type.GetType("System.Int64"));
            dt.Columns.Add(DN_OID_FIELD, Type.GetType("System.Int64"));
            dt.Columns.Add(DN_VERSION_FIELD, Type.GetType("System.Int32"));
            dt.Columns.Add(DN_INITIALDATE_FIELD, Type.GetType("System.DateTime"));
            dt.Columns.Add(DN_ENDDATE_FIELD, Type.GetType("System.DateTime"));
            dt.Columns.Add(DN_PERMISSIONMASK_FIELD, Type.GetType("System.Int32"));

            if (isCroquisTable)
            {
                dt.Columns.Add("DN_IX", Type.GetType("System.Double"));
                dt.Columns.Add(DN_GEOM_FIELD, Type.GetType("System.Byte[]"));
                dt.Columns.Add("DN_X1", Type.GetType("System.Int32"));
                dt.Columns.Add("DN_Y1", Type.GetType("System.Int32"));
                dt.Columns.Add("DN_X2", Type.GetType("System.Int32"));
                dt.Columns.Add("DN_Y2", Type.GetType("System.Int32"));
                dt.Columns.Add("DN_LBL", Type.GetType("System.Byte[]"));
                dt.Columns.Add(DN_SURFACE_FIELD, Type.GetType("System.Double"));
                dt.Columns.Add("DN_PERIMETER", Type.GetType("System.Double"));

                // DN_LBL stays null for areas with zero width and height; see CreateDNTable.
                dt.Columns["DN_LBL"].AllowDBNull = true;
            }
        }

        /// <summary>
        /// Genera la cadena de texto utm del dataserver croquis desde ED50UTM
        /// </summary>
        /// <param name="croquis">GRingCollection de los anillos a convertir</param>
        /// <param name="sb">StringBuilder en el que se escribe la salida</param>
        /// <param name="huso">huso de salida de los anillos</param>
        public static void AsTextED50FromDatabaseSRID(GRingCollection croquis, StringBuilder sb, short huso)
        {
            // Writes the ring count once, then for each ring its point count, its first point in
            // full and each later point as a difference from the one before, all scaled by 10000
            // and ';'-separated; e.g. one ring with scaled points (10,20),(13,18) gives
            // "1;2;10;20;3;-2;". An empty collection throws at croquis[0].
            int numObjets = croquis.Count;
            string anillos = croquis.Count + ";";

            int outSrid = 0;
            // Zones above 28 give 23000 plus the zone, e.g. 30 gives 23030; the others give 32600
            // plus the zone, e.g. 28 gives 32628.
            if (huso > 28) outSrid = 23000 + huso;
            else outSrid = 32600 + huso;

            // The source SRID comes from the first ring's centroid and is used for all rings.
            int sridIn = SRID.GetDinanetSridFromDinanetCoordinate(croquis[0].Centroid);

            for (int numObj = 0; numObj < numObjets; numObj++)
            {
                XPoint[] xPoints = (XPoint[])Bratetia.Geometry.Transformations.Transformations.ChangeSRID(croquis[numObj], sridIn, outSrid);
                for (int numPuntos = 0; numPuntos < xPoints.Length; numPuntos++)
                {
                    // Rounding to four decimals and then scaling turns coordinates into units of
                    // 0.0001, e.g. 431234.56789 becomes 4312345679; Convert.ToInt64 below rounds
                    // away any floating-point error that remains.
                    xPoints[numPuntos].X = Math.Round(xPoints[numPuntos].X, 4) * 10000;
                    xPoints[numPuntos].Y = Math.Round(xPoints[numPuntos].Y, 4) * 10000;
                }

                int numPuntosTotal = xPoints.Length;
                anillos += numPuntosTotal + ";";
                sb.Append(anillos);

                for (int numPuntos = 0; numPuntos < xPoints.Length; numPuntos++)
                {
                    if (numPuntos == 0)
                    {
                        sb.Append(Convert.ToInt64(xPoints[numPuntos].X));
                        sb.Append(";");
                        sb.Append(Convert.ToInt64(xPoints[numPuntos].Y));
                        sb.Append(";");
                    }
                    else
                    {
                        long difX = Convert.ToInt64(xPoints[numPuntos].X) - Convert.ToInt64(xPoints[numPuntos - 1].X);
                        long difY = Convert.ToInt64(xPoints[numPuntos].Y) - Convert.ToInt64(xPoints[numPuntos - 1].Y);
                        sb.Append(difX.ToString());
                        sb.Append(";");
                        sb.Append(difY.ToString());
                        sb.Append(";");
                    }
                }
                // Cleared so the ring count appears only before the first ring.
                anillos = "";
            }
        }

        /// <summary>
        /// Genera la cadena de texto utm del dataserver croquis desde ED50UTM
        /// </summary>
        /// <param name="croquis">GAreaCollection de las areas convertidas</param>
        /// <returns></returns>
        public static string AsTextED50FromDatabaseSRID(GAreaCollection croquis)
        {
            string salida = string.Empty;

            // Writes format 3 with the zone of the whole collection's box, then the area count,
            // then each area's rings; e.g. two areas in zone 30 begin "3;30|2;". An empty
            // collection gives an empty string.
            if (croquis.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("3;");

                UtmProjector up = UtmProjector.GetInstance();

                short huso = up.GetUtmZone(croquis.Box);

                sb.Append(huso + "|");
                sb.Append(croquis.Count + ";");

                foreach (GArea area in croquis)
                {
                    AsTextED50FromDatabaseSRID(area, sb, huso);
                }

                salida = sb.ToString();
            }

            return salida;
        }

        /// <summary>
        /// Genera la cadena de texto del croquis para el dataserver croquis.
        /// </summary>
        /// <param name="version">Versión del formato croquis</param>
        /// <returns>Cadena en formato croquis</returns>
        public static string AsTextED50FromDatabaseSRID(GArea croquis, short version)
        {

            string salida = "";

            // Format 2 uses the area's own text method. Format 3 writes an area count of 1 and
            // then the ring text, the layout FromRow expects after '|'. A version above 3 gets
            // only the header, and an area with no rings gives an empty string.
            if (croquis.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(version + ";");

                UtmProjector up = UtmProjector.GetInstance();

                short huso = up.GetUtmZone(croquis.Box);

                sb.Append(huso + "|");
                if (version < FORMAT_V3)
                {
                    sb.Append(croquis.AsTextED50FromDatabaseSRID(huso));
                }
                else if(version == FORMAT_V3)
                {
                    sb.Append("1;");
                    AsTextED50FromDatabaseSRID(croquis, sb, huso);
                }
                salida = sb.ToString();
            }

            return salida;
        }

		public override void CloseFile(String filename)
		{
			// Only the layer manager entry is removed; dnDataSet keeps its contents.
			layerManager.RemoveFile(filename);
		}

		public override void CloseAllFiles()
		{
			layerManager.Clear();
		}

		#region Implementation IsAssigned interface

		/// <summary>
		/// This datasaerver have edition
		/// </summary>
		/// <returns></returns>
		public override bool SupportEdition()
		{
			return true;
		}

		/// <summary>
		/// This dataserver doesnt support undo
		/// </summary>
		/// <returns>false</returns>
		public override bool HasChanges(string filename)
		{
			// Always false, whatever the file.
			return false;
		}

		#endregion

		public override void SaveFile(String fileName, System.Data.DataSet dsDN)
		{
            // Builds a new DataSet with one table per layer table, merges area rows back into
            // source rows and writes the result as XML without schema, in ISO-8859-1.
            DataSet dsCroquis = new DataSet();
            dsCroquis.DataSetName = DECLARACION_DATASET;

            // FORMAT VERSION PARAMETER CONFIGURATION
            const short defaultFormat = FORMAT_V3;

            string strValue = DNConfig.GetInstance().Manager.GetValue(CROQUIS_ID, VERSION_ID);
            short iValue;
            // A non-empty setting must parse as Int16 or Convert throws; any value other than 2 or
            // 3 becomes 3, and an empty setting also gives 3.
            if (!String.IsNullOrEmpty(strValue))
            {
                iValue = Convert.ToInt16(strValue);
                if (iValue != FORMAT_V2 && iValue != FORMAT_V3)
                    iValue = FORMAT_V3;
            }
            else
                iValue = defaultFormat;


            foreach (System.Data.DataTable dt in dsDN.Tables)
            {
                DataTable dtCroquis = GetSavingTable(dt);
                dsCroquis.Tables.Add(dtCroquis);

                // Carga de datos
                AddRows(dtCroquis, dt.Rows, iValue);

                dtCroquis.AcceptChanges();
            }

            // Guardar datos
            dsCroquis.Namespace = String.Empty;
            dsCroquis.AcceptChanges();
            // Se cambia la forma de guardar: Para quitarle el namespace generado por la forma anterior
			using (FileStream fs = File.Create(fileName))
			{
                // WriteStartDocument(true) writes standalone="yes" in the declaration, and
                // IgnoreSchema leaves the inline XSD out.
                using (XmlTextWriter writer = new XmlTextWriter(fs, System.Text.Encoding.GetEncoding("ISO-8859-1")))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument(true);
                    dsCroquis.WriteXml(writer, XmlWriteMode.IgnoreSchema);
                    writer.Close();
                }
            }
		}

        /// <summary>
        /// Añade una serie de rows del croquis del dinanet a la tabla del croquis del dataset para guardar
        /// </summary>
        /// <param name="dt">Tabla que guarda en croquis a la que se le añadirán los datos</param>
        /// <param name="dnRows">Rows que tienen los datos para ser guardados</param>
        private static void AddRows(DataTable dt, DataRowCollection dnRows, short version)
        {
            // Rows are copied to an array and Deleted or Detached ones are dropped, since the
            // current values of a Deleted row cannot be read.
            DataRow[] rows = new DataRow[dnRows.Count];
            dnRows.CopyTo(rows, 0);

            rows = Array.FindAll(rows,
                    dr => (dr.RowState != DataRowState.Deleted && dr.RowState != DataRowState.Detached)
                    );

            // Each pass takes the first remaining row as base, writes one output row for it and
            // its related rows, then removes them; the base row is always among those removed, so
            // the loop ends.
            while (rows.Length > 0)
            {
                DataRow baseRow = rows[0];

                DataRow[] relatedRows = GetRelatedRows(rows, version);    

                // Delaración con columnas igual a la del dataset del datoserver.
                DataRow newrow = dt.NewRow();

                foreach (DataColumn dc in dt.Columns)
                {
                    switch (dc.ColumnName)
                    {
                        // Geometry and surface come from all related rows; every other column
                        // comes from the base row.
                        case DN_GEOM_FIELD:
                            String text = GetGeometryAsText(relatedRows, version);
                            newrow[dc] = text;
                            break;
                        case DN_SURFACE_FIELD:
                            double totalSurface = GetTotalSurface(relatedRows);
                            newrow[dc] = totalSurface;
                            break;
                        default:
                            newrow[dc.ColumnName] = baseRow[dc.ColumnName];
                            break;
                    }
                }
                dt.Rows.Add(newrow);

                // Filtrado de las filas procesadas
                rows = GetUnprocessedRows(rows, version);
            }
        }

        /// <summary>
        /// Sums DN_SURFACE over the related rows, e.g. 1.5 and 2.25 give 3.75; SaveFile stores it
        /// in an int column.
        /// </summary>
        private static double GetTotalSurface(IEnumerable<DataRow> relatedRows)
        {
            double totalSurface = 0;
            foreach (DataRow row in relatedRows)
            {
                totalSurface += (double)row[DN_SURFACE_FIELD];
            }
            return totalSurface;
        }

        private static DataRow[] GetUnprocessedRows(DataRow[] drc, short version)
        {
            DataRow[] unprocessedRows;
            DataRow baseRow = drc[0];
            // In format 2, or without a RELATED_OID column, only the first row is consumed, e.g. 3
            // rows leave 2 and a single row leaves an empty array that ends the loop; otherwise
            // every row sharing the base row's RELATED_OID is removed.
            if (version == FORMAT_V2 || !baseRow.Table.Columns.Contains(RELATED_OID_FIELD))
            {
                unprocessedRows = new DataRow[drc.Length - 1];
                if (drc.Length > 1)
                    Array.ConstrainedCopy(drc, 1, unprocessedRows, 0, unprocessedRows.Length);
            }
            else
            {
                unprocessedRows = Array.FindAll(drc, dr => !baseRow[RELATED_OID_FIELD].Equals(dr[RELATED_OID_FIELD]));
            }
            return unprocessedRows;
        }

        private static string GetGeometryAsText(DataRow[] relatedRows, short version)
        {
            String text;
            int relatedCount = relatedRows.Length;
            // A single row is written with the configured version, and several rows are written as
            // a collection, which always uses format 3. Several rows occur only in format 3,
            // because in format 2 GetRelatedRows returns just the base row.
            if (relatedCount == 1)
            {
                GeometryRowReflector reflector = GeometryRowReflector.GetReflector(relatedRows[0]);
                GArea area = reflector.GetGeometry() as GArea;
                text = AsTextED50FromDatabaseSRID(area, version);
            }
            else
            {
                GAreaCollection areaColl = new GAreaCollection();
                foreach (DataRow row in relatedRows)
                {
                    GeometryRowReflector reflector = GeometryRowReflector.GetReflector(row);
                    GArea area = reflector.GetGeometry() as GArea;
                    areaColl.Add(area);
                }
                text = AsTextED50FromDatabaseSRID(areaColl);
            }

            return text;
        }

        private static DataRow[] GetRelatedRows(DataRow[] drc, short version)
        {
            DataRow baseRow = drc[0];
            // Matches with Equals on the boxed values and keeps array order, so the base row comes
            // first.
            DataRow[] relatedRows = (version == FORMAT_V2 || !baseRow.Table.Columns.Contains(RELATED_OID_FIELD)) ?
                                       new DataRow[] { baseRow } :
                                       Array.FindAll(drc, relatedRow => baseRow[RELATED_OID_FIELD].Equals(relatedRow[RELATED_OID_FIELD]));
            return relatedRows;
        }

        private static System.Data.DataTable GetSavingTable(DataTable dtDN)
        {
            DataTable dtCroquis = new DataTable();

            // Turns the numeric table name set by AddSchema back into the layer name.
            dtCroquis.TableName = DinaNetDataModel.GetInstance().GetTableName(Int64.Parse(dtDN.TableName));
            foreach (DataColumn dc in dtDN.Columns)
            {
                string column = dc.ColumnName.ToUpper();
                // Of the DN_ columns only DN_GEOM, as string text, and DN_SURFACE, as int, are
                // kept. RELATED_OID and TOTAL_SURFACE are dropped, and every other column keeps
                // its type, nullability and default.
                if (column.StartsWith(DN_FIELD_PREFIX))
                {
                    switch (column)
                    {
                        case DN_GEOM_FIELD:
                            dtCroquis.Columns.Add(new DataColumn(dc.ColumnName.ToUpper(),typeof(String)));
                            break;
                        case DN_SURFACE_FIELD:
                            dtCroquis.Columns.Add(new DataColumn(dc.ColumnName.ToUpper(), typeof(int)));
                            break;
                        default:
                            break;
                    }
                }
                else if (!(column.Equals(RELATED_OID_FIELD) || column.Equals(TOTAL_SURFACE_FIELD)))
                {
                    DataColumn newCol = new DataColumn(dc.ColumnName.ToUpper(), dc.DataType);
                    newCol.AllowDBNull = dc.AllowDBNull;
                    newCol.DefaultValue = dc.DefaultValue;
                    dtCroquis.Columns.Add(newCol);
                }
            }
            return dtCroquis;
        }

        /// <summary>
        /// Obtiene las áreas del croquis a partir de la cadena de texto de la fila.
        /// </summary>
        /// <param name="dr">Fila con la geometría en formato croquis</param>
        /// <returns>Áreas del croquis</returns>
        private static GAreaCollection FromRow(DataRow dr)
        {
            GAreaCollection areas = new GAreaCollection();

            // A missing column or an empty text gives one empty area, so the caller still creates
            // a row.
            if (!dr.Table.Columns.Contains(DN_GEOM_FIELD))
            {
                areas.Add(new GArea());
                return areas;
            }

            string texto = dr[DN_GEOM_FIELD].ToString();
            if (string.IsNullOrEmpty(texto))
            {
                areas.Add(new GArea());
                return areas;
            }

            // Text has the form "format;zone|rest"; the first part gives the format and the zone.
            string[] valor = texto.Split('|');
            string[] primero = valor[0].Split(';');
            short formato = System.Convert.ToInt16(primero[0]);
            short huso = System.Convert.ToInt16(primero[1]);

            // Format 2 has no area count after '|', so "1;" is prepended and it parses like format
            // 3, e.g. "2;30|4;..." becomes "1;4;...".
            if (formato == FORMAT_V2)
            {
                valor[1] = "1;" + valor[1];
            }

            string texto1 = valor[1];
            areas.FromTextED50ToDatabaseSRIDCroquis(texto1, huso, formato);

            return areas;
        }


		#endregion

		#region GetTypeUbication
		public override string GetTypeUbication()
		{
			return "Croquis";
		}
		#endregion

		#region EditarAtributos

		public override DialogResult EditarAtributos()
		{
            // Shows the settings form modally and returns the result it was closed with.
            FrmCroquisServer f = new FrmCroquisServer(this);
			f.ShowDialog();
			return f.DialogResult;
		}

		#endregion

		public override  bool TestConnection()
		{
			// Clears the cached catalogs and reloads them; returns true unless GetCatalog throws.
			dsCatalogos=null;
			this.GetCatalog();
			return true;
		}

		#region Not implemented
 
		public override string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory)
		{
            // Both DeleteByAttributes overloads always throw ApplicationException.
            throw new ApplicationException("DataServer.Croquis: DeleteByAttributes - NOT IMPLEMENTED");
		}
		public override string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory,
												  DateTime enddate)
		{
            throw new ApplicationException("DataServer.Croquis: DeleteByAttributes - NOT IMPLEMENTED");
		}
		#endregion
	}
}
