/*
 * Zooms the visualization to the entities it is given, or to the selection of the document's
 * selected vector layer. Each shape's box is reprojected into the document SRID when needed. The
 * boxes are merged and padded, and the result becomes the current extension.
 */
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.DinaMap.DocumentModel;

namespace ZenlaVo.Common.DinaMap.ViewOperations
{
    public static class CenterSelection
    {
        public static void Execute(Visualization visualization, IGeoTrfFactory geoTrfFactory)
        {
            VectorLayer layer = visualization.Document.SelectedVectorLayer;
            // Does nothing when no vector layer is selected or its selection is empty.
            if (layer != null && layer.Selection.Count != 0)
            {
                Execute(visualization, layer, layer.Selection.GetEntities(), geoTrfFactory);
            }
        }

        public static void Execute(Visualization visualization, VectorLayer layer, IEnumerable<IGeometryEntity> entities, IGeoTrfFactory geoTrfFactory)
        {
            // layer is only checked here and is not used further.
            if (visualization == null || layer == null || entities == null)
                return;

            DoubleBox vectorBox = null;

            foreach (var entity in entities)
            {
                IGeometryShape current = entity.Shape;

                if (current != null)
                {
                    DoubleBox box = current.Box;

                    if (current.SRID != visualization.Document.SRID)
                    {
                        // Boxes in another SRID are reprojected so that the union is built in one
                        // coordinate system.
                        box = geoTrfFactory.CreateProjector(current.SRID, visualization.Document.SRID, Mallas.MAGNA).Trf(box);
                    }

                    vectorBox = DoubleBox.Union(vectorBox, box);
                }
            }

            // No entity had a shape, so the view is left unchanged.
            if (vectorBox == null)
                return;

            // Pads by 4% of each size; for example, a 100 by 50 box is inflated by 4 and 2.
            vectorBox.Inflate(vectorBox.Width * 0.04, vectorBox.Height * 0.04);

            // A point, or a purely horizontal or vertical extent, has zero width or height, so the
            // 4% pad adds nothing in that direction. The box is widened by the vector length of 20
            // viewer pixels instead.
            if (vectorBox.Width == 0 || vectorBox.Height == 0)
            {
                double pixelSize = visualization.Trf.ViewerToVectorD(20);
                vectorBox.Inflate(pixelSize);
            }

            BoxEntity newBox = new BoxEntity(visualization.Document.SRID, vectorBox);

            visualization.CurrentExtension = newBox;
        }
    }
}
