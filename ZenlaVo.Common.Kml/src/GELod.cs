/*
 * Describes a KML level-of-detail range in pixels, optionally with fade extents. Equality and
 * hashing consider only the min and max pixel values.
 */
namespace ZenlaVo.Common.Kml
{
    public class GELod : IKmlSerializable
    {
        private const string fmt =
            @" <Lod>  <minLodPixels>{0}</minLodPixels>  <maxLodPixels>{1}</maxLodPixels> </Lod>";

        private const string fmt1 =
            @" <Lod>  <minLodPixels>{0}</minLodPixels>  <maxLodPixels>{1}</maxLodPixels>  <minFadeExtent>{2}</minFadeExtent>  <maxFadeExtent>{3}</maxFadeExtent> </Lod>";

        /// <summary>
        /// Reads the shared GEParams.MaxLodPixels default (-1, which KML treats as no upper limit)
        /// at construction, so a later change to it affects only new instances. MinLodPixels stays
        /// 0.
        /// </summary>
        public GELod()
        {
            MaxLodPixels = GEParams.MaxLodPixels;
        }

        public GELod(int minLodPixels, int maxLodPixels, int minFadeExtent, int maxFadeExtent)
        {
            MinLodPixels = minLodPixels;
            MaxLodPixels = maxLodPixels;
            MinFadeExtent = minFadeExtent;
            MaxFadeExtent = maxFadeExtent;
        }

        public int MinFadeExtent { get; set; }

        public int MaxFadeExtent { get; set; }

        public int MinLodPixels { get; set; }

        public int MaxLodPixels { get; set; }

        #region IKmlSerializable Members

        public string ToKml()
        {
            // Fade extents are written only when both are positive. For example, (128, -1, 256, 0)
            // yields only minLodPixels 128 and maxLodPixels -1.
            if (MinFadeExtent > 0 && MaxFadeExtent > 0)
            {
                return string.Format(fmt1, MinLodPixels, MaxLodPixels, MinFadeExtent, MaxFadeExtent);
            }
            return string.Format(fmt, MinLodPixels, MaxLodPixels);
        }

        #endregion

        public override bool Equals(object obj)
        {
            var geLod = obj as GELod;
            if (geLod == null)
                return false;
            return MinLodPixels == geLod.MinLodPixels && MaxLodPixels == geLod.MaxLodPixels;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}{1}", MinLodPixels, MaxLodPixels).GetHashCode();
        }
    }
}
