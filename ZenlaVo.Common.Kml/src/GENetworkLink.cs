/*
 * Renders a named NetworkLink holding its Region and then its Link, each a default object unless
 * replaced. GEParams keeps static, mutable level-of-detail defaults that are shared process-wide.
 */
namespace ZenlaVo.Common.Kml
{
    public class GENetworkLink : IKmlSerializable
    {
        private const string fmt = @"<NetworkLink><name>{0}</name>{1}{2}</NetworkLink>";

        private string name;

        private GELink link = new GELink();
        private GERegion region = new GERegion();

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public GERegion Region
        {
            get { return region; }
            set { region = value; }
        }

        public GELink Link
        {
            get { return link; }
            set { link = value; }
        }

        #region IKmlSerializable Members

        public string ToKml()
        {
            // A null name formats as an empty name element. Region and link must be non-null,
            // because their ToKml is called directly.
            return string.Format(fmt, name, region.ToKml(), link.ToKml());
        }

        #endregion
    }

    public class GEParams
    {
        public static int MinLodPixels = 128;

        public static int MaxLodPixels = -1;

        public static int MinFadeExtent = 256;
        public static int MaxFadeExtent = 256;
    }
}
