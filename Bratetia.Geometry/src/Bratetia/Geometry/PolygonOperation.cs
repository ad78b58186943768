#region Referencias
using System;
using System.Collections.Generic;
using System.Linq;

using Bratetia.Geometry;
#endregion Referencias

namespace Bratetia.Geometry
{
    /// <summary>
    /// Clase responsable de realizar las operaciones de intersección, unión y diferencia de polígonos con topología.
    /// La pega del algoritmo es que tarda mucho con conjuntos de datos grandes.
    /// </summary>
    public class PolygonOperation
    {
        #region Atributos

        /// <summary>
        /// When true, both input areas are validated before any work starts; the constructor sets
        /// it to true.
        /// </summary>
        bool checkAlwaysGeometryConsistency;

        #endregion Atributos

        #region Constructores

        public PolygonOperation()
        {
            this.CheckAlwaysGeometryConsistency = true;
        }


        #endregion Constructores

        #region Propiedades

        /// <summary>
        /// Indica si hay que comprobar que los polígonos de entrada son correctos topológicamente
        /// </summary>
        public bool CheckAlwaysGeometryConsistency
        {
            get { return checkAlwaysGeometryConsistency; }
            set { checkAlwaysGeometryConsistency = value; }
        }

        #endregion Propiedades


        #region Metodos Publicos
        /// <summary>
        /// Según la operación espacial devuelve un conjunto de geometrías de salida con el resultado de
        /// la operación.
        /// </summary>
        /// <param name="spatialOperation">Operación espacial a realizar</param>
        /// <param name="area1">Area de entrada sobre la que se ejecutará la operación</param>
        /// <param name="area2">Area de entrada sobre la que se ejecutará la operación</param>
        /// <param name="snapperTolerance">Toleracia en metros para hacer snapping antes de realizar las operaciones</param>
        /// <returns></returns>
        public GAreaCollection DoSpatialOperation(SpatialOperation spatialOperation, GArea area1, GArea area2,
            double snapperTolerance)
        {
            if (this.CheckAlwaysGeometryConsistency)
            {
                // Runs before the empty check, so invalid input throws even when one side has no
                // rings.
                this.CheckIfGeometryConsistent(area1);
                this.CheckIfGeometryConsistent(area2);
            }

            Bratetia.Geometry.GAreaCollection outArea = new Bratetia.Geometry.GAreaCollection();
            // An area with no rings gives an empty result for every operation, including Union.
            if (area1.Count == 0 || area2.Count == 0)
            {
                return outArea;
            }

            #region Discernimos cual es la faces principal y cual es la secundaria


            // Discernimos cual es área principal y secundaria
            GArea inArea1;
            GArea inArea2;
            // The area whose outer ring has more points becomes the main area; for Difference the
            // first area always stays main. Both are cloned, so
            // the caller's areas are not changed by the dropping, snapping and PK tagging below.
            if (area1[0].Count >= area2[0].Count || spatialOperation == SpatialOperation.Difference)
            {
                inArea1 = (GArea) area1.Clone();
                inArea2 = (GArea) area2.Clone();
            }
            else
            {
                inArea1 = (GArea) area2.Clone();
                inArea2 = (GArea) area1.Clone();
            }

            #endregion Discernimos cual es la faces principal y cual es la secundaria


            // Eliminamos los nodos cercanos en ambas áreas
            this.DropClosedNodes(ref inArea1, snapperTolerance);
            // Nodes closer than the tolerance are merged before snapping, so each ring then keeps
            // only points that are far enough apart.
            this.DropClosedNodes(ref inArea2, snapperTolerance);

            // A closed ring stores its first point again at the end, so a valid ring needs at
            // least 4 entries: 3 distinct points plus the closing copy.
            if (inArea1[0].Count < 4 || inArea2[0].Count < 4)
            {
                // Todos los nodos están muy cerca y, por tanto, no podemos hacer nada.
                return outArea;
            }


            #region Cuestiones iniciales y triviales


            // mira si se solapan o no, si no se solapan aplica un algoritmo más sencillo
            XBox box1 = inArea1.Box;
            XBox box2 = inArea2.Box;
            // When the bounding boxes do not meet, no segment crossing or shared point is
            // possible, so each operation is settled without building the common point index.
            if (!box1.Overlaps(box2))
            {
                switch (spatialOperation)
                {
                    case SpatialOperation.Union:
                        outArea.Add(inArea1);
                        outArea.Add(inArea2);
                        return outArea;
                    case SpatialOperation.Intersection:
                        return outArea;
                    case SpatialOperation.Difference:
                        // This adds the caller's area1 as it was passed in, not the cloned and
                        // cleaned copy.
                        outArea.Add(area1);
                        return outArea;
                }
            }


            #endregion Cuestiones iniciales y triviales


            // A las caras inArea1 y inArea2 le ponemos identificador principal y secundario
            inArea1.PK = 1;
            // The PK values tell the two areas apart in selectList. There, only segments whose
            // area PK differs from the current area are taken as candidates for a turn.
            inArea2.PK = 2;

            // Una vez que tenemos los clones locales de trabajo en memoria contenidos
            // en un conjunto de caras gaf, procedemos a hacer las operaciones posteriores
            // con los puntos comunes etc...
            Bratetia.Geometry.GAreaCollection gaf = new GAreaCollection();
            gaf.Add(inArea1);
            gaf.Add(inArea2);
            // The box covering both areas is the world the snapper works in.
            XBox layersBox = gaf.Box;

            // Hace falta hacer el snap para forzar tema topologia
            if (snapperTolerance > 0)
            {
                // hacemos snapping
                this.Snap(inArea1, inArea2, layersBox, snapperTolerance);
                // Snapping can pull vertices together, so the ring size check is repeated after
                // it.
                if (inArea1[0].Count < 4 || inArea2[0].Count < 4)
                {
                    //La cosa es que ahora hay zonas que están compuestas por menos de 3 nodos.
                    return outArea;
                }
            }

            // Recibimos la tabla de puntos comunes
            Dictionary<XPoint, List<OperationSegment>> CommonPointsIndex = this.GetCommonPointsIndex(gaf);


            // Es momento de ver son los ways que hay que ir cortando de las geometrias
            Dictionary<XPoint, int> CurrentWaysIndex = new Dictionary<XPoint, int>();


            // Aquí aplicamos las transformaciones oportunas
            this.AppendNodesAndWays(spatialOperation, gaf[0], gaf[1], outArea, CommonPointsIndex, CurrentWaysIndex);


            // Salida
            return outArea;
        }

        #endregion Metodos Publicos

        #region Metodos Privados

        private void CheckIfGeometryConsistent(GArea a)
        {
            a.AssertValid();
        }

