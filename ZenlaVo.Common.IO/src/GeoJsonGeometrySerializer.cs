/*
 * Converts geometry entities to and from GeoJSON FeatureCollection text, optionally reading
 * gzip-compressed UTF-8 bytes. Reading parses the JSON dynamically, takes one SRID from the
 * collection's "crs" block, and builds each feature's shape through ReadShape, which hands off to
 * per-type readers that all reduce to building points from coordinate pairs. Writing builds nested
 * dictionaries and lists that JsonConvert serializes: a single crs taken from the first entity
 * that has a shape, then one Feature per entity, with coordinates produced by recursing through
 * list-like shapes down to points. Attributes are plain object arrays matched to names by position
 * or by metadata lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using System.IO;
using System.IO.Compression;

namespace ZenlaVo.Common.IO
{
    public class GeoJsonGeometrySerializer
    {
        /// <summary>
        /// Builds the JSON text with WriteAsSTring and returns its UTF-8 bytes; the gzip path in
        /// Read is not mirrored here, so the output is never compressed.
        /// </summary>
        public static byte[] Write(IList<IGeometryEntity> geometries, IEnumerable<IPropertyDataInfo> attributes, LayerMetadata metadata)
        {
           var content = WriteAsSTring(geometries, attributes, metadata);
           return System.Text.Encoding.UTF8.GetBytes(content);
        }

        /// <summary>
        /// When isGzip is set, the whole buffer is inflated into memory before decoding, so buf is
        /// replaced by the decompressed bytes and the same UTF-8 path is used either way.
        /// </summary>
        public static IList<IGeometryEntity> Read(byte[] buf, bool isGzip = false)
        {
            if(isGzip)
            {

                using (MemoryStream compressedFileStream = new MemoryStream(buf))
                using (MemoryStream originalData = new MemoryStream())
                {
                    compressedFileStream.Position = 0;
                    using (GZipStream decompressionStream = new GZipStream(compressedFileStream, CompressionMode.Decompress))
                    {
                        decompressionStream.CopyTo(originalData);
                        decompressionStream.Close();
                    }
                    // Read only after the GZipStream block has ended, so every decompressed byte
                    // has already been copied into originalData.
                    buf = originalData.ToArray();
                }
            }
            return Read(System.Text.Encoding.UTF8.GetString(buf));
        }

        public static IList<IGeometryEntity> Read(string geoJson)
        {
            // Parsed without a schema, so missing members only fail when first touched, for
            // example a collection with no "features" member fails in the loop below.
            dynamic data = JsonConvert.DeserializeObject(geoJson);

            var entities = new List<IGeometryEntity>();
            // Stays 0 when the input has no "crs" member; the SRID is read once and applied to
            // every shape in the collection.
            var srid = 0;
            if (data.crs != null)
                srid = (int)data.crs.properties.code.Value;
            
            foreach(dynamic f in data.features)
            {
                var geomentry = ReadShape(f.geometry, srid);
                var properties = ReadAttributes(f.properties);

                var entity = new GeometryEntity(geomentry);
                // Taken as-is from the feature, so it is null when the feature has no "id".
                entity.ID = f.id;
                entity.Attributes = properties;
                entities.Add(entity);
            }

            return entities;
        }


        /// <summary>
        /// Returns null both for a null geometry and for any type name outside the six GeoJSON
        /// types handled, so such features are still added, only without a shape.
        /// </summary>
        static IGeometryShape ReadShape(dynamic geometry, int srid) 
        {
            if (geometry == null)
                return null;

            var type = (string)geometry.type.Value;

            switch(type)
            {
                case "Point":
                    return (IGeometryShape)ReadPoint(geometry.coordinates, srid);
                case "MultiPoint":
                    return (IGeometryShape)ReadMultiPoint(geometry.coordinates, srid);
                case "LineString":
                    return (IGeometryShape)ReadLine(geometry.coordinates, srid);
                case "MultiLineString":
                    return (IGeometryShape)ReadMultiLine(geometry.coordinates, srid);
                case "Polygon":
                    return (IGeometryShape)ReadPolygon(geometry.coordinates, srid);
                case "MultiPolygon":
                    return (IGeometryShape)ReadMultiPolygon(geometry.coordinates, srid);
                default: 
                    return null;
            }
        }

        /// <summary>
        /// Each element of coordinates is a polygon's ring array, so a MultiPolygon is read as a
        /// list of polygons built by ReadPolygon.
        /// </summary>
        static DoubleMultiPolygon ReadMultiPolygon(dynamic coordinates, int srid)
        {
            var multiPoly = new DoubleMultiPolygon(srid);
            foreach(var poly in coordinates)
            {
                var p = ReadPolygon(poly, srid);
                multiPoly.Add(p);
            }
            return multiPoly;
        }

        /// <summary>
        /// Each ring becomes a DoubleLine added in input order, so the first ring stays first,
        /// which GeoJSON uses for the outer boundary.
        /// </summary>
        static DoublePolygon ReadPolygon(dynamic coordinates, int srid)
        {
            var poly = new DoublePolygon(srid);
            foreach (var ring in coordinates)
            {
                var r = ReadLine(ring, srid);
                poly.Add(r);
            }
            return poly;
        }

        static DoubleMultiLine ReadMultiLine(dynamic coordinates, int srid)
        {
            var multiline = new DoubleMultiLine(srid);
            foreach (var linestring in coordinates)
            {
                var line = ReadLine(linestring, srid);
                multiline.Add(line);
            }
            return multiline;
        }


        /// <summary>
        /// Only the first two numbers of each position are read, so [1.5, 2.0, 30] gives a point at
        /// (1.5, 2.0) and the third value is dropped.
        /// </summary>
        static DoubleLine ReadLine(dynamic coordinates, int srid)
        {
            var line = new DoubleLine(srid);
            foreach (var c in coordinates)
            {
                var x = c[0].Value;
                var y = c[1].Value;
                var pt = new DoublePoint(srid, x, y);
                line.Add(pt);
            }
            return line;
        }

        static DoubleMultiPoint ReadMultiPoint(dynamic coordinates, int srid)
        {
            var multiPoints = new DoubleMultiPoint(srid);
            foreach(var c in coordinates)
            {
                var x = c[0].Value;
                var y = c[1].Value;
                var pt = new DoublePoint(srid, x, y);
                multiPoints.Add(pt);
            }
            return multiPoints;
        }

        /// <summary>
        /// Reads a single position such as [10, 20] into one point carrying the collection's SRID.
        /// </summary>
        static DoublePoint ReadPoint(dynamic coordinates, int srid)
        {
            var x = coordinates[0].Value;
            var y = coordinates[1].Value;
            return new DoublePoint(srid, x, y);
        }




        /// <summary>
        /// Keeps only the values, in the order the properties object lists them, and drops the
        /// names; writing later restores names by position, so a reordered properties object shifts
        /// values to the wrong names.
        /// </summary>
        static object[] ReadAttributes(dynamic properties)
        {
            var attributes = new List<object>();
            foreach(dynamic attr in properties)
            {
                var v = (object)attr.Value.Value;
                attributes.Add(v);
            }
            return attributes.ToArray();
        }


        /// <summary>
        /// The "crs" entry is added at most once, from the first entity with a shape, so if
        /// entities carry different SRIDs only that first one is written; with no shapes at all no
        /// crs is written and Read falls back to SRID 0.
        /// </summary>
        public static string WriteAsSTring(IList<IGeometryEntity> entities, IEnumerable<IPropertyDataInfo> attributes, LayerMetadata metadata)
        {
            var graphics = new Dictionary<string, object>
            {
                {"type", "FeatureCollection"},
            };

            foreach (var e in entities)
            {
                if (e.Shape != null)
                {
                    var epsg = e.Shape.SRID;

                    var properties = new Dictionary<string, object>
                        {
                            {"code", epsg},
                        };

                    var crs = new Dictionary<string, object>
                        {
                            {"type", "EPSG"},
                            {"properties", properties},
                        };
                    graphics.Add("crs", crs);
                    break;
                }
                
            }
            graphics.Add("features", GetFeatures(entities, attributes, metadata));
            return JsonConvert.SerializeObject(graphics);
        }

        /// <summary>
        /// Each entity becomes one Feature in input order, including entities whose shape is null,
        /// which get a null geometry.
        /// </summary>
        static object GetFeatures(IEnumerable<IGeometryEntity> entities, IEnumerable<IPropertyDataInfo> attributes, LayerMetadata metadata)
        {
            if (entities == null)
                return null;
            var geometries = new List<object>();

            foreach (var e in entities)
            {
                var obj = new Dictionary<string, object>
                    {
                        { "type", "Feature" },
                        { "id", e.ID},
                        { "geometry", GetGeometry(e) },
                        { "properties", GetProperties(e.Attributes, attributes, metadata) }
                    };
                
                geometries.Add(obj);
            }
            return geometries;
        }

        /// <summary>
        /// Without metadata, values are taken by position: with property infos A, B, C and
        /// attributes [1, 2, 3] the result is {A:1, B:2, C:3}. With metadata, each name is looked
        /// up by IndexOfAttribute and a result of -1 gives null. Returns null when either input
        /// array is null.
        /// </summary>
        static object GetProperties(object[] attributes, IEnumerable<IPropertyDataInfo> propertyDataInfos, LayerMetadata metadata)
        {
            if (attributes == null || propertyDataInfos == null)
                return null;
            var geometries = new Dictionary<string, object>();
            var i = 0;
            foreach(var pdi in propertyDataInfos)
            {
                var name = pdi.Name;
                object val;
                if(metadata == null)
                    val = attributes[i++];
                else
                {
                    var indexOfAttribute = metadata.IndexOfAttribute(pdi.Name);
                    if (indexOfAttribute == -1)
                        val = null;
                    else
                        val = attributes[indexOfAttribute];
                }

                // Dictionary.Add throws ArgumentException if two property infos share a name.
                if(!string.IsNullOrWhiteSpace(name))
                    geometries.Add(name, val);
            }
            return geometries;
        }


        static object GetGeometry(IGeometryEntity entity)
        {
            if (entity.Shape == null)
                return null;

            // The type string comes from the entity's Type while the coordinates come from its
            // Shape, so the two must agree for the written geometry to read back as the same kind.
            var goeometry = new Dictionary<string, object>
                {
                    { "type", GetGeometryType(entity.Type) },
                    { "coordinates", GetCoordinates(entity.Shape) }
                };

            return goeometry;
        }

        /// <summary>
        /// Recurses through any shape that is an IList until it reaches points, so a polygon
        /// becomes a list of rings and each ring a list of [x, y] pairs; a shape that is neither a
        /// point nor a list gives an empty list.
        /// </summary>
        static object GetCoordinates(IGeometryShape shape)
        {
            if (shape == null)
                return null;
            var coordinates = new List<object>();

            if (shape is DoublePoint)
            {
                return GetCoordinates(shape as DoublePoint);
            }else if(shape is IList) 
            {
                var items = shape as IList;
                for(int i = 0; i < items.Count; i++)
                {
                     // An item that is not an IGeometryShape becomes null through the cast and is
                     // written as a null entry.
                     coordinates.Add(GetCoordinates(items[i] as IGeometryShape));
                }  
            }
            return coordinates;
        }

        /// <summary>
        /// Turns a sequence of points into a list of [x, y] pairs, one per point in enumeration
        /// order.
        /// </summary>
        static object GetCoordinates(IEnumerable<DoublePoint> points)
        {
            var coordinates = new List<object>();
            foreach(var pt in points)
            {
                coordinates.Add(GetCoordinates(pt));
            }
            return coordinates;
        }

        static object GetCoordinates(DoublePoint pt)
        {
            // Only X and Y are written, matching the two values the readers take back.
            return new List<double> { pt.X, pt.Y};
        }


        /// <summary>
        /// Line and MultiLine are renamed to their GeoJSON names; every other value is written as
        /// its enum name, which ReadShape accepts only if it equals one of the GeoJSON type names
        /// it switches on.
        /// </summary>
        static string GetGeometryType(GeometryType type)
        {
            switch (type)
            {
                case GeometryType.Line:
                    return "LineString";
                case GeometryType.MultiLine:
                    return "MultiLineString";
                default:
                    return type.ToString();
            }
        }
    }
}
