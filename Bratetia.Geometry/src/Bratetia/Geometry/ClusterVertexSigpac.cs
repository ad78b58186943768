/*
 * Snaps nearby vertices of parcela geometries, and optionally of the recintos assigned to each
 * parcela, onto shared cluster points. Both workflows follow the same order. An optional
 * manipulation contour is grown and converted to one SqlGeometry, and the input is rounded and
 * cleaned of near-duplicate points. Vertices tagged with numeric categories are then loaded into a
 * VertexClustering.ClusterDataStorage and its clusters are joined, after which the geometries are
 * snapped to the cluster points and cleaned again. The storage receives callbacks from this class:
 * one picks a cluster's point from its vertices by category priority, and the other, in the
 * recinto workflow, decides whether two clusters may merge. recintosDeParcela maps each parcela
 * index to indexes in gacRecintos; when clipping or validation splits a recinto, the largest piece
 * keeps its slot and the rest are appended to gacRecintos and to that parcela's index list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Types;
using NetTopologySuite;
namespace Bratetia.Geometry
{
    public static class ClusterVertexSigpac
    {

        /// <summary>
        /// Progress callback; the percentage arrives as a byte, either progressMin cast directly or
        /// a value from ProgresoPonderado.ObtenerProgresoReal.
        /// </summary>
        public delegate void OnClusterProgress(string progressInfo, byte progressPercentage);
        /// <summary>
        /// Converts a step's local percentage into the value reported to the callback: progressMin
        /// plus progressMax times the percentage over 100, truncated to a byte. Example: min 20,
        /// max 80 and 60 % give 20 + 48 = 68, while 100 % gives 100.
        /// </summary>
        public class ProgresoPonderado
        {
            /// <summary>
            /// Fixed offset added to every reported value; _progressMax is the factor that the
            /// local percentage scales.
            /// </summary>
            double _progressMin;
            double _progressMax;
            public ProgresoPonderado(double progressMin, double progressMax)
            {
                _progressMin = progressMin;
                _progressMax = progressMax;

            }
            public byte ObtenerProgresoReal(double porcentaje)
            {
                return (byte)(_progressMin + (_progressMax * porcentaje / 100));
            }
        }


        /// <summary>
        /// Overload for callers without a manipulation contour: it forwards a null contour, so the
        /// tolCluster passed in the contour tolerance slot has no effect.
        /// </summary>
        public static void ClusterVertexesOfParcela(GAreaCollection gacParcelas, 
                                                    double tolCluster,
                                                    double toleranceIsolatedCluster,
                                                    ToleranceUnits tolUnits, 
                                                    bool useOnlyIsolatedClusterPoints,
                                                    bool useDiskFileForTemporaryStorage,
                                                    OnClusterProgress onClusterProgress,
                                                    double progressMin,
                                                   double progressMax
)
        {
            ClusterVertexesOfParcela(gacParcelas,
                                     null,
                                     tolCluster,
                                     toleranceIsolatedCluster,
                                     tolCluster,
                                     tolUnits, 
                                     useOnlyIsolatedClusterPoints,
                                     useDiskFileForTemporaryStorage,
                                    onClusterProgress,
                                    progressMin,
                                    progressMax
                );
        }

        /// <summary>
        /// Runs the parcela-only pipeline in place on gacParcelas; progress is reported at local
        /// 10, 10, 60 and 100 percent, each mapped through ProgresoPonderado.
        /// </summary>
        public static void ClusterVertexesOfParcela(GAreaCollection gacParcelas,
                                                    GAreaCollection geomManipulationContour,
                                                    double tolCluster,
                                                    double toleranceIsolatedCluster,
                                                    double tolManipulationContour,
                                                    ToleranceUnits tolUnits, 
                                                    bool useOnlyIsolatedClusterPoints,
                                                    bool useDiskFileForTemporaryStorage,
                                                    OnClusterProgress onClusterProgress,
                                                    double progressMin,
                                                   double progressMax)
        {
            // Obtener los cluster points de todas las geometrias seleccionadas y luego
            // Modificar todas las geometrias seleccionadas basandose en los cluster points calculados.
            SqlGeometry gacsqlContornoManipulacion = null;
            // With a contour, its geometry is grown by tolManipulationContour and converted to one
            // SqlGeometry; with null, AddPointsFromParcelas receives null and
            // DropNodesOutOfSqlGeometry is skipped.
            if (geomManipulationContour != null)
            {
                var gacContornoManipulacionAccordingToTool = GetContornoManipulacionAccordingToTool(geomManipulationContour, tolManipulationContour, tolUnits);
                gacsqlContornoManipulacion = PolyBoolOp.GAreaCollectionToSqlGeometry(gacContornoManipulacionAccordingToTool);
            }

            ProgresoPonderado pp = new ProgresoPonderado(progressMin, progressMax);
            if (onClusterProgress != null)
                onClusterProgress(Res.msgPreparing, (byte)progressMin);

            // Rounding and removing near-duplicate points before clustering means a vertex enters
            // the storage once rather than as several coincident copies.
            EliminarLineasYPuntosDuplicados(gacParcelas, true);

            // ObtenerPuntoMedio is the callback that chooses each cluster's point; null is passed
            // where the recinto workflow passes a merge criterion.
            VertexClustering.ClusterDataStorage cds = new VertexClustering.ClusterDataStorage(
                                              ObtenerPuntoMedio,
                                              null, 
                                              tolCluster,
                                              toleranceIsolatedCluster, 
                                              tolUnits,
                                              false,
                                              useDiskFileForTemporaryStorage);
            if (onClusterProgress != null)
                onClusterProgress(Res.msgClusterVertexes, pp.ObtenerProgresoReal(10));

            // Category codes 1, 2 and 3 tag the added vertices; ObtenerPuntoMedio gives category 1
            // vertices precedence when computing a cluster point.
            cds.AddPointsFromParcelas(gacParcelas, gacsqlContornoManipulacion, 1, 2, 3, toleranceIsolatedCluster, tolUnits);
            if (onClusterProgress != null)
                onClusterProgress(Res.msgClusterVertexes, pp.ObtenerProgresoReal(10));

            // Clusters are joined first, so dropping nodes outside the contour and the later snap
            // both act on the joined clusters.
            cds.JoinAdjacentCluster(new List<int> { 1, -1 });
            if (gacsqlContornoManipulacion != null)
                cds.DropNodesOutOfSqlGeometry(gacsqlContornoManipulacion);
            

            if (onClusterProgress != null)
                onClusterProgress(Res.msgSnappingToVertexes, pp.ObtenerProgresoReal(60));

            // Vertices are moved onto cluster points in place; snapping can leave repeated points
            // or segments, hence the second cleanup with the same rounding.
            cds.SnapToClusterPoints(gacParcelas, null, useOnlyIsolatedClusterPoints);
            EliminarLineasYPuntosDuplicados(gacParcelas, true);

            if (onClusterProgress != null)
                onClusterProgress(Res.msgFinalize, pp.ObtenerProgresoReal(100));

            // Forzamos liberar memoria
            GC.Collect(2, GCCollectionMode.Forced);
            // Waiting after the forced generation-2 collection lets finalizers queued by it run
            // before the method returns.
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Cleans each area in place. Coordinates are first rounded, either by the area's own
        /// RoundInternal or to 4 decimals when roundCoordinates is false. Then, for each ring,
        /// points within 0.003 of each other are dropped and DropDuplicateSegment is called with
        /// the ring as its own argument.
        /// </summary>
        public static void EliminarLineasYPuntosDuplicados(GAreaCollection gac, bool roundCoordinates)
        {
            foreach (var ga in gac)
            {
                if (roundCoordinates)
                    ga.RoundInternal();
                else
                    RedondearCoordenadasAntesDeClustering(ga,4);
                
                foreach (var gr in ga)
                {
                    // eliminar puntos duplicados proximos en un mismo GRing
                    gr.DropOwnDuplicatePoints(0.003);
                    // eliminar los GRings internos duplicados
                    gr.DropDuplicateSegment(gr);
                }
            }
        }
        /// <summary>
        /// Aplica a las coordiandas X e Y el round(d, middleTolerance) antes de añadirlas a VertexClustering
        /// </summary>
        private static void RedondearCoordenadasAntesDeClustering(GArea geom, int middleTolerance)
        {
            // Points are changed in place; Math.Round without a mode rounds midpoints to even, and
            // with 4 decimals 1.23456789 becomes 1.2346.
            foreach (var ring in geom)
            {
                foreach (XPoint p in ring)
                {
                    p.X = Math.Round(p.X, middleTolerance);
                    p.Y = Math.Round(p.Y, middleTolerance);
                }
            }
        }

        /// <summary>
        /// Midpoint callback for the parcela-only storage. An empty list gives null, and a single
        /// vertex returns its own point object rather than a copy. Otherwise the result is the
        /// weighted mean of the category 1 vertices if any exist, else the weighted mean of all
        /// vertices.
        /// </summary>
        private static XPoint ObtenerPuntoMedio(List<VertexClustering.Vertex> lst)
        {
            if (lst.Count == 0)
                return null;

            if (lst.Count == 1)
                return lst[0].Point;

            // Example: vertices of categories 1, 1 and 2 give a point from the two category 1
            // vertices only, so the category 2 vertex does not shift it.
            var lstPuntosNivel1 = lst.Where(v => v.pointCategory == 1).ToList();
            if (lstPuntosNivel1.Count > 0)
                return ObtenerPuntoMedioPonderado(lstPuntosNivel1);

            return ObtenerPuntoMedioPonderado(lst);
        }

        private static XPoint ObtenerPuntoMedioMasJuntoAlCentro(List<VertexClustering.Vertex> lst)
        {
            if (TodosLosVerticesSonIguales(lst))
                return new XPoint(lst[0].Point);

            double totalX = 0;
            double totalY = 0;
            for (int i = 0; i < lst.Count; i++)
            {
                totalX += lst[i].Point.X;
                totalY += lst[i].Point.Y;
            }

            // Example: (0,0) and (2,4) give (1,2).
            return new XPoint(totalX / lst.Count, totalY / lst.Count);
        }

        /// <summary>
        /// Compares X and Y exactly against the first vertex, with no tolerance; a list of one
        /// returns true, and an empty list throws on lst[0].
        /// </summary>
        private static bool TodosLosVerticesSonIguales(List<VertexClustering.Vertex> lst)
        {
            var pFirst = lst[0].Point;
            for (int i = 1; i < lst.Count; i++)
            {
                if ((pFirst.X != lst[i].Point.X) || (pFirst.Y != lst[i].Point.Y))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Weighted mean using each vertex's weight; exactly coinciding vertices short-circuit to a
        /// copy of the first point.
        /// </summary>
        private static XPoint ObtenerPuntoMedioPonderado(List<VertexClustering.Vertex> lst)
        {
            if (TodosLosVerticesSonIguales(lst))
                return new XPoint(lst[0].Point);

            double totalX = 0;
            double totalY = 0;
            double totalPeso = 0;
            for (int i = 0; i < lst.Count; i++)
            {
                totalX += lst[i].Point.X * lst[i].weight;
                totalY += lst[i].Point.Y * lst[i].weight;
                totalPeso += lst[i].weight;
            }

            // Example: (0,0) with weight 1 and (3,0) with weight 2 give X = 6 / 3 = 2 and Y = 0.
            return new XPoint(totalX / totalPeso, totalY / totalPeso);
        }

        /// <summary>
        /// Mean of the vertices with the given category, or null when none has it, which lets
        /// ObtenerPuntoMedioRecintos fall through to the next category.
        /// </summary>
        private static XPoint ObtenerPuntoMedio(List<VertexClustering.Vertex> lst, byte pointCategory)
        {
            var lstFiltered = lst.Where(v => v.pointCategory == pointCategory).ToList();
            if (lstFiltered.Count > 0)
                return ObtenerPuntoMedioMasJuntoAlCentro(lstFiltered);
            
            return null;
        }

        /// <summary>
        /// Criterio para decidir si unir dos clusters:
        ///     - Solo se permite unirlos si alguno de los dos no tiene puntos de nivel prohibido (categoria 1)
        /// </summary>
        /// <param name="cluster1">Cluster A mezclar</param>
        /// <param name="cluster2">Cluster B mezclar</param>
        private static bool PuedenSerMezcladosCriterioParcela(VertexClustering.ClusterData cluster1, VertexClustering.ClusterData cluster2)
        {
            // Example: if cluster1 holds a category 1 vertex and cluster2 holds only categories 2
            // and 3, the second check returns true; false comes only when both hold category 1.
            var nivelProhibido1 = cluster1.vertices.Where(v => v.pointCategory == 1).ToList();

            // Si no existe nivel prohibido, siempre permitimos mezclarlo con el otro.
            if (nivelProhibido1.Count == 0)
                return true;
               

            var nivelProhibidoOrProjectedPoints2 = cluster2.vertices.Where(v => v.pointCategory == 1)
                                                               .ToList();

            if (nivelProhibidoOrProjectedPoints2.Count == 0)
                return true;


            return false;
        }

        /// <summary>
        /// Un cluster detenido solo se junta con otro cuyo segmento cercano termina en el centro del cluster detenido.
        /// Dos clusters con segmentos cercanos solo se juntan si comparten su unico segmento.
        /// </summary>
        private static bool PuedenSerMezcladosCriterioParcelaWithRecinto(VertexClustering.ClusterData cluster1, VertexClustering.ClusterData cluster2)
        {
            // A cluster counts as stopped when it has a category 1 or 2 vertex and uses peselitos
            // when it has a category 3 vertex, whose segNear comes back in seg1 or seg2.
            bool clusterStopped1 = false;
            bool usePeselitos1 = false;
            GSegment seg1;
            ObtenerClusterStopped(cluster1, ref clusterStopped1, ref usePeselitos1, out seg1);

            bool clusterStopped2 = false;
            bool usePeselitos2 = false;
            GSegment seg2;
            ObtenerClusterStopped(cluster2, ref clusterStopped2, ref usePeselitos2, out seg2);

            // Two stopped clusters merge only when their centers coincide or are very near.
            if (clusterStopped1 && clusterStopped2)
            {
                if (!cluster1.Center.EqualsOrVeryVeryNear(cluster2.Center))
                    return false;
                return true;
            }

            // A stopped cluster accepts a non-stopped one that has no category 3 vertex or no near
            // segment; otherwise one end of that segment must lie at the stopped cluster's center.
            if (clusterStopped1)
            {
                if (!usePeselitos2)
                    return true;
                if (seg2 == null)
                    return true;
                if (seg2.P0.EqualsOrVeryVeryNear(cluster1.Center) || seg2.P1.EqualsOrVeryVeryNear(cluster1.Center))
                    return true;
                return false;
            }

            // Same rule with the roles of the two clusters swapped.
            if (clusterStopped2)
            {
                if (!usePeselitos1)
                    return true;
                if (seg1 == null)
                    return true;
                if (seg1.P0.EqualsOrVeryVeryNear(cluster2.Center) || seg1.P1.EqualsOrVeryVeryNear(cluster2.Center))
                    return true;
                return false;
            }

            // Neither cluster is stopped: when both have category 3 vertices, each must yield
            // exactly one category 3 segment and the two must be Equal; with two segments on
            // either side they stay apart.
            if (usePeselitos1 && usePeselitos2)
            {
                List<GSegment> segmentos1 = cluster1.SegmentsOfCategory(3);
                List<GSegment> segmentos2 = cluster2.SegmentsOfCategory(3);
                if (segmentos1.Count == 1 && segmentos2.Count == 1 && segmentos1[0].Equals(segmentos2[0]))
                    return true;
                return false;
            }
            // Reached when neither cluster is stopped and at most one has category 3 vertices;
            // such pairs always merge.
            return true;
        }

        /// <summary>
        /// Overload without manipulation contour; the 1 passed as contour tolerance has no effect
        /// because the contour is null.
        /// </summary>
        public static void ClusterVertexesOfParcelaWithRecintos(GAreaCollection gacParcelas,
                                                                GAreaCollection gacRecintos,
                                                                List<List<int>> recintosDeParcela,
                                                                double tolCluster,
                                                                double toleranceIsolatedCluster,
                                                                ToleranceUnits tolUnits,
                                                                bool eliminarRecintosEstrechos,
                                                                bool useOnlyIsolatedClusterPoints,
                                                                bool useDiskFileForTemporaryStorage)
        {
            ClusterVertexesOfParcelaWithRecintos( gacParcelas,
                                                  gacRecintos,
                                                  recintosDeParcela,
                                                  null,
                                                  tolCluster,
                                                  toleranceIsolatedCluster,
                                                  1,
                                                  tolUnits,
                                                  eliminarRecintosEstrechos,
                                                  useOnlyIsolatedClusterPoints,
                                                  useDiskFileForTemporaryStorage);
        }

        /// <summary>
        /// Recinto workflow, modifying gacParcelas, gacRecintos and recintosDeParcela in place;
        /// recintos can be cleared, reshaped or split, and split pieces are appended to gacRecintos
        /// with their indexes added under their parcela.
        /// </summary>
        public static void ClusterVertexesOfParcelaWithRecintos(GAreaCollection gacParcelas,
                                                                GAreaCollection gacRecintos,
                                                                List<List<int>> recintosDeParcela,
                                                                GAreaCollection geomManipulationContour,
                                                                double tolCluster,
                                                                double toleranceIsolatedCluster,
                                                                double tolManipulationContour,
                                                                ToleranceUnits tolUnits,
                                                                bool eliminarRecintosEstrechos,
                                                                bool useOnlyIsolatedClusterPoints,
                                                                bool useDiskFileForTemporaryStorage)
        {
            // Obtener los cluster points de todas las geometrias seleccionadas y luego
            // Modificar todas las geometrias seleccionadas basandose en los cluster points calculados.
            SqlGeometry gacsqlContornoManipulacion = null;
            if (geomManipulationContour != null)
            {
                var gacContornoManipulacionAccordingToTool = GetContornoManipulacionAccordingToTool(geomManipulationContour, tolManipulationContour, tolUnits);
                gacsqlContornoManipulacion = PolyBoolOp.GAreaCollectionToSqlGeometry(gacContornoManipulacionAccordingToTool);
            }

            
            // hsPuntosProyectados goes only to BreakWithIntersectionSegmentAndProjectedPoints; the
            // dictionary hsPuntosProyectados1 is passed to GetClusterPoints and later to
            // SnapRecintosToClusterPoints, linking those two steps.
            var hsPuntosProyectados = new HashSet<XPoint>();
			var hsPuntosProyectados1 = new Dictionary<XPoint, XPoint>();
			// The storage uses the category-priority midpoint and the parcela-with-recinto merge
			// criterion; it is created before the early returns below, and those exits leave
			// gacParcelas, gacRecintos and recintosDeParcela untouched.
			VertexClustering.ClusterDataStorage cds = new VertexClustering.ClusterDataStorage(
                                                    ObtenerPuntoMedioRecintos,
													PuedenSerMezcladosCriterioParcelaWithRecinto,
													tolCluster,
                                                    toleranceIsolatedCluster,
                                                    tolUnits,
                                                    false,
                                                    useDiskFileForTemporaryStorage);

            // Returns silently when there are no parcelas or the first parcela has no rings; only
            // the first parcela is checked here.
            if (gacParcelas.Count == 0 || gacParcelas[0].Count == 0 )
                return;

            // Also returns when no parcela has a Box; a single parcela with a Box is enough to
            // continue.
            bool hayMbrs = false;
            foreach (var ga in gacParcelas)
            {
                if (ga.Box != null)
                {
                    hayMbrs = true;
                    break;
                }
            }
            if (!hayMbrs)
                return;

                // Throws ArgumentException when the index lists do not match the parcela and
                // recinto counts; this must run before any step indexes gacRecintos through
                // recintosDeParcela.
                ComprobarValidezArgumentosClusterParcelaWithRecintos(gacParcelas, gacRecintos, recintosDeParcela);

            // Clipping runs before breaking and clustering, so only the part of each recinto
            // inside its parcela contributes vertices.
            RecortarRecintosContraSuParcela(gacParcelas, gacRecintos, recintosDeParcela, gacsqlContornoManipulacion);
            // Works on the clipped recintos together with the parcelas, the contour, tolCluster
            // and hsPuntosProyectados, so it must follow the clipping step.
            VertexClustering.BreakWithIntersectionSegmentAndProjectedPoints(gacRecintos,
                                             gacParcelas,
                                             gacsqlContornoManipulacion,
                                             tolCluster,
                                             tolUnits,
                                             false,
                                             hsPuntosProyectados,
                                             null);

            // Cleans the recintos, optionally clears narrow ones, and loads the storage with
            // vertices from every parcela and its recintos.
            GetClusterPoints (gacParcelas,
                               gacRecintos,
                               recintosDeParcela,
                               gacsqlContornoManipulacion,
                               tolCluster,
                               tolUnits,
                               eliminarRecintosEstrechos,
                               cds,
                               hsPuntosProyectados1);

            // Joining adjacent clusters and MergeSingleSegmentClusters with codes 1 and 3 both run
            // before any snapping, so the snap targets are settled first.
            cds.JoinAdjacentCluster(new List<int> { 1, -1 });
            cds.MergeSingleSegmentClusters(1, 3);            
            
            // Recintos are snapped per parcela first; new pieces produced there are appended to
            // gacRecintos and registered before the combined pass below.
            SnapRecintosToClusterPoints(gacRecintos,
                                                         recintosDeParcela,            
                                                        cds,
                                                        hsPuntosProyectados1,
                                                        useOnlyIsolatedClusterPoints);

                // Final combined pass over parcelas and recintos: break at cluster nodes, clean,
                // validate each recinto and round.
                SnapToClusterPoints(gacParcelas,
                                    gacRecintos,
                                    recintosDeParcela,
                                    cds);
        }

        /// <summary>
        /// Para cada recinto de la parcela i se hace snap en los recintos
        /// </summary>
        internal static void SnapRecintosToClusterPoints(GAreaCollection gacRecintos, 
                                                List<List<int>> recintosDeParcela,                                               
                                                VertexClustering.ClusterDataStorage cds,
                                                Dictionary<XPoint, XPoint> puntosProyectados,
                                                bool usarSoloPuntosAislados)
        {
            for (int i = 0; i < recintosDeParcela.Count; i++)
            {
                // The per-parcela collection leaves out empty recintos.
                GAreaCollection recintosParcela_i = ObtenerGeometriasDeRecintos(recintosDeParcela, i, gacRecintos);

                // Geometries found beyond the original count after snapping are treated as new:
                // each is appended to gacRecintos and its index is added to parcela i's list.
                int nFinicial = recintosParcela_i.Count;
                cds.SnapToClusterPoints(recintosParcela_i, puntosProyectados, usarSoloPuntosAislados);
                for (int iR = nFinicial; iR < recintosParcela_i.Count; iR++)
                {
                    gacRecintos.Add(recintosParcela_i[iR]);
                    recintosDeParcela[i].Add(gacRecintos.Count - 1);                    
                }
            }
        }

        /// <summary>
        /// Builds a storage with the same callbacks and tolerance settings as
        /// ClusterVertexesOfParcelaWithRecintos, for callers that run the clustering steps
        /// themselves.
        /// </summary>
        public static VertexClustering.ClusterDataStorage GetClusterDataStorageProposedForCorrectingParcelasAndRecintos(double tolCluster,
                                                                                                                        double toleranceIsolatedCluster,
                                                                                                                        ToleranceUnits tolUnits,
                                                                                                                        bool eliminarRecintosEstrechos,
                                                                                                                        bool useOnlyIsolatedClusterPoints,
                                                                                                                        bool useDiskFileForTemporaryStorage)
        {
            VertexClustering.ClusterDataStorage cds = new VertexClustering.ClusterDataStorage(
                                                    ObtenerPuntoMedioRecintos,
                                                    PuedenSerMezcladosCriterioParcelaWithRecinto,
                                                    tolCluster,
                                                    toleranceIsolatedCluster,
                                                    tolUnits,
                                                    false,
                                                    useDiskFileForTemporaryStorage);
            return cds;
        }
        private static void SnapToClusterPoints(GAreaCollection gacParcelas,
                                                GAreaCollection gacRecintos, 
                                                List<List<int>> recintosDeParcela, 
                                                VertexClustering.ClusterDataStorage cds)
        {
            // Parcelas and recintos go into one collection so that BreakWithClusterNodes handles
            // nodes shared between both sets in a single call.
            GAreaCollection todoEnUno = new GAreaCollection(gacParcelas);
            todoEnUno.AddRange(gacRecintos);
            VertexClustering.BreakWithClusterNodes(todoEnUno, cds, 0.01, false, null);
            // Ya tenemos las parcelas modificadas
            EliminarLineasYPuntosDuplicados(gacRecintos, true);
            EliminarLineasYPuntosDuplicados(gacParcelas, true);

            for (int i = 0; i < gacParcelas.Count; i++)
            {
                // Tratamos las parcelas paso a paso, y va creando nuevas garea en la listas gacRecintos
                // gacParcelas nunca se actualiza aqui ya que es gestionada por la primera llamada a BreakWithClusterNodes, que 
                // actualiza las posiciones de los nodos de la parcela
                
                for (int j = 0; j < recintosDeParcela[i].Count; j++)
                {
                    // The bound recintosDeParcela[i].Count is reread on each pass, so pieces
                    // appended by GuardarGeometriasRecintoResultadoOperacion inside this loop are
                    // also visited, rounded and validated.
                    int indexRecinto = recintosDeParcela[i][j];
                    // Recintos cleared by earlier steps keep their slot and are skipped.
                    if (gacRecintos[indexRecinto].Count == 0)
                        continue;

                    // El pool de vertices y segmentos ya ha sido actualizado en el paso anterior
                    var geomOrigen = gacRecintos[indexRecinto];
                    // Rounding happens before validation, so the self-intersection check sees the
                    // final coordinates.
                    geomOrigen.RoundInternal();

                    // Limpiamos la geometria resultante de auto-intersecciones.
                    GAreaCollection geomClean = PolyBoolOp.ValidarGeometria(geomOrigen, true);
                    // The validated result replaces the recinto; if validation yields several
                    // pieces, the largest stays in the slot and the rest are appended.
                    GuardarGeometriasRecintoResultadoOperacion(gacRecintos, geomClean, i, indexRecinto, recintosDeParcela);
                }
            }
            // Parcelas are rounded last, after the combined break has changed their nodes.
            foreach (var ga in gacParcelas)
            {
                ga.RoundInternal();            
            }
        }

        /// <summary>
        /// Overload without manipulation contour.
        /// </summary>
        public static void GetClusterPoints( GAreaCollection gacParcelas,
                                             GAreaCollection gacRecintos,
                                             List<List<int>> recintosDeParcela,
                                             double tolCluster,
                                             ToleranceUnits tolUnits,
                                             bool eliminarRecintosEstrechos,
                                             VertexClustering.ClusterDataStorage cds,
                                             Dictionary<XPoint, XPoint> hsPuntosProyectados)
        {
            GetClusterPoints(gacParcelas,
                             gacRecintos,
                             recintosDeParcela,
                             null,
                             tolCluster,
                             tolUnits,
                             eliminarRecintosEstrechos,
                             cds,
                             hsPuntosProyectados);
        }

        /// <summary>
        /// Prepares the recintos and fills cds with the vertices of each parcela and its recintos;
        /// the storage must be built with matching callbacks, as in
        /// GetClusterDataStorageProposedForCorrectingParcelasAndRecintos.
        /// </summary>
        public static void GetClusterPoints(GAreaCollection gacParcelas,
                                            GAreaCollection gacRecintos,
                                            List<List<int>> recintosDeParcela,
                                            SqlGeometry gacsqlContornoManipulacion,
                                             double tolCluster,
                                             ToleranceUnits tolUnits,
                                             bool eliminarRecintosEstrechos,
                                             VertexClustering.ClusterDataStorage cds,
                                             Dictionary<XPoint, XPoint> hsPuntosProyectados)
        {
            // Passing false rounds recintos to 4 decimals with Math.Round instead of
            // RoundInternal, before the narrow check and before their vertices are added.
            EliminarLineasYPuntosDuplicados(gacRecintos, false);
            // The narrow check uses a tenth of the cluster tolerance: tolCluster 0.5 gives 0.05,
            // which ComprobarRecintosEstrechos halves again to 0.025.
            if (eliminarRecintosEstrechos)
                ComprobarRecintosEstrechos(gacRecintos, gacsqlContornoManipulacion, tolCluster / 10, tolUnits);


            // Needs one entry in recintosDeParcela per parcela; each parcela is added together
            // with its non-empty recintos, with category codes 1 to 4 and the shared
            // projected-points dictionary.
            for (int i = 0; i < gacParcelas.Count; i++)
            {
                // Construimos el conjunto de recintos i pertenecientes al la parcela 'i' recintosDeParcela[i]
                GAreaCollection recintosParcela_i = ObtenerGeometriasDeRecintos(recintosDeParcela, i, gacRecintos);
                cds.AddPointsFromParcelaYRecintos(gacParcelas[i],
                                               recintosParcela_i,
                                               gacsqlContornoManipulacion,
                                               1,
                                               2,
                                               3, 
                                               4,
                                               hsPuntosProyectados);
            }
        }

        /// <summary>
        /// Midpoint callback for the recinto workflow. An empty list gives null, and one vertex
        /// returns its own point. Otherwise the first of categories 1, 2 and 3 that has vertices
        /// sets the point as the plain mean of those vertices. Only when none exists is the mean of
        /// all vertices used, and weights play no part.
        /// </summary>
        private static XPoint ObtenerPuntoMedioRecintos(List<VertexClustering.Vertex> lst)
        {
            if (lst.Count == 0)
                return null;

            if (lst.Count == 1)
                return lst[0].Point;
			// Prioridad de los vertices: 1º Nodo parcela, 2º Nodo Recinto, 3º Vertice de arco recinto
			var puntoMedio = ObtenerPuntoMedio(lst, 1);
            if (puntoMedio != null)
                return puntoMedio;

            // Example: categories 2, 3 and 3 give a copy of the single category 2 point, ignoring
            // both category 3 vertices.
            puntoMedio = ObtenerPuntoMedio(lst, 2);
            if (puntoMedio != null)
                return puntoMedio;

            puntoMedio = ObtenerPuntoMedio(lst, 3);
            if (puntoMedio != null)
                return puntoMedio;

            // Reached only when no vertex has category 1, 2 or 3; the list is copied before
            // averaging.
            var lstTodos = lst.Select(v => v).ToList();
            return ObtenerPuntoMedioMasJuntoAlCentro(lstTodos);
        }

        /// <summary>
        /// Simpler merge rule: two stopped clusters never merge, and one stopped cluster always
        /// merges. Two clusters that both have category 3 vertices merge only when their near
        /// segments do not differ under !=.
        /// </summary>
        private static bool PuedenSerMezcladosCriterioParcelaSimple(VertexClustering.ClusterData cluster1, VertexClustering.ClusterData cluster2)
        {
            bool clusterStopped1=false;
            bool usePeselitos1 = false;
            GSegment seg1;
            ObtenerClusterStopped(cluster1, ref clusterStopped1, ref usePeselitos1, out seg1);

            bool clusterStopped2 = false;
            bool usePeselitos2 = false;
            GSegment seg2;
            ObtenerClusterStopped(cluster2, ref clusterStopped2, ref usePeselitos2, out seg2);
            
            if (clusterStopped1 && clusterStopped2)
                return false;

            if (clusterStopped1 || clusterStopped2)
                return true;

            if (usePeselitos1 && usePeselitos2)
            {
                if (seg1 != seg2)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only ever sets the flags to true, so callers must start them at false; the out segment
        /// is the segNear of the last category 3 vertex in iteration order, or null when there is
        /// none.
        /// </summary>
        private static void ObtenerClusterStopped(VertexClustering.ClusterData cluster1,               
                                                  ref bool clusterStopped1,
                                                  ref bool usePeselitos1,
                                                  out GSegment peselitoEncontrado)
        {
            peselitoEncontrado = null;           
            foreach (var v in cluster1.vertices)
            {
                if (v.pointCategory == 1 ||
                    v.pointCategory == 2)
                {
                    clusterStopped1 = true;
                }
            }

            foreach (var v in cluster1.vertices)
            {
                if (v.pointCategory == 1 ||
                    v.pointCategory == 2)
                {
                    clusterStopped1 = true;
                }
                else if (v.pointCategory == 3)
                {
                    usePeselitos1 = true;
                    peselitoEncontrado = v.segNear;
                }
            }
        }

        /// <summary>
        /// Collects the non-empty recintos listed for parcela index; every stored index must be
        /// valid in gacRecintos. Example: lists [[0,2],[1]], index 0 and recinto 2 empty give a
        /// collection holding recinto 0 only.
        /// </summary>
        private static GAreaCollection ObtenerGeometriasDeRecintos(List<List<int>> recintosDeParcela,int index, GAreaCollection gacRecintos)
        {
            GAreaCollection result = new GAreaCollection();
            
            for (int i = 0; i < recintosDeParcela[index].Count; i++)
            {
                
                var r = gacRecintos[recintosDeParcela[index][i]];
                if (r.Count > 0)
                {
                    var cont = result.Add(gacRecintos[recintosDeParcela[index][i]]);
                }
            }

            return result;
        }


        /// <summary>
        /// Overload without buffer: every listed recinto is considered for clipping.
        /// </summary>
        public static void RecortarRecintosContraSuParcela(GAreaCollection gacParcelas, 
                                                           GAreaCollection gacRecintos, 
                                                           List<List<int>> recintosDeParcela)
        {
            RecortarRecintosContraSuParcela(gacParcelas, gacRecintos, recintosDeParcela, null);
        }

        /// <summary>
        /// Clips each listed recinto to its parcela with SqlGeometry operations and writes the
        /// result back into gacRecintos; a non-null gacsqlBuffer limits the work to recintos that
        /// intersect it.
        /// </summary>
        public static void RecortarRecintosContraSuParcela(GAreaCollection gacParcelas,
                                                           GAreaCollection gacRecintos, 
                                                           List<List<int>> recintosDeParcela,
                                                           SqlGeometry gacsqlBuffer)
        {
            for (int i = 0; i < gacParcelas.Count; i++)
            {
                // La convertimos a SqlGeometry
                var gacsqlParcela = PolyBoolOp.IGeometryToSqlGeometry(gacParcelas[i], false);
                // The bound is reread on each pass, so pieces appended for this parcela during the
                // loop are visited as well.
                for (int j = 0; j < recintosDeParcela[i].Count; j++)
                {
                    int indexDelRecinto = recintosDeParcela[i][j];
                    if (gacRecintos[indexDelRecinto].Count == 0)
                        continue;

                    var gacsqlRecinto = PolyBoolOp.IGeometryToSqlGeometry(gacRecintos[indexDelRecinto], false);
                    if (gacsqlBuffer != null)
                    {
                        // Ya sea la capa cortada o la de manipulacion
                        if (gacsqlBuffer.STIntersects(gacsqlRecinto) == false)
                            continue;
                    }

                    // Si los recintos es igual a su parcela, no hacemos la intersección para evitar problemas de precision
                    if (Math.Abs(gacsqlRecinto.STDifference(gacsqlParcela).STArea().Value) < 0.001)
                    {
                        // A leftover area under 0.001 in squared coordinate units counts as fully
                        // inside; for example, a recinto sticking out by 0.0005 is left unclipped.
                        continue;
                    }

                    // Nos quedamos la parte del recinto dentro de la parcela.
                    SqlGeometry gaIntersectionSql = gacsqlRecinto.STIntersection(gacsqlParcela);

                    // The intersection can give zero, one or several areas, and
                    // GuardarGeometriasRecintoResultadoOperacion handles each case.
                    GAreaCollection gIntersection = PolyBoolOp.SqlGeometryToGAreaCollection(gaIntersectionSql, false);
                    
                    GuardarGeometriasRecintoResultadoOperacion(gacRecintos, gIntersection, i, indexDelRecinto, recintosDeParcela);
                }
            }
            // An explicit collection is requested only when there are more than 200 parcelas.
            if(gacParcelas.Count > 200)
                GC.Collect();

        }

        /// <summary>
        /// Writes an operation result back without removing any slot, so existing indexes in
        /// recintosDeParcela stay valid.
        /// </summary>
        public static void GuardarGeometriasRecintoResultadoOperacion(GAreaCollection gacRecintos, 
                                                                      GAreaCollection gacResultado, 
                                                                      int iParcela,
                                                                      int indexRecinto,
                                                                      List<List<int>> recintosDeParcela)
        {
            // An empty result clears the recinto in place instead of removing it, keeping later
            // indexes unchanged.
            if (gacResultado.Count == 0)
            {
                gacRecintos[indexRecinto].Clear();
            }
            else if (gacResultado.Count == 1)
            {
                gacRecintos[indexRecinto].SetShape(gacResultado[0]);
            }
            else
            {
                // Several pieces: the largest by Surface takes the slot. Example: areas 5, 10 and
                // 2 put the piece of area 10 in the slot, then append the pieces of area 5 and 2
                // with the original Oid, PK and LyrId. Each new index, Count minus one at the
                // moment of adding, goes into iParcela's list.
                var lstGaAux = gacResultado.ToList();
                var lstGaAuxSorted = lstGaAux.OrderByDescending(ga => ga.Surface).ToList();

                gacRecintos[indexRecinto].SetShape(lstGaAuxSorted[0]);
                for (int i = 1; i < lstGaAuxSorted.Count; i++)
                {
                    lstGaAuxSorted[i].Oid = gacRecintos[indexRecinto].Oid;
                    lstGaAuxSorted[i].PK = gacRecintos[indexRecinto].PK;
                    lstGaAuxSorted[i].LyrId = gacRecintos[indexRecinto].LyrId;

                    gacRecintos.Add(lstGaAuxSorted[i]);
                    recintosDeParcela[iParcela].Add(gacRecintos.Count - 1);
                }
            }
        }
        /// <summary>
        /// Checks counts only: one index list per parcela, and a total number of indexes equal to
        /// the number of recintos. Example: 2 parcelas with [0,1] and [2] need exactly 3 recintos;
        /// repeated or out-of-range indexes are not detected here.
        /// </summary>
        public static void ComprobarValidezArgumentosClusterParcelaWithRecintos(GAreaCollection gacParcelas, GAreaCollection gacRecintos, List<List<int>> recintosDeParcela)
        {
            if (recintosDeParcela.Count != gacParcelas.Count)
            {
                throw new ArgumentException(String.Format(Res.msgErrThereAreParcelasWhichHasNoRecintosAsigned, recintosDeParcela.Count, gacParcelas.Count));
            }

            int recintosEnParcelas = 0;
            for (int i = 0; i < gacParcelas.Count; i++)
            {
                recintosEnParcelas += recintosDeParcela[i].Count;
            }

            if (recintosEnParcelas != gacRecintos.Count)
            {
                throw new ArgumentException(string.Format(Res.msgErrNotEqualsRecintosArrayAndRecintosList, gacRecintos.Count, recintosEnParcelas));
            }
        }
        /// <summary>
        /// Elimina todos los recintos estrechos del area
        /// </summary>
        private static void ComprobarRecintosEstrechos(GAreaCollection gac, SqlGeometry gacsqlContornoManipulacion, double tolerance, ToleranceUnits tolUnits)
        {
            // Partimos el tamaño de tolerancia para los cálculos de GArea para asegurarnos de que realmente eliminan recintos estrechos
            tolerance /= 2;

            // Empty recintos are marked as well; a marked recinto is cleared only when
            // IntersectsArea reports it against the contour.
            for (int i = 0; i < gac.Count; i++)
            {
                var ga = gac[i];

                bool needClear = false;
                if (ga.Count == 0)
                {
                    needClear = true;
                }
                else if (tolUnits == ToleranceUnits.angular)
                {
                    // Angular units: the inward buffer works in the geometry's own units, and
                    // parts narrower than twice the halved tolerance vanish under it, so an empty
                    // result marks the recinto as narrow.
                    GAreaCollection gacReduced = PolyBoolOp.Buffer(ga, -tolerance);
                    if (gacReduced.Count == 0)
                        needClear = true;
                }
                else
                {
                    if (ga.Count > 0)
                    {
                        // Otherwise the area is projected to the UTM zone of its first ring's
                        // first point before buffering; the projected geometry is used only for
                        // this test and gac[i] is not replaced by it.
                        UtmProjector projector = UtmProjector.GetInstance();
                        short utmZone = projector.GetUtmZone(ga[0][0]);
                        var gaIUTM = projector.GeoToUtm(ga, utmZone);

                        GAreaCollection gacReduced = PolyBoolOp.Buffer(gaIUTM, -tolerance);
                        if (gacReduced.Count == 0)
                            needClear = true;
                    }
                    else
                    {
                        needClear = true;
                    }
                }
                if (needClear)
                {
                    // Clearing keeps the slot in gac, so index lists stay aligned; the outcome
                    // with a null contour depends on IntersectsArea.
                    if (VertexClustering.ClusterDataStorage.IntersectsArea(gacsqlContornoManipulacion, ga))
                    {
                        gac[i].Clear();
                    }
                }
            }
        }


        /// <summary>
        /// Grows each contour geometry by tolCluster. In angular units the whole collection is
        /// buffered at once. Otherwise each non-empty geometry is projected to the UTM zone of its
        /// first point, buffered there and projected back, so one geometry may yield several
        /// pieces. Empty geometries contribute nothing.
        /// </summary>
        private static GAreaCollection GetContornoManipulacionAccordingToTool(GAreaCollection gacParcelas, double tolCluster, ToleranceUnits tolUnits)
        {
            GAreaCollection gacSeleccionManipulacionReducida = null;
            if (tolUnits == ToleranceUnits.angular)
            {
                gacSeleccionManipulacionReducida = PolyBoolOp.Buffer(gacParcelas, tolCluster);
            }
            else
            {
                gacSeleccionManipulacionReducida = new GAreaCollection();
                foreach (var ga in gacParcelas)
                {
                    if (ga.Count > 0)
                    {
                        UtmProjector projector = UtmProjector.GetInstance();
                        short utmZone = projector.GetUtmZone(ga[0][0]);
                        var gaIUTM = projector.GeoToUtm(ga, utmZone);

                        GAreaCollection gacReduced = PolyBoolOp.Buffer(gaIUTM, tolCluster);
                        foreach (GArea ga1 in gacReduced)
                        {
                            GArea gaAux = projector.UtmToGeo(ga1, utmZone);
                            gacSeleccionManipulacionReducida.Add(gaAux);
                        }
                    }
                }
            }

            return gacSeleccionManipulacionReducida;

        }
        
    }
}