        /// <summary>
        /// Each ring of the main area is scanned for shared nodes that have not been used yet. A
        /// ring is built from each such node, and the sign of its surface decides whether it
        /// becomes a new area (positive) or a hole (negative). A ring with zero surface is dropped.
        /// Rings that give no result are then kept whole or queued, depending on their index and
        /// the operation.
        /// </summary>
        private void AppendNodesAndWays(SpatialOperation op, GArea mainTopologyArea, GArea secTopologyArea,
            GAreaCollection outArea, Dictionary<XPoint, List<OperationSegment>> commonPointsIndex, Dictionary<XPoint, int> CurrentWaysIndex)
        {
            // Contenedor temporal de agujeros generados
            List<GRing> holes = new List<GRing>();

            // Contenedor temporal de way nuevas
            List<GRing> newWays = new List<GRing>();

            List<GRing> ways = new List<GRing>();

            #region Para cada way

            for (int i = 0; i < mainTopologyArea.Count; i++)
            {
                bool bForwardPolConstructed = false;
                GRing ringToIterate = mainTopologyArea[i];

                for (int j = 0; j < ringToIterate.Count; j++)
                {
                    if (commonPointsIndex.ContainsKey(ringToIterate[j]) == false)
                        continue;

                    // A node already used by an earlier built ring is skipped, so the same output
                    // ring is not built twice.
                    if (CurrentWaysIndex.ContainsKey(ringToIterate[j]))
                        continue;

                    // The previous node gives the direction of arrival. The turn is measured
                    // against it.
                    XPoint prev = ringToIterate[getPrev(ringToIterate, j)];
                    OperationSegment mostPromising = getMostPromising(op, mainTopologyArea, i, j, ringToIterate[j], prev, commonPointsIndex[ringToIterate[j]]);
                    if (mostPromising == null)
                        continue;

                    GRing prepolygon = constructNewPolygon(op, ringToIterate[j], prev, mostPromising, commonPointsIndex, CurrentWaysIndex);
                    if (prepolygon == null)
                        continue;

                    bForwardPolConstructed = true;
                    double precalcSurface = prepolygon.SurfaceGeometryNoUtmTransform;
                    // The sign follows the ring orientation: counter-clockwise gives a positive
                    // surface here, and the opposite orientation gives a hole.
                    if (precalcSurface > 0)
                    {
                        outArea.Add(new GArea(prepolygon));
                    }
                    else if (precalcSurface < 0)
                    {
                        holes.Add(prepolygon);
                    }
                }

                // Si no hay ninguna way que intersecte con ninguna assignFeature,
                // la assignFeature pasa a formar parte del resultado sólo en
                // UNION Y DIFFERENCE
                if (bForwardPolConstructed == false)
                {
                    // The outer ring (index 0) that produced nothing is kept for Union and
                    // Difference, and the secondary outer ring only for Union. Intersection gets
                    // nothing from it.
                    if (i == 0)
                    {
                        // Solo en la primera iteración
                        if (op == SpatialOperation.Union || op == SpatialOperation.Difference)
                        {
                            ways.Add(ringToIterate.Clone());
                            if (op == SpatialOperation.Union)
                                ways.Add(secTopologyArea[0]);
                        }
                    }
                    // Por lo visto si no se añade aquí no se añade después y se pierde por
                    // el camino.
                    if (i > 0)
                    {
                        // Inner rings that produced nothing are placed afterwards into whichever
                        // output area contains their centroid. If no area contains it, they are
                        // discarded without error.
                        newWays.Add(ringToIterate.Clone());
                    }
                }
            }

            // Reasignamos huecos a los sitios (si por error se quedara alguno sin Asignar, lanzaría una excepción).
            AddRingWithhHoleToGAreaCollection(outArea, holes, true);

            #endregion Para cada way

            #region Assignamos las nuevas ways en base a la operacion

            foreach (GRing newWayWhenFails in ways)
            {
                outArea.Add(new GArea(newWayWhenFails.Clone()));
            }

            // Called with false, so rings that fit in no area are silently dropped.
            AddRingWithhHoleToGAreaCollection(outArea, newWays, false);

            #endregion Assignamos las nuevas ways en base a la operacion
        }

        /// <summary>
        /// Si faltan ways es porque la operación les ha generado un agujero en la cara superpuesta.
        /// Deberemos reasignar los agujeros que quedan enclaustrados en su cara superpuesta.
        /// Sólo cuando los agujeros están enclaustrados se podra eliminar la cara sobre la que se asientan sin generar un
        /// problema de topología.
        /// </summary>
        /// <param name="areaCollection"></param>
        /// <param name="holeList"></param>
        private static void AddRingWithhHoleToGAreaCollection(GAreaCollection areaCollection, List<GRing> holeList, bool mustBeInside)
        {
            for (int i = 0; i < holeList.Count; i++)
            {
                bool assigned = false;

                // Generamos un punto en el agujero
                XPoint pIn = holeList[i].Centroid;

                for (int k = 0; k < areaCollection.Count; k++)
                {
                    if (areaCollection[k].Contains(pIn))
                    {
                        areaCollection[k].Add(holeList[i]);
                        assigned = true;
                        break;
                    }
                }

                if (assigned == false)
                {
                    // If no area contains the centroid, this throws only when mustBeInside is
                    // true. Otherwise the ring is skipped.
                    if (mustBeInside== true)
                    {
                        // Como norma general, los agujeros no serán descartados sino que tendrán que entrar siempre como anillos interiores en una zona existente.
                        throw new Exception("Los agujeros más pequeños no se pueden fusionar en los polígonos asociados");
                    }
                }
            }
        }


