// Stand-in for GisSharpBlog.NetTopologySuite's Geometry: holds a NetTopologySuite geometry.
namespace GisSharpBlog.NetTopologySuite.Geometries
{
    public class Geometry
    {
        public Geometry(global::NetTopologySuite.Geometries.Geometry nts)
        {
            Nts = nts;
        }

        /// <summary>The NetTopologySuite geometry that does the work.</summary>
        public global::NetTopologySuite.Geometries.Geometry Nts { get; private set; }
    }
}
