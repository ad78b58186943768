/*
 * Holds provider settings read by XmlSerializer: an MDB string and a list of paths, each
 * serialized as a Path element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Vector.DDM
{
    public class DDMInnerSettings
    {
        public string MDB { get; set; }

        [XmlArrayItem("Path")]
        public List<string> Paths { get; set; }

        public DDMInnerSettings()
        {
            Paths = new List<string>();
        }
    }

}
