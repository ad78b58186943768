using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Windows.Forms;
using Microsoft.SqlServer.Types;
using Indexing;

namespace Bratetia.Geometry
{
    /// <summary>
    /// Clase encargada de forzar (snap) la digitalización de geometrías contra un conjunto de nodos
    /// </summary>
    public class SnapperEx
    {//------------------------------------------------- INDEXADORES DE NODOS -------------------------------
        // --Capa normal o "master" (que en adelante se llamará "masterLayer")
        private QuadTreeIndexerEx m_masterNodesIndexer;
        // --Capa que "snapea" (se llamará "snapLayer")
        private QuadTreeIndexerEx m_snapNodesIndexer;

        // Indexador de los nodos que son nodos de intersección entre objetos.
        // (no indexa toda la capa "master" solamente vértices que definen la intersección de dos líneas por ejemplo).
        private QuadTreeIndexerEx m_intersectionsIndexer;

        // El siguiente indexador contiene los segmentos de la capa master que sirven para snapear
        private QuadTreeIndexerEx m_masterSegmentsIndexer;

        // Este objeto servirá para saber si un segmento ya está indexado y
        // así no lo indexamos dos veces
        private Hashtable m_indexedSegments_a;

        // Este objeto servirá para saber si ya ha sido indexado un nodo de la capa master
        private Hashtable m_indexedMasterNodes_a;
        // Este objeto servirá para saber si ya ha sido indexado un nodo de la capa snap
        private Hashtable m_indexedSnapNodes_a;

        // para saber si al snapear nos pasamos de un loop
        private Hashtable m_snapLoopsIndexerNumSnapGeom_a;
        private Hashtable m_snapLoopsIndexerNumSnapNode_a;
        private int m_numSnapGeom;

        // ------Esta variable dice si vamos a generar nodos para las intersecciones de los segmentos
        private bool m_generateIntersectionNodes;
        // ------Esta variable dice si vamos a permitir que los vértices de la capa maestra se hagan
        // -snap entre sí
        // (podría servir cuando dos líneas están realmente cerca y no se quiere que se hagan snap entre ellas
        // sino que más bien necesitamos generar un nuevo nodo entre ellas)
        private bool m_masterVertexCanSnapToOtherMasterVertex;

        // to know if we have checked for automatic points in loops - anillos
        private bool m_isLoopsChecked;

        // to know if we have set the snap geometry
        private bool m_hasSnapGeometry;

        private bool m_allowLoopsWhenSnapping = true;
        //--------------------------------------------- VARIABLES PRIVADAS -------------------------------
        private double m_distanceTolerance = 1.5;
        /// <summary>
        /// Must always equal the square of m_distanceTolerance: 1.5 * 1.5 = 2.25. Common(double,
        /// int) keeps the pair in step, so any new setter for the tolerance must update both.
        /// </summary>
        private double m_distanceTolerance2 = 2.25;
        /// <summary>
        /// The default box spans every representable coordinate, so every Contains and Overlaps
        /// test against it passes until a caller sets LimitBox.
        /// </summary>
        private XBox m_limitBox = new XBox(Double.MinValue, Double.MinValue, Double.MaxValue, Double.MaxValue);   // min x,y; max x,y ----> inicializado con un valor por defecto

        #region Propiedades

        /// <summary>
        /// Sirve para saber o para establecer si el snaping generará nodos
        /// de intersección por ejemplo para después poder crear nodos entre dos áreas y poderlas cortar
        /// (usado para declipsar por ejemplo)
        /// </summary>
        public bool IntersectionNodes
        {
            get { return m_generateIntersectionNodes; }
            set { m_generateIntersectionNodes = value; }
        }
        /// <summary>
        /// sirve para saber y establecer si el snaping puede generar
        /// que un nodo de la capa maestra haga snap con otro nodo de la capa
        /// maestra también
        /// </summary>
        public bool CanSnapMasterVertexToOtherMasterVertex
        {
            get { return m_masterVertexCanSnapToOtherMasterVertex; }
            set { m_masterVertexCanSnapToOtherMasterVertex = value; }
        }

        public double Tolerance
        {
            get { return m_distanceTolerance; }
        }

        /// <summary>
        /// Para establecer un área límite para la recuperación de nodos y así poder tratar
        /// con muchos datos
        /// Será un cuadro externo a la geometría
        /// </summary>
        public XBox LimitBox
        {
            set { m_limitBox = value; }
            get { return m_limitBox; }
        }

        #endregion Propiedades

        public SnapperEx (double tol)
        {
            // Only the tolerance is set here. The indexers stay null until a SetSnapNodes call
            // supplies a box, and SnapToNodes does nothing before that.
            Common(tol, 1000);
        }
        /// <summary>
        /// Constructor que evita la relocalización del Quadtree indexers cuando se superan en número
        /// definitivo de líneas que va a contener
        /// </summary>
        /// <param name="tol"></param>
        /// <param name="initialNodesCapacity"></param>
        public SnapperEx (double tol, int initialNodesCapacity)
        {
            Common(tol, initialNodesCapacity);
        }
        /// <summary>
        /// El objeto es instanciado pero no indexado. Es necesario el uso de las funciones
        /// SetSnapNodes para rellenar los indexadores de nodos.
        /// </summary>
        /// <param name="worldBox">El XBox que indexa los nodos y los segmentos</param>
        /// <param name="tol">Distance Tolerance to accept snap between nodes</param>
        /// <param name="initialNodesCapacity">Estimación del número de nodos a que contendrá la capa snap</param>
        public SnapperEx (XBox worldBox, double tol, int initialNodesCapacity)
        {
            Common(tol, initialNodesCapacity);
            // Order matters: the tolerance must be set first, and the indexers are built with this
            // box. Later calls to Common with a box are ignored once the indexers exist.
            Common(worldBox, initialNodesCapacity);
        }
        /// <summary>
        /// La parte común de todos los constructores.
        /// Sirve para inicializar los miembros.
        /// </summary>
        private void Common (double tol, int initialNodesCapacity)
        {
            m_distanceTolerance = tol;
            m_distanceTolerance2 = tol * tol;
        }
        /// <summary>
        /// Overload para el constructor
        /// </summary>
        /// <param name="pc"></param>
        /// <param name="initialNodesCapacity"></param>
        private void Common (XPointCollection pc, int initialNodesCapacity)
        {
            XBox tmpBox = pc.Box;
            Common(tmpBox, initialNodesCapacity);
        }
        /// <summary>
        /// Overload para el constructor
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="initialNodesCapacity"></param>
        private void Common (GeometryCollection gc, int initialNodesCapacity)
        {
            XBox tmpBox = gc.Box;
            Common(tmpBox, initialNodesCapacity);
        }
        /// <summary>
        /// Overload para el constructor
        /// </summary>
        /// <param name="b"></param>
        /// <param name="initialNodesCapacity"></param>
        private void Common (XBox b, int initialNodesCapacity)
        {
            if (m_masterNodesIndexer == null)
            {
                // A degenerate box, for example from a single point or an axis-parallel line, is
                // grown by 100000 so the quadtree has area.
                if (b.Height == 0.0 || b.Width == 0.0)
                {
                    b.Inflate(100000.0);
                }
                // Capacity is never below 1000.
                if (initialNodesCapacity < 1000)
                {
                    initialNodesCapacity = 1000;
                }
                m_masterNodesIndexer = new QuadTreeIndexerEx(b, initialNodesCapacity);
                m_snapNodesIndexer = new QuadTreeIndexerEx(b, initialNodesCapacity);

                m_intersectionsIndexer = new QuadTreeIndexerEx(b, initialNodesCapacity);

                m_masterSegmentsIndexer = new QuadTreeIndexerEx(b, initialNodesCapacity);

                m_indexedSegments_a = new Hashtable(initialNodesCapacity);

                m_indexedMasterNodes_a = new Hashtable(initialNodesCapacity);
                m_indexedSnapNodes_a = new Hashtable(initialNodesCapacity);

                m_snapLoopsIndexerNumSnapGeom_a = new Hashtable();
                m_snapLoopsIndexerNumSnapNode_a = new Hashtable();

                // initialize it to false. It shoud be set to true when SetSnapNodes has been performed
                m_isLoopsChecked = false;
            }
        }
        #region Indexación del SnapLayer (acción del boton "Build Cell Network" sobre la capa del mismo nombre)

