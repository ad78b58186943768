/*
 * Converts geometries to and from two text layouts and reads them back from the clipboard.
 * AsTextED50FromDatabaseSRID writes a type digit, datum and UTM zone header before the geometry's
 * own text, and FromTextED50ToDatabaseSRID reads that layout; GrometriesFromClipboard applies the
 * reader to each clipboard line. AsDinanetWKT and GeometriesFromClipboard instead use a datum
 * prefix with Well-Known Text through SqlGeometry. Every member is static and no state is shared.
 */
using System;
using System.Text;
using Microsoft.SqlServer.Types;
using System.Windows.Forms;

namespace Bratetia.Geometry
{
    public class GeoUtils
    {
        public GeoUtils()
        {
        }

        /// <summary>
        /// The first character picks the geometry: 1 area, 2 line, 3 point. Any other digit returns
        /// null, and a non-digit makes Int16.Parse throw.
        /// </summary>
        static public IGeometry  FromTextED50ToDatabaseSRID(string str)
        {
            string typeAsInt = str.Substring(0, 1);
            Int16 type = Int16.Parse(typeAsInt);

            IGeometry ig = null;
            if (type == 1)
            {
                ig = new GArea();
            }
            else if (type == 2)
            {
                ig = new GLine();
            }
            else if (type == 3)
            {
                ig = new GPoint();
            }
            if (ig != null)
            {
                // The zone is read from after the first ';' up to '|'. Text written by
                // AsTextED50FromDatabaseSRID has the datum name there too, so a leading "ED50"
                // is dropped before the zone is converted.
                string[] strings1 = str.Split('|');
                // For "1;ED5030|..." the '|' split gives "1;ED5030", the ';' split gives "ED5030",
                // and the zone becomes 30. Only the text between the first and second '|' reaches
                // the geometry.
                string[] strings2 = strings1[0].Split(';');
                string zoneText = strings2[1].StartsWith("ED50") ? strings2[1].Substring(4) : strings2[1];
                Int16 utmZone = Convert.ToInt16(zoneText);
                ig.FromTextED50ToDatabaseSRID(strings1[1], utmZone);
                return ig;    
            }
            return null;
        }

        /// <summary>
        /// The zone comes from the geometry's bounding box, and the same zone is passed to the
        /// geometry so its coordinates agree with the header.
        /// </summary>
        static public string AsTextED50FromDatabaseSRID(IGeometry ig)
        {
            UtmProjector utmProjector = UtmProjector.GetInstance();
            Int16 utmZone = utmProjector.GetUtmZone(ig.Box);
            StringBuilder builder = new StringBuilder();
            // The digit is 4 minus the numeric type value, so with zone 30 the header reads like
            // "1;ED5030|".
            StringBuilder builder1 = builder.Append((4 - (int)ig.Type).ToString() + ";ED50");
            StringBuilder builder2 = builder.Append(utmZone.ToString() + "|");
            builder.Append(ig.AsTextED50FromDatabaseSRID(utmZone));
            return builder.ToString();
        }



        /// <summary>
        /// The datum label comes from the datum found at the centroid, then a fixed ZONE_30 label,
        /// then WKT, e.g. "|ED50_UTM_ZONE_30|POLYGON ((...))". Any other datum adds no prefix, so
        /// the text starts with "ZONE_30|".
        /// </summary>
        static public string AsDinanetWKT(IGeometry ig)
        {
            Bratetia.CoordinateSystem.Datum datum = Bratetia.Geometry.UtmProjector.GetDatum(new  GPoint(ig.Centroid));
            StringBuilder builder = new StringBuilder();
            
            if (datum is Bratetia.CoordinateSystem.DatumED50)
            {
                StringBuilder builderED50 = builder.Append("|ED50_UTM_");
            }
            else if (datum is Bratetia.CoordinateSystem.DatumWGS84)
            {
                StringBuilder builderWGS84 = builder.Append("|WGS84_UTM_");
            }
            else if (datum is Bratetia.CoordinateSystem.DatumETRS89)
            {
                builder.Append("|ETRS89_UTM_");
            }

            StringBuilder builderWKT = builder.Append("ZONE_30|");

            SqlGeometry sg = PolyBoolOp.IGeometryToSqlGeometry(ig.AsStandardGeo(), false);
            builder.Append(sg.ToString());
            return builder.ToString();
        }

        /// <summary>
        /// Returns an empty collection unless there is clipboard text whose first line is
        /// DINANET_WKT and whose second line is exactly one of the three datum prefixes.
        /// </summary>
        static public GeometryCollection GeometriesFromClipboard()
        {
            GeometryCollection geometryCollection = new GeometryCollection();
            GeometryCollection geometryCollectionInDinanetFormat = new GeometryCollection();
            string dataFromClipboard = (string)Clipboard.GetDataObject().GetData(DataFormats.Text);
            if (dataFromClipboard != null)
            {
                string[] strings1 = dataFromClipboard.Split('\n');
                if (strings1[0] == "DINANET_WKT")
                {
                    // Only the second line is checked for a datum prefix. After that, lines
                    // alternate: an SRID line followed by a WKT line.
                    if (strings1[1] == "|ED50_UTM_" || strings1[1] == "|WGS84_UTM_" || strings1[1] == "|ETRS89_UTM_")
                    {
                        for (int i = 3; i < strings1.Length; i += 2)
                        {
                            // Int32.Parse throws if the SRID line is not a bare number.
                            SqlGeometry sg = SqlGeometry.STGeomFromText(new System.Data.SqlTypes.SqlChars(strings1[i].ToCharArray()), Int32.Parse(strings1[i - 1]));
                            geometryCollection = PolyBoolOp.SqlGeometryToGeometryCollection(sg, false);
                            foreach (IGeometry geometry in geometryCollection)
                            {
                                // Each part of every WKT line is converted to the Dinanet form, so
                                // the result gathers the parts from all lines.
                                geometryCollectionInDinanetFormat.Add(geometry.AsDinanetGeo());
                            }
                        }
                    }
                }
            }
            return geometryCollectionInDinanetFormat;
        }


        /// <summary>
        /// Reads one line per geometry after the DINANET_WKT header, in the layout of
        /// AsTextED50FromDatabaseSRID. Empty lines, such as one left by a trailing newline, are
        /// skipped. A line whose type digit is not 1 to 3 adds a null entry.
        /// </summary>
        static public GeometryCollection GrometriesFromClipboard()
        {
            GeometryCollection geometryCollection = new GeometryCollection();
            string dataFromClipboard = (string)Clipboard.GetDataObject().GetData(DataFormats.Text);
            if (dataFromClipboard != null)
            {
                string[] strings = dataFromClipboard.Split('\n');
                if (strings[0] == "DINANET_WKT")
                {
                    for (int i = 1; i < strings.Length; i ++)
                    {
                        if (strings[i].Length == 0)
                            continue;
                        geometryCollection.Add(FromTextED50ToDatabaseSRID(strings[i]));
                    }
                }
            }
            return geometryCollection;
        }
    }
}
