/*
 * Edits vertices shared by the entity on the edition layer and by entities on its linked ancestor
 * and descendant layers, so shared points move together. The calls run in order: SetEditionEntity
 * collects entities in a box into AllGeometries, SetPoint finds which of them have a vertex at, or
 * a segment near, a point, MovePoint moves all of those vertices, FinalizeMovePoint simplifies the
 * changed shapes, and GetModifiedEntities groups the changed entities per layer. AllGeometries,
 * ExistingPoints and missingPoints are shared between these calls and reset by SetEditionEntity
 * and SetPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit {
	public class EditVerticesHelper {
		#region Fields

		/// <summary>
		/// Snap radius in viewer units, converted to map units by GetSnapDiameter.
		/// </summary>
		private const int SnapTolerance = 12;

		#region Entrada

		protected Document Document;
		private readonly GeometryEdit geometryEdit;

		#endregion

		#region Salida

		protected List<VectorLayer> TopoLayers;
		protected IList<EditEntity> AllGeometries;
		protected List<EntityPointInfo> ExistingPoints;
		/// <summary>
		/// Points lying on a segment where no vertex exists yet; MovePoint inserts them before
		/// moving.
		/// </summary>
		private List<EntityPointInfo> missingPoints;

		protected ClosestPointInfo ClosestPointFound;

		#endregion

		#endregion

		#region Properties

		protected IFramework Framework { get; private set; }
		protected VectorLayer EditionLayer { get; set; }

		#endregion

		#region Constructor

		public EditVerticesHelper(IFramework framework, Document document, VectorLayer editionLayer, GeometryEdit geometryEdit) {
			this.Document = document;
			this.EditionLayer = editionLayer;
			this.geometryEdit = geometryEdit;
			Framework = framework;

			// With no edition layer the collections stay null, so SetTopoLayers must run before
			// any other member is used.
			if (editionLayer == null)
				return;

			SetTopoLayers();
		}

		protected void SetTopoLayers() {
			TopoLayers = new List<VectorLayer>();
			GetParentLayers(TopoLayers, EditionLayer);
			GetChildrenLayers(TopoLayers, EditionLayer);

			AllGeometries = new List<EditEntity>();
			ExistingPoints = new List<EntityPointInfo>();
			missingPoints = new List<EntityPointInfo>();
		}

		#endregion

		#region Public properties

		public Boolean TopologicRules {
			// Edits are topological when any linked layer exists or the edition layer's metadata
			// says it shares edges.
			get { return TopoLayers.Count > 0 || EditionLayer.Metadata.ShareEdges; }
		}

		public int DetectedGeometries {
			get { return AllGeometries.Count; }
		}

		public int DetectedPoints {
			get { return 1 + ExistingPoints.Count; }
		}

		public int MissingPoints {
			get { return missingPoints.Count; }
		}

		#endregion

		#region Protected methods

		#region Set Selection

		public virtual void SetEditionEntity(IGeometryEntity entity) {
			AllGeometries.Clear();
			ExistingPoints.Clear();
			missingPoints.Clear();

			// The search box covers both the entity and the current view, so neighbours visible on
			// screen are included.
			DoubleBox box = DoubleBox.Union(entity.Shape.Box, Document.SelectedVisualization.CurrentExtension);
			StoreEditEntities(entity, box);
		}

		protected virtual void StoreEditEntities(IGeometryEntity entity, DoubleBox box) {
			// Edition-layer entities are added first, excluding the edited entity's own ID; linked
			// layers pass 0, which excludes nothing. GetSnapPoint relies on this order.
			StoreEditEntities(EditionLayer, box, entity.ID);
			StoreEditEntitiesFromTopoLayers(box);
		}

		protected void StoreEditEntitiesFromTopoLayers(DoubleBox box) {
			foreach (var layer in TopoLayers)
				StoreEditEntities(layer, box, 0);
		}

		private void StoreEditEntities(VectorLayer layer, DoubleBox box, long excludeID) {
			foreach (var entity in layer.GetGeometriesContainedInBox(box, Document.SRID)) {
				if ((excludeID <= 0) || (entity.ID != excludeID)) {
					if (entity.Shape.SRID != Document.SRID) {
						// Entities in another SRID get a cloned shape reprojected to the document
						// SRID, so all coordinates compare in one system.
						IGeoTrf trf = Framework.GeoTrfFactory.CreateProjector(entity.Shape.SRID, Document.SRID, Mallas.MODELO_2009);
						entity.Shape = entity.Shape.Clone();
						entity.Shape.ChangeSRID(trf);
					}
					AllGeometries.Add(new EditEntity(layer, entity));
				}
			}
		}

		public void SetPoint(DoublePoint point, bool createPoints) {
			ExistingPoints.Clear();
			missingPoints.Clear();
			var closestPointFound = new ClosestPointInfo(Document.SelectedVisualization.Trf);
			foreach (EditEntity editEntity in AllGeometries) {
				// An exact vertex match is tried first. Otherwise, if the point lies inside the
				// entity's box and near one of its segments, the nearest point found on the shape
				// either becomes a new vertex right away or is kept in missingPoints.
				EntityPointInfo info = SearchPoint(editEntity, point);
				if (info != null) ExistingPoints.Add(info);
				else if (editEntity.Box.Contains(point) && closestPointFound.GetClosestPoint(editEntity.Entity.Shape, point)) {
					info = new EntityPointInfo {
						EditEntity = editEntity,
						Line = closestPointFound.Line,
						Point = closestPointFound.FoundPoint,
						IndexPoint = closestPointFound.IndexPoint
					};
					if (createPoints) {
						// Inserted right after IndexPoint, the vertex that starts the segment
						// found.
						closestPointFound.Line.Insert(closestPointFound.IndexPoint + 1, closestPointFound.FoundPoint);
						editEntity.SetModified();
						ExistingPoints.Add(info);
					}
					else {
						missingPoints.Add(info);
					}
				}
			}
		}

		public void SetPoint(ClosestPointInfo closestPointFound, bool createPoints) {
			ClosestPointFound = closestPointFound;
			SetPoint(ClosestPointFound.FoundPoint, createPoints);
		}

		#endregion

		#region Snap

		public DoublePoint GetSnapPoint(DoublePoint point) {
			Double tolerance = GetSnapDiameter();
			DoubleBox box = new DoubleBox(point, tolerance, tolerance);

			return GetSnapPoint(point, box);
		}

		protected virtual Double GetSnapDiameter() {
			return Document.SelectedVisualization.Trf.ViewerToVectorD(SnapTolerance);
		}

		protected virtual DoublePoint GetSnapPoint(DoublePoint point, DoubleBox box) {
			VectorLayer layer = EditionLayer;
			DoublePoint snapPoint = null;
			Double distance = Double.MaxValue;
			foreach (EditEntity editEntity in AllGeometries) {
				if (layer != editEntity.Layer) {
					// Once the run of edition-layer entities ends with a snap found, it is
					// returned, so edition-layer vertices win over closer ones on linked layers.
					if (layer == EditionLayer && snapPoint != null) return snapPoint;
					layer = editEntity.Layer;
				}

				foreach (DoublePoint pEntity in editEntity.Entity.Shape.GetPoints()) {
					if (!box.Contains(pEntity)) continue;
					// Compares squared distances, with no square root; a distance of 0 is an exact
					// hit and ends the search.
					double dist = DoublePoint.Distance2(pEntity, point);
					if (snapPoint == null || dist < distance) {
						snapPoint = pEntity;
						distance = dist;
						if (dist == 0) return snapPoint;
					}
				}
			}

			// With no vertex in the box, the input point is returned unchanged.
			return snapPoint ?? point;
		}

		#endregion

		#region Modify points

		public void MovePoint(DoublePoint point) {
			AddMissingPoints();
			// Missing points become existing ones after insertion, so later MovePoint calls move
			// them without inserting them again.
			ExistingPoints.AddRange(missingPoints);
			missingPoints.Clear();
			foreach (EntityPointInfo entityPoint in ExistingPoints) {
				UpdatePointInfo(point, entityPoint);

				entityPoint.EditEntity.SetModified();
			}
		}

		protected virtual void AddMissingPoints() {
			foreach (EntityPointInfo entityPoint in missingPoints) {
				entityPoint.Line.Insert(entityPoint.IndexPoint + 1, entityPoint.Point);

				entityPoint.EditEntity.SetModified();
			}
		}

		protected virtual void UpdatePointInfo(DoublePoint point, EntityPointInfo info) {
			// Points are changed in place, so the owning line sees the change directly.
			DoublePoint startPoint = info.Line[0];
			bool has3D = point.HasZ;
			// Moving the start vertex also moves the last vertex, which keeps a closed ring
			// closed. Z is copied only when the new point has one.
			if (info.Point.Equals(startPoint)) {
				startPoint.X = point.X;
				startPoint.Y = point.Y;
				if (has3D) startPoint.Z = point.Z;
				DoublePoint endPoint = info.Line[info.Line.Count - 1];
				endPoint.X = point.X;
				endPoint.Y = point.Y;
				if (has3D) endPoint.Z = point.Z;
			}
			else {
				info.Point.X = point.X;
				info.Point.Y = point.Y;
				if (has3D) info.Point.Z = point.Z;
			}
		}

		#endregion

		#region Finalize Modify points

		public void FinalizeMovePoint() {
			foreach (EditEntity editEntity in AllGeometries) {
				// Only modified entities are simplified; a change by Simplify refreshes the
				// entity's box.
				if (editEntity.Modified && FinalizeMovePoint(editEntity.Entity.Shape)) {
					editEntity.SetModified();
				}
			}
		}

		public bool FinalizeMovePoint(IGeometryShape shape) {
			return geometryEdit.Simplify(shape);
		}

		private static bool RemoveDuplicatePoints(DoublePolygon pol) {
			bool modified = false;
			foreach (DoubleLine ln in pol) {
				int i = 0;
				// i is not advanced after a removal, so runs collapse fully: A,A,A,B becomes A,B.
				while (i < ln.Count - 1) {
					if (SamePoint(ln[i], ln[i + 1])) {
						ln.RemoveAt(i + 1);
						modified = true;
					}
					else i++;
				}
			}

			return modified;
		}

		public bool RemoveDuplicatePoints(IGeometryShape shape) {
			bool modified = false;
			switch (shape.Type) {
				case GeometryType.Polygon:
					modified = RemoveDuplicatePoints((DoublePolygon)shape);
					break;

				case GeometryType.MultiPolygon:
					foreach (DoublePolygon pol in (DoubleMultiPolygon)shape) {
						if (RemoveDuplicatePoints(pol)) modified = true;
					}
					break;
			}

			return modified;
		}

		#endregion

		#region Generate update command

		public Dictionary<VectorLayer, List<IGeometryEntity>> GetModifiedEntities() {
			var res = new Dictionary<VectorLayer, List<IGeometryEntity>>();
			VectorLayer layer = null;
			List<IGeometryEntity> list = null;
			foreach (EditEntity editEntity in AllGeometries) {
				if (editEntity.Modified) {
					// Starts a new list whenever the layer changes, relying on entities being
					// added layer by layer.
					if (layer == null || layer != editEntity.Layer) {
						layer = editEntity.Layer;
						list = new List<IGeometryEntity>();
						res[layer] = list;
					}

					list.Add(editEntity.Entity);
				}
			}

			return res;
		}

		#endregion

		/// <summary>
		/// Only polygons and multipolygons are searched for vertices; other shape types return
		/// null.
		/// </summary>
		protected virtual EntityPointInfo SearchPoint(EditEntity editEntity, DoublePoint point) {
			if (!editEntity.Box.Contains(point)) return null;

			IGeometryShape shape = editEntity.Entity.Shape;
			GeometryType geometryType = editEntity.Entity.Type;
			switch (geometryType) {
				case GeometryType.Polygon:
					var polygon = (DoublePolygon)shape;
					return SearchPoint(editEntity, polygon, point);

				case GeometryType.MultiPolygon:
					return ((DoubleMultiPolygon)shape)
						.Select(polygon => SearchPoint(editEntity, polygon, point))
						.FirstOrDefault(info => info != null);

				default:
					return null;
			}
		}

		private static EntityPointInfo SearchPoint(EditEntity editEntity, IEnumerable<DoubleLine> lines, DoublePoint point) {
			return lines
				.Select(line => SearchPoint(editEntity, line, point))
				.FirstOrDefault(info => info != null);
		}

		private static EntityPointInfo SearchPoint(EditEntity editEntity, DoubleLine line, DoublePoint point) {
			return line.Where(pt => SamePoint(pt, point))
				.Select(pt => new EntityPointInfo { EditEntity = editEntity, Line = line, Point = pt })
				.FirstOrDefault();
		}

		private static Boolean SamePoint(DoublePoint p1, DoublePoint p2) {
			if (p1.Equals(p2)) return true;

			double deltaX = Math.Abs(p1.X - p2.X);
			double deltaY = Math.Abs(p1.Y - p2.Y);
			// Points also count as equal when both X and Y differ by less than 0.00001.
			if (deltaX < 0.00001 && deltaY < 0.00001) return true;

			return false;
		}

		#endregion

		#region Private methods

		private void GetParentLayers(ICollection<VectorLayer> list, VectorLayer layer) {
			// Climbs the parent chain, stopping at the guide layer or at a parent already listed.
			if ((layer.ParentLayer != null) && (layer != Document.GuideLayer) && !list.Contains(layer.ParentLayer)) {
				list.Add(layer.ParentLayer);
				GetParentLayers(list, layer.ParentLayer);
			}
		}

		/// <summary>
		/// Adds every descendant layer, depth first.
		/// </summary>
		private void GetChildrenLayers(ICollection<VectorLayer> list, VectorLayer layer) {
			foreach (VectorLayer l in Document.VectorLayers.Where(l => l.ParentLayer == layer)) {
				list.Add(l);
				GetChildrenLayers(list, l);
			}
		}

		#endregion
	}
}