        /// <summary>
        /// Indexar los nodos que serán utilizados cuando se realicen peticiones con
        /// forzado a nodo (y que serán al mismo tiempo los únicos permitidos a utilizar).
        /// SetSnapNodes implementa la indexación de la geometría tocable (la geometría que pone
        /// un stop, que está permitido que se toque con el cursor), don las geometrías de la capa maestra,
        /// y la función SnapToNodes implementa las geometrías que pueden sufrir un snapeado sonre la capa
        /// maestra (peticiones bajo comando addpolygon o addline por ejemplo)
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isMasterGeom"></param>
        public void SetSnapNodes (GeometryCollection gc, bool isMasterGeom)
        {
            SetSnapNodes(gc, isMasterGeom, false);
        }
        /// <summary>
        /// Se trata de un overload del anterior que básicamente sirve debido a que es computacionalente costosos buscar y añadir
        /// loops (nodos que indican los vértices que actuan como intersección entre lineas) entre el snaping
        /// para implementar esto se pasa el flag checkAutoLoopPoints = true
        /// </summary>
        /// <param name="gc"></param>
        /// <param name="isMasterGeom"></param>
        /// <param name="checkAutoLoopPoints"></param>
        public void SetSnapNodes (GeometryCollection gc, bool isMasterGeom, bool checkAutoLoopPoints)
        {
            if (gc == null || gc.Count == 0)
            {
                return;
            }
            Common(gc, gc.Count);

            foreach (IGeometry ig in gc)    // this sets only the vertices
            {
                SetSnapNodes(ig, isMasterGeom, checkAutoLoopPoints);
            }
        }
        public void SetSnapNodes(XPointCollection pc, bool isMasterGeom)
        {
            if (pc == null || pc.Count == 0)
            {
                return;
            }
            Common(pc, pc.Count);
            // si hay geometría en el conjunto de nodos de snap, y volvemos a pasar
            // una geometría y es master, saltará la excepción
            if (m_hasSnapGeometry)
            {
                if (isMasterGeom)
                {
                    throw new ArgumentException(EmbeddedResources.dp(18580));
                }
            }
            // We set here if we have snap geometry. 
            m_hasSnapGeometry = !isMasterGeom;

            // Rounded nodes are collected here and indexed in one pass at the end, so duplicates
            // within one input are merged first.
            XPointCollection intNodes = new XPointCollection(); // to avoid collisions

            foreach (XPoint xp in pc)   // this sets only the vertices
            {
                SetSnapNode(xp, intNodes);
            }
            SetSnapNode(intNodes, isMasterGeom);

        }
        /// <summary>
        /// Indexa los nodos de una única geometría.
        /// </summary>
        /// <param name="ig"></param>
        /// <param name="isMasterGeom"></param>
        public void SetSnapNodes (IGeometry ig, bool isMasterGeom)
        {
            if (ig == null)
            {
                return;
            }
            Common(ig.Box, 1000);
            SetSnapNodes(ig, isMasterGeom, false);
        }
        /// <summary>
        /// Overload of the fucntion that actually adds the indexes to the master layer indexes
        /// and the snap layer indexes. This was defined so that all nodes could be checked and
        /// then set all the nodes that have been identified as intersection nodes (like loops)
        /// </summary>
        /// <param name="ig"></param>
        /// <param name="isMasterGeom"></param>
        /// <param name="checkAutoLoopPoints"></param>
        public void SetSnapNodes (IGeometry ig, bool isMasterGeom, bool checkAutoLoopPoints)
        {
            Common(ig.Box, 1000);
            if (m_hasSnapGeometry)
            {
                if (isMasterGeom)
                {
                    throw new ArgumentException(EmbeddedResources.dp(18738));
                }
            }

            // We set here if we have snap geometry. 
            m_hasSnapGeometry = !isMasterGeom;

            XPointCollection intNodes = new XPointCollection(); // to avoid collisions

            // Master segments are indexed before the intersections are computed, so the geometry's
            // own segments take part in the intersection test.
            if (isMasterGeom)
            {
                if (ig is GLine)
                {
                    SetNodesMasterLineNODE(ig as GLine);
                }
                else if (ig is GArea)
                {
                    ++m_numSnapGeom;
                    foreach (GLine gl in (GArea)ig)
                    {
                        SetNodesMasterLineNODE(gl);
                    }
                }
                SetSnapNode(ig, intNodes);
            }

            // if true thisgenerates intersection nodes in masterarea
            // therefore we must use snaptonodes
            if (checkAutoLoopPoints)
            {
                // A non-area geometry gives null, which SetSnapLoopsNODE ignores, but loops are
                // still marked as checked.
                SetSnapLoopsNODE(ig as GArea); 
                m_isLoopsChecked = true;
            }

            if (ig is XPoint)
            {
                SetSnapNode(ig as XPoint, intNodes);
            }
            else if (ig is GLine)
            {
                foreach (XPoint xp in (GLine)ig)
                {
                    SetSnapNode(xp, intNodes);
                }
            }
            else if (ig is GArea)
            {
                foreach (GLine gl in (GArea)ig)
                {
                    foreach (XPoint xp in gl)
                    {
                        SetSnapNode(xp, intNodes);
                    }
                }
            }
            SetSnapNode(intNodes, isMasterGeom);

        }
        #endregion Indexación del SnapLayer
        #region Float Round y calcular intersecciones del SnapLayer

