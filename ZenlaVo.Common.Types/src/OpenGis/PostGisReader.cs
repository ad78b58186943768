/*
 * Decodes WKB and PostGIS EWKB bytes into geometry shapes. Both public Read overloads end in
 * ReadGeometry, which reads one header (a byte-order byte, a type code and an optional SRID). It
 * works out the Z and M flags from either the EWKB high bits or the ISO thousands, then dispatches
 * on the base type. Multi types read a part count and call ReadGeometry again for each part,
 * because every part carries its own header. Points, lines and rings have no header of their own
 * and read raw coordinates using the header state held in a Dimensions instance.
 */
using System;
using System.IO;
using System.Text;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Vector.OpenGis
{
    /// <summary>
    /// Lee geometrías en WKB (OGC e ISO, con Z y M) y en EWKB de PostGIS (con SRID). Los tipos
    /// que no tienen forma aquí (colecciones, curvas) dan NotSupportedException.
    /// </summary>
    public class PostGisReader : IWkbReader
    {
        public IGeometryShape Read(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return Read(stream);
            }
        }

        public IGeometryShape Read(Stream stream)
        {
            // leaveOpen is true, so disposing the reader leaves the caller's stream open. The
            // encoding is never used, because only raw bytes are read.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                return ReadGeometry(reader, 0);
            }
        }

        private static IGeometryShape ReadGeometry(BinaryReader reader, int parentSrid)
        {
            // Any byte other than 1 is read as big endian, and this choice holds for the rest of
            // this header and its coordinates.
            bool littleEndian = reader.ReadByte() == 1;
            uint typeCode = ReadUInt32(reader, littleEndian);

            bool hasZ = (typeCode & WkbGeometryType.ZFlag) != 0;
            bool hasM = (typeCode & WkbGeometryType.MFlag) != 0;
            // A part of a multi geometry inherits its parent's SRID unless its own header sets the
            // SRID flag.
            int srid = parentSrid;
            if ((typeCode & WkbGeometryType.SridFlag) != 0)
                srid = (int)ReadUInt32(reader, littleEndian);

            // ISO WKB: 1000 Z, 2000 M, 3000 ZM added to the base type
            uint baseType = typeCode & 0x0FFFFFFF;
            // The mask clears the Z, M and SRID flag bits before the ISO check. For example,
            // 0xA0000001 masks to 1, which is a point with Z and an SRID. ISO code 1003 gives 1003
            // / 1000 = 1, so hasZ is set, and 1003 % 1000 = 3 makes it a polygon.
            switch (baseType / 1000)
            {
                case 1: hasZ = true; break;
                case 2: hasM = true; break;
                case 3: hasZ = true; hasM = true; break;
            }
            baseType %= 1000;

            var dims = new Dimensions { LittleEndian = littleEndian, HasZ = hasZ, HasM = hasM, Srid = srid };
            // Any other base type, for example 7, falls to the default and throws.
            switch (baseType)
            {
                case WkbGeometryType.Point:
                    return ReadPoint(reader, dims);
                case WkbGeometryType.LineString:
                    return ReadLine(reader, dims);
                case WkbGeometryType.Polygon:
                    return ReadPolygon(reader, dims);
                case WkbGeometryType.MultiPoint:
                {
                    var multi = new DoubleMultiPoint(srid);
                    uint count = ReadUInt32(reader, littleEndian);
                    // If a part decodes to a different shape than the collection expects, the cast
                    // throws InvalidCastException.
                    for (uint i = 0; i < count; i++)
                        multi.Add((DoublePoint)ReadGeometry(reader, srid));
                    return multi;
                }
                case WkbGeometryType.MultiLineString:
                {
                    var multi = new DoubleMultiLine(srid);
                    uint count = ReadUInt32(reader, littleEndian);
                    for (uint i = 0; i < count; i++)
                        multi.Add((DoubleLine)ReadGeometry(reader, srid));
                    return multi;
                }
                case WkbGeometryType.MultiPolygon:
                {
                    var multi = new DoubleMultiPolygon(srid);
                    uint count = ReadUInt32(reader, littleEndian);
                    for (uint i = 0; i < count; i++)
                        multi.Add((DoublePolygon)ReadGeometry(reader, srid));
                    return multi;
                }
                default:
                    throw new NotSupportedException(string.Format("Tipo de geometría WKB no soportado: {0}", baseType));
            }
        }

        private static DoublePoint ReadPoint(BinaryReader reader, Dimensions dims)
        {
            // C# evaluates arguments from left to right, so X is read before Y, as they appear in
            // the stream.
            var point = new DoublePoint(dims.Srid, ReadDouble(reader, dims.LittleEndian), ReadDouble(reader, dims.LittleEndian));
            if (dims.HasZ)
                point.Z = ReadDouble(reader, dims.LittleEndian);
            if (dims.HasM)
                point.M = ReadDouble(reader, dims.LittleEndian);
            return point;
        }

        private static DoubleLine ReadLine(BinaryReader reader, Dimensions dims)
        {
            var line = new DoubleLine(dims.Srid);
            uint count = ReadUInt32(reader, dims.LittleEndian);
            // Every point in a line uses the line's byte order and Z/M flags, because points
            // inside a line have no header.
            for (uint i = 0; i < count; i++)
                line.Add(ReadPoint(reader, dims));
            return line;
        }

        private static DoublePolygon ReadPolygon(BinaryReader reader, Dimensions dims)
        {
            var polygon = new DoublePolygon(dims.Srid);
            uint rings = ReadUInt32(reader, dims.LittleEndian);
            // Each ring is laid out exactly like a line: a point count followed by its points.
            for (uint i = 0; i < rings; i++)
                polygon.Add(ReadLine(reader, dims));
            return polygon;
        }

        private static uint ReadUInt32(BinaryReader reader, bool littleEndian)
        {
            var bytes = reader.ReadBytes(4);
            // The bytes are reversed only when the stream's byte order differs from the machine's.
            // If the stream ends early, ReadBytes returns fewer bytes and BitConverter throws.
            if (littleEndian != BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        private static double ReadDouble(BinaryReader reader, bool littleEndian)
        {
            var bytes = reader.ReadBytes(8);
            if (littleEndian != BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToDouble(bytes, 0);
        }

        /// <summary>
        /// Holds the state of one header so it can be passed down to the coordinate readers. Multi
        /// geometries build a new instance for each part.
        /// </summary>
        private class Dimensions
        {
            public bool LittleEndian;
            public bool HasZ;
            public bool HasM;
            public int Srid;
        }
    }
}
