/*
 * Configures the inherited selection editor for at most one choice, allowing zero.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
    public class ZeroSelectionEditor<T> : MultiSelectionEditor<T>
    {
        public ZeroSelectionEditor()
        {
            MinSelection = 0;
            MultiSelect = false;
        }
    }
}