        /// <summary>
        /// Este método va dando los dos puntos que constituyen el primer way del nuevo polígono a construir del
        /// método "AppendNodesAndWays"
        /// </summary>
        /// <param name="V1"></param>
        /// <param name="V0"></param>
        /// <param name="mostPrometedForwardWay"></param>
        /// <param name="ComunPointsIndex"></param>
        /// <param name="CurrentWaysIndex"></param>
        /// <returns></returns>
        private GRing constructNewPolygon(SpatialOperation op, XPoint V1, XPoint V0, OperationSegment mostPrometedForwardWay, Dictionary<XPoint, List<OperationSegment>> ComunPointsIndex, Dictionary<XPoint, int> CurrentWaysIndex)
        {
            // El nuevo polígono está formado por las ways que hay que componer
            // Empezamos con el anillo que contiene la seqüencia de puntos del polígono a crear, inicialmente vacio
            GRing pol = new GRing();

            // La way que nos ha indicado como más prometedora
            GArea area = mostPrometedForwardWay.Area;
            int ringIndex = mostPrometedForwardWay.RingIndex;

            // Añadimos el punto inicial al polígono y lo salvamos en el histórico de puntos añadidos
            V1.Clone();
            pol.Add(V1);
            // Dictionary.Add throws on a duplicate key. This relies on the caller having already
            // skipped nodes that are in the index.
            CurrentWaysIndex.Add(V1, 1);

            // Continuamos por el punto final de la way más prometedora
            int nodeIndex = mostPrometedForwardWay.EndIndex;
            V1 = mostPrometedForwardWay.Area[mostPrometedForwardWay.RingIndex][nodeIndex];


            // Añadimos el punto apuntado por la way más prometedora al polígono nuevo
            int index = pol.Add(V1);
            CurrentWaysIndex.Add(V1, 1);

            #region Recorro todos las ways sucesivas enlazadas con ways comunes hasta detectar el punto final de los "watched ways"

            while (true)
            {
                // At a shared node the next segment may belong to the other area. At any other
                // node, or when no turn is chosen, the walk just moves to the next point of the same ring.
                OperationSegment forwardWayPoints = null;
                if (ComunPointsIndex.ContainsKey(V1))
                {
                    // Obtenemos la lista de entering and exiting ways asociados a la pareja "wayIndex" y "ringIndex"
                    List<OperationSegment> WayPointList = ComunPointsIndex[V1];

                    // Obtenemos la siguiente way más prometedora
                    forwardWayPoints= getMostPromising(op, area, ringIndex, nodeIndex, V1, V0, WayPointList);
                    if (forwardWayPoints != null)
                    {
                        area = forwardWayPoints.Area;
                        ringIndex = forwardWayPoints.RingIndex;
                        nodeIndex = forwardWayPoints.EndIndex;
                        V0 = V1;
                        // After a switch, the walk continues on the ring that owns the chosen
                        // segment. The node indices then refer to that ring.
                        V1 = area[ringIndex][nodeIndex];
                        pol.Add(V1);
                        if (CurrentWaysIndex.ContainsKey(V1))
                        {
                            // Estamos volviendo al lapso inicial
                            break;
                        }
                        else
                        {
                            CurrentWaysIndex.Add(area[ringIndex][nodeIndex], 1);
                        }
                    }
                }
                if (forwardWayPoints == null)
                {
                    // getNext skips the closing copy. For example, in a ring of 5 entries, index 4
                    // (the copy of point 0) moves to 1, not 0.
                    nodeIndex = getNext(area[ringIndex], nodeIndex);
                    V0 = V1;
                    V1 = area[ringIndex][nodeIndex];
                    pol.Add(V1);
                    if (CurrentWaysIndex.ContainsKey(V1))
                    {
                        // Estamos volviendo al lapso inicial
                        break;
                    }
                    else
                    {
                        CurrentWaysIndex.Add(area[ringIndex][nodeIndex], 1);
                    }
                }
            }

            #endregion

            if (pol.Count < 4)
                return null;
            else
                return pol;
        }

        /// <summary>
        /// Chooses the exiting segment of the other area to follow at a shared node. All angles are
        /// taken relative to the direction back to the previous node, normalised into [0, 2π). The
        /// base angle is that of the current ring's own next segment. Only Intersection and Union
        /// are decided here; Difference reaches the default branch and throws.
        /// </summary>
        private OperationSegment getMostPromising(SpatialOperation op, GArea area, int ringIndex, int nodeIndex, XPoint currentnode, XPoint previousnode, List<OperationSegment> WayList)
        {
            // A node shared by two areas carries an entering and an exiting segment from each of
            // them, which makes at least 4 segments. Fewer than that means there is no crossing to
            // decide.
            if (WayList.Count < 4)
                // Sólo cuando las ways tengan una pinta prometedora comparamos sus angulos
                return null;

            GRing ring = area[ringIndex];

            // Angulo de la way en el sentido contrario
            GSegment sameWayAngle = new GSegment(ring[nodeIndex], previousnode);
            double dWayAngle = SegmentAngle(sameWayAngle);

            // Angulo de la assignFeature en el origen
            GSegment baseWayAngle = new GSegment(ring[nodeIndex], ring[getNext(ring, nodeIndex)]);
            double dBaseWayAngle = SegmentAngle(baseWayAngle);
            // Example: arriving direction at π/2 and own next segment at 0 gives a base angle of
            // NormalizeAngle(-π/2) = 3π/2.
            dBaseWayAngle = NormalizeAngle(dBaseWayAngle - dWayAngle);

            // Debemos comparar el Primer elemento de la lista frente a la lista OPUESTA
            // Debemos comparar el RESTO de patallas con las del MISMO sentido
            List<OperationSegment> oppositelist = selectList(WayList, area.PK, SegmentType.EnteringNode, dWayAngle);
            List<OperationSegment> sameSenselist = selectList(WayList, area.PK, SegmentType.ExitingNode, dWayAngle);
            // Without both an entering and an exiting segment from the other area, no turn can be
            // made.
            if (oppositelist.Count == 0 || sameSenselist.Count == 0)
                return null;

            // Only the first candidate of each list is compared. Their order is the order in which
            // IndexCommonPoints added the segments.
            double dOppositeWayAngle = NormalizeAngle(oppositelist[0].Angle - dWayAngle);
            double dSameSenseWayAngle = NormalizeAngle(sameSenselist[0].Angle - dWayAngle);

            switch (op)
            {
                case SpatialOperation.Intersection:
                    // Es inclusivo para permitir las ways perifericas de un trozo de polígono enganchado en un
                    // angulo mayor.
                    if (dOppositeWayAngle > dBaseWayAngle && dSameSenseWayAngle > 0 && dSameSenseWayAngle <= dBaseWayAngle)
                    {
                        return sameSenselist[0];
                    }
                    else
                    {
                        return null;
                    }
                case SpatialOperation.Union:
                    // Union takes the opposite case: the other area's exit lies beyond the base
                    // angle, and its entry no later than it.
                    if (dSameSenseWayAngle > dBaseWayAngle && dOppositeWayAngle <= dBaseWayAngle)
                    {
                        return sameSenselist[0];
                    }
                    else
                    {
                        return null;
                    }
                default:
                    throw new Exception(string.Format("El paramentro de la operacion espacial {0} es incorrecto o no esta implementado", op));
            }
        }

