/*
 * Three brush styles, Sólido, Tramado and Textura, take the values 0 to 2.
 */
namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{   
    public enum BrushStyle
    {
        Sólido,
        Tramado,
        Textura
    }
}
