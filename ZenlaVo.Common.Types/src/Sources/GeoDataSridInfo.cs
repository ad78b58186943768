/*
 * Names an image and lists its extents per spatial reference. FullExtension merges their lat/lon
 * boxes into one WGS84 box and recomputes it on each read.
 */
using System.Linq;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Sources {
    public class GeoDataSridInfo {
        public string ImageName { get; set; }
        public System.Collections.Generic.List<DoubleBoxSRID> BoxSRID { get; set; }

        public DoubleBoxSRID FullExtension {
            get { return new DoubleBoxSRID(SridInfo.WGS84, DoubleBox.Union(BoxSRID.Select(b => b.LatLonBox))); }
        }

        public override string ToString() {
            // A null BoxSRID throws here in Select.
            var srids = BoxSRID.Select(box => box.SRID.ToString()).ToArray();
            
            return string.Format("{0}: {1}", ImageName, string.Join(", ", srids));
        }
    }
}
