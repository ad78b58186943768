/*
 * Wraps a GELineStyle in a Style element with the given id; a new style starts with an opaque
 * white line of width 1.
 */
namespace ZenlaVo.Common.Kml
{
    public class GEStyle : IKmlSerializable
    {
        private const string fmt =
            @"<Style id=""{0}"">{1}</Style>";

        private readonly string id;

        public GEStyle(string id)
        {
            this.id = id;
            GELineStyle = new GELineStyle("ffffffff", 1);
        }

        public GELineStyle GELineStyle { get; set; }

        #region IKmlSerializable Members

        public string ToKml()
        {
            return string.Format(fmt, id, GELineStyle.ToKml());
        }

        #endregion
    }
}
