namespace ZenlaVo.Common.Types.Geometry
{
    public enum GeometryType
    {
        None = 0,
        Point = 1,
        Line,
        Polygon,
        /// <summary>
        /// Each multi kind is its single kind plus 3; for example, Polygon 3 becomes MultiPolygon
        /// 6.
        /// </summary>
        MultiPoint = 4,
        MultiLine,
        MultiPolygon,
        /// <summary>
        /// Geometries of different kinds together (a KML MultiGeometry); 7 as in WKB.
        /// </summary>
        GeometryCollection = 7
    }
}
