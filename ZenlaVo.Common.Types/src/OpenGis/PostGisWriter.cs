/*
 * Encodes geometry shapes as little-endian EWKB. Write(geometry, stream) decides once whether the
 * top-level SRID is written, then WriteGeometry writes the header and the body. Multi geometries
 * write each part with a full header but no SRID. The Z and M flags of the outer geometry are
 * applied to every part and point. The BinaryWriter is never disposed, so the caller's stream
 * stays open; the byte-array overload buffers everything in a MemoryStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Vector.OpenGis
{
    /// <summary>
    /// Escribe geometrías en EWKB de PostGIS (little endian, banderas Z y M, y SRID salvo que
    /// <see cref="IgnoreGeometrySRID"/> esté activo o el SRID sea 0, en cuyo caso es WKB plano
    /// si no hay Z ni M).
    /// </summary>
    public class PostGisWriter : IWkbWriter
    {
        /// <summary>
        /// No escribir el SRID de la geometría (cuando la base de datos lo pone aparte)
        /// </summary>
        public bool IgnoreGeometrySRID { get; set; }

        public byte[] Write(IGeometryShape geometry)
        {
            using (var stream = new MemoryStream())
            {
                Write(geometry, stream);
                // Write has already flushed the writer, so ToArray sees every byte.
                return stream.ToArray();
            }
        }

        public void Write(IGeometryShape geometry, Stream stream)
        {
            // The writer is not disposed, so the stream stays open for the caller. The Flush at
            // the end is what pushes the buffered bytes through.
            var writer = new BinaryWriter(stream);
            // For example, SRID 4326 with IgnoreGeometrySRID false sets the flag and writes the
            // SRID. SRID 0, or the property set to true, leaves both out.
            bool withSrid = !IgnoreGeometrySRID && geometry.SRID != 0;
            // Z and M come from the outer geometry and are passed down unchanged, so every point
            // is written with the same number of fields.
            WriteGeometry(writer, geometry, withSrid, geometry.HasZ, geometry.HasM);
            writer.Flush();
        }

        private static void WriteGeometry(BinaryWriter writer, IGeometryShape geometry, bool withSrid, bool hasZ, bool hasM)
        {
            uint typeCode;
            switch (geometry.Type)
            {
                case GeometryType.Point: typeCode = WkbGeometryType.Point; break;
                case GeometryType.Line: typeCode = WkbGeometryType.LineString; break;
                case GeometryType.Polygon: typeCode = WkbGeometryType.Polygon; break;
                case GeometryType.MultiPoint: typeCode = WkbGeometryType.MultiPoint; break;
                case GeometryType.MultiLine: typeCode = WkbGeometryType.MultiLineString; break;
                case GeometryType.MultiPolygon: typeCode = WkbGeometryType.MultiPolygon; break;
                default:
                    throw new NotSupportedException(string.Format("Tipo de geometría no soportado: {0}", geometry.Type));
            }
            // For a point with Z and an SRID, the code is 1 | 0x80000000 | 0x20000000 =
            // 0xA0000001, which PostGisReader decodes back to a point with Z and an SRID.
            if (hasZ) typeCode |= WkbGeometryType.ZFlag;
            if (hasM) typeCode |= WkbGeometryType.MFlag;
            if (withSrid) typeCode |= WkbGeometryType.SridFlag;

            // BinaryWriter always writes little endian, so byte-order marker 1 matches the uint
            // and double values that follow.
            writer.Write((byte)1);
            writer.Write(typeCode);
            // The SRID follows the type code directly, which is where the reader looks for it when
            // the flag is set.
            if (withSrid)
                writer.Write(geometry.SRID);

            // The first switch has already rejected unsupported types, so every type that reaches
            // here has a case.
            switch (geometry.Type)
            {
                case GeometryType.Point:
                    WritePoint(writer, (DoublePoint)geometry, hasZ, hasM);
                    break;
                case GeometryType.Line:
                    WritePoints(writer, (DoubleLine)geometry, hasZ, hasM);
                    break;
                case GeometryType.Polygon:
                    WriteRings(writer, (DoublePolygon)geometry, hasZ, hasM);
                    break;
                case GeometryType.MultiPoint:
                    WriteParts(writer, (DoubleMultiPoint)geometry, hasZ, hasM);
                    break;
                case GeometryType.MultiLine:
                    WriteParts(writer, (DoubleMultiLine)geometry, hasZ, hasM);
                    break;
                case GeometryType.MultiPolygon:
                    WriteParts(writer, (DoubleMultiPolygon)geometry, hasZ, hasM);
                    break;
            }
        }

        /// <summary>
        /// Las partes de una multigeometría llevan su propia cabecera, sin SRID
        /// </summary>
        private static void WriteParts<T>(BinaryWriter writer, List<T> parts, bool hasZ, bool hasM) where T : IGeometryShape
        {
            // The part count is written as a uint ahead of the parts, in the position where the
            // reader expects it.
            writer.Write((uint)parts.Count);
            foreach (var part in parts)
                WriteGeometry(writer, part, false, hasZ, hasM);
        }

        private static void WriteRings(BinaryWriter writer, DoublePolygon polygon, bool hasZ, bool hasM)
        {
            writer.Write((uint)polygon.Count);
            // Each ring is written as a point count followed by its points, with no header, just
            // like a line.
            foreach (var ring in polygon)
                WritePoints(writer, ring, hasZ, hasM);
        }

        private static void WritePoints(BinaryWriter writer, DoubleLine line, bool hasZ, bool hasM)
        {
            writer.Write((uint)line.Count);
            foreach (var point in line)
                WritePoint(writer, point, hasZ, hasM);
        }

        private static void WritePoint(BinaryWriter writer, DoublePoint point, bool hasZ, bool hasM)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
            // Z and M are written only when the header flags say so, so the number of fields per
            // point matches what the header promises.
            if (hasZ) writer.Write(point.Z);
            if (hasM) writer.Write(point.M);
        }
    }
}
