/*
 * Holds one ResourceURL entry of a layer, taken entirely from the format, resourceType and
 * template attributes of that element. The template text is stored as given, with no placeholder
 * substitution here. Any attribute left out stays null, so readers must check each one.
 */
namespace Bratetia.Image.WMTS
{
    public class ResourceURL
    {
        private string formatField;
        private string resourceTypeField;
        private string templateField;

        public ResourceURL() { }
        [System.Xml.Serialization.XmlAttribute(AttributeName = "format")]
        public string Format
        {
            get
            {
                return this.formatField;
            }
            set
            {
                this.formatField = value;
            }
        }
        [System.Xml.Serialization.XmlAttribute(AttributeName = "resourceType")]
        public string ResourceType
        {
            get
            {
                return this.resourceTypeField;
            }
            set
            {
                this.resourceTypeField = value;
            }
        }
        [System.Xml.Serialization.XmlAttribute(AttributeName = "template")]
        public string Template
        {
            get
            {
                return this.templateField;
            }
            set
            {
                this.templateField = value;
            }
        }
    }
}
