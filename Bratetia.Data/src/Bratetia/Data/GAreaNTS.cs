/*
 * Wraps a GArea so that it can be indexed by its bounds, X1 to Y2, which are read straight from
 * the area. It also provides a NetTopologySuite geometry converted through PolyBoolOp.
 */
using Bratetia.Geometry;
using GisSharpBlog.NetTopologySuite.Geometries;


namespace Bratetia.Data
{
    public class GAreaNTS : IIndexable
    {
        private GArea geo;
        private GisSharpBlog.NetTopologySuite.Geometries.Geometry geometry;

        public GAreaNTS(GArea geometria)
        {
            this.geo = geometria;
        }

        public GArea Area
        {
            get { return geo; }
        }

        /// <summary>
        /// The conversion runs on the first call only. Later calls return that same cached
        /// instance.
        /// </summary>
        public GisSharpBlog.NetTopologySuite.Geometries.Geometry NTSGeometry()
        {
            if (geometry == null)
                geometry = (GisSharpBlog.NetTopologySuite.Geometries.Geometry)(PolyBoolOp.GetNtsGeometry(geo));

            return geometry;
        }

        public double X1
        {
            get { return geo.X1; }
        }

        public double X2
        {
            get { return geo.X2; }
        }

        public double Y1
        {
            get { return geo.Y1; }
        }

        public double Y2
        {
            get { return geo.Y2; }
        }
    }
}
