using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Generic;

using Bratetia.Data;
using Bratetia.Geometry;
using Bratetia.Pools;


namespace Bratetia.DataModel 
{
		public class AttributesManager 
		{
            #region Statics

            public static string Label(long layer, DataRow dr)
            {
                Query qLabels = null;

                if (Params.Version > 0)
                {
                    qLabels = ProjectCfg.GetInstance().Queries.ReferencesQuery(layer);
                }
                else
                {
                    qLabels = ProjectCfg.GetInstance().Queries.LabelsQuery(layer);
                }

                System.Text.StringBuilder label = new System.Text.StringBuilder();

                if (qLabels != null)
                {
                    bool isFirst=true;
                    object x;

                    foreach (QueryColumn qCol in qLabels.Columns)
                    {
                        if (Params.Version > 0)
                        {
                            // Si es una versión que muestra las etiquetas, mostramos las columnas que son etiqueta 
                            // en vez de las que son visibles.
                            if (!qCol.Etiqueta)
                                continue;
                        }
                        else
                        {
                            if (!qCol.Visible)
                                continue;
                        }

                        x = null;
                        try
                        {
                            x = dr[qCol.Name];
                            if (qCol.Factor!=1)
                                x = (double)x * qCol.Factor;
                            if (qCol.Format !=null && qCol.Format.Length>0)
                                x = String.Format("{0:" + qCol.Format  + "}", x);
                        }
                        catch
                        {
                            if (x == null)
                                x = "";
                        }

                        if (!isFirst)
                            label.Append(":");

                        label.Append(x.ToString());
                        isFirst = false;
                    }
                }

                return label.ToString();
            }
                        
            public static System.Collections.Specialized.NameValueCollection LabelFields(long layer, DataRow dr)
            {
                System.Collections.Specialized.NameValueCollection nameValues = new System.Collections.Specialized.NameValueCollection();
                Query qLabels = null;

                if (Params.Version > 0)
                {
                    qLabels = ProjectCfg.GetInstance().Queries.ReferencesQuery(layer);
                }
                else
                {
                    qLabels = ProjectCfg.GetInstance().Queries.LabelsQuery(layer);
                }

                if (qLabels != null)
                {
                    object x;

                    foreach (QueryColumn qCol in qLabels.Columns)
                    {
                        x = null;
                        try
                        {
                            x = dr[qCol.Name];
                            if (qCol.Factor != 1)
                                x = (double)x * qCol.Factor;
                            if (qCol.Format != null && qCol.Format.Length > 0)
                                x = String.Format("{0:" + qCol.Format + "}", x);
                        }
                        catch
                        {
                            if (x == null)
                                x = "";
                        }

                        nameValues.Add(qCol.DisplayName, x.ToString());
                    }
                }

                return nameValues;
            }
           #endregion

            private DinaNetDataModel dataModel;
            DataSet codeList = new DataSet();
            DataSet codeListDescription = new DataSet();

		    internal AttributesManager(DinaNetDataModel dataModel) 
		    {
			    this.dataModel = dataModel; 
		    }


		    /// <summary>
		    /// Carga en el modelo de datos todos los atributos de la geometría indicada
		    /// si no están ya cargados
		    /// </summary>
		    /// <param name="ig">Geometría de la que cargar sus atributos</param>
		    public DataRow[] LoadWithAttributes(IGeometry ig, long attrTableId)
		    {
			    LoadWithAttributes(ig);	
			
			    DataTable dt = dataModel.CurrentEditStep.DataSet.Tables[attrTableId.ToString()];
                return dt.Select("DN_OID=" + ig.Oid);  // puede ser más de uno, por tanto no nos queda remedio que devolver el array
		    }

		    /// <summary>
		    /// Carga en el modelo de datos todos los atributos de la geometría indicada
		    /// si no están ya cargados
		    /// </summary>
		    /// <param name="ig">Geometría de la que cargar sus atributos</param>
		    public void LoadWithAttributes(IGeometry ig) 
		    {
			    GeometryCollection gc = new GeometryCollection();
			    gc.Add(ig);
			    LoadWithAttributes(gc);
		    }

