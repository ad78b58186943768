using System;
using System.Collections.Generic;

namespace Bratetia.Geometry
{
    public class GAreaCollectionUtilities
    {
        public GAreaCollectionUtilities()
        {
        }

        public static void AdjustContourToOriginalShape(
            GAreaCollection gacOriginalMasterContour,
            GAreaCollection gacMasterFeat,
            GAreaCollection gacNoMasterFeat,
            double tolForSearchingOldNodes,
            double tolTunnelAcceptance,
            ToleranceUnits tolUnits)
        {
            if (gacOriginalMasterContour.Count == 0)
                return;
            // Each modified master contour must pair with one original contour; an empty original
            // leaves all inputs unchanged.
            if (gacOriginalMasterContour.Count != gacMasterFeat.Count)
                throw new Exception("Se esperan la misma cantidad de anillos en el contorno original que entre los contornos modificados resultantes");
            //Hay que moverse por los vértices de los anillos obtenidos en gacMasterFeat y gacNoMasterFeat.
            //Con los vértices que están muy cerca (distancia propia de caminos independientes en en tolerance
            //de cluster) se les busca su equivalente en el contorno original. Localizar equivalente consistirá en localizar
            //vértices del contorno original con distancias mínimas al vértice en cuestión.
            //Si se encuentra una equivalencia válida se guardará en un diccionario de puntos.
            GAreaCollection gacAllContourFeat = new GAreaCollection();
            gacAllContourFeat.AddRange(gacMasterFeat);
            gacAllContourFeat.AddRange(gacNoMasterFeat);
            // Only vertices listed by GetOrder3VertexFromGAreas are excluded from matching in
            // AdjustGACtoOriginalPoints.
            XPointCollection vertexToOrderInFeats = GAreaUtilities.GetOrder3VertexFromGAreas(gacAllContourFeat);
            //A partir de la lista se pasa a un conjunto para poder utilizar el método contains más eficiente que en una lista
            HashSet<XPoint> vertexToOrder = new HashSet<XPoint>();
            foreach (XPoint xp in vertexToOrderInFeats)
            {
                vertexToOrder.Add(xp);
            }
            //Se almacenan los vértices de los anillos de los contornos originales
            QuadTreeIndexer iqvtOriginalMasterContourVertices = new QuadTreeIndexer(gacOriginalMasterContour.Box, 10000);
            HashSet<XPoint> osOriginalMasterContourVertices = new HashSet<XPoint>();
            StoreInQuadTreeAndHashSet(gacOriginalMasterContour, iqvtOriginalMasterContourVertices, osOriginalMasterContourVertices);
            //Diccionario para almacenar los vértices equivalentes.
            Dictionary<XPoint, XPoint> dicEquivalences = new Dictionary<XPoint,XPoint>();
            HashSet<XPoint> verticesNoEquivalents = new HashSet<XPoint>();
            //Búsqueda sobre los contornos gacMasterFeat
            AdjustGACtoOriginalPoints(gacMasterFeat, vertexToOrder, osOriginalMasterContourVertices, iqvtOriginalMasterContourVertices,
                                dicEquivalences, verticesNoEquivalents, tolForSearchingOldNodes, tolUnits);
            // Equivalences are built only from gacMasterFeat vertices, then applied to both
            // collections, so shared vertices in gacNoMasterFeat move to the same original points.
            AdjustGacToEquivalencePoints(gacMasterFeat, verticesNoEquivalents, dicEquivalences, tolTunnelAcceptance, tolUnits);
            //Búsqueda sobre el contorno no máster
            AdjustGacToEquivalencePoints(gacNoMasterFeat, verticesNoEquivalents, dicEquivalences, tolTunnelAcceptance, tolUnits);
        }