        /// <summary>
        /// Devuelve sólo las ways que nos resultan útiles en el proceso, en la búsqueda de pares de entrada y salida prometedores.
        /// </summary>
        /// <param name="WayList"></param>
        /// <param name="mainPolyPK">El id de las rutas primarias</param>
        /// <param name="NodeType"></param>
        /// <param name="dWayAngle"></param>
        /// <returns></returns>
        private List<OperationSegment> selectList(List<OperationSegment> WayList, long mainPolyPK, SegmentType NodeType, double dWayAngle)
        {
            List<OperationSegment> wayRet = new List<OperationSegment>();
            for (int i = 0; i < WayList.Count; i++)
            {
                if (WayList[i].Area.PK != mainPolyPK)
                {
                    if (WayList[i].Kind == NodeType)
                    {
                        wayRet.Add(WayList[i]);
                    }
                }
            }
            return wayRet;
        }


        /// <summary>
        /// Replaces the area reference with a new area made from each ring after near-duplicate
        /// points within the tolerance are removed. Ring order is kept.
        /// </summary>
        private void DropClosedNodes(ref GArea area, double snapperTolerance)
        {
            GRing ring;
            List<GRing> ringList = new List<GRing>();

            using (GRingCollection.GRingEnumerator e = area.GetEnumerator())
            {
                while (e.MoveNext())
                {
                    ring = e.Current;
                    ringList.Add(new GRing(ring.DropDuplicatePoints(snapperTolerance)));
                }
            }

            area = new GArea(ringList.ToArray());
        }

        private void Snap(GArea mainArea, GArea secundaryArea, XBox worldBox, double snapperTolerance)
        {
            // The snapper uses the combined box of both areas as its world, so vertices of either
            // area can snap to each other. The last argument is passed as 100.
            SnapperEx snapper = new SnapperEx(worldBox, snapperTolerance, 100);
            snapper.IntersectionNodes = true;
            snapper.CanSnapMasterVertexToOtherMasterVertex = true;
            snapper.SetSnapNodes(mainArea, true);
            snapper.SetSnapNodes(secundaryArea, true);
            // Both areas are registered as snap targets before either is snapped, so each one
            // snaps against the full node set of both.
            snapper.SnapToNodes(mainArea);
            snapper.SnapToNodes(secundaryArea);
        }


        /// <summary>
        /// Este método te entrega linealmente el indice del siguiente punto de la lista circular.
        /// </summary>
        /// <param name="ring"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static int getNext(GRing ring, int index)
        {
            int next = index + 1;
            if (next > (ring.Count - 1))
                next -= (ring.Count - 1);
            return next;
        }

        /// <summary>
        /// Calcula el angulo tal como lo haría geocalc en polar_radians
        /// </summary>
        /// <param name="way"></param>
        /// <returns></returns>
        internal static double SegmentAngle(GSegment way)
        {
            double dRet = way.Angle();
            return NormalizeAngle(dRet);
        }

        /// <summary>
        /// Only negative values are raised, by adding 2π until the value is at least 0. Values of
        /// 2π or more are returned unchanged. Example: -π/2 becomes 3π/2.
        /// </summary>
        internal static double NormalizeAngle(double dRet)
        {
            for (; dRet < 0; dRet += 2 * Math.PI) { }
            return dRet;
        }

        /// <summary>
        /// Index 0 wraps to Count-2, the last distinct point before the closing copy. For example,
        /// Count = 5 gives 0→3.
        /// </summary>
        private static int getPrev(GRing ring, int index)
        {
            int prev = index - 1;
            if (prev < 0)
                prev += (ring.Count - 1);
            return prev;
        }

        internal enum SegmentType { EnteringNode, ExitingNode };

        #region Indexa Puntos Comunes

        /// <summary>
        /// A point is common when it occurs more than once over all rings of both areas, counting
        /// the closing copy of each ring only once.
        /// </summary>
        private Dictionary<XPoint, List<OperationSegment>> GetCommonPointsIndex(GAreaCollection GAreaRaw)
        {
            Dictionary<XPoint, List<OperationSegment>> CommonPointsIndex = new Dictionary<XPoint, List<OperationSegment>>();
            Dictionary<XPoint, int> PointsIndex = new Dictionary<XPoint, int>();

            // Carga los Puntos Comunes Que Figuran En Cada Anillo De Cada Poligon De Cada Capa
            GenerateCommonPointList(GAreaRaw, PointsIndex);
            IndexCommonPoints(GAreaRaw, CommonPointsIndex, PointsIndex);

            return CommonPointsIndex;
        }

        private static void GenerateCommonPointList(GAreaCollection gac, Dictionary<XPoint, int> PointsIndex)
        {
            foreach (GArea x in gac)
            {
                foreach (GRing y in x)
                {
                    // Stopping at Count-1 leaves out the closing copy. Otherwise every ring's
                    // first point would count twice and always look shared.
                    for (int u = 0; u < y.Count - 1; u++)
                    {
                        if (PointsIndex.ContainsKey(y[u]))
                        {
                            PointsIndex[y[u]]++;
                        }
                        else
                        {
                            PointsIndex.Add(y[u], 1);
                        }
                    }
                }
            }

        }

        private static void IndexCommonPoints(GAreaCollection gaf, Dictionary<XPoint, List<OperationSegment>> CommonPointsIndex, Dictionary<XPoint, int> PointsIndex)
        {
            // Indexar Los Puntos Comunes
            foreach (GArea area in gaf)
            {
                for (int i = 0; i < area.Count; i++)
                {
                    GRing r = area[i];
                    for (int pos = 0; pos < r.Count - 1; pos++)
                    {
                        // Each occurrence adds two segments: entering (previous point to this one)
                        // and exiting (this point to the next). A node shared once by two rings
                        // therefore holds 4 segments.
                        if (PointsIndex[r[pos]] > 1)
                        {
                            // Como va circular el PrevWay y el next pueden estar más allá de "0" y más acá de "Count" respectivamente
                            int PrevWay = getPrev(r, pos);

                            OperationSegment entering = new OperationSegment(area, i, PrevWay, pos, SegmentType.EnteringNode);
                            // pos + 1 is at most Count-1, the closing copy, so it is always a
                            // valid index.
                            OperationSegment exiting = new OperationSegment(area, i, pos, pos + 1, SegmentType.ExitingNode);

                            List<OperationSegment> ewPointList;
                            if (CommonPointsIndex.ContainsKey(r[pos]))
                            {
                                ewPointList = CommonPointsIndex[r[pos]];
                            }
                            else
                            {
                                ewPointList = new List<OperationSegment>();
                                CommonPointsIndex.Add(r[pos], ewPointList);
                            }

                            ewPointList.Add(entering);
                            ewPointList.Add(exiting);

                        }
                    }


                }

            }
        }

        #endregion Indexa Puntos Comunes

        #endregion Metodos Privados

