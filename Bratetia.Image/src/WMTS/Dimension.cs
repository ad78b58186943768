/*
 * Carries one Dimension element of a layer, keeping only the text of its Identifier child; the
 * serializer skips any other children.
 */
namespace Bratetia.Image.WMTS
{
    public class Dimension
    {
        private string identifierField;
        public Dimension() { }
        [System.Xml.Serialization.XmlElement("Identifier")]
        public string Identifier
        {
            get
            {
                return this.identifierField;
            }
            set
            {
                this.identifierField = value;
            }
        }
    }
}
