/*
 * Pairs one BBDDTypes value with its list of DatabaseUserElem entries, so that one dictionary
 * entry of saved database users can be read from and written to XML as an element.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    public class DatabaseUserAuthenticationDic
    {
        #region Constructors

        public DatabaseUserAuthenticationDic()
        {
        }

        public DatabaseUserAuthenticationDic(BBDDTypes key, List<DatabaseUserElem> value)
        {
            Server = key;
            DictSaves = value;
        }

        #endregion

        #region Properties

        [XmlElement("Type")]
        public BBDDTypes Server { get; set; }

        /// <summary>
        /// Serialized as a ListDataBaseUserDic element, which may repeat within this wrapper.
        /// </summary>
        [XmlElement("ListDataBaseUserDic")]
        public List<DatabaseUserElem> DictSaves { get; set; }

        #endregion
    }
}
