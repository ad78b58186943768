/*
 * Renders a Region from its LatLonAltBox and then its Lod. Both start as fresh instances, so a new
 * region has a zero box and the default Lod.
 */
namespace ZenlaVo.Common.Kml
{
    public class GERegion : IKmlSerializable
    {

        private const string fmt = @"<Region> {0} {1}</Region>";

        private GELatLonAltBox latLonAltBox = new GELatLonAltBox();
        private GELod lod = new GELod();

        #region IKmlSerializable Members

        public GELatLonAltBox LatLonAltBox
        {
            get { return latLonAltBox; }
            set { latLonAltBox = value; }
        }

        public GELod Lod
        {
            get { return lod; }
            set { lod = value; }
        }

        public string ToKml()
        {
            return string.Format(fmt, LatLonAltBox.ToKml(), Lod.ToKml());
        }

        #endregion
    }
}
