/*
 * Converts between entities and LINEA_DECLARACION rows, whose WKT column holds the shape as
 * well-known text and whose other columns hold attributes matched by name to the layer metadata.
 * Reading picks a shape parser by the leading WKT keyword, tags the shape with the layer SRID, and
 * collects attributes positionally. Writing first orients polygon rings, with the exterior
 * counterclockwise and the holes clockwise. It then serialises the shape and converts attribute
 * values to text in invariant forms. An error while reading a row is logged with its line number,
 * and that row yields null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types;
using System.Globalization;

namespace ZenlaVo.Common.Vector.Sources.CroquisWkt
{
	public class CroquisWKTGeometry
	{
        public const string WktColumnName = "WKT";
        private static string MSG_InvalidWKT = "WKT inválido";
        private static string MSG_ReadingError = "Error al leer la línea de declaración ";
                    
 		#region read Geometry

		public static IGeometryEntity ReadGeometry(DataRow row, LayerMetadata metadata, int declarationLine)
		{
            try
            {
                GeometryEntity geometry;                
                
                // An empty WKT yields an entity with no shape, and its attributes are still read.
                if (row[WktColumnName].ToString() == "")                
                {
                    geometry = new GeometryEntity(); 
                }
                else 
                {
                    var shape = ReadGeometryFromText(row[WktColumnName].ToString());
                    // The parsed shape takes the layer's metadata SRID, since the WKT text itself
                    // carries none.
                    shape.SRID = metadata.SRID;
                    geometry = new GeometryEntity(shape);                    
                }                
                
                ReadAttributes(geometry, row, metadata);

                return geometry;
            }
            catch (Exception ex)
            {                
                ExceptionHandler.LogException(new Exception(MSG_ReadingError + declarationLine, ex));
            }
            return null;
		}

		#endregion

		#region save croquis wkt

        public static void Save(IGeometryEntity entity, DataRow row, LayerMetadata metadata)
        {
            row[WktColumnName] = SaveGeometryToText(entity.Shape);
            WriteAttributes(entity, row, metadata);
        }

		#endregion

 		#region Lee/escribe una geometr?a en format string

        private static void ReadAttributes(IGeometryEntity entity, DataRow row, LayerMetadata metadata)
        {
            // Produces one value per AttributeInfo in metadata order, with null where the row's
            // table lacks that column.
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
		
		public static void WriteAttributes(IGeometryEntity entity, DataRow row, LayerMetadata metadata)
		{
			for (int i = 0; i < metadata.AttributeInfos.Length; i++)
			{
				AttributeInfo ai = metadata.AttributeInfos[i];
				DataColumn columnDestination = row.Table.Columns[ai.Name];
				if (columnDestination != null)
				{
                    bool isStringType = (columnDestination.DataType == typeof(string));
					// Indexes entity.Attributes by position, so the array must line up with
					// metadata.AttributeInfos.
					var value = ((object[])entity.Attributes)[i];
					// A null becomes an empty string for text columns and DBNull otherwise.
					// Surface values are rounded to whole numbers, with halves going to even.
					if (value == null)
                        value = !isStringType ? DBNull.Value : (object)"";
					else if (ai.IsSurface)
						value = Math.Round(Convert.ToDouble(value));
                    else if (isStringType)
                    {
                        // Only values bound for text columns are reformatted. Decimal types go
                        // through double in invariant culture, so 3.5 is written with a dot. Dates
                        // become ISO-style text with an offset, and booleans are lower-cased to
                        // true or false.
                        Type t = value.GetType();
                        if (Helpers.TypeIsDecimalNumeric(t)) {
                            value = Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture);
                        } else if (t == typeof(DateTime)) {
                            const string DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:sszzz"; //ej: 2010-05-19T13:29:30+02:00;
                            value = Convert.ToDateTime(value).ToString(DATE_TIME_FORMAT);
                        } else if(t == typeof(bool)) {
                            value = value.ToString().ToLowerInvariant();
                        }                        
                    }
					row[ai.Name] = value;
				}
			}
		}
		
        private static IGeometryShape ReadGeometryFromText(string wkt)
		{
            // Keywords are matched by case-insensitive prefix, so leading spaces or an unknown
            // keyword fall through to the exception. The MULTI keywords do not start with the
            // single keywords, so the order of the checks does not change the result.
            if (wkt.StartsWith("POINT", StringComparison.InvariantCultureIgnoreCase))
            {
                return DoublePoint.FromWKT(wkt);
            }
            else if (wkt.StartsWith("MULTIPOINT", StringComparison.InvariantCultureIgnoreCase))
            {
                return DoubleMultiPoint.FromWKT(wkt);
            }
            else if (wkt.StartsWith("LINESTRING", StringComparison.InvariantCultureIgnoreCase))
            {
                return DoubleLine.FromWKT(wkt);
            }
            else if (wkt.StartsWith("MULTILINESTRING", StringComparison.InvariantCultureIgnoreCase))
            {
                return DoubleMultiLine.FromWKT(wkt);
            }
            else if (wkt.StartsWith("POLYGON", StringComparison.InvariantCultureIgnoreCase))
            {
                return DoublePolygon.FromWKT(wkt);
            }
            else if (wkt.StartsWith("MULTIPOLYGON", StringComparison.InvariantCultureIgnoreCase))
            {
                return DoubleMultiPolygon.FromWKT(wkt);
            }
            else
            {
                throw new Exception(string.Format(MSG_InvalidWKT + ": '{0}'", wkt));
            }
		}

		private static string SaveGeometryToText(IGeometryShape shape)
		{
			string text = string.Empty;
            
            // A null or empty shape is written as an empty string, which ReadGeometry turns back
            // into an entity without a shape.
            if (shape == null || shape.IsEmpty) return text;

            // Orientation is fixed on the entity's own shape, with no clone taken first, before
            // ToWKT serialises it.
            if (shape is DoublePolygon){
                CheckPointOrientation((DoublePolygon)shape);
            }else if(shape is DoubleMultiPolygon) {
                DoubleMultiPolygon mPoly = shape as DoubleMultiPolygon;
                foreach (var poly in mPoly) {
					CheckPointOrientation(poly);
                }
            }            
			
			return shape.ToWKT();
		}
		

        /// <summary>
        /// Comprueba que las líneas de los anillos están en el orden adecuado: Exterior CCW, interiores CW
        /// </summary>        
        /// <param name="polygon"></param>
        static void CheckPointOrientation(DoublePolygon polygon)
        {
            // Ring 0 is treated as the exterior and must be counterclockwise, and every later ring
            // must be clockwise.
            for (int i = 0; i < polygon.Count; i++)
            {
                DoubleLine line = polygon[i];
                if (i == 0)
                {  //anillo exterior
                    if (!IsCCW(line))
                    {
                        line.Reverse();
                    }
                }
                else
                {  //anillo interior
                    if (IsCCW(line))
                    {
                        line.Reverse();
                    }
                }
            }            
        }
         
        /// <summary>
        /// <para>Determina si la dirección del primer punto del anillo es colockwise o counterclockwise</para>
        /// </summary>        
        static bool IsCCW(IList<DoublePoint> ring)
        {
            int points = ring.Count;
            // A ring of fewer than four points counts as clockwise, so such an exterior ring gets
            // reversed.
            if (points < 4)
                return false;

            // The loop keeps the first point with the highest Y, because later points with an
            // equal Y do not replace it.
            int imin = 0;
            DoublePoint minxpt = ring[0];
            for (int i = 1; i < points; i++)
            {
                DoublePoint point = ring[i];
                if (point.Y > minxpt.Y)
                {
                    minxpt = point;
                    imin = i;
                }
            }
            // The neighbour indices wrap around on the assumption that the last point repeats the
            // first: before index 0 comes points-2, and after the last index comes 1.
            int j = imin - 1;
            if (j < 0)
                j = points - 2;
            int k = imin + 1;
            if (k >= points)
                k = 1;
            DoublePoint before = ring[j];
            DoublePoint next = ring[k];
            double dx1 = before.X - minxpt.X;
            double dy1 = before.Y - minxpt.Y;
            double dx2 = next.X - minxpt.X;
            double dy2 = next.Y - minxpt.Y;
            // This is the cross product of the edges to the two neighbours. For the square 0,0 1,0
            // 1,1 0,1 0,0, the chosen point is 1,1 with neighbours 1,0 and 0,1, which gives z = 1,
            // so the ring is counterclockwise.
            double z = dx2 * dy1 - dy2 * dx1;

            // When the neighbours are collinear with the chosen point, the result falls back to
            // comparing their X values.
            if (z == 0)
                return before.X > next.X;
            else
                return z > 0d;
        }

        
		#endregion
		

    }
}
