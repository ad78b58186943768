/*
 * Emits the layer's Region followed by the KML of its network links, concatenated with no
 * enclosing element.
 */
using System.Collections.Generic;

namespace ZenlaVo.Common.Kml
{
    public class GELayer : IKmlSerializable
    {
        private const string fmt = @"{0}{1}{2}{3}{4}";

        private string name = string.Empty;
        private List<GENetworkLink> networkLinks = new List<GENetworkLink>();
        private GERegion region = new GERegion();

        #region IKmlSerializable Members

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

        public List<GENetworkLink> NetworkLinks
        {
            get { return networkLinks; }
            set { networkLinks = value; }
        }

        public virtual string ToKml()
        {
            // The four slots feed the four link placeholders of fmt, and unused slots stay empty.
            // If NetworkLinks has more than four entries, the loop indexes past the array and
            // throws IndexOutOfRangeException.
            var links = new[] {"", "", "", ""};
            var region = Region.ToKml();
            for (var i = 0; i < NetworkLinks.Count; i++)
            {
                links[i] = NetworkLinks[i].ToKml();
            }

            return string.Format(fmt, region, links[0], links[1], links[2], links[3]);
        }

        #endregion
    }
}
