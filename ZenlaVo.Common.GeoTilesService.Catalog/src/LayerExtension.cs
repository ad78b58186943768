/*
 * Holds a layer's bounding box and SRID as plain settable values, so it can be serialized as
 * LayerCatalog's Extension element.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.GeoTilesService.Catalog
{    
    public class LayerExtension
    {
        public LayerExtension() { }

        /// <summary>
        /// Copies the box's bounds and SRID into this object's own fields.
        /// </summary>
        public LayerExtension(BoxEntity boxEntity)
        {
            XMin = boxEntity.XMin;
            YMin = boxEntity.YMin;
            XMax = boxEntity.XMax;
            YMax = boxEntity.YMax;
            SRID = boxEntity.SRID;
        }

        public double XMin { get; set; }

        public double YMin { get; set; }

        public double XMax { get; set; }

        public double YMax { get; set; }

        public int SRID { get; set; }
    }
}
