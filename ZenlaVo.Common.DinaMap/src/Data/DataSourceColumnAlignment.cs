/*
 * Column alignment, which XmlSerializer writes under the type name Alignment.
 */
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.Data
{
  [XmlType("Alignment")]
  public enum DataSourceColumnAlignment
  {
    Left,
    Center,
    Right
  }
}
