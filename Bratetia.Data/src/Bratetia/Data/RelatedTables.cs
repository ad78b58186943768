using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections;
using Oracle.DataAccess.Client;

namespace Bratetia.Data
{
	// Utilidades para calcular las relaciones entre capas a partir del catálogo de datos.
	// Puede trabajar conectándose a la base de datos o a través de un dispatcher de datos.
	public class RelationUtils {

		/// <summary>
		/// All members are static, so no instance is needed.
		/// </summary>
		public RelationUtils() {
		}

        /// <summary>
        /// Obtiene la lista de relaciones de la Layer a la Codelist de las capas indicadas. Funciona en las tres situaciones:
        /// * Codelist y Layer iguales
        /// * Codelist y Layer pertenecen a tablas heredadas 
        /// * Codelist y Layer pertenecen a tablas no relacionadas
        /// </summary>
        /// <param name="data">Conexión a base de datos</param>
        /// <param name="CodelistLayer">id de la capa en la que está la Codelist</param>
		/// <param name="Layer">id de la capa</param>
		/// <param name="codeoid">Array con los codeoid requeridos para localizar las relaciones entre capas</param>
		/// <param name="keys">array de claves</param>
		/// <param name="values">array de valores</param>
        public static void GetRelationBetweenLayers(object data, long CodelistLayer, long Layer, long[] codeoid, out string[] keys, out object[] values) {
			DataSet Catalog=LoadCatalog(data);
			GetRelationBetweenLayers(data, Catalog, CodelistLayer, Layer, codeoid, out keys,out values);
		}
		/// <summary>
		/// Calcula la relación de las filas de una tabla de una capa con las filas de una tabla de otra capa
		/// </summary>
		/// <param name="data">Conexión a base de datos</param>
        /// <param name="Catalog">Catálogo de datos</param>
        /// <param name="CodelistLayer">id de la capa en la que está la Codelist</param>
        /// <param name="Layer">id de la capa</param>
        /// <param name="codeoid">Array con los codeoid requeridos para localizar las relaciones entre capas</param>
        /// <param name="keys">array de claves</param>
        /// <param name="values">array de valores</param>
        public static void GetRelationBetweenLayers(object data, DataSet Catalog, long CodelistLayer, long Layer, long[] codeoid, out string[] keys, out object[] values) {
			DataTable dtCodeRecs;
			string auxLayerName="";
			string auxCodelist="";

			string idCodeListCampo="";
			string idCapaCampo="";

			keys=null;
			values=null;
			if (CodelistLayer == Layer) {
				//  Ambas capas son iguales
				idCodeListCampo="CODEOID";
				string[] x={idCodeListCampo};keys=x;
				values=new object[1];
				List<long> l=new List<long>();
				l.Add(CodelistLayer);
				dtCodeRecs=GetCodeRecs(Catalog, data, codeoid, l);
			} else {
				//  Las capas son diferentes, hay que relacionar
				List<long> listaLayer=new List<long>();
				// listaLayer receives CodelistLayer first and then each father in order, up to and
				// including the layer that relates to Layer. GetCodeRecs walks the records along
				// this same path.
				long layerCodelist=GetLayerUp(Catalog, CodelistLayer, Layer, ref listaLayer);
				// No ancestor relates to Layer. The caller gets null keys and null values.
				if (layerCodelist == -1) {
					//  algo ha ido mal 
					return ;
				}
				if (layerCodelist==Layer)
				{
					// la capa codelist esta en una tabla heredada de la layer
					idCodeListCampo="CODEOID";
					string[] y={idCodeListCampo};keys=y;
					values=new object[1];
					dtCodeRecs=GetCodeRecs(Catalog, data, codeoid, listaLayer);
				} else {
					//  nombres de los campos de relación
					List<string> layerKeys=GetFieldRelation(Catalog, layerCodelist, Layer);
					List<string> nombreCampoKeys=GetNombreCampoRelation(Catalog, layerCodelist, Layer);
					//  extraer la información de la tabla
					dtCodeRecs=GetCodeRecs(Catalog, data, codeoid, listaLayer);
					//  rellenar el array de nombres de campos con el nombre de los campos
					if (layerKeys.Count == 0) {
						// capas no están relacionadas
						idCodeListCampo=GetCodelistKey(Catalog, layerCodelist);
						// The names in nombreCampoKeys are upper-cased, so the key must be
						// upper-cased to match. The key itself keeps its original case.
						if (nombreCampoKeys.Contains(idCodeListCampo.ToUpper())) {
							auxCodelist=idCodeListCampo;
						} else {
							// If the codelist key is not among the relation fields, the first
							// relation field is used. An empty list would throw here.
							auxCodelist=nombreCampoKeys[0];
						}
						string[] x={auxCodelist};keys=x;
						values=new object[1];
					} else {
						idCodeListCampo=GetCodelistKey(Catalog, layerCodelist);
						idCapaCampo=GetParentKey(Catalog, layerCodelist);
						if (nombreCampoKeys.Contains(idCodeListCampo.ToUpper())) {
							auxCodelist=idCodeListCampo;
						} else {
							auxCodelist=nombreCampoKeys[0];
						}
						if (layerKeys.Contains(idCapaCampo.ToUpper())) {
							auxLayerName=idCapaCampo;
						} else {
							// If the parent key is not among the relation fields, the first upper
							// field is used.
							auxLayerName=layerKeys[0];
							if (idCapaCampo == "") {
								idCapaCampo=auxLayerName;
							}
						}

						// The layer field comes first so that it lines up with values[0], which
						// holds the idCapaCampo column.
						string[] y={auxLayerName, auxCodelist};keys=y;
						values=new object[2];
					}
				}

			}
			ArrayList arUpLayerRecs=new ArrayList();
			ArrayList arCodeListRecs=new ArrayList();
			// keys[i] pairs with values[i], and each values entry is an ArrayList of strings with
			// one item per record in dtCodeRecs. A length of 2 means both idCapaCampo and
			// idCodeListCampo were set above.
			foreach (DataRow drCodeRecs in dtCodeRecs.Rows) {
				if (values.Length==2) {
					int tmp=arUpLayerRecs.Add(drCodeRecs[idCapaCampo].ToString());
					int tmp2=arCodeListRecs.Add(drCodeRecs[idCodeListCampo].ToString());
				} else {
					int tmp=arUpLayerRecs.Add(drCodeRecs[idCodeListCampo].ToString());
				}
			}
			values[0]=arUpLayerRecs;
			if (values.Length==2) {
				values[1]=arCodeListRecs;
			}
		}
		/// <summary>
        /// Obtiene la lista de relaciones de la Layer a la Codelist de las capas indicadas. Funciona en las tres situaciones:
        /// * Codelist y Layer iguales
        /// * Codelist y Layer pertenecen a tablas heredadas 
        /// * Codelist y Layer pertenecen a tablas no relacionadas
		/// </summary>
		/// <param name="data">Conexión a base de datos</param>
        /// <param name="CodelistLayer">id de la capa en la que está la Codelist</param>
        /// <param name="Layer">id de la capa</param>
        /// <param name="codeoid">Array con los codeoid requeridos para localizar las relaciones entre capas</param>
        /// <param name="keys">array de claves</param>
        /// <param name="values">array de valores</param>
        public static void GetRelationBetweenLayersForDmod(object data, long CodelistLayer, long Layer, long[] codeoid, out string[] keys, out object[] values) {
			DataSet Catalog=LoadCatalog(data);
			FillRelationValues(data, Catalog, CodelistLayer, Layer, codeoid, out keys,out values);
		}
		/// <summary>
		/// This works like GetRelationBetweenLayers, but the field names come from the codelist key
		/// and the relation field instead of the R_RELATIONS attribute lists.
		/// </summary>
		internal static void FillRelationValues(object data, DataSet Catalog, long CodelistLayer, long Layer, long[] codeoid, out string[] keys, out object[] values) {
			DataTable dtCodeRecs;
			string auxLayerName="";
			string auxCodelist="";

			string idCodeListCampo="";
			string idCapaCampo="";

			keys=null;
			values=null;
			if (CodelistLayer == Layer) {
				//  Ambas capas son iguales
				idCodeListCampo="CODEOID";
				string[] x={idCodeListCampo};keys=x;
				values=new object[1];
				List<long> l=new List<long>();
				l.Add(CodelistLayer);
				dtCodeRecs=GetCodeRecs(Catalog, data, codeoid, l);
			} else {
				//  Las capas son diferentes, hay que relacionar
				List<long> listaLayer=new List<long>();
				// listaLayer receives CodelistLayer first and then each father in order, up to and
				// including the layer that relates to Layer. GetCodeRecs walks the records along
				// this same path.
				long layerCodelist=GetLayerUp(Catalog, CodelistLayer, Layer, ref listaLayer);
				// No ancestor relates to Layer. The caller gets null keys and null values.
				if (layerCodelist == -1 ) {
					//  algo ha ido mal 
					return ;
				}
				if (layerCodelist == Layer ) {
					// la capa codelist esta en una tabla heredada de la layer
					idCodeListCampo="CODEOID";
					string[] y={idCodeListCampo};keys=y;
					values=new object[1];
					dtCodeRecs=GetCodeRecs(Catalog, data, codeoid, listaLayer);
				} else {
					string layerField=GetLayerFieldRelation(Catalog, layerCodelist, Layer);
					string nombreCampo=GetNombreCampo(Catalog, layerCodelist, Layer);
					//  extraer la información de la tabla
					dtCodeRecs=GetCodeRecs(Catalog, data, codeoid, listaLayer);
					// An empty result means the relation has no RELATION_CLASS2, so it uses a
					// single field.
					if (layerField == "") {
						idCodeListCampo=nombreCampo;
						auxLayerName=nombreCampo;
						string[] x={auxLayerName};keys=x;
						values=new object[1];
					} else {
						auxLayerName=nombreCampo;
						auxCodelist=layerField;
						idCodeListCampo=nombreCampo;
						idCapaCampo=layerField;
						// layerField comes first so that it lines up with values[0], which holds
						// the idCapaCampo column, set from layerField.
						string[] x={auxCodelist,auxLayerName};keys=x;
						values=new object[2];
					}
				}
			}
			ArrayList arUpLayerRecs=new ArrayList();
			ArrayList arCodeListRecs=new ArrayList();
			// keys[i] pairs with values[i], and each values entry is an ArrayList of strings with
			// one item per record in dtCodeRecs. A length of 2 means the two-field branch set both
			// idCapaCampo and idCodeListCampo.
			foreach (DataRow drCodeRecs in dtCodeRecs.Rows) {
				if (values.Length==2) {
					int tmp=arUpLayerRecs.Add(drCodeRecs[idCapaCampo].ToString());
					int tmp2=arCodeListRecs.Add(drCodeRecs[idCodeListCampo].ToString());
				} else {
					int tmp=arUpLayerRecs.Add(drCodeRecs[idCodeListCampo].ToString());
				}
			}
			values[0]=arUpLayerRecs;
			if (values.Length==2) {
				values[1]=arCodeListRecs;
			}
		}
		/// <summary>
		/// Obtiene los campos de relacion de la layer a la codelist de una tabla en la base de datos
		/// </summary>
		/// <param name="CodelistLayer">id de la capa en la que está la Codelist</param>
		/// <param name="Layer">id de la capa</param>
		/// <remarks>[Deprecated]Usar en su lugar GetRelationBetweenLayers</remarks>
		[Obsolete("usar en su lugar GetRelationBetweenLayers")]
		public static void GetFieldRelationBetweenLayers(DataSet Catalog, long CodelistLayer, long Layer, out string[] layerKeys, out string[] CodelistKeys) {
			string auxLayerName="";
			string auxCodelist="";

			string idCodeListCampo="";
			string idCapaCampo="";

			layerKeys=null;
			CodelistKeys=null;
			
			idCodeListCampo=GetCodelistKey(Catalog, CodelistLayer);
			idCapaCampo=GetParentKey(Catalog, CodelistLayer);

			// When both layers are the same, the two key arrays are identical. With a parent key
			// present, they hold the parent key and the codelist key.
			if (Layer == CodelistLayer) {
				// La tabla codelist es igual que la tabla que tiene la columna, la columna no necesita mapping
				if (idCapaCampo == "") {
					string[] x={idCodeListCampo};layerKeys=x;
					string[] y={idCodeListCampo};CodelistKeys=y;
				} else {
					string[] x={idCapaCampo, idCodeListCampo};layerKeys=x;
					string[] y={idCapaCampo, idCodeListCampo};CodelistKeys=y;
				}
				return ;
			}
			
			// If the layers are neither equal nor related upward, both outputs stay null.
			if (IsUpLayer(Catalog, CodelistLayer, Layer)) {
				auxLayerName=GetLayerDown(Catalog, Layer, CodelistLayer);
				auxCodelist=GetLayerCodeDown(Catalog, Layer, CodelistLayer);

				// Without RELATION_CLASS2, one field links the layers. Otherwise the pair lines up
				// with the parent key and the codelist key.
				if (auxCodelist == "") {
					string[] x={auxLayerName};layerKeys=x;
					string[] y={idCodeListCampo};CodelistKeys=y;
				} else {
					string[] x={auxCodelist, auxLayerName};layerKeys=x;
					string[] y={idCapaCampo, idCodeListCampo};CodelistKeys=y;
				}
				return ;
			}
		}

