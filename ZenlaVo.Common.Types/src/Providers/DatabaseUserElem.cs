/*
 * One named database user entry; its connection values serialize under the ListValues element
 * inside a server's list.
 */
#region Imports

using System.Xml.Serialization;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    public class DatabaseUserElem
    {
        #region Properties

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("ListValues")]
        public DatabaseUserValues ListValues { get; set; }

        #endregion
    }
}
