/*
 * Parses well-known binary from a stream and replays it as calls on an IGeometrySink. Populate
 * sets the SRID and starts ParseWkb(-1), which reads a byte-order flag and type code and
 * dispatches to a per-type reader. Collections recurse with -1, so any child type is allowed,
 * while Multi types recurse with the expected child type, so ReadHeader rejects mismatches. All
 * numbers go through ReadBytes, which converts each value to machine byte order. Only X and Y are
 * read; z and m are always null.
 */
using System;
using System.IO;
using Microsoft.SqlServer.Types;


namespace Bratetia.Argos.Sinks.WellKnownBinary
{
	public class WellKnownBinaryPopulator
	{

		private System.IO.Stream strOrigin;
		private IGeometrySink outSink;

		public WellKnownBinaryPopulator(byte[] bytes)
            : this(new System.IO.MemoryStream(bytes))
		{
		}

		public WellKnownBinaryPopulator(System.IO.Stream stream)
		{
            this.Reset(stream);
		}

        /// <summary>
        /// Only swaps the stream. Parsing starts at its current position, so a second Populate
        /// without Reset continues where the last one stopped.
        /// </summary>
        public void Reset(System.IO.Stream stream)
        {
            strOrigin = stream;
        }

        public void Reset(byte[] bytes)
        {
            this.Reset(new System.IO.MemoryStream(bytes));
        }

        public void Populate(IGeometrySink sink, int srid)
		{
			outSink = sink;
			// The SRID reaches the sink before any geometry begins.
			outSink.SetSrid(srid);
			ParseWkb(-1);
		}

		private void ParseWkb(int type)
		{
			switch (type)
			{

				case -1:
					{
						WellKnownBinaryPopulator.ByteOrder theOrder = (WellKnownBinaryPopulator.ByteOrder)ReadByte();
						// The 32-bit type code is cut to its low byte before matching, so 257
						// (0x101) is read as 1, Point; codes with no matching case throw
						// FormatException.
						OpenGisGeometryType geoTypeRead = (OpenGisGeometryType)(byte)ReadUInt32(theOrder);
						switch (geoTypeRead)
						{
							case OpenGisGeometryType.Point:
								ParseWkbPointWithoutHeader(theOrder);
								break;
							case OpenGisGeometryType.LineString:
								ParseWkbLineStringWithoutHeader(theOrder);
								break;
							case OpenGisGeometryType.Polygon:
								ParseWkbPolygonWithoutHeader(theOrder);
								break;
							case OpenGisGeometryType.MultiPoint:
								ParseWkbMultiPointWithoutHeader(theOrder);
								break;
							case OpenGisGeometryType.MultiLineString:
								ParseWkbMultiLineStringWithoutHeader(theOrder);
								break;
							case OpenGisGeometryType.MultiPolygon:
								ParseWkbMultiPolygonWithoutHeader(theOrder);
								break;
							case OpenGisGeometryType.GeometryCollection:
								ParseWkbGeometryCollectionWithoutHeader(theOrder);
								break;
							default:
								throw new FormatException();
						}
						break;
					}

				case (int)OpenGisGeometryType.Point:
					{
						WellKnownBinaryPopulator.ByteOrder theOrder = ReadHeader(OpenGisGeometryType.Point);
						ParseWkbPointWithoutHeader(theOrder);
					}
					break;

				case (int)OpenGisGeometryType.LineString:
					{
						WellKnownBinaryPopulator.ByteOrder theOrder = ReadHeader(OpenGisGeometryType.LineString);
						ParseWkbLineStringWithoutHeader(theOrder);
					}
					break;

				case (int)OpenGisGeometryType.Polygon:
					{
						WellKnownBinaryPopulator.ByteOrder theOrder = ReadHeader(OpenGisGeometryType.Polygon);
						ParseWkbPolygonWithoutHeader(theOrder);
					}
					break;

				case (int)OpenGisGeometryType.MultiPoint:
					{
						WellKnownBinaryPopulator.ByteOrder theOrder = ReadHeader(OpenGisGeometryType.MultiPoint);
						ParseWkbMultiPointWithoutHeader(theOrder);
					}
					break;

				case (int)OpenGisGeometryType.MultiLineString:
					{
						WellKnownBinaryPopulator.ByteOrder theOrder = ReadHeader(OpenGisGeometryType.MultiLineString);
						ParseWkbMultiLineStringWithoutHeader(theOrder);
					}
					break;

				case (int)OpenGisGeometryType.MultiPolygon:
					{
						WellKnownBinaryPopulator.ByteOrder theOrder = ReadHeader(OpenGisGeometryType.MultiPolygon);
						ParseWkbMultiPolygonWithoutHeader(theOrder);
					}
					break;

				case (int)OpenGisGeometryType.GeometryCollection:
					{
						WellKnownBinaryPopulator.ByteOrder theOrder = ReadHeader(OpenGisGeometryType.GeometryCollection);
						ParseWkbGeometryCollectionWithoutHeader(theOrder);
					}
					break;
				default:
					break;

			}
		}

