/*
 * Builds SQL text for layer queries and runs some of it against the database. Most builders read
 * the layer's table name and geometry type through GetAttributeLayer, take a row cap from
 * ConstruyeSelect and EstableceNumFilas, and add a WHERE clause from _UtilBD, with a date filter
 * only when IsTemporal says the layer keeps history. Results come back either through
 * CreateAdapter and FillTable or row by row through RecorreCursor's callback. OpenTransaction,
 * CommitTransaction and RollbackTransaction share the hayTransaccion flag, and CountPendingRows
 * fills tableCounts, which NextRowNumber then draws from, so CountPendingRows must run first.
 * MasiveDeleteByGeographicCodelist chains the V_DMOD_ERROR checks, the catalog lookups and an
 * operation record into one flow.
 */
using System;
using System.Data;
using System.Collections;
using Bratetia.Globalization;
using System.Collections.Generic;
using Bratetia.Geometry;
using Bratetia.Spatial;
using System.Security.Principal;
using System.Text;
using System.Threading;
using NetTopologySuite.Geometries;

namespace Bratetia.Data
{
	#region ProxyServerSql

	public abstract partial class ProxyServerSql : ProxyServer, ICacheManager 
	{
        /// <summary>
        /// Builds one of two SQL statements and fills a new DataTable with its result. For the user
        /// "khalkeion" it counts eliminated rows per user, inventory and layer. For any other user
        /// it lists rows of DMOD_USUARIOSTRABAJADOS, narrowed by date, user, layers and a
        /// geographic feature. Every catalog lookup that finds nothing throws instead of dropping
        /// the filter.
        /// </summary>
        public override DataTable GetDmodStatistic(DateTime initialDate, DateTime endDate, long idSource, String user, Int64[] layers, Int64 idGeographicCodelist, long oidGeographicCodelist)
        {
			DataSet ds = this.GetCatalog();
			String sLayers = "";
			int i;
			String sProvCod = "";
			String sMuniCod = "";
			String sProvDescriptor = "";
			String sMuniDescriptor = "";
			DataRow[] rs = null;
			String sSql = "";

			// In this branch the dates, the codelist ids and any layers beyond the second are not
			// read, and layers must hold at least two entries. Each entry is capped at
			// GetWorkingVersion's value: layers {12, 40} with a working version of 30 gives capa1
			// 12 and capa2 30.
			if (user == "khalkeion")
			{
				int maximo = GetWorkingVersion();
				long capa1 = Math.Min(layers[0], maximo);
				long capa2 = Math.Min(layers[1], maximo);

				sSql = "select s.EliminadoPor as Usuario, s.ID as Inventario, k.ID_CAPA as Capa, count(k.ID_CAPA) as Eliminados " +
					"from KHALKEIONsec.SECTLOTES s, KHALKEIONsec.SECTTRABAJOS c, KHALKEIONsec.SECTCAPAS k, " +
					"KHALKEIONsec.SECTTRABAJOSHISTORICOsec th " +
					"where s.id_trabajo = c.ID and k.id_inventario = s.id and th.id_trabajo= c.id " +
					"and k.ID_TRABAJOELIMINAR = th.ID_TRABAJO and th.FINALIZADO is not null and s.Gestionado is not null " +
					"and (k.ID_CAPA = " + capa1 + " or k.ID_CAPA = " + capa2 + ")";
			}
			else
			{
				// Both date bounds are inclusive, and FormatDate supplies the literal that is
				// compared.
				sSql = "SELECT distinct USUARIO AS Usuario, ID_OPERACION AS Operacion," +
					"FECHA_INICIAL AS Fecha_Inicial, FECHA_FINAL AS Fecha_Final " +
					"from DMOD_USUARIOSTRABAJADOS " +
					" WHERE FECHA_INICIAL >= " +
					FormatDate(initialDate) +
					" and FECHA_FINAL <= " + FormatDate(endDate) + " ";
				// Incluimos las restricciones de usuarios, capas, codelist y oidCodelist
				if (user.Trim() != "")
				{
					// user must not be null here, because Trim is called on it. Single quotes are
					// doubled so the value stays one SQL literal: ab'c becomes 'ab''c'.
					sSql += " and usuario = '" + user.Trim().Replace("'", "''") + "'";
				}
				// Vuelvo a poner las capas en un string en el formato de oracle
				if (layers != null)
				{
					for (i = 0; i < layers.Length; i++)
					{
						// Each requested layer id is matched to a row of the catalog table
						// _UtilBD.bfx, and a column value from that row, not the id itself, is
						// what goes into the comma-separated IN list.
						rs = ds.Tables[_UtilBD.bfx].Select(ProxyServerXML._UtilDocument.__nbb7f4ed983993f43988827c6 + layers[i].ToString());
						if ((rs == null) || (rs.Length == 0))
						{
							throw new Exception(string.Format(Translator.T("Capa {0} no encontrada"), layers[i]));
						}
						if (sLayers == "")
						{
							sLayers = rs[0][ProxyServerXML._UtilDocument.__nc8b15f9e3913a66ba29ab3c8].ToString();
						}
						else
						{
							sLayers += "," + rs[0][ProxyServerXML._UtilDocument.__nc8b15f9e3913a66ba29ab3c8].ToString();
						}
					}
					sSql += " and ID_CAPA in (" + sLayers + ")";
				}
				// Si codelist > 0 obtenmos nombre registro
				if (idGeographicCodelist > 0)
				{
					// The codelist's row gives a required province code and an optional
					// municipality code. Each code is then resolved through _UtilBD.bcc to the
					// name of a column.
					rs = ds.Tables[_UtilBD.bcd].Select(ProxyServerXML._UtilDocument.__n93c26030ab0e626a7f425f25 + idGeographicCodelist.ToString());
					if ((rs == null) || (rs.Length == 0))
					{
						throw new Exception(string.Format(Translator.T("No se ha encontrado llave tabla CODEPOLYS para CODELIST {0}"), idGeographicCodelist.ToString()));
					}
					sProvCod = rs[0][ProxyServerXML._UtilDocument.__n5aecb9d0e380d1140dc58efe].ToString();
					// A DBNull municipality leaves sMuniCod empty, and that empty string switches
					// off every municipality step that follows.
					if (rs[0][ProxyServerXML._UtilDocument.__n3080c812a09ee5c5dd35908c] != System.DBNull.Value )
					{
						sMuniCod = rs[0][ProxyServerXML._UtilDocument.__n3080c812a09ee5c5dd35908c].ToString();
					}
					// Obtengo como se llama la columna nombre en codpoly
					rs = ds.Tables[_UtilBD.bcc].Select(ProxyServerXML._UtilDocument.__n9270fc84fb244313e12313f8 + sProvCod);
					if ((rs == null) || (rs.Length == 0))
					{
						throw new Exception(string.Format(Translator.T("No se han encontrado la tabla del codelist {1} con la llave primaria {0}"), sProvCod, idGeographicCodelist));
					}
					// This descriptor is used twice: as a column name to read the feature row, and
					// as column text in the SQL condition.
					sProvDescriptor = rs[0][ProxyServerXML._UtilDocument.__nd8344dbbb84fc7e9adf02e9e].ToString();
					if (sMuniCod != "")
					{
						rs = ds.Tables[_UtilBD.bcc].Select(ProxyServerXML._UtilDocument.__n9270fc84fb244313e12313f8 + sMuniCod);
						if ((rs == null) || (rs.Length == 0))
						{
							throw new Exception(string.Format(Translator.T("No se han encontrado la tabla del codelist {1} con la llave primaria {0}"), sMuniCod, idGeographicCodelist));
						}
						sMuniDescriptor = rs[0][ProxyServerXML._UtilDocument.__nd8344dbbb84fc7e9adf02e9e].ToString();
					}
					// Construir consulta
					DataSet geoDs = this.GetDataSetByLayers(new long[] { idGeographicCodelist }, 
						new long[] { oidGeographicCodelist }, DateTime.Now);
					// The feature with oid oidGeographicCodelist is read from the codelist layer
					// at the current time. Only its first row is used, and an empty result throws.
					if ((geoDs == null) || (geoDs.Tables.Count == 0) || (geoDs.Tables[0].Rows.Count == 0))
					{
						throw new Exception(string.Format(Translator.T("No se ha encontrado oids idGeographicCodelist {0} idGeographicCodelist {1}"), 
							oidGeographicCodelist, idGeographicCodelist));
					}
					DataTable geoTable = geoDs.Tables[0];
					// Adds the descriptor column compared with the feature's stored value. The
					// value goes in as returned by ToString, with no quoting added here.
					sSql += " and " + sProvDescriptor + ProxyServerXML._UtilDocument.__nd709fd686b008b5448404081 + geoTable.Rows[0][sProvDescriptor].ToString();
					if (sMuniCod != "")
					{
						sSql += " and " + sMuniDescriptor + ProxyServerXML._UtilDocument.__nd709fd686b008b5448404081 + geoTable.Rows[0][sMuniDescriptor].ToString();
					}
                }
			}
			// Both branches end here, so the columns of the returned table are those of whichever
			// query was built.
			DataTable result = new DataTable();
			IDataAdapter adapter = CreateAdapter(sSql);
			FillTable(adapter, result);
			return result;
		}

