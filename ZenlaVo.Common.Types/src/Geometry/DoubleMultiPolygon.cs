/*
 * Holds a multi-polygon geometry as a list of DoublePolygon that shares one SRID. Text output
 * joins each polygon's AsText inside parentheses after a tag from DoublePoint.GetWktType. FromWKT
 * splits the body at the boundaries between polygons and delegates each part to
 * DoublePolygon.FromWKT. ChangeSRID, Box, GetPoints and the cleanup methods all pass the work on
 * to the individual polygons. Where a cleanup can leave a polygon empty, that polygon is then
 * removed.
 */
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Geometry
{
    public class DoubleMultiPolygon : List<DoublePolygon>, IGeometryShape
    {
        /// <summary>
        /// This is a public, mutable static message. The static constructor passes the type to
        /// Helpers.TranslateMessages once, before first use.
        /// </summary>
        public static string MSG_SRIDMismatch = @"El SRID es distinto de geoTrf.FromSRID";

        public const string WktType = "MULTIPOLYGON";
        
        static DoubleMultiPolygon()
        {
            Helpers.TranslateMessages<DoubleMultiPolygon>();
        }

        public DoubleMultiPolygon()
        {
        }

        public DoubleMultiPolygon(int srid)
        {
            SRID = srid;
        }

        public DoubleMultiPolygon(int srid, IEnumerable<DoublePolygon> shape)
            : this(srid)
        {
            AddRange(shape);
        }

        public string AsText()
        {
            // Polygons are joined with ", " and the trailing comma-and-space characters are
            // trimmed as a set. Polygons A and B give "(A, B)".
            string retval = this.Aggregate("(", (current, doublePolygon) => current + (doublePolygon.AsText() + ", "));
            return retval.TrimEnd(", ".ToCharArray()) + ")";
        }

        public string AsText(int precision)
        {
            string retval = this.Aggregate("(",
                (current, doublePolygon) => current + (doublePolygon.AsText(precision) + ", "));
            return retval.TrimEnd(", ".ToCharArray()) + ")";
        }

        public string ToWKT()
        {
            // When empty, " EMPTY" is appended to the type tag, which is built with CoordDimension
            // 2.
            string wtkShape = IsEmpty ? " EMPTY" : AsText();
            string typeShape = DoublePoint.GetWktType(WktType, CoordDimension, HasM);
            return typeShape + wtkShape;
        }

        public string ToWKT(int precision)
        {
            string wtkShape = IsEmpty ? " EMPTY" : AsText(precision);
            string typeShape = DoublePoint.GetWktType(WktType, CoordDimension, HasM);
            return typeShape + wtkShape;
        }

        public static DoubleMultiPolygon FromWKT(string wktMultiPolygon)
        {
            DoubleMultiPolygon retval = new DoubleMultiPolygon();

            // Unlike the other collections, this uses Replace: it removes the exact keyword
            // wherever it appears, and no Z/M tag is taken off.
            wktMultiPolygon = wktMultiPolygon.ToUpper().Replace(WktType, string.Empty);
            wktMultiPolygon = wktMultiPolygon.Trim();

            if (wktMultiPolygon != "EMPTY")
            {
                // Worked example: "(((0 0,1 0,1 1,0 0)),((5 5,6 5,6 6,5 5)))" loses its outer
                // parentheses, and "))," becomes "));". The split on ';' then gives "((0 0,1 0,1
                // 1,0 0))" and "((5 5,6 5,6 6,5 5))". Ring separators inside one polygon look like
                // "),(" and so are not split.
                wktMultiPolygon = wktMultiPolygon.Substring(1, wktMultiPolygon.Length - 2);
                wktMultiPolygon = wktMultiPolygon.Replace(")),", "));");

                IEnumerable<DoublePolygon> polygons =
                    wktMultiPolygon.Split(new[] {';'}).Select(DoublePolygon.FromWKT);

                retval.AddRange(polygons);
            }

            return retval;
        }

        public int CoordDimension
        {
            get
            {
                // This reports 2 when empty and the highest polygon dimension otherwise.
                return Count > 0 ? this.Max(geom => geom.CoordDimension) : 2;
            }
        }

        #region IGeometryShape implementation

        public bool HasM
        {
            get { return this.Any(g => g.HasM); }
        }

        public bool HasZ
        {
            get { return this.Any(g => g.HasZ); }
        }

        /// <summary>
        /// Each polygon's SRID is set to the collection's as a side effect, and the same objects
        /// are returned.
        /// </summary>
        public List<IGeometryShape> GetShapes()
        {
            return this.Select(pol =>
                                   {
                                       pol.SRID = SRID;
                                       return (IGeometryShape) pol;
                                   }).ToList();
        }

        /// <summary>
        /// This is a per-polygon clone that keeps the SRID. The deferred Select is enumerated by
        /// AddRange.
        /// </summary>
        public IGeometryShape Clone()
        {
            IEnumerable<DoublePolygon> retval = this.Select(item => (DoublePolygon)item.Clone());
            return new DoubleMultiPolygon(SRID, retval);
        }

        /// <summary>
        /// The constant hash code is consistent with Equals, but all instances collide.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // ReSharper disable PossibleUnintendedReferenceComparison
            if (ReferenceEquals(this, obj))
            // ReSharper restore PossibleUnintendedReferenceComparison
            {
                return true;
            }

            // Derived types never compare equal, because the type must match exactly.
            if (obj.GetType() != typeof (DoubleMultiPolygon))
            {
                return false;
            }

            // Return true if the fields match:
            return Equals((DoubleMultiPolygon) obj);
        }

        /// <summary>
        /// This is an order-sensitive comparison that uses DoublePolygon.Equals, run after the SRID
        /// and count checks.
        /// </summary>
        public bool Equals(DoubleMultiPolygon shape)
        {
            // If parameter is null return false.
            if (shape == null)
            {
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(this, shape))
            {
                return true;
            }

            // If SRIDs are not the same, return false.
            if (SRID != shape.SRID)
            {
                return false;
            }

            // If lengths are not the same, return false.
            if (Count != shape.Count)
            {
                return false;
            }

            for (int i = 0; i < Count; i++)
            {
                if (!this[i].Equals(shape[i])) { return false; }
            }

            return true;
        }

        public int SRID { get; set; }

        /// <summary>
        /// This is skipped for a null transform or an SRID that already matches. It throws when the
        /// current SRID is not the source, and the SRID is set only after every polygon's
        /// ChangeSridEx has returned.
        /// </summary>
        public void ChangeSRID(IGeoTrf geoTrf)
        {
            if (geoTrf == null || SRID == geoTrf.ToSRID)
            {
                return;
            }
            if (SRID != geoTrf.FromSRID)
            {
                throw new System.ArgumentException(MSG_SRIDMismatch);
            }

            ForEach(polygon => polygon.ChangeSridEx(geoTrf));
            SRID = geoTrf.ToSRID;
        }

        public DoubleBox Box
        {
            get
            {
                DoubleBox box = null;

                // An empty collection returns null at once. Otherwise the first polygon's box
                // seeds a new DoubleBox that later polygons expand.
                if(IsEmpty)
                {
                    return box;
                }

                foreach (DoublePolygon pol in this)
                {
                    if (box == null)
                    {
                        box = new DoubleBox(pol.Box);
                    }
                    else
                    {
                        box.Expand(pol.Box);
                    }
                }

                return box;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return Count == 0;
            }
        }

        public int ShapeCount
        {
            get { return Count; }
        }

        public GeometryType Type
        {
            get { return GeometryType.MultiPolygon; }
        }

        /// <summary>
        /// Any stops at the first polygon whose DeletePoint returns true, so later polygons are not
        /// touched. A polygon emptied here is not removed.
        /// </summary>
        public bool DeletePoint(DoublePoint delPoint)
        {
            return this.Any(polygon => polygon.DeletePoint(delPoint));
        }

        public int NumPoints
        {
            // The total is the sum of the polygons' own point counts.
            get { return this.Sum(line => line.NumPoints); }
        }

        public List<DoublePoint> GetPoints()
        {
            // Points are flattened polygon by polygon, through each polygon's GetPoints.
            return this.SelectMany(pol => pol.GetPoints()).ToList();
        }

        /// <summary>
        /// Each polygon is cleaned, then empty ones are removed. The result is true only if a
        /// polygon was removed.
        /// </summary>
        public bool DropDuplicatePoints(double tol)
        {
            ForEach(polygon => polygon.DropDuplicatePoints(tol));
            return RemoveAll(polygon => polygon.IsEmpty) > 0;
        }

        public bool DropDuplicateSegment()
        {
            ForEach(polygon => polygon.DropDuplicateSegment());
            return RemoveAll(polygon => polygon.IsEmpty) > 0;
        }

        /// <summary>
        /// Count enumerates every polygon, so Despeckle runs on all of them. The non-short-circuit
        /// | ensures RemoveAll runs even when a despeckle already reported a change. The result is
        /// true if any polygon changed or any emptied polygon was dropped.
        /// </summary>
        public bool Despeckle(double tol)
        {
            return this.Count(polygon => polygon.Despeckle(tol)) > 0 | RemoveAll(polygon => polygon.IsEmpty) > 0;
        }

        /// <summary>
        /// Each polygon corrects its holes with the given library. Polygons left empty are then
        /// removed, and nothing is reported back.
        /// </summary>
        public void CorrectHoles(IGeometryLibrary library)
        {
            ForEach(polygon => polygon.CorrectHoles(library));
            RemoveAll(polygon => polygon.IsEmpty);
        }
        #endregion
    }
}
