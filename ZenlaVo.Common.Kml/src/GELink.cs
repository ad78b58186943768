/*
 * Renders a KML Link whose href is fetched with viewRefreshMode onRegion, and treats two links as
 * equal when their hrefs match.
 */
namespace ZenlaVo.Common.Kml
{
    public class GELink : IKmlSerializable
    {
        private const string fmt =
            @"<Link><href>{0}</href><viewRefreshMode>onRegion</viewRefreshMode></Link>";

        private string href;

        public string Href
        {
            get { return href; }
            set { href = value; }
        }

        #region IKmlSerializable Members

        public string ToKml()
        {
            return string.Format(fmt, href);
        }

        #endregion

        public override bool Equals(object obj)
        {
            var link = obj as GELink;
            if (link == null)
                return false;
            return Href == link.Href;
        }

        public override int GetHashCode()
        {
            // Formatting through {0} turns a null href into an empty string, so hashing never
            // fails on null and stays consistent with Equals.
            return string.Format("{0}", href).GetHashCode();
        }
    }
}