		/// <summary>
		/// Appends the column list to sSql and, when a row cap applies, puts a " rownum &lt;N and "
		/// prefix in sRestriccion. Point layers use numMaximoPuntuales and all other layers use
		/// numMaximoOtros. The cap N is returned, or 0 when neither the class limit nor maxnumfilas
		/// is set, and in that case sRestriccion is left as the caller passed it.
		/// </summary>
		public virtual int ConstruyeSelect(ref string sSql, ref string sRestriccion, string sTipoUbicacion, long iLayer, string Columnas, 
			int maxnumfilas)
		{
			// Parte de construir los nombres de las columnas a incluir en el resultado
			string sColumns;
			if (Columnas == null || Columnas.Trim() == "")
			{
                sColumns = DevuelveColumnas(iLayer);
            }
			else
			{
				sColumns = Columnas;
			}
			// Si no se pide sobreescribir columnas pedimos todas
			if (sColumns==null || sColumns.Trim()=="")
			{
                // The leading space keeps the asterisk apart from a caller's "SELECT" when the
                // caller's text has no trailing space.
                sColumns = " *";
			}
			int register = 0;
			// A point layer is recognised only by the exact text "Punto" in its GeometryType
			// attribute.
			if (GetAttributeLayer(iLayer, "Layer", iLayer, "GeometryType").ToString() == "Punto")
			{
				// Ver si habria que poner en el where algun filtro, 
				// ver si tiene que ser los registros seleccionados por encima o por debajo
				if (numMaximoPuntuales > 0 || maxnumfilas > 0)
				{
					register = EstableceNumFilas(maxnumfilas, numMaximoPuntuales);
					if (sTipoUbicacion == "Local" || sTipoUbicacion == "LocalGeo")
					{
                        sSql += sColumns;
                        // The prefix ends in " and ", so a caller must add another condition after
                        // it. A cap of 501 yields " rownum <501 and ", which admits at most 500
                        // rows.
                        sRestriccion = " rownum <" + register.ToString() + " and ";
					}
					else
					{
						sSql += sColumns;
						sRestriccion = " rownum <" + register.ToString() + " and ";
					}
				}
				else
				{
					sSql += sColumns;
				}
			}
			else 
			{
				// Tratamiento de los recortes por el maximo 
				if (numMaximoOtros > 0 || maxnumfilas > 0)
				{
					register = EstableceNumFilas(maxnumfilas, numMaximoOtros);
					if (sTipoUbicacion == "Local" || sTipoUbicacion == "LocalGeo")
					{
						sSql += sColumns;
						sRestriccion = " rownum <" + register.ToString() + " and ";
					}
					else 
					{
						sSql += sColumns;
						sRestriccion = " rownum <" + register.ToString() + " and ";
					}
				}
				else
				{
					sSql += sColumns;
				}
			}
			return register;
		}

		/// <summary>
		/// Picks the row cap. A numMaxPermido of 0 means no class limit, and a maxnumfilas of 0
		/// means no caller limit. The class limit gets one added because the result is used with
		/// rownum &lt;. Examples: (100, 0) gives 100, (0, 500) gives 501, and (100, 500) gives the
		/// minimum of 501 and 100, which is 100.
		/// </summary>
		protected int EstableceNumFilas(int maxnumfilas, int numMaxPermido)
		{
			int num = 0;
			if (numMaxPermido ==0)
			{
				num = maxnumfilas;
			}
			else if (maxnumfilas == 0)
			{
				num = numMaxPermido + 1;
			}
			else
			{
				num = MinOf(numMaxPermido+1, maxnumfilas);
			}
			return num;
		}
		private int MinOf(int a, int b)
		{
			if (a>b)
			{
				return b;
			}
			else 
			{
				return a;
			}
		}
		/// <summary>
		/// Devuelve un string separado por comas con las columnas de la tabla
		/// perteneciente a la capa idLayer
		/// </summary>
		/// <returns></returns>
		protected virtual String DevuelveColumnas(long idLayer)
		{
			// Joins the layer's column names with " , ": columns ID and AREA give "ID , AREA". A
			// structure with no columns gives "", which ConstruyeSelect replaces with " *".
			string sColumns = "";
			string divisor = "";
			DataTable t = GetTableStructure(idLayer);
			for (int i= 0; i< t.Columns.Count; i++)
			{
				sColumns += divisor + t.Columns[i].ColumnName;
				divisor = 	" , ";	
			}
			return sColumns;
		}

