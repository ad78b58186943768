/*
 * Per-layer settings looked up by LayerName. Info is a description template with [id]
 * placeholders, and Precission is the number of decimal digits coordinates are rounded to.
 */
using ZenlaVo.Common.Kml;

namespace ZenlaVo.Common.Kml
{
    public class KmlSerializerCfgItem
    {
        public string LayerName { get; set; }

        public string Info { get; set; }

        public string Color { get; set; }

        public int Precission { get; set; }

        public float Size { get; set; }

        public string Icon { get; set; }
    }
}
