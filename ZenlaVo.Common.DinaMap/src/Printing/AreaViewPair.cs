/*
 * Pairs an area box entity with an integer view box; both are set once in the constructor and are
 * read-only afterwards.
 */
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.DinaMap.DocumentModel;


namespace ZenlaVo.Common.DinaMap.Printing
{
    public class AreaViewPair
    {
        public AreaViewPair( BoxEntity area, IntBox view)
        {
           Area = area;
           View = view;
        }

        public BoxEntity Area { get; private set; }
        public IntBox View { get; private set; }
    }
}