        /// <summary>
        /// One segment touching a shared node, identified by area, ring and the indices of its two
        /// ends. Kind tells whether the segment arrives at the node or leaves it.
        /// </summary>
        internal class OperationSegment
        {
            internal GArea Area;
            internal int RingIndex;
            internal int StartIndex;
            internal int EndIndex;
            internal SegmentType Kind;

            internal OperationSegment(GArea area, int ring, int node, int next, SegmentType nodeType)
            {
                this.Area = area;
                this.RingIndex = ring;
                this.StartIndex = node;
                this.EndIndex = next;
                this.Kind = nodeType;
            }

            // caches
            Nullable<double> waydegree;

            /// <summary>
            /// Angulo de referencia
            /// </summary>
            internal double Angle
            {
                get
                {
                    // The angle is computed once and cached. It goes stale if the ring's points
                    // move after the first read.
                    if (waydegree.HasValue == false)
                    {
                        GSegment gw;

                        // Segun la posición de la way el caculo es distinto
                        if (this.Kind == SegmentType.ExitingNode)
                        {
                            gw = new GSegment(Area[RingIndex][StartIndex], Area[RingIndex][EndIndex]);
                        }
                        else
                        {
                            // Entering segments are reversed so that every angle points away from
                            // the shared node, which makes entering and exiting segments
                            // comparable.
                            gw = new GSegment(Area[RingIndex][EndIndex], Area[RingIndex][StartIndex]);
                        }
                        waydegree = SegmentAngle(gw);
                    }

                    return waydegree.Value;
                }

            }

            public override string ToString()
            {
                return string.Format("T: {0}; NA: {1}; NB: {2}; P: {3}", this.Kind.ToString(), this.Angle * 180 / Math.PI, this.Area[RingIndex][StartIndex], this.Area[RingIndex][EndIndex]);
            }


        }

        public enum SpatialOperation { Intersection, Union, Difference };
    }


}

namespace Indexing
{
    internal class IndexItem
    {
        Bratetia.Geometry.IGeometry geom;
        Bratetia.Geometry.XBox rect;
        IndexNode2 node;

        public IndexItem(Bratetia.Geometry.IGeometry geom, Bratetia.Geometry.XBox rect)
        {
            // The envelope is copied, so later changes to the box passed in do not move the
            // indexed entry.
            this.rect = new Bratetia.Geometry.XBox(rect);
            this.geom = geom;
        }

        public Bratetia.Geometry.IGeometry Geometry
        {
            get
            {
                return geom;
            }
            set
            {
                geom = value;
            }
        }
        public Bratetia.Geometry.XBox Envelope
        {
            get
            {
                return rect;
            }
        }

        public IndexNode2 Parent
        {
            get
            {
                return node;
            }
            set
            {
                node = value;
            }
        }
    }

    internal partial class IndexNode2
    {
        protected Bratetia.Geometry.XBox Box;
        protected int MaxItems;
        protected bool IsLeaf;
        protected IndexNode2 Parent;
        protected IndexNode2 ChildNorthWest;
        protected IndexNode2 ChildNorthEast;
        protected IndexNode2 ChildSouthWest;
        protected IndexNode2 ChildSouthEast;
        protected List<IndexItem> Items;
        public delegate void ResizeHandler(Bratetia.Geometry.XBox newSize);
        protected ResizeHandler OnResize = null;

        public IndexNode2(IndexNode2 parent, Bratetia.Geometry.XBox newRect, int maxItems)
        {
            this.Parent = parent;
            this.Bounds = newRect;
            this.MaxItems = maxItems;
            IsLeaf = false;
            Items = new List<IndexItem>();

        }

        public IndexNode2(Bratetia.Geometry.XBox newRect, int maxItems, ResizeHandler resizeAction)
        {
            this.Parent = null;
            this.Bounds = newRect;
            this.MaxItems = maxItems;
            this.OnResize = resizeAction;
            IsLeaf = false;
            Items = new List<IndexItem>();
        }

        public Bratetia.Geometry.XBox Bounds
        {
            get
            {
                return Box;
            }
            protected set
            {
                Box = value;
            }
        }
    }



}

namespace Bratetia.Geometry
{
    public class QuadTreeIndexer
    {
        #region Propiedades

        internal Indexing.IndexNode2 RootNode;

        #endregion Propiedades

        #region Atributos

        protected int maxItems;

        protected System.Collections.Hashtable hshIdGeom;
        private double optimusRectSize = -1;

        #endregion Atributos

        #region Constructores

        /// <summary>
        /// Crea un QuadTreeIndexer que te permite areas en el area de consulta en la parte superior derecha de tal forma que nunca pasara el area de consulta.
        /// Los dos ultimos parametros no se utilizan.
        /// </summary>
        /// <param name="worldRect"></param>
        /// <param name="maxItems"></param>
        /// <param name="hashCapacity"></param>
        /// <param name="optimusRectSize"></param>
        [Obsolete("Use la sobrecarga sin el 'optimusRectSize' ni 'maxItems'. Ahora se estiman internamente con unos valores razonables")]
        public QuadTreeIndexer(Bratetia.Geometry.XBox worldRect, int maxItems, int hashCapacity, double optimusRectSize)
        {
            this.Initialize(worldRect, hashCapacity);
        }
        /// <summary>
        /// Crea un QuadTreeIndexer en el que idealmente una geometria que se manda indexar se debería dividir en dos trozos que caigan limpiamente por el lapiz.
        /// </summary>
        /// <param name="worldRect"></param>
        /// <param name="hashCapacity"></param>
        public QuadTreeIndexer(Bratetia.Geometry.XBox worldRect, int hashCapacity)
        {
            this.Initialize(worldRect, hashCapacity);
        }

        #endregion Constructores

        #region Public methods

        public XBox WorldRect
        {
            get { return RootNode.Bounds; }
        }

        protected double OptimusRectSize
        {
            get { return this.optimusRectSize; }
        }

        public int Count
        {
            get { return this.hshIdGeom.Count; }
        }

        internal void Initialize(XBox worldRect, int hashCapacity)
        {
            if (hashCapacity < 100)
                hashCapacity = 100;

            // Escalamos el optimusRectSize en base al tamaño del área
            this.optimusRectSize = worldRect.Width / 32;

            // Fijo el número mínimo
            this.maxItems = 20;

            this.hshIdGeom = new System.Collections.Hashtable(hashCapacity);
            RootNode = new Indexing.IndexNode2(worldRect, this.maxItems, this.Resize);
        }

