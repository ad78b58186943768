// Stand-in for Microsoft.SqlServer.Types (the served package needs a Windows-only native library):
// a geography (x = longitude, y = latitude) with its SRID, held as a NetTopologySuite geometry.
using System.Data.SqlTypes;
using NetTopologySuite.Geometries;

namespace Microsoft.SqlServer.Types
{
    /// <summary>A geography; the program only asks for its type and SRID and walks it into a sink.</summary>
    public sealed class SqlGeography : INullable
    {
        private readonly Geometry geometry;
        private readonly int srid;

        internal SqlGeography(Geometry geometry, int srid)
        {
            this.geometry = geometry;
            this.srid = srid;
        }

        public bool IsNull
        {
            get { return geometry == null; }
        }

        public SqlInt32 STSrid
        {
            get { return IsNull ? SqlInt32.Null : srid; }
        }

        public SqlString STGeometryType()
        {
            return IsNull ? SqlString.Null : ShapeWalker.TypeOf(geometry).ToString();
        }

        /// <summary>Walks the geography into the sink, each vertex as latitude, longitude.</summary>
        public void Populate(IGeographySink sink)
        {
            if (!IsNull) ShapeWalker.Populate(geometry, srid, new GeographySinkAdapter(sink));
        }
    }
}
