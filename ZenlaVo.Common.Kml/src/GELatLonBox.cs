/*
 * Holds the north, south, east and west edges of a box, renders them as a KML LatLonBox and
 * compares boxes by those four values.
 */
using System;

namespace ZenlaVo.Common.Kml
{
    public class GELatLonBox : IKmlSerializable
    {
        private const string fmt =
            @"<LatLonBox> <north>{0}</north> <south>{1}</south> <east> {2}</east> <west> {3}</west></LatLonBox>";

        private double east;
        private double north;
        private double south;
        private double west;

        public double North
        {
            get { return north; }
            set { north = value; }
        }

        public double South
        {
            get { return south; }
            set { south = value; }
        }

        public double East
        {
            get { return east; }
            set { east = value; }
        }

        public double West
        {
            get { return west; }
            set { west = value; }
        }


        #region IKmlSerializable Members

        public string ToKml()
        {
            // Values are formatted with the current culture, and every comma is then turned into a
            // period. So 55,75 from a comma-decimal culture is written as 55.75.
            return string.Format(fmt, North, South, East, West).Replace(',', '.');
        }

        #endregion

        public override bool Equals(object obj)
        {
            var geBox = obj as GELatLonBox;
            if (geBox == null)
                return false;
            return north == geBox.north && south == geBox.south && east == geBox.east && west == geBox.west;
        }

        public override int GetHashCode()
        {
            // Hashes the concatenated edges, which keeps it consistent with Equals; distinct boxes
            // can still collide.
            return string.Format("{0}{1}{2}{3}", north, south, east, west).GetHashCode();
        }
    }
}
