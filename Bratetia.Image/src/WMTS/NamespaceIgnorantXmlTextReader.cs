/*
 * Reads XML while reporting no namespace on any node, so namespace-free serializer mappings still
 * match, and it resolves no external resources.
 */
namespace Bratetia.Image.WMTS
{
    public class NamespaceIgnorantXmlTextReader : System.Xml.XmlTextReader
    {
        public NamespaceIgnorantXmlTextReader(System.IO.TextReader reader) : base(reader)
        {
            this.XmlResolver = null;
        }
        public override string NamespaceURI
        {
            get
            {
                return "";
            }
        }
    }
}
