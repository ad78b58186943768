/*
 * Imports one theme of a map held by a DDMReader into a destination table or view over OLE DB,
 * replacing the rows already loaded for the same map identifiers. WriteDdm resolves the theme's
 * topology and opens the connection. WriteDdmFeatures then reads the destination schema and checks
 * the required columns. Inside one transaction it deletes the map's old rows, builds new rows in a
 * DataSet and inserts them through a command builder. The topology, column list, connection and
 * transaction live in fields shared by the helpers, so these steps must run in this order;
 * progress and conversion errors reach observers through LogItem followed by Notify.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;

using Bratetia.Geometry;

namespace Bratetia.DinaMap
{
	using Bratetia.Spatial;
	/// <summary>
	/// Permite escribir ficheros en la tabla propietaria.
	/// </summary>
	public class DDMWriter : ObserverSubject
	{
        private DDMReader ddmRdr;
        /// <summary>
        /// Upper-cased destination column names mapped to their .NET types; optional columns such
        /// as IDM1, DN_LBL and ETIn are written only when present here.
        /// </summary>
        private SortedList colInfo;
        GType topoType;

        /// <summary>
        /// Message read by observers on each Notify; it is overwritten before every notification.
        /// </summary>
        public string LogItem = "";
		
		public DDMWriter(){}

        private OleDbConnection conn;
        private OleDbTransaction trans;
        /// <summary>
        /// Throws ArgumentException before any connection is opened when orgTema is not a theme of
        /// the map, and closes the connection whether or not the import succeeds.
        /// </summary>
        public void WriteDdm(DDMReader rdIn, string strConn, string orgTema, string dstView)
		{
            LogItem = "Procesando Mapa: IDM = " + rdIn.Idm + ", IDM1 = " + rdIn.Idm1;
			Notify();

			// Agregamos los elementos de la DDM al data adapter.
			this.ddmRdr = rdIn;
			object o= ddmRdr.PryDDM.FeaturesNameTopo[orgTema];
			if (o==null)
			{
				throw new ArgumentException("WRONG_FEATURE_NAME:\nNo existe el Tema "+orgTema+" en el mapa a importar");
			}
			this.topoType = (GType)o;
			try
			{
				// A path to a .udl file becomes a File Name connection string, e.g. C:\db\map.udl
				// becomes File Name=C:\db\map.udl; the match ignores case but needs the extension
				// after the first character.
				if (strConn.ToUpper().IndexOf(".UDL") > 0)
				{strConn = "File Name=" + strConn;}

				this.conn = new OleDbConnection(strConn);
				this.conn.Open();
                WriteDdmFeatures(ddmRdr, strConn, orgTema, dstView);
			}
			finally 
			{
				if (this.conn != null)
				{
					this.conn.Close();
				}
			}
		}

        private void WriteDdmFeatures(DDMReader ddmRdr, string strConn, string orgTema, string dstView)
		{
			// Fill SourceDataView and prepare load dest
			OleDbDataAdapter da = null;
			DataSet ds = null;
			try 
			{
                da = new OleDbDataAdapter("Select * from " + dstView, this.conn);

				ds = new DataSet("MAPA");

				colInfo = GetColumnsInfo(ds, da, dstView);

				CheckRequiredDestFields(colInfo);
				// The transaction starts only after the schema checks pass, so a missing column
				// fails without touching any data.
				this.trans = this.conn.BeginTransaction();
				// OLE DB rejects commands on a connection with a pending transaction unless they
				// are enlisted in it.
				da.SelectCommand.Transaction = this.trans;
				try
				{
					DeleteDestRowsWithSameIDM(dstView, ddmRdr.Idm, ddmRdr.Idm1);
					FillDataSet(orgTema, ds);

					InsertRecordsIntoDestTable(ds, da);
					this.trans.Commit();
				}
				catch
				{
					// A failure in the delete, fill or insert also undoes the deletion, so the old
					// rows survive.
					this.trans.Rollback();
					throw;
				}
				finally
				{
					this.trans.Dispose();
					this.trans = null;
				}
			}
			finally 
			{
				da.Dispose();
				ds.Dispose();
			}
		}

		private SortedList GetColumnsInfo(DataSet ds, 
			OleDbDataAdapter da,
            string dstView)
		{
            // Only column definitions are loaded, into the table that later serves as
            // ds.Tables[0]; no data rows are read.
            da.FillSchema(ds, SchemaType.Source, dstView);
			SortedList colInfo = new SortedList();
			foreach (DataTable tbl in ds.Tables)
			{
				foreach(DataColumn clmn in tbl.Columns)
				{
					// Upper-casing makes later lookups case-insensitive; two columns differing
					// only by case make SortedList.Add throw.
					colInfo.Add(clmn.ColumnName.ToUpper(), clmn.DataType);
				}
			}
			return(colInfo);
		}

		/// <summary>
		/// Check if the destiny datasource has all the necesary fields
		/// </summary>
		/// <param name="colInfo">Information about columns of the temporary table</param>
		private void CheckRequiredDestFields(SortedList colInfo)
		{
			string[] fields = null;
			// Areas need box, geometry, surface and perimeter columns; polylines the same without
			// surface; points only OID, index and coordinates.
			if (this.topoType == GType.Area) 
			{
				fields = new string[] {"DN_OID1", 
										  "DN_OID2", 
										  "DN_IX", 
										  "DN_X1", 
										  "DN_Y1",	
										  "DN_X2",
										  "DN_Y2", 
										  "DN_GEOM",
										  "DN_SURFACE",		
									  	  "DN_PERIMETER",
										  "IDM"}; 
			}
			if (this.topoType == GType.Pline)
			{
				fields = new string[] {"DN_OID1", 
									  "DN_OID2", 
									  "DN_IX", 
									  "DN_X1", 
									  "DN_Y1",	
									  "DN_X2",
									  "DN_Y2", 
									  "DN_GEOM",
									  "DN_PERIMETER",
									  "IDM"};
			}

			if (this.topoType == GType.Point)
			{
				fields = new string[] {"DN_OID1", 
										  "DN_OID2", 
										  "DN_IX", 
										  "DN_X", 
										  "DN_Y"};
			}

			foreach (string fldNam in fields)
			{
				if ( !  colInfo.Contains(fldNam) )
				{
					throw new ArgumentException("DEST_FIELD_NEEDED:\n Se requiere que la tabla/vista de destino contenga el campo " + fldNam );
				}
			}
		}

		private void DeleteDestRowsWithSameIDM(string dstView, string idm , string idm1 )
		{
			string sql;
			sql="DELETE FROM " + dstView + 
                " WHERE IDM=?";
			// IDM1 joins the key only when the destination has that column, matching PutIdmInfo,
			// so the delete removes the same rows this import rewrites.
			if (colInfo.Contains("IDM1")) 
			{
				sql += " AND IDM1=?";
			}
			OleDbCommand cmd = new OleDbCommand(sql, this.conn);
			cmd.CommandText = sql;
			cmd.Transaction = this.trans;
			// OLE DB binds ? placeholders by position, so the parameters are added in the order
			// they appear in the SQL.
			cmd.Parameters.AddWithValue("@IDM", idm);
			if (colInfo.Contains("IDM1")) 
			{
				cmd.Parameters.AddWithValue("@IDM1", idm1);
			}
			cmd.ExecuteNonQuery();
			cmd.Dispose();
		}

		private void FillDataSet(string orgTema, DataSet ds)
		{
            if (topoType == GType.Area)
			{
                FillAreaDataSet(orgTema, ds);
                return;
			}
            if (topoType == GType.Point)
			{
                FillPointDataSet(orgTema, ds);
			}
            // The map's polylines are not read, so a polyline theme is refused; the caller rolls
            // back the deletion of the map's rows instead of committing it with nothing inserted.
            if (topoType == GType.Pline)
			{
				throw new ArgumentException("WRONG_FEATURE_TOPO:\nEl Tema " + orgTema + " es de lineas y no se puede importar");
			}
		}

		private void FillPointDataSet(string orgTema, DataSet ds)
		{
			int idTema = (int) ddmRdr.PryDDM.FeaturesNameId[orgTema];
			DataTable tbl = ds.Tables[0];

  			DdmText[] lText = this.ddmRdr.Texts;
			foreach (DdmText gText in lText)
			{
				// A text belongs to the theme when its IdTema collection contains the theme id, so
				// one text can feed several themes.
				if ( gText.IdTema.Contains(idTema) )
				{
				    try
				    {
					    DataRow row = FillDataSetRow(tbl, gText); 
                        tbl.Rows.Add(row);
				    }
				    catch(Exception e)
				    {
						// A text that fails to convert is logged and skipped; the remaining texts
						// are still imported and committed.
						LogItem = "\tLBL_ERROR: Error al convertir punto de etiqueta [" 
							+ gText.Text + "]\n\t\t" + e.Message;
                        Notify();
				    }
				}
			}  
		}

		private void FillAreaDataSet(string orgTema, DataSet ds)
		{
		    int idTema = (int) ddmRdr.PryDDM.FeaturesNameId[orgTema];
			DataTable tbl = ds.Tables[0];
			DdmArea[] lAre = this.ddmRdr.Areas;
            int sQ = 0; // Number of features with this Topology
			foreach (DdmArea gArea in lAre)
			{
				// Areas carry a single theme id and are matched by equality.
				if (idTema == gArea.IdTema)
				{
                    sQ++;
                    DataRow row = null;
					try
					{
						row = FillDataSetRow(tbl, gArea); 
						tbl.Rows.Add(row);
					}
					catch(Exception e)
					{
						// A failing area is logged and skipped, identified by its label text when
						// it has one.
						if (gArea.Label != null)
						{
							LogItem = "\tLBL_ERROR: Error al convertir recinto de etiqueta [" 
								+ gArea.Label.Text + "]\n\t\t" + e.Message;
						}
						else 
						{
						LogItem = "\tLBL_ERROR: Error al convertir RECINTO SIN ETIQUETA\n\t\t"
							+ e.Message;
						}
                        Notify();
					}
				}
			}
		}

		private DataRow FillDataSetRow(DataTable tbl, DdmText gText)
		{
			DataRow r = tbl.NewRow();
			// Put in OID column
			PutOidInfo(r);
            // A point is indexed through a box built from its single point.
            XBox box = new XBox(gText.PointOfApplication); //Box
			PutSpatialIndexInfo(r,box);
			r["DN_X"] = gText.PointOfApplication.X;
			r["DN_Y"] = gText.PointOfApplication.Y;
			if (colInfo.Contains("DN_LBL"))
			{
				PutLabelInfo(r, gText);
			}
			PutIdmInfo(r);
			return(r);
		}

		private DataRow FillDataSetRow(DataTable tbl, DdmArea gArea)
		{
			DataRow r = tbl.NewRow();
			PutOidInfo(r);
			XBox box = PutBoxInfo(r, gArea);
			PutSpatialIndexInfo(r, box);
			// The geometry column stores the area's packed form.
			r["DN_GEOM"] = gArea.Pack();

			if (colInfo.Contains("DN_LBL"))
			{
				PutLabelInfo(r, gArea);
			}
			PutIdmInfo(r);
			PutSurfaceAndPerimeterInfo(r, gArea);
			return(r);
		}

		private void PutSurfaceAndPerimeterInfo(DataRow r, DdmArea gArea)
		{
			r["DN_SURFACE"] = gArea.Surface;
			r["DN_PERIMETER"] = gArea.Perimeter;

		}

		private void PutIdmInfo(DataRow r)
		{
            r["IDM"] = ddmRdr.Idm;
			if (colInfo.Contains("IDM1"))
			{
				r["IDM1"]=ddmRdr.Idm1;
			}
		}

		private void PutOidInfo(DataRow r)
		{
			Oid oid = new Oid();
			r["DN_OID1"] = oid.Ticks;
			r["DN_OID2"] = oid.Id;
		}

		private XBox PutBoxInfo(DataRow r, DdmArea gArea)
		{
			XBox gBox = gArea.Box;
			r["DN_X1"] = gBox.P1.X; 
			r["DN_Y1"] = gBox.P1.Y;
			r["DN_X2"] = gBox.P2.X; 
			r["DN_Y2"] = gBox.P2.Y;
			return(gBox);
		}

		private void PutSpatialIndexInfo(DataRow r, XBox box)
		{
			Bratetia.Spatial.Index ix = Bratetia.Spatial.Index.GetInstance();
			// The index value is the Z-code of the feature's bounding box, computed by the
			// instance that Index.GetInstance returns.
			double val=ix.ZCode(box);
			r["DN_IX"] = val; 
		}

		private void PutLabelInfo(DataRow r, DdmText lbl)
		{
			GLabel rLbl = new GLabel();
			// An area without a label leaves DN_LBL and the ETI columns unset.
			if (lbl != null)
			{
				rLbl.P2.X = lbl.PointOfApplication.X;
				rLbl.P2.Y = lbl.PointOfApplication.Y;
				rLbl.P1.X = lbl.PointOfInsertion.X;
				rLbl.P1.Y = lbl.PointOfInsertion.Y;
                // The angle is truncated to an integer and the justification is fixed at 0.
                rLbl.Alfa = (int)lbl.Angle;
				rLbl.Justification = 0;
				r["DN_LBL"] = rLbl.Pack();
                // The label text is split on colons into ETI0, ETI1 and so on; e.g. "12:Norte"
                // sets ETI0 to "12" and ETI1 to "Norte", and parts with no matching column are
                // dropped.
                string[] items = lbl.Text.Split(':');
                int i = 0;
                foreach (string txt in items)
                {
                    string col = "ETI" + i;
                    if (colInfo.Contains(col))
                        r[col] = txt;
                    i++;
                }
			}
		}

		private void PutLabelInfo(DataRow r, DdmArea gArea)
		{
			DdmText lbl = gArea.Label;
			PutLabelInfo(r, lbl);
		}

		private void InsertRecordsIntoDestTable(DataSet ds,
			OleDbDataAdapter da) 
		{
			// Insert the rows. This must be the inverse order to the deletion!!!!
			DataSet rowsToInsert = ds.GetChanges(DataRowState.Added); 
			// GetChanges returns null when no row was added, e.g. for a theme with no features;
			// the earlier delete then still commits, leaving the map with no rows.
			if (rowsToInsert == null) 
            {
 				return;
			}

			// The builder derives the INSERT command from the adapter's SELECT on the view, so the
			// view must accept inserts.
			OleDbCommandBuilder builder = new OleDbCommandBuilder(da);

			da.Update( rowsToInsert, ds.Tables[0].TableName );
            builder.Dispose();
		}
	}
}
