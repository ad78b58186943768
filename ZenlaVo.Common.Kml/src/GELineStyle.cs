using System.Globalization;

namespace ZenlaVo.Common.Kml
{
    public class GELineStyle : IKmlSerializable
    {
        /// <summary>
        /// Color is an aabbggrr hex string. Width is formatted with the invariant culture, so a
        /// fractional width keeps the decimal point KML reads.
        /// </summary>
        private const string fmt = @"<LineStyle><color>{0}</color><width>{1}</width></LineStyle>";

        public GELineStyle(string color, float width)
        {
            Color = color;
            Width = width;
        }

        public string Color { get; set; }
        public float Width { get; set; }

        #region IKmlSerializable Members

        public string ToKml()
        {
            return string.Format(CultureInfo.InvariantCulture, fmt, Color, Width);
        }

        #endregion
    }
}
