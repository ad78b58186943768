/*
 * Plain data holder for one layer style, filled by the XML serializer, which maps child elements
 * onto properties by name.
 */
namespace Bratetia.Image.WMTS
{
    /// <summary>
    /// The style's Title and Identifier are read.
    /// </summary>
    public class Style
    {
        private string identifierField;
        [System.Xml.Serialization.XmlElement("Title")]
        public string Title { get; set; }
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object before it
        /// sets properties.
        /// </summary>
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
