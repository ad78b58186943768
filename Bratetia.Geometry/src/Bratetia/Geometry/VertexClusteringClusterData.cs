/*
 * Declares the state of a segment projector: a quad tree of segments, a set of points, a set of
 * segments and a dictionary from points to projection results. Both constructors pass the master
 * geometry to IndexMaster, and the single-area one first wraps its area in a collection.
 */
#region Using directives
using System.Collections.Generic;
#endregion

namespace Bratetia.Geometry
{
    public static partial class VertexClustering
    {
        internal partial class SegmentProjector
        {
            #region enum  ProjectionKind
            /// <summary>
            /// How a non-master vertex relates to the master area: not projected, matched to a
            /// master vertex or segment point, or projected onto one.
            /// </summary>
            internal enum ProjectionKind
            {
                /// <summary>
                /// AddPointsFromParcelaYRecintos has a case for each of these values and throws on
                /// any other value.
                /// </summary>
                NoProjection = 0,
                VertexWithMappedPoint = 1,
                VertexProjected = 2,
                SegmentWithMappedPoint = 3,
                SegmentProjected = 4,
            }

            /// <summary>
            /// Groups a point, its ProjectionKind and a segment in one object; it is the value type
            /// of hssProyectedCluster.
            /// </summary>
            internal class ProjectionResult
            {

                internal XPoint point;
                internal ProjectionKind kind;
                internal GSegment segment;
                internal ProjectionResult(XPoint p1ClusterMasterNear, ProjectionKind type, GSegment segNearMaster)
                {
                    this.point = p1ClusterMasterNear;
                    this.kind = type;
                    this.segment = segNearMaster;
                }
            }
            #endregion

            #region Avariables
            QuadTreeIndexerEx2<GSegment> qtiMaster;
            HashSet<XPoint> hsMasterVertex;
            HashSet<GSegment> hsClusterMasterSegmentNear;
            Dictionary<XPoint, ProjectionResult> hssProyectedCluster;
            #endregion

            internal SegmentProjector(GArea gaMaster)
            {
                // Wrapping the area in a collection lets both constructors index through the same
                // method.
                this.IndexMaster(new GAreaCollection(gaMaster));
            }
            internal SegmentProjector(GAreaCollection gac)
            {
                this.IndexMaster(gac);
            }
        }
    }
}
