using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SqlServer.Types;

namespace Bratetia.Geometry.Sinks.WellKnownBinary
{
    /// <summary>
    /// Clase constructora de <see cref="WellKnownBinary"/>
    /// </summary>
    public class WellKnownBinaryBuilder : IGeometrySink
    {
        // figure modes
        const int PointMode = 1;
        /// <summary>
        /// Figure modes: points keep their coordinates until EndGeometry, lines write vertices
        /// directly, rings also need a per-ring point count.
        /// </summary>
        const int LineMode = 2;
        const int RingMode = 3;

        // geometry kind of a point inside a multipoint
        const int MultiPointKind = 4;

        /// <summary>
        /// BuilderState structure for tracking the context of what has been constructed.
        /// </summary>
        struct BuilderState
        {
            // how the current figure is being written
            public int FigureMode { get { return _figureMode; } }
            int _figureMode;

            // how is the geometry being constructed
            public int GeometryKind { get { return _geometryKind; } }
            int _geometryKind;

            public int Flags { get { return _flags; } }
            int _flags;

            /// <summary>
            /// True only for exactly one point.
            /// </summary>
            public bool HasPoints { get { return _pointCount == 1; } }

            int _pointCount;
            public int PointCount { get { return _pointCount; } }

            // geometries begun and not yet ended, innermost on top; Flags bit 1: a figure is open
            Stack<OpenGisGeometryType> _open;

            static int ModeOf(OpenGisGeometryType type)
            {
                switch (type)
                {
                    case OpenGisGeometryType.Point: return PointMode;
                    case OpenGisGeometryType.LineString: return LineMode;
                    case OpenGisGeometryType.Polygon: return RingMode;
                    default: return 0;
                }
            }

            static void Fail()
            {
                throw new InvalidOperationException("Llamada fuera de orden al construir el WKB");
            }

            /// <summary>
            /// A geometry begins at the top or inside a multi-geometry or collection; GeometryKind
            /// becomes the kind of the enclosing geometry.
            /// </summary>
            public void CheckBeginGeometryValidity(OpenGisGeometryType type)
            {
                if (_open == null)
                    _open = new Stack<OpenGisGeometryType>();
                if (_figureMode != 0 || (_flags & 1) != 0)
                    Fail();
                _geometryKind = _open.Count > 0 ? (int)_open.Peek() : 0;
                _open.Push(type);
                _figureMode = ModeOf(type);
                _pointCount = 0;
            }

            /// <summary>
            /// Points and lines take one figure, polygons one per ring.
            /// </summary>
            public void CheckBeginFigureValidity()
            {
                if (_figureMode == 0 || (_flags & 1) != 0)
                    Fail();
                if (_figureMode != RingMode && _pointCount > 0)
                    Fail();
                _pointCount++;
                _flags |= 1;
            }

            public void CheckPointValidity()
            {
                if ((_flags & 1) == 0 || _figureMode == PointMode)
                    Fail();
            }

            public void CheckEndFigureValidity()
            {
                if ((_flags & 1) == 0)
                    Fail();
                _flags &= ~1;
            }

            /// <summary>
            /// Back to the enclosing geometry, which takes no figures of its own.
            /// </summary>
            public void CheckEndGeometryValidity()
            {
                if (_open == null || _open.Count == 0 || (_flags & 1) != 0)
                    Fail();
                _open.Pop();
                _figureMode = 0;
                _geometryKind = 0;
                if (_open.Count > 0)
                {
                    OpenGisGeometryType parent = _open.Pop();
                    _geometryKind = _open.Count > 0 ? (int)_open.Peek() : 0;
                    _open.Push(parent);
                }
            }
        }

        BuilderState _context;
        double _initialX;
        double _initialY;
        /// <summary>
        /// Running counts for the open counted containers; each one is finished by writing it back
        /// at the offset saved in _seekerStack.
        /// </summary>
        Stack<uint> _countStack = new Stack<uint> { };
        Stack<long> _seekerStack = new Stack<long> { };
        Stream _stream;
        BinaryWriter _wkbWriter;

        /// <summary>
        /// Constructs and initializes a new WellKnownBinaryBuilder.
        /// </summary>
        /// <param name="stream">Stream where the WKB is written</param>
        public WellKnownBinaryBuilder(Stream stream)
        {
            _stream = stream;
            _wkbWriter = new BinaryWriter(stream);
        }

        /// <summary>
        /// Constructs and initializes a new WellKnownBinaryBuilder.
        /// </summary>
        public WellKnownBinaryBuilder()
            : this(new MemoryStream())
        {
        }

