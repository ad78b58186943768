/*
 * Holds per-layer serializer settings. The indexer finds an item by layer name, ignoring case, and
 * returns the first match or null when none matches.
 */
using System.Collections.Generic;

namespace ZenlaVo.Common.Kml
{
    public class KmlSerializerCfg
    {
        private List<KmlSerializerCfgItem> items = new List<KmlSerializerCfgItem>();

        public List<KmlSerializerCfgItem> Items
        {
            get { return items; }
            set { items = value; }
        }

        public KmlSerializerCfgItem this[string name]
        {
            get
            {
                foreach (var item in Items)
                {
                    if (string.Compare(name, item.LayerName, true) == 0)
                        return item;
                }
                return null;
            }
        }
    }
}
