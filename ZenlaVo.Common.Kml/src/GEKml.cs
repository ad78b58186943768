/*
 * Holds a ready-made KML fragment and returns it unchanged, so prebuilt markup can sit in a
 * GEDocument.
 */
namespace ZenlaVo.Common.Kml
{
    public class GEKml : IKmlSerializable
    {
        private readonly string kml;

        public GEKml(string kml)
        {
            this.kml = kml;
        }

        #region IKmlSerializable Members

        public string ToKml()
        {
            return kml;
        }

        #endregion
    }
}
