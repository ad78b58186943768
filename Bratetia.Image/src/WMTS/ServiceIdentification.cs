/*
 * Keeps the Title and Abstract texts of the ServiceIdentification element as plain strings. Each
 * is null when its element is missing, and any other children of the element are not kept.
 */
namespace Bratetia.Image.WMTS
{
    public class ServiceIdentification
    {
        private string abstractField;
        private string titleField;
        public ServiceIdentification() { }
        [System.Xml.Serialization.XmlElement("Abstract")]
        public string Abstract
        {
            get
            {
                return this.abstractField;
            }
            set
            {
                this.abstractField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("Title")]
        public string Title
        {
            get
            {
                return this.titleField;
            }
            set
            {
                this.titleField = value;
            }
        }
    }
}
