/*
 * Pairs an SRID with its own copy of a DoubleBox extent. Every constructor that takes a box copies
 * it, so later changes to the source box do not reach this object. Equals compares the SRID and
 * the boxes.
 */
using System;

namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Caja double para almacenar extensiones en espacio de coordenadas 
    /// </summary>
    public class DoubleBoxSRID
    {
        public DoubleBoxSRID()
        {
            LatLonBox = new DoubleBox();
        }

        public DoubleBoxSRID(int srid, DoubleBox box)
        {
            LatLonBox = new DoubleBox(box);
            SRID = srid;
        }

        /// <summary>
        /// A BoxEntity is itself a DoubleBox, so it is passed as the box to copy, along with its
        /// own SRID.
        /// </summary>
        public DoubleBoxSRID(BoxEntity boxEntity) : this(boxEntity.SRID, boxEntity)
        {
        }

        public DoubleBoxSRID(DoubleBoxSRID boxSrid) : this(boxSrid.SRID, boxSrid.LatLonBox)
        {
        }

        public Int32 SRID { get; set; }

        public DoubleBox LatLonBox { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", SRID, LatLonBox);
        }

        public bool Equals(DoubleBoxSRID box)
        {
            return box == null ? false : SRID == box.SRID && LatLonBox.Equals(box.LatLonBox);
        }
    }
}
