/*
 * Converts lists of geometry entities to and from a tagged binary format, written through
 * SerializationWriter and read back through SerializationReader. Write emits a version and a count
 * of non-null entities. For each entity it then writes a type byte, the ID, an optional SRID, the
 * shape's coordinates and the selected attributes. Read walks the same order, rebuilds a concrete
 * shape from the type byte and stores attributes densely from index 0. Nested shapes are encoded
 * recursively as an element count followed by the elements, down to X/Y pairs. Values are read
 * back purely by position, so any change to the write order must be mirrored in the read path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenlaVo.Common.IO
{
    using Types.Geometry;

    /// <summary>
    /// Stream layout: version, entity count, then each entity as type code, ID, SRID (absent for
    /// None), shape data and attributes. Readers unbox each ReadObject result with an exact
    /// cast, so the boxed types must match: the ID must be a long, counts int and coordinates
    /// double.
    /// </summary>
    public class BinaryGeometrySerializer
    {
        /// <summary>
        /// Written as the first value of every stream. Both Read overloads reject any other value,
        /// so changing it makes data written with the old value unreadable here.
        /// </summary>
        const int version = 0;

        #region public

        /// <summary>
        /// Reads from the stream's current position. Disposing the reader at the end of the using
        /// block also closes the caller's stream, because a BinaryReader built from a stream alone
        /// closes it on dispose.
        /// </summary>
        public static List<IGeometryEntity> Read(Stream stream)
        {
            var geometries = new List<IGeometryEntity>();

            using (var reader = SerializationReader.GetReader(stream))
            {
                var v = reader.ReadObject();

                // ReadObject returns null at end of stream and for an unrecognised tag, so an
                // empty stream yields an empty list rather than an exception.
                if (v == null)
                {
                    return geometries;
                }

                // Unboxing cast: the version must have been written as an int, and any other boxed
                // type throws InvalidCastException.
                var realVersion = (int)v;

                if (realVersion != version)
                {
                    throw new Exception("BinaryGeometrySerializer no soporta version " + realVersion);
                }

                // Unlike the version, the count is not null-checked, so a stream that ends right
                // after the version throws on this cast.
                var count = (int)reader.ReadObject();

                for (int i = 0; i < count; i++)
                {
                    geometries.Add(Read(reader));
                }
            }

            return geometries;
        }
            
        /// <summary>
        /// attributeIndex selects, by position in each entity's Attributes, which values are stored
        /// and in what order. The same selection applies to every entity.
        /// </summary>
        public static byte[] Write(IList<IGeometryEntity> geometries, List<int> attributeIndex)
        {
            using (var writer = SerializationWriter.GetWriter())
            {
                writer.WriteObject(version);
                // Counts only non-null entities, because the per-entity Write writes nothing for
                // null. For example, [a, null, b] writes a count of 2 followed by two records,
                // which is exactly what Read's loop expects.
                writer.WriteObject(geometries.Count(g => g != null));

                foreach (var entity in geometries)
                {
                    Write(writer, entity, attributeIndex);
                }

                writer.BaseStream.Flush();

                // ToArray returns the whole buffer regardless of Position. The cast throws unless
                // GetWriter backs the writer with a MemoryStream.
                return ((MemoryStream)writer.BaseStream).ToArray();
            }
        }

        /// <summary>
        /// Same format as the stream overload, but the version is not null-checked. An empty buffer
        /// makes ReadObject return null, and the int cast then throws instead of returning an empty
        /// list.
        /// </summary>
        public static List<IGeometryEntity> Read(byte[] buf)
        {
            var geometries = new List<IGeometryEntity>();

            using (var reader = SerializationReader.GetReader(buf))
            {
                var realVersion = (int)reader.ReadObject();

                if (realVersion == version)
                {
                    var count = (int)reader.ReadObject();

                    for (var i = 0; i < count; i++)
                    {
                        geometries.Add(Read(reader));
                    }
                }
                else
                {
                    throw new Exception("BinaryGeometrySerializer no soporta version " + realVersion);
                }
            }

            return geometries;
        }
        #endregion

        #region private

        /// <summary>
        /// These three calls define the wire order of one entity record. ReadEntityData reads type,
        /// ID, SRID and shape, and ReadEntityAttributes then reads the attribute block.
        /// </summary>
        private static void Write(SerializationWriter writer, IGeometryEntity entity, ICollection<int> attributeIndex)
        {
            if (entity == null)
            {
                return;
            }

            WriteEntityData(writer, entity);
            WriteEntityGeometry(entity, writer);
            WriteEntityAttributes(writer, entity, attributeIndex);
        }

        private static void WriteEntityData(SerializationWriter writer, IGeometryEntity entity)
        {
            // ToByte returns a byte, so the tag stored is a byte, which is what the (byte) cast in
            // ReadEntityData requires.
            writer.WriteObject(ToByte(entity.Type));
            writer.WriteObject(entity.ID);

            // The reader expects an SRID for every type except None, so Shape must be
            // non-null for exactly those types.
            if (entity.Shape != null)
            {
                writer.WriteObject(entity.Shape.SRID);
            }
        }

        /// <summary>
        /// None has no case, so no coordinates are written for it, and the reader reads none.
        /// </summary>
        private static void WriteEntityGeometry(IGeometryEntity entity, SerializationWriter writer)
        {
            switch (entity.Type)
            {
                case GeometryType.Point:
                    Write(writer, entity.Shape as DoublePoint);
                    break;
                case GeometryType.Line:
                    Write(writer, entity.Shape as DoubleLine);
                    break;
                case GeometryType.Polygon:
                    Write(writer, entity.Shape as DoublePolygon);
                    break;
                case GeometryType.MultiPoint:
                    Write(writer, entity.Shape as DoubleMultiPoint);
                    break;
                case GeometryType.MultiLine:
                    Write(writer, entity.Shape as DoubleMultiLine);
                    break;
                case GeometryType.MultiPolygon:
                    Write(writer, entity.Shape as DoubleMultiPolygon);
                    break;
            }
        }

        /// <summary>
        /// Writes the count, then Attributes[at] for each index in iteration order. Duplicate
        /// indexes are written twice, and an index outside Attributes throws. With index [2, 0], an
        /// entity with Attributes [a, b, c] is written as 2, c, a and read back as [c, a]. A null
        /// or empty index list still writes a count of 0 for the reader.
        /// </summary>
        private static void WriteEntityAttributes(SerializationWriter writer, IGeometryEntity entity, ICollection<int> attributeIndex)
        {
            if (attributeIndex != null && attributeIndex.Count > 0)
            {
                writer.WriteObject(attributeIndex.Count);

                foreach (var at in attributeIndex)
                {
                    writer.WriteObject(entity.Attributes[at]);
                }
            }
            else
            {
                writer.WriteObject(0);
            }
        }

        /// <summary>
        /// The geometry is consumed inside ReadEntityData, so after that call the reader sits at
        /// the attribute count.
        /// </summary>
        private static IGeometryEntity Read(SerializationReader reader)
        {
            var entity = ReadEntityData(reader);

            ReadEntityAttributes(reader, entity);

            return entity;
        }

        private static IGeometryEntity ReadEntityData(SerializationReader reader)
        {
            // The type code must be boxed as a byte. A byte above 6 makes FromByte throw.
            var type = FromByte((byte) reader.ReadObject());
            long id = (long)          reader.ReadObject();
            // None carries no SRID on the wire, so srid stays 0 and no shape is built.
            var srid = 0;

            if (type != GeometryType.None)
            {
                srid = (int)          reader.ReadObject();
            }

            IGeometryShape shape = null;

            // Each case creates the concrete shape with the SRID and fills it in place. None
            // leaves shape null, so the entity is returned without geometry.
            switch (type)
            {
                case GeometryType.Point:
                    shape = new DoublePoint(srid);
                    Read(reader, shape as DoublePoint);
                    break;
                case GeometryType.Line:
                    shape = new DoubleLine(srid);
                    Read(reader, shape as DoubleLine);
                    break;
                case GeometryType.Polygon:
                    shape = new DoublePolygon(srid);
                    Read(reader, shape as DoublePolygon);
                    break;
                case GeometryType.MultiPoint:
                    shape = new DoubleMultiPoint(srid);
                    Read(reader, shape as DoubleMultiPoint);
                    break;
                case GeometryType.MultiLine:
                    shape = new DoubleMultiLine(srid);
                    Read(reader, shape as DoubleMultiLine);
                    break;
                case GeometryType.MultiPolygon:
                    shape = new DoubleMultiPolygon(srid);
                    Read(reader, shape as DoubleMultiPolygon);
                    break;
                case GeometryType.None:
                    break;
            }

            // Only the ID is set here; Attributes are filled afterwards by ReadEntityAttributes.
            return new GeometryEntity(shape){ID = id};
        }

        private static void ReadEntityAttributes(SerializationReader reader, IGeometryEntity entity)
        {
            var countAtt = (int)reader.ReadObject();

            // Every attribute occupies at least its one-byte type tag, so a count larger than the
            // bytes left cannot be valid. For example, 10 bytes remaining and a count of 1,000,000
            // is rejected before the array is allocated. On non-seekable streams only the sign is
            // checked.
            if (countAtt < 0 ||
                (reader.BaseStream.CanSeek && countAtt > reader.BaseStream.Length - reader.BaseStream.Position))
            {
                throw new InvalidDataException("Número de atributos inválido: " + countAtt);
            }

            // Attributes are stored densely from index 0, whatever indices they came from when
            // written.
            entity.Attributes = new object[countAtt];

            for (int j = 0; j < countAtt; j++)
            {
                // Each slot keeps whatever boxed type ReadObject produced. A truncated stream
                // gives null for the remaining slots rather than an error.
                entity.Attributes[j] = reader.ReadObject();
            }
        }

        /// <summary>
        /// Codes 0 to 6 are the persisted type tags and must stay the inverse of FromByte;
        /// renumbering breaks existing data.
        /// </summary>
        private static byte ToByte(GeometryType type)
        {
            switch (type)
            {
                case GeometryType.None:
                    return 0;
                case GeometryType.Point:
                    return 1;
                case GeometryType.Line:
                    return 2;
                case GeometryType.Polygon:
                    return 3;
                case GeometryType.MultiPoint:
                    return 4;
                case GeometryType.MultiLine:
                    return 5;
                case GeometryType.MultiPolygon:
                    return 6;
            }

            throw new Exception("GeometryType {0} inválido");
        }

        /// <summary>
        /// Inverse of ToByte; any other byte throws.
        /// </summary>
        private static GeometryType FromByte(byte type)
        {
            switch (type)
            {
                case 0:
                    return GeometryType.None;
                case 1:
                    return GeometryType.Point;
                case 2:
                    return GeometryType.Line;
                case 3:
                    return GeometryType.Polygon;
                case 4:
                    return GeometryType.MultiPoint;
                case 5:
                    return GeometryType.MultiLine;
                case 6:
                    return GeometryType.MultiPolygon;
            }

            throw new Exception("GeometryType {0} inválido");
        }

        private static void Write(SerializationWriter writer, DoublePoint point)
        {
            // X is written before Y, and Read(DoublePoint) must use the same order.
            writer.WriteObject(point.X);
            writer.WriteObject(point.Y);
        }

        private static void Read(SerializationReader reader, DoublePoint point)
        {
            // Both coordinates must have been boxed as double; a value tagged as float or int
            // throws InvalidCastException.
            point.X = (double)reader.ReadObject();
            point.Y = (double)reader.ReadObject();
        }

        private static void Write(SerializationWriter writer, ICollection<DoublePoint> line)
        {
            // The count comes first so the reader knows how many points follow; an empty
            // collection writes just 0.
            writer.WriteObject(line.Count);

            foreach (var point in line)
            {
                Write(writer, point);
            }
        }

        private static void Read(SerializationReader reader, ICollection<DoublePoint> line)
        {
            // Appends to the given collection. Each point is created with the parameterless
            // constructor, so only the outer shape receives the SRID.
            var n = (int)reader.ReadObject();

            for (int i = 0; i < n; i++)
            {
                var p = new DoublePoint();
                Read(reader, p);
                line.Add(p);
            }
        }

        private static void Write(SerializationWriter writer, ICollection<DoubleLine> polygon)
        {
            writer.WriteObject(polygon.Count);

            foreach (var line in polygon)
            {
                Write(writer, line);
            }
        }

        private static void Read(SerializationReader reader, ICollection<DoubleLine> polygon)
        {
            var n = (int)reader.ReadObject();

            for (int i = 0; i < n; i++)
            {
                // Inner lines are also built without an SRID and are filled by the point-list
                // reader. A polygon is therefore a line count, and each line is a point count
                // followed by X/Y pairs.
                var line = new DoubleLine();
                Read(reader, line);
                polygon.Add(line);
            }
        }

        private static void Write(SerializationWriter writer, ICollection<DoublePolygon> multiPolygon)
        {
            writer.WriteObject(multiPolygon.Count);

            foreach (var polygon in multiPolygon)
            {
                Write(writer, polygon);
            }
        }

        private static void Read(SerializationReader reader, ICollection<DoublePolygon> multiPolygon)
        {
            var n = (int)reader.ReadObject();

            for (int i = 0; i < n; i++)
            {
                // The nesting is three levels deep: a polygon count, then a line count per
                // polygon, then a point count per line.
                var p = new DoublePolygon();
                Read(reader, p);
                multiPolygon.Add(p);
            }
        }
        #endregion
    }
}
