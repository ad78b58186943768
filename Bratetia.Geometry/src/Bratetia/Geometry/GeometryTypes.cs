namespace Bratetia.Geometry
{
    /// <summary>
    /// Returns true to keep a box; the second argument carries caller-defined filter data.
    /// </summary>
    public delegate bool BoxAcceptingCriteria(XBox box, object aditionalArgumentForFiltering);

    public enum DisolveMethodEnum
    {
        ByBuffer,
        ByExtendingNeighbourSegments,
        None
    }

    public enum ETypeSpatialOperations
    {
        SqlGeometry,
        GAU
    }

    public enum ToleranceUnits
    {
        DinanetUnits,
        UtmMeters,
        // Other names the callers give the same two units (the stored geographic units, and
        // metres after projecting to UTM), and units named only by their callers.
        Degrees = DinanetUnits,
        angular = DinanetUnits,
        GEODESIC = DinanetUnits,
        LonLat = DinanetUnits,
        OriginalUnits = DinanetUnits,
        Meters = UtmMeters,
        InMeters,
        centimeter
    }

    public struct GravityCenterData
    {
        public double Surface;
        public XPoint GravityCenterPoint;
    }
}
