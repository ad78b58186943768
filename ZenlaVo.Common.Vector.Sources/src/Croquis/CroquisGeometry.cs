/*
 * Converts between polygon entities and rows of a LINEA_DECLARACION table. In that table, DN_GEOM
 * holds the shape as semicolon-separated integers and the other columns hold attributes, matched
 * by name to the layer metadata. Saving projects the shape to a UTM zone chosen from its box
 * centre and scales coordinates by 10000. It then writes each point after the first in a ring as a
 * difference from the point before. Reading parses the same layout, also accepts lower header
 * types in which points are absolute, and projects each point back to WGS84. Attribute arrays are
 * positional: index i matches metadata.AttributeInfos[i].
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Vector.Sources.Croquis
{
	public class CroquisGeometry
	{
 		#region read Geometry

		/// <summary>
		/// Any parse or projection error is logged together with the declaration line number, and
		/// the method returns null instead of throwing.
		/// </summary>
		public static IGeometryEntity ReadGeometry(DataRow row, LayerMetadata metadata, int declarationLine)
		{
			try
			{
				DoubleMultiPolygon doubleMulitPolygon = new DoubleMultiPolygon(SridInfo.WGS84);
				ReadGeometryFromText(doubleMulitPolygon, row);
				IGeometryEntity geometry = new GeometryEntity(doubleMulitPolygon);
                
				ReadAttributes(geometry, row, metadata);

				return geometry;
			}
			catch (Exception ex)
			{
				ExceptionHandler.LogException(new Exception("Error al leer la línea de declaración " + declarationLine, ex));
			}

			return null;
		}

		#endregion

		#region save croquis

		/// <summary>
		/// Unlike Save, this accepts an entity whose Attributes is null and writes blanks to every
		/// matching column.
		/// </summary>
		public static void SaveEmpty(IGeometryEntity entity, DataRow row, ZenlaVo.Common.Types.Geometry.LayerMetadata metadata)
		{
			row["DN_GEOM"] = SaveGeometryToText(entity.Shape);
			WriteAttributesEmpty(entity, row, metadata);
		}

        public static void Save(IGeometryEntity entity, DataRow row, ZenlaVo.Common.Types.Geometry.LayerMetadata metadata)
        {
            row["DN_GEOM"] = SaveGeometryToText(entity.Shape);
            WriteAttributes(entity, row, metadata);
        }
		#endregion

 		#region Lee/escribe una geometr?a en format string


        private static void ReadAttributes(IGeometryEntity entity, DataRow row, LayerMetadata metadata)
        {
            // Yields one value per AttributeInfo in metadata order, with null where the table has
            // no column of that name, so that WriteAttributes can index the array back by
            // position.
            entity.Attributes = metadata.AttributeInfos
                                        .Select(delegate(AttributeInfo attributeInfo)
                                        {
                                            if (!row.Table.Columns.Contains(attributeInfo.Name))
                                            {
                                                return null;
                                            }

                                            return row[attributeInfo.Name];
                                        }).ToArray();                                
        }
		
		private static void WriteAttributesEmpty(IGeometryEntity entity, DataRow row, LayerMetadata metadata)
		{
			for (int i = 0; i < metadata.AttributeInfos.Length; i++)
			{
				AttributeInfo ai = metadata.AttributeInfos[i];
				DataColumn columnDestination = row.Table.Columns[ai.Name];
				if (columnDestination != null)
				{
					object value = null;
					// When Attributes is null, every value stays null and becomes an empty string
					// or DBNull, depending on the column type.
					if (entity.Attributes != null) value = ((object[])entity.Attributes)[i];
					// Surface attributes are rounded to a whole number by Math.Round, which rounds
					// halves to even, so 12.5 becomes 12.
					if (value == null)
						if (columnDestination.DataType == typeof(string))
							value = "";
						else
							value = DBNull.Value;
					else
						if (ai.IsSurface)
							value = Math.Round(Convert.ToDouble(value));
					row[ai.Name] = value;
				}
			}
		}

		public static void WriteAttributes(IGeometryEntity entity, DataRow row, LayerMetadata metadata)
		{
			for (int i = 0; i < metadata.AttributeInfos.Length; i++)
			{
				AttributeInfo ai = metadata.AttributeInfos[i];
				DataColumn columnDestination = row.Table.Columns[ai.Name];
				if (columnDestination != null)
				{
					// Assumes that entity.Attributes is an object array at least as long as
					// metadata.AttributeInfos and in the same order.
					var value = ((object[])entity.Attributes)[i];
					if (value == null)
						if (columnDestination.DataType == typeof(string))
							value = "";
						else
							value = DBNull.Value;
					else
						if (ai.IsSurface)
							value = Math.Round(Convert.ToDouble(value));
					row[ai.Name] = value;
				}
			}
		}

		private static void ReadGeometryFromText(DoubleMultiPolygon doubleMultiPolygon, DataRow row)
		{
			string text = row["DN_GEOM"].ToString();

			if (!string.IsNullOrEmpty(text) && doubleMultiPolygon != null)
			{
				// The text before the bar is a header of type;zone. The text after it is a flat
				// list of counts and coordinates, consumed in order through keyPolygon.
				string[] strArray = text.Split('|');
                string[] sourceArray = strArray[0].Split(';');
                short gtype = Convert.ToInt16(sourceArray[0]);
                short zone = Convert.ToInt16(sourceArray[1]);
                // The source datum is ED50 unless the zone is below 29, the same choice that
                // SaveGeometryToText makes.
                int sourceSRID = SridInfo.ED50;
                if (zone < 29)
                    sourceSRID = SridInfo.WGS84;
                Mallas mallasOrigen = SridInfo.GetMalla(sourceSRID, true); 
               
                int utmSRID = SridInfo.GetSRIDProjectedToUtm(sourceSRID, zone);
                StdGeoTrf geoTrf = new StdGeoTrf();
                // Projects from the UTM coordinates stored in the text to WGS84, the SRID the
                // caller's multipolygon was created with.
                geoTrf.CreateProjector(utmSRID, SridInfo.WGS84, mallasOrigen);
                
                // Type 2 text carries no polygon count, so a count of 1 is prepended and the rest
                // reads as a single polygon.
                if (gtype == 2)
                    strArray[1] = "1;" + strArray[1];
				string[] stringArrayPolygons = strArray[1].Split(';');
				int keyPolygon = 0;
				// Reads nested counts: the number of polygons, then the rings per polygon, then
				// the points per ring, each followed by its data. For example, 1;1;5;... is one
				// polygon with one ring of five points.
				for (int numPolygon = int.Parse(stringArrayPolygons[keyPolygon++]), a = 0; a < numPolygon; a++)
				{
					DoublePolygon poligon = new DoublePolygon();
					for (int numRing = int.Parse(stringArrayPolygons[keyPolygon++]), b = 0; b < numRing; b++)
					{
						int numPoints = int.Parse(stringArrayPolygons[keyPolygon++]);
						DoubleLine listRingPoints = new DoubleLine();
						decimal x = 0;
						decimal y = 0;
						for (int q = 0; q < numPoints; q++)
						{
							// Values are stored multiplied by 10000, so 15000 reads back as 1.5.
							// Using decimal keeps the division exact before the cast to double.
							decimal diferenceX = decimal.Parse(stringArrayPolygons[keyPolygon++]) / 10000.0M; ;
							decimal diferenceY = decimal.Parse(stringArrayPolygons[keyPolygon++]) / 10000.0M; ;
							decimal currentX, currentY;
							// Types below 3 store absolute coordinates, while type 3 stores each
							// point as an offset from the one before. For example,
							// 15000;22500;2500;-2500 gives 1.5,2.25 and then 1.75,2.0.
							if (gtype < 3)
							{
								currentX = diferenceX;
								currentY = diferenceY;
							}
							else
							{
								currentX = x + diferenceX;
								currentY = y + diferenceY;
							}
							DoublePoint coordinates = new DoublePoint((double)currentX, (double)currentY);                            
                            coordinates = geoTrf.Trf(coordinates);
                            listRingPoints.Add(coordinates);
							x = currentX;
							y = currentY;
						}
						// A ring of more than three points whose last point differs from its first
						// is closed by appending a copy of the first point.
						if (listRingPoints.Count > 3 && !listRingPoints[0].Equals(listRingPoints[listRingPoints.Count - 1]))
						{
							listRingPoints.Add(new DoublePoint(listRingPoints[0].X, listRingPoints[0].Y));
						}
						poligon.Add(listRingPoints);
					}
					doubleMultiPolygon.Add(poligon);
				}
			}
		}

		private static string SaveGeometryToText(IGeometryShape shape)
		{
			string text = string.Empty;
			// A null or empty shape is stored as an empty string, which ReadGeometryFromText
			// skips.
			if (shape == null || shape.IsEmpty)
				return text;
			StringBuilder sb = new StringBuilder();
			sb.Append("3;");

			//Transformamos la coordenada a la proyección UTM más adecuada y forzamos el tipo a 3 (polygon)
			IGeoTrfFactory GeoTrfFactory = IoC.Resolve<IGeoTrfFactory>();
			// The UTM zone is taken from the box centre, and the datum is ED50 unless that zone is
			// below 29.
			int zone = SridInfo.GetUtmZone(shape.SRID, shape.Box.Center, GeoTrfFactory, true);
            int sourceSRID = SridInfo.ED50;
            if (zone < 29)
            {
                sourceSRID = SridInfo.WGS84;    
            }
            int utmSRID = SridInfo.GetSRIDProjectedToUtm(sourceSRID, zone);

			if (shape.SRID != utmSRID)
			{
				Mallas mallas = SridInfo.GetMalla(sourceSRID, true);
				IGeoTrf geoTrf = GeoTrfFactory.CreateProjector(shape.SRID, utmSRID, mallas);

				// The shape is cloned before reprojection, so the caller's entity keeps its
				// original coordinates and SRID.
				shape = shape.Clone();
				shape.ChangeSRID(geoTrf);
			}
            // The header is 3;zone| followed by shape.ShapeCount, for example 3;30|1; for one
            // polygon.
            sb.Append(zone + "|");
			sb.Append(shape.ShapeCount + ";");
			// Shapes of any other type get only the header and count, with no ring data.
			if (shape is DoublePolygon)
			{
				AsText((DoublePolygon)shape, sb);
			}
			else if (shape is DoubleMultiPolygon)
			{
				foreach (DoublePolygon doublePolygon in (DoubleMultiPolygon)shape)
				{
					AsText(doublePolygon, sb);
				}
			}

			text = sb.ToString();
			return text;
		}

		private static void AsText(DoublePolygon doublePolygon, StringBuilder sb)
		{
			// The ring count is written only once, in front of the first ring's point count. num
			// is then reset, so each later ring starts with its own point count only.
			string num = doublePolygon.Count + ";";
			foreach (DoubleLine doubleLine in doublePolygon)
			{
				DoublePoint lastCoordinate = new DoublePoint(0, 0);
				int num2 = doubleLine.Count;
				num = num + num2 + ";";
				sb.Append(num);
				for (int j = 0; j < num2; j++)
				{
                            
					DoublePoint coordinate = doubleLine[j];
					// Rounds to four decimals and then scales by 10000, so 1.23456 becomes 12346
					// once converted to a long.
					double currentX = Math.Round(coordinate.X, 4) * 10000;
					double currentY = Math.Round(coordinate.Y, 4) * 10000;
					if (j == 0)
					{
						sb.Append(Convert.ToInt64(currentX).ToString());
						sb.Append(";");
						sb.Append(Convert.ToInt64(currentY).ToString());
						sb.Append(";");
					}
					else
					{
						// lastCoordinate holds the previous scaled values, so each later point is
						// written as the whole-number difference from the point before it.
						long dx = Convert.ToInt64(currentX) - Convert.ToInt64(lastCoordinate.X);
						long dy = Convert.ToInt64(currentY) - Convert.ToInt64(lastCoordinate.Y);
						sb.Append(dx.ToString());
						sb.Append(";");
						sb.Append(dy.ToString());
						sb.Append(";");
					}
					lastCoordinate.X = currentX;
					lastCoordinate.Y = currentY;
				}
				num = "";
			}
		}
		#endregion
	}


}
