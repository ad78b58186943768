namespace Bratetia.Data
{
    /// <summary>How GeometryLock processes geometries: the reliable way or the fast one.</summary>
    public enum TypeGeometryLock
    {
        Fiable,
        Fast
    }
}
