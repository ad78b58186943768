/*
 * Reads one Well-Known Binary geometry from a stream and replays it as IGeometrySink calls.
 * Populate stores the sink, passes the SRID, then ParseWkb reads the byte-order flag and type code
 * and dispatches; multi-geometries and collections recurse into ParseWkb per member, and each
 * typed member must carry its own matching header. Only X and Y are read, so Z and M are always
 * passed as null. Reading starts at the stream's current position.
 */
namespace Bratetia.Geometry.Sinks.WellKnownBinary {
	using System.IO;
	using Microsoft.SqlServer.Types;
	public class WellKnownBinaryPopulator {
		/// <summary>
		/// Sentinel meaning the type is read from the stream; no type code equals -1.
		/// </summary>
		private const int AnyGeometryType = -1;
		private Stream reader;
		private IGeometrySink sink;
		public WellKnownBinaryPopulator(byte[] bytes)
			: this(new MemoryStream(bytes)) {
		}
		public WellKnownBinaryPopulator(Stream stream) {
			this.Reset(stream);
		}
		public void Reset(Stream stream) {
			this.reader = stream;
		}
		public void Reset(byte[] bytes) {
			this.Reset(new MemoryStream(bytes));
		}
		public void Populate(IGeometrySink sink, int srid) {
			this.sink = sink;
			sink.SetSrid(srid);
			this.ParseWkb(AnyGeometryType);
		}
		private void ParseWkb(int expectedType) {
			ByteOrder byteOrder;
			switch (expectedType) {
			case AnyGeometryType:
				byteOrder = (ByteOrder)this.ReadByte();
				// The 32-bit code is cut to its low byte before comparison, so only codes below
				// 256 can match.
				switch ((OpenGisGeometryType)(byte)this.ParseInt32(byteOrder)) {
				case OpenGisGeometryType.Point:
					this.ParsePoint2dText(byteOrder);
					break;
				case OpenGisGeometryType.LineString:
					this.ParseLineStringText(byteOrder);
					break;
				case OpenGisGeometryType.Polygon:
					this.ParsePolygonText(byteOrder);
					break;
				case OpenGisGeometryType.MultiPoint:
					this.ParseMultiPointText(byteOrder);
					break;
				case OpenGisGeometryType.MultiLineString:
					this.ParseMultiLineStringText(byteOrder);
					break;
				case OpenGisGeometryType.MultiPolygon:
					this.ParseMultiPolygonText(byteOrder);
					break;
				case OpenGisGeometryType.GeometryCollection:
					this.ParseGeometryCollectionText(byteOrder);
					break;
				default:
					throw new System.FormatException();
				}
				break;
			// Typed cases come from multi-geometry parents: the member's header is read and must
			// match, or FormatException is thrown.
			case (int)OpenGisGeometryType.Point:
				this.ParsePoint2dText(this.ParseHeader(OpenGisGeometryType.Point));
				break;
			case (int)OpenGisGeometryType.LineString:
				this.ParseLineStringText(this.ParseHeader(OpenGisGeometryType.LineString));
				break;
			case (int)OpenGisGeometryType.Polygon:
				this.ParsePolygonText(this.ParseHeader(OpenGisGeometryType.Polygon));
				break;
			case (int)OpenGisGeometryType.MultiPoint:
				this.ParseMultiPointText(this.ParseHeader(OpenGisGeometryType.MultiPoint));
				break;
			case (int)OpenGisGeometryType.MultiLineString:
				this.ParseMultiLineStringText(this.ParseHeader(OpenGisGeometryType.MultiLineString));
				break;
			case (int)OpenGisGeometryType.MultiPolygon:
				this.ParseMultiPolygonText(this.ParseHeader(OpenGisGeometryType.MultiPolygon));
				break;
			case (int)OpenGisGeometryType.GeometryCollection:
				this.ParseGeometryCollectionText(this.ParseHeader(OpenGisGeometryType.GeometryCollection));
				break;
			}
		}
		private void ParsePoint2dText(ByteOrder byteOrder) {
			sink.BeginGeometry(OpenGisGeometryType.Point);
			this.ParsePointFigure(byteOrder);
			sink.EndFigure();
			sink.EndGeometry();
		}
		private void ParseLineStringText(ByteOrder byteOrder) {
			sink.BeginGeometry(OpenGisGeometryType.LineString);
			uint count = this.ParseInt32(byteOrder);
			// An empty line string still produces BeginGeometry and EndGeometry, but no figure.
			if (count > 0) {
				this.ParsePointFigure(byteOrder);
				// The first vertex opens the figure and the remaining count - 1 become AddLine
				// calls, e.g. 3 vertices give one BeginFigure and two AddLine.
				for (uint i = 1; i < count; i++) {
					this.ParseLinePoint(byteOrder);
				}
				sink.EndFigure();
			}
			sink.EndGeometry();
		}
		private void ParsePolygonText(ByteOrder byteOrder) {
			sink.BeginGeometry(OpenGisGeometryType.Polygon);
			uint count = this.ParseInt32(byteOrder);
			if (count > 0) {
				// Ring 0 is passed as the exterior and each later ring as interior.
				this.ParsePolygonRing(byteOrder, RingRole.Exterior, 0);
				for (uint i = 1; i < count; i++) {
					this.ParsePolygonRing(byteOrder, RingRole.Interior, i);
				}
			}
			sink.EndGeometry();
		}
		private void ParseMultiPointText(ByteOrder byteOrder) {
			sink.BeginGeometry(OpenGisGeometryType.MultiPoint);
			uint count = this.ParseInt32(byteOrder);
			for (uint i = 0; i < count; i++) {
				// Each member is a complete WKB point with its own byte-order flag, so a member's
				// byte order may differ from the container's.
				this.ParseWkb((int)OpenGisGeometryType.Point);
			}
			sink.EndGeometry();
		}
		private void ParseMultiLineStringText(ByteOrder byteOrder) {
			sink.BeginGeometry(OpenGisGeometryType.MultiLineString);
			uint count = this.ParseInt32(byteOrder);
			for (uint i = 0; i < count; i++) {
				this.ParseWkb((int)OpenGisGeometryType.LineString);
			}
			sink.EndGeometry();
		}
		private void ParseMultiPolygonText(ByteOrder byteOrder) {
			sink.BeginGeometry(OpenGisGeometryType.MultiPolygon);
			uint count = this.ParseInt32(byteOrder);
			for (uint i = 0; i < count; i++) {
				this.ParseWkb((int)OpenGisGeometryType.Polygon);
			}
			sink.EndGeometry();
		}
		private void ParseGeometryCollectionText(ByteOrder byteOrder) {
			sink.BeginGeometry(OpenGisGeometryType.GeometryCollection);
			uint count = this.ParseInt32(byteOrder);
			for (uint i = 0; i < count; i++) {
				this.ParseWkb(AnyGeometryType);
			}
			sink.EndGeometry();
		}
		private byte ReadByte() {
			// At end of stream Stream.ReadByte returns -1 and this cast yields 255; the next
			// ReadBytes then hits the short-read check and throws FormatException.
			return (byte)reader.ReadByte();
		}
		private byte[] ReadBytes(int count, ByteOrder byteOrder) {
			byte[] bytes = new byte[count];
			// A short read, including end of stream, throws FormatException rather than returning
			// partial data.
			if (reader.Read(bytes, 0, bytes.Length) != bytes.Length) {
				throw new System.FormatException();
			}
			FixByteOrder(bytes, byteOrder);
			return bytes;
		}
		private double ParseDouble(ByteOrder byteOrder) {
			return System.BitConverter.ToDouble(this.ReadBytes(8, byteOrder), 0);
		}
		private void ParsePointFigure(ByteOrder byteOrder) {
			// X is read before Y to keep stream order; ParseLinePoint gets the same order from
			// C#'s left-to-right argument evaluation.
			double xValue = this.ParseDouble(byteOrder);
			sink.BeginFigure(xValue, this.ParseDouble(byteOrder), null, null);
		}
		private ByteOrder ParseHeader(OpenGisGeometryType expectedType) {
			var byteOrder = (ByteOrder)this.ReadByte();
			var type = (OpenGisGeometryType)(byte)this.ParseInt32(byteOrder);
			if (type != expectedType) {
				throw new System.FormatException();
			}
			return byteOrder;
		}
		private void ParsePolygonRing(ByteOrder byteOrder, RingRole ringRole, uint ringNumber) {
			uint numberOfVertices = this.ParseInt32(byteOrder);
			// A ring with no vertices throws FormatException whether it is the exterior or an
			// interior ring.
			if (numberOfVertices == 0) {
				if (ringNumber == 0) {
					throw new System.FormatException();
				}
				throw new System.FormatException();
			}
			else if (numberOfVertices > 0) {
				this.ParsePointFigure(byteOrder);
				for (uint i = 1; i < numberOfVertices; i++) {
					this.ParseLinePoint(byteOrder);
				}
				sink.EndFigure();
			}
		}
		private void ParseLinePoint(ByteOrder byteOrder) {
			sink.AddLine(this.ParseDouble(byteOrder), this.ParseDouble(byteOrder), null, null);
		}
		private uint ParseInt32(ByteOrder byteOrder) {
			// Counts and type codes are read as unsigned 32-bit values in the geometry's byte
			// order.
			return System.BitConverter.ToUInt32(this.ReadBytes(4, byteOrder), 0);
		}
		private static void FixByteOrder(byte[] bytes, ByteOrder byteOrder) {
			// Bytes are reversed in place only when the data's order differs from the machine's;
			// e.g. big-endian 00 00 00 01 on a little-endian host becomes 01 00 00 00, which reads
			// as 1.
			if ((byteOrder == ByteOrder.LittleEndian) != System.BitConverter.IsLittleEndian) {
				for (int i = 0; i < bytes.Length / 2; i++) {
					byte tempByte = bytes[i];
					bytes[i] = bytes[bytes.Length - 1 - i];
					bytes[bytes.Length - 1 - i] = tempByte;
				}
			}
		}
		/// <summary>
		/// Values match the WKB byte-order flag: 0 big-endian, 1 little-endian; any other flag byte
		/// is handled like 0, since FixByteOrder only tests for LittleEndian.
		/// </summary>
		internal enum ByteOrder : int {
			BigEndian = 0,
			LittleEndian = 1,
		}
		internal enum RingRole : byte {
			Exterior = 2,
			Interior = 0,
			Closing = 1,
		}
	}
}