		private void ParseWkbGeometryCollectionWithoutHeader(WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			outSink.BeginGeometry(OpenGisGeometryType.GeometryCollection);

			uint numGeometries = ReadUInt32(byteOrder);
			for (uint i = 0; i < numGeometries; ++i)
			{
				// Each member carries its own byte-order byte, so a child may use a different
				// order from its collection.
				ParseWkb(-1);
			}

			outSink.EndGeometry();
		}

		private void ParseWkbLineStringWithoutHeader(WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			outSink.BeginGeometry(OpenGisGeometryType.LineString);

			uint numPoints = ReadUInt32(byteOrder);
			// A zero count yields an empty LineString: Begin and EndGeometry with no figure
			// between them.
			if (numPoints > 0)
			{
				ReadFirstPoint(byteOrder);
				for (uint j = 1; j < numPoints; ++j)
					ReadNextPoint(byteOrder);
				outSink.EndFigure();
			}

			outSink.EndGeometry();
		}

		private void ParseWkbMultiLineStringWithoutHeader(WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			outSink.BeginGeometry(OpenGisGeometryType.MultiLineString);

			uint numLineStrings = ReadUInt32(byteOrder);
			for (uint i = 0; i < numLineStrings; ++i)
			{
				ParseWkb((int)OpenGisGeometryType.LineString);
			}

			outSink.EndGeometry();
		}

		private void ParseWkbMultiPointWithoutHeader(WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			outSink.BeginGeometry(OpenGisGeometryType.MultiPoint);

			uint points = ReadUInt32(byteOrder);
			for (uint i = 0; i < points; ++i)
			{
				ParseWkb((int)OpenGisGeometryType.Point);
			}

			outSink.EndGeometry();
		}

		private void ParseWkbMultiPolygonWithoutHeader(WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			outSink.BeginGeometry(OpenGisGeometryType.MultiPolygon);

			uint numPolygons = ReadUInt32(byteOrder);
			for (uint i = 0; i < numPolygons; ++i)
			{
				ParseWkb((int)OpenGisGeometryType.Polygon);
			}

			outSink.EndGeometry();
		}

		private void ParseWkbPointWithoutHeader(WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			outSink.BeginGeometry(OpenGisGeometryType.Point);
			// A point always reads one coordinate pair; no empty point form is handled.
			ReadFirstPoint(byteOrder);
			outSink.EndFigure();
			outSink.EndGeometry();
		}

		private void ParseWkbPolygonWithoutHeader(WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			outSink.BeginGeometry(OpenGisGeometryType.Polygon);

			uint numRings = ReadUInt32(byteOrder);
			// The first ring is passed as exterior with ring number 0 and every later one as
			// interior; with zero rings the polygon is emitted empty.
			if (numRings > 0)
			{
				ReadLinearRing(byteOrder, WellKnownBinaryPopulator.WKBFigureAttributes.ExteriorRing, 0);
				for (uint i = 1; i < numRings; ++i)
				{
					ReadLinearRing(
						byteOrder, WellKnownBinaryPopulator.WKBFigureAttributes.InteriorRing, i);
				}
			}

			outSink.EndGeometry();
		}