        private void SetSnapNode (IGeometry ig, XPointCollection nodes)
        {
            if (m_generateIntersectionNodes)
            {
                if (ig is GLine)
                {
                    SetSnapNode(ig as GLine, nodes);
                }
                else if (ig is GArea)
                {
                    foreach (GLine gl in (GArea)ig)
                    {
                        SetSnapNode(gl, nodes);
                    }
                }
            }
        }
        private void SetSnapNode (GLine gl, XPointCollection nodes)
        {
            for (int i = 0; i < gl.Count - 1; ++i)
            {
                GSegment gseg = new GSegment(gl[i], gl[i + 1]);
                List<IIndexable> lst = m_masterSegmentsIndexer.Overlapping(gseg.XBox);
                foreach (GSegment gsegg in lst)
                {
                    // Segments sharing any endpoint are skipped, so adjacent edges never produce
                    // an intersection node at their common vertex.
                    if (!gseg.P0.Equals(gsegg.P0))
                    {
                        if (!gseg.P0.Equals(gsegg.P1))
                        {
                            if (!gseg.P1.Equals(gsegg.P0))
                            {
                                if (!gseg.P1.Equals(gsegg.P1))
                                {
                                    GSegment seg = gseg.Intersect(gsegg);
                                    // A null P1 is taken as a single-point crossing. Results with
                                    // both ends set are not used as nodes.
                                    if (seg != null && seg.P1 == null)
                                    {
                                        SetSnapNode(seg.P0, nodes);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        //::--Se indexan los nodos en la masterLayer o en la snapLayer, y adicionalmente los nodos de intersección
        //::--en las Hashtables que los indexan (m_indexedMasterNodes_a/m_indexedSnapNodes_a)
        //::--para no repetir y en un quadtree (m_intersectionsIndexer) para luego buscar más facilmente
        private void SetSnapNode (XPointCollection nodes, bool isMasterGeom)
        {
            // Nodes are processed from last to first. The hashtables and indexers keep the first
            // entry stored, so when two nodes compete, the later one in the collection is the one
            // kept.
            for (int bb = nodes.Count - 1; bb >= 0; --bb)
            {
                // The indexers are destructive so the first node found will stay.
                // the hashtables act in the same way as when we store a key that has already been
                // added indexes will not add that key
                if (m_indexedMasterNodes_a.Contains(nodes[bb]))
                {
                    continue;
                }

                // is this a snap node?
                if (!isMasterGeom)
                {
                    if (m_indexedSnapNodes_a.Contains(nodes[bb]))
                    {
                        continue;
                    }
                }
                // ahora cogemos los puntos cercanos a ese punto, y les calculamos su distancia
                XPoint xp = nodes[bb].Clone();

                // obtener vértices de la capa master contenidos en el cuadro de tolerancia
                List<IIndexable> lst = GetNeighboursNODE(xp, 3 * m_distanceTolerance, m_masterNodesIndexer);
                // obtenemos el punto más cercano, además nos dice si coincide o está dentro de la tolerancia
                SnapperEx.ProximityToNode prx;
                XPoint nxp = GetNearestPointNODE(xp, lst, out prx);
                if (nxp != null)
                {
                    // A node exactly on an existing master node is dropped. A node within
                    // tolerance of one is kept only as an intersection node.
                    if (prx == SnapperEx.ProximityToNode.InTolerance)
                    {
                        // estamos dentro del rango de TOLERANCIA pero el punto no coincide exáctamente
                        m_intersectionsIndexer.Insert(xp, null); // le ponemos null de content porque esta indexación solo sirve para indexar los nodos de intersección
                    }
                }
                else if (isMasterGeom)
                {
                    if (!m_indexedMasterNodes_a.Contains(xp))
                    {
                        m_masterNodesIndexer.Insert(xp, null);
                        m_indexedMasterNodes_a.Add(xp, xp);
                    }
                }
                else
                {
                    int howmany;
                    XPoint tmppxp = FindClosestSegmentPoint(xp, out prx, out howmany);
                    if (tmppxp != null)
                    {
                        // With a defined storage precision, the margin is tolerance + 0.05 instead
                        // of 1.2 × tolerance, for example 1.55 instead of 1.8 when the tolerance
                        // is 1.5.
                        double limit = 1.2 * m_distanceTolerance;
                        if (Params.GeometryStoragePrecision != GeometryStoragePrecision.Undefined)
                        {
                            limit = m_distanceTolerance + 0.05;
                        }
                        // so the actual snap has been made to more than one segment
                        // or the closest point has a master node close to it
                        if (howmany > 1 || IsAnyWithinDistance(tmppxp, lst, limit))
                        {
                            SnapperEx.ProximityToNode prx2 = ProximityToNode.OutOfTolerance;
                            // The accepted squared distance is 2 × limit². For tolerance 1.5 and
                            // limit 1.8, that is 6.48, roughly 2.55 units.
                            XPoint nxp2 = GetNearestPointNODE(tmppxp, ref prx2, 2 * limit * limit, lst);
                            if (prx2 != ProximityToNode.OutOfTolerance)
                            {
                                if (!this.m_snapLoopsIndexerNumSnapNode_a.ContainsKey(xp))
                                {
                                    this.m_snapLoopsIndexerNumSnapNode_a.Add(xp, nxp2);
                                }
                            }
                        }
                        else if (!m_indexedMasterNodes_a.Contains(tmppxp))
                        {
                            m_masterNodesIndexer.Insert(tmppxp, null);
                            m_indexedMasterNodes_a.Add(tmppxp, tmppxp);
                        }
                    }
                    else if (howmany <= 0)
                    {
                        nxp = GetNearestPointNODE(xp, m_snapNodesIndexer, out prx);
                        if (nxp == null)
                        {
                            //:: si no hay ningún nodo de snap cercano y no está indexado, entonces lo indexa
                            if (!m_indexedSnapNodes_a.Contains(xp))
                            {
                                m_snapNodesIndexer.Insert(xp, null);
                                m_indexedSnapNodes_a.Add(xp, xp);
                            }
                        }
                        else if (prx == SnapperEx.ProximityToNode.InTolerance)
                        {
                            //:: si está dentro de la tolerancia (pero no exáctamente sobre el punto) entonces lo indexa como nodo de intersección
                            m_intersectionsIndexer.Insert(xp, null);
                        }
                    }
                }
            } // for each xpointcollection
        } // setsnapnode

        /// <summary>
        /// Indica si alguno de los puntos de la lista está a una distancia del punto dado
        /// menor o igual que la indicada.
        /// </summary>
        /// <param name="pnt">punto de referencia</param>
        /// <param name="points"></param>
        /// <param name="distTol">tolerancia de distancia de los puntos cercanos</param>
        /// <returns></returns>
        private bool IsAnyWithinDistance (XPoint pnt, List<IIndexable> points, double distTol)
        {
            if (points == null || points.Count == 0)
            {
                return false;
            }
            double dist = distTol * distTol; // distancia al cuadrado para optimizar (evitar la raiz)

            for (int i = 0; i < points.Count; ++i)
            {
                double dist2 = pnt.Distance2((XPoint)points[i]);
                if (dist2 <= dist)
                {
                    return true;
                }
            }
            return false;
        }

        private void SetSnapNode (XPoint pnt, XPointCollection nodes)
        {
            XPoint xp = pnt.Clone();
            // Points are rounded before the duplicate test and the index, so nearly equal
            // coordinates become one node.
            xp.RoundInternal();
            if (m_limitBox.Contains(xp))
            {
                if (!nodes.Contains(xp))
                {
                    int num = nodes.Add(xp);
                }
            }
        }
        private void SetNodesMasterLineNODE (GLine gl)
        {
            for (int i = 0; i < gl.Count - 1; ++i)
            {
                XPoint p0 = gl[i].Clone(); p0.RoundInternal();
                XPoint p1 = gl[i + 1].Clone(); p1.RoundInternal();
                GSegment g = new GSegment(p0, p1);

                if (m_limitBox.Overlaps(g.XBox))
                {
                    // A null lookup means the rounded segment is not yet indexed. Each segment is
                    // inserted once.
                    if (m_indexedSegments_a[g] == null)
                    {
                        m_masterSegmentsIndexer.Insert(g, null);
                        m_indexedSegments_a.Add(g, g);
                    }
                }
            }
        }
        #endregion Float Round y calcular intersecciones del SnapLayer
        #region GetNeighboursNODEUtils y GetNearestPointNODE

        private XPoint GetNearestPointNODE (XPoint point, QuadTreeIndexerEx indexer, out SnapperEx.ProximityToNode prx)
        {
            prx = ProximityToNode.OutOfTolerance;
            List<IIndexable> lst = GetNeighboursNODE(point, m_distanceTolerance, indexer);
            return GetNearestPointNODE(point, ref prx, m_distanceTolerance2, lst);
        }

        private XPoint GetNearestPointNODE (XPoint point, List<IIndexable> coll, out SnapperEx.ProximityToNode prx)
        {
            prx = ProximityToNode.OutOfTolerance;
            return GetNearestPointNODE(point, ref prx, m_distanceTolerance2, coll);
        }

        private List<IIndexable> GetNeighboursNODE (XPoint point, double dist, QuadTreeIndexerEx indexer)
        {
            XBox xxx = new XBox(point);
            xxx.Inflate(dist);

            return indexer.Overlapping(xxx);
        }

        private XPoint GetNearestPointNODE (XPoint pnt, ref ProximityToNode prx, double tol2, List<IIndexable> arr)
        {
            XPoint pntretnearest = null;
            // The starting minimum exceeds the tolerance, so the first point inside the tolerance
            // is always taken.
            double mindist = 10 * tol2;
            for (int i = 0; i < arr.Count; ++i)
            {
                double dist2 = pnt.Distance2((XPoint)arr[i]);
                if (dist2 <= tol2)
                {
                    if (dist2 <= mindist)
                    {
                        // An exact match returns at once. Otherwise, on ties the last point
                        // examined wins, because the test is "<=".
                        if (dist2 == 0)
                        {
                            prx = ProximityToNode.Exact;
                            return (XPoint)arr[i];
                        }
                        else
                        {
                            pntretnearest = (XPoint)arr[i];
                            mindist = dist2;
                            prx = ProximityToNode.InTolerance;
                        }
                    }
                }
            }
            return pntretnearest;
        }
        // ::--Se busca en los segmentos de la capa master el punto más cercano al punto pasado a la función
        // ::--y se cuentan los segmentos que están cerca de él
        internal XPoint FindClosestSegmentPoint (XPoint point, out SnapperEx.ProximityToNode prx, out int howmany)
        {
            howmany = 0;
            XPoint nearest = null;
            prx = ProximityToNode.OutOfTolerance;
            XBox xxx = new XBox(point);
            xxx.Inflate(m_distanceTolerance);
            // Candidates are counted within 2 × tolerance², a wider band than the one used for
            // nearest selection. howmany can therefore be positive while the method returns null.
            double mindist = m_distanceTolerance2 + m_distanceTolerance2;
            List<IIndexable> arr = m_masterSegmentsIndexer.Overlapping(xxx);
            for (int i = 0; i < arr.Count; ++i)
            {
                GSegment gseg = arr[i] as GSegment;
                XPoint closest_point = gseg.ClosestPoint(point);
                closest_point.RoundInternal();
                double dist2 = closest_point.Distance2(point);
                if (dist2 < 2 * m_distanceTolerance2)
                {
                    ++howmany;
                }
                if (dist2 <= m_distanceTolerance2 && dist2 <= mindist)
                {
                    if (dist2 == 0)
                    {
                        prx = ProximityToNode.Exact;
                        return closest_point;
                    }
                    else
                    {
                        nearest = closest_point;
                        mindist = dist2;
                        prx = ProximityToNode.InTolerance;
                    }
                }
            }
            return nearest;
        }
        #endregion GetNeighboursNODEUtils
        #region Forzado a Nodo

        //:::::::FUNCION QUE SNAPEA/FUERZA PARA NODOS::::::::
        /// <summary>
        /// The master layer SnapNodes have already been infused into the Slapper. The objects passed to this function will be force snaped to
        /// the nodes of the master layer.
        /// </summary>
        /// <param name="snapGeom"></param>
        public void SnapToNodes (IGeometry snapGeom)
        {
            SnapToNodes(snapGeom, true);
        }
        /// <summary>
        /// The master layer SnapNodes have already been infused into the Slapper. The objects passed to this function will be force snaped to
        /// the nodes of the master layer.
        /// </summary>
        /// <param name="snapGeom"></param>
        /// <param name="allowLoopsWhenSnapping"></param>
        public void SnapToNodes (IGeometry snapGeom, bool allowLoopsWhenSnapping)
        {
            if (m_masterNodesIndexer == null)
            {
                return;
            }
            GeometryCollection gc = new GeometryCollection();
            gc.Add(snapGeom);
            SnapToNodes(gc, allowLoopsWhenSnapping);
        }
        /// <summary>
        /// allowLoopsWhenSnapping habilitada por defecto.
        /// </summary>
        /// <param name="snapGeoms"></param>
        public void SnapToNodes (GeometryCollection snapGeoms)
        {
            SnapToNodes(snapGeoms, true);
        }
        /// <summary>
        /// The master layer SnapNodes have already been infused into the Slapper. The objects passed to this function will be force snaped to
        /// the nodes of the master layer.
        /// </summary>
        /// <param name="snapGeoms"></param>
        /// <param name="allowLoopsWhenSnapping"></param>
        public void SnapToNodes (GeometryCollection snapGeoms, bool allowLoopsWhenSnapping)
        {
            if (m_masterNodesIndexer == null)
            {
                return;
            }
            m_allowLoopsWhenSnapping = allowLoopsWhenSnapping;
            if (!allowLoopsWhenSnapping && !m_isLoopsChecked)
            {
                // Loop segments are gathered from the geometries to be snapped, unless
                // SetSnapNodes already did so.
                this.GetSnapLoopsNODE(snapGeoms);
            }
            GLineCollection glc = new GLineCollection();
            for (int h = 0; h < snapGeoms.Count; ++h)
            {
                IGeometry ig = snapGeoms[h];
                // Bucle que recorre todas las geometrías a forzar
                if (ig is GLine)
                {
                    SnapToNode(null, 0, (GLine)ig);
                }
                else if (ig is GArea)
                {
                    GArea ga = ig as GArea;
                    // Se rondea ya que muchas veces se almacenaban puntos muy cerrados de una misma geometria al ser tan próximos los nodos
                    double minDistance = 0.001;
                    // Rounding happens before snapping and again after, so near-duplicate vertices
                    // created by snapping are also merged.
                    RoundGArea(minDistance, ga);
                    for (int j = 0; j < ga.Count; ++j)
                    {
                        SnapToNode(ga, j, (GLine)ga[j]);
                    }
                    RoundGArea(minDistance, ga);
                }
            }
        }
        /// <summary>
        /// Cuenta los puntos de bucle de todos los anillos del área.
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>
        private int CountTotalVertices (GArea area)
        {
            int numloop = 0;
            foreach (GRing gr in area)
            {
                numloop += gr.LoopPoints().Count;
            }
            return numloop;
        }
        /// <summary>
        /// Esta función coloca los índices sobre esa geometría de todos aquellos nodos que pueden forzar (son los que hemos puesto anteriormente "SetSnapNodes")
        /// </summary>
        /// <param name="area"></param>
        /// <param name="idxGLines"></param>
        /// <param name="gl"></param>
        private void SnapToNode (GArea area, int idxGLines, GLine gl)
        {
            // Order matters: intersection nodes are inserted first, then vertices move to nodes,
            // then master and snap nodes are inserted along the segments.
            SnapTrailToNode(area, idxGLines, gl);
            SnapArcToNode(area, idxGLines, gl);
            SnapCenterToNode(area, idxGLines, gl);
            // Dropping duplicates last removes zero-length edges left when a vertex moved onto an
            // inserted node.
            gl.SetShape(gl.DropDuplicatePoints(0.001));
        }
        private static void RoundGArea (double minDistance, GArea area)
        {
            foreach (GLine gl in area)
            {
                gl.RoundInternal();
                gl.SetShape(gl.DropDuplicatePoints(minDistance));

                gl.DropDuplicateSegment(gl);
            }
        }

        /// <summary>
        /// Looks for the points of intersection of the master layer and anillos because if the polygon is inside one of these anillos and is
        /// counter flipped, then it will result in a loss of part of the gemoetry of arcs
        /// </summary>
        /// <param name="ga"></param>
        private void SetSnapLoopsNODE (GArea ga)
        {
            if (ga == null)
            {
                return;
            }
            List<GSegment> areaContSegs = GetContourSegmentsFromArea(ga);
            for (int i = 0; i < areaContSegs.Count; ++i)
            {
                if (!m_snapLoopsIndexerNumSnapGeom_a.ContainsKey(areaContSegs[i]))
                {
                    m_snapLoopsIndexerNumSnapGeom_a.Add(areaContSegs[i], m_numSnapGeom);
                }
            }

        }
        private void GetSnapLoopsNODE (GeometryCollection gcc)
        {
            foreach (IGeometry ig in gcc)
            {
                SetSnapLoopsNODE(ig as GArea);
            }
        }
        /// <summary>
        /// Gets all the vertices of the area and returns a list of segmetns that are the anillos of this area.
        /// </summary>
        /// <param name="g"></param>
        /// <returns></returns>
        private List<GSegment> GetContourSegmentsFromArea (GArea g)
        {
            if (g == null)
            {
                return new List<GSegment>();
            }
            List<GSegment> contsegs = new List<GSegment>();
            QuadTreeIndexer indexersegments = GetQuadTreeIndexerFromGArea(g);
            for (int i = 0; i < g.Count; ++i)
            {
                GRing gr = g[i];
                QuadTreeIndexer indexernodes = GetQuadTreeIndexerFromGRing(gr);
                for (int j = 0; j < gr.Count - 1; ++j)
                {
                    XBox xb = new XBox(gr[j], 2 * m_distanceTolerance);
                    if (m_limitBox.Contains(gr[j]))
                    {
                        GeometryCollection gcc1 = new GeometryCollection();
                        indexersegments.Overlapping(xb, ref gcc1);
                        for (int k = 0; k < gcc1.Count; ++k)
                        {
                            GLine tmpgl = (GLine)gcc1[k];
                            GSegment tmpseg = new GSegment(tmpgl[0], tmpgl[1]);
                            XPoint pseg = tmpseg.ClosestPoint(gr[j]).Clone(); pseg.RoundInternal();
                            double dist2 = pseg.Distance2(gr[j]);
                            // Vertices already on the segment (distance zero) form no new contact
                            // and are ignored.
                            if (dist2 != 0 && dist2 <= m_distanceTolerance2)
                            {
                                if (SelfIntersects((GLine)gr, j, pseg))
                                {
                                    // A projection landing on the vertex's own neighbour is
                                    // recorded as a loop only when master vertices may not snap to
                                    // each other.
                                    if (!m_masterVertexCanSnapToOtherMasterVertex)
                                    {
                                        SetAreaContourSegs(contsegs, gr[j], pseg);
                                    }
                                }
                                else if (FormsNewRing(g, i, j, tmpseg))
                                {
                                    SetAreaContourSegs(contsegs, gr[j], pseg);
                                }
                            }
                        }
                        gcc1 = new GeometryCollection();
                        indexernodes.Overlapping(xb, ref gcc1);
                        for (int k = 0; k < gcc1.Count; ++k)
                        {
                            XPoint residx = (XPoint)gcc1[k];
                            if (!residx.Equals(gr[j]))
                            {
                                double dist2 = gr[j].Distance2(residx);
                                if (dist2 <= m_distanceTolerance2)
                                {
                                    if (!m_masterVertexCanSnapToOtherMasterVertex || !SelfIntersects((GLine)gr, j, residx))
                                    {
                                        SetAreaContourSegs(contsegs, gr[j], residx);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return contsegs;
        }
        private void SetAreaContourSegs (List<GSegment> cs, XPoint p1, XPoint p2)
        {
            GSegment gs = new GSegment(p1, p2);
            if (!cs.Contains(gs))
            {
                cs.Add(gs);
            }
        }
        /// <summary>
        /// Hace una copia del área, le inserta el vértice pasado y comprueba si el área se ha construido
        /// en otro anillo para saber donde debe insertar el vértice.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="idx"></param>
        /// <param name="j"></param>
        /// <param name="gl"></param>
        /// <returns></returns>
        private bool FormsNewRing (GArea g, int idx, int j, GSegment gl)
        {
            GArea gcc = (GArea)g.Clone();
            int num = CountTotalVertices(gcc);
            XPoint p1 = new XPoint(gcc[idx][j]);
            // The loop runs backwards so that inserting at i + 1 does not shift segments still to
            // be checked.
            for (int i = gcc[idx].Count - 2; i >= 0; --i)
            {
                GSegment gs = new GSegment(gcc[idx][i], gcc[idx][i + 1]);
                if (gs.Equals(gl))
                {
                    gcc[idx].Insert(i + 1, p1);
                }
            }
            // The point is inserted into a clone. If the copy gains loop points, the real area
            // would gain a loop too.
            if (CountTotalVertices(gcc) > num)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Hace una copia del área, le inserta el nodo pasado y comprueba si el área se ha construido
        /// en otro anillo para saber si debe ser añadido o no.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="idx"></param>
        /// <param name="j"></param>
        /// <param name="p1"></param>
        /// <returns></returns>
        private bool FormsNewRing (GArea g, int idx, int j, XPoint p1)
        {
            if (g[idx][j].Equals(p1))
            {
                return false;
            }
            if (SelfIntersects((GLine)g[idx], j, p1))
            {
                return false;
            }
            GArea gcc = (GArea)g.Clone();
            int num = CountTotalVertices(gcc);
            GRing greg = gcc[idx];
            MoveVertex((GLine)greg, ref j, p1);
            if (CountTotalVertices(gcc) > num) 
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Devuelve el quadtree indexer de segmentos del área que se ha pasado.
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>
        private QuadTreeIndexer GetQuadTreeIndexerFromGArea (GArea area)
        {
            int num = 0;
            XBox box = area.Box;
            box.Inflate(m_distanceTolerance * 20);
            QuadTreeIndexer qt = new QuadTreeIndexer(box, area[0].Count + 10);
            int j;
            foreach (GRing gr in area)
            {
                for (j = 0; j < gr.Count - 1; ++j)
                {
                    XPoint[] sps = new XPoint[2];
                    sps[0] = gr[j];
                    sps[1] = gr[j + 1];
                    GLine gl = new GLine(sps);
                    qt.Insert(gl, num++);
                }

            }
            return qt;
        }
        /// <summary>
        /// Devuelve el quadtree de nodos del anillo que se ha pasado.
        /// </summary>
        /// <param name="ring"></param>
        /// <returns></returns>
        private QuadTreeIndexer GetQuadTreeIndexerFromGRing (GRing ring)
        {

            XBox box = ring.Box;
            box.Inflate(m_distanceTolerance * 20);
            QuadTreeIndexer qt = new QuadTreeIndexer(box, ring.Count + 10);
            for (int i = 0; i < ring.Count - 1; ++i)
            {
                qt.Insert(new GPoint(ring[i]), i);
            }
            return qt;
        }

        /// <summary>
        /// Sirve para quitar los vértices más "ineficaces" de una línea que están unidos (este seria el caso más extremo; dos vertices que están unidos: A--B, y luego B--C por debajo de la tolerancia, por lo que se elimina el vértice B , estando A y C directamente unidos).
        /// </summary>
        /// <param name="glc"></param>
        public void CleanGLines (GLineCollection glc)
        {
            foreach (GLine gl in glc)
            {
                CleanGLine(gl);
            }
        }
        /// <summary>
        /// Sirve para quitar los vértices más "ineficaces" de una línea que están unidos (este seria el caso más extremo; dos vertices que están unidos: A--B, y luego B--C por debajo de la tolerancia, por lo que se elimina el vértice B , estando A y C directamente unidos).
        /// Sólo trata los valores absolutamente iguales, por lo que el redondeo es importante.
        /// </summary>
        /// <param name="gl"></param>
        public void CleanGLine (GLine gl)
        {
            int overt = gl.Count;
            if (overt < 4)
            {
                return;
            }  
            int tests = overt - 1;

            // Walking from the end means a removal never shifts the indices still to be tested.
            // Endpoints are never tested.
            while (--tests > 0)
            {
                double par_x = gl[tests - 1].X - gl[tests].X;
                double par_y = gl[tests - 1].Y - gl[tests].Y;
                double pit_x = gl[tests + 1].X - gl[tests].X;
                double pit_y = gl[tests + 1].Y - gl[tests].Y;
                double viec = par_x * pit_y - pit_x * par_y;
                // Only exact collinearity counts, so coordinates must be rounded first. A dot
                // product of zero or more means a spike or a zero-length edge at the vertex, and
                // the vertex is removed.
                if (viec == 0)
                {
                    double prod = par_x * pit_x + par_y * pit_y;
                    if (prod >= 0)
                    {
                        gl.RemoveAt(tests);
                    }
                }
            }
            if (gl.Count < overt)
            {
                // Removing one vertex can make its neighbours collinear, so the pass repeats until
                // nothing changes.
                CleanGLine(gl);
            }
        }
        private XPoint GetClosestNode (XPoint point, List<IIndexable> coll, double dist2)
        {
            // The parameter arrives as a plain distance and is squared here, because Distance2
            // returns squared lengths. For example, a tolerance of 1.5 becomes 2.25.
            dist2 *= dist2;
            // When nothing in the list lies within the tolerance, the point itself comes back.
            // Callers then see nxp equal to gl[i] and leave the vertex where it is.
            XPoint retclos = point;
            foreach (XPoint closest_point in coll)
            {
                double dist = point.Distance2(closest_point);
                // The test uses "<=" and dist2 shrinks on each hit, so among points at the same
                // distance the last one in the list wins.
                if (dist <= dist2)
                {
                    dist2 = dist;
                    retclos = closest_point;
                }
            }
            return retclos;
        }
        /// <summary>
        /// Esta función une los nodos con la geometría, esta función utiliza el indexador de nodos de la capa master para acceder al índice, obtiene esos nodos
        /// utilizando esas coordenadas y selecciona el más cercano al vértice; si no hay ninguno utiliza los nodos de la capa snap.
        /// Si el vértice no coincide con ese nodo, se desplaza el vértice hasta él.
        /// </summary>
        /// <param name="gl"></param>
        /// <param name="belongingArea"></param>
        /// <param name="indexOfGline"></param>
        private void SnapArcToNode(GArea belongingArea, int indexOfGline, GLine gl)
        {
            for (int i = 0; i < gl.Count; ++i)
            {
                XPoint xpoint = gl[i];
                if (this.m_indexedMasterNodes_a.Contains(xpoint))
                {
                    continue;

                }
                if (this.m_limitBox.Contains(xpoint))
                {
                    bool isloop = this.SelfIntersects(gl, i);
                    if (!isloop || this.m_masterVertexCanSnapToOtherMasterVertex)
                    {
                        XBox boxxpoint = new XBox(xpoint);
                        boxxpoint.Inflate(m_distanceTolerance);

                        List<IIndexable> geom = this.m_masterNodesIndexer.Overlapping(boxxpoint);

                        if (geom.Count == 0)
                        {
                            if (!isloop)
                            {
                                geom = m_snapNodesIndexer.Overlapping(boxxpoint);
                            }
                        }
                        XPoint nxp = null;
                        // A pairing recorded by SetSnapNode for a vertex that reached several
                        // master segments takes precedence over the nearest-node search.
                        nxp = (XPoint)this.m_snapLoopsIndexerNumSnapNode_a[xpoint];
                        if (nxp == null)
                        {
                            nxp = GetClosestNode(xpoint, geom, m_distanceTolerance);
                        }
                        // the segment generated this way is the key to the hashtable to exactly
                        // find where this segment was used ...
                        GSegment gs = new GSegment(gl[i], nxp);
                        // The segment is built before this test. When the vertex already sits on
                        // the node, it is zero-length and unused.
                        if (!gl[i].Equals(nxp))
                        {

                            // A vertex whose segment to the node is already an indexed master
                            // segment is not moved.
                            if (!m_indexedSegments_a.Contains(gs))
                            {
                                if (!m_allowLoopsWhenSnapping && belongingArea != null)
                                {
                                    // The first operand is always false here because of the
                                    // enclosing test. The move therefore happens only when the
                                    // segment was not recorded as a loop segment and FormsNewRing
                                    // reports no extra loop points.
                                    if (gl[i].Equals(nxp) || !m_snapLoopsIndexerNumSnapGeom_a.ContainsKey(gs) && !this.FormsNewRing(belongingArea, indexOfGline, i, nxp))
                                    {
                                        this.MoveVertex(gl, ref i, nxp);
                                    }
                                }
                                else
                                {
                                    this.MoveVertex(gl, ref i, nxp);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Indica si el segmento que empieza en el vértice indicado es un segmento indexado de la capa master.
        /// </summary>
        /// <param name="gl"></param>
        /// <param name="j"></param>
        /// <returns></returns>
        private bool SelfIntersects (GLine gl, int j)
        {
            if (gl.Count < 3)
            {
                return false;
            }
            GSegment gs;
            if (j < gl.Count - 1)
            {
                gs = new GSegment(gl[j], gl[j + 1]);
            }
            else
            {
                // At the last vertex of a closed line the wrap goes to gl[1], not gl[0], because
                // the first and last points are the same vertex.
                gs = new GSegment(gl[j], gl[1]);
            }
            bool isIndexed = false;
            if (m_indexedSegments_a.Contains(gs))
            {
                isIndexed = true;
            }
            return isIndexed;
        }
        private void MoveVertex (GLine gl, ref int j, XPoint place)
        {
            // Moving the vertex onto its own neighbour would create a zero-length edge, so the
            // vertex is removed instead.
            if (SelfIntersects(gl, j, place))
            {
                this.RemoveVertex(gl, ref j);
            }
            else
            {
                gl[j].X = place.X;
                gl[j].Y = place.Y;
                // The first and last points of a closed line are one vertex. Moving one without
                // the other would open the ring.
                if (j == 0 && gl is GRing)
                {
                    if (gl.Count > 0)
                    {
                        gl[gl.Count - 1].X = place.X;
                        gl[gl.Count - 1].Y = place.Y;
                    }
                }
                if (gl is GRing)
                {
                    if (j == gl.Count - 1)
                    {
                        if (gl.Count > 0)
                        {
                            gl[0].X = place.X;
                            gl[0].Y = place.Y;
                        }
                    }
                }

            }
        }

        private bool SelfIntersects (GLine gl, int j, XPoint place)
        {
            if (gl.Count < 3)
            {
                return false;
            }
            // For the first vertex, the previous vertex is gl[Count - 2], because gl[Count - 1]
            // repeats gl[0] in a closed line.
            int his = j - 1;
            if (his < 0)
            {
                his = gl.Count - 2;
            }   
            if (place.Equals(gl[his]))
            {
                return true;
            }
            int next = j + 1;
            if (next > gl.Count - 1)
            {
                next = 1;
            }
                
            if (place.Equals(gl[next]))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Elimina el vértice que indica el índice pasado.
        /// </summary>
        /// <param name="gl"></param>
        /// <param name="j"></param>
        private void RemoveVertex (GLine gl, ref int j)
        {
            // Removing the shared start/end vertex of a ring means dropping both copies and
            // re-closing on the new first point. For example, A B C D A becomes B C D B.
            if (j == 0 || j == gl.Count - 1)
            {
                gl.RemoveAt(gl.Count - 1);
                gl.RemoveAt(0);
                gl.Add(gl[0]);
                if (j != 0)
                {
                    // Moves the caller's loop index to the new last position. In the else branch,
                    // --j makes the caller's ++i revisit the vertex that slid into this slot.
                    j = gl.Count - 1;
                }
            }
            else
            {
                gl.RemoveAt(j);
                --j;
            }
        }

        /// <summary>
        /// When a cut is done for example, as we are using the same classes in the delete proecss, any part that is put into the cookie
        /// geometry is going into the same row as was previously the original line, so in fact what we do here is to make that line
        /// exist also between the adgacent polygons. whatever they are!
        /// </summary>
        /// <param name="gl"></param>
        private void SnapCenterToNode(GArea belongingArea, int indexOfGline, GLine gl)
        {
            // Segments are walked from the end backwards. Points inserted after index i therefore
            // never shift the indices of segments still to be visited.
            XPoint previous = gl[gl.Count - 1];
            for (int i = gl.Count - 2; i >= 0; --i)
            {
                XPoint nxt = gl[i];
                GSegment gs = new GSegment(nxt, previous);
                if (m_limitBox.Overlaps(gs.XBox))
                {
                    XPointCollection xpc = GetIntersectionNODE(belongingArea, indexOfGline, gl, gs);
                    InsertNodesNODE(belongingArea, gl, i, xpc);
                }
                previous = nxt;
            }
        }
        private void InsertNodesNODE(GArea belongingArea, GLine gl, int idxOfSeg, XPointCollection xpc)
        {
            if (xpc.Count == 0)
            {
                return;
            }
            if (m_allowLoopsWhenSnapping || belongingArea == null || belongingArea.HasLoops())
            {
                // All points are inserted at the same index. Each insert pushes the earlier ones
                // toward the end of the segment, so the final order is the reverse of xpc.
                int index = idxOfSeg + 1;
                foreach (XPoint pr in xpc)
                {
                    gl.Insert(index, pr);
                }
            }
            else
            {
                GSegment gs = new GSegment(gl[idxOfSeg], gl[idxOfSeg + 1]);
                this.FilterLoop(belongingArea, gs, xpc);
                int num = this.CountTotalVertices(belongingArea);
                int index = idxOfSeg + 1;
                foreach (XPoint pr in xpc)
                {
                    gl.Insert(index, pr);
                    // Any insert that raises the area's loop-point count is undone, so snapping
                    // never adds loops here. The result of FilterLoop is not used; xpc is inserted
                    // unfiltered.
                    if (this.CountTotalVertices(belongingArea) > num)
                    {
                        gl.RemoveAt(index);
                    }
                }
            }
        }
        private void SnapTrailToNode(GArea belongingArea, int idxGLines, GLine gl)
        {
            XPoint previous = gl[gl.Count - 1];
            for (int i = gl.Count - 2; i >= 0; --i)
            {
                XPoint nxt = gl[i];
                GSegment gs = new GSegment(nxt, previous);
                XPointCollection xpc =GetIntersectionNODE(gs);
                InsertNodesNODE(belongingArea, gl, i, xpc);
                previous = nxt;
            }
        }

        /// <summary>
        /// Busca los nodos de intersección del índice que caen sobre el gseg dado y los acumula en un xpointcollection
        /// </summary>
        /// <param name="segment"></param>
        /// <returns></returns>
        private XPointCollection GetIntersectionNODE(GSegment segment)
        {
            XPointCollection xpc = new XPointCollection();
            // Segments that are themselves master segments never receive intersection nodes.
            if (this.m_indexedSegments_a.Contains(segment))
            {
                return xpc;
            }

            SortedDictionary<double, XPoint> sd = new SortedDictionary<double, XPoint>();

            XBox xxx = segment.XBox;
            // The box is grown by the tolerance plus one unit, so nodes just beyond the tolerance
            // around the segment are still fetched.
            xxx.Inflate(m_distanceTolerance + 1);

            List<IIndexable> arr = m_intersectionsIndexer.Overlapping(xxx);
            foreach (XPoint point in arr)
            {
                XPoint closest_point = segment.ClosestPoint(point);
                // Nodes whose projection lands on an endpoint would duplicate an existing vertex,
                // so they are skipped.
                if (closest_point.Equals(segment.P0) || closest_point.Equals(segment.P1))
                {
                    continue;
                }
                XPoint closest_pointrr = closest_point.Clone(); closest_pointrr.RoundInternal();
                // Only nodes that lie exactly on the segment once rounded are kept, not nodes that
                // are merely near it.
                if (closest_pointrr.Equals(point))
                {
                    // The key is the squared distance to P1, so the nodes come out ordered from
                    // the P1 end. Together with the reversing insert, this gives P0-to-P1 order
                    // along the line. Two nodes at the same distance keep only the first.
                    double dist2 = point.Distance2(segment.P1);
                    if (!sd.ContainsKey(dist2))
                    {
                        sd.Add(dist2, point);
                    }
                }
            }
            foreach (XPoint pr in sd.Values)
            {
                int num = xpc.Add(pr.Clone());
            }
            return xpc;
        }

        /// <summary>
        /// Busca los nodos de las capas master y snap que están dentro de la tolerancia del segmento dado y los devuelve
        /// ordenados por su distancia al extremo final del segmento
        /// </summary>
        /// <param name="belongingArea"></param>
        /// <param name="indexOfGline"></param>
        /// <param name="currentGline"></param>
        /// <param name="currentSegment"></param>
        /// <returns></returns>
        private XPointCollection GetIntersectionNODE(GArea belongingArea, int indexOfGline, GLine currentGline, GSegment currentSegment)
        {
            bool isIndexedSegment = false;
            if (m_indexedSegments_a.Contains(currentSegment))
            {
                isIndexedSegment = true;
            }
            XPointCollection xpc = new XPointCollection();
            SortedDictionary<double, XPoint> sd = new SortedDictionary<double, XPoint>();

            XBox xxx = currentSegment.XBox;
            xxx.Inflate(m_distanceTolerance + 1);

            List<IIndexable> arr = m_masterNodesIndexer.Overlapping(xxx);
            List<IIndexable> arrSnap = m_snapNodesIndexer.Overlapping(xxx);
            // The result of this query is discarded, so intersection nodes do not take part here.
            m_intersectionsIndexer.Overlapping(xxx);
            foreach (XPoint point in arrSnap)
            {
                arr.Add(point);
            }
            foreach (XPoint point in arr)
            {
                XPoint closest_point = currentSegment.ClosestPoint(point);
                if (closest_point.Equals(currentSegment.P0) || closest_point.Equals(currentSegment.P1))
                {
                    continue;
                }
                closest_point.RoundInternal();
                // On a master segment, only nodes lying exactly on it are accepted, unless master
                // vertices may snap to each other. In that case nodes within 1 unit are allowed.
                if (isIndexedSegment && !m_masterVertexCanSnapToOtherMasterVertex && !closest_point.Equals(point))
                {
                    continue;
                }
                if (isIndexedSegment && m_masterVertexCanSnapToOtherMasterVertex && closest_point.Distance(point) > 1)
                {
                    continue;
                }
                XBox pointBox = new XBox(point);
                pointBox.Inflate(m_distanceTolerance);
                if (pointBox.Contains(closest_point))
                {
                    if (point.Distance2(closest_point) <= m_distanceTolerance2)
                    {
                        double dist2 = point.Distance2(currentSegment.P1);
                        if (!sd.ContainsKey(dist2))
                        {
                            sd.Add(dist2, point);
                        }
                    }
                }
            }
            foreach (XPoint pr in sd.Values)
            {
                int num = xpc.Add(pr.Clone());
            }
            return xpc;
        }

        /// <summary>
        /// Devuelve los puntos que se pueden insertar en el segmento sin formar un bucle registrado
        /// </summary>
        /// <param name="belongingArea"></param>
        /// <param name="currentSegment"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        private XPointCollection FilterLoop(GArea belongingArea, GSegment currentSegment, XPointCollection points)
        {
            double dt = 10e-6;
            // we are dealing with just a simple gline =. no loops are allowed!!
            if (m_allowLoopsWhenSnapping || belongingArea == null)
            {
                return points;
            }
            XPointCollection newpoints = new XPointCollection();
            for (int i = 0; i < points.Count; ++i)
            {
                if (!currentSegment.P0.Equals(points[i]))
                {
                    if (!currentSegment.P1.Equals(points[i]))
                    {
                        XPoint pnt = currentSegment.ClosestPoint(points[i]);
                        // this is arranged so that we do not connect points that are too closet together
                        double dist = pnt.Distance2(points[i]);
                        // A point already on the segment (squared offset below 1e-5) joins no new
                        // edge, so it is always kept.
                        if (dist < dt)
                        {
                            newpoints.Add(points[i]);
                            continue;
                        }

                        GSegment gseg = new GSegment(pnt, points[i]);
                        if (!this.m_snapLoopsIndexerNumSnapGeom_a.ContainsKey(gseg))
                        {
                            int num = newpoints.Add(points[i]);
                        }
                    }
                }
            }
            return newpoints;
        }


        #endregion Forzado a Nodo

        /// <summary>
        /// Elimina los solapes entre las áreas de la colección (recortándolas opcionalmente por el contorno dado).
        /// Con tolerancia cero, cada área pierde lo que solapa con las anteriores; con tolerancia, sólo se eliminan
        /// los solapes poligonales más estrechos que dicha tolerancia.
        /// </summary>
        /// <param name="gac"></param>
        /// <param name="gaContour"></param>
        /// <param name="overlapTolerance"></param>
        /// <param name="roundCoordinates"></param>
        public static void CleanOverlapsBetweenGAreas (GAreaCollection gac, GArea gaContour, double overlapTolerance, bool roundCoordinates)
        {
            if (gac == null || gac.Count < 1)
            {
                return;
            }
            SqlGeometry contour = null;
            if (gaContour != null)
            {
                contour = PolyBoolOp.GAreaToSqlGeometry(gaContour);
            }
            SqlGeometry union = null;
            List<SqlGeometry> cleaned = new List<SqlGeometry>();
            for (int i = 0; i < gac.Count; ++i)
            {
                SqlGeometry geom = PolyBoolOp.GAreaToSqlGeometry(gac[i]);
                if (contour != null)
                {
                    geom = geom.STIntersection(contour);
                }
                if (i == 0)
                {
                    cleaned.Add(geom);
                    // A zero buffer normalises the first polygon before it becomes the running
                    // union.
                    union = cleaned[0].STBuffer(0.0);
                }
                else if (overlapTolerance == 0.0)
                {
                    // With zero tolerance, earlier areas win: each later area loses everything it
                    // shares with the union of those before it.
                    SqlGeometry diff = geom.STDifference(union);
                    cleaned.Add(diff);
                    union = union.STUnion(diff);
                }
                else
                {
                    List<SqlGeometry> slivers = new List<SqlGeometry>();
                    SqlGeometry overlap = geom.STIntersection(union);
                    for (int j = 0; (j < overlap.STNumGeometries()).IsTrue; ++j)
                    {
                        SqlGeometry part = overlap.STGeometryN(j + 1);
                        string type = part.STGeometryType().ToString();
                        bool isNotPolygon = type != EmbeddedResources.dp(11692);
                        // Only polygonal overlap parts that vanish when shrunk by half the
                        // tolerance are removed. Wider overlaps stay shared between both areas.
                        if (!isNotPolygon && !IsWiderThanTolerance(part, overlapTolerance))
                        {
                            slivers.Add(part);
                        }
                    }
                    for (int k = 0; k < slivers.Count; ++k)
                    {
                        geom = geom.STDifference(slivers[k]);
                    }
                    cleaned.Add(geom);
                    union = union.STUnion(geom);
                }
            }
            for (int i = 0; i < cleaned.Count; ++i)
            {
                GAreaCollection result = PolyBoolOp.SqlGeometryToGAreaCollection(cleaned[i], roundCoordinates);
                // The original area is replaced only when the cleaned result converts back to
                // exactly one area. Empty or multi-part results leave gac[i] unchanged.
                if (result.Count == 1)
                {
                    gac[i] = result[0];
                }
            }
        }
        /// <summary>
        /// Indica si la geometría sigue teniendo superficie después de reducirla la mitad de la tolerancia.
        /// </summary>
        /// <param name="geom"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        private static bool IsWiderThanTolerance (SqlGeometry geom, double tolerance)
        {
            // A negative buffer of half the tolerance from each side removes any strip narrower
            // than the full tolerance. For example, with tolerance 0.2, a 0.15-wide sliver
            // disappears.
            SqlGeometry shrunk = geom.STBuffer(-tolerance / 2.0);
            SqlBoolean isEmpty = shrunk.STIsEmpty();
            if (!isEmpty.IsTrue)
            {
                // Some results are not flagged empty but contain no parts, so both conditions
                // count as "no surface left".
                isEmpty = isEmpty | shrunk.STNumGeometries() == 0;
            }
            if (isEmpty.IsTrue)
            {
                return false;
            }
            return true;
        }

        internal class GridCell
        {
            internal int Row;
            internal int Column;
            internal GridCell (int row, int column)
            {
                Row = row;
                Column = column;
            }
            public override bool Equals (object obj)
            {
                SnapperEx.GridCell other = obj as SnapperEx.GridCell;
                return other != null && Row == other.Row && Column == other.Column;
            }
            public override int GetHashCode ()
            {
                // Rows and columns combine with factor 101, so equal cells always hash alike.
                // Different cells can still collide, for example (0,101) and (1,0).
                return Column + 101 * Row;
            }
            public override string ToString ()
            {
                return string.Format(EmbeddedResources.dp(18904), Row, Column);
            }
        }

        public enum ProximityToNode
        {
            Exact = 0,
            InTolerance = 1,
            OutOfTolerance = 2,
        }
    }
}
