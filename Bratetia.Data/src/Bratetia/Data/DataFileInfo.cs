/*
 * Holds one loaded file's DataSet together with two indexes per table and answers box and id
 * queries. One index is spatial, built from each row's box; the other is keyed by the row's DN_PK
 * value. Matching rows are copied into a clone of a table the caller passes. Both indexes are
 * keyed by table name and queried with the layer id as a string, so each table's TableName is its
 * layer id. ReIndex must run after DatosFichero is set; until then both queries find no layer and
 * return empty tables. Equality and hashing go by NombreFichero alone, and Clear or Dispose drop
 * the DataSet and empty both indexes.
 */
using System;
using System.Data;
using System.Collections;
using Bratetia.Data.DataUtils;
using System.Windows.Forms;

namespace Bratetia.Data
{
	public partial class GenericDataProvider
	{
		public class DataFileInfo : IDisposable
		{
			private string _NombreFichero;
			private short _Huso;
			private int _SRID;
			private long _Tamano;
			private int[] _CajaFichero;
			private DataSet _DatosFichero;
			/// <summary>
			/// Maps a table name to a Hashtable from each row's DN_PK, as a long, to the row
			/// itself; BuildIndexPk fills it.
			/// </summary>
			private Hashtable _PkIndexHash;
			private bool _Activefile;
			private object _optionalFileInfo;

			#region constructores
			public DataFileInfo(string filename)
			{
				_NombreFichero = filename;
				_Spatial_index_nn = new Hashtable();
				_PkIndexHash = new Hashtable();
			}
			#endregion constructores

			/// <summary>
			/// Maps a table name to the Indexer that BuildIndex fills for that table.
			/// </summary>
			private Hashtable _Spatial_index_nn;//implementada por nosotros

			public string NombreFichero
			{
				set { _NombreFichero = value; }
				get { return _NombreFichero; }
			}
			public object OptionalFileInfo
			{
				set { _optionalFileInfo = value; }
				get { return _optionalFileInfo; }
			}


			public long Tamano
			{
				set { _Tamano = value; }
				get { return _Tamano; }
			}
			public short Huso
			{
				set { _Huso = value; }
				get { return _Huso; }
			}

			public int SRID
			{
				set { _SRID = value; }
				get { return _SRID; }
			}
			public int[] CajaFichero
			{
				set { _CajaFichero = value; }
				get { return _CajaFichero; }
			}

			public DataSet DatosFichero
			{
				set 
				{ 
					_DatosFichero = value; 
				}
				get { 
					return _DatosFichero; }
			}


			public bool ActiveFile
			{
				get { return _Activefile; }
				set { 
					_Activefile = value; }
			}


			public override string ToString()
			{
				return NombreFichero;
			}

			/// <summary>
			/// NombreFichero must be non-null here; Clear sets it to an empty string, not to null.
			/// </summary>
			public override int GetHashCode()
			{
				return NombreFichero.GetHashCode();
			}

			public override bool Equals(Object obj)
			{ 
				if ((obj == null) || this.GetType() != obj.GetType())
					return false;
				DataFileInfo dfi = (DataFileInfo)obj;
				return NombreFichero == dfi.NombreFichero;
			}

			/// <summary>
			/// Rebuilds the spatial index first, then the key index. DatosFichero must be set, and
			/// a duplicate DN_PK throws after the spatial index has already been rebuilt.
			/// </summary>
			public void ReIndex()
			{
				BuildIndex();
				BuildIndexPk();
			}
			private void BuildIndex()
			{
				_Spatial_index_nn.Clear();
				foreach (DataTable dt in DatosFichero.Tables)
				{
					Bratetia.Geometry.Indexer is2 = new Bratetia.Geometry.Indexer();
					// Every table gets an Indexer, even when no row below is added to it.
					_Spatial_index_nn.Add(dt.TableName, is2);
					bool hasPointGeometry = dt.Columns.Contains(DataUtils.Constantes.Columnnames.Nombre_Campo_X);
					bool hasXMIN = dt.Columns.Contains(DataUtils.Constantes.Columnnames.Nombre_Campo_XMIN);
					for (int i = 0; i < dt.Rows.Count; i++)
					{
						double x1;
						double y1;
						double x2;
						double y2;
						// A table with the four min and max columns is boxed from them.
						if (hasXMIN)
						{
							x1 = Convert.ToDouble(dt.Rows[i][DataUtils.Constantes.Columnnames.Nombre_Campo_XMIN]);
							y1 = Convert.ToDouble(dt.Rows[i][DataUtils.Constantes.Columnnames.Nombre_Campo_YMIN]);
							x2 = Convert.ToDouble(dt.Rows[i][DataUtils.Constantes.Columnnames.Nombre_Campo_XMAX]);
							y2 = Convert.ToDouble(dt.Rows[i][DataUtils.Constantes.Columnnames.Nombre_Campo_YMAX]);
						}
						else
						{
							// Rows of a table with neither the four box columns nor the point
							// column are left out of the index.
							if (!hasPointGeometry)
								continue;
							x1 = Convert.ToDouble(dt.Rows[i][Constantes.BlockNames64.Nombre_Campo_X]);
							y1 = Convert.ToDouble(dt.Rows[i][Constantes.BlockNames64.Nombre_Campo_Y]);
							x2 = x1;
							y2 = y1;
							// A point is widened by one unit each way, so x 100, y 200 becomes the
							// box 99,199 to 101,201 and has area for the overlap test.
							x1--;
							y1--;
							x2++;
							y2++;
						}
						ISItem isi = new ISItem(x1, y1, x2, y2, dt.Rows[i]);
						is2.Add(isi);
					}
				}
			}