		/// <summary>
		/// box holds x1, y1, x2, y2 as lower-left then upper-right corners. The query reads every
		/// column of the layer's table, is capped by the class row limit only, because 0 is passed
		/// as maxnumfilas, keeps rows whose index cells overlap the box, and, for temporal layers,
		/// keeps rows valid at date. RecordCount receives the cap, or 0 when none applies.
		/// </summary>
		public virtual string ConstruyeSqlData(out int RecordCount, long iLayer, int[] box, string TipoConexion, 
			object date, string SubTipoCon)
		{
			GPoint lowerleft = new GPoint(box[0],box[1]);
			GPoint upperright = new GPoint(box[2],box[3]);
			XBox b = new XBox(lowerleft, upperright);

			string sql = "SELECT ";
			string tipocon = GetTypeUbication();
			string whereStatement = "";

			// Establecemos el maxnumrec = numMaximoPuntuales para no recibir muchos datos por internet
			RecordCount = ConstruyeSelect(ref sql, ref whereStatement, tipocon, iLayer, null, 0);

			sql += " FROM ";
			sql += (string)GetAttributeLayer(iLayer, "Layer", iLayer, "TableName");
			// whereStatement is either empty or ends in " and ", so the overlap condition appended
			// next must complete a valid WHERE clause in both cases.
			sql = sql + " WHERE " + whereStatement;

			Index myIndex = Index.GetInstance();
			// The interval count is set on the object that Index.GetInstance returns, before
			// Overlapping builds its clause.
			if (TipoConexion == "WebTypes")
			{
				// En el webSoapserver usamos solo 50 numeros de intervalos para abordar el problema 
				// de consultas muy grandes
				myIndex.NumInterv = 50;
			}
			// Unlike ConstruyeSelect, this reads GeometryType as a number. byte.Parse throws
			// FormatException unless the text is an integer from 0 to 255. Type 1 selects overlap
			// mode 1, and every other value selects mode 2.
			byte geom = byte.Parse(GetAttributeLayer(iLayer, "Layer", iLayer, "GeometryType").ToString());
			if (geom == 1)
			{
				sql += myIndex.Overlapping(b, 1);
			}
			else
			{
				sql += myIndex.Overlapping(b, 2);
			}
			//Construimos el where condition en cuanto a que la fecha se encuentre entre la validez de los datos 
			if (IsTemporal(iLayer))
			{
				sql += _UtilBD.AppendDateValue(date, 1, TipoConexion, SubTipoCon);
			}
			
			return sql;
		}


		/// <summary>
		/// Selects AREA and GEOMETRY from the layer's table, using the key/value pairs as the
		/// condition, plus a date filter only for temporal layers. WHERE is always written, so
		/// BuildColumnClause must return a condition for it to follow.
		/// </summary>
		public virtual string ConstruyeSqlBox(long layerAlias, string[] keys, string[] values, object date, 
			string tipoCon, string subTipoCon)
		{
			string sql;
			// Primero comprobamos si es local o puntual para poner el ROWNUM
			string table = (string)GetAttributeLayer(layerAlias, "Layer", layerAlias, "TableName");
			if (GetAttributeLayer(layerAlias, "Layer", layerAlias, "GeometryType").ToString() == "Punto")
			{
				sql = "SELECT AREA, GEOMETRY FROM " + table + " WHERE ";
			}
			else
			{
				sql = "SELECT AREA, GEOMETRY FROM " + table + " WHERE ";
			}
			if (IsTemporal(layerAlias))
			{
				sql += _UtilBD.BuildColumnClause(keys, values, date, tipoCon, subTipoCon, null);
			}
			else
			{
				sql += _UtilBD.BuildColumnClause(keys, values, null, tipoCon, subTipoCon, null);
			}
			return sql;
		}


		/// <summary>
		/// Same row cap logic as ConstruyeSqlData, but it honours the caller's columns and
		/// maxnumfilas and filters on key/value pairs plus condicion. MapKeyValues rewrites the
		/// entries of the caller's values array in place before they are used.
		/// </summary>
		public virtual string ConstruyeSqlDataByAttributes(out int RecordCount, long iLayer, string[] keys, 
			string[] values, object date, string tipoCon, string subTipoCon, string columnas, string condicion, int maxnumfilas)
		{
			string sql = "SELECT ";
			string tipocon = GetTypeUbication();
			string where = "";

			// Establecemos el maxnumrec = numMaximoPuntuales para no recibir muchos datos por internet
			RecordCount = ConstruyeSelect(ref sql, ref where, tipocon, iLayer, columnas, maxnumfilas);

			// Correccion en problema con string concatenados con la clave del valor
			values = MapKeyValues(keys, values, iLayer);
			sql += " FROM ";
			sql += (string)GetAttributeLayer(iLayer, "Layer", iLayer, "TableName");
			if (IsTemporal(iLayer))
			{
				where += _UtilBD.BuildColumnClause(keys, values, date, tipoCon, subTipoCon, condicion);
			}
			else
			{
				where += _UtilBD.BuildColumnClause(keys, values, null, tipoCon, subTipoCon, condicion);
			}
			// WHERE is added only when something is present, so with no cap and an empty clause
			// the query returns every row of the table.
			if (where.Trim() != "")
			{
				sql = sql + " WHERE " + where;
			}
			return sql;
		}

		/// <summary>
		/// For each key that names a String column of the layer, the value is turned into one
		/// quoted SQL literal. Keys that are not columns, and columns of other types, leave their
		/// values untouched. values must be at least as long as keys, and the entries that are
		/// changed must not be null. The array passed in is modified and then returned.
		/// </summary>
		internal string[] MapKeyValues(string[] keys, string[] values, long idLayer)
		{
			if ((keys == null) || (values == null))
            {
                return values;
            }
			DataTable table = GetTableStructure(idLayer);

			for (int i = 0; i <  keys.Length; i++)
			{
				if (table.Columns.Contains(keys[i]))
				{
					if (table.Columns[keys[i]].DataType.ToString() == "System.String")
					{
						// Quito las comillas se donde esten
						if (values[i].StartsWith("'"))
						{
							// Example: 'ab'c' loses its outer quotes to give ab'c, then gets its
							// quotes doubled to ab''c, then is wrapped as 'ab''c'. Input that
							// already reads ab''c comes out the same way.
							values[i] = values[i].Remove(0, 1);
						}
						if (values[i].EndsWith("'"))
						{
							values[i] = values[i].Remove(values[i].Length - 1, 1);
						}
						// Ahora proceso las comillas simples que tenga dentro
						// Poniendo la secuencia de escape docs-oracle_db_10g/text.102/b14218/sqlaaa.htm
						// Quotes that an earlier pass already doubled go back to one first
						values[i] = values[i].Replace("''", "'").Replace("'", "''");
						// Le pongo comillas simples al principio y al final que son las que me va a pedir para 
						// construir el string entre comillas
						values[i] = "'" + values[i] + "'";
					}
				}
			}
			return values;

		}