        private static void AdjustGacToEquivalencePoints(GAreaCollection gac, HashSet<XPoint> toNotDisjoint, Dictionary<XPoint, XPoint> dicEquivalences, double tolRing, ToleranceUnits tolUnits)
        {
            foreach (GArea ga in gac)
            {
                GArea originalFeatureTmp = (GArea)ga.Clone();
                for (int iRing = 0; iRing < ga.Count; iRing++)
                {
                    GRing r = ga[iRing];
                    //Se recorren los puntos del anillo: los que no tienen equivalente se eliminan
                    //y los que la tienen se sustituyen por su punto equivalente.
                    for (int ixPt = 0; ixPt < r.Count; ixPt++)
                    {
                        // Points with no equivalent are checked first, so a point in both sets is
                        // deleted, never moved.
                        if (toNotDisjoint.Contains(r[ixPt]))
                        {
                            DeleteOrphanPoints(r, ref ixPt);
                        }
                        else if (dicEquivalences.ContainsKey(r[ixPt]))
                        {
                            XPoint xpEquiv = dicEquivalences[r[ixPt]];
                            ChangeToModifiedPointEquivalences(r, ref ixPt, xpEquiv);
                        }
                    }
                }
            }
        }

        private static void AdjustGACtoOriginalPoints(GAreaCollection gacModified, HashSet<XPoint> vertexToOrder, HashSet<XPoint> osOriginalMasterContourVertices, QuadTreeIndexer iqvtOriginalMasterContourVertices,
                                                    Dictionary<XPoint, XPoint> dicEquivalences, HashSet<XPoint> verticesNoEquivalents,
                                                    double tolForSearchingOldNodes, ToleranceUnits tolUnits)
        {
            UtmProjector u = UtmProjector.GetInstance();
            // Squared tolerance lets distances be compared via Distance2 without a square root;
            // e.g. a tolerance of 0.001 degrees gives 0.000001.
            double square = tolForSearchingOldNodes * tolForSearchingOldNodes; //Distancia al cuadrado máxima permitida entre el punto e el encontrado, para tener una cota superior del bounding box.
            foreach (GArea gar in gacModified)
            {
                // The UTM zone is taken from the first point of the first ring and used for every
                // vertex of the area, so vertices across a zone boundary are projected in that
                // zone.
                short huso = u.GetUtmZone(gar[0][0]);
                foreach (GRing r in gar)
                {
                    foreach (XPoint xptToOrder in r)
                    {
                        //Los vértices de los túneles no son válidos, no han de estar
                        if (!vertexToOrder.Contains(xptToOrder))
                        //Los puntos que sean originarios de los contornos originalmasters no necesitan ser movidos
                        if (!osOriginalMasterContourVertices.Contains(xptToOrder))
                        {
                            //Se buscsan vértices lo más próximos
                            List<XPoint> l_xpClosest = GetClosestPointInQuadTree(xptToOrder, iqvtOriginalMasterContourVertices, tolForSearchingOldNodes, square, tolUnits, huso, u);
                            // A vertex with no original point within tolerance is queued for
                            // deletion in AdjustGacToEquivalencePoints.
                            if (l_xpClosest.Count == 0)
                            {
                                //Si no se puede encontrar ningún equivalente, el vértice
                                //se almacena para eliminarlo después.
                                if (!verticesNoEquivalents.Contains(xptToOrder))
                                    verticesNoEquivalents.Add(xptToOrder);
                            }
                            else if (l_xpClosest.Count == 1)
                            {
                                // The same vertex can appear in several rings or areas; the first
                                // match found is kept.
                                if (!dicEquivalences.ContainsKey(xptToOrder))
                                    dicEquivalences.Add(xptToOrder, l_xpClosest[0]);
                            }
                        }
                    }
                }
            }
        }

