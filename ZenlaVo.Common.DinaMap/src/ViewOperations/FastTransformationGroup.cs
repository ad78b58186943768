/*
 * Reprojects points, boxes, shapes and geometry entities into the viewer's SRID, keeping one
 * FastTransformation per source SRID. GetTransf returns null when the source SRID is not positive
 * or already equals the viewer's, and each public method then returns its input unchanged.
 * Otherwise it creates the cache on first use and builds a transformation from the viewer's
 * current VectorBox. A shape is reprojected on a clone, not on the instance passed in.
 */
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
namespace ZenlaVo.Common.DinaMap.ViewOperations
{
	public class FastTransformationGroup
	{
		private readonly IViewerTransformation viewTrf;
		private readonly IGeoTrfFactory geoTrfFactory;
		/// <summary>
		/// Cache keyed by source SRID, created lazily. Entries keep the VectorBox they were built
		/// with, so ViewerTransformation.Recalculate replaces the whole group rather than updating
		/// it.
		/// </summary>
		private Dictionary<int, FastTransformation> transformations;
		public FastTransformationGroup(IViewerTransformation viewTrf, IGeoTrfFactory geoTrfFactory)
		{
			this.viewTrf = viewTrf;
			this.geoTrfFactory = geoTrfFactory;
		}
		public DoublePoint TransformToDocumentSRID(DoublePoint p, int srid)
		{
			if (p == null)
			{
				return null;
			}
			FastTransformation transf = this.GetTransf(srid);
			if (transf != null)
			{
				p = transf.Trf(p);
			}
			return p;
		}
		public IGeometryShape TransformToDocumentSRID(IGeometryShape shape)
		{
			if (shape == null)
			{
				return null;
			}
			FastTransformation transf = this.GetTransf(shape.SRID);
			if (transf != null)
			{
				shape = shape.Clone();
				shape.ChangeSRID(transf);
			}
			return shape;
		}
		public IGeometryEntity TransformToDocumentSRID(IGeometryEntity entity)
		{
			// A new entity is built whenever the shape's SRID differs from the viewer's, even when
			// no transformation applies. For example, a shape with SRID 0 against a viewer in
			// 25830 gives a new entity holding the same shape. The copy shares ID and Attributes
			// with the original.
			if (entity != null && entity.Shape != null && entity.Shape.SRID != this.viewTrf.SRID)
			{
				entity = new GeometryEntity
				{
					Shape = this.TransformToDocumentSRID(entity.Shape),
					ID = entity.ID,
					Attributes = entity.Attributes
				};
			}
			return entity;
		}
		public DoubleBox TransformToDocumentSRID(DoubleBox box, int srid)
		{
			if (box == null)
			{
				return null;
			}
			FastTransformation transf = this.GetTransf(srid);
			if (transf != null)
			{
				box = transf.Trf(box);
			}
			return box;
		}
		private FastTransformation GetTransf(int srid)
		{
			// An SRID of zero or below counts as unknown and is never transformed.
			if (srid > 0 && srid != this.viewTrf.SRID)
			{
				if (this.transformations == null)
				{
					this.transformations = new Dictionary<int, FastTransformation>();
				}
				FastTransformation item;
				if (!this.transformations.TryGetValue(srid, out item))
				{
					item = new FastTransformation(this.geoTrfFactory, srid, this.viewTrf.SRID, this.viewTrf.VectorBox);
					this.transformations[srid] = item;
				}
				return item;
			}
			return null;
		}
	}
}
