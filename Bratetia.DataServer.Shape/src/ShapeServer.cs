/*
 * Shape files are served as data layers through a schema table shared by every instance and the
 * layer manager inherited from GenericDataProvider. Adding a file, by dialog or by name, gives it
 * a random layer id, builds a schema from its columns, and reuses a stored layer id when an
 * existing schema has the same columns. ReadFile and the private RegistrarFichero then read the
 * file, check its columns against the layer's schema and register a DataFileInfo holding header,
 * SRID and data. SaveFile merges edits into that registered data and writes them out, rereading
 * the file from disk if the write fails.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Bratetia.Data;
using Bratetia.Data.DataUtils;
using Bratetia.Geometry;
using Bratetia.CoordinateSystem;
using System.ComponentModel;

namespace Bratetia.DataServer.Shape
{
    public class ShapeServer : GenericDataProvider, IGenericDataProviderMustImplement
    {
        /// <summary>
        /// Cap for generated layer names only; a name passed in by the caller is kept as given.
        /// </summary>
        private const byte MaxLengthNameShape = 40;

        #region globales
        /// <summary>
        /// Static, so every ShapeServer shares it: keys are file names and values are
        /// TableSchemasItem, which getTableSchemasItem relies on when it casts each value.
        /// </summary>
        private static Hashtable hsTableSchemas = new Hashtable();
        private string _RegExtFiles = ".shp";
        internal ArrayList _ficherosPrueba = new ArrayList();

        #endregion

        public ShapeServer()
        {
            _Name = "ShapeServer";
        }

        /// <summary>
        /// Returns the same static table as HashTableSchemas.
        /// </summary>
        public static Hashtable GetHsTableSchemas() { return hsTableSchemas; }

        #region Public Properties

        [Browsable(false)]
        [Category("Internal")]
        public override Hashtable HashTableSchemas
        {
            get { return hsTableSchemas; }
            // Replacing the table here replaces it for all instances, since the field is static.
            set { hsTableSchemas = value; }
        }

        [Description("Nombre del origen de datos Shape")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("General")]
        [DisplayName("Nombre")]
        [Browsable(true)]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }
        
        [Description("Extensión del fichero de formato Shape registrado")]
        [Category("General")]
        [DisplayName("Extensión")]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public string RegisteredFileExtension
        {
            get
            {
                return _RegExtFiles;

            }
        }

        #endregion

        #region Public Functions

        [Browsable(false)]
        [Category("Behavior")]
        [Description("Descripción del acceso")]
        public override string AccessDescription
        {
            get { return "Servidor Shape"; }
        }

        [Browsable(false)]
        [Category("Internal")]
        public override string ToString()
        {
            return "Servidor Shape";

        }

        [Browsable(false)]
        [Category("Internal")]
        public override bool Singleton
        {
            get { return true; }
        }

        /// <summary>
        /// Crea un nuevo schema de fichero con los datos del parámetro
        /// </summary>
        /// <param name="filename">nombre del fichero para añadirlo a la configuración</param>
        public void NuevoFicheroPatron(long idCapaTrabajo, string filename, string nombreCapa)
        {
            // The same fixed SRID is passed as source and target, and the schema is built with the
            // read flag set to false.
            CreaNuevoFicheroPatron(idCapaTrabajo, filename, nombreCapa, 23030, 23030);
        }

        private void CreaNuevoFicheroPatron(long idCapaTrabajo, string filename, string nombreCapa, int sridOrigen,int sridDestino)
        {
            // A file name already present keeps its first schema; nothing is rebuilt or
            // overwritten.
            if (hsTableSchemas.Contains(filename))
                return;

            DataTable dt = null;
            GenericDataProvider.TableSchemasItem itemTipicoCapa =
                ConstruyeNuevoSchema(idCapaTrabajo, filename, nombreCapa, ref dt, sridOrigen, false, sridDestino);
            
            //metemos el fichero en la lista
            hsTableSchemas[filename] = itemTipicoCapa;
        }

        /// <summary>
        /// Crea un nuevo esquema para esta capa y crea un nuevo item en la lista de ficheros abiertos
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="dt"></param>
        public void NuevoFicheroPatronConServidor
            (ref long idCapaTrabajo, string filename, string nombreCapa, ref DataTable dt, int sridOrigen,int sridDestino)
        {
            GenericDataProvider.TableSchemasItem itemTipicoCapa =
                ConstruyeNuevoSchema(idCapaTrabajo, filename, nombreCapa, ref dt, sridOrigen, true,sridDestino);

            // Looks for a stored schema whose columns match the new table exactly, name and type,
            // position by position.
            GenericDataProvider.TableSchemasItem tsi = getTableSchemasItem(filename, dt);

            // With no match the new schema is stored under the file name; with a match nothing is
            // stored and the caller's id is swapped for the matching layer's id, so files of
            // identical structure end up on one layer.
            if (tsi == null)
            {
                //metemos el fichero en la lista
                hsTableSchemas[filename] = itemTipicoCapa;
            }
            else
            {
                idCapaTrabajo = tsi.IdLayer;
            }
        }

        private GenericDataProvider.TableSchemasItem
            ConstruyeNuevoSchema(long idCapaTrabajo, string filename, string nombreCapa, 
                                 ref DataTable dt, int Srid, bool leerFichero, int sridDestino)
        {
            // The returned shape type later goes through Convert.ToByte, which throws if it falls
            // outside 0 to 255.
            int tipo = ShapeFile.LeeFichero(filename, ref dt, Srid, idCapaTrabajo.ToString(), leerFichero,sridDestino);

            // Splitting on backslashes leaves the bare file name in the last element, for example
            // "C:\datos\Rios.SHP" gives "Rios.SHP".
            string[] barra = filename.Split(Convert.ToChar(@"\"));

            GenericDataProvider.TableSchemasItem itemTipicoCapa = new GenericDataProvider.TableSchemasItem();
            itemTipicoCapa.IdLayer = idCapaTrabajo;
            if (nombreCapa == string.Empty)
            {
                // Lowercasing before Replace lets ".SHP" be stripped as well: with Name
                // "ShapeServer", "Rios.SHP" becomes "ShapeServerrios".
                itemTipicoCapa.NombreCapa = this.Name + barra[barra.Length - 1].ToLower().Replace(".shp", "");
                //comprobamos que la cadena no sea mayor de 40
                if (itemTipicoCapa.NombreCapa.Length > MaxLengthNameShape)
                {
                    // With the 11-character default prefix, at most 29 characters of the file name
                    // survive the cut.
                    itemTipicoCapa.NombreCapa = itemTipicoCapa.NombreCapa.Substring(0, MaxLengthNameShape);
                }

            }
            else
            {
                itemTipicoCapa.NombreCapa = nombreCapa;
            }

            itemTipicoCapa.Tipo = Convert.ToByte(tipo);

            //cargamos columnas de la tabla en el hashtable de TableSchemas, 
            //nombrando la tabla en este caso con el id de la capa
            itemTipicoCapa.EsquemaCapa = devuelveEstructuraTabla(dt, idCapaTrabajo.ToString());
            // The full path is kept here; getTableSchemasItem overwrites it on its clone.
            itemTipicoCapa.AditionalLayerInfo = filename;
            return itemTipicoCapa;
        }

        /// <summary>
        /// Scans every stored schema and returns a clone of the first whose column count, names and
        /// DataTypes match in order, or null; with several matches, which one wins depends on
        /// Hashtable enumeration order.
        /// </summary>
        private static GenericDataProvider.TableSchemasItem getTableSchemasItem(string filename, DataTable dt)
        {
            bool igual = true;
            ICollection tsItems = hsTableSchemas.Values;
            IEnumerator tsiEnumerator = tsItems.GetEnumerator();

            tsiEnumerator.Reset();
            while (tsiEnumerator.MoveNext())
            {
                // Reset for each stored item so a mismatch in one item doesn't rule out the next.
                igual = true;

                GenericDataProvider.TableSchemasItem tsi = (GenericDataProvider.TableSchemasItem)tsiEnumerator.Current;
                if (tsi.EsquemaCapa.Columns.Count == dt.Columns.Count)
                {
                    for (int i = 0; i < dt.Columns.Count && igual != false; i++)
                    {
                        // Names are compared with ==, an ordinal, case-sensitive comparison, so
                        // "Nombre" and "NOMBRE" don't match.
                        if (!(dt.Columns[i].ColumnName == tsi.EsquemaCapa.Columns[i].ColumnName && dt.Columns[i].DataType.Equals(tsi.EsquemaCapa.Columns[i].DataType)))
                        {
                            igual = false;
                        }
                    }
                    if (igual)
                    {
                        GenericDataProvider.TableSchemasItem itemTipicoCapa =
                            (GenericDataProvider.TableSchemasItem)tsi.Clone();
                        itemTipicoCapa.AditionalLayerInfo = filename;
                        return itemTipicoCapa;
                    }
                }
            }
            return null;
        }

        #region Abstract Methods

        public override string[] GetDefaultExtensions()
        {
            return new string[] { "shp" };
        }

        /// <summary>
        /// Drops any earlier registration of the file, reads it again, names the table after the
        /// layer id and registers its DataSet; throws when a file column is missing from the
        /// layer's schema.
        /// </summary>
        public override DataTable ReadFile(long idCapaTrabajo, string filename, int sridOrigen)
        {
            DataTable dt = null;

            //primero eliminamos el fichero
            GenericDataProvider.layerManager.RemoveFile(filename);

            int sridDestino = ShapeFile.GetDinanetSridToConvertTo(filename, sridOrigen);

            ShapeFile.LeeFichero(filename, ref dt, sridOrigen,
                                 idCapaTrabajo.ToString(), sridDestino);

            // The table carries the layer id as its name, the same name devuelveEstructuraTabla
            // gives the schema table.
            dt.TableName = idCapaTrabajo.ToString();

            GenericDataProvider.TableSchemasItem tsi = GetEschemaShape(dt, idCapaTrabajo);


            if (tsi == null)
            {
                throw (new Exception("Error: El fichero " + filename + " no es de esta capa."));
            }

            // The DataSet holding dt is what gets registered, not the table itself.
            RegistrarFichero(filename, sridOrigen, sridDestino, dt.DataSet, tsi);
            return dt;
        }

        /// <summary>
        /// Throws a plain Exception when the file doesn't exist; Size is the file length in bytes
        /// and Box comes from ShapeFile.DameCajaFich using both SRIDs.
        /// </summary>
        public override FileHeader GetFileHeader(string filename, int srid)
        {
            FileInfo fi = new FileInfo(filename);
            if (!fi.Exists)
            {
                throw (new Exception("No existe el fichero: " + filename));
            }

            int sridDestino = ShapeFile.GetDinanetSridToConvertTo(filename, srid);

            FileHeader fh = new FileHeader();
            fh.Size = fi.Length;
            fh.Box = ShapeFile.DameCajaFich(filename, srid, sridDestino);

            return fh;
        }

        /// <summary>
        /// Only an OK result reads the chosen file into the chosen layer and marks it editable;
        /// cancelling does nothing.
        /// </summary>
        public override void OpenFile()
        {
            FormAbrirFichero f = new FormAbrirFichero(dsCatalogos);
            System.Windows.Forms.DialogResult dr = f.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                string nombreFichero = f.GetFile();
                Int64 idLayer = f.GetLayer();
                int Srid = f.GetSrid();

                DataTable dt = ReadFile(idLayer, nombreFichero, Srid);
                //Le decimos que es editable
                SetEditableFile(nombreFichero);
            }
        }

        /// <summary>
        /// Returns true after OK with a file name, whether the file is new or already loaded; an
        /// already loaded file is only marked editable.
        /// </summary>
        public override bool OpenFileToInsertServer(bool existsServer)
        {
            DataTable dt = null;
            FormAbrirFichero f = new FormAbrirFichero(dsCatalogos, false);
            DialogResult dr = f.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                string nombreFichero = f.GetFile();
                if (nombreFichero != string.Empty)
                {
                    if (!GenericDataProvider.layerManager.ContainsFile(nombreFichero))
                    {
                        int Srid = f.GetSrid();
                        int sridDestino = ShapeFile.GetDinanetSridToConvertTo(nombreFichero, Srid);
                        //obtenemos el id de la capa nuevo
                        Int64 idCapa = Data.DataUtils.Utilidad.DameNumeroAleatorio();
                        //lo añadimos a la lista
                        NuevoFicheroPatronConServidor(ref idCapa, nombreFichero, string.Empty, ref dt, Srid,
                                                      sridDestino);

                        //comprobamos que no joda
                        TestConnection();
                        //registramos el fichero shape.
                        RegistrarFichero(idCapa, nombreFichero, Srid, dt, sridDestino);
                        //Le decimos que es editable
                        SetEditableFile(nombreFichero);
                        return true;
                    }
                    //Le decimos que es editable
                    SetEditableFile(nombreFichero);
                    return true;
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// Same steps as the dialog version for a given name: a new file returns its filled table,
        /// an already loaded file returns null because dt is never filled, and an empty name
        /// returns an empty table.
        /// </summary>
        public DataTable OpenFileToInsertServer(string nombreFichero, int srid)
        {
            DataTable dt = null;
            FormAbrirFichero f = new FormAbrirFichero(dsCatalogos, false);

            if (nombreFichero != string.Empty)
            {
                if (!GenericDataProvider.layerManager.ContainsFile(nombreFichero))
                {
                    int sridDestino = ShapeFile.GetDinanetSridToConvertTo(nombreFichero, srid);
                    //obtenemos el id de la capa nuevo
                    Int64 idCapa = Data.DataUtils.Utilidad.DameNumeroAleatorio();
                    //lo añadimos a la lista
                    NuevoFicheroPatronConServidor(ref idCapa, nombreFichero, string.Empty, ref dt, srid, sridDestino);

                    //comprobamos que no joda
                    TestConnection();
                    //registramos el fichero shape.
                    RegistrarFichero(idCapa, nombreFichero, srid, dt, sridDestino);
                    //Le decimos que es editable
                    SetEditableFile(nombreFichero);
                    return dt;
                }

                //Le decimos que es editable
                SetEditableFile(nombreFichero);
                return dt;
            }
            return new DataTable();
        }

        /// <summary>
        /// Drops any earlier registration, reuses a table the caller already filled and reads the
        /// file only when it is null, then checks columns against the layer's schema before
        /// registering.
        /// </summary>
        private void RegistrarFichero(Int64 idLayer, string fichero, int srid, DataTable dbfShape, int sridDestino)
        {
            GenericDataProvider.layerManager.RemoveFile(fichero);

            if (dbfShape == null)
                ShapeFile.LeeFichero(fichero, ref dbfShape, srid, idLayer.ToString(), sridDestino);

            dbfShape.TableName = idLayer.ToString();

            GenericDataProvider.TableSchemasItem tsi = GetEschemaShape(dbfShape , idLayer);

            if (tsi == null)
            {
                throw (new Exception("Error: El fichero " + fichero + " no es de esta capa."));
            }

            RegistrarFichero(fichero, srid,sridDestino, dbfShape.DataSet, tsi);
        }

        /// <summary>
        /// True when the text before the first dot is longer than 8 characters, for example
        /// "rios.shp" gives false and "carreteras.shp" gives true.
        /// </summary>
        private bool FicheroNoValido(string fichero)
        {
            string[] partes = fichero.Split(Convert.ToChar("."));
            return (partes[0].Length > 8);
        }




        /// <summary>
        /// Any exception from RemoveFile is swallowed, so the test-file list is still updated and
        /// GC.Collect still runs.
        /// </summary>
        public override void CloseFile(string filename)
        {
            try
            {
                GenericDataProvider.layerManager.RemoveFile(filename);
            }
            catch { }
            if (_ficherosPrueba.Count > 0)
            {
                _ficherosPrueba.Remove(filename);
            }
            GC.Collect();
        }

        /// <summary>
        /// Only the layer manager is cleared; the static schema table keeps its entries.
        /// </summary>
        public override void CloseAllFiles()
        {
            GenericDataProvider.layerManager.Clear();
            GC.Collect();
        }

        public override bool SupportEdition()
        {
            return false;
        }

        public override bool HasChanges(string filename)
        {
            return false;
        }


        /// <summary>
        /// Returns without writing when ds is null or has no tables; otherwise merges ds into the
        /// registered DataSet, writes it through ShapeFile.SaveFile with the file's Dbf open, then
        /// reindexes.
        /// </summary>
        public override void SaveFile(string filename, DataSet ds)
        {
            GenericDataProvider.DataFileInfo dfi = GenericDataProvider.layerManager.GetDataFileInfo(filename);
            DataSet dt = dfi.DatosFichero;
            if (ds == null || ds.Tables.Count <= 0)
                return;

            Dbf dbf = new Dbf(filename);
            dbf.Open();

            try
            {
                //combinamos.
                string tableName = ds.Tables[0].TableName;
                // Merge changes the registered DataSet in place before the write, which is why a
                // failure below rereads the file.
                dt.Merge(ds);
                ShapeFile.SaveFile(filename, dt, dfi, dbf);
                dfi.ReIndex();
            }
            catch (Exception err)
            {
                // If the save fails, the file is closed and read again from disk, so the in-memory
                // changes are thrown away and the error is passed on.
                this.CloseFile(filename);
                // dfi was fetched before CloseFile, so its layer id and SRID are still readable
                // after the file is removed.
                long idCapa = ((GenericDataProvider.TableSchemasItem)dfi.OptionalFileInfo).IdLayer;
                // The stored source SRID is passed in for the reload.
                this.ReadFile(idCapa, filename, dfi.SRID);
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        public override string GetTypeUbication()
        {
            return "Shape";
        }

        public override DialogResult EditarAtributos()
        {
            FormShapeServer frmShape = new FormShapeServer(this);
            frmShape.ShowDialog();

            return frmShape.DialogResult;
        }

        /// <summary>
        /// Always returns true; a failure in GetCatalog surfaces as an exception rather than false.
        /// </summary>
        public override bool TestConnection()
        {
            dsCatalogos = null;
            GetCatalog();
            return true;
        }

        public override string DeleteByAttributes(System.Int64 idLayer, string[] keys, string[] values, bool dropHistory)
        {
            // Both overloads throw whatever their arguments.
            throw new ApplicationException("DataServer.Croquis: DeleteByAttributes - NOT IMPLEMENTED");
        }
        public override string DeleteByAttributes(System.Int64 idLayer, string[] keys, string[] values, bool dropHistory, DateTime enddate)
        {
            throw new ApplicationException("DataServer.Croquis: DeleteByAttributes - NOT IMPLEMENTED");
        }
        #endregion
        #endregion

        #region Private Functions
        //Para crear la estructura con el mismo 'schema' en todos los ficheros abiertos
        private DataTable devuelveEstructuraTabla(DataTable dt, string nombreTabla)
        {
            // The copy has the same column names, types and expressions but no rows and no other
            // column settings.
            DataTable dtTemp = new DataTable(nombreTabla);

            for (int c = 0; c < dt.Columns.Count; c++)
            {
                DataColumn dcTemp = new DataColumn(dt.Columns[c].ColumnName, dt.Columns[c].DataType,
                    dt.Columns[c].Expression);
                dtTemp.Columns.Add(dcTemp);
            }
            return dtTemp;
        }
        /// <summary>
        /// comprueba que la tabla tenga todas las columnas del schema
        /// y en caso de que no devolvemos un null
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="idLayer"></param>
        /// <returns></returns>
        private GenericDataProvider.TableSchemasItem GetEschemaShape(DataTable dt, Int64 idLayer)
        {
            //obtenemos la configuración de la capa a partir del esquema del fichero
            GenericDataProvider.TableSchemasItem tsi = DevuelveSchema(idLayer);

            // No stored configuration for the layer means the file is rejected.
            if (tsi == null)
                return null;

            DataTable esquemaCapa = tsi.EsquemaCapa;

            // Only checks that each file column exists in the schema; extra schema columns are
            // allowed and types aren't compared.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (!esquemaCapa.Columns.Contains(dt.Columns[i].ColumnName))
                {
                    return null;
                }
            }
            return tsi;
        }

        private GenericDataProvider.TableSchemasItem DevuelveEsquemaFichero(string filename)
        {
            // Null when the file name has no stored schema.
            GenericDataProvider.TableSchemasItem tsi = null;

            if (hsTableSchemas.Contains(filename))
                tsi = (GenericDataProvider.TableSchemasItem)hsTableSchemas[filename];

            return tsi;
        }

        /// <summary>
        /// GetFileHeader runs first, so a missing file throws before anything is added to the layer
        /// manager; the stored SRID is the source one, which SaveFile later passes back to
        /// ReadFile.
        /// </summary>
        internal void RegistrarFichero(string filename, int sridOrigen,int sridDestino, DataSet ds, GenericDataProvider.TableSchemasItem tsi)
        {
            FileHeader fh = GetFileHeader(filename, sridOrigen);

            GenericDataProvider.DataFileInfo dataFileInfo = new GenericDataProvider.DataFileInfo(filename);

            dataFileInfo.Tamano = fh.Size;
            dataFileInfo.SRID = sridOrigen;
            dataFileInfo.CajaFichero = fh.Box;
            dataFileInfo.DatosFichero = ds;
            dataFileInfo.ReIndex();
            dataFileInfo.OptionalFileInfo = tsi;

            GenericDataProvider.layerManager.AddFile(filename, dataFileInfo, null);
        }

        /// <summary>
        /// Unlike CloseFile, this also drops the file's schema, so a later NuevoFicheroPatron for
        /// the same file builds a new one.
        /// </summary>
        internal void EliminaDeConfiguracion(string nombrefich)
        {
            CloseFile(nombrefich);

            if (ShapeServer.hsTableSchemas != null || ShapeServer.hsTableSchemas.Count > 0)
            {
                if (ShapeServer.hsTableSchemas.Contains(nombrefich))
                {
                    ShapeServer.hsTableSchemas.Remove(nombrefich);
                }
            }
        }

        #endregion
    }
}