        private static List<XPoint> GetClosestPointInQuadTree(XPoint xptToOrder, QuadTreeIndexer iqvtOriginalMasterContourVertices, double tolForSearchingOldNodes, double square, ToleranceUnits tolUnits, short huso, UtmProjector u)
        {
            //Extracción del bbox.
            XBox xboxForClosestPoint = CalculateBoundingBoxForTolerance(xptToOrder, tolForSearchingOldNodes, tolUnits, huso, u);

            GeometryCollection o_objectsInNodos = new GeometryCollection();
            iqvtOriginalMasterContourVertices.Overlapping(xboxForClosestPoint, ref o_objectsInNodos);
            List<XPoint> lxpClosestToOriginal = new List<XPoint>();

            if (o_objectsInNodos.Count > 0)
            {
                switch (tolUnits)
                {
                    case ToleranceUnits.Degrees:
                        for (int iCloseP = 0; iCloseP < o_objectsInNodos.Count; iCloseP++)
                        {
                            // In degree mode the distance is planar in degree units, not on the
                            // ellipsoid.
                            if (o_objectsInNodos[iCloseP].Distance2(xptToOrder) <= square)
                                lxpClosestToOriginal.Add((XPoint)o_objectsInNodos[iCloseP]);
                        }
                        break;
                    case ToleranceUnits.UtmMeters:                        
                         // Both points are projected in the area's zone so the squared distance is
                         // in metres.
                         XPoint xptUtms = u.GeoToUtm(xptToOrder, huso);
                        double squareTolForSearching = tolForSearchingOldNodes * tolForSearchingOldNodes;
                        for (int iCloseP = 0; iCloseP < o_objectsInNodos.Count; iCloseP++)
                        {
                            XPoint xpUtmOfOriginalInQuadTreeContained = u.GeoToUtm((XPoint)o_objectsInNodos[iCloseP], huso);
                            if (xpUtmOfOriginalInQuadTreeContained.Distance2(xptUtms) <= squareTolForSearching)
                                lxpClosestToOriginal.Add((XPoint)o_objectsInNodos[iCloseP]);
                        }
                        break;
                }
            }
            return lxpClosestToOriginal;
        }

        private static XBox CalculateBoundingBoxForTolerance(XPoint xptToOrder, double tolForSearchingOldNodes, ToleranceUnits tolUnits, short huso, UtmProjector u)
        {
            //Extracción del bbox.
            switch (tolUnits)
            {
                case ToleranceUnits.Degrees:
                    return new XBox(xptToOrder, tolForSearchingOldNodes);
                case ToleranceUnits.UtmMeters:
                default:
                    //Se pasa ese punto a UTM sobre el huso al que pertenece, y se suma y resta la tolerance en UTM
                    XPoint xptUtm = u.GeoToUtm(xptToOrder, huso);
                    XBox xboxNew = new XBox(xptUtm, tolForSearchingOldNodes);
                    // In UTM mode the box is built in projected coordinates and its corners are
                    // taken back to geographic units, those of the quadtree it is queried against.
                    return new XBox(u.UtmToGeo(xboxNew.P1, huso), u.UtmToGeo(xboxNew.P2, huso));
            }
        }

