namespace Bratetia.Image.WMTS
{
    /// <summary>
    /// Only the style Identifier is read.
    /// </summary>
    public class Style
    {
        private string identifierField;
        public Style() { }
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