		/// <summary>
		/// Puts columns into the SELECT text exactly as given, with no row cap, so RecordCount is
		/// always 0. The key/value pairs form the condition, with a date filter for temporal
		/// layers, and WHERE appears only when that condition is not empty.
		/// </summary>
		public virtual string ConstruyeSqlDataBySelect(out int RecordCount, long layerAlias, string[] keys, 
					string[] values, object date, string tipoCon, string subTipoCon, string columns)
		{
			string sql = "SELECT ";
			String tipocon = GetTypeUbication();
			string where = "";

			RecordCount = 0;
			sql = "SELECT " + columns + " ";
			sql += " FROM ";
			sql += (string)GetAttributeLayer(layerAlias, "Layer", layerAlias, "TableName");

			if (IsTemporal(layerAlias))
			{
				where += _UtilBD.BuildColumnClause(keys, values, date, tipoCon, subTipoCon, null);
			}
			else
			{
				where += _UtilBD.BuildColumnClause(keys, values, null, tipoCon, subTipoCon, null);
			}
			if (where.Trim() != "")
			{
				sql = sql + " WHERE " + where;
			}
			return sql;
		}

		/// <summary>
		/// Reads two fixed columns from the layer's table, filtered by the keys and values in
		/// provMun as rendered by BuildKeyValueListWithCount, plus the date only for temporal
		/// layers.
		/// </summary>
		public virtual String ConstruyeSqlDataCache(long ilayer, SortedList provMun, 
			object date, string tipoCon, string subTipoCon)
		{
			string sql = "SELECT " + ProxyServerXML._UtilDocument.__ne0b22b1005b761909d524140 + 
				"," + ProxyServerXML._UtilDocument.__n88d860415d6581fb96dbfc45 + " ";
			sql += " FROM ";
			sql += (string)GetAttributeLayer(ilayer, "Layer", ilayer, "TableName");
			sql = sql + " WHERE ";
			if (IsTemporal(ilayer))
			{
				sql += _UtilBD.BuildKeyValueListWithCount(provMun, date, tipoCon, subTipoCon, false);
			}
			else
			{
				sql += _UtilBD.BuildKeyValueListWithCount(provMun, null, tipoCon, subTipoCon, false);
			}
			return sql;
		}

		/// <summary>
		/// Reads every column that GetTableStructure reports for the layer, for the given oids, and
		/// for temporal layers only the rows valid at date.
		/// </summary>
		public virtual String ConstruyeSqlDataByOid(long iLayer, long[] oids, object date, string tipoCon, string subtipoCon)
		{
			String columns = DevuelveColumnas(iLayer);
			string sql = "SELECT " + columns + " ";
			sql += " FROM ";
			sql += (string)GetAttributeLayer(iLayer, "Layer", iLayer, "TableName");
			sql = sql + " WHERE ";

			if (IsTemporal(iLayer))
			{
				sql += _UtilBD.BuildKeyClause(oids, date, tipoCon, subtipoCon);
			}
			else
			{
				sql += _UtilBD.BuildKeyClause(oids, null, tipoCon, subtipoCon);
			}
			return sql;
		}

		public virtual String ConstruyeSqlDataByPk(long iLayer, long[] oids)
		{
			String sColumns = DevuelveColumnas(iLayer);
			string sql = "SELECT " + sColumns + " ";
			sql += " FROM ";
			sql += (string)GetAttributeLayer(iLayer, "Layer", iLayer, "TableName");
			sql = sql + " WHERE ";
			// Uses no date and empty connection types. Each lowercase "oid" in the clause returned
			// by BuildKeyClause becomes "id", so the same oid list is matched against the id
			// column instead.
			sql += _UtilBD.BuildKeyClause(oids, null, "", "").Replace("oid", "id");
			return sql;
		}

		/// <summary>
		/// Reads two fixed columns of the layer's table inside the version and oid window described
		/// by BuildPagingClause.
		/// </summary>
		public virtual String ConstruyeSqlChangesByOidRange(long iLayer, int versionInicial, int versionFinal, 
			long oid, int longitud)
		{
			string sql = "SELECT " + ProxyServerXML._UtilDocument.__ne0b22b1005b761909d524140 + 
				"," + ProxyServerXML._UtilDocument.__n88d860415d6581fb96dbfc45 + " ";
			sql += " FROM ";
			sql += (string)GetAttributeLayer(iLayer, "Layer", iLayer, "TableName");
			sql = sql + " WHERE " + _UtilBD.BuildPagingClause(versionInicial, versionFinal, oid, longitud);
			return sql;
		}

		public virtual String ConstruyeSqlChangesByOidRangeDMOD(long iLayer, int verIni, int verFin,
			long oid, int longitud)
		{
			// The idDmod attribute is unboxed directly with an (int) cast, so it must be stored as
			// an int, or an InvalidCastException is thrown.
			int capaDmod = (int)GetAttributeLayer(iLayer, "Layer", iLayer, "idDmod");
			string condicion = "";
			// Primero construyo la cadena para comprobar que las versiones Inicial y Final estan en el DMOD
			condicion = BuildLimitFilter(verIni, verFin);
			// Returns the modification versions of state-1 transactions that belong to any job
			// which has a transaction in [verIni, verFin] passing BuildLimitFilter. It keeps only
			// inventory ids between oid and oid + longitud, both ends inclusive: oid 1000 with
			// longitud 500 covers 1000 to 1500. The layer id is emitted as a constant ID_CAPA
			// column.
			string sql = "SELECT " + iLayer.ToString() 
				+ " as ID_CAPA,VERSION_MODIFICACION " +
				" from DMOD_TRANSACCIONES where ESTADO = 1 and ID_TRABAJO in (Select id_trabajo from " +
				" DMOD_TRANSACCIONES where " + condicion + " and VERSION_MODIFICACION between " + verIni + " and " +
				verFin + ")" + " and ID_INVENTARIO " +
			"between " + oid + " and " + Convert.ToInt64(oid + longitud);
			sql += " AND ID_CAPA=" + capaDmod;
			return sql;
		}



