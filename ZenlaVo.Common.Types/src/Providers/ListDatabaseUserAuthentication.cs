/*
 * Root XML object for the saved database user data; it holds one ListDatabaseUserAuthentication
 * element for each server type.
 */
#region Imports

using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    [XmlType("UserData")]
    [XmlRoot(IsNullable = false)]
    public class ListDatabaseUserAuthentication
    {
        #region Constructors

        public ListDatabaseUserAuthentication()
        {
            // Starting with an empty list lets WriteDatabaseUserAuthenticationSaves add entries
            // without a null check.
            List = new List<DatabaseUserAuthenticationDic>();
        }

        #endregion

        #region Properties

        [XmlElement("ListDatabaseUserAuthentication")]
        public List<DatabaseUserAuthenticationDic> List { get; set; }

        #endregion
    }
}
