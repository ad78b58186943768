/*
 * Tests, by DE-9IM pattern, that a segment's interior avoids the geometry and their boundaries
 * meet at points.
 */
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Transformations.Dock
{
    class Relations
    {
        private Relations()
        {
        }

        public static bool SegmentOnlyTouchGeometry(SqlGeometry segment, SqlGeometry geometry)
        {
            return (bool)segment.STRelate(geometry, "FF**0****");
        }
    }
}
