/*
 * Implements ISpatialOperations for areas by passing each call to
 * GAreaUtilities.BooleanOperations. Intersection and difference take a one-pair shortcut when each
 * input holds one area. Otherwise they either delegate whole or loop over the first collection and
 * concatenate the results for each area.
 */
using System.Collections.Generic;
using Bratetia.Geometry;


namespace Indexing
{
    class BooleanSpatialOperations : ISpatialOperations
    {
        public BooleanSpatialOperations()
        {
        }

        #region ISpatialOperations Miembros
        public GAreaCollection Union(GAreaCollection gac, bool roundCoordinates, double toleranciaAjusteANodosOriginales)
        {
            return GAreaUtilities.BooleanOperations.Union(gac);
        }

        /// <summary>
        /// With exactly one area on each side, the area-to-area overload is used.
        /// </summary>
        public GAreaCollection Intersection(GAreaCollection gac1, GAreaCollection gac2, bool roundCoordinates, double toleranciaAjusteANodosOriginales)
        {
            if (gac1.Count == 1 &&  gac2.Count == 1)
            {
                return GAreaUtilities.BooleanOperations.Intersection(gac1[0], gac2[0]);
            }
            else
            {
                return GAreaUtilities.BooleanOperations.Intersection(gac1, gac2);
            }
        }

        /// <summary>
        /// Intersects each area of gac1 with ga and appends the pieces. Results from different
        /// areas are not merged, and an empty gac1 gives an empty collection.
        /// </summary>
        public GAreaCollection Intersection(GAreaCollection gac1, GArea ga, bool roundCoordinates, double toleranciaAjusteANodosOriginales)
        {
            GAreaCollection ret = new GAreaCollection();

            foreach (GArea ga1 in gac1)
            {
                GAreaCollection gac = GAreaUtilities.BooleanOperations.Intersection(ga1, ga);
                ret.AddRange(gac);
            }
            return ret;
        }

        /// <summary>
        /// Outside the one-pair case, all of gac2 is subtracted from each area of gac1. A single
        /// area against an empty gac2 also takes this loop.
        /// </summary>
        public GAreaCollection Difference(GAreaCollection gac1, GAreaCollection gac2, bool roundCoordinates, double toleranciaAjusteANodosOriginales)
        {
            if (gac1.Count == 1 && gac2.Count == 1)
            {
                return GAreaUtilities.BooleanOperations.Difference(gac1[0], gac2[0]);
            }
            GAreaCollection ret = new GAreaCollection();
            foreach (GArea ga1 in gac1)
            {
                GAreaCollection gac = GAreaUtilities.BooleanOperations.Difference(ga1, gac2);
                ret.AddRange(gac);
            }
            return ret;
        }
        #endregion
    }
}
