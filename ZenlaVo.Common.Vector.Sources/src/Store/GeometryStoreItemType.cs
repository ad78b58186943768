/*
 * Tags a stored geometry item as original, added, modified or deleted.
 */
#region Using directives


using ZenlaVo.Common.Types.Geometry;
#endregion

namespace ZenlaVo.Common.Vector.Sources.Store
{
	enum GeometryStoreItemType
	{
		Original,
		Added,
		Modified,
		Deleted
	}
}