			/// <summary>
			/// Every table must have the DN_PK column. The same value in two tables is allowed, but
			/// the same value twice in one table throws and leaves that table's map partly filled.
			/// </summary>
			private void BuildIndexPk()
			{
				_PkIndexHash.Clear();
				foreach (DataTable dt in DatosFichero.Tables)
				{
					
					Hashtable ht = new Hashtable();
					_PkIndexHash.Add(dt.TableName, ht);

					for (int i = 0; i < dt.Rows.Count; i++)
					{
						long dn_pk = Convert.ToInt64(dt.Rows[i][DataUtils.Constantes.ColumnNames.DN_PK]);
						if (!ht.Contains(dn_pk))
							ht.Add(dn_pk, dt.Rows[i]);
						else
							throw new Exception("Error identificador ya existe");
					}
				}
			}

			/// <summary>
			/// caja holds x1, y1, x2, y2 in that order. The result is a schema clone of dt with
			/// fresh rows, so callers never get the cached rows. Columns are copied by name, and
			/// those the cached table lacks keep their defaults.
			/// </summary>
			public DataTable GetDataRowsByBox(long idCapa, int[] caja, DataTable dt)
			{
				DataSet dsCatalogoSQLte = new DataSet();

				DataTable dtdata = dt.Clone();

				dsCatalogoSQLte.Tables.Add(dtdata);

				double x1 = Convert.ToDouble(caja[0]);
				double y1 = Convert.ToDouble(caja[1]);
				double x2 = Convert.ToDouble(caja[2]);
				double y2 = Convert.ToDouble(caja[3]);

				Bratetia.Geometry.XBox rect = new Bratetia.Geometry.XBox(x1, y1, x2, y2);
				Bratetia.Geometry.Indexer spatial_index_nn_capa = (Bratetia.Geometry.Indexer)_Spatial_index_nn[idCapa.ToString()];
				//Populate the results by querying the spatial index
				if (spatial_index_nn_capa == null)
					return dsCatalogoSQLte.Tables[0];

				// Each hit carries the cached row it was indexed with.
				ArrayList res = spatial_index_nn_capa.Overlapping(rect);
				for (int i = 0; i < res.Count; i++)
				{
					DataRow dr = dtdata.NewRow();

					ISItem isi = (ISItem)res[i];
					DataRow row = isi.DataRow;
					// The permission column is left out of the copy only; the shared cached table
					// keeps it for later lookups.
					foreach (DataColumn dc in dr.Table.Columns)
					{
						DataColumn dcToLook = row.Table.Columns[dc.ColumnName];
						if (dcToLook != null && !string.Equals(dc.ColumnName, DataUtils.Constantes.ColumnNames.DERPERM, StringComparison.OrdinalIgnoreCase))
							dr[dc] = row[dcToLook];
					}

					dtdata.Rows.Add(dr);
				
				}
			
				return dtdata;
			}

			/// <summary>
			/// Each id in oids is matched against the DN_PK map. Ids not found are skipped, an id
			/// given twice yields two rows, and a null oids array yields an empty table rather than
			/// all rows.
			/// </summary>
			public DataTable GetDataRowsByOids(long idCapa, long[] oids, DataTable dt)
			{
				DataSet dsCatalogoSQLte = new DataSet();

				DataTable dtdata = dt.Clone();

				dsCatalogoSQLte.Tables.Add(dtdata);

				Hashtable ht = (Hashtable)_PkIndexHash[idCapa.ToString()];

				// A layer that is not in this file leaves ht null and gives an empty table, as
				// GetDataRowsByBox does.
				if (oids==null || ht==null)
					return dtdata;

				for (int k = 0; k < oids.Length; k++)
				{
					if (ht.Contains(oids[k]))
					{
						DataRow dr = dtdata.NewRow();
						DataRow snc3 = (DataRow)ht[Convert.ToInt64(oids[k])];

						foreach (DataColumn dataColumn in dr.Table.Columns)
						{
							DataColumn dataColumnToLook = snc3.Table.Columns[dataColumn.ColumnName];
							if (dataColumnToLook != null)
								dr[dataColumn] = snc3[dataColumnToLook];
						}
						dtdata.Rows.Add(dr);
					}
				}
				return dtdata;
			}

			/// <summary>
			/// Keeps both index maps but empties them, so the object can be filled and reindexed
			/// again; GC.Collect forces a full collection on every call.
			/// </summary>
			public void Clear()
			{
				NombreFichero = "";
				Tamano = 0;
				CajaFichero = null;

				CajaFichero = null;

				if (_DatosFichero != null)
				{
					_DatosFichero.Dispose();
					_DatosFichero = null;
				}
		
				if (_Spatial_index_nn != null)
					_Spatial_index_nn.Clear();
				if (_PkIndexHash != null)
					_PkIndexHash.Clear();

				GC.Collect();
			}
		
			#region IDisposable Members

			/// <summary>
			/// Dispose only calls Clear, so the object stays usable afterwards.
			/// </summary>
			public void Dispose()
			{
				this.Clear();
			}

			#endregion
		}
	}
}
