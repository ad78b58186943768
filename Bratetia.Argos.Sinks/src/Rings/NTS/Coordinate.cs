namespace Bratetia.Argos.Sinks.Rings.NTS
{
    /// <summary>
    /// Vertex of a ring held by the orientation sinks: NetTopologySuite's coordinate.
    /// </summary>
    public class Coordinate : NetTopologySuite.Geometries.Coordinate
    {
        public Coordinate(double x, double y)
            : base(x, y)
        {
        }
    }
}
