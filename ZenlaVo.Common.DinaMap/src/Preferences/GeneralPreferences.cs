/*
 * Empty section serialized under the General type, holding no settings.
 */
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.Preferences
{
    [XmlType("General")]
    public class GeneralPreferences
    {
        public GeneralPreferences()
        {
        }
    }
}
