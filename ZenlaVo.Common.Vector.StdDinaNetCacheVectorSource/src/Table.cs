using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Vector.StdDinaNetCacheVectorSource
{
    public class Table
    {
        public string Name { get; set; }
        /// <summary>
        /// Each Column element becomes one column name.
        /// </summary>
        [XmlElement("Column")]
        public List<string> Columns { get; set; }
    }
}
