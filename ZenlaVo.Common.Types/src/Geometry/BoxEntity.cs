/*
 * A DoubleBox extent tagged with a spatial reference id (SRID). Equality and ToString take the
 * SRID into account. Union merges many boxes into one, provided they all share the same SRID.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Types.Geometry
{
    public class BoxEntity : DoubleBox, IEquatable<BoxEntity>
    {
        public Int32 SRID { get; set; }

        public BoxEntity()
        {
        }

        public BoxEntity(int srid, double xMin, double yMin, double xMax, double yMax) : base(xMin, yMin, xMax, yMax)
        {
            SRID = srid;
        }

        public BoxEntity(int srid, DoubleBox box) : base(box) 
        {
            SRID = srid;
        }

        public BoxEntity(BoxEntity box) : this(box.SRID, box){}

        /// <summary>
        /// Each read builds a new instance, so a caller can change the returned box without
        /// affecting later reads.
        /// </summary>
        public static BoxEntity SIGPAC_EXTENSION
        {
            get { return new BoxEntity(SridInfo.WGS84, -19.0, 27.0, 5.0, 44.0); }
        }

        public static BoxEntity MAX_EXTENSION
        {
            get { return new BoxEntity(SridInfo.WGS84, -180.0, -90.0, 180.0, 90.0); }
        }

        /// <summary>
        /// The first non-null box fixes the SRID and is copied, so the input boxes are never
        /// expanded. Each later box grows that copy.
        /// </summary>
        public static BoxEntity Union(IEnumerable<BoxEntity> list)
        {
            int SRID = 0;
            DoubleBox result = null;
            foreach (var box in list)
            {
                if (box == null) continue;

                if (result == null)
                {
                    SRID = box.SRID;
                    result = new DoubleBox(box);
                }
                else
                {
                    // A single box whose SRID differs from the first box's makes the whole union
                    // throw.
                    if (SRID != box.SRID) throw new Exception("El SRID de todas las cajas debe ser el mismo.");

                    result.Expand(box);
                }
            }
            // An empty sequence, or one with only nulls, gives null rather than an empty box.
            return result != null ? new BoxEntity(SRID, result) : null;
        }

        #region IEquatable<BoxEntity> Members

        public bool Equals(BoxEntity box)
        {
            return box == null ? false : SRID == box.SRID && base.Equals(box);
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0}: {1}", SRID, base.ToString());
        }
    }
}
