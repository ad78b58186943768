/*
 * Base for KML feature nodes; each subclass flattens its subtree into the placemarks and schemas
 * it holds, recursing through child features.
 */
using System.Collections.Generic;
using ZenlaVo.Common.KmlLibrary.Feature;
using ZenlaVo.Common.KmlLibrary.ExtendedData;

namespace ZenlaVo.Common.KmlLibrary.Abstract
{
    public abstract class AFeature
    {
        public string name { get; set; }
        public string description { get; set; }


        public abstract List<Placemark> GetPlacemarks();
        public abstract List<Schema> GetSchema();
    }
}
