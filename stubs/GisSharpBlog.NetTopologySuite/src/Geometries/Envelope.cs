// Stand-in for GisSharpBlog.NetTopologySuite's Envelope, over NetTopologySuite's Envelope.
using GeoAPI.Geometries;

namespace GisSharpBlog.NetTopologySuite.Geometries
{
    public class Envelope : IEnvelope
    {
        internal readonly global::NetTopologySuite.Geometries.Envelope Nts;

        /// <summary>Corners in the order x1, x2, y1, y2; each pair may come in either order.</summary>
        public Envelope(double x1, double x2, double y1, double y2)
        {
            Nts = new global::NetTopologySuite.Geometries.Envelope(x1, x2, y1, y2);
        }

        public double MinX { get { return Nts.MinX; } }
        public double MaxX { get { return Nts.MaxX; } }
        public double MinY { get { return Nts.MinY; } }
        public double MaxY { get { return Nts.MaxY; } }

        internal static global::NetTopologySuite.Geometries.Envelope ToNts(IEnvelope e)
        {
            Envelope own = e as Envelope;
            return own != null ? own.Nts : new global::NetTopologySuite.Geometries.Envelope(e.MinX, e.MaxX, e.MinY, e.MaxY);
        }
    }
}
