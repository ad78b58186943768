/*
 * Writes polygon or multipolygon entities to an XML document rooted at DECLARACION, which holds
 * three tables. METADATA holds a version and an SRID, DECLARANTE holds one blank row, and
 * LINEA_DECLARACION holds one row per entity whose geometry CroquisWKTGeometry.Save writes as WKT.
 * Save builds any missing tables on first use and refills only the entity rows. SaveEmpty loads
 * the layout from an XSD, fills the one-row tables, and writes the XML plus a copy of the schema
 * beside it. The dataSet field links the two methods, so later Save calls reuse whatever tables
 * already exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Vector.Sources.CroquisWkt
{
	public class CroquisWKTFileIO
	{
		private static string MSG_OnlyCanExportPolygonalGeometries = "Sólo se pueden exportar a Croquis las capas de tipo polígono o multi-polígono";

		/// <summary>
		/// Runs Helpers.TranslateMessages once for this type, before Save first reads the message
		/// field.
		/// </summary>
		static CroquisWKTFileIO()
		{
			Helpers.TranslateMessages<CroquisWKTFileIO>();
		}

        /// <summary>
        /// Both Save and SaveEmpty write this value into the METADATA VERSION column.
        /// </summary>
        private const string version = "1.00";
        /// <summary>
        /// Kept between calls, and replaced only by SaveEmpty.
        /// </summary>
        private DataSet dataSet;

		public bool Save(string fileName, LayerMetadata metadata, IList<IGeometryEntity> list, int srid)
		{
            // A null or empty list writes nothing, and the polygon check is skipped as well.
            if (list == null || list.Count == 0)
				return true;

            if (metadata.EntityType != GeometryType.Polygon && metadata.EntityType != GeometryType.MultiPolygon)
				throw new Exception(MSG_OnlyCanExportPolygonalGeometries);

            if (dataSet == null)
            {
                const string datasetName = "DECLARACION";               

                dataSet = new DataSet(datasetName);
            }

            const string dtMetadataText = "METADATA";           
            DataTable dt = dataSet.Tables[dtMetadataText];
            // The srid argument is stored only when this table is first created, so later calls on
            // the same instance keep the first SRID.
            if (dt == null)
            {
                dt = new DataTable(dtMetadataText);
                dataSet.Tables.Add(dt);
                dt.Columns.Add(new DataColumn("VERSION", typeof(string)));
                dt.Columns.Add(new DataColumn("SRID", typeof(string)));
                var row = dt.NewRow();
                row["VERSION"] = version;
                row["SRID"] = srid;
                dt.Rows.Add(row);
            }

            const string dtDeclararteText = "DECLARANTE";            
            dt = dataSet.Tables[dtDeclararteText];            
            if (dt == null)
            {
                dt = new DataTable(dtDeclararteText);
                dataSet.Tables.Add(dt);
                dt.Columns.Add(new DataColumn("ID_DECLARACION", typeof(string)));
                dt.Columns.Add(new DataColumn("NOMBRE", typeof(string)));
                dt.Columns.Add(new DataColumn("CIF_NIF", typeof(string)));
                var row = dt.NewRow();
                row["ID_DECLARACION"] = "";
                row["NOMBRE"] = "";
                row["CIF_NIF"] = "";
                dt.Rows.Add(row);
            }
            string dtLinDeclaracionText = "LINEA_DECLARACION";
            DataTable dtLinDeclarac = dataSet.Tables[dtLinDeclaracionText];
            if (dtLinDeclarac == null)
            {
                dtLinDeclarac = new DataTable(dtLinDeclaracionText);
                dataSet.Tables.Add(dtLinDeclarac);
                
                // This name must match CroquisWKTGeometry.WktColumnName, the column under which
                // Save stores the geometry text.
                dtLinDeclarac.Columns.Add(new DataColumn("WKT", typeof(string)));

                foreach (AttributeInfo ai in metadata.AttributeInfos)
                {
                    dtLinDeclarac.Columns.Add(new DataColumn(ai.Name, typeof(string)));
                }               
            }

            // Rows from a previous call are dropped, so each file holds only the current list.
            dtLinDeclarac.Rows.Clear();

            foreach (IGeometryEntity entity in list)
            {
                DataRow rowLineaDeclaracion = dtLinDeclarac.NewRow();
                CroquisWKTGeometry.Save(entity, rowLineaDeclaracion, metadata);
                dtLinDeclarac.Rows.Add(rowLineaDeclaracion);
            }

            using (FileStream stream = File.Create(fileName))
            {
                using (var writer = new XmlTextWriter(stream, Encoding.GetEncoding("ISO-8859-1")))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument(true);
                    dataSet.WriteXml(writer, XmlWriteMode.IgnoreSchema);
                    writer.Flush();
                }
            }

			return true;
		}

		public bool SaveEmpty(string fileName, string pathSchema, int srid)
		{
			dataSet = new DataSet("DECLARACION");

            string dtDeclaranteText = "DECLARANTE";
			// With DTD processing prohibited, a schema that contains a DTD makes the read throw.
			using (XmlReader schemaReader = XmlReader.Create(pathSchema, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
			{
				dataSet.ReadXmlSchema(schemaReader);
			}
            DataTable dt = dataSet.Tables[dtDeclaranteText];
			if (dt != null)
			{
				var row = dt.NewRow();
				foreach (DataColumn dc in dt.Columns)
				{
					row[dc.ColumnName] = "";
				}
				dt.Rows.Add(row);
			}
			
            string dtMetadataText = "METADATA";
			dt = dataSet.Tables[dtMetadataText];
			// The table is filled only when the schema defines METADATA, and it must then have
			// VERSION and SRID columns or the assignments throw.
			if (dt != null)
			{
				var row = dt.NewRow();
				row["VERSION"] = version;
				row["SRID"] = srid;
				dt.Rows.Add(row);
			}
			
			//Salvamos el dataset
			using (FileStream stream = File.Create(fileName))
			{
				using (var writer = new XmlTextWriter(stream, Encoding.GetEncoding("ISO-8859-1")))
				{
					writer.Formatting = Formatting.Indented;
					writer.WriteStartDocument(true);
					dataSet.WriteXml(writer, XmlWriteMode.IgnoreSchema);

					// The schema copy gets the same path with an .xsd extension, so it lands
					// beside the XML.
					string xsdFileName = Path.ChangeExtension(fileName, ".xsd");
					dataSet.WriteXmlSchema(xsdFileName);

					writer.Flush();
				}
			}
			return true;
		}
	}
}
