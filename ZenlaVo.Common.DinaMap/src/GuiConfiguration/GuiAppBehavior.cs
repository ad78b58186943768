/*
 * Three application behaviour values, ApoGes, Croquis and Asset, numbered 0 to 2.
 */
namespace ZenlaVo.Common.DinaMap.GuiConfiguration
{
    public enum GuiAppBehavior
    {
        ApoGes,
        Croquis,
        Asset
    }
}