        public void LoadWithAttributes(GeometryCollection gc)
        {
            if (gc.Count== 0)
                return;

            long[] attrTblIds = dataModel.AttributeTableIds(gc[0].LyrId);
            // The layer of the first geometry decides which attribute tables are read, so every
            // geometry in gc is expected to share that layer.
            DataSet ds = GetFromDB(gc, attrTblIds, gc.Date);

            // Cargamos en el dataset de edición los atributos de las geometrías que 
            // encuentre en gc.
            foreach (DataTable dtAdd in ds.Tables)
            {
                DataTable dt = dataModel.CurrentEditStep.DataSet.Tables[dtAdd.TableName];

                if (dt == null)
                {
                    // The edit step has no table of this name yet, so the whole table, schema
                    // included, is merged in.
                    dataModel.CurrentEditStep.DataSet.Merge(dtAdd);
                }
                else if (dtAdd.Rows.Count != 0)
                {
                    // Rows already in the edit set are indexed by DN_PK so each incoming row can
                    // be matched in one lookup; later rows with the same key overwrite earlier
                    // ones in the table.
                    Hashtable ht = new Hashtable();

                    foreach (DataRow dr in dt.Rows)
                    {
                        // Si la fila estaba borrada, no podemos usar la clave actual, la clave original tampoco
                        // distingue entre los registros sin versionar y los de una nueva versión, por lo que las filas
                        // borradas, que sólo pueden ser los registros originales sin versionar se cargan en la tabla 
                        // por la columna DN_PK, que en este caso contiene la clave original
                        if (dr.RowState == DataRowState.Deleted || dr.RowState == DataRowState.Detached)
                        {
                            // A deleted or detached row throws when its current value is read, so
                            // the original DN_PK version is used as its key instead.
                            ht[dr["DN_PK", DataRowVersion.Original]] = dr;
                        }
                        else
                        {
                            ht[dr["DN_PK"]] = dr;
                        }
                    }

                    // Si la versión de la fila es mayor que la versión en el server, borrarla y cargarla
                    // del dataset
                    foreach (DataRow drAdd in dtAdd.Rows)
                    {
                        DataRow dr = (DataRow)ht[drAdd["DN_PK"]];

                        if (dr!=null)
                        {
                            // Only an untouched local row is replaced, and only when both versions
                            // are present and the server's is strictly newer; a row with local
                            // edits always keeps them.
                            if (dr.RowState == DataRowState.Unchanged &&
                                dr["DN_VERSION"] != null && drAdd["DN_VERSION"] != null &&
                                dr["DN_VERSION"] != DBNull.Value && drAdd["DN_VERSION"] != DBNull.Value &&
                                Convert.ToInt32(dr["DN_VERSION"]) < Convert.ToInt32(drAdd["DN_VERSION"]))
                            {
                                // El dataset de edición tiene una versión antigua del registro
                                // Lo reemplazamos con el registro obtenido del server
                                dr.Delete();
                                // Accepting the delete removes the old row outright, so the
                                // imported row with the same DN_PK does not collide with a pending
                                // deletion.
                                dr.AcceptChanges();
                                dt.ImportRow(drAdd);
                            }
                        }
                        else
                        {
                            // With deferred editing a row with no DN_PK match may still share the
                            // geometry's DN_OID; the first such local row is dropped so the server
                            // row takes its place. Only the first match is removed, so a second
                            // local row for the same DN_OID stays.
                            if(dataModel.EdicionDiferida)
                            {
                                // El atributo se ha cargado del servidor, la edición es diferida pero
                                // es posible que se haya modificado la geometría.
                                DataRow[] drs= dt.Select(String.Format("DN_OID={0}",drAdd["DN_OID"]));
                                if (drs.Length == 0)
                                {
                                    dt.ImportRow(drAdd);
                                }
                                else
                                {
                                    dt.Rows.Remove(drs[0]);
                                    dt.ImportRow(drAdd);
                                }
                            }
                            else
                            {
                                dt.ImportRow(drAdd);
                            }
                        }
                    }
                }
            }
        }

        public DataSet GetWithAttributes(GeometryCollection gc, long[] attrTblIds, DateTime date)
        {
            using (new BlockTimer())
            {
                DataSet ds = GetFromDB(gc, attrTblIds, date);
                // Rows for today or a later date are merged into the current edit step; rows for a
                // past date are only returned, so historic queries leave the edit set unchanged.
                if (!(date < DateTime.Today))
                    dataModel.MergeCurrentEditStep(ds);

                return ds;
            }
        }

