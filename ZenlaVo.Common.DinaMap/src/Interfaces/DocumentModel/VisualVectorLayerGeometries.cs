/*
 * Pairs a visual vector layer, fixed at construction, with a settable list of geometry entities
 * that belong to it.
 */
namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
	using System.Collections.Generic;
	using ZenlaVo.Common.DinaMap.DocumentModel;
	using ZenlaVo.Common.Types.Geometry;

	public class VisualVectorLayerGeometries
	{
		public VisualVectorLayerGeometries(VisualVectorLayer vlayer)
		{
			VisualLayer = vlayer;
		}

		public VisualVectorLayer VisualLayer { get; private set; }
		public IList<IGeometryEntity> Geometries { get; set; }
	}
}
