namespace ZenlaVo.Common.Vector.OpenGis
{
    /// <summary>
    /// Códigos de tipo de geometría de WKB y banderas de la extensión de PostGIS (EWKB)
    /// </summary>
    internal static class WkbGeometryType
    {
        public const uint Point = 1;
        public const uint LineString = 2;
        public const uint Polygon = 3;
        public const uint MultiPoint = 4;
        public const uint MultiLineString = 5;
        public const uint MultiPolygon = 6;

        /// <summary>
        /// Banderas EWKB: tiene Z, tiene M, lleva SRID
        /// </summary>
        public const uint ZFlag = 0x80000000;
        public const uint MFlag = 0x40000000;
        public const uint SridFlag = 0x20000000;
    }
}