        /// <summary>
        /// Retreives the constructed WKB out of the construction sink.
        /// </summary>
        public byte[] ConstructedWKB
        {
            get 
            {
                // Valid only while the builder writes to a MemoryStream; any other stream makes
                // the cast throw.
                MemoryStream temp = (MemoryStream) _wkbWriter.BaseStream;
                return temp.ToArray();
            }
        }

        /// <summary>
        /// Reset the construction sink for further use.
        /// </summary>
        /// <param name="stream">Stream where the WKB is written</param>
        public void Reset(Stream stream)
        {
            // Only the stream and writer are replaced; the count and offset stacks and the context
            // are kept, so resetting in the middle of a geometry leaves stale entries.
            _stream = stream;
            _wkbWriter = new BinaryWriter(stream);
        }

        /// <summary>
        /// Reset the construction sink for further use.
        /// </summary>
        public void Reset()
        {
            Reset(new MemoryStream());
        }

        public void AddLine(double x, double y, double? z, double? m)
        {
            _context.CheckPointValidity();

            PreWriteCheckCount();
            Write2DPoint(x, y);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            _context.CheckBeginFigureValidity();

            switch (_context.FigureMode)
            {
                case PointMode:
                    _initialX = x;
                    _initialY = y;
                    break;
                case LineMode:
                    PreWriteCheckCount();
                    Write2DPoint(x, y);
                    break;
                case RingMode:
                    PreWriteCheckCount();
                    PreWriteCheckPushCount(1);
                    Write2DPoint(x, y);
                    break;
            }
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            _context.CheckBeginGeometryValidity(type);

            // Points inside a multipoint are counted in EndGeometry instead, where their header is
            // written.
            if (_context.GeometryKind != MultiPointKind) PreWriteCheckCount();

            // Point headers are delayed until EndGeometry because an empty point has to be written
            // as an empty MultiPoint.
            if (type != OpenGisGeometryType.Point)
            {
                WriteGeometryType(type);
                // Saves space for the member count of this geometry; it is filled in when the
                // geometry ends.
                PreWriteCheckPushCount(0);
            }
        }

        public void EndFigure()
        {
            _context.CheckEndFigureValidity();

            if (_context.FigureMode == RingMode)
                PostWriteCheckPopCount();
        }

        public void EndGeometry()
        {
            if (_context.FigureMode == PointMode)
            {
                if (_context.PointCount > 0)
                {
                    if (_context.GeometryKind == MultiPointKind)
                    {
                        PreWriteCheckCount();
                    }
                    WriteGeometryType(OpenGisGeometryType.Point);
                    Write2DPoint(_initialX, _initialY);
                }
                else if (_context.GeometryKind != MultiPointKind)
                {
                    // WKB cannot express an empty point, so it is written as a MultiPoint with
                    // count 0.
                    WriteGeometryType(OpenGisGeometryType.MultiPoint);
                    Write4ByteCount(0);  // Write 0 for an empty point.
                }
            }
            else
            {
                PostWriteCheckPopCount();
            }

            _context.CheckEndGeometryValidity();
        }

        /// <summary>
        /// The output is plain WKB, which carries no SRID.
        /// </summary>
        public void SetSrid(int srid)
        {
            // a new WKB does not need to specify an SRID.
        }

        void PreWriteCheckCount()
        {
            // Adds one to the innermost open count for each member or vertex written.
            if (_countStack.Count > 0)
                _countStack.Push(_countStack.Pop() + 1);
        }

        void PostWriteCheckPopCount()
        {
            // The stream must be seekable; it goes back to the reserved slot, writes the final
            // count, then returns to the end.
            long currentPos = _stream.Position;
            long temp = _stream.Seek(_seekerStack.Pop(), SeekOrigin.Begin);
            Write4ByteCount(_countStack.Pop());
            temp = _stream.Seek(currentPos, SeekOrigin.Begin);
        }

        void PreWriteCheckPushCount(uint type)
        {
            // Records where the 4-byte count goes and skips over it; with a MemoryStream, seeking
            // past the end leaves room that is filled when later writes extend the stream.
            _seekerStack.Push(_stream.Position);
            _countStack.Push(type);
            long temp = _stream.Seek(4, SeekOrigin.Current);
        }

        #region Write methods

        void Write4ByteCount(uint count)
        {
            _wkbWriter.Write(count);
        }

        void WriteGeometryType(OpenGisGeometryType type)
        {
            // The byte-order flag matches the machine order, since BinaryWriter writes in the
            // machine's byte order (little-endian on .NET Framework).
            _wkbWriter.Write((byte) (BitConverter.IsLittleEndian ? 1 : 0));
            // The OpenGIS enum values are the WKB type codes 1 to 7.
            _wkbWriter.Write((uint) type);
        }

        void Write2DPoint(double x, double y)
        {
            _wkbWriter.Write(x);
            _wkbWriter.Write(y);
        }

        #endregion
    }
}