        private DataSet GetFromDB(GeometryCollection gc, long[] attrTblIds, DateTime date)
        {
            if (gc.Count== 0)
                return new DataSet();

            // Sacamos de la parte servidor los atributos
            // de las geometrías
            DataSet ds = null;
            if (attrTblIds.Length != 0)
            {
                long[] oids = new long[gc.Count];
                for (int i = 0; i < gc.Count; i++)
                    oids[i] = gc[i].Oid;
                
                ds = dataModel.dataPump.DataByOid(attrTblIds, oids,date);
            }
            else
            {
                ds = new DataSet();
            }

        

            // The geometry rows themselves are added as one more table, cloned from the schema of
            // the first geometry, so the result holds both attribute tables and layer rows. This
            // runs even when there are no attribute tables.
            DataTable dt = gc[0].Row.Table.Clone();
            ds.Tables.Add(dt);
            foreach (IGeometry ig in gc)
            {
                dt.ImportRow(ig.Row);
            }

            return ds;
        }

        /// <summary>
        /// Obtiene los atributos de la geometría indicada.
        /// Carga los atributos necesarios del servidor y los añade a la copia local de los atributos
        /// </summary>
        /// <param name="ig">Geometría que contiene a todos los atributos buscados</param>
        /// <param name="attrTblIds">Ids de las tablas de atributos de los que se quiere leer la información</param>
        /// <param name="date">Fecha de consulta</param>
        /// <returns>Dataset con copia de las tablas de atributos, con las filas que pueden contener 
        /// atributos de la geometría indicada. Si la fecha indicada es igual o mayor que hoy, los 
        /// datos se combinan con la copia de las tablas del modelo de datos local</returns>
        public DataSet GetWithAttributes(IGeometry ig, long[] attrTblIds, DateTime date)
        {
            GeometryCollection gc = new GeometryCollection();
            gc.Add(ig);

            return GetWithAttributes(gc, attrTblIds, date);
        }

