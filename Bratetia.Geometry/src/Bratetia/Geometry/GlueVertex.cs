/*
 * Snaps polygon vertices onto nearby vertices collected beforehand, so that rings whose shared
 * vertices differ slightly in their decimal coordinates meet exactly. The constructors and
 * AddPoints fill VertexPoints, a grid that files each ring vertex under its coordinates rounded to
 * the nearest integer. GlueGeometry then reads that grid through CalculoNuevoVertice, so points
 * must be added before gluing, and points added later only affect later calls. Gluing handles each
 * GArea of a collection in turn and rewrites ring vertices in place.
 */
using System;
using System.Collections.Generic;

namespace Bratetia.Geometry
{
    /// <summary>
    /// Versión 25/09/2012
    /// Clase para pegar debidamente (aka glue) las geometrias de un GArea o GAreaCollecion 
    /// que tengan vertices que estén mutua y débilmente adyacentes debido a los problemas con la apreciación
    /// de las coordenadas decimales que Gau dispone
    /// </summary>
    public class GlueVertex
    {
        /// <summary>
        /// Maps each grid cell to the vertices that round into it. A cell covers one coordinate
        /// unit on each axis, so a search with a tolerance scans every cell its range overlaps.
        /// </summary>
        internal Dictionary<GridKey, List<XPoint>> VertexPoints = new Dictionary<GridKey, List<XPoint>>();

        public GlueVertex(GArea ga)
        {
            AddPoints(ga);
        }

        public GlueVertex(GAreaCollection gc)
        {
            foreach (GArea a in gc)
            {
                AddPoints(a);
            }
        }

        public void AddPoints(GArea ga)
        {
            foreach (GRing r in ga)
            {
                foreach (XPoint p in r)
                {
                    GridKey c = new GridKey(p);
                    if (VertexPoints.ContainsKey(c))
                    {
                        List<XPoint> l = VertexPoints[c];
                        // A vertex shared by several rings or areas is stored once per cell, as
                        // far as List.Contains finds it equal. It then counts as one candidate,
                        // not several, when CalculoNuevoVertice counts matches.
                        if (!l.Contains(p))
                        {
                            l.Add(p);
                        }
                    }
                    else
                    {
                        List<XPoint> l = new List<XPoint>();
                        l.Add(p);
                        VertexPoints[c] = l;
                    }
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first records, for each target vertex, the first ring vertex
        /// that chose it, and marks any target chosen by two unequal ring vertices. The second
        /// moves every vertex except those whose target is marked, so two distinct vertices are
        /// never merged onto one point.
        /// </summary>
        public void GlueGeometry(GArea ga, double tolerance)
        {
            // Squared so that CalculoNuevoVertice can compare it with Distance2 directly; for
            // example, a tolerance of 0.5 gives 0.25.
            double d2 = tolerance * tolerance;
            Dictionary<XPoint, XPoint> NuevosVertices = new Dictionary<XPoint, XPoint>();
            Dictionary<XPoint, XPoint> VerticesADestruir = new Dictionary<XPoint, XPoint>();
            foreach (GRing r in ga)
            {
                for (int i = 0; i < r.Count; i++)
                {
                    XPoint newXP = CalculoNuevoVertice(r[i], tolerance, d2);
                    if (NuevosVertices.ContainsKey(newXP))
                    {
                        XPoint p = NuevosVertices[newXP];
                        if (!r[i].Equals(p))
                        {
                            if (!VerticesADestruir.ContainsKey(newXP))
                            {
                                VerticesADestruir.Add(newXP, newXP);
                            }
                        }
                    }
                    else
                    {
                        NuevosVertices.Add(newXP, r[i]);
                    }
                }
            }
            foreach (GRing r in ga)
            {
                for (int i = 0; i < r.Count; i++)
                {
                    XPoint xp = CalculoNuevoVertice(r[i], tolerance, d2);
                    if (!VerticesADestruir.ContainsKey(xp))
                    {
                        r[i] = xp;
                    }
                }
            }
        }

        public void GlueGeometry(GAreaCollection gac, double tolerance)
        {
            foreach (GArea ga in gac)
            {
                GlueGeometry(ga, tolerance);
            }
        }

        /// <summary>
        /// Gathers candidates from every cell between the rounded corners of p's tolerance box,
        /// then keeps those whose Distance2 to p is strictly below d2. For example, p (10.3, 20.8)
        /// with t 0.5 scans X 10..11 and Y 20..21. Exactly one match becomes the new vertex. No
        /// match, or two or more, returns p, so an ambiguous vertex stays where it is. With
        /// tolerance 0 nothing is below d2, so nothing moves.
        /// </summary>
        private XPoint CalculoNuevoVertice(XPoint p, double t, double d2)
        {
            int xMin = (int)Math.Round(p.X - t);
            int yMin = (int)Math.Round(p.Y - t);
            int xMax = (int)Math.Round(p.X + t);
            int yMax = (int)Math.Round(p.Y + t);
            List<XPoint> lp = new List<XPoint>();
            for (int tempX = xMin; tempX <= xMax; tempX++)
            {
                for (int tempY = yMin; tempY <= yMax; tempY++)
                {
                    GridKey c = new GridKey(tempX, tempY);
                    if (VertexPoints.ContainsKey(c))
                    {
                        lp.AddRange(VertexPoints[c]);
                    }
                }
            }
            if (lp.Count == 0)
            {
                return p;
            }
            XPoint xp = null;
            int iQueCumplen = 0;
            double distanciaMaxima = double.MaxValue;
            for (int i = 0; i < lp.Count; i++)
            {
                double d = lp[i].Distance2(p);
                if (d < d2)
                {
                    if (iQueCumplen == 0)
                    {
                        distanciaMaxima = d;
                        xp = lp[i];
                    }
                    else if (d < distanciaMaxima)
                    {
                        xp = lp[i];
                    }
                    iQueCumplen++;
                }
            }
            if (iQueCumplen == 1)
            {
                return xp;
            }
            else
            {
                // retornamos el vértice original
                return p;
            }
        }

        /// <summary>
        /// The hash is GridX + GridY, so cells such as (1, 2) and (2, 1) share a hash and Equals
        /// tells them apart.
        /// </summary>
        internal class GridKey
        {
            internal int GridX;
            internal int GridY;

            internal GridKey(int X, int Y)
            {
                GridX = X;
                GridY = Y;
            }

            internal GridKey(XPoint p)
            {
                // Math.Round rounds halves to even, so 2.5 falls in cell 2 and 3.5 in cell 4.
                // CalculoNuevoVertice rounds the same way, so its lookups match how points were
                // stored.
                GridX = (int)Math.Round(p.X);
                GridY = (int)Math.Round(p.Y);
            }

            public override bool Equals(object obj)
            {
                GridKey c = obj as GridKey;
                if (c == null)
                {
                    return false;
                }
                else
                {
                    return (c.GridX == GridX && c.GridY == GridY);
                }
            }

            public override int GetHashCode()
            {
                return GridX.GetHashCode() + GridY.GetHashCode();
            }

            public override string ToString()
            {
                return String.Format("{0}, {1}", GridX, GridY);
            }
        }
    }
}
