/*
 * Three buffer destinations numbered 1 to 3, so zero matches none.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
   public enum BufferGeometryDestination
    {
        ModifyOriginalGeometry = 1,
        NewGeometryInSameLayer = 2,
        NewGeometryInOtherLayer = 3
    }
}
