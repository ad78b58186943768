/*
 * Editor contract for a VisualElement: Visible, show and hide calls, Edit taking an element, and
 * UnloadElement taking none.
 */
using ZenlaVo.Common.DinaMap.DocumentModel;

namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    public interface IVisualElementEditor
    {
        bool Visible { get; }
        void ShowEditor();
        void HideEditor();

        void Edit(VisualElement element);
        void UnloadElement();
    }
}