        public void Insert(Bratetia.Geometry.IGeometry geom, object idGeom)
        {
            Indexing.IndexItem ig = new Indexing.IndexItem(geom, geom.Box);

            // Comprobamos si la geometría esta contenida dentro del Quadtree
            if (!this.RootNode.Bounds.Contains(ig.Envelope))
            {
                // Extendemos su alcance
                Bratetia.Geometry.XBox newXBox = new XBox(this.RootNode.Bounds);
                newXBox.Union(ig.Envelope);
                this.Resize(newXBox);
            }

            // Insertamos el rectangulo en el árbol
            RootNode.Insert(ig, this.OptimusRectSize);
            // An id already in the table keeps its first item, but the new geometry is still
            // inserted into the tree.
            if (this.hshIdGeom[idGeom] == null)
                this.hshIdGeom.Add(idGeom, ig);

        }

        public IGeometry GetItems(object idGeom)
        {
            Indexing.IndexItem ig = (Indexing.IndexItem)this.hshIdGeom[idGeom];
            if (ig != null)
                return ig.Geometry;
            else
                return null;
        }

        public void Disconect(object idGeom)
        {
            Indexing.IndexItem ig = (Indexing.IndexItem)this.hshIdGeom[idGeom];
            if (ig != null)
            {
                // The item is removed from the node recorded as its parent, which must not be null
                // at this point.
                Indexing.IndexNode2 parent = ig.Parent;
                this.hshIdGeom.Remove(idGeom);
                parent.Remove(ig);
            }
        }

        public void Reindex(Bratetia.Geometry.IGeometry geom, object idGeom)
        {
            Indexing.IndexItem movingIndexable = (Indexing.IndexItem)this.hshIdGeom[idGeom];
            if (movingIndexable == null)
                throw new Exception("El objeto buscado '" + idGeom.ToString() + "' no existe");

            XBox r = geom.Box;
            Indexing.IndexNode2 prevbranch = movingIndexable.Parent;
            // If the new box still fits inside the old node, the item is replaced in place.
            // Otherwise it is removed and inserted again from the root, which may trigger Resize.
            if (prevbranch.Bounds.Contains(r))
            {
                // Ok, ahora no sale de los rectangulos ya existentes
                prevbranch.Remove(movingIndexable);

                Indexing.IndexItem nmovingIndexable = new Indexing.IndexItem(geom, r);
                nmovingIndexable.Parent = prevbranch;
                this.hshIdGeom[idGeom] = nmovingIndexable;

                prevbranch.Insert(nmovingIndexable, this.optimusRectSize);
            }
            else
            {
                // El rectangulo ha salido fuera, deberemos reestruturar el árbol
                prevbranch.Remove(movingIndexable);
                this.hshIdGeom.Remove(idGeom);

                // Al insertar se reprogramará el arbol y creará todos los nodos que sean necesarios.
                this.Insert(geom, idGeom);
            }
        }

        /// <summary>
        /// Permite elevar la escala de las geometrias en el caso de que tuvieran que crecer sus limites.
        /// </summary>
        /// <param name="newWorld"></param>
        public void Resize(Bratetia.Geometry.XBox newWorld)
        {
            // The id table is copied first because Insert below fills this.hshIdGeom again while
            // the old items are being reinserted.
            System.Collections.Hashtable temp = new System.Collections.Hashtable(this.hshIdGeom.Count);
            foreach (object key in hshIdGeom.Keys)
            {
                Indexing.IndexItem ig = (Indexing.IndexItem)hshIdGeom[key];
                temp.Add(key, ig);
            }

            // Reconstruyo el rectangulo
            this.hshIdGeom = new System.Collections.Hashtable(temp.Count);
            RootNode.Clear();
            RootNode = null;
            RootNode = new Indexing.IndexNode2(newWorld, this.maxItems, this.Resize);
            foreach (object key in temp.Keys)
            {
                Indexing.IndexItem ig = (Indexing.IndexItem)temp[key];
                // Each item is reinserted with its stored geometry. Its box is taken again from
                // geom.Box, not from the cached envelope.
                this.Insert(ig.Geometry, key);
            }
        }


        public void Overlapping(XPoint Point, ref GeometryCollection ItemsList)
        {
            // A null list returns without querying. Results are added into the list the caller
            // passes in.
            if(ItemsList == null)
                return;

            this.RootNode.Overlapping(Point, ref ItemsList);
        }

        public void Overlapping(IIndexable ig, ref GeometryCollection ItemsList)
        {
            if(ItemsList == null)
                return;
            XBox r = new XBox(ig.X1, ig.Y1, ig.X2, ig.Y2);
            this.Overlapping(r, ref ItemsList);
            
        }

        /// <summary>
        /// ItemsList es un GeometryCollection
        /// </summary>
        /// <param name="Rect"></param>
        /// <param name="ItemsList"></param>
        public void Overlapping(XBox Rect, ref GeometryCollection ItemsList)
        {
            if (ItemsList == null)
                return;

            this.RootNode.Overlapping(Rect, ref ItemsList);
        }

        public void GetAllItems(ref GeometryCollection ItemsList)
        {
            if (ItemsList == null)
                return;

            this.RootNode.GetAllItems(ref ItemsList);
        }


        #endregion Public methods

    } // End class QuadTreeIndexer

}

namespace Indexing
{
    internal class IndexItemEx
    {
        Bratetia.Geometry.IIndexable geom;
        Bratetia.Geometry.XBox rect;
        IndexNodeEx node;

        public IndexItemEx(Bratetia.Geometry.IIndexable geom, Bratetia.Geometry.XBox rect)
        {
            this.rect = new Bratetia.Geometry.XBox(rect);
            this.geom = geom;
        }

        public Bratetia.Geometry.IIndexable Indexable
        {
            get
            {
                return geom;
            }
            set
            {
                geom = value;
            }
        }
        public Bratetia.Geometry.XBox Envelope
        {
            get
            {
                return rect;
            }
        }

        public IndexNodeEx Parent
        {
            get
            {
                return node;
            }
            set
            {
                node = value;
            }
        }
    }

    internal partial class IndexNodeEx
    {
        protected Bratetia.Geometry.XBox Box;
        protected int MaxItems;
        protected bool IsLeaf;
        protected IndexNodeEx Parent;
        protected IndexNodeEx ChildNorthWest;
        protected IndexNodeEx ChildNorthEast;
        protected IndexNodeEx ChildSouthWest;
        protected IndexNodeEx ChildSouthEast;
        protected System.Collections.Generic.List<IndexItemEx> Items;
        public delegate void ResizeHandlerEx(Bratetia.Geometry.XBox newSize);
        protected ResizeHandlerEx OnResize = null;

        public IndexNodeEx(IndexNodeEx parent, Bratetia.Geometry.XBox newRect, int maxItems)
        {
            this.Parent = parent;
            this.Bounds = newRect;
            this.MaxItems = maxItems;
            IsLeaf = false;
            Items = new List<IndexItemEx>();

        }

