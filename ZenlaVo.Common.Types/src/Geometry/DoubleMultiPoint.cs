/*
 * Holds a multi-point geometry as a list of DoublePoint with a shared SRID. It writes WKT by
 * joining each point's text inside parentheses after a tag from DoublePoint.GetWktType, and reads
 * WKT by splitting the coordinate list on commas and passing each piece to DoublePoint.FromWKT.
 * ChangeSRID reprojects every point and then updates the collection's SRID, and GetShapes stamps
 * that SRID onto the points. DeletePoint never removes the last remaining point, and the
 * duplicate-dropping methods leave the collection untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Geometry
{
    public class DoubleMultiPoint : List<DoublePoint>, IGeometryShape
    {
        /// <summary>
        /// These message strings are public, mutable statics. The static constructor hands this
        /// type to Helpers.TranslateMessages once, before first use.
        /// </summary>
        public static string MSG_SRIDMismatch = @"El SRID es distinto de geoTrf.FromSRID";
        public static string MSG_CantDeletePoint = @"No se puede borrar el punto porque la entidad geométrica quedaría vacía";
        
        public const string WktType = "MULTIPOINT";

        static DoubleMultiPoint()
        {
            Helpers.TranslateMessages<DoubleMultiPoint>();
        }

        public DoubleMultiPoint()
        {
        }

        public DoubleMultiPoint(int srid)
        {
            SRID = srid;
        }

        public DoubleMultiPoint(int srid, IEnumerable<DoublePoint> shape)
            : this(srid)
        {
            AddRange(shape);
        }

        public GeometryType Type
        {
            get
            {
                return GeometryType.MultiPoint;
            }
        }

        public int SRID { get; set; }

        public string AsText()
        {
            // Points are joined with ", ", and TrimEnd removes any trailing commas and spaces as a
            // character set. For points rendering as A and B, "(A, B, " becomes "(A, B)".
            string retval = this.Aggregate("(", (current, point) => current + (point.AsText() + ", "));
            return retval.TrimEnd(", ".ToCharArray()) + ")";
        }

        public string AsText(int precision)
        {
            string retval = this.Aggregate("(", (current, point) => current + (point.AsText(precision, "") + ", "));
            return retval.TrimEnd(", ".ToCharArray()) + ")";
        }

        public string ToWKT()
        {
            // An empty multipoint writes the tag followed by " EMPTY". CoordDimension then falls
            // back to 2.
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

        public static DoubleMultiPoint FromWKT(string wktMultiPoint)
        {
            DoubleMultiPoint retval = new DoubleMultiPoint();

            // Trim removes the keyword's letters as a set from both ends. No Z/M tag is stripped
            // here, so any tag stays in the text that is passed on.
            wktMultiPoint = wktMultiPoint.ToUpper().Trim(WktType.ToCharArray());
            wktMultiPoint = wktMultiPoint.Trim();

            if (wktMultiPoint != "EMPTY")
            {
                // All leading "(" and trailing ")" characters are removed, so "(1 2, 3 4)" becomes
                // "1 2, 3 4". The split then hands "1 2" and " 3 4" to DoublePoint.FromWKT.
                wktMultiPoint = wktMultiPoint.TrimStart('(');
                wktMultiPoint = wktMultiPoint.TrimEnd(')');

                IEnumerable<DoublePoint> points = wktMultiPoint.Split(new[] { ',' }).Select(DoublePoint.FromWKT);

                retval.AddRange(points);
            }

            return retval;
        }

        public int CoordDimension
        {
            get
            {
                // With no points this reports 2. Otherwise it reports the largest dimension among
                // the points.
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
        /// This overwrites each point's SRID with the collection's and returns the same point
        /// objects.
        /// </summary>
        public List<IGeometryShape> GetShapes()
        {
            return this.Select(point =>
                                   {
                                       point.SRID = SRID;
                                       return (IGeometryShape) point;
                                   })
                       .ToList();
        }

        /// <summary>
        /// Each point is cloned and the SRID is kept. The deferred Select is consumed by AddRange
        /// in the constructor.
        /// </summary>
        public IGeometryShape Clone()
        {
            IEnumerable<DoublePoint> retval = this.Select(item => (DoublePoint)item.Clone());
            return new DoubleMultiPoint(SRID, retval);
        }

        /// <summary>
        /// A constant hash agrees with Equals, but every instance shares one bucket.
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

            // Only an exact type match counts as equal.
            if (obj.GetType() != typeof(DoubleMultiPoint))
            {
                return false;
            }

            // Return true if the fields match:
            return Equals((DoubleMultiPoint)obj);
        }

        /// <summary>
        /// Points are compared pairwise in order with DoublePoint.Equals, after the SRID and count
        /// have been checked.
        /// </summary>
        public bool Equals(DoubleMultiPoint shape)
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

        /// <summary>
        /// The result is null when empty. The first point makes a zero-size box at its own X and Y,
        /// and later points expand it.
        /// </summary>
        public DoubleBox Box
        {
            get
            {
                DoubleBox box = null;

                foreach (DoublePoint point in this)
                {
                    if (box == null)
                    {
                        box = new DoubleBox(point.X, point.Y, point.X, point.Y);
                    }
                    else
                    {
                        box.Expand(point);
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

        /// <summary>
        /// This returns without change for a null transform or when already at the target SRID. It
        /// throws on a source SRID mismatch, and otherwise converts each point before updating the
        /// SRID.
        /// </summary>
        public void ChangeSRID(IGeoTrf geoTrf)
        {
            if (geoTrf == null || SRID == geoTrf.ToSRID)
            {
                return;
            }
            if (SRID != geoTrf.FromSRID)
            {
                throw new ArgumentException(MSG_SRIDMismatch);
            }
            ForEach(xpoint => xpoint.ChangeSridEx(geoTrf));
            SRID = geoTrf.ToSRID;
        }
        #endregion

        /// <summary>
        /// A point that is absent returns false before the count check, so a single-point
        /// collection only throws when the point is actually found. Only the first equal point is
        /// removed.
        /// </summary>
        public bool DeletePoint(DoublePoint delPoint)
        {
            int index = IndexOf(delPoint);
            if (index == -1)
            {
                return false;
            }

            if (Count == 1)
            {
                throw new Exception(MSG_CantDeletePoint);
            }

            RemoveAt(index);
            return true;
        }

        public int NumPoints
        {
            get { return Count; }
        }

        public List<DoublePoint> GetPoints()
        {
            // The new list holds the same point objects, so editing a point affects this
            // collection.
            return new List<DoublePoint>(this);
        }

        /// <summary>
        /// This always returns false and changes nothing. DropDuplicateSegment below does the same.
        /// </summary>
        public bool DropDuplicatePoints(double tol)
        {
            return false;
        }

        public bool DropDuplicateSegment()
        {
            return false;
        }
    }


}
