/*
 * Loads XML files whose tables carry WKT geometry into layer tables with the standard DN_ columns,
 * and turns area geometry back into a delta-encoded UTM text format. AddSchema(DataSet) must first
 * register each layer's schema in a static table keyed by upper-case name; OpenWKTFile then
 * validates a file with CheckWKT, builds one output table per registered source table through
 * CreateDNTable and hands the result to the layer manager. FromRow parses and reprojects WKT using
 * the Srid field that InitializeSrid sets from the data. AddRows, GetSavingTable and the AsText
 * overloads merge related rows into one text row per source record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading;
using Microsoft.SqlServer.Types;
using Bratetia.Data;
using Bratetia.DataModel;
using Bratetia.DB;
using Bratetia.Geometry;
using Bratetia.Geometry.Transformations;
using System.Windows.Forms;
using System.IO;

namespace Bratetia.DataServer.WKT {
    public class WKTServer : GenericDataProvider, IGenericDataProviderMustImplement {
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
        /// Values passed as version to AddRows and AsText: FORMAT_V2 treats every row as its own
        /// record and uses the ED50 text path, FORMAT_V3 groups rows by RELATED_OID and uses the
        /// delta-encoded ring format.
        /// </summary>
        private const short FORMAT_V2 = 2;
        private const short FORMAT_V3 = 3;

        private const string WKT = "WKT";

        private const int SRID_CANARIAS = 994326;
        private const byte TIPO_POLYGON = 3;
        private const byte TIPO_TEXT = 0;

        /// <summary>
        /// Static counter shared by every instance; Interlocked.Increment returns the incremented
        /// value, so the first DN_PK handed out is 2 and keys stay unique across threads and
        /// tables.
        /// </summary>
        private static long dnPk = 1;
        /// <summary>
        /// Read by FromRow and IsCanarias; InitializeSrid overwrites it for each table that has an
        /// SRID column, so it can change partway through one file.
        /// </summary>
        private int srid;
        private int sridDinanetCanarias;
        /// <summary>
        /// Static registry of layer schemas keyed by upper-case table name and shared by all
        /// instances; AddSchema(DataSet) fills it, CreateDNDataSet and AddSchema(DataFileInfo) read
        /// it, and the HashTableSchemas setter replaces it wholesale.
        /// </summary>
        private static System.Collections.Hashtable hsTableSchemas = new Hashtable();

        [System.ComponentModel.Browsable(false)]
        public int Srid {
            set { this.srid = value; }
            get { return srid; }
        }

        [System.ComponentModel.Browsable(false)]
        public int SridDinanetCanarias {
            set { this.sridDinanetCanarias = value; }
            get { return sridDinanetCanarias; }
        }

        public static System.Collections.Hashtable GetHsTableSchemas() {
            return hsTableSchemas;
        }

        /// <summary>
        /// CreateDNTable clears this list on each call, so after a file is opened it only holds
        /// failures from the last table it processed.
        /// </summary>
        ErrInfoCollection errors = new ErrInfoCollection();

        public WKTServer()
        {
            base._Name = "WKTServer";
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Category("Internal")]
        public ErrInfoCollection Errors {
            get { return errors; }
            set { errors = value; }
        }

        [System.ComponentModel.Category("Internal"),System.ComponentModel.Browsable(false)]
        public DataSet DnDataSet {
            set {dnDataSet = value;}
            get {return dnDataSet;}
        }

        [System.ComponentModel.Category("Internal"),System.ComponentModel.Browsable(false)]
        public override System.Collections.Hashtable HashTableSchemas {
            get { return hsTableSchemas; }
            // Forces DN_PK and DN_OID to Int64 in every incoming schema before replacing the
            // static registry, so each item must have both columns, and ADO.NET only allows the
            // type change while the schema table holds no rows.
            set {
                GenericDataProvider.TableSchemasItem tsi;
                foreach(DictionaryEntry de in value)
                {
                    tsi=(TableSchemasItem)de.Value;
                    tsi.EsquemaCapa.Columns[DN_PK_FIELD].DataType = System.Type.GetType("System.Int64");
                    tsi.EsquemaCapa.Columns[DN_OID_FIELD].DataType = System.Type.GetType("System.Int64");
                }

                hsTableSchemas = value;
            }
        }

        private DataSet dnDataSet;

        [System.ComponentModel.Description("Descripción del acceso"), System.ComponentModel.Category("Behavior"), System.ComponentModel.Browsable(false)]
        public override string AccessDescription {
            get {
                return "Servidor WKT";
            }
        }

        /// <summary>
          /// Indica si se permite sólo una versión del DataServer activa por cada DataServer
          /// </summary>
          [System.ComponentModel.Category("Internal"),System.ComponentModel.Browsable(false)]
          public override bool Singleton {
              get { return true; }
          }

        [System.ComponentModel.Category("Internal"),System.ComponentModel.Browsable(false)]
        public override string ToString() {
            return "Servidor WKT";
        }

        /// <summary>
          /// Obtiene las extensiones del fichero por defecto
          /// </summary>
          public override string[] GetDefaultExtensions()
          {
              return new string[] { "xml" };
          }

        /// <summary>
          /// Lee un fichero
          /// </summary>
          public override DataTable ReadFile(long idLayer, string filename, int sridOrigen)
          {
              // Always returns null; this provider loads its data through OpenWKTFile.
              return null;
          }

          /// <summary>
          /// Obtiene la info de la cabecera de un fichero
          /// </summary>
          public override FileHeader GetFileHeader(string filename, int srid)
          {
              // Only the size is filled in; a missing file throws rather than returning an empty
              // header.
              FileInfo f = new FileInfo(filename);
              if (!f.Exists)
              {
                  throw new Exception("No existe el fichero: " + filename);
              }
  
              FileHeader fh = new FileHeader();
              fh.Size = f.Length;
              
              return fh; //devolvemos el file header
          }

          /// <summary>
          /// Pregunta al usuario por un fichero y lo abre sin devolver nada
          /// </summary>
          public override void OpenFile()
          {
            OpenFileDialog fd = new OpenFileDialog();
            fd.Filter="Ficheros XML|*.xml|Todos|*.*";
            DialogResult dlgRes = fd.ShowDialog();
            // Cancelling the dialog leaves the loaded files untouched.
            if(dlgRes==DialogResult.OK)
            {
               string fileName = fd.FileName;
               OpenWKTFile(fileName);
            }
          }

          public override void CloseFile(string filename)
          {
              layerManager.RemoveFile(filename);
          }

          public override void CloseAllFiles()
          {
              layerManager.Clear();
          }

          /// <summary>
          /// Indica si el dataServer da la posibilidad de edición o solo lectura
          /// </summary>
          public override bool SupportEdition()
          {
              return true;
          }

          /// <summary>
          /// Indica si para el fichero existen cambios pendientes de ser salvados a su almacen origen
          /// </summary>
          public override bool HasChanges(string filename)
          {
              return false;
          }

          /// <summary>
          /// Obsolete with error set to true, so a direct call does not compile; a call through the
          /// base type still reaches this override and throws.
          /// </summary>
          [Obsolete("Utilizar el metodo Export de Bratetia.Export.dll para salvar a fichero wkt.", true)]
          public override void SaveFile(string fileName, DataSet dsDN)
          {
              throw new NotImplementedException("Error de programación. El metodo SaveFile del DataserverWKT no está implementado");
          }

          /// creamos una tabla igual a las anteriormente indicadas y añadimos registros que tienen que tener el mismo 
        /// arranque. Cuando la geometria sea la misma, solo se incluirá la geometria en el primer elemento. Los 
        /// siguientes seran clones del pimero salvo su pk y sus geometrias internas
        private static void AddRows(DataTable dt, DataRowCollection dnRows, short version)
        {
            // Works on a copy of the rows without Detached and Deleted ones. Each pass takes the
            // first remaining row as base, gets its group from GetRelatedRows, writes one output
            // row and continues with what GetUnprocessedRows left. Example in V3: RELATED_OID
            // values 7, 7, 9 give two passes, one row for both 7s and one for the 9.
            DataRow[] drc = new DataRow[dnRows.Count];
            dnRows.CopyTo(drc, 0);
            drc = Array.FindAll(drc, delegate(DataRow dr) { return (dr.RowState != DataRowState.Detached && dr.RowState!= DataRowState.Deleted); });
            // The loop ends because the base row always matches its own RELATED_OID, or is dropped
            // by position in V2, so each pass removes at least one row.
            while (drc.Length > 0) {
                var baseRow = drc[0];
                var retNoProc = GetUnprocessedRows(drc, version);
                var relatedRows = GetRelatedRows(drc, version);
                var newRow = dt.NewRow();
                foreach (DataColumn dc in dt.Columns) {
                    // DN_GEOM receives the text of the whole group and DN_SURFACE its summed
                    // surface; every other column is copied from the base row by name, so each
                    // column of dt must exist in the source table.
                    switch (dc.ColumnName) {
                        case DN_GEOM_FIELD: //en el primero se incluirá la geometría
                            string geomText = GetGeometryAsText(relatedRows, version);
                            newRow[dc]=geomText;
                            break;
                        case DN_SURFACE_FIELD:
                            double totalSurface = GetTotalSurface(relatedRows);
                            newRow[dc] = totalSurface;
                            break;
                        default:
                            newRow[dc] = baseRow[dc.ColumnName];
                            break;
                    }
                }
                dt.Rows.Add(newRow);

                drc = retNoProc;
            }
        }

        /// <summary>
        /// Each DN_SURFACE value is cast straight to double, so every related row needs a double
        /// there; an empty group gives 0.
        /// </summary>
        private static double GetTotalSurface(IEnumerable<DataRow> relatedRows)
        {
            double totalSuface = 0;
            foreach (DataRow dr in relatedRows) {
                totalSuface += (double)dr[DN_SURFACE_FIELD];
            }
            return totalSuface;
        }

        /// <summary>
        /// Mirrors GetRelatedRows: in V2 or without a RELATED_OID column it drops only the first
        /// row by position, so a single row leaves an empty array; otherwise it keeps every row
        /// whose RELATED_OID differs from the first row's.
        /// </summary>
        private static DataRow[] GetUnprocessedRows(DataRow[] drc, short version) {
            var baseRow = drc[0];
            DataRow[] retNoProc;
            if (version == FORMAT_V2 || !baseRow.Table.Columns.Contains(RELATED_OID_FIELD)) {
                retNoProc = new DataRow[drc.Length - 1];
                if(drc.Length > 1){
                    Array.ConstrainedCopy(drc, 1, retNoProc, 0, retNoProc.Length);
                }
            } else {
                retNoProc = Array.FindAll(drc, delegate(DataRow dr) { return !baseRow[RELATED_OID_FIELD].Equals(dr[RELATED_OID_FIELD]); });
            }
            return retNoProc;
        }

        /// <summary>
        /// One related row uses the versioned single-area form; several are gathered into a
        /// GAreaCollection, whose text starts with 3; whatever version was asked for.
        /// </summary>
        private static string GetGeometryAsText(DataRow[] relatedRows, short version) {
            string geomText;
            int numberOfRowsFound = relatedRows.Length;
            if (numberOfRowsFound==1) {
                var r = GeometryRowReflector.GetReflector(relatedRows[0]);
                GArea croquis = r.GetGeometry() as GArea;
                geomText =AsText(croquis, version);
            } else {
                var unionCro = new GAreaCollection();
                foreach (DataRow relatedRow in relatedRows) {
                    var r = GeometryRowReflector.GetReflector(relatedRow);
                    GArea croquis = r.GetGeometry() as GArea;
                    unionCro.Add(croquis);
                }
                geomText = AsText(unionCro);
            }
            return geomText;
        }

        /// <summary>
        /// Returns the first row's group: that row alone in V2 or without RELATED_OID, otherwise
        /// every row sharing its RELATED_OID, the first row included.
        /// </summary>
        private static DataRow[] GetRelatedRows(DataRow[] drc, short version)
        {
            var baseRow = drc[0];
            DataRow[] relatedRows;
            if (version == FORMAT_V2 || !baseRow.Table.Columns.Contains(RELATED_OID_FIELD))
            {
                relatedRows = new[] { baseRow };
            }
            else
            {
                relatedRows = Array.FindAll(drc, delegate(DataRow relatedRow) { return  baseRow[RELATED_OID_FIELD].Equals(relatedRow[RELATED_OID_FIELD]); });
            }
            return relatedRows;
        }

        /// <summary>
        /// Builds an empty output shape with upper-cased column names. Its name comes from the data
        /// model using the numeric layer id stored as the source table name, which must therefore
        /// parse as a long. Application columns keep type, nullability and default; of the DN_
        /// columns only DN_GEOM (as string) and DN_SURFACE remain, and RELATED_OID and
        /// TOTAL_SURFACE are left out.
        /// </summary>
        private static DataTable GetSavingTable(DataTable dtDN) {
            var dt = new DataTable();
            dt.TableName = DinaNetDataModel.GetInstance().GetTableName(long.Parse(dtDN.TableName));
            foreach(DataColumn dc in dtDN.Columns)
            {
                string colName = dc.ColumnName.ToUpper();

                if(colName.StartsWith(DN_FIELD_PREFIX))
                {
                    switch (colName)
                    {
                        case DN_GEOM_FIELD:
                            dt.Columns.Add(new DataColumn(dc.ColumnName.ToUpper(), typeof(string)));
                            break;
                        case DN_SURFACE_FIELD:
                            dt.Columns.Add(new DataColumn(dc.ColumnName.ToUpper(), typeof(int)));
                            break;
                        default:
                            break;
                    }
                }
                else if (!colName.Equals(RELATED_OID_FIELD) && !colName.Equals(TOTAL_SURFACE_FIELD)) 
                {
                    var newCol = new DataColumn(dc.ColumnName.ToUpper(),dc.DataType);
                    newCol.AllowDBNull = dc.AllowDBNull;
                    newCol.DefaultValue = dc.DefaultValue;
                    dt.Columns.Add(newCol);
                }
            }

            return dt;
        }

        public override string GetTypeUbication()
        {
            return "Croquis";
        }

        /// <summary>
        /// Permitir editar los atributos del dataserver
        /// </summary>
        public override DialogResult EditarAtributos()
        {
            FrmWKTServer frmWKTServer = new FrmWKTServer(this);

            //mostramos dialogo
            frmWKTServer.ShowDialog();

            return frmWKTServer.DialogResult;
        }

        /// <summary>
        /// Probar la conexion
        /// </summary>
        public override bool TestConnection()
        {
            //nos aseguramos de que el dataset es nulo para que de verdad recargue
            dsCatalogos = null;

            // Exceptions from GetCatalog reach the caller; if it returns, success is reported.
            GetCatalog();

            return true;
        }

        /// <summary>
        /// Both DeleteByAttributes overloads always throw ApplicationException.
        /// </summary>
        public override string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory)
        {
            throw new ApplicationException("DataServer.WKT: DeleteByAttributes - NOT IMPLEMENTED");
        }

        public override string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory, DateTime enddate)
        {
            throw new ApplicationException("DataServer.WKT: DeleteByAttributes - NOT IMPLEMENTED");
        }

        public void OpenWKTFile(string fileName)
        {
            // Removing any earlier registration first lets the same file be reopened so that it
            // replaces its previous data.
            layerManager.RemoveFile(fileName);

            var dsCroquis = Access.LoadXml(fileName, false);
            // A file that fails CheckWKT registers nothing and leaves dnDataSet as it was.
            if (!CheckWKT(dsCroquis)) return;
            var dsDN = CreateDNDataSet(dsCroquis);

            XBox box = null;
            // Each table is stamped with today's date and its BOX, set by CreateDNTable, is merged
            // into one file-wide box; tables whose BOX is null are skipped.
            foreach (DataTable dtCroquis in dsDN.Tables)
            {
                dtCroquis.ExtendedProperties["Date"] = DateTime.Today;
                var cbox = (XBox)dtCroquis.ExtendedProperties["BOX"];
                if (cbox == null) continue;
                if (box == null)
                    box = cbox;
                else
                    box.Union(cbox);
            }

            var fi = new FileInfo(fileName);
            var dataFileInfo = new DataFileInfo(fileName);
            dataFileInfo.Tamano = fi.Length;
            if (box != null)
            {
                // Without any box the SRID is not set; otherwise the box centre decides between
                // SRID.SRIDpeninsula and SRID_CANARIAS through IsCanarias.
                dataFileInfo.SRID = !(IsCanarias(box)) ? SRID.SRIDpeninsula : SRID_CANARIAS;
            }
            // Without a box the extent spans the whole int range; otherwise the box corners are
            // truncated to int.
            dataFileInfo.CajaFichero = box == null ? new[] { int.MinValue, int.MinValue, int.MaxValue, int.MaxValue } : new[] { (int)box.P1.X, (int)box.P1.Y, (int)box.P2.X, (int)box.P2.Y };
            dataFileInfo.DatosFichero = dsDN;
            AddSchema(dataFileInfo);
            dataFileInfo.ReIndex();
            layerManager.AddFile(fileName, dataFileInfo, null);
            dnDataSet = dsDN;
            // The data set ends up named DECLARACION, replacing the source name that
            // CreateDNDataSet copied onto it.
            dnDataSet.DataSetName = DECLARACION_DATASET;
        }

        /// <summary>
        /// Scans the whole registry and keeps the last schema with a DN_GEOM or WKT column,
        /// refreshing that shared item's NombreCapa from the data model. Hashtable order is
        /// unspecified, so with several such schemas the chosen one is not fixed; with none, the
        /// optional info is set to null.
        /// </summary>
        private static void AddSchema(DataFileInfo dfi)
        {
            IDictionaryEnumerator enumerator = GetHsTableSchemas().GetEnumerator();
            TableSchemasItem tsi = null;
            while (enumerator.MoveNext())
            {
                DictionaryEntry de = (DictionaryEntry)enumerator.Current;
                if (de.Value != null)
                {
                    if (((TableSchemasItem)de.Value).EsquemaCapa.Columns.Contains(DN_GEOM_FIELD) || ((TableSchemasItem)de.Value).EsquemaCapa.Columns.Contains(WKT))
                    {
                        tsi = (TableSchemasItem)de.Value;
                        tsi.NombreCapa = DinaNetDataModel.GetInstance().GetTableName(tsi.IdLayer);
                    }
                }
            }
            dfi.OptionalFileInfo = tsi;
        }

        /// <summary>
        /// AddDNColumns runs while the WKT column still exists, because it uses that column to
        /// decide whether to add geometry columns; the WKT column is then removed and the layer
        /// typed as TIPO_POLYGON.
        /// </summary>
        internal static void AddSchema(DataSet dsSchema) {
            foreach (DataTable dtSchema in dsSchema.Tables)
            {
                AddDNColumns(dtSchema);

                string strName = dtSchema.TableName.ToUpper();
                string layerName = strName;
                // A name already registered, by this or any instance, throws; tables earlier in
                // the same data set stay registered.
                if (hsTableSchemas[layerName] != null)
                {
                    throw new ApplicationException(layerName + ": Capa repetida");
                }

                // The id puts the data set name's hash in the upper 32 bits and the table name's
                // in the lower ones: hashes -3 and 5 give 3 * 4294967296 + 5 = 12884901893.
                // Math.Pow(2, 32) is exact as a double and the largest possible result stays below
                // long.MaxValue.
                long uid = (long)Math.Pow(2, 32);
                long idLayer = uid * Math.Abs(dsSchema.DataSetName.GetHashCode()) + Math.Abs(strName.GetHashCode());
                // The table name becomes the numeric id, which GetSavingTable parses back.
                dtSchema.TableName = idLayer.ToString();
                var tsi = new TableSchemasItem();
                if (dtSchema.Columns[WKT]!=null) {
                    tsi.Tipo = TIPO_POLYGON;
                    dtSchema.Columns.Remove(WKT);
                } else {
                    tsi.Tipo = TIPO_TEXT;
                }

                tsi.EsquemaCapa = dtSchema;
                tsi.AditionalLayerInfo = null;
                tsi.IdLayer = idLayer;
                tsi.NombreCapa = layerName;
                
                hsTableSchemas.Add(layerName, tsi);
            }
        }

        /// <summary>
        /// Only source tables whose upper-cased name is registered yield an output table; the rest
        /// are dropped. Tables run in source order, which matters because one with an SRID column
        /// changes Srid for those after it.
        /// </summary>
        private DataSet CreateDNDataSet(DataSet ds)
        {
            DataSet dsDN = new DataSet();
            foreach (DataTable dt in ds.Tables)
            {
                string strName = dt.TableName.ToUpper();
                var tsi = (TableSchemasItem)HashTableSchemas[strName];
                if (tsi != null)
                {
                    //Dataset de salida almacenado en el fichero
                    CreateDNTable(tsi, dt, dsDN);
                }
            }

            dsDN.DataSetName = ds.DataSetName;
            return dsDN;
        }

        private void CreateDNTable(TableSchemasItem tsi, DataTable dt, DataSet dsDN)
        {
            XBox box = null;
            errors.Clear();

            //Crear la capa
            var dtReturn = tsi.EsquemaCapa.Clone();
            // The clone copies columns but no rows, so the registered schema table stays empty.
            dsDN.Tables.Add(dtReturn);
  
            // Without an SRID column in this table, Srid keeps the value from an earlier table or
            // the property setter.
            if (dt.Columns.Contains("SRID"))
            {
                InitializeSrid(dt);
            }

            // Geometry tables gain two helper columns; the view filter DN_OID = RELATED_OID shows
            // only the first row built from each source record, since every row of a record stores
            // the first row's DN_OID as RELATED_OID.
            if (dtReturn.Columns[DN_GEOM_FIELD] != null) {
                dtReturn.Columns.Add(RELATED_OID_FIELD, typeof(long));
                dtReturn.Columns.Add(TOTAL_SURFACE_FIELD, typeof (double));
                dtReturn.DefaultView.RowFilter = string.Format("{0}={1}", DN_OID_FIELD, RELATED_OID_FIELD);
            }

            //Añadir los registros a la capa
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                DataRow newRow = dtReturn.NewRow();
                DataRow oldRow = dt.Rows[i];
                //copiar cada uno de los campos al datarow nuevo, en caso de que no esté el campo en la capa vieja
                //se vuelca el valor por defecto de la capa nueva
                for (int j = dtReturn.Columns.Count - 1; j >= 0; j--)
                {
                    DataColumn dc = dtReturn.Columns[j];
                    string colName = dc.ColumnName.ToUpper();
                    // DN_ columns are filled further down. TOTAL_SURFACE takes the source's
                    // DN_SURFACE, with an empty value read as 0.
                    if (!colName.StartsWith(DN_FIELD_PREFIX))
                    {
                        if (colName.Equals(TOTAL_SURFACE_FIELD) && dt.Columns.Contains(DN_SURFACE_FIELD)) {
                            double surface = string.IsNullOrEmpty(oldRow[DN_SURFACE_FIELD].ToString())? 0 : Utils.FieldDouble(oldRow, DN_SURFACE_FIELD);
                            newRow[TOTAL_SURFACE_FIELD] = surface;
                            continue;
                        }
                        try
                        {
                            DataColumn orc = dt.Columns[colName];
                            // Empty source values and columns absent from the source leave the new
                            // row's default; a non-nullable column still null afterwards gets a
                            // value from Utils.CreateObject for its type name.
                            if (orc != null && !string.IsNullOrEmpty(oldRow[orc].ToString())) {
                                newRow[colName] = oldRow[orc];
                            }
                            if (newRow.IsNull(colName) && !dc.AllowDBNull)
                            {
                                newRow[colName] = Utils.CreateObject(dc.DataType.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            // The failure is recorded with the 1-based row number and copying goes
                            // on with the next column.
                            var errInfo = new ErrInfo(dtReturn.TableName, colName, i + 1, dtReturn.Columns[colName].DataType.ToString(), ex.Message);
                            errors.Add(errInfo);
                        }
                    }
                }

                // Holds the DN_OID of the first area built from this source row and is written
                // into every area row of it.
                var relatedOID = 0L;
                if (dtReturn.Columns[DN_GEOM_FIELD] != null)
                {
                    // 1) Pasamos la info geom WKT a unos GArea aptos para dinaNet
                    var areaCol = FromRow(oldRow, i);
                    // 2) Insertamos una row en el datatable por cada area del datatable
                    for (var j = 0; j < areaCol.Count; j++)
                    {
                        // newRow is only a template and is never added; each area gets a copy of
                        // it by column index, so a geometry of three areas becomes three rows.
                        var areaRow = dtReturn.NewRow();
                        for (var c = 0; c < newRow.ItemArray.Length; c++)
                        {
                            areaRow[c] = newRow[c];
                        }

                        areaCol[j].Row = areaRow;
                        new GAreaRowReflector(areaRow).UpdateRow(areaCol[j]);
                        var singleBox = areaCol[j].Box;
                        // A box with zero width and zero height gets no label and does not widen
                        // the table box.
                        if (singleBox.Height != 0 || singleBox.Width != 0)
                        {
                            var lbl = new GLabel();
                            lbl.P1 = lbl.P2 = areaCol[j].Centroid;
                            areaCol[j].Row["DN_LBL"] = lbl.Pack();
                            if (box == null)
                                box = singleBox;
                            else
                                box.Union(singleBox);
                        }

                        // Each area row gets its own DN_OID and DN_PK.
                        areaRow[DN_OID_FIELD] = GetDnOid(tsi.IdLayer);
                        if (j==0) {
                            relatedOID = (long) areaRow[DN_OID_FIELD];
                        }
                        areaRow[DN_PK_FIELD] = Interlocked.Increment(ref dnPk);
                        areaRow[DN_VERSION_FIELD] = 1;
                        // Validity runs from ten years before load time to DateTime.MaxValue with
                        // version 1 and mask 5; rows without geometry below get the same values.
                        areaRow[DN_INITIALDATE_FIELD] = DateTime.Now.AddYears(-10);
                        areaRow[DN_ENDDATE_FIELD] = DateTime.MaxValue;
                        areaRow[DN_PERMISSIONMASK_FIELD] = 5;
                        areaRow[RELATED_OID_FIELD] = relatedOID;
                        dtReturn.Rows.Add(areaRow);
                    }
                }
                else
                {
                    // Tables without DN_GEOM give exactly one row per source row and no
                    // RELATED_OID.
                    var noGeomRow = dtReturn.NewRow();
                    for (var c = 0; c < newRow.ItemArray.Length; c++)
                    {
                        noGeomRow[c] = newRow[c];
                    }
                    noGeomRow[DN_OID_FIELD] = GetDnOid(tsi.IdLayer);
                    noGeomRow[DN_PK_FIELD] = Interlocked.Increment(ref dnPk);
                    noGeomRow[DN_VERSION_FIELD] = 1;
                    noGeomRow[DN_INITIALDATE_FIELD] = DateTime.Now.AddYears(-10);
                    noGeomRow[DN_ENDDATE_FIELD] = DateTime.MaxValue;
                    noGeomRow[DN_PERMISSIONMASK_FIELD] = 5;
                    dtReturn.Rows.Add(noGeomRow);
                }
            }
            // AcceptChanges marks every new row Unchanged, so the loaded data carries no pending
            // inserts.
            dtReturn.AcceptChanges();
            // BOX stays null when no area had a non-degenerate box; NAME keeps the source table
            // name because dtReturn is named by its numeric layer id.
            dtReturn.ExtendedProperties["BOX"] = box;
            dtReturn.ExtendedProperties["NAME"] = dt.TableName;
        }

        /// <summary>
        /// A esquemas sólo se le pasan campos de la aplicación. DN_XXX son generados a partir del esquema aplicación.
        /// </summary>
        private static void AddDNColumns(DataTable dt) {
            // Area tables are recognised by a WKT column, checked before the DN_ columns are
            // rebuilt.
            bool isAreaTable = dt.Columns[WKT]!=null;

            //borramos los campos DN que pudiera haber
            for (int i = dt.Columns.Count - 1; i >= 0; i--) {
                // Walking backwards keeps RemoveAt from shifting indices still to visit; since
                // every DN_ column is then re-added, calling this twice gives the same columns.
                var colName = dt.Columns[i].ColumnName.ToUpper();
                if (colName.StartsWith(DN_FIELD_PREFIX))
                    dt.Columns.RemoveAt(i);
            }

            //hacemosla tabla dinanet compatible
            dt.Columns.Add(DN_PK_FIELD, Type.GetType("System.Int64"));
            dt.Columns.Add(DN_OID_FIELD, Type.GetType("System.Int64"));
            dt.Columns.Add(DN_VERSION_FIELD, Type.GetType("System.Int32"));
            dt.Columns.Add(DN_INITIALDATE_FIELD, Type.GetType("System.DateTime"));
            dt.Columns.Add(DN_ENDDATE_FIELD, Type.GetType("System.DateTime"));
            dt.Columns.Add(DN_PERMISSIONMASK_FIELD, Type.GetType("System.Int32"));
            // Area tables also get DN_IX, DN_GEOM, DN_X1 to DN_Y2, DN_LBL, DN_SURFACE and
            // DN_PERIMETER, with DN_GEOM and DN_LBL typed as byte arrays.
            if (isAreaTable)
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
                dt.Columns["DN_LBL"].AllowDBNull = true;
            }
        }

        #region Text serialization
        /// <summary>
        /// Projects each ring to UTM in the given zone and scales to integers by rounding to 4
        /// decimals and multiplying by 10000. The ring count goes once before the first ring's
        /// point count; each ring writes its first point absolute and later points as differences.
        /// Example: one ring 500000.1234,4000000.5 then 500001,4000000.5 gives
        /// 1;2;5000001234;40000005000;8766;0;. With no rings nothing is appended, not even the
        /// count.
        /// </summary>
        public static void AsText(GRingCollection croquis, System.Text.StringBuilder sb, short huso)
        {
            int nAnillos = croquis.Count;
            string sequence = croquis.Count + ";";

            UtmProjector utmProjector = UtmProjector.GetInstance();

            for (int i = 0; i < nAnillos; ++i)
            {
                XPoint[] pointsUTMcoords = utmProjector.GeoToUtm(croquis[i], huso);
                for (int l = 0; l < pointsUTMcoords.Length; l++)
                {
                    pointsUTMcoords[l].X = System.Math.Round(pointsUTMcoords[l].X, 4) * 10000;
                    pointsUTMcoords[l].Y = System.Math.Round(pointsUTMcoords[l].Y, 4) * 10000;
                }

                int pointsUTMcoordsLength = pointsUTMcoords.Length;

                sequence = sequence + pointsUTMcoordsLength + ";";

                sb.Append(sequence);
                for (int j = 0; j < pointsUTMcoordsLength; j++)
                {
                    if (j == 0)
                    {
                        // Convert.ToInt64 rounds to the nearest integer and deltas are taken
                        // between these rounded values, so adding them up from the first point
                        // reproduces each scaled coordinate exactly.
                        sb.Append(Convert.ToInt64(pointsUTMcoords[j].X));
                        sb.Append(";");
                        sb.Append(Convert.ToInt64(pointsUTMcoords[j].Y));
                        sb.Append(";");
                    }
                    else
                    {
                        long xDif = (Convert.ToInt64(pointsUTMcoords[j].X) - Convert.ToInt64(pointsUTMcoords[j - 1].X));
                        long yDif = (Convert.ToInt64(pointsUTMcoords[j].Y) - Convert.ToInt64(pointsUTMcoords[j - 1].Y));

                        sb.Append(xDif.ToString());
                        sb.Append(";");
                        sb.Append(yDif.ToString());
                        sb.Append(";");
                    }
                }
                // Clearing sequence keeps the ring count from being repeated before later rings.
                sequence = "";
            }
        }

        /// <summary>
        /// Writes 3;, the UTM zone of the collection's overall box and |, the area count, then each
        /// area's rings, all projected in that one zone. Two single-ring areas in zone 30 give
        /// 3;30|2;1;... followed by the second area's 1;.... An empty collection gives an empty
        /// string.
        /// </summary>
        public static string AsText(GAreaCollection croquis)
        {
            string text = string.Empty;

            if (croquis.Count > 0)
            {
                var sb = new System.Text.StringBuilder();
                sb.Append("3;");

                var utmProjector = UtmProjector.GetInstance();
                short huso = utmProjector.GetUtmZone(croquis.Box);

                sb.Append(huso + "|");
                
                sb.Append(croquis.Count + ";");

                foreach (GArea crov in croquis)
                {
                   
                    AsText(crov, sb, huso);
                }
                text = sb.ToString();
            }

            return text;
        }

        /// <summary>
        /// The header is version;zone|. Below FORMAT_V3 the body comes from the area's ED50 text
        /// method; at FORMAT_V3 it is an area count of 1 and the rings, the same layout as the
        /// collection form; a higher version gets only the header. An area with Count 0 gives an
        /// empty string.
        /// </summary>
        public static string AsText(GArea croquis, short version)
        {
            string text = "";

            if (croquis.Count > 0)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(version + ";");//version

                var utmProjector = UtmProjector.GetInstance();
                short huso = utmProjector.GetUtmZone(croquis.Box);

                sb.Append(huso + "|");

                if (version < FORMAT_V3)
                {
                   sb.Append(croquis.AsTextED50FromDatabaseSRID(huso)); 
                }
                else if (version == FORMAT_V3)
                {
                    sb.Append("1;");
                    AsText(croquis, sb, huso);      
                }
                
                text = sb.ToString();
            }

            return text;
        }
        #endregion

        #region Text deserialization

        /// <summary>
        /// Returns the areas of one row's WKT, reprojected to SRID_CANARIAS when IsCanarias accepts
        /// their box and to SRID.SRIDpeninsula otherwise; no transformation runs when Srid already
        /// equals that target. A missing or blank WKT gives one empty GArea so the caller still
        /// writes one row.
        /// </summary>
        private GAreaCollection FromRow(DataRow dr,int numGeomWkt)
        {
            GAreaCollection areaCollection = new GAreaCollection();
            GAreaCollection croquiAREA = new GAreaCollection();
            try
            {
                if (!dr.Table.Columns.Contains(WKT) || string.IsNullOrEmpty(dr[WKT].ToString()))
                {
                    areaCollection.Add(new GArea());
                    return areaCollection;
                }
                string value = dr[WKT].ToString();
                var sc = new SqlChars(value.ToCharArray());
                // Srid is both the SRID handed to SqlGeometry and the source SRID for ChangeSRID,
                // so it must describe the WKT coordinates before this runs.
                SqlGeometry sg = SqlGeometry.STGeomFromText(sc, Srid);
                areaCollection = PolyBoolOp.SqlGeometryToGAreaCollection(sg, false);
                if (IsCanarias(areaCollection.Box)) {
                    if (!Srid.Equals(SRID_CANARIAS)) {
                        foreach (GArea geomWKT in areaCollection) {
                            croquiAREA.Add(Transformations.ChangeSRID(geomWKT, Srid, SRID_CANARIAS));
                        }
                        return croquiAREA;
                    }
                    return areaCollection;
                }
                if (!SRID.SRIDpeninsula.Equals(Srid)) {
                    foreach (GArea geomWKT in areaCollection) {
                        croquiAREA.Add(Transformations.ChangeSRID(geomWKT, Srid, SRID.SRIDpeninsula));
                    }
                    return croquiAREA;
                }
                return areaCollection;
            }
            catch (Exception ex)
            { 
                // numGeomWkt is the 0-based row index from CreateDNTable; after the message,
                // SilentException propagates out through CreateDNTable, CreateDNDataSet and
                // OpenWKTFile.
                Utils.ErrorMsg("Error al leer la geometría" + numGeomWkt +".\n" + ex.Message);
                throw new SilentException();
            }
        }
        
        private bool IsCanarias(XBox xBox)
        {
            // Compares what SRID.GetDinanetSrid returns for the box centre with
            // SridDinanetCanarias, which stays 0 until InitializeSrid or its setter assigns it.
            int esCanarias = SRID.GetDinanetSrid(new XPoint(xBox.Center.X, xBox.Center.Y), Srid);
            return esCanarias == SridDinanetCanarias;
        }

        private void InitializeSrid(DataTable dt) {
            // Reads only the first row, so the table needs at least one row; it also sets
            // SridDinanetCanarias, which IsCanarias compares against.
            Srid = Convert.ToInt32(dt.Rows[0]["SRID"]);
            SridDinanetCanarias = SRID_CANARIAS;
        }

        internal static bool CheckWKT(DataSet ds)
        {
            // A null or table-less data set fails without a message; otherwise a METADATA table
            // with an Srid column is required, and each missing part shows a warning before false
            // is returned.
            if (ds == null || ds.Tables.Count <= 0) return false;

            if (!ds.Tables.Contains("METADATA"))
            {
                Utils.WarningMsg("El formato WKT debe tener el nodo metadata obligatorio");
                return false;
            }
            if (!ds.Tables["METADATA"].Columns.Contains("Srid"))
            {
                Utils.WarningMsg("El nodo metadata debe tener obligatoriamente SRID ");
                return false;
            }

            return true;
        }
        #endregion
    }
}
