/*
 * Orders Neighbor objects by LengthUnion, longest first, for ArrayList.Sort.
 */
using System;
using System.Collections;

namespace Bratetia.Geometry
{
    /// <summary>
    /// Ordenar Colindantes de una AreaEstudio
    /// </summary>
    public class SortLongDesc : IComparer
    {
    


        int IComparer.Compare(Object a, Object b)
        {
            // b minus a: lengths 7 (a) and 3 (b) give -4, so a comes first.
            double dAux = ((Neighbor)b).LengthUnion - ((Neighbor)a).LengthUnion;
            if (dAux > 0.0)
                return 1;
            else if (dAux < 0.0)
                return -1;
            else
                return 0;
        }
    }
}