		private byte ReadByte()
		{
			// At end of stream Stream.ReadByte returns -1, which this cast turns into 255; the
			// next ReadUInt32 then finds no bytes and throws FormatException.
			return (byte)strOrigin.ReadByte();
		}

		private byte[] ReadBytes(int n, WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			byte[] buffer = new byte[n];
			int nRead = strOrigin.Read(buffer, 0, buffer.Length);
			// Any short read, including running out mid-value, throws FormatException rather than
			// returning partial data.
			if (nRead != buffer.Length)
			{
				throw new FormatException();
			}

			ToMachineEndianess(buffer, byteOrder);
			return buffer;
		}

		private double ReadDouble(WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			return BitConverter.ToDouble(ReadBytes(8, byteOrder), 0);
		}

		private void ReadFirstPoint(WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			// C# evaluates arguments left to right, so the first double read is x and the second
			// is y.
			outSink.BeginFigure(ReadDouble(byteOrder), ReadDouble(byteOrder), null, null);
		}

		private WellKnownBinaryPopulator.ByteOrder ReadHeader(
			OpenGisGeometryType geoTypeExpected)
		{
			WellKnownBinaryPopulator.ByteOrder theOrder = (WellKnownBinaryPopulator.ByteOrder)ReadByte();
			OpenGisGeometryType geoTypeRead = (OpenGisGeometryType)(byte)ReadUInt32(theOrder);
			// Also used for members of Multi types, so a MultiPoint holding a LineString throws
			// here.
			if (geoTypeRead != geoTypeExpected)
			{
				throw new FormatException();
			}

			return theOrder;
		}

		private void ReadLinearRing(WellKnownBinaryPopulator.ByteOrder byteOrder,
			WellKnownBinaryPopulator.WKBFigureAttributes attributes, uint ringNumber)
		{
			uint numPoints = ReadUInt32(byteOrder);
			// Every ring needs at least one point; an empty exterior or interior ring throws
			// FormatException.
			if (numPoints == 0)
			{
				if (ringNumber == 0)
				{
					throw new FormatException();
				}

				throw new FormatException();
			}

			if (numPoints > 0)
			{
				ReadFirstPoint(byteOrder);
				for (uint j = 1; j < numPoints; ++j)
					ReadNextPoint(byteOrder);
				outSink.EndFigure();
			}
		}

		private void ReadNextPoint(WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			outSink.AddLine(ReadDouble(byteOrder), ReadDouble(byteOrder), null, null);
		}

		private uint ReadUInt32(WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			return BitConverter.ToUInt32(ReadBytes(4, byteOrder), 0);
		}

		private static void ToMachineEndianess(byte[] buffer, WellKnownBinaryPopulator.ByteOrder byteOrder)
		{
			// Reverses only when the stream's order and the machine's differ. On a little-endian
			// machine NDR is kept and XDR reversed: XDR bytes 00 00 00 01 become 01 00 00 00,
			// which BitConverter there reads as 1.
			if ((byteOrder == WellKnownBinaryPopulator.ByteOrder.NDR) != BitConverter.IsLittleEndian)
			{
				// Reverse the ordering.
				for (int i = 0; i < (buffer.Length / 2); i++)
				{
					byte temp = buffer[i];
					buffer[i] = buffer[buffer.Length - 1 - i];
					buffer[buffer.Length - 1 - i] = temp;
				}
			}
		}

		/// <summary>
		/// Matches the byte-order byte at the head of each WKB geometry: 0 big-endian, 1
		/// little-endian. Any other byte value compares unequal to NDR and so is handled like XDR.
		/// </summary>
		internal enum ByteOrder
		{
			// ReSharper disable InconsistentNaming
			XDR = 0,

			NDR = 1
			// ReSharper restore InconsistentNaming
		}

		internal enum WKBFigureAttributes : byte
		{
			// ReSharper disable InconsistentNaming
            ExteriorRing = 2,

			InteriorRing = 0,

			Stroke = 1
			// ReSharper restore InconsistentNaming
		}
	}
}
