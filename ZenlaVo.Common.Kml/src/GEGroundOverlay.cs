/*
 * Renders a GroundOverlay from a draw order, a color, an image href and a LatLonBox. A new overlay
 * has an opaque white color, an empty href, draw order 0 and a box with all edges at zero.
 */
namespace ZenlaVo.Common.Kml
{
    public class GEGroundOverlay : IKmlSerializable
    {
        private const string fmt =
            @"<GroundOverlay> <drawOrder> {0} </drawOrder> <color> {1} </color> <Icon>  <href> {2} </href> </Icon> {3} </GroundOverlay>";

        public GEGroundOverlay()
        {
            Color = "FFFFFFFF";
            Href = "";
            LatLonBox = new GELatLonBox();
        }

        public GELatLonBox LatLonBox { get; set; }
        public int DrawOrder { get; set; }
        public string Href { get; set; }
        public string Color { get; set; }

        #region IKmlSerializable Members

        public string ToKml()
        {
            // LatLonBox must not be null, since its ToKml is called directly.
            return string.Format(fmt, DrawOrder, Color, Href, LatLonBox.ToKml());
        }

        #endregion
    }
}
