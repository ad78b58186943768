using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.NTS
{
    public class SpatialIndexFactory : ISpatialIndexFactory
    {
        /// <summary>
        /// Each call returns a new, empty index.
        /// </summary>
        public ISpatialIndex CreateSpatialIndex()
        {
            return new SpatialIndex();
        }
    }
}