		#region layer relations

		private static long GetLayerUp(DataSet Catalog, long baseLayer, long upLayer, ref List<long> listLayers) {
			// The recursion ends when a layer relates to upLayer or when no father is found, which
			// returns -1.
			long layer=GetFatherLayer(Catalog, baseLayer);
			bool isUp=IsUpLayer(Catalog, baseLayer, upLayer);
			listLayers.Add(baseLayer);
			if (isUp) {
				// ya estamos en la capa referenciada
				return baseLayer;
			}
			if (layer != -1) {
				return GetLayerUp(Catalog, layer, upLayer, ref listLayers);
			} else {
				return -1;
			}
		}
		private static DataTable GetCodeRecs(DataSet Catalog, object data, long[] codeoid, List<long> listLayers) {
			// Only the first layer is filtered by the caller's codeoid. Each later layer is
			// filtered by the father codeoids taken from the previous layer's records. The last
			// table read is the one returned.
			DataTable upLayerRecs=GetCodeRecs(Catalog, data, listLayers[0], codeoid);
			int i=1;
			while (i<listLayers.Count) {
				codeoid=GetFatherCodeOid(data, Catalog, listLayers[i], upLayerRecs);
				upLayerRecs=GetCodeRecs(Catalog, data, listLayers[i], codeoid);
				i++;
			}
			return upLayerRecs;
		}
		/// <summary>
		/// Devuelve el fatherlayer inmediato de una layer
		/// </summary>
		private static long GetFatherLayer(DataSet Catalog, long baseLayer) {
			
			long fatherLayer=-1;
			// If several relation rows exist, the last father that has exactly one R_CLASES row
			// wins. If none qualifies, the result is -1.
			DataRow[] drClassChoosen=Catalog.Tables["R_RELATIONS"].Select("CLASS_ID="+baseLayer.ToString());
			DataRow[] drClassSelected;
			foreach (DataRow aux in drClassChoosen) {
				long fatherClass=Convert.ToInt64(aux["PCOD_ID"]);
				drClassSelected=Catalog.Tables["R_CLASES"].Select("CLASS_ID="+fatherClass);
				if (drClassSelected.Length==1) {
					fatherLayer=Convert.ToInt64(drClassSelected[0]["CLASS_ID"]);
				}
			}
			return fatherLayer;
		}

