// Stand-in for Microsoft.SqlServer.Types (the served package needs a Windows-only native library).
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace Microsoft.SqlServer.Types
{
    /// <summary>
    /// Builds a SqlGeometry from sink calls: SetSrid first, then one geometry whose Begin/End pairs
    /// nest as its parts nest; ConstructedGeometry is there once the outermost EndGeometry is called.
    /// </summary>
    public class SqlGeometryBuilder : IGeometrySink110
    {
        private sealed class Frame
        {
            public OpenGisGeometryType Type;
            public readonly List<Coordinate[]> Figures = new List<Coordinate[]>();
            public readonly List<Geometry> Parts = new List<Geometry>();
        }

        private readonly Stack<Frame> frames = new Stack<Frame>();
        private List<Coordinate> figure;
        private GeometryFactory factory;
        private int srid;
        private SqlGeometry constructed;

        public SqlGeometry ConstructedGeometry
        {
            get
            {
                if (constructed == null)
                    throw new FormatException("The geometry is not complete: EndGeometry has not closed every BeginGeometry.");
                return constructed;
            }
        }

        public void SetSrid(int srid)
        {
            if (frames.Count > 0 || constructed != null)
                throw new FormatException("SetSrid must be called before BeginGeometry.");
            this.srid = srid;
            factory = new GeometryFactory(new PrecisionModel(), srid);
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            if (factory == null || constructed != null || figure != null)
                throw new FormatException("BeginGeometry is not expected here.");
            frames.Push(new Frame { Type = type });
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            if (frames.Count == 0 || figure != null)
                throw new FormatException("BeginFigure is not expected here.");
            figure = new List<Coordinate> { MakeCoordinate(x, y, z, m) };
        }

        public void AddLine(double x, double y, double? z, double? m)
        {
            if (figure == null)
                throw new FormatException("AddLine is not expected here.");
            figure.Add(MakeCoordinate(x, y, z, m));
        }

        public void BeginFigure(double x, double y)
        {
            BeginFigure(x, y, null, null);
        }

        public void AddLine(double x, double y)
        {
            AddLine(x, y, null, null);
        }

        public void EndFigure()
        {
            if (figure == null)
                throw new FormatException("EndFigure is not expected here.");
            frames.Peek().Figures.Add(figure.ToArray());
            figure = null;
        }

        public void EndGeometry()
        {
            if (frames.Count == 0 || figure != null)
                throw new FormatException("EndGeometry is not expected here.");
            Geometry g = Make(frames.Pop());
            if (frames.Count > 0)
                frames.Peek().Parts.Add(g);
            else
                constructed = new SqlGeometry(g, srid);
        }

        private static Coordinate MakeCoordinate(double x, double y, double? z, double? m)
        {
            if (m.HasValue) return new CoordinateZM(x, y, z ?? double.NaN, m.Value);
            if (z.HasValue) return new CoordinateZ(x, y, z.Value);
            return new Coordinate(x, y);
        }

        private Geometry Make(Frame f)
        {
            switch (f.Type)
            {
                case OpenGisGeometryType.Point:
                    return f.Figures.Count == 0 ? factory.CreatePoint((Coordinate)null) : factory.CreatePoint(f.Figures[0][0]);
                case OpenGisGeometryType.LineString:
                    return f.Figures.Count == 0 ? factory.CreateLineString() : factory.CreateLineString(f.Figures[0]);
                case OpenGisGeometryType.Polygon:
                    if (f.Figures.Count == 0) return factory.CreatePolygon();
                    var holes = new LinearRing[f.Figures.Count - 1];
                    for (int i = 1; i < f.Figures.Count; i++)
                        holes[i - 1] = factory.CreateLinearRing(f.Figures[i]);
                    return factory.CreatePolygon(factory.CreateLinearRing(f.Figures[0]), holes);
                case OpenGisGeometryType.MultiPoint:
                    return factory.CreateMultiPoint(f.Parts.ConvertAll(p => (Point)p).ToArray());
                case OpenGisGeometryType.MultiLineString:
                    return factory.CreateMultiLineString(f.Parts.ConvertAll(p => (LineString)p).ToArray());
                case OpenGisGeometryType.MultiPolygon:
                    return factory.CreateMultiPolygon(f.Parts.ConvertAll(p => (Polygon)p).ToArray());
                // Every type not named above, the geometry collection among them, is built only
                // from its nested parts, so figures given straight under such a type are dropped;
                // SQL Server's builder instead builds curve types such as CircularString from
                // their figures.
                default:
                    return factory.CreateGeometryCollection(f.Parts.ToArray());
            }
        }
    }
}
