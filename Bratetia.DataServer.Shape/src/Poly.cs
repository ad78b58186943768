using System.Collections.Generic;
using Bratetia.Geometry;

namespace Bratetia.DataServer.Shape
{
    /// <summary>
    /// A polyline or polygon record of a .shp file: its parts (the rings of an area, the line, or
    /// the point as a part of one point), the index of each part's first point, the points and
    /// their box (min X, min Y, max X, max Y).
    /// </summary>
    internal class Poly
    {
        internal readonly double[] Box = new double[4];
        internal readonly int[] Parts;
        internal readonly Point[] Points;

        internal Poly(GLine line) : this(new XPointCollection[] { line })
        {
        }

        internal Poly(GArea area) : this(Rings(area))
        {
        }

        internal Poly(GPoint point) : this(new XPointCollection[] { new XPointCollection(new XPoint[] { point }) })
        {
        }

        private Poly(XPointCollection[] parts)
        {
            List<Point> points = new List<Point>();
            Parts = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                Parts[i] = points.Count;
                foreach (XPoint xp in parts[i])
                {
                    Point p;
                    p.X = xp.X;
                    p.Y = xp.Y;
                    if (points.Count == 0 || p.X < Box[0]) Box[0] = p.X;
                    if (points.Count == 0 || p.Y < Box[1]) Box[1] = p.Y;
                    if (points.Count == 0 || p.X > Box[2]) Box[2] = p.X;
                    if (points.Count == 0 || p.Y > Box[3]) Box[3] = p.Y;
                    points.Add(p);
                }
            }
            Points = points.ToArray();
        }

        private static XPointCollection[] Rings(GArea area)
        {
            XPointCollection[] rings = new XPointCollection[area.Count];
            for (int i = 0; i < rings.Length; i++)
                rings[i] = area[i];
            return rings;
        }

        internal int NumParts
        {
            get { return Parts.Length; }
        }

        internal int NumPoints
        {
            get { return Points.Length; }
        }

        /// <summary>Length of the record's content in 16-bit words: shape type, box, the two
        /// counts, the part indexes and the points.</summary>
        internal int Length
        {
            get { return (4 + 32 + 4 + 4 + 4 * NumParts + 16 * NumPoints) / 2; }
        }
    }
}
