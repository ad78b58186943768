/*
 * Wraps the KML of every element in Elements, in list order and with no separator, inside one
 * document that has the XML declaration and kml root. An empty list gives an empty Document
 * element.
 */
using System.Collections.Generic;
using System.Text;

namespace ZenlaVo.Common.Kml
{
    public class GEDocument : IKmlSerializable
    {
        private const string fmt = @"<?xml version=""1.0"" encoding=""utf-8""?><kml xmlns=""http://earth.google.com/kml/2.2""><Document>{0}</Document></kml>";
        public GEDocument()
        {
            Elements = new List<IKmlSerializable>();
        }

        public List<IKmlSerializable> Elements { get; set; }

        public string ToKml()
        {
            var sb = new StringBuilder();
            foreach (var item in Elements)
                sb.Append(item.ToKml());
            return string.Format(fmt, sb);
        }
    }
}
