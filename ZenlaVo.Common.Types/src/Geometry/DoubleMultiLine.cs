/*
 * Holds a multi-line geometry as a list of DoubleLine that shares one SRID. It reads and writes
 * WKT: the text is built from each line's own AsText and prefixed with a type tag that
 * DoublePoint.GetWktType builds from CoordDimension and HasM. When parsing, the dimension tag is
 * taken off and passed on to every line. ChangeSRID reprojects every line and then updates the
 * collection's SRID, and GetShapes pushes that SRID onto the lines. Equality compares the SRID and
 * then the lines in order. DeletePoint and the duplicate-dropping methods edit the lines in place
 * and remove lines that end up empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Geometry
{
    public class DoubleMultiLine : List<DoubleLine>, IGeometryShape
    {
        /// <summary>
        /// These message strings are public, mutable statics. The static constructor passes this
        /// type to Helpers.TranslateMessages, and it runs once, before the type is first used.
        /// </summary>
        public static string MSG_SRIDMismatch = @"El SRID es distinto de geoTrf.FromSRID";
        public static string MSG_CantDeletePoint = @"No se puede borrar el punto porque la multilínea sólo tiene una línea con un único punto";
        
        public const string WktType = "MULTILINESTRING";

        static DoubleMultiLine()
        {
            Helpers.TranslateMessages<DoubleMultiLine>();
        }

        public DoubleMultiLine()
        {
        }

        public DoubleMultiLine(int srid)
        {
            SRID = srid;
        }

        public DoubleMultiLine(int srid, IEnumerable<DoubleLine> shape)
            : this(srid)
        {
            AddRange(shape);
        }

        public GeometryType Type
        {
            get
            {
                return GeometryType.MultiLine;
            }
        }

        public int SRID { get; set; }

        public string AsText()
        {
            // Each line's text is followed by a comma, and TrimEnd then drops the trailing one.
            // For lines that render as A and B, the fold gives "(A,B," and the result is "(A,B)".
            // With no lines the result is "()".
            string retval = this.Aggregate("(", (current, doubleLine) => current + (doubleLine.AsText() + ","));
            return retval.TrimEnd(',') + ")";
        }

        public string AsText(int precision)
        {
            string retval = this.Aggregate("(", (current, doubleLine) => current + (doubleLine.AsText(precision) + ","));
            return retval.TrimEnd(',') + ")";
        }

        public string ToWKT()
        {
            // An empty collection gives " EMPTY" with a leading space, appended straight after the
            // type tag. The tag is built from CoordDimension, which reports 2 when there are no
            // lines.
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

        public static DoubleMultiLine FromWKT(string wktMultiLineString)
        {
            DoubleMultiLine retval = new DoubleMultiLine();

            // Trim with a char array removes any of the keyword's letters from both ends, treating
            // them as a set rather than as the word. The space after the keyword is what stops the
            // trim before a dimension tag.
            wktMultiLineString = wktMultiLineString.ToUpper().Trim(WktType.ToCharArray());
            // A Z, M or ZM tag after the keyword is taken off and handed to each line, so a third
            // value stays a measure where the tag says M.
            string tagged = wktMultiLineString.Trim();
            // Worked example: for "ZM ((...))", TrimStart and Trim leave "((...))". The Substring
            // on the next line then yields "ZM " (with its space) as the dimension prefix. For "Z
            // EMPTY", the remainder is "EMPTY" and the prefix is "Z ".
            wktMultiLineString = tagged.TrimStart('Z', 'M').Trim();
            string dimension = tagged.Substring(0, tagged.Length - wktMultiLineString.Length);

            if (wktMultiLineString != "EMPTY")
            {
                // The outer parentheses are cut off by position, so the text must start with "("
                // and end with ")". Then every "),", which closes one line and comes before the
                // next, becomes ");". This lets the split on ';' separate lines without splitting
                // the commas between coordinates.
                wktMultiLineString = wktMultiLineString.Substring(1, wktMultiLineString.Length - 2);
                wktMultiLineString = wktMultiLineString.Replace("),", ");");

                IEnumerable<DoubleLine> lines = wktMultiLineString.Split(new[] { ';' }).Select(line => DoubleLine.FromWKT(dimension + line));
                retval.AddRange(lines);
            }

            return retval;
        }

        public int CoordDimension
        {
            get
            {
                // An empty collection reports 2. Otherwise the highest dimension wins, so mixing a
                // 2D line with a 3D line gives 3.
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
        /// This is a side effect: each line's SRID is overwritten with the collection's. The
        /// returned list holds the same line objects, not copies.
        /// </summary>
        public List<IGeometryShape> GetShapes()
        {
            return this.Select(line =>
                                   {
                                       line.SRID = SRID;
                                       return (IGeometryShape) line;
                                   }).ToList();
        }

        /// <summary>
        /// Each line is cloned and the SRID carries over. The lazy Select is enumerated by AddRange
        /// inside the constructor.
        /// </summary>
        public IGeometryShape Clone()
        {
            IEnumerable<DoubleLine> retval = this.Select(item => (DoubleLine)item.Clone());
            return new DoubleMultiLine(SRID, retval);
        }

        /// <summary>
        /// The constant 0 stays consistent with Equals, since equal collections always share a hash
        /// code, but every instance falls into the same hash bucket.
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

            // Only an exact type match proceeds, so an instance of a derived type is never equal
            // to this one.
            if (obj.GetType() != typeof(DoubleMultiLine))
            {
                return false;
            }

            // Return true if the fields match:
            return Equals((DoubleMultiLine)obj);
        }

        /// <summary>
        /// The comparison is order-sensitive: the same lines in a different order are not equal.
        /// Each pair is compared with DoubleLine.Equals.
        /// </summary>
        public bool Equals(DoubleMultiLine shape)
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
        /// The result is null when there are no lines. The first line's box seeds a new DoubleBox,
        /// and each later line's box expands it.
        /// </summary>
        public DoubleBox Box
        {
            get
            {
                DoubleBox box = null;

                foreach (DoubleLine line in this)
                {
                    if (box == null)
                    {
                        box = new DoubleBox(line.Box);
                    }
                    else
                    {
                        box.Expand(line.Box);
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
        /// This does nothing when the transform is null or the SRID already matches the target. It
        /// throws when the current SRID is not the transform's source. The SRID is updated only
        /// after every line's ChangeSridEx has returned.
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
            
            ForEach(line => line.ChangeSridEx(geoTrf));
            SRID = geoTrf.ToSRID;
        }
        #endregion

        /// <summary>
        /// Only the first line that contains the point (found with IndexOf) is edited. A line that
        /// holds just that point is removed entirely, unless it is the only line, which throws.
        /// Returning right after the edit also keeps the foreach from continuing over a list that
        /// Remove has changed.
        /// </summary>
        public bool DeletePoint(DoublePoint delPoint)
        {
            foreach (DoubleLine doubleLine in this)
            {
                int index = doubleLine.IndexOf(delPoint);
                if (index != -1)
                {
                    if (doubleLine.Count == 1)
                    {
                        if (Count == 1)
                        {
                            throw new Exception(MSG_CantDeletePoint);
                        }

                        Remove(doubleLine);
                    }
                    else
                    {
                        doubleLine.RemoveAt(index);
                    }

                    return true;
                }
            }

            return false;
        }

        public int NumPoints
        {
            // The total is the sum of each line's own point count.
            get { return this.Sum(line => line.NumPoints); }
        }

        public List<DoublePoint> GetPoints()
        {
            // The points are flattened in line order, and the returned list holds the same point
            // objects.
            return this.SelectMany(line => line).ToList();
        }

        /// <summary>
        /// Each line drops its near-duplicate points within tol. The return value only reports
        /// whether a line became empty and was removed, not whether any points were dropped.
        /// </summary>
        public bool DropDuplicatePoints(double tol)
        {
            ForEach(line => line.DropDuplicatePoints(tol));
            return RemoveAll(line => line.IsEmpty) > 0;
        }

        /// <summary>
        /// The same pattern as DropDuplicatePoints: lines are cleaned in place, empty ones are
        /// removed, and only a removal makes this return true.
        /// </summary>
        public bool DropDuplicateSegment()
        {
            ForEach(line => line.DropDuplicateSegment());
            return RemoveAll(line => line.IsEmpty) > 0;
        }
    }
}
