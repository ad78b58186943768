/*
 * Edits vector-layer geometries for a document: it creates, updates, splits and merges entities,
 * copies attributes between layers, and trims polygons against neighbouring ones. Before any set
 * operation, shapes are reprojected to the document SRID on a clone, and the library result is
 * cloned when it is one of the inputs. This keeps in-place cleanup such as Despeckle from altering
 * the caller's geometry. Create and update paths first clean the shape in place with Simplify. If
 * the target layer does not hold multi-part types, a multi-part shape is then split into one
 * entity per part. A per-SRID tolerance cache is shared by every instance and feeds both Simplify
 * and Despeckle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using Mallas = ZenlaVo.Common.Types.Interfaces.Mallas;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Math;

namespace ZenlaVo.Common.DinaMap.ViewOperations
{
	public class GeometryEdit
	{
		/// <summary>
		/// Format templates for notifications and exception text; the static constructor passes
		/// this type to Helpers.TranslateMessages before any member of the class is used.
		/// </summary>
		private static string MSG_RecortingBrothers = "Recortando hermanos";
		private static string MSG_CantConvertGeometry = "No se puede convertir una entidad geométrica de tipo {0} a tipo {1}";
		private static string MSG_InvalidWKT = "WKT inválido";
		private static string MSG_CantCopyValue = "No se puede copiar el valor '{0}' en el atributo {1}";

		private readonly Document document;
		private readonly IGeometryLibrary library;
		private readonly IGeoTrfFactory geoTrfFactory;
		private readonly INotification notification;
		private readonly IGeometrySelector geometrySelector;

		/// <summary>
		/// Base tolerance in the layer's UTM units, which GetDefaultTolerance rescales to other
		/// SRIDs.
		/// </summary>
		private const double defaultTolerance = 0.001; // 1 mm
		/// <summary>
		/// Static cache keyed by SRID and shared across all instances, so each SRID's tolerance is
		/// computed once per process.
		/// </summary>
		private static readonly Dictionary<int, double> tolerances = new Dictionary<int, double>();

		static GeometryEdit()
		{
			Helpers.TranslateMessages<GeometryEdit>();
		}

		/// <summary>
		/// Optional; when null, IntersectWithParent returns null for every input.
		/// </summary>
		public IGuideLayerManager GuideLayerManager { get; set; }

		public GeometryEdit(Document document,
			IGeometryLibrary library, IGeoTrfFactory geoTrfFactory, INotification notification,
			IGeometrySelector geometrySelector)
		{
			this.document = document;
			this.library = library;
			this.geoTrfFactory = geoTrfFactory;
			this.notification = notification;
			this.geometrySelector = geometrySelector;
		}

		/// <summary>
		/// Subtracts from a polygonal shape every other entity found inside it, for example to keep
		/// a new parcel from overlapping its neighbours. Non-polygonal, empty or null input returns
		/// null. The result is in the document SRID because the shape is transformed first.
		/// Entities are subtracted one after another, so each difference works on the already
		/// trimmed shape. The entity whose ID equals shapeID is skipped, so an entity being edited
		/// is not cut by its own stored geometry.
		/// </summary>
		public IGeometryShape SubstractBrothers(VectorLayer layer, IViewerTransformation trf, IGeometryShape shape, long shapeID)
		{
			if (shape == null || shape.IsEmpty || !IsPolygonal(shape))
				return null;
			using (notification.Begin(MSG_RecortingBrothers))
			{
				shape = GetTransformedShape(shape);
				IGeometryEntity[] entities = geometrySelector.SearchGeometriesInPolygon(layer, trf, shape, true);
				if (entities == null)
					return shape;
				foreach (IGeometryEntity entity in entities)
				{
					if (entity.ID == shapeID)
						continue;
					IGeometryShape touchingShape = GetTransformedShape(entity.Shape);
					shape = library.Difference(shape, touchingShape);
					Despeckle(shape);
					if (shape == null)
						return null;
				}
			}
			return shape;
		}

		/// <summary>
		/// Reverse of SubstractBrothers: the neighbours are cut by the given shape instead. Each
		/// other entity found in the polygon gets shape removed from it through Difference. A null
		/// difference deletes that entity; otherwise the remainder is written back through
		/// UpdateGeometry, which may split it into several entities.
		/// </summary>
		public void InvadeBrothers(GeometryEditOperations geo, VectorLayer layer, IViewerTransformation trf,
			IGeometryShape shape, long shapeID)
		{
			if (shape == null || shape.IsEmpty || !IsPolygonal(shape))
				return;
			using (notification.Begin(MSG_RecortingBrothers))
			{
				IGeometryEntity[] entities = geometrySelector.SearchGeometriesInPolygon(layer, trf, shape, true);
				if (entities == null)
					return;
				foreach (IGeometryEntity entity in entities)
				{
					if (entity.ID == shapeID)
						continue;

					IGeometryShape newShape = Difference(entity.Shape, shape);
					if (newShape == null)
						geo.Delete(entity);
					else
						UpdateGeometry(geo, layer, entity, newShape);
				}
			}
		}

		/// <summary>
		/// Creates an entity in layer with attributes taken from a record of another layer,
		/// matching attributes by name. If both layers are the same, it delegates to the
		/// attribute-array overload, which clears attributes that may not be inherited. Attributes
		/// missing from the target, marked not copyable or not browsable, or holding null or DBNull
		/// are left unset.
		/// </summary>
		public IList<IGeometryEntity> CreateGeometry(
			GeometryEditOperations geo, VectorLayer layer, VectorLayer sourceLayer,
			IGeometryShape shape, object[] attributes)
		{
			if (layer == sourceLayer)
				return CreateGeometry(geo, layer, shape, attributes);

			var newMetadata = layer.Metadata;
			var sourceMetadata = sourceLayer.Metadata;
			var newEntity = new GeometryEntity(shape, newMetadata);
			foreach (var info in sourceMetadata.AttributeInfos)
			{
				int index = newMetadata.IndexOfAttribute(info.Name);
				if (index == -1)
					continue;
				var newInfo = newMetadata.AttributeInfos[index];
				if (!newInfo.CanCopy)
					continue;
				if (!newInfo.Browsable)
					continue;
				var value = sourceMetadata.GetValue(attributes, info.Name);
				if (value == null || value == DBNull.Value)
					continue;
				// Converts the value to the target attribute's type. Only a FormatException is
				// caught, and it is logged with the value and attribute name, leaving that
				// attribute unset while the other attributes are still copied.
				try
				{
					newEntity.Attributes[index] = Convert.ChangeType(value, newInfo.Type);
				}
				catch (FormatException x)
				{
					ExceptionHandler.LogException(
						new ApplicationException(string.Format(MSG_CantCopyValue, value, newInfo.Name), x));
				}
			}
			return CreateGeometry(geo, layer, newEntity);
		}

		/// <summary>
		/// Merges attributes from two source records into a new entity. If the target layer equals
		/// either source, that source's array is used directly. Otherwise the second source is
		/// copied after the first, so for an attribute present in both, the second source's value
		/// wins.
		/// </summary>
		public IList<IGeometryEntity> CreateGeometry(
			GeometryEditOperations geo, VectorLayer layer, IGeometryShape shape,
			VectorLayer sourceLayer1, object[] attributes1, VectorLayer sourceLayer2, object[] attributes2)
		{
			if (layer == sourceLayer1)
				return CreateGeometry(geo, layer, shape, attributes1);
			if (layer == sourceLayer2)
				return CreateGeometry(geo, layer, shape, attributes2);

			var newEntity = new GeometryEntity(shape, layer.Metadata);
			CopyAttributes(newEntity, layer, sourceLayer1, attributes1);
			CopyAttributes(newEntity, layer, sourceLayer2, attributes2);
			return CreateGeometry(geo, layer, newEntity);
		}

		/// <summary>
		/// Same name-matching filter as the cross-layer CreateGeometry, written as a query. With
		/// copyNulls set, null and DBNull values are also passed to Convert.ChangeType, so an
		/// existing value in the target can be overwritten.
		/// </summary>
		public static void CopyAttributes(IGeometryEntity entity, VectorLayer layer, VectorLayer sourceLayer, object[] attributes, bool copyNulls = false)
		{
			var metadata = layer.Metadata;
			var sourceMetadata = sourceLayer.Metadata;
			foreach (var item in from a in sourceMetadata.AttributeInfos
								 let index = metadata.IndexOfAttribute(a.Name)
								 where index > -1
								 select new { info = metadata.AttributeInfos[index], index }
				into b
								 where b.info.CanCopy && b.info.Browsable
								 select new { b.info, value = sourceMetadata.GetValue(attributes, b.info.Name), index = b.index }
				into b
								 where copyNulls || b.value != null && b.value != DBNull.Value
								 select new { index = b.index, info = b.info, value = b.value })
			{
				try
				{
					entity.Attributes[item.index] = Convert.ChangeType(item.value, item.info.Type);
				}
				catch (FormatException x)
				{
					ExceptionHandler.LogException(
						new ApplicationException(string.Format(MSG_CantCopyValue, item.value, item.info.Name), x));
				}
			}
		}

		/// <summary>
		/// Simplify mutates the caller's shape before anything else; a shape that becomes empty
		/// produces an empty list and no entity.
		/// </summary>
		public IList<IGeometryEntity> CreateGeometry(GeometryEditOperations geo, VectorLayer layer, IGeometryShape shape, object[] attributes)
		{
			var list = new List<IGeometryEntity>();
			Simplify(shape);
			if (shape.IsEmpty)
				return list;

			// Limpio los atributos que no se pueden heredar
			if (attributes != null)
			{
				// Works on a clone so the caller's array keeps its values; only the copy has
				// non-copyable, read-only and hidden attributes set to null.
				attributes = Helpers.CloneAttributes(attributes);
				layer.Metadata.AttributeInfos.Where(info => info.CanCopy == false || info.ReadOnly || !info.Browsable).ToList().
					ForEach(info => layer.Metadata.SetValue(attributes, info.Name, null));
			}

			// A single part, or a layer whose type is multi-part, becomes one entity. Otherwise
			// each part becomes its own entity. For example, a two-polygon shape on a Polygon
			// layer yields two entities that are passed the same attribute array.
			if (shape.ShapeCount == 1 || IsMultiShape(layer.Metadata.EntityType))
			{
				var newEntity = new GeometryEntity(shape, layer.Metadata, attributes);
				geo.AddNew(newEntity);
				list.Add(newEntity);
			}
			else
			{
				foreach (var entity in from shp in shape.GetShapes()
									   select new GeometryEntity(shp, layer.Metadata, attributes)
				{
					Shape =
					{
						SRID = shape.SRID
					}
				})
				{
					geo.AddNew(entity);
					list.Add(entity);
				}
			}
			return list;
		}

		/// <summary>
		/// Like the shape overload, but for a prepared entity whose attributes are kept as they
		/// are. Simplify runs only when the shape is non-empty. When the entity is split, the
		/// original entity is not added; each part entity gets its SRID and its Attributes.
		/// </summary>
		public IList<IGeometryEntity> CreateGeometry(GeometryEditOperations geo, VectorLayer layer, IGeometryEntity entity)
		{
			var list = new List<IGeometryEntity>();

			if (!entity.Shape.IsEmpty)
			{
				Simplify(entity.Shape);
				if (entity.Shape.IsEmpty)
					return list;
			}

			if (entity.Shape.ShapeCount == 1 || IsMultiShape(layer.Metadata.EntityType))
			{
				geo.AddNew(entity);
				list.Add(entity);
			}
			else
			{
				foreach (var newEntity in from shp in entity.Shape.GetShapes()
										  select new GeometryEntity(shp, layer.Metadata)
				{
					Shape =
					{
						SRID = entity.Shape.SRID
					},
					Attributes = entity.Attributes
				})
				{
					geo.AddNew(newEntity);
					list.Add(newEntity);
				}
			}
			return list;
		}

		/// <summary>
		/// Replaces an entity's geometry. An empty part list or a shape emptied by Simplify leaves
		/// the entity untouched and returns an empty list. Note that listOfShapes is taken before
		/// Simplify runs.
		/// </summary>
		public IList<IGeometryEntity> UpdateGeometry(GeometryEditOperations geo, VectorLayer layer, IGeometryEntity entity, IGeometryShape shape)
		{
			var list = new List<IGeometryEntity>();
			var listOfShapes = shape.GetShapes();
			if (listOfShapes.Count == 0)
				return list;

			Simplify(shape);
			if (shape.IsEmpty)
				return list;

			// In this branch the updated entity is not added to the returned list; callers receive
			// entities only when a split happens.
			if (listOfShapes.Count == 1 || IsMultiShape(layer.Metadata.EntityType))
			{
				AssignShapeToEntity(layer, entity, shape);
				geo.Update(entity);
			}
			else
			{
				// On a single-part layer the first part stays with the existing entity and keeps
				// its identity. Every further part becomes a new entity carrying the same
				// Attributes. For example, three parts give one update and two AddNew calls, and
				// the returned list has three entries.
				AssignShapeToEntity(layer, entity, listOfShapes[0]);
				entity.Shape.SRID = shape.SRID;
				geo.Update(entity);
				list.Add(entity);
				for (int i = 1; i < listOfShapes.Count; i++)
				{
					var newEntity = new GeometryEntity(listOfShapes[i], layer.Metadata)
					{
						Shape =
						{
							SRID = shape.SRID
						},
						Attributes = entity.Attributes
					};
					geo.AddNew(newEntity);
					list.Add(newEntity);
				}
			}
			return list;
		}

		/// <summary>
		/// Clips an entity on the document's guide layer to its parent shape. Returns null when
		/// there is no manager, the layer is another one, there is no parent, or the intersection
		/// is empty.
		/// </summary>
		public IGeometryShape IntersectWithParent(VectorLayer layer, GeometryEntity entity)
		{
			if (GuideLayerManager == null || layer != document.GuideLayer)
				return null;
			var parent = GuideLayerManager.GetParentShape(entity);
			if (parent == null || parent.IsEmpty)
				return null;

			var intersection = Intersection(entity.Shape, parent);
			if (intersection != null && !intersection.IsEmpty)
				return intersection;

			return null;
		}

		/// <summary>
		/// Union is not despeckled, unlike Intersection and Difference.
		/// </summary>
		public IGeometryShape Union(IGeometryShape shape1, IGeometryShape shape2)
		{
			shape1 = GetTransformedShape(shape1);
			shape2 = GetTransformedShape(shape2);
			var result = library.Union(shape1, shape2);
			if (result != null)
			{
				if (result == shape1 || result == shape2)
					result = result.Clone();
			}
			return result;
		}

		/// <summary>
		/// Folds the shapes pairwise in list order, skipping null shapes. A single valid shape
		/// comes back as a clone, so the result never aliases an entity's stored shape.
		/// </summary>
		public IGeometryShape Union(IList<IGeometryEntity> list)
		{
			if (list == null)
				return null;
			var validList = list.Where(entity => entity.Shape != null).ToList();
			if (validList.Count == 0)
				return null;
			var shape1 = validList[0].Shape;
			if (validList.Count == 1)
				return shape1.Clone();
			for (int i = 1; i < validList.Count; i++)
			{
				shape1 = Union(shape1, validList[i].Shape);
			}
			return shape1;
		}

		public IGeometryShape Intersection(IGeometryShape shape1, IGeometryShape shape2)
		{
			shape1 = GetTransformedShape(shape1);
			shape2 = GetTransformedShape(shape2);
			var result = library.Intersection(shape1, shape2);
			if (result != null)
			{
				if (result == shape1 || result == shape2)
					result = result.Clone();
				Despeckle(result);
			}
			return result;
		}

		public IGeometryShape Difference(IGeometryShape shape1, IGeometryShape shape2)
		{
			shape1 = GetTransformedShape(shape1);
			shape2 = GetTransformedShape(shape2);
			var result = library.Difference(shape1, shape2);
			if (result != null)
			{
				if (result == shape1 || result == shape2)
					result = result.Clone();
				Despeckle(result);
			}
			return result;
		}

		/// <summary>
		/// The layer argument is not read; only the entity's shape, reprojected to the document
		/// SRID, is buffered.
		/// </summary>
		public IGeometryShape Buffer(VectorLayer layer, IGeometryEntity entity, double distance, double tolerance)
		{
			var tmpShape = GetTransformedShape(entity.Shape);
			tmpShape = library.Buffer(tmpShape, distance, tolerance);
			return tmpShape;
		}

		public bool IsPolygonal(IGeometryShape shape)
		{
			return IsPolygonal(shape.Type);
		}

		public bool IsPolygonal(GeometryType type)
		{
			return type == GeometryType.Polygon ||
				type == GeometryType.MultiPolygon;
		}

		public bool IsMultiShape(GeometryType type)
		{
			return type == GeometryType.MultiPoint ||
				type == GeometryType.MultiLine ||
				type == GeometryType.MultiPolygon;
		}

		/// <summary>
		/// Skips conversion when the entity already holds this exact instance. Otherwise
		/// ConvertShapeToType clones or wraps the shape so it matches the layer's type, and it
		/// throws if no conversion applies.
		/// </summary>
		public void AssignShapeToEntity(VectorLayer layer, IGeometryEntity entity, IGeometryShape shape)
		{
			if (entity.Shape != shape)
				entity.Shape = ConvertShapeToType(shape, layer.Metadata.EntityType);
		}

		/// <summary>
		/// Appends a polygon to a multipolygon entity after reprojecting both. The added polygon is
		/// cloned if it was not reprojected, so the caller's instance is not owned by the entity. A
		/// polygon entity is merged through Union instead. Other type pairs do nothing.
		/// </summary>
		public void AddShapeToMultiShape(IGeometryEntity entity, IGeometryShape shape)
		{
			if (entity.Shape is DoubleMultiPolygon && shape is DoublePolygon)
			{
				entity.Shape = GetTransformedShape(entity.Shape);
				var tmpShape = GetTransformedShape(shape);
				if (tmpShape == shape)
					tmpShape = tmpShape.Clone();
				((DoubleMultiPolygon)GetTransformedShape(entity.Shape)).Add((DoublePolygon)tmpShape);
			}
			else if (entity.Shape is DoublePolygon && shape is DoublePolygon)
			{
				entity.Shape = Union(entity.Shape, shape);
			}
		}

		/// <summary>
		/// Removes by matching part type. For a single polygon or line entity, the element at index
		/// 0 is removed whatever shape is passed. Unmatched pairs leave the entity unchanged.
		/// </summary>
		public void RemoveShapeFromMultiShape(IGeometryEntity entity, IGeometryShape shape)
		{
			if (entity.Shape is DoubleMultiPolygon && shape is DoublePolygon)
				((DoubleMultiPolygon)entity.Shape).Remove((DoublePolygon)shape);
			else if (entity.Shape is DoubleMultiLine && shape is DoubleLine)
				((DoubleMultiLine)entity.Shape).Remove((DoubleLine)shape);
			else if (entity.Shape is DoubleMultiPoint && shape is DoublePoint)
				((DoubleMultiPoint)entity.Shape).Remove((DoublePoint)shape);
			else if (entity.Shape is DoublePolygon)
				((DoublePolygon)entity.Shape).RemoveAt(0);
			else if (entity.Shape is DoubleLine)
				((DoubleLine)entity.Shape).RemoveAt(0);
			else if (entity.Shape is DoublePoint && shape is DoublePoint)
				((DoublePoint)entity.Shape).DeletePoint((DoublePoint)shape);
		}

		/// <summary>
		/// Same type returns a clone. Single-to-multi wraps the shape. Multi-to-single succeeds
		/// only with exactly one part. Every other pair, such as Line to Polygon, throws with the
		/// formatted message.
		/// </summary>
		private static IGeometryShape ConvertShapeToType(IGeometryShape shape, GeometryType type)
		{
			if (shape.Type == type)
				return shape.Clone();

			if (shape.Type == GeometryType.Point && type == GeometryType.MultiPoint)
			{
				var result = new DoubleMultiPoint(shape.SRID);
				result.Add((DoublePoint)shape);
				return result;
			}

			if (shape.Type == GeometryType.MultiPoint && type == GeometryType.Point && shape.ShapeCount == 1)
				return new DoublePoint(shape.SRID, (DoublePoint)shape.GetShapes()[0]);

			if (shape.Type == GeometryType.Line && type == GeometryType.MultiLine)
			{
				var result = new DoubleMultiLine(shape.SRID);
				result.Add((DoubleLine)shape);
				return result;
			}

			if (shape.Type == GeometryType.MultiLine && type == GeometryType.Line && shape.ShapeCount == 1)
				return new DoubleLine(shape.SRID, (DoubleLine)shape.GetShapes()[0]);

			if (shape.Type == GeometryType.Polygon && type == GeometryType.MultiPolygon)
			{
				var result = new DoubleMultiPolygon(shape.SRID);
				result.Add((DoublePolygon)shape);
				return result;
			}

			if (shape.Type == GeometryType.MultiPolygon && type == GeometryType.Polygon && shape.ShapeCount == 1)
				return new DoublePolygon(shape.SRID, (DoublePolygon)shape.GetShapes()[0]);

			throw new Exception(string.Format(MSG_CantConvertGeometry, shape.Type, type));
		}

		// Return true if the shape was modified
		public bool Simplify(IGeometryShape shape)
		{
			if (shape == null || shape.IsEmpty)
				return false;
			var distance = GetDefaultTolerance(shape);
			return shape.DropDuplicatePoints(distance) | shape.DropDuplicateSegment();
		}

		/// <summary>
		/// Polygons smaller than minSurface are emptied after simplification; a multipolygon loses
		/// those parts.
		/// </summary>
		public void Simplify(IGeometryShape shape, double minSurface)
		{
			if (shape == null || shape.IsEmpty)
				return;
			Simplify(shape);
			DropPolygons(shape, minSurface);
		}

		/// <summary>
		/// Shapes with SRID 0 or negative, or already in the document SRID, are returned as the
		/// same instance. Otherwise a reprojected clone is returned, so the caller's shape is never
		/// changed.
		/// </summary>
		private IGeometryShape GetTransformedShape(IGeometryShape shape)
		{
			if (shape != null && shape.SRID > 0 && shape.SRID != document.SRID)
			{
				IGeoTrf trf = geoTrfFactory.CreateProjector(shape.SRID, document.SRID, Mallas.ITRF2005_POSGAR07);
				shape = shape.Clone();
				shape.ChangeSRID(trf);
			}
			return shape;
		}

		private void DropPolygons(IGeometryShape shape, double minSurface)
		{
			if (shape is DoublePolygon)
			{
				if (library.Area(shape) < minSurface)
					((DoublePolygon)shape).Clear();
			}
			else if (shape is DoubleMultiPolygon)
			{
				var multi = (DoubleMultiPolygon)shape;
				// Iterates backwards so RemoveAt(i) does not shift parts that have not been
				// visited yet.
				for (int i = multi.Count - 1; i >= 0; i--)
				{
					var polygon = multi[i];
					DropPolygons(polygon, minSurface);
					if (polygon.IsEmpty)
						multi.RemoveAt(i);
				}
			}
		}

		// Returns true if polygons were removed
		public bool Despeckle(IGeometryShape shape)
		{
			// Empty or non-polygonal shapes are left alone and report false; polygonal ones are
			// cleaned in place using the SRID tolerance.
			if (!shape.IsNonEmptyShape() || !shape.Type.IsPolygonal())
				return false;
			var tolerance = GetDefaultTolerance(shape);
			var polygon = shape as DoublePolygon;
			if (polygon != null)
				return polygon.Despeckle(tolerance);
			var multiPolygon = (DoubleMultiPolygon)shape;
			return multiPolygon.Despeckle(tolerance);
		}

		public void CorrectHoles(IGeometryShape shape)
		{
			if (shape is DoubleMultiPolygon)
				((DoubleMultiPolygon)shape).CorrectHoles(library);
			else if (shape is DoublePolygon)
				((DoublePolygon)shape).CorrectHoles(library);
		}

		/// <summary>
		/// Converts the 1 mm default into the units of the shape's SRID. SridInfo picks a UTM SRID
		/// from the box centre. If it equals the shape's SRID, the value is 0.001. Otherwise two
		/// UTM points at x 0.001 and 0.002 are projected into the shape's SRID, and their X spacing
		/// becomes the tolerance. The result is cached under the shape's SRID, so the first shape
		/// seen decides the value for every later shape with that SRID.
		/// </summary>
		public double GetDefaultTolerance(IGeometryShape shape)
		{
			double value;
			if (tolerances.TryGetValue(shape.SRID, out value))
				return value;

			int utmSRID = SridInfo.GetUtmSRID(shape.SRID, shape.Box.Center, geoTrfFactory);

			if (shape.SRID == utmSRID) value = defaultTolerance;
			else
			{
				var trf = geoTrfFactory.CreateProjector(utmSRID, shape.SRID, Mallas.ITRF2005_POSGAR07);
				var p1 = new DoublePoint(defaultTolerance, 0);
				var p2 = new DoublePoint(2 * defaultTolerance, 0);
				p1 = trf.Trf(p1);
				p2 = trf.Trf(p2);
				value = p2.X - p1.X;
			}

			tolerances.Add(shape.SRID, value);
			return value;
		}

		/// <summary>
		/// Chooses the parser by a case-sensitive prefix of the raw text; lowercase or
		/// leading-whitespace WKT reaches the exception. The multi and single names do not share a
		/// prefix, so the order of checks does not matter.
		/// </summary>
		public IGeometryShape ParseWkt(string wkt)
		{
			if (wkt.StartsWith("POINT"))
				return DoublePoint.FromWKT(wkt);
			if (wkt.StartsWith("MULTIPOINT"))
				return DoubleMultiPoint.FromWKT(wkt);
			if (wkt.StartsWith("LINESTRING"))
				return DoubleLine.FromWKT(wkt);
			if (wkt.StartsWith("MULTILINESTRING"))
				return DoubleMultiLine.FromWKT(wkt);
			if (wkt.StartsWith("POLYGON"))
				return DoublePolygon.FromWKT(wkt);
			if (wkt.StartsWith("MULTIPOLYGON"))
				return DoubleMultiPolygon.FromWKT(wkt);
			throw new Exception(string.Format(MSG_InvalidWKT + ": '{0}'", wkt));
		}

		/// <summary>
		/// Returns the first vertex inside the box, searching parts in order. Polygons are searched
		/// as their lines. foundLine is set only for line-based types; for point types it stays
		/// null even when a point is found.
		/// </summary>
		public bool SearchPointInShape(DoubleBox box, IGeometryShape shape, out DoubleLine foundLine, out DoublePoint foundPoint)
		{
			foundLine = null;
			foundPoint = null;
			switch (shape.Type)
			{
				case GeometryType.Point:
					var p = (DoublePoint)shape;
					if (box.Contains(p))
					{
						foundPoint = p;
						return true;
					}
					break;
				case GeometryType.MultiPoint:
					var multiPoint = (DoubleMultiPoint)shape;
					foreach (var p2 in multiPoint)
					{
						if (box.Contains(p2))
						{
							foundPoint = p2;
							return true;
						}
					}
					break;
				case GeometryType.Line:
					var line = (DoubleLine)shape;
					return SearchPointInLine(box, line, out foundLine, out foundPoint);
				case GeometryType.MultiLine:
					var multiLine = (DoubleMultiLine)shape;
					return SearchPointInLines(box, multiLine, out foundLine, out foundPoint);
				case GeometryType.Polygon:
					var polygon = (DoublePolygon)shape;
					return SearchPointInLines(box, polygon, out foundLine, out foundPoint);
				case GeometryType.MultiPolygon:
					var multiPolygon = (DoubleMultiPolygon)shape;
					foreach (var p3 in multiPolygon)
					{
						if (SearchPointInLines(box, p3, out foundLine, out foundPoint))
							return true;
					}
					break;
			}
			return false;
		}

		private static bool SearchPointInLines(
			DoubleBox box, IEnumerable<DoubleLine> lines, out DoubleLine foundLine, out DoublePoint foundPoint)
		{
			foundLine = null;
			foundPoint = null;
			foreach (var line in lines)
			{
				if (SearchPointInLine(box, line, out foundLine, out foundPoint))
					return true;
			}
			return false;
		}

		private static bool SearchPointInLine(DoubleBox box, DoubleLine line, out DoubleLine foundLine, out DoublePoint foundPoint)
		{
			foundLine = null;
			foundPoint = null;
			foreach (var p in line)
			{
				if (box.Contains(p))
				{
					foundLine = line;
					foundPoint = p;
					return true;
				}
			}
			return false;
		}

		// Delete 'self intersections' keeping the largest resulting polygon
		public bool RemoveLoops(IGeometryEntity entity)
		{
			if (!entity.HasNonEmptyShape())
				return false;
			var oldShape = entity.Shape;
			var newShape = library.MakeValid(oldShape);
			if (newShape.ShapeCount == oldShape.ShapeCount)
				return false;
			var polygon = newShape.GetShapes().OrderByDescending(s => library.Area(s)).First();
			entity.Shape = polygon;
			return true;
		}
	}
}