        /// <summary>
        /// Copia los atributos de la geometría, menos el oid y la llave primaria.
        /// </summary>
        /// <param name="gSrc">Geometría origen</param>
        /// <param name="gcDst">Geometrías destino de los datos</param>
        public void CopyAttributes(IGeometry gSrc, GeometryCollection gcDst)
        {
            Editor.AssertEditable(gcDst);

            GeometryCollection gc = new GeometryCollection();
            gc.Add(gSrc);
            gc.AddRange(gcDst);
            // Source and destinations are loaded together so both sides' rows are in the edit step
            // before rows are deleted and copied.
            LoadWithAttributes(gc);

            using (new BlockTimer())
            {
                foreach (IGeometry gDst in gcDst)
                {
                    if (gSrc.LyrId != gDst.LyrId)
                        throw new ApplicationException("CopyAttributes: Las geometrías pertenecen a distintas capas");

                    // Copying a geometry onto itself is skipped, since the first step would delete
                    // the very rows that are to be copied.
                    if (gSrc.Oid != gDst.Oid)
                    {
                        foreach (long t in dataModel.AttributeTableIds(gSrc.LyrId))
                        {
                            // Borramos los datos de la geometría destino
                            DataTable dt = dataModel.CurrentEditStep.DataSet.Tables[t.ToString()];
                            DataView dv = new DataView(dt);
                            dv.RowFilter = "DN_OID = " + gDst.Oid.ToString();
                            // Deleting through the view removes rows from the view, so the loop
                            // walks backwards to keep the remaining indices valid.
                            for (int i = dv.Count - 1; i > -1; i--)
                                dv.Delete(i);

                            // Copiamos las filas con los datos propios de las ventanas de datos (no los de identificación, llave,...)
                            DataView dw = new DataView(dt);
                            dw.RowFilter = "DN_OID = " + gSrc.Oid.ToString();
                            foreach (DataRowView drvSrc in dw)
                            {
                                DataRow dr = dt.NewRow();
                                // Each copy gets a fresh key and the destination DN_OID;
                                // CopyAttributesRow leaves both columns untouched so they are not
                                // overwritten.
                                dr["DN_PK"] = KeyGenerator.NewKeyValue();
                                dr["DN_OID"] = gDst.Oid;
                                CopyAttributesRow(drvSrc.Row, dr);

                                dt.Rows.Add(dr);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copia los atributos de la geometría, menos el oid y la llave primaria.
        /// </summary>
        /// <param name="gSrc">Geometría origen</param>
        /// <param name="gDst">Geometría destino de los datos</param>
        public void CopyAttributes(IGeometry gSrc, IGeometry gDst)
        {
            GeometryCollection gc = new GeometryCollection();
            gc.Add(gDst);
            CopyAttributes(gSrc, gc);
        }

			/// <summary>
			/// Define la relación entre un atributo de una tabla capa de representación  
			/// y la tabla que representa a los códigos posibles
			/// </summary>
			/// <param name="tableId">Identificador de la capa (tabla)</param>
			/// <param name="column">Nombre del atributo</param>
			/// <returns>La definición de la relación</returns>
			public CodeListRelationDef CodeListRelation(long tableId, string column )
			{
                return dataModel.Catalog.CodeListRelationDefs.GetByTableAndColumn(tableId, column);
            }

        /// <summary>
        /// Obtiene todos los códigos definidos en la capa tabla indicada.
        /// </summary>
        /// <param name="tableId">Tabla de códigos</param>
        public DataTable CodeList(long tableId)
        {
            DataTable dt = codeList.Tables[tableId.ToString()];
            // Code tables are loaded on first request and cached in codeList; a table that is not
            // of type CodeList is never loaded, and null is returned for it.
            if (dt == null)
            {
                TableDef td = dataModel.Catalog.TableDefs.GetById(tableId);
                if (td.TableType == TableType.CodeList)
                {
                    dt = LoadCodeList(tableId);
                }
            }

            return dt;
        }

        /// <summary>
        /// Obtiene todos los códigos definidos en la capa tabla indicada.
        /// </summary>
        /// <param name="tableId">Tabla de códigos</param>
        public DataTable CodeListDescription(long tableId)
        {
            DataTable dt = codeListDescription.Tables[tableId.ToString()];
            if (dt == null)
            {
                // Only code tables with a Habilitado column have a description copy; for the rest
                // the filtered code list is returned instead.
                dt = CodeList(tableId);
            }

            return dt;
        }

        public bool IsInheritedAttribute(long tableId, string columnName)
        {
            long parentLid = dataModel.GetParentLayerId(tableId);
            // A parent layer id of 0 means the table has no parent layer, so none of its columns
            // can be inherited.
            if (parentLid == 0)
                return false;

            TableDefCollection tdc = dataModel.Catalog.TableDefs;
            TableDef td = tdc.GetById(parentLid);
            ColumnDefCollection cdc = td.ColumnDefs;
            ColumnDef cd = cdc.GetByName(columnName);
            if (cd == null)
                return false;

            return true;
        }

        public void InheritAttributes(long parentTable, DataRow sourceRow, string sourceColumn)
        {
            using (new BlockTimer())
            {
                RelationDefCollection rdc = dataModel.Catalog.RelationDefs.ChildRelations(parentTable);
                foreach (RelationDef rd in rdc)
                {
                    // Only relations that declare sourceColumn as inherited are followed; for each
                    // one the value goes into the child column it maps to.
                    ColumnDef cd = rd.InheritColumn(sourceColumn);
                    if (cd != null)
                    {
                        string destColumn = cd.ColumnName;

                        // Hacemos la herencia usando la geometría, que es posible que tuviera sitios específicos
                        // a los que hay que aplicar la heredad
                        if (rd.RelationType == RelationType.Feature)
                        {
                            // The geometry's attributes are loaded first so the child table rows
                            // with the same DN_OID exist in the edit step before they are
                            // filtered.
                            IGeometry ig = Unpacker.UnPack(sourceRow);
                            LoadWithAttributes(ig);
                            DataTable dt = dataModel.CurrentEditStep.DataSet.Tables[rd.ChildTable.TableId.ToString()];
                            DataView dv = new DataView(dt);
                            dv.RowFilter = "DN_OID = " + sourceRow["DN_OID"];
                            foreach (DataRowView dr in dv)
                            {
                                dr[destColumn] = sourceRow[sourceColumn];
                            }
                        }

                        if (rd.RelationType == RelationType.Geometric)
                        {
                            IGeometry ig = Unpacker.UnPack(sourceRow);
                            // Geometric inheritance applies only to area geometries; children are
                            // found by their position inside the area as of today.
                            if (ig.Type == GType.Area)
                            {
                                GeometryCollection gc = dataModel.ChildrenGeometries(rd.ChildTable.TableId, (GArea)ig, DateTime.Today);
                                foreach (IGeometry ig1 in gc)
                                {
                                    // The child geometry is put into edit before its row is
                                    // changed, and the recursive call passes the value on to
                                    // tables hanging from that child.
                                    dataModel.Editor.EditGeometry(ig1);
                                    ig1.Row[destColumn] = ig.Row[sourceColumn];
                                    // Llamada recursiva para publicar el cambio en las tablas que pueda haber
                                    // enganchadas al área
                                    InheritAttributes(rd.ChildTable.TableId, ig1.Row, destColumn);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Actualiza el valor del atributo column a value para los atributos de la tabla que contiene rows
        /// y es hija de la capa señalada por rows, así como los descendientes de ambos que contienen el atributo, 
        /// siguiendo en las geometrías y tablas hijas de las geometrías señaladas por column del padre si la tabla hija 
        /// es capa.
        /// </summary>
        /// <param name="column">Columna a actualizar con la misma ruta que rows</param>
        /// <param name="value">Valor a asignar a las columnas de la ruta</param>
        /// <param name="rows">Filas propietarias de la columna column</param>
        public void InheritColumnValue(string column, object value, DataRow[] rows)
        {
            // No se hace nada para atributos internos ni si no hay filas
            if (column.ToUpper().StartsWith("DN_") || rows == null || rows.Length == 0)
                return;

            // Table names in the edit data set are numeric layer ids, so the table name of the
            // first row gives the layer; all rows are expected to come from the same table.
            long tableId = Int64.Parse(rows[0].Table.TableName);

            // Si la tabla no es una capa no actualizamos nada
            if (dataModel.GetLayerType(tableId) == GType.None)
                return;

            // Creamos la lista de geometrías a mirar
            GeometryCollection gcActualizables = new GeometryCollection();
            foreach (DataRow dr in rows)
            {
                if (dr.RowState == DataRowState.Deleted || dr.RowState == DataRowState.Detached)
                    continue;

                GeometryRowReflector gr = GeometryRowReflector.GetReflector(dr);
                gcActualizables.Add(gr.GetGeometry());
            }

            // Each pass updates one layer level and then moves to its child layer, until
            // GetChildLayerId returns 0. The collection is rebuilt every pass from the areas of
            // the previous level.
            while (gcActualizables.Count > 0)
            {
                // Creamos una tabla hash para buscar rápidamente si una geometría está en la lista de actualizar.
                Hashtable ht = new Hashtable();
                foreach (IGeometry ig in gcActualizables)
                {
                    // Hashtable.Add throws on a duplicate key, so gcActualizables must not hold
                    // the same Oid twice.
                    ht.Add(ig.Oid, ig);
                }
                LoadWithAttributes(gcActualizables);

                // Tenemos que coger solo los atributos de las geometrías pasadas en rows
                foreach (long atId in dataModel.AttributeTableIds(tableId))
                {
                    DataTable dt = dataModel.CurrentEditStep.DataSet.Tables[atId.ToString()];
                    if (dt.Columns[column] != null)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            if ((dr.RowState == DataRowState.Deleted || dr.RowState == DataRowState.Detached) || ht[dr["DN_OID"]] == null)
                                continue;

                            dr[column] = value;
                        }
                    }
                }

                // Obtenemos la descendencia de la capa pasada
                tableId = dataModel.GetChildLayerId(tableId);

                // Si no hay descendencia, acabamos con la recursividad
                if (tableId == 0)
                    return;

                // Añadimos las geometrías descendientes a la lista de actualizar
                gcActualizables = dataModel.GetChildren(new GAreaCollection(gcActualizables), DateTime.Today);

                // Actualizamos los atributos de la lista de actualizar y continuamos con la recursividad
                foreach (IGeometry ig in gcActualizables)
                {
                    // Descendant layers without this column are skipped, but their own children
                    // are still searched on the next pass.
                    if (ig.Row.Table.Columns[column] == null)
                        continue;

                    dataModel.Editor.EditGeometry(ig);
                    ig.Row[column] = value;
                    dataModel.Editor.UpdateGeometry(ig);
                }
            }
        }

        public void LoadAllCodeList()
        {
            // The cache is rebuilt from scratch so LoadCodeList can add every table without a
            // duplicate-name error. The description cache is rebuilt the same way.
            codeList = new DataSet();
            codeListDescription = new DataSet();
            long[] ids = dataModel.CodeListIds();
            foreach (long id in ids)
                LoadCodeList(id);
        }

        #region Métodos "internos"

        /// <summary>
        /// Borrado lógico de los atributos de la geometría indicada
        /// </summary>
        /// <param name="ig"></param>
        internal void DeleteAttributes(IGeometry ig)
        {
            Editor.AssertEditable(ig);

            LoadWithAttributes(ig);

            foreach (long tId in dataModel.AttributeTableIds(ig.LyrId))
            {
                DataTable dt = dataModel.CurrentEditStep.DataSet.Tables[tId.ToString()];
                DataView dv = new DataView(dt);
                dv.RowFilter = "DN_OID = " + ig.Oid.ToString();
                // Rows are removed from the view as they are deleted, so the index runs backwards.
                for (int i = dv.Count - 1; i > -1; i--)
                    dv.Delete(i);
            }
        }

        /// <summary>
        /// Borrado lógico de los atributos de las geometrías indicadas
        /// </summary>
        /// <param name="gcIn"></param>
        internal void DeleteAttributes(GeometryCollection gcIn)
        {
            if (gcIn.Count == 0)
                return;

            GeometryCollection gc = Editor.GetEditableGeometries(gcIn);
            // Non-editable geometries are dropped silently, but if none remain the call fails
            // instead of doing nothing.
            if (gc.Count == 0)
                throw new ApplicationException("No hay geometrías editables");

            Hashtable ht = new Hashtable();
            for (int i = 0; i < gc.Count; i++)
                ht[gc[i].Oid] = true;

            // The first editable geometry's layer chooses the attribute tables, so all geometries
            // are expected to share one layer.
            long lyrid = gc[0].LyrId;
            LoadWithAttributes(gc);
 
            // Filtramos las filas borradas
            foreach (long tId in dataModel.AttributeTableIds(lyrid))
            {
                DataTable dt = dataModel.CurrentEditStep.DataSet.Tables[tId.ToString()];

                // Al poner el Delete en la fila se genera un evento que nos obliga a estar indexando esta misma colleción
                // y lanza una excepcion con la posición fuera de rango.
                for (int i = dt.Rows.Count - 1; i >= 0 ;i--)
                {
                    DataRow dr = dt.Rows[i];
                    if ((dr.RowState == DataRowState.Deleted || dr.RowState == DataRowState.Detached) || ht[dr["DN_OID"]] == null)
                        continue;

                    dr.Delete();
                }
            }
        }
        #endregion
        private DataTable LoadCodeList(long tableId)
        {
            DataTable dt = dataModel.dataPump.GetCodeTable(tableId);
            
            // The description copy is taken before disabled codes are removed, so it still
            // contains every code.
            AddCodeListDescription(dt);

            if (dt.Columns.Contains("Habilitado"))
            {
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    // A null Habilitado counts as enabled; only an explicit false removes the
                    // code.
                    if (dt.Rows[i]["Habilitado"] != DBNull.Value && !Convert.ToBoolean(dt.Rows[i]["Habilitado"]))
                        dt.Rows[i].Delete();
                }

                // AcceptChanges removes the deleted rows for good, so the cached table holds only
                // enabled codes and Select never sees disabled ones.
                dt.AcceptChanges();
            }

            codeList.Tables.Add(dt);
            return dt;
        }

        private void AddCodeListDescription(DataTable dt)
        {
            if (dt.Columns.Contains("Habilitado"))
            {
                codeListDescription.Tables.Add(Utils.CloneDataTable(dt));
            }
        }

        /// <summary>
        /// Identifica si el código es habilitado. Los códigos deshabilitados no aparecen en el DataSet del método Code.
        /// </summary>
        /// <param name="tableName">Nombre de la tabla</param>
        /// <param name="value">Valor del campo habilitado</param>
        /// <returns>True si el código es habilitado</returns>
        public bool EnabledCode(string tableName, string value, out string msgError)
        {
            List<string> arr = new List<string>();
            arr.Add(value);

            return EnabledCode(tableName, arr, out msgError);
        }

        /// <summary>
        /// Identifica si el los códigos son habilitados. Los códigos deshabilitados no aparecen en el DataSet del método Code.
        /// </summary>
        /// <param name="tableName">Nombre de la tabla</param>
        /// <param name="values">Valores del campo habilitado</param>
        /// <returns>True si el código es habilitado</returns>
        public bool EnabledCode(string tableName, string[] values, out string msgError)
        {
            List<string> arr = new List<string>();
            // The index is a byte, so more than 255 values would overflow it and the loop would
            // never end.
            for (byte i = 0; i < values.Length; i++)
                arr.Add(values[i]);

            return EnabledCode(tableName, arr, out msgError);
        }

        /// <summary>
        /// Identifica si el los códigos son habilitados. Los códigos deshabilitados no aparecen en el DataSet del método Code.
        /// </summary>
        /// <param name="tableName">Nombre de la tabla</param>
        /// <param name="values">Valores del campo habilitado</param>
        /// <returns>True si el código es habilitado</returns>
        public bool EnabledCode(string tableName, List<string> values, out string msgError)
        {
            long idTable = dataModel.GetLayerId(tableName);

            if (this.codeList.Tables[idTable.ToString()] == null)
                this.LoadCodeList(idTable);

            msgError = string.Empty;
            DataTable dtCodes = this.codeList.Tables[idTable.ToString()];
            bool valoresOK = true;
            bool resultadoOK = true;


            // Any null or empty value makes the whole check fail at once, without a message.
            if (comprobarValoresNullEmpty(values))
            {
                valoresOK = false;
            }
            else
            {
                foreach (string valueAct in values)
                {
                    // Only these four tables are checked. For any other table resultadoOK stays
                    // true and every value is accepted. For the numeric codes a value that does
                    // not parse throws instead of returning false.
                    switch (tableName)
                    {
                        case "COD_USOSIGPAC":
                            // Single quotes are doubled so the value is read as one string literal
                            // in the filter expression.
                            resultadoOK = Convert.ToBoolean(dtCodes.Select("cod_uso='" + valueAct.Replace("'", "''") + "'").Length > 0);
                            break;
                        case "COD_INCIDENCIA":
                            resultadoOK = Convert.ToBoolean(dtCodes.Select("cod_incidencia=" + Convert.ToInt16(valueAct)).Length > 0);
                            break;
                        case "COD_MOTIVO_MODIF":
                            resultadoOK = Convert.ToBoolean(dtCodes.Select("cod_modi=" + Convert.ToByte(valueAct)).Length > 0);
                            break;
                        case "COD_ACTIONTYPE":
                            resultadoOK = Convert.ToBoolean(dtCodes.Select("actiontype=" + Convert.ToByte(valueAct)).Length > 0);
                            break;
                    }

                    if (!resultadoOK)
                    {
                        valoresOK = false;
                        // The first failing value builds the message and later ones are appended,
                        // e.g. "... el código 5 , 7" when 5 and 7 are both disabled.
                        if (string.IsNullOrEmpty(msgError))
                            msgError = string.Format("La tabla {0} no tiene habilitado el código {1}", tableName, valueAct);
                        else
                            msgError += " , " + valueAct;
                    }
                }
            }

            return valoresOK;
        }


        private bool comprobarValoresNullEmpty(List<string> values)
        {
            foreach (string val in values)
                if (string.IsNullOrEmpty(val))
                    return true;

            return false;
        }

        private void CopyAttributesRow(DataRow drSrc, DataRow drDst)
        {
            DataTable dtSrc = drSrc.Table;
            foreach (DataColumn dc in dtSrc.Columns)
            {
                string clName = dc.ColumnName;

                // Key and object id are not copied, so the destination keeps its own. The validity
                // dates and version are reset so the copy counts as a new record valid from today,
                // with version -1.
                switch (clName)
                {
                    case "DN_OID":
                        continue;
                    case "DN_PK":
                        continue;
                    case "DN_INITIALDATE":
                        drDst[dc] = DateTime.Today;
                        continue;
                    case "DN_ENDDATE":
                        drDst[dc] = DateTime.MaxValue;
                        continue;
                    case "DN_VERSION":
                        drDst[dc] = -1;
                        continue;
                }

                drDst[dc] = drSrc[dc];
            }
        }

    }
}
