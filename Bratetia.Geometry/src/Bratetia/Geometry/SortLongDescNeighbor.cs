/*
 * Orders Neighbor objects by LengthUnion, longest first, for any sort that takes an
 * IComparer<Neighbor>.
 */
using System.Collections.Generic;

namespace Bratetia.Geometry
{
    public class SortLongDescNeighbor : IComparer<Neighbor>
    {
        #region IComparer<Neighbor> Members

        int IComparer<Neighbor>.Compare(Neighbor a, Neighbor b)
        {
            // Subtracting a from b reverses the ascending order, so with a at 5 and b at 3, temp
            // is -2 and a sorts first.
            double temp = b.LengthUnion - a.LengthUnion;
            if (temp > 0)
                return 1;
            else if (temp < 0)
                return -1;

            return 0;
        }

        #endregion
    }
}
