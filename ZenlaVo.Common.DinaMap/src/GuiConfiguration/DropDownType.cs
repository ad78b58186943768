/*
 * Four drop-down kinds, and None is 0, the default for an unset field.
 */
namespace ZenlaVo.Common.DinaMap.GuiConfiguration
{
    public enum DropDownType
    {
       None, 
       SplitButton,
       DropDownButton,
       Menu 
    }
}