		/// <summary>
		/// Passes -1, which makes the worker reset column values instead of adding the default
		/// column.
		/// </summary>
		public virtual void RecorreCursor(DataSet ds, IDbConnection db, DataCallBack dcb, 
			Object parameters, long idLayer, string sSql)
		{
			RecorreCursor(ds, db, dcb, parameters, idLayer, sSql, -1);
		}

		/// <summary>
		/// Runs sSql on a command from CreateCommand and hands each row to dcb together with
		/// parameters. The table is named after idLayer, which is the name BorraTabla looks up
		/// later. When the query returns no rows, nothing is added to ds.
		/// </summary>
		public virtual void RecorreCursor(DataSet ds, IDbConnection db, DataCallBack dcb, 
			Object parameters, long idLayer, string sSql, int permisoEscritura)
		{
			IDataReader myReader = null;
			IDbCommand myCommand = CreateCommand();
			myCommand.CommandText = sSql;
			DataTable table = new DataTable(idLayer.ToString());
			DataRow row = null;
			try
			{
				myReader = myCommand.ExecuteReader();
				bool bMore = myReader.Read();
				if (bMore)
				{
					// Implementado para que no cree campos del tipo BIG_INTEGER, usa el long nativo de .Net
					// Solucion de: http://www.mail-archive.com/mono-bugs@lists.ximian.com/msg16013.html
					int iBucle = 0;
					// The schema is built from the first row's reader metadata, one column per
					// field. The two generated column names get their type from a fixed type name
					// instead of the reader's field type.
					while (iBucle < myReader.FieldCount)
					{
						if (myReader.GetName(iBucle).ToUpper() == ProxyServerXML._UtilDocument.__na50554c11c02a3b0f6684d35 ||
							myReader.GetName(iBucle).ToUpper() == ProxyServerXML._UtilDocument.__nccb16efbdc8e2157a8b6ac63)
						{
							// Estos campos son campos generados en la construccion de la 
							// capa versionada, asi que meto literalmente el tipo int.
							table.Columns.Add(myReader.GetName(iBucle), 
								System.Type.GetType(ProxyServerXML._UtilDocument.__n546f06d16cfd941630642d8e));
						}
						else
						{
							DataColumn oidColumn = table.Columns.Add(myReader.GetName(iBucle), myReader.GetFieldType(iBucle));
						}
						iBucle = iBucle + 1;
					}
					object[] datos = new object[myReader.FieldCount];
					if (permisoEscritura == -1)
					{
						UtilidadesBD.ResetColumnValues(table);
					}
					else
					{
						UtilidadesBD.AddDefaultColumn(table, permisoEscritura);
					}
					
					do
					{
						// Creo la nueva fila en la tabla especificando los datos
						table.Rows.Clear();
						int rec = myReader.GetValues(datos);
						row = table.Rows.Add(datos);
						dcb(parameters, row);
						bMore = myReader.Read();
					}
					while (bMore);
					// After the loop the table still holds the last row read. Adding it throws if
					// ds already has a table with this name.
					ds.Tables.Add(table);
				}
			}
			catch (System.Threading.ThreadAbortException tex)
			{
				// The abort is logged before the shared failure handling and rethrow.
				DataDispatcher.ErrorLogin(tex);
				// Ver lo del rollback
                HandleReaderFailure();
                throw tex;
			}
			catch (Exception ex)
			{
                // Ver lo del rollback
                HandleReaderFailure();
                throw ex;
			}
			finally
			{
				// Cleanup errors are swallowed, so an exception already propagating from the try
				// block is not replaced by one from Close or Dispose.
				try
				{
					if (myReader != null)
					{
						myReader.Close();
					}
					if (myCommand != null)
					{
						myCommand.Dispose();
					}
				}
				catch
				{
				}
			}
		}


