/*
 * Lists a data source's tables and finds one by name with a linear scan that returns the first
 * match. The scan calls Helpers.Compare with true as its third argument. IndexOf turns a miss into
 * an exception whose message ends with the requested name, while TryIndexOf returns -1.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.Data
{
    [XmlType("Tables")]
    public class DataSourceTableCollection : List<DataSourceTable>
    {
        #region MSG

        public static String MSG_TableNotConfiguredInDataSource = "En el DataSource no se ha configurado la tabla";
        #endregion

        static DataSourceTableCollection()
        {
            Helpers.TranslateMessages<DataSourceTableCollection>();
        }

        public Int32 IndexOf(String name)
        {
            var i = TryIndexOf(name);
            if (i != -1) return i;

            throw new Exception(MSG_TableNotConfiguredInDataSource + " " + name);
        }

        public Int32 TryIndexOf(String name)
        {
            for (var i = 0; i < Count; i++)
                if (Helpers.Compare(this[i].Name, name, true) == 0)
                    return i;
            return -1;
        }
    }
}
