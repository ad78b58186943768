/*
 * Wraps the ambient settings of several documents for XML. The constructor creates an empty list,
 * and the XmlElement name writes each entry as a repeated DocumentAmbientSettings element with no
 * wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
    public class ListAmbientSettings
    {
        public ListAmbientSettings()
        {
            Documents = new List<DocumentAmbientSettings>();
        }

        [XmlElement("DocumentAmbientSettings")]
        public List<DocumentAmbientSettings> Documents { get; set; }
    }
}