        private static void StoreInQuadTreeAndHashSet(GAreaCollection gac, QuadTreeIndexer iqvtOriginalMasterContourVertices, HashSet<XPoint> osOriginalMasterContourVertices)
        {
            // The insert id has no meaning beyond being unique per point.
            int iPt = 1;//poco importa este valor, es para mirar por debug en el nuevo query, la verdad
            foreach (GArea ga in gac)
            {
                //Se recorren los anillos.
                foreach (GRing r in ga)
                {
                    //Por cada uno de los puntos del anillo, se almacena en el nuevo QuadTree.
                    foreach (XPoint xpt in r)
                    {
                        // Duplicate vertices, such as the repeated closing point, are inserted
                        // into the quadtree only once.
                        if (!osOriginalMasterContourVertices.Contains(xpt))
                        {
                            osOriginalMasterContourVertices.Add(xpt);
                            GPoint gpTmp = new GPoint(xpt);
                            iqvtOriginalMasterContourVertices.Insert(gpTmp, iPt++);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Siempre se eliminará el punto de esa posición, porque el anillo resultante sigue siendo válido.
        /// En caso de que 1punto esté en la lista, lit> 0 es directamente eliminado, sin comprobar
        /// que en lit = 0, también estaría en la última posición de la lista.
        /// </summary>        
        private static void DeleteOrphanPoints(GRing r, ref int lit)
        {
            // A closed ring repeats its first point as its last, so index 0 and index Count-1 are
            // the same vertex; both copies are dropped and the new first point is appended again
            // to keep the ring closed.
            if (lit == 0 || lit == r.Count - 1)
            {
                //El anillo está cerrado y no puede borrarse el último punto. Se busca el anterior del par para borrarlo.
                //En este caso, si el punto es el primero o el último de la lista, se borrarán dos puntos: el último y el primero,
                //en el anillo cerrado, pero sólo será uno en memoria.
                r.RemoveAt(r.Count - 1);
                r.RemoveAt(0);
                r.Add(r[0]);
                if (lit != 0)
                {
                    // When the removed vertex was at the end, the index is moved to the new last
                    // position so the caller's ixPt++ ends the loop instead of revisiting points.
                    lit = r.Count - 1;
                }
            }
            else
            {
                //Se elimina el punto en curso retrocediéndose uno en el recorrido.
                r.RemoveAt(lit);
                // Stepping back one compensates for the caller's ixPt++, so the point that slid
                // into this index after RemoveAt is still examined.
                lit = lit - 1;//Se retrocede un punto, porque el de delante estaba sobrante. El anillo queda más corto, pero válido.
            }
        }

        /// <summary>
        /// Se modificará el punto de la lista en lit por el equivalente si éste es válido. En otro caso, se eliminará.
        /// </summary>        
        private static void ChangeToModifiedPointEquivalences(GRing r, ref int lit, XPoint newPointEquivalent)
        {
            //Si el punto equivalente ya está junto al punto en el anillo, el túnel tendría un loop
            //y se elimina el punto en curso.
            if (ExistsPointInPreviousOrNextPositions(r, lit, newPointEquivalent))
            {
                DeleteOrphanPoints(r, ref lit);
                return;
            }
            // The ring's element is replaced by a new point rather than having its coordinates
            // written in place.
            r[lit] = new XPoint(newPointEquivalent.X, newPointEquivalent.Y);
            //Si el punto es el primero o el último del recorrido, se modificarán
            //ambos extremos del mismo a la vez, sobre el nuevo óptimo encontrado.
            if (lit == 0)
            {
                //Se modifica el último, que es el mismo que el primero.
                if (r.Count > 0)
                {
                    // Index 0 and the last index hold the same vertex of the closed ring, so both
                    // copies are moved together to keep the ring closed.
                    r[r.Count - 1] = new XPoint(newPointEquivalent.X, newPointEquivalent.Y);
                }
            }
            else if (r != null && lit == r.Count - 1)
            {
                //Se modifica el primero, el mismo que el último.
                if (r.Count > 0)
                {
                    r[0] = new XPoint(newPointEquivalent.X, newPointEquivalent.Y);
                }
            }
        }

        /// <summary>
        /// Dos puntos son iguales cuando tienen la misma posición X e Y, no se basa en distancias euclídeas
        /// </summary>        
        private static bool ExistsPointInPreviousOrNextPositions(GRing r, int iPt, XPoint xpSearched)
        {
            // With fewer than three points there is no distinct previous and next vertex to test.
            if (r.Count < 3)
                return false;
            int iPrev = iPt - 1;
            // For index 0 the previous vertex is Count-2, because Count-1 is the closing duplicate
            // of index 0.
            if (iPrev < 0)
                iPrev = r.Count - 2;
            if (xpSearched.Equals(r[iPrev]))
                return true;
            int iNext = iPt + 1;
            if (iNext > r.Count - 1)
                iNext = 1;
            if (xpSearched.Equals(r[iNext]))
                return true;
            return false;
        }





        #region MÉTODOS PARA MÉTODO UNITARIOS A TODOS LOS NIVELES, COMPARANDO GEOMETRÍAS COMPLETAS

        public static string CheckGAreaCollectionEquals(GAreaCollection gac, GAreaCollection gac2, string nombreGac1, string nombreGac2)
        {
            // The same 0.0001 tolerance is used for both area and perimeter differences.
            double tolArea = 0.0001;

            if (gac == null && gac2 == null)
                return "";
            if (gac == null || gac2 == null)
                return "La primera o la segunda colección de geometrías para comparar son ambas nulas o alguna de ellas nula y otra no, siendo ambas necesarias para la comparativa";
            if (gac.Count != gac2.Count)
                return "La cantidad de elementos en la colección es diferente y se espera que sea la misma.";
            if (gac.Count == 0)
                return "";
            //Relleno de los datos de información básica
            bool[] b_usados = new bool[gac.Count];
            double[] dts_Areas = new double[gac.Count];
            double[] dts_Perimetro = new double[gac.Count];
            XPoint[] xpt_centroGravedad = new XPoint[gac.Count];
            // The properties of gac2 are cached once, since each gac area scans them all.
            for (int i = 0; i < gac2.Count; i++)
            {
                b_usados[i] = false;
                dts_Areas[i] = gac2[i].Surface;
                dts_Perimetro[i] = gac2[i].Perimeter;
                xpt_centroGravedad[i] = gac2[i].GravityCenterData.GravityCenterPoint;
            }
            //Primero se miran las geometrlas que concuerden en perímetro area y posición del gravity center
            for (int iGa = 0; iGa < gac.Count; iGa++)
            {
                bool b_Located = false;
                double area = gac[iGa].Surface;
                double peri = gac[iGa].Perimeter;
                GravityCenterData gc = gac[iGa].GravityCenterData;
                XPoint gcPoint = gc.GravityCenterPoint;
                //Para cada elemento de la segunda lista se busca que coincida cada una de las propiedades
                for (int i2 = 0; i2 < gac2.Count; i2++)
                {
                    //Si el proceso no se ha localizado otro equivalente anterior, tiene sentido realizar una comprobación
                    if (!b_usados[i2])
                    {
                        if (System.Math.Abs(dts_Areas[i2] - area) < tolArea)
                        {
                            if (System.Math.Abs(dts_Perimetro[i2] - peri) < tolArea)
                            {
                                // Gravity centres match if their squared distance is under 500.
                                if (xpt_centroGravedad[i2].Distance2(gcPoint) < 500)
                                {
                                    //Si las propiedades concuerdan, entonces es un buen candidato, se comparan todos los vértices de uno con otro
                                    if (!b_usados[i2])
                                    {
                                        // Each gac2 area can be matched only once, so two equal
                                        // areas in gac need two distinct counterparts.
                                        b_usados[i2] = true;
                                        b_Located = true;
                                        // The first candidate passing the property checks is
                                        // compared by vertices, and any vertex difference is
                                        // returned at once without trying other candidates.
                                        string res = DescribeSharedVertexDifferences(gac[iGa], "Area " + nombreGac1 + iGa, gac2[i2], "Area " + nombreGac2 + i2);
                                        if (res != "")
                                            return res;
                                        break;//Se utiliza 1 área de cada, no tendría sentido seguir mirando
                                    }
                                }
                            }
                        }
                    }
                }
                if (!b_Located)
                {
                    // An area with no unused counterpart ends the comparison with this message.
                    return " área " + nombreGac1 + iGa + " no tiene equivalente tipo geométrico ";
                }
            }
            return "";
        }


        /// <summary>
        /// Vertices are compared as sets in both directions, so order, starting point and ring
        /// membership are ignored; an empty string means no difference.
        /// </summary>
        internal static string DescribeSharedVertexDifferences(GArea area1, string a_nombre1, GArea area2, string a_nombre2)
        {
            string s_error = "";
            //Primero se busca porque estén los puntos de area1 en area2
            HashSet<XPoint> gvtx1 = CollectVertices(area1);
            string notLocatedReset = DescribeMissingVertices(area2, gvtx1);
            if (notLocatedReset != "")
            {
                s_error = "En anillo " + a_nombre2 + " no se localizan todos los puntos del anillo:" + notLocatedReset;
            }
            //Después que estén en el otro sentido.
            HashSet<XPoint> gvtx2 = CollectVertices(area2);
            notLocatedReset = DescribeMissingVertices(area1, gvtx2);
            if (notLocatedReset != "")
            {
                s_error += "\nEn anillo " + a_nombre1 + " no se localizan todos los puntos del anillo:" + notLocatedReset;
            }
            return s_error;
        }

        internal static HashSet<XPoint> CollectVertices(GArea ga)
        {
            HashSet<XPoint> gvtx = new HashSet<XPoint>();
            foreach (GRing r in ga)
            {
                foreach (XPoint xp in r)
                {
                    gvtx.Add(xp);
                }
            }
            return gvtx;
        }

        internal static string DescribeMissingVertices(GArea area, HashSet<XPoint> gvtx)
        {
            string notlocated = "";
            for (int iRg = 0; iRg < area.Count; iRg++)
            {
                GRing r = area[iRg];
                for (int iPt = 0; iPt < r.Count; iPt++)
                {
                    if (!gvtx.Contains(r[iPt]))
                    {
                        // Entries after the first are separated by a "no encontrado" marker and a
                        // newline.
                        if (notlocated != "")
                            notlocated += " no encontrado;\n";
                        notlocated += "anillo " + iRg + " , pto en posicion" + iPt + " coords: " + r[iPt];
                    }
                }
            }
            return notlocated;
        }

        #endregion
    }
}
