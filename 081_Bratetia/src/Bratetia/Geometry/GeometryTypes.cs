namespace Bratetia.Geometry
{
    /// <summary>
    /// Returns true to keep a box; the second argument carries caller-defined filter data.
    /// </summary>
    public delegate bool BoxAcceptingCriteria(XBox box, object aditionalArgumentForFiltering);

    public enum DisolveMethodEnum
    {
        ByBuffer,
        ByExtendingNeighbourSegments
    }

    public enum ETypeSpatialOperations
    {
        SqlGeometry,
        GAU
    }

    public enum ToleranceUnits
    {
        DinanetUnits,
        UtmMeters
    }

    public struct GravityCenterData
    {
        public double Surface;
        public XPoint GravityCenterPoint;
    }
}
