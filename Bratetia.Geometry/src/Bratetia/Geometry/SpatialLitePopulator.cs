using System;
using System.IO;
using Microsoft.SqlServer.Types;
using Indexing;

namespace Bratetia.Geometry
{
    /// <summary>
    /// Reads SpatiaLite binary geometries and populates an IGeometrySink with them.
    /// </summary>
    public class SpatialLitePopulator
    {
        #region Member Variables

        /// <summary>
        /// Byte that must come right after the header, before the geometry class; any other value
        /// makes Populate throw FormatException.
        /// </summary>
        private const int GeometryStartMarker = 0x7C;
        /// <summary>
        /// Byte that must follow the whole geometry body; it is checked only once, after the
        /// outermost instance.
        /// </summary>
        private const int GeometryEndMarker = 0xFE;
        /// <summary>
        /// Byte that must precede every member of a multi geometry or collection; WriteMultiData
        /// checks it before each nested instance.
        /// </summary>
        private const int CollectionEntityMarker = 0x69;

        private Stream _stream;
        private bool _closeStreamOnEnd;
        private bool _headerParsed;
        private EndianReader _reader;
        private double _x1, _y1, _x2, _y2;
        private int _srid;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new SpatialLitePopulator.
        /// </summary>
        /// <param name="spatiaLiteGeom">A SpatiaLite binary geometry.</param>
        public SpatialLitePopulator(byte[] spatiaLiteGeom)
            : this(new MemoryStream(spatiaLiteGeom), true) { }

