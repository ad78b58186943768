/*
 * The two Select overloads, one by polygon with an overlap flag and one by point, and
 * SelectInMulti by point, each take a Visualization and a SelectionOperation. The three Search
 * methods work on one VectorLayer through an IViewerTransformation, taking a polygon shape with an
 * overlap flag or a point. They return entity arrays, or a list when they return sub-geometries.
 */
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface IGeometrySelector
    {
        void Select(Visualization visualization, SelectionOperation selectionOperation, DoublePolygon polygon, bool selectOverlapping);
        void SelectInMulti(Visualization visualization, SelectionOperation selectionOperation, DoublePoint point);
        void Select(Visualization visualization, SelectionOperation selectionOperation, DoublePoint point);
        IGeometryEntity[] SearchGeometriesInPolygon(VectorLayer layer, IViewerTransformation trf, IGeometryShape polygon, bool selectOverlapping);
        IGeometryEntity[] SearchGeometriesContainingPoint(VectorLayer layer, IViewerTransformation trf, DoublePoint point);
        List<SubGeometryEntity> SearchSubGeometriesContainingPoint(VectorLayer layer, IViewerTransformation trf, DoublePoint point);
    }


}
