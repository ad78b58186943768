using System.Linq;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Contains code values filter for atribute values
    /// </summary>
    [XmlType("CodeList")]
    public class CodeListInfo
    {
        /// <summary>
        /// Table name where the list is stored
        /// </summary>
        [XmlAttribute]
        public string TableName { get; set; }
        /// <summary>
        /// Column name of table that identifies each record on table.
        /// If is null PrimaryKey is assumed.
        /// </summary>
        [XmlAttribute]
        public string CodeName { get; set; }
        /// <summary>
        /// Filter Code array for select records from a database.
        /// Normaly you specify a codename list.
        /// </summary>
        [XmlArrayItem("FilterCode")]
        public string[] FilterCodes { get; set; }
        /// <summary>
        /// Column name of table that descrives code mean. 
        /// If is null DisplayMember is assumed.
        /// </summary>
        [XmlAttribute]
        public string DescName { get; set; }
        /// <summary>
        /// Optional columnName of table that is stored on the Code Value.
        /// If null, CodeName is assumed.
        /// </summary>
        [XmlAttribute]
        public string DisplayMember { get; set; }

        public override string ToString()
        {
            // For display only. Null parts print as empty text, so TableName "Cultivos" with
            // CodeName null gives "Cultivos on ".
            return TableName + " on " + CodeName;
        }

    }
}