		/// <summary>
		/// Indica si una layer referencia de forma downlayer a otra buscando en la tabla de relaciones
		/// </summary>
		private static bool IsUpLayer(DataSet Catalog, long baseLayer, long upLayer) {
			// The direction matters: upLayer is matched on CLASS_ID and baseLayer on
			// RELATED_CLASS.
			DataRow[] drRelations=Catalog.Tables["R_RELATIONS"].Select("CLASS_ID="+upLayer+" and RELATED_CLASS="+baseLayer);
			if (drRelations.Length>0) {
				return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// Obtiene los codeoid de la capa padre a partir de los registros de la capa hija
		/// </summary>
		private static long[] GetFatherCodeOid(object data, DataSet Catalog, long layer, DataTable upLayerRecs) {
			string codoidField=GetLayer(Catalog, layer);
			string relationField=GetRelationField(Catalog, layer);
			// This builds a filter such as "FIELD IN (1,2,3)" from three records. The same values
			// are also kept as strings for the dispatcher path.
			string sqlCmd=relationField+" IN (";
			string[] codeoids=new string[upLayerRecs.Rows.Count];
			int i=0;
			foreach (DataRow drCodeoid in upLayerRecs.Rows) {
				sqlCmd+=drCodeoid[codoidField].ToString();
				codeoids[i]=drCodeoid[codoidField].ToString();
				i++;
				if (i<upLayerRecs.Rows.Count) {
					sqlCmd+=",";
				}
			}
			sqlCmd+=")";
			// The records are read from the table of the layer's code class, filtered by its
			// relation field.
			DataTable dtFather=GetDataTable(data, GetCodeClassName(Catalog, layer), layer, sqlCmd, relationField, codeoids);
			long[] fatherCodeoids=new long[dtFather.Rows.Count];
			i=0;
			foreach (DataRow drFather in dtFather.Rows) {
				fatherCodeoids[i]=Convert.ToInt64(drFather["CODEOID"]);
				i++;
			}
			return fatherCodeoids;
		}

		#endregion layer relations

		#region layer queries

		private static string GetCodeClassName(DataSet Catalog, long baseClassId) {
			return Catalog.Tables["R_BASECLASES"].Select("BASECLASS_ID="+baseClassId)[0]["COD"].ToString();
		}
		private static string GetLayer(DataSet Catalog, long classId) {
			long baseclassId=GetClassBaseLayer(Catalog, classId);
			return GetCodelistKey(Catalog, baseclassId);
		}
		internal static string GetCodelistKey(DataSet Catalog, long classId) {
			DataRow[] classRow=Catalog.Tables["R_CLASES"].Select("CLASS_ID="+classId);
			long attributeidCode=Convert.ToInt64(classRow[0]["CODE"]);
			return GetAttributeName(Catalog, attributeidCode);
		}
		internal static string GetParentKey(DataSet Catalog, long classId) {
			DataRow[] classRow=Catalog.Tables["R_CLASES"].Select("CLASS_ID="+classId);
			// A missing class row or a null PK gives "". Callers treat "" as having no parent key.
			if (classRow.Length==0 || classRow[0]["PK"]==System.DBNull.Value) {
				return "";
			}
			long attributeidPK=Convert.ToInt64(classRow[0]["PK"]);
			return GetAttributeName(Catalog, attributeidPK);
		}
		/// <summary>
		/// Devuelve el nombre del campo de relación de una capa
		/// </summary>
		private static string GetRelationField(DataSet Catalog, long classId) {
			DataRow[] drRow=Catalog.Tables["R_RELATIONS"].Select("RELATION_TYPE=1602 AND CLASS_ID="+classId);
			return GetAttributeName(Catalog, Convert.ToInt64(drRow[0]["RELATION_CLASS"]));
		}
		/// <summary>
		/// Devuelve el nombre del campo de relación entre dos capas
		/// </summary>
		private static string GetLayerDown(DataSet Catalog, long upLayerId, long baseLayerId) {
			DataRow[] drRows=Catalog.Tables["R_RELATIONS"].Select("CLASS_ID="+upLayerId.ToString()+" AND RELATED_CLASS="+baseLayerId.ToString());
			return GetAttributeName(Catalog, Convert.ToInt64(drRows[0]["RELATION_CLASS"]));
		}
		private static string GetLayerCodeDown(DataSet Catalog, long upLayerId, long baseLayerId) {
			DataRow[] drRow=Catalog.Tables["R_RELATIONS"].Select("CLASS_ID="+upLayerId+" AND RELATED_CLASS="+baseLayerId);
			// A null RELATION_CLASS2 means the relation uses a single field, and "" marks that
			// case for callers.
			if (drRow[0]["RELATION_CLASS2"]==System.DBNull.Value || drRow[0]["RELATION_CLASS2"]==null) {
				return "";
			}
			return GetAttributeName(Catalog, Convert.ToInt64(drRow[0]["RELATION_CLASS2"]));
		}

		/// <summary>
		/// Devuelve la layer relacionada de una baseclass
		/// </summary>
		private static long GetClassBaseLayer(DataSet Catalog, long classId) {
			long baseLayer=-1;
			DataRow[] drRelations=Catalog.Tables["R_RELATIONS"].Select("RELATION_TYPE=1602 AND CLASS_ID="+classId);
			if (drRelations.Length==1) {
				if (drRelations[0]["RELATED_CLASS"]!=System.DBNull.Value) {
					baseLayer=Convert.ToInt64(drRelations[0]["RELATED_CLASS"]);
				}
			}
			return baseLayer;
		}
		/// <summary>
		/// Devuelve el nombre en el diccionario de un atributo
		/// </summary>
		private static string GetAttributeName(DataSet Catalog, long attributeid) {
			return Catalog.Tables["R_ATTRIBUTES"].Select("ATTRIBUTE_ID="+attributeid.ToString())[0]["NOMBRE"].ToString();

		}
		private static List<string> GetFieldRelation(DataSet Catalog, long baseLayerId, long upLayerId) {
			DataRow[] drRow=Catalog.Tables["R_RELATIONS"].Select("CLASS_ID="+upLayerId+" AND RELATED_CLASS="+baseLayerId);
			List<string> listReturn=new List<string>();
			foreach (DataRow dr in drRow) {
				if (dr["RELATION_CLASS2"] != System.DBNull.Value) { if (dr["RELATION_CLASS2"] != null) {
						long upperClassAttribute=Convert.ToInt64(dr["RELATION_CLASS2"]);
						string attributeName=GetAttributeName(Catalog, upperClassAttribute);
						listReturn.Add(attributeName.ToUpper());
					}
				}
			}
			return listReturn;
		}
		private static List<string> GetNombreCampoRelation(DataSet Catalog, long baseLayerId, long upLayerId) {
			DataRow[] drRow=Catalog.Tables["R_RELATIONS"].Select("CLASS_ID="+upLayerId+" AND RELATED_CLASS="+baseLayerId);
			List<string> listReturn=new List<string>();
			foreach (DataRow dr in drRow) {
				long upperClassAttribute=Convert.ToInt64(dr["RELATION_CLASS"]);
				string attributeName=GetAttributeName(Catalog, upperClassAttribute);
				listReturn.Add(attributeName.ToUpper());
			}
			return listReturn;
		}
		private static string GetLayerFieldRelation(DataSet Catalog, long baseLayerId, long upLayerId) {
			DataRow[] drRow=Catalog.Tables["R_RELATIONS"].Select("CLASS_ID="+upLayerId+" AND RELATED_CLASS="+baseLayerId);
			if (drRow.Length>0) {
				if (drRow[0]["RELATION_CLASS2"]==System.DBNull.Value || drRow[0]["RELATION_CLASS2"]==null) {
					return "";
				}
				// The field name comes from the base layer's type-1602 relation, not from
				// RELATION_CLASS2.
				return GetRelationField(Catalog, baseLayerId);
			} else {
				return "";
			}
		}
		private static string GetNombreCampo(DataSet Catalog, long baseLayerId, long upLayerId) {
			DataRow[] drRow=Catalog.Tables["R_RELATIONS"].Select("CLASS_ID="+upLayerId+" AND RELATED_CLASS="+baseLayerId);
			if (drRow.Length>0) {
				// The codelist key of the base layer is returned only when the two layers are
				// directly related. Otherwise the result is "".
				return GetCodelistKey(Catalog, baseLayerId);
			} else {
				return "";
			}
		}
		#endregion layer queries

		/// <summary>
		/// Trae los datos de una tabla de un diccionario
		/// </summary>
		private static DataTable GetDataTable(object data, object className, long Class, string sqlCmd, string NombreCampoId, string[] codeoids) {
			// obtenemos los datos
			DataSet ds=new DataSet();
			if (codeoids.Length==0) {
				return new DataTable();
			}
			IDbCommand dbCmd;
			// A connection runs SQL directly, while a dispatcher is queried per codeoid by
			// attribute.
			if (data is IDbConnection) {
				
				dbCmd=((IDbConnection)data).CreateCommand();
				dbCmd.CommandText="SELECT * FROM "+className+" WHERE "+sqlCmd;
				System.Data.Common.DataAdapter da=null;
				if (dbCmd is SqlCommand) {
					da=new SqlDataAdapter((SqlCommand)dbCmd);
				}
				if (dbCmd is OracleCommand ) {
					da=new OracleDataAdapter((OracleCommand)dbCmd);
				}

				int res=da.Fill(ds);
			} else {
				foreach (string sCodeoid in codeoids) {
					// The dispatcher path sends one request per codeoid and merges the results
					// into a single DataSet.
					DataSet tmp=((DataDispatcher)data).DataByAttributes(new long[] {Class}, new string[] {NombreCampoId}, new string[] {sCodeoid}, DateTime.Now);
					ds.Merge(tmp);
				}
			}
			// Only the first table is returned. Both paths are expected to fill exactly one table.
			return ds.Tables[0];
		}
		/// <summary>
		/// Consigue los registros de una tabla en base de datos
		/// </summary>
		private static DataTable GetCodeRecs(DataSet Catalog, object data, long Class, long[] codeoid) {
			string[] codeoids=new string[codeoid.Length];
			// This builds "CODEOID IN (5,7)" for codeoid {5,7}. Each value is formatted after the
			// cast to int.
			string sqlCmd="CODEOID IN (";
			int i=0;
			int auxcod;
			foreach (long dr in codeoid) {
				auxcod=(int)dr;
				sqlCmd+=auxcod.ToString();
				codeoids[i]=auxcod.ToString();
				i++;
				if (i<codeoid.Length) {
					sqlCmd+=",";
				}
			}
			sqlCmd+=")";
			return GetDataTable(data, GetCodeClassName(Catalog, Class), Class, sqlCmd, "CODEOID", codeoids);
		}
		
		/// <summary>
		/// Obtiene el catálogo de datos a partir de la conexión a base de datos o del dispatcher
		/// </summary>
		internal static DataSet LoadCatalog(object data) {
			DataSet tmp=new DataSet();
			if (data is IDbConnection) {
				// A connection builds the catalog from the database. Any other object is treated
				// as a DataDispatcher.
				DnCatalogBuilder cb=new DnCatalogBuilder((IDbConnection)data);
				tmp=cb.GetCatalog();
			} else {
				// The copy keeps callers from altering the catalog that the dispatcher holds.
				tmp=((DataDispatcher)data).GetCatalog(951753).Copy();
			}
			return tmp;
		}
	}

	
	public class Column{
		private string strName="";
		private string strScopeType="";

		public Column(){
		}
		public Column(string columnName,string scopeType){
			Name=columnName;
			this.scopeType=scopeType;
		}
		public override string ToString(){
			// A blank or whitespace-only name is shown as "ERROR" instead of an empty entry.
			if(Name.Trim()=="")return "ERROR";
			return Name.Trim();
		}
		public string Name{
			get{return strName;}
			set{strName=value;}
		}

		public string scopeType{
			get{ return strScopeType;}
			set{strScopeType=value;}
		}
	}

	public class EditForm : System.Windows.Forms.Form{
		// Required designer variable.
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel panel2;
		private Bratetia.SimpleControls.Button cancelar;
		private Bratetia.SimpleControls.Button aceptar;
		private System.Windows.Forms.PropertyGrid pgPropiedades;
		private SecurityConfig secConf;

		public EditForm(SecurityConfig secConf){


			InitializeComponent();
			this.secConf=secConf;


			// The grid edits the SecurityConfig passed in, so property changes are applied to the
			// caller's object itself.
			pgPropiedades.SelectedObject=this.secConf;

		}

		protected override void Dispose( bool disposing ){
			if( disposing ){
				if(components != null){
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditForm));
			this.panel2 = new System.Windows.Forms.Panel();
			this.cancelar = new Bratetia.SimpleControls.Button();
			this.aceptar = new Bratetia.SimpleControls.Button();
			this.pgPropiedades = new System.Windows.Forms.PropertyGrid();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.cancelar);
			this.panel2.Controls.Add(this.aceptar);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 352);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(446, 32);
			this.panel2.TabIndex = 3;
			// 
			// cancelar
			// 
			this.cancelar.BackColor = System.Drawing.SystemColors.Control;
			this.cancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelar.Dock = System.Windows.Forms.DockStyle.Right;
			this.cancelar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.cancelar.ForeColor = System.Drawing.Color.Blue;
			this.cancelar.Image = ((System.Drawing.Image)(resources.GetObject("cancelar.Image")));
			this.cancelar.Location = new System.Drawing.Point(326, 0);
			this.cancelar.Name = "cancelar";
			this.cancelar.Size = new System.Drawing.Size(120, 32);
			this.cancelar.TabIndex = 6;
			this.cancelar.Text = "Cancelar";
			// 
			// aceptar
			// 
			this.aceptar.BackColor = System.Drawing.SystemColors.Control;
			this.aceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.aceptar.Dock = System.Windows.Forms.DockStyle.Left;
			this.aceptar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.aceptar.ForeColor = System.Drawing.Color.Blue;
			this.aceptar.Image = ((System.Drawing.Image)(resources.GetObject("aceptar.Image")));
			this.aceptar.Location = new System.Drawing.Point(0, 0);
			this.aceptar.Name = "aceptar";
			this.aceptar.Size = new System.Drawing.Size(120, 32);
			this.aceptar.TabIndex = 5;
			this.aceptar.Text = "Aceptar";
			// 
			// pgPropiedades
			// 
			this.pgPropiedades.CommandsVisibleIfAvailable = true;
			this.pgPropiedades.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pgPropiedades.HelpBackColor = System.Drawing.SystemColors.Info;
			this.pgPropiedades.LargeButtons = false;
			this.pgPropiedades.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.pgPropiedades.Location = new System.Drawing.Point(0, 0);
			this.pgPropiedades.Name = "pgPropiedades";
			this.pgPropiedades.Size = new System.Drawing.Size(446, 352);
			this.pgPropiedades.TabIndex = 4;
			this.pgPropiedades.Text = "pgPropiedades";
			this.pgPropiedades.ToolbarVisible = false;
			this.pgPropiedades.ViewBackColor = System.Drawing.SystemColors.Window;
			this.pgPropiedades.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// EditForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(446, 384);
			this.Controls.Add(this.pgPropiedades);
			this.Controls.Add(this.panel2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Edición de la configuración de seguridad";
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

	}
}
