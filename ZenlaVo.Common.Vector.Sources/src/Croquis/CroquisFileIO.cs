/*
 * Writes a list of polygon or multipolygon entities to an XML document with a DECLARACION root.
 * The document holds a DECLARANTE table with one blank row and a LINEA_DECLARACION table with one
 * row per entity. Save builds missing tables on first use and hands each new row to
 * CroquisGeometry.Save, which fills the geometry text and the attribute columns. SaveEmpty instead
 * loads the table layout from an XSD, adds a blank DECLARANTE row and writes both the XML and a
 * copy of the schema. Both methods share the dataSet field, so a Save after SaveEmpty writes into
 * the schema-defined tables.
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

namespace ZenlaVo.Common.Vector.Sources.Croquis
{
	public class CroquisFileIO
	{
		private static string MSG_OnlyCanExportPolygonalGeometries = "Sólo se pueden exportar a Croquis las capas de tipo polígono o multi-polígono";

		/// <summary>
		/// Runs Helpers.TranslateMessages once for this type, before Save first reads the static
		/// message.
		/// </summary>
		static CroquisFileIO()
		{
			Helpers.TranslateMessages<CroquisFileIO>();
		}

        /// <summary>
        /// Kept between calls: Save reuses any table that it or SaveEmpty created earlier, while
        /// SaveEmpty always replaces the whole set.
        /// </summary>
        private DataSet dataSet;

		public bool Save(string fileName, LayerMetadata metadata, IList<IGeometryEntity> list)
		{
            // A null or empty list returns true before the type check and creates no file, so an
            // existing file at fileName is left as it was.
            if (list == null || list.Count == 0)
				return true;

            if (metadata.EntityType != GeometryType.Polygon && metadata.EntityType != GeometryType.MultiPolygon)
				throw new Exception(MSG_OnlyCanExportPolygonalGeometries);

            if (dataSet == null)
            {
                const string datasetName = "DECLARACION";               

                dataSet = new DataSet(datasetName);
            }

            const string dtDeclararteText = "DECLARANTE";            
            DataTable dt = dataSet.Tables[dtDeclararteText];
            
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

            DataTable dtLinDeclarac = dataSet.Tables["LINEA_DECLARACION"];
            // The columns come from the metadata of the call that first creates the table. Later
            // calls with different AttributeInfos keep those columns, and CroquisGeometry fills
            // only the columns that exist.
            if (dtLinDeclarac == null)
            {
                dtLinDeclarac = new DataTable("LINEA_DECLARACION");
                dataSet.Tables.Add(dtLinDeclarac);
                
                dtLinDeclarac.Columns.Add(new DataColumn("DN_GEOM", typeof(string)));

                foreach (AttributeInfo ai in metadata.AttributeInfos)
                {
                    dtLinDeclarac.Columns.Add(new DataColumn(ai.Name, typeof(string)));
                }               
            }

            // Clearing the rows lets one instance save several lists in turn without carrying over
            // entities from the previous call.
            dtLinDeclarac.Rows.Clear();

            foreach (IGeometryEntity entity in list)
            {
                DataRow rowLineaDeclaracion = dtLinDeclarac.NewRow();
                CroquisGeometry.Save(entity, rowLineaDeclaracion, metadata);
                dtLinDeclarac.Rows.Add(rowLineaDeclaracion);
            }

            using (FileStream stream = File.Create(fileName))
            {
                // The file is written in ISO-8859-1 with a standalone declaration, and the schema
                // is left out of the XML.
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

		public bool SaveEmpty(string fileName, string pathSchema)
		{
			dataSet = new DataSet("DECLARACION");

			using (XmlReader schemaReader = XmlReader.Create(pathSchema, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
			{
				dataSet.ReadXmlSchema(schemaReader);
			}

			DataTable dt = dataSet.Tables["DECLARANTE"];
			if (dt != null)
			{
				var row = dt.NewRow();
				foreach (DataColumn dc in dt.Columns)
				{
					row[dc.ColumnName] = "";
				}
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

					string xsdFileName = Path.ChangeExtension(fileName, ".xsd");
					dataSet.WriteXmlSchema(xsdFileName);

					writer.Flush();
				}
			}
			return true;
		}
	}
}