		/// <summary>
		/// Empties the layer's table in ds when its row count exceeds the limit for its geometry
		/// kind. A limit of 0 means no limit. The table is cleared, not trimmed: with
		/// numMaximoOtros 1000 and 1200 rows, all 1200 rows go. A missing table is ignored.
		/// </summary>
		public virtual void BorraTabla(DataSet ds, long iLayer)
		{
			if (ds.Tables[iLayer.ToString()] != null)
			{
				if (GetAttributeLayer(iLayer, "Layer", iLayer, "GeometryType").ToString() == "Punto")
				{
					if (ds.Tables[iLayer.ToString()].Rows.Count > numMaximoPuntuales 
						&& numMaximoPuntuales != 0)
					{       
							ds.Tables[iLayer.ToString()].Rows.Clear();
					}
				}
				else
				{
					if (ds.Tables[iLayer.ToString()].Rows.Count > numMaximoOtros)
					{
						if (numMaximoOtros != 0)
						{
							ds.Tables[iLayer.ToString()].Rows.Clear();
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false whenever Upload is set and includeDeleted is not. Otherwise it applies the
		/// same layer-type test as IsTemporal.
		/// </summary>
		private bool IsLayerVisible(long idLayer)
		{
			if (Upload && !includeDeleted)
			{
				return false;
			}
			string sTipo = GetAttributeLayer(idLayer, ProxyServerXML._UtilDocument.__n8b4bc0eee05298e58c558bd6, idLayer, 
				ProxyServerXML._UtilDocument.__n2d5cc046c97ec7e5d779e7c8).ToString();
			if (sTipo == ProxyServerXML._UtilDocument.__n94e416082fd014cf43867ece || 
				sTipo.ToUpper() == ProxyServerXML._UtilDocument.__n357575b0baa53f5f204ec9c1)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A layer counts as temporal unless its type attribute equals the first constant exactly
		/// or, once upper-cased, equals the second. Any other type value, including an unexpected
		/// one, gives true.
		/// </summary>
		protected bool IsTemporal(long layerAlias)
		{
			string sTipo = GetAttributeLayer(layerAlias, ProxyServerXML._UtilDocument.__n8b4bc0eee05298e58c558bd6, 
				layerAlias, ProxyServerXML._UtilDocument.__n2d5cc046c97ec7e5d779e7c8).ToString();
			if (sTipo == ProxyServerXML._UtilDocument.__n94e416082fd014cf43867ece || 
				sTipo.ToUpper() == ProxyServerXML._UtilDocument.__n357575b0baa53f5f204ec9c1)
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// Returns false when the catalog has no entry, signalled by -1. Otherwise it reads that
        /// layer's changes as of now and reports whether any row came back. It relies on
        /// GetChangesDataSet returning a table named after the layer id.
        /// </summary>
        public override bool IsReadyToDistribute()
		{
			long idLayer = GetCatalogEntryId(ProxyServerXML._UtilDocument.__n2aa3042336026d21b03f821d);
            if (idLayer == -1)
			{
				return false;
			}
			DataSet ds;
			ds = this.GetChangesDataSet(new long[] { idLayer }, null, null, System.DateTime.Now, null, 
				null, 0);
            return ds.Tables[idLayer.ToString()].Rows.Count > 0;
		}

        private void ClearState()
        {
        }

        /// <summary>
        /// Ajusta y pide los numeros en la base de datos para cada capa modificada incluida en el dmod actual
        /// </summary>
        private void CountPendingRows(ArrayList tables)
		{
			int c,e,iActualizaciones = 0;
			DataTable t;
			string sNombreCapa = "";
			long i = -1;
			long n = -1;
			// tableCounts is replaced on every call, so numbers reserved by an earlier call are no
			// longer available to NextRowNumber.
			tableCounts = new Hashtable();
			for (c = 0; c < tables.Count; c++)
			{
				iActualizaciones = 0;
				t = (DataTable)tables[c];
				// Each table's name must be a layer id in numeric text, or long.Parse throws.
				i = long.Parse(t.TableName);
				for (e = 0; e < t.Rows.Count; e++)
				{
					if (t.Rows[e].RowState == DataRowState.Added 
						|| t.Rows[e].RowState == DataRowState.Modified)
					{
						// Example: 3 added rows and 2 modified rows give 5, or 7 when
						// countModified is set. Deleted and unchanged rows are not counted.
						iActualizaciones ++;
					}
					// Las filas modificadas cuentan una segunda vez cuando asi se indica
					if (countModified && t.Rows[e].RowState == DataRowState.Modified)
					{
						iActualizaciones ++;
					}
				}
				if (iActualizaciones >= 0)
				{
					sNombreCapa = GetAttributeLayer(i, ProxyServerXML._UtilDocument.__n8b4bc0eee05298e58c558bd6, i, 
						"TableName").ToString().ToUpper();
					// GetRelationId reserves iActualizaciones numbers from the sequence named
					// "VERSION" plus the upper-cased table name. The value it returns is stored as
					// the first number to hand out.
					n = long.Parse(GetRelationId(iActualizaciones, "VERSION" + sNombreCapa, -1).ToString());
					// Las dos claves, con exactamente el mismo valor se dejan porque el codigo antiguo
					// usaba la tabla de capa y el nuevo usa el id_operacion
					tableCounts.Add(sNombreCapa, n);
					// Both keys start at the same value and advance independently. Hashtable.Add
					// throws ArgumentException on a duplicate key, so two tables that resolve to
					// the same table name make this method fail.
					tableCounts.Add(sNombreCapa + ProxyServerXML._UtilDocument.__n4309f3b0c8f5b928b491c8a0, n);
				}
			}
		}
		/// <summary>
		/// Nuevo codigo de obtencion de versiones, pide un numero por interaccion y no masivamente antes haber creado
		/// el hashmap con todos los numeros pedidos antes.
		/// </summary>
		private long NextRowNumber(string tableName)
		{
			// Lookup is case-insensitive only because both here and in CountPendingRows the name
			// is upper-cased. If the stored value is 500, this returns 500 and leaves 501 for the
			// next call under the same key.
			tableName = tableName.ToUpper();
			long res;
			if (tableCounts.ContainsKey(tableName))
			{
				res = long.Parse(tableCounts[tableName].ToString());
				tableCounts[tableName] = res + 1;
			}
			else
			{
				throw new Exception(string.Format(Translator.T("No se puede determinar la version para capa {0}"), tableName));
			}
			return res;
		}
		// TRANSACCIONES
		/// <summary>
		/// Abre una transaccion en la conexion, abriendola antes si es necesario
		/// </summary>
		public override void OpenTransaction()
		{
			int iReg;
			// Compruebo que la conexion esta abierta
			if (Connection.State != ConnectionState.Open)
			{
				// A connection in any state other than Open, broken included, goes through Open
				// before the transaction starts.
				Connection.Open();
			}
			// The transaction is started with SQL text on the connection, not through an
			// IDbTransaction object. The hayTransaccion flag is what lets CommitTransaction and
			// RollbackTransaction know there is work to end.
			iReg = ExecuteSql("Begin transaction");
			hayTransaccion = true;
		}

		public override void CommitTransaction()
		{
			int iReg;
			// Without an open transaction the commit does nothing. The flag is cleared only after
			// COMMIT succeeds, so a failed commit can still be rolled back.
			if (hayTransaccion)
			{
				iReg = ExecuteSql("COMMIT");
				hayTransaccion = false;
			}
		}
        
		public override void RollbackTransaction()
		{
			if (hayTransaccion)
			{
				// Errors from ROLLBACK are swallowed, and the flag is cleared whether or not it
				// succeeded, so a second call does nothing.
				try
				{
					int iReg;
					iReg = ExecuteSql("ROLLBACK");
				}
				catch
				{
				}
				finally
				{
					hayTransaccion = false;
				}
			}
		}
		// FIN TRANSACCIONES
		/// <summary>
		/// Indica si la capa figura en la tabla correspondiente del catalogo
		/// </summary>
		private bool LayerExists(long idLayer)
		{
			DataSet ds = GetCatalog();
			// Looks up the layer id in a catalog table and returns true when at least one row
			// matches.
			DataRow[] rs = ds.Tables[ProxyServerXML._UtilDocument.__nfc534a1e09fa61f1a7da21ab].Select(ProxyServerXML._UtilDocument.__nf9c03fcaf0a83d033d39b5fb + idLayer.ToString());
			if ((rs == null) || (rs.Length == 0))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Indica si la tabla es hija en alguna relacion de su DataSet
		/// </summary>
		private bool HasChildRelation(DataTable table)
		{
			// A table that has no DataSet, or whose DataSet has no relations, cannot be a child
			// table.
			if (table.DataSet == null)
			{
				return false;
			}
			if (table.DataSet.Relations.Count == 0)
			{
				return false;
			}
			foreach (DataRelation rel in table.DataSet.Relations)
			{
				if (rel.ChildTable == table)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Se devuelve el usuario que esta accediendo a los datos. El usuario se devuelve en funcion si es un executable o un servicio web. Si 
		/// es un ejecutable se devuelve el usuario de acceso a datos
		/// </summary>
		/// <returns></returns>
		internal string CurrentUserName()
		{
			String s = "";
			if (DataDispatcher.ApplicationHost == "Executable")
			{
				string[] usuarioDominio = null;
				// For an executable host the user comes from the thread principal: DOMAIN\jdoe
				// gives jdoe, and a bare jdoe gives jdoe.
				usuarioDominio = Thread.CurrentPrincipal.Identity.Name.Split("\\".ToCharArray());
				// An empty principal name splits to a single empty entry, and then the Windows
				// account of the process is used instead.
				if (usuarioDominio[0].Trim() == "")
				{
					System.Security.Principal.WindowsIdentity user = 
						System.Security.Principal.WindowsIdentity.GetCurrent();
					usuarioDominio = user.Name.Split("\\".ToCharArray());
				}
				if (usuarioDominio.Length== 1)
				{
					s = usuarioDominio[0];
				}
				else
				{
					s = usuarioDominio[1];
				}
			}
			else
			{
				// On any other host the value comes from GetCodelistKey.
				s = GetCodelistKey();
			}
			return s;
		}

        private void ValidateDefaultQuery()
		{
			// Counts every row of V_DMOD_ERROR, with no layer filter.
			string s = "select count(1) from V_DMOD_ERROR";
			ValidateQuery(s);
		}
		private void ValidateLayers(long[] layers)
		{
			// An empty or null list skips the check entirely instead of querying.
			if (layers==null || layers.Length==0)
			{
				return;
			}
			// Layers {3, 7} give SELECT count(*) from V_DMOD_ERROR where ID_CAPA in(3,7).
			StringBuilder sb = new StringBuilder("SELECT count(*) from V_DMOD_ERROR where ID_CAPA in(");
			for(int i=0;i<layers.Length;i++)
			{
				if (i>0)
				{
					sb.Append(",");
				}
				sb.Append(layers[i]);
			}
			sb.Append(")");
			ValidateQuery(sb.ToString());
		}
		private void ValidateTables(ArrayList tables)
		{
			if (tables==null || tables.Count==0)
			{
				return;
			}
			StringBuilder sb = new StringBuilder("SELECT count(*) from V_DMOD_ERROR where ID_CAPA in(");
			for(int i=0;i<tables.Count;i++)
			{
				if (i>0)
				{
					sb.Append(",");
				}
				// The table names go into the IN list as they stand, which is why they must be
				// layer ids.
				sb.Append(((DataTable)tables[i]).TableName);
			}
			sb.Append(")");
			ValidateQuery(sb.ToString());
		}
		private void ValidateQuery(String sSql)
		{
			DataTable nt = new DataTable();
			IDataAdapter adapt = CreateAdapter(sSql);
			FillTable(adapt, nt);
			// The first cell of the result is taken as the count. Any value above zero aborts the
			// calling operation with an exception.
			if (Convert.ToInt32(nt.Rows[0][0]) > 0)
			{
				throw new Exception(Translator.T("Se han detectado errores en el diario de modificaciones. Debe revisarlos en la tabla DMOD_ERROR"));
			}
		}
        #region ICacheManager Members

        /// <summary>
        /// Checks the layers for logged errors, resolves the codelist feature's province value and
        /// optional municipality value, and requires every other layer to have a relation with the
        /// codelist. Then, for each layer, it runs a statement built from the layer's table name
        /// and those descriptor conditions, and records one operation row under a single operation
        /// id. layers must not be null: ValidateLayers accepts null, but layers.Length is read
        /// further down.
        /// </summary>
        public override void MasiveDeleteByGeographicCodelist(long[] layers, long idGeographicCodelist, 
			long oidGeographicCodelist)
        {
			// Primero comprobamos si las capas estan dmodificadas
			ValidateLayers(layers);

			DataSet ds = GetCatalog(); 
			int i = 0;
			
			String sProvCod = "";
			String sMuniCod = "";
			String sProvDescriptor = "";
			String sMuniDescriptor = "";
			String sProvValor = "";
			String sMuniValor = "";
			DataRow[] rs = null;
			String sSql = "";

			// The same province and municipality resolution as in GetDmodStatistic, but here the
			// key row is read from a different catalog table.
			rs = ds.Tables[ProxyServerXML._UtilDocument.__nff51bf6e6c73a6648fb5abfc].Select(ProxyServerXML._UtilDocument.__n93c26030ab0e626a7f425f25 + idGeographicCodelist.ToString());
			if ((rs == null) || (rs.Length == 0))
			{
				throw new Exception(string.Format(Translator.T("No se ha encontrado llave tabla CODEPOLYS para CODELIST {0}"), idGeographicCodelist.ToString()));
			}
			sProvCod = rs[0][ProxyServerXML._UtilDocument.__n5aecb9d0e380d1140dc58efe].ToString();
			if (rs[0][ProxyServerXML._UtilDocument.__n3080c812a09ee5c5dd35908c] != System.DBNull.Value)
			{
				sMuniCod = rs[0][ProxyServerXML._UtilDocument.__n3080c812a09ee5c5dd35908c].ToString();
			}
			// Obtengo como se llama la columna nombre en codpoly
			rs = ds.Tables[_UtilBD.bcc].Select(ProxyServerXML._UtilDocument.__n9270fc84fb244313e12313f8 + sProvCod);
			if ((rs == null) || (rs.Length == 0))
			{
				throw new Exception(string.Format(Translator.T("No se han encontrado la tabla del codelist {1} con la llave primaria {0}"), sProvCod, idGeographicCodelist));
			}
			sProvDescriptor = rs[0][ProxyServerXML._UtilDocument.__nd8344dbbb84fc7e9adf02e9e].ToString();
			if (sMuniCod != "")
			{
				rs = ds.Tables[_UtilBD.bcc].Select(ProxyServerXML._UtilDocument.__n9270fc84fb244313e12313f8 + sMuniCod);
				if ((rs == null) || (rs.Length == 0))
				{
					throw new Exception(string.Format(Translator.T("No se han encontrado la tabla del codelist {1} con la llave primaria {0}"), sMuniCod, idGeographicCodelist));
				}
				sMuniDescriptor = rs[0][ProxyServerXML._UtilDocument.__nd8344dbbb84fc7e9adf02e9e].ToString();
			}
			// Construir consulta y ejecutarla de obtencion de los valores reales de provincia y municipio
			DataSet geoDs = this.GetDataSetByLayers(new long[] { idGeographicCodelist }, 
				new long[] { oidGeographicCodelist }, System.DateTime.Now);
			if ((geoDs == null) || (geoDs.Tables.Count == 0) || (geoDs.Tables[0].Rows.Count == 0))
			{
				throw new Exception(string.Format(Translator.T("No se ha encontrado oids idGeographicCodelist {0} idGeographicCodelist {1}"), 
					oidGeographicCodelist, idGeographicCodelist));
			}
			DataTable geoTable = geoDs.Tables[0];
			sProvValor = geoTable.Rows[0][sProvDescriptor].ToString();
			if (sMuniCod != "")
			{
				sMuniValor = geoTable.Rows[0][sMuniDescriptor].ToString();
			}

			// 1- comprobamos que todas las capas a borrar tienen la codelist
			for (i=0; i< layers.Length; i++)
			{
				// The codelist layer itself needs no relation with the codelist, so it is skipped.
				// Every other layer must have a matching row in _UtilBD.bde before any statement
				// runs.
				if (layers[i] != idGeographicCodelist)
				{
					rs = ds.Tables[_UtilBD.bde].Select(ProxyServerXML._UtilDocument.__n8f49191a14579e221aba0b3f + 
						idGeographicCodelist + ProxyServerXML._UtilDocument.__nf307c8528e28ea89da00fd38 + 
						layers[i].ToString());
					if ((rs == null) || (rs.Length == 0))
					{
						throw new Exception(string.Format(Translator.T("Capa {0} no tiene una relacion con la codelist"), 
							layers[i]));
					}
				}
			}
			string sNombreCapaOracle = "";
			DataSet operacion;
			DataTable tablaOperacion;
			IDbCommand comando;
			short tipoCapa = 0;
			long idOperacion;
			comando = CreateCommand();
			// 1- CREAMOS LA OPERACION
			tipoCapa = 0;
			// One id is reserved for the whole call, so all the rows added below share the same
			// operation.
			idOperacion = GetRelationId(1, "ID_OPERACION", -1);

            operacion = new DataSet();
            CreateSchema(operacion);
			// Recorremos las capas, obtenemos las tablas temporales y hacemos los borrados
			for (i=0; i< layers.Length; i++)
			{
				// A layer missing from the catalog throws here, after the statements for the
				// earlier layers have already run.
				rs = ds.Tables[ProxyServerXML._UtilDocument.__ncbb3d9257fc698dff1901cfa].Select(ProxyServerXML._UtilDocument.__n451736364aa789bb8cb49f63 + layers[i].ToString());
				if ((rs == null) || (rs.Length == 0))
				{
					throw new Exception(string.Format(Translator.T("Capa {0} no encontrada"), layers[i]));
				}
				sNombreCapaOracle = rs[0]["TableName"].ToString();
				tipoCapa = short.Parse(rs[0][ProxyServerXML._UtilDocument.__nc8b15f9e3913a66ba29ab3c8].ToString());
				// The municipality condition comes first, only when a municipality code exists,
				// and the province condition always ends the statement.
				sSql = ProxyServerXML._UtilDocument.__n17b9271d7c55e8c3ff76e27f + sNombreCapaOracle + ProxyServerXML._UtilDocument.__n521fafefed94a6a9e4e4c745;
				if (sMuniCod != "")
				{
					sSql += sMuniDescriptor + ProxyServerXML._UtilDocument.__nd709fd686b008b5448404081 + sMuniValor + ProxyServerXML._UtilDocument.__n79c8ea4c5bf0da197ee38355;
				}
				sSql = sSql + sProvDescriptor + ProxyServerXML._UtilDocument.__nd709fd686b008b5448404081 + sProvValor;
				comando.CommandText = sSql;
				int r = comando.ExecuteNonQuery();

				// Obtenemos el tipo de capa
				tipoCapa = short.Parse(GetAttributeLayer(layers[i], ProxyServerXML._UtilDocument.__n8b4bc0eee05298e58c558bd6, layers[i], 
					ProxyServerXML._UtilDocument.__nc8b15f9e3913a66ba29ab3c8).ToString());
  
                DataRow row = operacion.Tables[ProxyServerXML._UtilDocument.__n7d03af5d98692c45e44a84dd].NewRow();
                row[ProxyServerXML._UtilDocument.__n459b4e4c9dcd22cede4602c3] = idOperacion;
                row[ProxyServerXML._UtilDocument.__n3d9826b8d61ac5b70f99ec00] = ProxyServerXML._UtilDocument.__ne607f05cf57d64ee23be7aa2;
                row[ProxyServerXML._UtilDocument.__n0d92cb18364bb7e50f2e7f6e] = tipoCapa;
                row[ProxyServerXML._UtilDocument.__nd4e7de0add894b2af325d4c9] = -1;
                if (sMuniValor != "")
                {
                    // The feature values must be integer text, or int.Parse throws. An empty value
                    // is stored as 0.
                    row[ProxyServerXML._UtilDocument.__nafb81db3063cb019132e0d14] = int.Parse(sMuniValor);
                }
                else
                {
                    row[ProxyServerXML._UtilDocument.__nafb81db3063cb019132e0d14] = 0;
                }
                if (sProvValor != "")
                {
                    row[ProxyServerXML._UtilDocument.__nefdbb692a9fdbbfda335408d] = int.Parse(sProvValor);
                }
                else
                {
                    row[ProxyServerXML._UtilDocument.__nefdbb692a9fdbbfda335408d] = 0;
                }
                row[ProxyServerXML._UtilDocument.__n42bb609ae56d5f1e9a6e10c3] = DBNull.Value;
                row[ProxyServerXML._UtilDocument.__n86320feead03cbf42e6846fd] = (int)TipoUsuario.SERVER;
                row[ProxyServerXML._UtilDocument.__n72fb3deb64026d9f405ef1c2] = CurrentUserName();
                row[ProxyServerXML._UtilDocument.__nd6a5180d91238fbc9e7c30e9] = System.DateTime.Now;
                row[ProxyServerXML._UtilDocument.__nb16e1e115e3464a69a54fe29] = -1;
                operacion.Tables[ProxyServerXML._UtilDocument.__n7d03af5d98692c45e44a84dd].Rows.Add(row);
			}
            // One row is added per layer, so rec equals layers.Length.
            int rec = operacion.Tables[ProxyServerXML._UtilDocument.__n7d03af5d98692c45e44a84dd].Rows.Count;
			// Guardamos el DMOD de Operacion
            dnIxManager.UpdateDMod(operacion);
			// The operation rows are saved only after UpdateDMod has processed the dataset.
			bool soloServer = this.SaveTable(operacion.Tables[ProxyServerXML._UtilDocument.__n7d03af5d98692c45e44a84dd], 
				ProxyServerXML._UtilDocument.__n7d03af5d98692c45e44a84dd, 0, 
				ProxyServerXML._UtilDocument.__n2624c7a9c9f4c4053430ec90, true);
			// Si se han registrado operaciones se inserta el registro de la operacion
            if (rec > 0)
            {
				// The operation record is written only when at least one layer was processed.
				InsertLayerRecord(idOperacion);
            }
        }

		/// <summary>
		/// Forwards with the default DateTime value (DateTime.MinValue) as the date.
		/// </summary>
		public override string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory)
		{
			return DeleteByAttributes(idLayer, keys, values, dropHistory, new DateTime());
		}
		#endregion

	}


	#endregion
}