        public IndexNodeEx(Bratetia.Geometry.XBox newRect, int maxItems, ResizeHandlerEx resizeAction)
        {
            this.Parent = null;
            this.Bounds = newRect;
            this.MaxItems = maxItems;
            this.OnResize = resizeAction;
            IsLeaf = false;
            Items = new List<IndexItemEx>();
        }

        public Bratetia.Geometry.XBox Bounds
        {
            get
            {
                return Box;
            }
            protected set
            {
                Box = value;
            }
        }
    }



}

namespace Bratetia.Geometry
{
    /// <summary>
    /// Nuevo QuadTreeIndexer realizado desde cero
    /// </summary>
    public class QuadTreeIndexerEx
    {
        #region Propiedades

        internal Indexing.IndexNodeEx RootNode;
        #endregion Propiedades

        #region Atributos

        protected int maxItems;

        protected System.Collections.Hashtable hshIdGeom;
        private double optimusRectSize = -1;

        /// <summary>
        /// El contador de las operaciones que inserta Insert sin identificador. Empieza en 1.
        /// </summary>
        internal long nextId = 1;

        #endregion Atributos

        #region Constructores

        /// <summary>
        /// Crea un QuadTreeIndexerEx que te permite areas en el area de consulta en la parte superior derecha de tal forma que nunca pasara el area de consulta.
        /// Los dos ultimos parametros no se utilizan.
        /// </summary>
        /// <param name="worldRect"></param>
        /// <param name="maxItems"></param>
        /// <param name="hashCapacity"></param>
        /// <param name="optimusRectSize"></param>
        [Obsolete("Use la sobrecarga sin el 'optimusRectSize' ni 'maxItems'. Ahora se estiman internamente con unos valores razonables")]
        public QuadTreeIndexerEx(Bratetia.Geometry.XBox worldRect, int maxItems, int hashCapacity, double optimusRectSize)
        {
            this.Initialize(worldRect, hashCapacity);
        }
        /// <summary>
        /// Crea un QuadTreeIndexerEx en el que idealmente una geometria que se manda indexar se debería dividir en dos trozos que caigan limpiamente por el lapiz.
        /// </summary>
        /// <param name="worldRect"></param>
        /// <param name="hashCapacity"></param>
        public QuadTreeIndexerEx(Bratetia.Geometry.XBox worldRect, int hashCapacity)
        {
            this.Initialize(worldRect, hashCapacity);
        }

        public QuadTreeIndexerEx(GAreaCollection gc)
        {
            if (gc == null || gc.Count == 0 || gc[0].Count == 0)
                throw new ArgumentException("El parámetro para crear la colección de referencia está vacío o nulo", "gc");

            XBox extent = gc.Box;
            // Inflamos el rectángulo para que puedan entrar elementos más grandes
            extent.Inflate(extent.Width * 0.5);

            // Table capacity is the number of areas plus 3, raised to at least 100 by Initialize.
            this.Initialize(extent, gc.Count + 3);

            // Ahora insertamos las áreas
            for (int i = 0; i < gc.Count; i++)
            {
                // Areas are keyed by layer id and PK. Two areas with the same pair keep only the
                // first table entry.
                this.Insert(gc[i], new SigpacFeatureInternalId(gc[i].LyrId, gc[i].PK));
            }

        }

        #endregion Constructores

        #region Public methods

        #region Propiedades

        public XBox WorldRect
        {
            get { return RootNode.Bounds; }
        }

        protected double OptimusRectSize
        {
            get { return this.optimusRectSize; }
        }

        public int Count
        {
            get { return this.hshIdGeom.Count; }
        }

        #endregion Propiedades

        internal void Initialize(XBox worldRect, int hashCapacity)
        {
            if (hashCapacity < 100)
                hashCapacity = 100;
            // Rejects a world box left at the double limits, which would make the width and the
            // quadrant splits meaningless.
            if (worldRect.X1 == double.MinValue || worldRect.Y1 == double.MinValue || worldRect.X1 == double.MaxValue || worldRect.Y1 == double.MinValue)
                throw new ArgumentException("El área de indexación es incorrecto, al menos un extremo se encuentra en un valor mínimo indefinido");
            // Escalamos el optimusRectSize en base al tamaño del área
            this.optimusRectSize = Math.Max(worldRect.Width, worldRect.Height) / 32;

            // Fijo el número mínimo
            this.maxItems = 20;

            this.hshIdGeom = new System.Collections.Hashtable(hashCapacity);
            RootNode = new Indexing.IndexNodeEx(worldRect, this.maxItems, this.Resize);
        }

        public void Insert(Bratetia.Geometry.IIndexable geom, object idGeom)
        {
            if (idGeom == null)
            {
                idGeom = nextId++;
            }

            Indexing.IndexItemEx ig = new Indexing.IndexItemEx(geom, new XBox(geom.X1, geom.Y1, geom.X2, geom.Y2));

            // Comprobamos si la geometría esta contenida dentro del Quadtree
            if (!RootNode.Contains(ig.Envelope))
            {
                // Extendemos su alcance
                Bratetia.Geometry.XBox newXBox = new XBox(RootNode.Bounds);
                newXBox.Union(ig.Envelope);
                // Inflamos el doble del tamaño
                newXBox.Inflate(newXBox.Width * 2);
                this.Resize(newXBox);
            }

            // Insertamos el rectangulo en el árbol
            RootNode.Insert(ig, this.OptimusRectSize);
            if (this.hshIdGeom.ContainsKey(idGeom) == false)
            {
                this.hshIdGeom.Add(idGeom, ig);
            }
        }

        public IIndexable GetItems(object idGeom)
        {
            Indexing.IndexItemEx ig = (Indexing.IndexItemEx)this.hshIdGeom[idGeom];
            if (ig != null)
                return ig.Indexable;
            else
                return null;
        }

        public void Disconect(object idGeom)
        {
            Indexing.IndexItemEx ig = (Indexing.IndexItemEx)this.hshIdGeom[idGeom];
            if (ig != null)
            {
                Indexing.IndexNodeEx parent = ig.Parent;
                this.hshIdGeom.Remove(idGeom);
                parent.Remove(ig);
            }
        }

