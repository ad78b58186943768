/*
 * Selects whole entities, or single parts of multi-geometries, on the document's active vector
 * layer from a polygon or a clicked point, and applies a SelectionOperation to that layer's
 * selection. Each public entry point first requires an active layer that is visible in the current
 * extension; if either check fails it logs a message and returns. The search runs inside a
 * Notification scope. Each search reprojects the query into the viewer SRID and fetches candidates
 * by box with GetGeometriesContainedInBox. It then tests every candidate exactly after bringing
 * its shape to the viewer SRID through FastTrfGroup. Point queries use a tolerance box from
 * GetBox, so points and lines near the click also match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
namespace ZenlaVo.Common.DinaMap.ViewOperations
{
	public class GeometrySelector : IGeometrySelector
	{
		/// <summary>
		/// The message texts are public, non-readonly statics. The static constructor assigns the
		/// Spanish defaults first and then calls Helpers.TranslateMessages on them.
		/// </summary>
		public static string MSG_NoActiveLayer;
		public static string MSG_ActiveLayerIsNotVisible;
		public static string MSG_SearchingGeometries;
		public static string MSG_None;
		public static string MSG_SelectedGeometry;
		public static string MSG_SelectedGeometries;
		public static string MSG_NoMultiGeometry;
		public static string MSG_NoGeometryFoundOnActiveLayer;
		protected readonly ILogger Logger;
		protected readonly IGeometryLibrary Library;
		protected readonly IGeoTrfFactory GeoTrfFactory;
		protected readonly INotification Notification;
		static GeometrySelector()
		{
			GeometrySelector.MSG_NoActiveLayer = "No hay capa activa";
			GeometrySelector.MSG_ActiveLayerIsNotVisible = "La capa activa no es visible";
			GeometrySelector.MSG_SearchingGeometries = "Buscando geometrías";
			GeometrySelector.MSG_None = "Ninguna";
			GeometrySelector.MSG_SelectedGeometry = "geometría seleccionada";
			GeometrySelector.MSG_SelectedGeometries = "geometrías seleccionadas";
			GeometrySelector.MSG_NoMultiGeometry = "La capa activa no admite multigeometrias";
			GeometrySelector.MSG_NoGeometryFoundOnActiveLayer = "No se ha encontrado ninguna entidad geométrica en la capa activa";
			Helpers.TranslateMessages<GeometrySelector>();
		}
		public GeometrySelector(ILogger logger, IGeometryLibrary library, IGeoTrfFactory geoTrfFactory, INotification notification)
		{
			this.Logger = logger;
			this.Library = library;
			this.GeoTrfFactory = geoTrfFactory;
			this.Notification = notification;
		}
		public virtual void Select(Visualization visualization, SelectionOperation selectionOperation, DoublePolygon polygon, bool selectOverlapping)
		{
			VectorLayer selectedVectorLayer = visualization.Document.SelectedVectorLayer;
			if (selectedVectorLayer == null)
			{
				this.Logger.Log(LoggerLevel.Info, GeometrySelector.MSG_NoActiveLayer);
				return;
			}
			VisualVectorLayer visualVectorLayer = visualization.SearchVectorLayer(selectedVectorLayer);
			if (visualVectorLayer == null || !visualVectorLayer.IsVisibleInExtension())
			{
				this.Logger.Log(LoggerLevel.Info, GeometrySelector.MSG_ActiveLayerIsNotVisible);
				return;
			}
			using (this.Notification.Begin(GeometrySelector.MSG_SearchingGeometries))
			{
				IGeometryEntity[] selection = this.SearchGeometriesInPolygon(selectedVectorLayer, visualization.Trf, polygon, selectOverlapping);
				this.Select(selectedVectorLayer, selection, selectionOperation, this.Logger);
			}
		}
		public void SelectInMulti(Visualization visualization, SelectionOperation selectionOperation, DoublePoint point)
		{
			VectorLayer selectedVectorLayer = visualization.Document.SelectedVectorLayer;
			if (selectedVectorLayer == null)
			{
				this.Logger.Log(LoggerLevel.Info, GeometrySelector.MSG_NoActiveLayer);
				return;
			}
			// The multi-geometry check runs before the visibility check, so a non-multi layer
			// reports MSG_NoMultiGeometry even when it is hidden.
			if (!Helpers.IsMulti(selectedVectorLayer.Metadata.EntityType))
			{
				this.Logger.Log(LoggerLevel.Info, GeometrySelector.MSG_NoMultiGeometry);
				return;
			}
			VisualVectorLayer visualVectorLayer = visualization.SearchVectorLayer(selectedVectorLayer);
			if (visualVectorLayer == null || !visualVectorLayer.IsVisibleInExtension())
			{
				this.Logger.Log(LoggerLevel.Info, GeometrySelector.MSG_ActiveLayerIsNotVisible);
				return;
			}
			using (this.Notification.Begin(GeometrySelector.MSG_SearchingGeometries))
			{
				List<SubGeometryEntity> list = this.SearchSubGeometriesContainingPoint(selectedVectorLayer, visualization.Trf, point);
				// Because of this guard, an empty result never reaches the private Select. A click
				// on empty space therefore leaves the sub-geometry selection unchanged, whereas
				// Select with a point clears the entity selection for Replace and Invert.
				if (list.Count > 0)
				{
					this.Select(selectedVectorLayer, list, selectionOperation);
				}
			}
		}
		/// <summary>
		/// On empty input, every operation except AddToSelection clears SelectionSubGeometries. On
		/// non-empty input, Remove and Invert both go through ReverseSelection, and every other
		/// operation goes through AddRange, which also replaces the selection when the operation is
		/// Replace.
		/// </summary>
		private void Select(VectorLayer layer, List<SubGeometryEntity> selection, SelectionOperation selectionOperation)
		{
			if (selection == null || selection.Count == 0)
			{
				this.Logger.Log(LoggerLevel.Info, GeometrySelector.MSG_NoGeometryFoundOnActiveLayer);
				if (selectionOperation != SelectionOperation.AddToSelection)
				{
					layer.SelectionSubGeometries.Clear();
					return;
				}
			}
			else
			{
				if (selectionOperation == SelectionOperation.Remove)
				{
					// Only the parts that are already selected are reversed, so Remove can
					// deselect parts but never adds new ones.
					layer.SelectionSubGeometries.ReverseSelection(selection.Where(layer.SelectionSubGeometries.Contains).ToList());
				}
				else if (selectionOperation == SelectionOperation.Invert)
				{
					layer.SelectionSubGeometries.ReverseSelection(selection);
				}
				else
				{
					layer.SelectionSubGeometries.AddRange(selection, selectionOperation == SelectionOperation.Replace);
				}
				this.NotifySelection(layer.Selection.Count);
			}
		}
		public virtual void Select(Visualization visualization, SelectionOperation selectionOperation, DoublePoint point)
		{
			VectorLayer selectedVectorLayer = visualization.Document.SelectedVectorLayer;
			if (selectedVectorLayer == null)
			{
				this.Logger.Log(LoggerLevel.Info, GeometrySelector.MSG_NoActiveLayer);
				return;
			}
			VisualVectorLayer visualVectorLayer = visualization.SearchVectorLayer(selectedVectorLayer);
			if (visualVectorLayer == null || !visualVectorLayer.IsVisibleInExtension())
			{
				this.Logger.Log(LoggerLevel.Info, GeometrySelector.MSG_ActiveLayerIsNotVisible);
				return;
			}
			using (this.Notification.Begin(GeometrySelector.MSG_SearchingGeometries))
			{
				IGeometryEntity[] selection = this.SearchGeometriesContainingPoint(selectedVectorLayer, visualization.Trf, point);
				this.Select(selectedVectorLayer, selection, selectionOperation, this.Logger);
			}
		}
		public IGeometryEntity[] SearchGeometriesInPolygon(VectorLayer layer, IViewerTransformation trf, IGeometryShape polygon, bool selectOverlapping)
		{
			if (polygon.SRID != trf.SRID)
			{
				// The polygon is projected on a clone, so the caller's polygon keeps its SRID.
				IGeoTrf trf2 = this.GeoTrfFactory.CreateProjector(polygon.SRID, trf.SRID, Mallas.ED50_3);
				polygon = polygon.Clone();
				polygon.ChangeSRID(trf2);
			}
			// The box query is only a coarse prefilter by the polygon's bounding box.
			// selectOverlapping then picks the exact test: Intersects keeps any shape that touches
			// the polygon, and Contains keeps only shapes lying fully inside it.
			return (from entity in layer.GetGeometriesContainedInBox(polygon.Box, trf.SRID)
			let shape = trf.FastTrfGroup.TransformToDocumentSRID(entity.Shape)
			where selectOverlapping ? this.Library.Intersects(shape, polygon) : this.Library.Contains(polygon, shape)
			select entity).ToArray<IGeometryEntity>();
		}
		public IGeometryEntity[] SearchGeometriesContainingPoint(VectorLayer layer, IViewerTransformation trf, DoublePoint point)
		{
			if (point.SRID != trf.SRID)
			{
				IGeoTrf trf2 = this.GeoTrfFactory.CreateProjector(point.SRID, trf.SRID, Mallas.ED50_3);
				point = (DoublePoint)point.Clone();
				point.ChangeSRID(trf2);
			}
			// The candidate query uses the tolerance box, not the bare point, so shapes near the
			// click are considered too.
			DoubleBox box = this.GetBox(trf, point);
			return (from entity in layer.GetGeometriesContainedInBox(box, trf.SRID)
			where this.ContainsPoint(entity.Shape, point, box, trf)
			select entity).ToArray<IGeometryEntity>();
		}
		/// <summary>
		/// A match is accepted first on exact containment of the point. Failing that, a point-type
		/// shape matches if any of its vertices lies in the tolerance box, and a line matches if it
		/// crosses the box. Any other type, such as a polygon, needs exact containment.
		/// </summary>
		private bool ContainsPoint(IGeometryShape shape, DoublePoint point, DoubleBox box, IViewerTransformation trf)
		{
			shape = trf.FastTrfGroup.TransformToDocumentSRID(shape);
			if (this.Library.Contains(shape, point))
			{
				return true;
			}
			if (Helpers.IsPuntual(shape.Type))
			{
				if (shape.GetPoints().Any(new Func<DoublePoint, bool>(box.Contains)))
				{
					return true;
				}
			}
			else if (Helpers.IsLineal(shape.Type) && this.Library.Intersects(box, shape))
			{
				return true;
			}
			return false;
		}
		protected virtual DoubleBox GetBox(IViewerTransformation trf, DoublePoint point)
		{
			// Converts 20 viewer units through the current scale. For example, with a scaleFactor
			// of 0.5 this gives 40 vector units, so the tolerance widens as the view zooms out.
			// The method is virtual, so subclasses can change it.
			double tolerance = trf.ViewerToVectorD(20.0);
			return new DoubleBox(point, tolerance, tolerance);
		}
		public List<SubGeometryEntity> SearchSubGeometriesContainingPoint(VectorLayer layer, IViewerTransformation trf, DoublePoint point)
		{
			if (point.SRID != trf.SRID)
			{
				IGeoTrf trf2 = this.GeoTrfFactory.CreateProjector(point.SRID, trf.SRID, Mallas.ED50_3);
				point = (DoublePoint)point.Clone();
				point.ChangeSRID(trf2);
			}
			DoubleBox box = this.GetBox(trf, point);
			// Each candidate is split with GetShapes, and each part becomes a SubGeometryEntity
			// that records its index in NumShape. Parts are then tested one by one, so only the
			// parts under the click are returned rather than whole entities.
			return (from entity in layer.GetGeometriesContainedInBox(box, trf.SRID)
			select new
			{
				entity,
				shapes = entity.Shape.GetShapes()
			}).SelectMany(t => t.shapes.Select((shape, i) => new SubGeometryEntity
			{
				Parent = t.entity,
				Shape = shape,
				NumShape = i
			})).Where(entity => this.ContainsPoint(entity.Shape, point, box, trf)).ToList<SubGeometryEntity>();
		}
		protected void Select(VectorLayer layer, IList<IGeometryEntity> selection, SelectionOperation selectionOperation, ILogger logger)
		{
			// With no hits, only Replace and Invert clear the selection. AddToSelection and Remove
			// leave it as it is and report no count.
			if (selection == null || selection.Count == 0)
			{
				logger.Log(LoggerLevel.Info, GeometrySelector.MSG_NoGeometryFoundOnActiveLayer);
				if (selectionOperation != SelectionOperation.AddToSelection && selectionOperation != SelectionOperation.Remove)
				{
					layer.Selection.Clear();
					return;
				}
			}
			else
			{
				if (selectionOperation == SelectionOperation.Remove)
				{
					// Non-empty input applies the operation, then reports the layer's resulting
					// selection count.
					layer.Selection.RemoveRange(selection);
				}
				else if (selectionOperation == SelectionOperation.Invert)
				{
					layer.Selection.ReverseSelection(selection);
				}
				else
				{
					layer.Selection.AddRange(selection, selectionOperation == SelectionOperation.Replace);
				}
				this.NotifySelection(layer.Selection.Count);
			}
		}
		protected void NotifySelection(int count)
		{
			string message;
			// With a count of 0, MSG_None is joined with the singular text, and 1 uses the
			// singular text. Larger counts use the plural text and the "N0" format, which adds
			// culture-dependent group separators, for example 1500 as "1,500" under en-US.
			switch (count)
			{
			case 0:
				message = GeometrySelector.MSG_None + " " + GeometrySelector.MSG_SelectedGeometry;
				break;
			case 1:
				message = "1 " + GeometrySelector.MSG_SelectedGeometry;
				break;
			default:
				message = count.ToString("N0") + " " + GeometrySelector.MSG_SelectedGeometries;
				break;
			}
			this.Logger.Log(LoggerLevel.Info, message);
		}
	}
}
