/*
 * Performs union, intersection and difference on collections of areas. Each area is converted to a
 * SQL Server geometry, combined with STUnion, STIntersection or STDifference, and the result is
 * converted back into areas with PolyBoolOp. Every conversion in either direction receives the
 * caller's roundCoordinates flag.
 */
using System;
using System.Collections.Generic;

using Microsoft.SqlServer.Types;
using Bratetia.Geometry;

namespace Indexing
{
    internal class BoolSpatialOperations : ISpatialOperations 
    {
        #region ISpatialOperations Members
        public GAreaCollection Union(GAreaCollection gac, bool roundCoordinates, double toleranciaAjusteANodosOriginales)
        {
            toleranciaAjusteANodosOriginales = 0.0;
           
            try
            {
                GlueVertex glue = null;
                if (toleranciaAjusteANodosOriginales > 0)
                {
                    glue = new GlueVertex(gac);
                }
                #region  default code
                SqlGeometry xResult;
                // We add this special case to simplify debugging the situation where
                // we're performing an operation on exactly 2 polygons
                if (gac.Count == 2)
                {
                    // With exactly two areas, the union is computed directly between their two
                    // geometries.
                    SqlGeometry g0 = PolyBoolOp.GAreaToSqlGeometry(gac[0], roundCoordinates);
                    SqlGeometry g1 = PolyBoolOp.GAreaToSqlGeometry(gac[1], roundCoordinates);

                    xResult = g0.STUnion(g1);
                }
                else
                {
                    // Otherwise all areas become one geometry. Uniting it with its own start
                    // point, which already lies on it, makes STUnion return one merged geometry
                    // for the whole collection.
                    SqlGeometry xOutside = PolyBoolOp.GAreaCollectionToSqlGeometry(gac, roundCoordinates);
                    xResult = xOutside.STUnion(xOutside.STStartPoint());
                }
                #endregion
                GAreaCollection res = PolyBoolOp.SqlGeometryToGAreaCollection("", xResult, roundCoordinates);

                if (toleranciaAjusteANodosOriginales > 0)
                {
                    glue.GlueGeometry(res, toleranciaAjusteANodosOriginales);
                }

                return res;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public GAreaCollection Intersection(GAreaCollection gac1, GAreaCollection gac2, bool roundCoordinates, double toleranciaAjusteANodosOriginales)
        {
            SqlGeometry xGeom1 = null, xGeom2 = null, xRes = null;


            GlueVertex glue = null;
            toleranciaAjusteANodosOriginales = 0.0;
            if (toleranciaAjusteANodosOriginales > 0)
            {
                GAreaCollection gacTemp = new GAreaCollection(gac1);
                gacTemp.AddRange(gac2);
                glue = new GlueVertex(gacTemp);
            }

            // Two single-area inputs are converted one area each; otherwise each side is merged
            // into one geometry, so a single STIntersection covers every pair of areas.
            if (gac1.Count == 1 && gac2.Count == 1) // Caso especial (area 1)
            {
                xGeom1 = PolyBoolOp.GAreaToSqlGeometry(gac1[0], roundCoordinates);
                xGeom2 = PolyBoolOp.GAreaToSqlGeometry(gac2[0], roundCoordinates);
            }
            else
            {
                xGeom1 = PolyBoolOp.GAreaCollectionToSqlGeometry(gac1, roundCoordinates);
                xGeom2 = PolyBoolOp.GAreaCollectionToSqlGeometry(gac2, roundCoordinates);
                
            }

            xRes = xGeom1.STIntersection(xGeom2);

            GAreaCollection res = PolyBoolOp.SqlGeometryToGAreaCollection("", xRes, roundCoordinates);

            if (toleranciaAjusteANodosOriginales > 0)
            {
                glue.GlueGeometry(res, toleranciaAjusteANodosOriginales);
            }

            return res;
        }
        public GAreaCollection Intersection(GAreaCollection gac1, GArea ga, bool roundCoordinates, double toleranciaAjusteANodosOriginales)
        {
            GlueVertex glue = null;
            // ga is converted once and reused for every area of gac1.
            SqlGeometry xGeom2 = PolyBoolOp.GAreaToSqlGeometry(ga, roundCoordinates);

            GAreaCollection res = new GAreaCollection();

            toleranciaAjusteANodosOriginales = 0.0;

            // Each area is intersected with ga on its own, and the pieces are appended in input
            // order without merging, so overlapping input areas give overlapping pieces; an empty
            // gac1 gives an empty result.
            foreach (GArea tg in gac1)
            {
                if (toleranciaAjusteANodosOriginales > 0)
                {
                    glue = new GlueVertex(ga);
                    glue.AddPoints(tg);
                }
                SqlGeometry xGeom1 = PolyBoolOp.GAreaToSqlGeometry(tg, roundCoordinates);

                SqlGeometry xRes = xGeom2.STIntersection(xGeom1);


                GAreaCollection tres = PolyBoolOp.SqlGeometryToGAreaCollection("", xRes, roundCoordinates);

                if (toleranciaAjusteANodosOriginales > 0)
                {
                    glue.GlueGeometry(tres, toleranciaAjusteANodosOriginales);
                }

                res.AddRange(tres);
            }

            return res;
        }
        public GAreaCollection Difference(
            GAreaCollection gac1, GAreaCollection gac2,
            bool roundCoordinates,
            double toleranciaAjusteANodosOriginales)
        {
            GlueVertex glue = null;
            toleranciaAjusteANodosOriginales = 0.0;
            if (toleranciaAjusteANodosOriginales > 0)
            {
                glue = new GlueVertex(gac1);
                foreach (GArea ga in gac2)
                {
                    glue.AddPoints(ga);
                }
            }



            GAreaCollection gapp = new GAreaCollection();

            // gac1 stays as separate geometries while gac2 is merged into one, so each area of
            // gac1 has all of gac2 removed in a single STDifference.
            List<SqlGeometry> xg1Arr = PolyBoolOp.GAreaCollectionToSqlGeometries(gac1, roundCoordinates);
            SqlGeometry xg2 = PolyBoolOp.GAreaCollectionToSqlGeometry(gac2, roundCoordinates);

            GAreaCollection gacCurr = new GAreaCollection();

            foreach (SqlGeometry xg1 in xg1Arr)
            {
                // Pieces from different areas of gac1 are appended, not merged; an empty gac1
                // gives an empty collection.
                SqlGeometry xRes = xg1.STDifference(xg2);
                gacCurr = PolyBoolOp.SqlGeometryToGAreaCollection("", xRes, roundCoordinates);
                gapp.AddRange(gacCurr);
            }

            if (toleranciaAjusteANodosOriginales > 0)
            {
                glue.GlueGeometry(gapp, toleranciaAjusteANodosOriginales);
            }

            return gapp;
        }
        #endregion
    }
}
