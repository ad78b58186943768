/*
 * Extends the four-edge box with altitude bounds and renders a LatLonAltBox whose altitudeMode is
 * always clampToGround. Equality and hashing cover all six values.
 */
namespace ZenlaVo.Common.Kml
{
    public class GELatLonAltBox : GELatLonBox
    {
        private const string fmt =
            @"<LatLonAltBox> <north>{0}</north> <south>{1}</south> <east> {2}</east> <west> {3}</west> <minAltitude>{4}</minAltitude> <maxAltitude>{5}</maxAltitude><altitudeMode>clampToGround</altitudeMode></LatLonAltBox>";

        private int maxAltitude;
        private int minAltitude;

        public GELatLonAltBox()
        {
        }

        public GELatLonAltBox(double north, double south, double east, double west)
        {
            North = north;
            South = south;
            East = east;
            West = west;
        }

        public int MaxAltitude
        {
            get { return maxAltitude; }
            set { maxAltitude = value; }
        }

        public int MinAltitude
        {
            get { return minAltitude; }
            set { minAltitude = value; }
        }

        public override bool Equals(object obj)
        {
            var geBox = obj as GELatLonAltBox;
            if (geBox == null)
                return false;
            return base.Equals(obj) && maxAltitude == geBox.MaxAltitude && minAltitude == geBox.MinAltitude;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}{2}{3}{4}{5}", North, South, East, West, MinAltitude, MaxAltitude).GetHashCode();
        }

        #region IKmlSerializable Members

        /// <summary>
        /// This method hides the base method rather than overriding it, so a call through a
        /// GELatLonBox or IKmlSerializable reference yields the plain LatLonBox form. GERegion
        /// calls it through its GELatLonAltBox-typed property and so gets this form. Commas are
        /// replaced after formatting, so 55,75 under a comma-decimal culture becomes 55.75.
        /// </summary>
        public new string ToKml()
        {
            return string.Format(fmt, North, South, East, West, MinAltitude, MaxAltitude).Replace(',', '.');
        }

        #endregion
    }
}