        /// <summary>
        /// Initializes a new SpatialLitePopulator
        /// </summary>
        /// <param name="spatiaLiteGeom">A stream containing a SpatiaLite binary geometry.</param>
        /// <param name="closeOnEnd">If true, will close the stream when the reading is completed.</param>
        public SpatialLitePopulator(Stream spatiaLiteGeom, bool closeOnEnd = true)
        {
            _stream = spatiaLiteGeom;
            _closeStreamOnEnd = closeOnEnd;
            // NaN marks the bounding box as unread until ReadHeader runs, so callers can tell a
            // missing header from a real zero extent.
            _x1 = _x2 = _y1 = _y2 = double.NaN;
            _headerParsed = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The minimum X value.
        /// </summary>
        public double X1
        {
            get { return _x1; }
            private set { _x1 = value; }
        }


        /// <summary>
        /// The minimum Y value.
        /// </summary>
        public double Y1
        {
            get { return _y1; }
            private set { _y1 = value; }
        }


        /// <summary>
        /// The maximum X value.
        /// </summary>
        public double X2
        {
            get { return _x2; }
            private set { _x2 = value; }
        }


        /// <summary>
        /// The maximum Y value.
        /// </summary>
        public double Y2
        {
            get { return _y2; }
            private set { _y2 = value; }
        }

        /// <summary>
        /// The Spatial Reference ID for this instance.
        /// </summary>
        public int Srid
        {
            get { return _srid; }
            private set { _srid = value; }
        }

        /// <summary>
        /// Reads the header only, setting the SRID and the bounding box values.
        /// </summary>
        public void ReadHeader()
        {
            // The header can be read only once from the stream, so a second call, including the
            // one made by Populate, must not consume more bytes.
            if (_headerParsed)
                return;

            // The blob must start with a zero byte; anything else, or end of stream (-1), is
            // rejected.
            if (_stream.ReadByte() != 0)
                throw new FormatException();

            // Byte order flag: 0 selects big-endian (MSB), 1 little-endian (LSB). End of stream
            // casts to 255 and falls into the default branch.
            switch ((byte)_stream.ReadByte())
            {
                case 0:
                    _reader = new EndianReader(_stream, Mode.MSB);
                    break;
                case 1:
                    _reader = new EndianReader(_stream, Mode.LSB);
                    break;
                default:
                    throw new FormatException();
            }

            // Header layout after the flags: 4-byte SRID, then minimum X, minimum Y, maximum X,
            // maximum Y as doubles, 36 bytes in all.
            Srid = _reader.ReadInt32();
            X1 = _reader.ReadDouble();
            Y1 = _reader.ReadDouble();
            X2 = _reader.ReadDouble();
            Y2 = _reader.ReadDouble();

            _headerParsed = true;
        }

        /// <summary>
        /// Reads the binary serialization data, calling methods on the target as it goes.
        /// </summary>
        /// <param name="target">An instance of IGeometrySink implementing a sink to be populated.</param>
        public void Populate(IGeometrySink target)
        {
            // Populate reuses the header if ReadHeader was already called, so the stream must
            // still be positioned just after it.
            ReadHeader();
            target.SetSrid(Srid);
            if (_stream.ReadByte() != GeometryStartMarker)
                throw new FormatException();
            // The marker bytes are read straight from the stream while the body goes through the
            // reader; this relies on EndianReader reading the same stream without buffering ahead.
            WriteInstance(target, _reader);
            if (_stream.ReadByte() != GeometryEndMarker)
                throw new FormatException();
            // When closeOnEnd is false the stream is left open and positioned just after the end
            // marker.
            if (_closeStreamOnEnd)
                _reader.Close();
        }

        private void WriteInstance(IGeometrySink target, EndianReader reader)
        {
            OpenGisGeometryType type;
            // Class codes 1 to 7 map to the OpenGIS types of the same numeric value; any other
            // code, including Z or M variants, throws FormatException.
            switch (reader.ReadInt32())
            {
                case 1:
                    type = OpenGisGeometryType.Point;
                    break;
                case 2:
                    type = OpenGisGeometryType.LineString;
                    break;
                case 3:
                    type = OpenGisGeometryType.Polygon;
                    break;
                case 4:
                    type = OpenGisGeometryType.MultiPoint;
                    break;
                case 5:
                    type = OpenGisGeometryType.MultiLineString;
                    break;
                case 6:
                    type = OpenGisGeometryType.MultiPolygon;
                    break;
                case 7:
                    type = OpenGisGeometryType.GeometryCollection;
                    break;
                default:
                    throw new FormatException();
            }

            // Every instance, nested ones too, is wrapped in BeginGeometry/EndGeometry, so the
            // sink sees collections as properly nested calls.
            target.BeginGeometry(type);
            switch (type)
            {
                case OpenGisGeometryType.Point:
                    WritePointData(target, reader);
                    break;
                case OpenGisGeometryType.LineString:
                    WriteLineData(target, reader);
                    break;
                case OpenGisGeometryType.Polygon:
                    WritePolyData(target, reader);
                    break;
                // MultiPoint, MultiLineString, MultiPolygon and GeometryCollection share one
                // layout: a count followed by marked, fully typed members.
                default:
                    WriteMultiData(target, reader);
                    break;
            }
            target.EndGeometry();
        }

        // Process Point geometry type
        private void WritePointData(IGeometrySink target, EndianReader reader)
        {
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            target.BeginFigure(x, y, null, null);
            target.EndFigure();
        }

        // Process Line geometry type
        private void WriteLineData(IGeometrySink target, EndianReader reader)
        {
            // The first vertex is read unconditionally, so a count of 0 still consumes one
            // coordinate pair; a count of 1 gives a figure with no AddLine calls.
            int pointCount = reader.ReadInt32();
            double x = reader.ReadDouble();
            double y = reader.ReadDouble();
            target.BeginFigure(x, y, null, null);
            for (int i = 1; i < pointCount; ++i)
            {
                x = reader.ReadDouble();
                y = reader.ReadDouble();
                target.AddLine(x, y, null, null);
            }
            target.EndFigure();
        }

        // Process Polygon geometry type
        private void WritePolyData(IGeometrySink target, EndianReader reader)
        {
            // Each ring is written as its own figure with the line layout: a point count, then the
            // X,Y pairs.
            int ringCount = reader.ReadInt32();
            for (int i = 0; i < ringCount; ++i)
            {
                WriteLineData(target, reader);
            }
        }

        // Process MultiPoint, MultiLineString, MultiPolygon, GeometryCollection geometry types
        private void WriteMultiData(IGeometrySink target, EndianReader reader)
        {
            int geomCount = reader.ReadInt32();
            for (int i = 0; i < geomCount; ++i)
            {
                // Nested members are read recursively, so nesting depth follows the input without
                // limit.
                if (_stream.ReadByte() != CollectionEntityMarker)
                    throw new FormatException();
                WriteInstance(target, reader);
            }
        }

        #endregion
    }
}