        public void Reindex(Bratetia.Geometry.IIndexable geom, object idGeom)
        {
            Indexing.IndexItemEx movingIndexable = (Indexing.IndexItemEx)this.hshIdGeom[idGeom];
            if (movingIndexable == null)
                throw new Exception("El objeto buscado '" + idGeom.ToString() + "' no existe");

            XBox r = new XBox(geom.X1, geom.Y1, geom.X2, geom.Y2);
            Indexing.IndexNodeEx prevbranch = movingIndexable.Parent;
            if (prevbranch.Bounds.Contains(r))
            {
                // Ok, ahora no sale de los rectangulos ya existentes
                prevbranch.Remove(movingIndexable);

                Indexing.IndexItemEx nmovingIndexable = new Indexing.IndexItemEx(geom, r);
                nmovingIndexable.Parent = prevbranch;
                this.hshIdGeom[idGeom] = nmovingIndexable;

                prevbranch.Insert(nmovingIndexable, this.optimusRectSize);
            }
            else
            {
                // El rectangulo ha salido fuera, deberemos reestruturar el árbol
                prevbranch.Remove(movingIndexable);
                this.hshIdGeom.Remove(idGeom);

                // Al insertar se reprogramará el arbol y creará todos los nodos que sean necesarios.
                this.Insert(geom, idGeom);
            }
        }

        /// <summary>
        /// Permite elevar la escala de las geometrias en el caso de que tuvieran que crecer sus limites.
        /// </summary>
        /// <param name="newWorld"></param>
        public void Resize(Bratetia.Geometry.XBox newWorld)
        {
            System.Collections.Hashtable temp = new System.Collections.Hashtable(this.hshIdGeom.Count);
            foreach (object key in hshIdGeom.Keys)
            {
                Indexing.IndexItemEx ig = (Indexing.IndexItemEx)hshIdGeom[key];
                temp.Add(key, ig);
            }

            // Reconstruyo el rectangulo
            this.hshIdGeom = new System.Collections.Hashtable(temp.Count);
            RootNode.Clear();
            RootNode = null;
            // El tamaño optimo ahora sera el mayor posible
            optimusRectSize = Math.Max(newWorld.Width, newWorld.Height) / 64;
            RootNode = new Indexing.IndexNodeEx(newWorld, this.maxItems, this.Resize);
            foreach (object key in temp.Keys)
            {
                Indexing.IndexItemEx ig = (Indexing.IndexItemEx)temp[key];
                this.Insert(ig.Indexable, key);
            }
        }


        /// <summary>
        /// ItemsList es un GeometryCollection
        /// </summary>
        /// <param name="Point"></param>
        /// <param name="ItemsList"></param>
        public List<IIndexable> Overlapping(XPoint Point, ref GeometryCollection ItemsList)
        {
            // ItemsList is neither read nor filled; the result comes only from the returned list.
            return this.RootNode.Overlapping(Point);
        }

        public List<IIndexable> Overlapping(IIndexable ig)
        {
            XBox r = new XBox(ig.X1, ig.Y1, ig.X2, ig.Y2);
            return this.Overlapping(r);
        }

        /// <summary>
        /// Devuelve los elementos que se solapan con el rectangulo
        /// </summary>
        /// <param name="Rect"></param>
        public List<IIndexable> Overlapping(XBox Rect)
        {
            return this.RootNode.Overlapping(Rect);
        }

        /// <summary>
        /// Devuelve todos los elementos indexados
        /// </summary>
        public List<IIndexable> GetAllItems()
        {
            return this.RootNode.GetAllItems();
        }


        #endregion Public methods

    } // End class QuadTreeIndexerEx

    /// <summary>
    /// Wraps the NetTopologySuite quadtree. Items are stored under an envelope built from their own
    /// bounds.
    /// </summary>
    public class QuadTreeIndexerNts
    {
        private GisSharpBlog.NetTopologySuite.Index.Quadtree.Quadtree treeIndexer;

        public QuadTreeIndexerNts()
        {
            this.treeIndexer = new GisSharpBlog.NetTopologySuite.Index.Quadtree.Quadtree();
        }

        public int Depth
        {
            get { return this.treeIndexer == null ? 0 : this.treeIndexer.Depth; }
        }

        public int Count
        {
            get { return this.treeIndexer == null ? 0 : this.treeIndexer.Count; }
        }
        public void Add(IIndexable element)
        {
            // The NetTopologySuite Envelope constructor takes x1, x2, y1, y2 in that order, not
            // two corner points.
            this.treeIndexer.Insert(new GisSharpBlog.NetTopologySuite.Geometries.Envelope(element.X1, element.X2, element.Y1, element.Y2), element);
        }

        public void Clear()
        {
            // Aprovechamos para vaciar la instancia del indexador QuadTreeIndexerNts
            this.treeIndexer = new GisSharpBlog.NetTopologySuite.Index.Quadtree.Quadtree();
        }

        public System.Collections.ArrayList Overlapping(IIndexable ig)
        {
            // The NetTopologySuite query gives candidates whose envelopes may overlap; it does no
            // exact geometry test.
            return (System.Collections.ArrayList)this.treeIndexer.Query(new GisSharpBlog.NetTopologySuite.Geometries.Envelope(ig.X1, ig.X2, ig.Y1, ig.Y2));
        }

        public void ReIndex(IndexNode node)
        {
            GisSharpBlog.NetTopologySuite.Geometries.Envelope e = new GisSharpBlog.NetTopologySuite.Geometries.Envelope(node.Indexable.X1, node.Indexable.X2, node.Indexable.Y1, node.Indexable.Y2);
            // The item was stored under its old bounds, which are no longer known, so it is looked
            // for in the whole tree and put back under its current bounds.
            this.treeIndexer.Remove(new GisSharpBlog.NetTopologySuite.Geometries.Envelope(double.MinValue, double.MaxValue, double.MinValue, double.MaxValue), node.Indexable);
            this.treeIndexer.Insert(e, node.Indexable);
        }

        public void Disconnect(IndexNode node)
        {
            GisSharpBlog.NetTopologySuite.Geometries.Envelope e = new GisSharpBlog.NetTopologySuite.Geometries.Envelope(node.Indexable.X1, node.Indexable.X2, node.Indexable.Y1, node.Indexable.Y2);
            this.treeIndexer.Remove(e, node.Indexable);
        }
    }
    public class SigpacFeatureInternalId
    {
        public SigpacFeatureInternalId(long layerId, long dn_pk)
        {
            this.layerId = layerId;
            this.dn_pk = dn_pk;
        }
        public long layerId { get; internal set; }
        public long dn_pk { get; internal set; }

        public override bool Equals(object obj)
        {
            SigpacFeatureInternalId obj2 = obj as SigpacFeatureInternalId;
            return obj2 != null && this.layerId == obj2.layerId && this.dn_pk == obj2.dn_pk;
        }
        public override int GetHashCode()
        {
            // Hashing only on dn_pk is consistent with Equals, since equal ids always share dn_pk.
            // Ids that differ only in layer collide in hash buckets.
            return this.dn_pk.GetHashCode();
        }
        public override string ToString()
        {
            return string.Format("l_{0}dn{1}", this.layerId, this.dn_pk);
        }

    }

}
