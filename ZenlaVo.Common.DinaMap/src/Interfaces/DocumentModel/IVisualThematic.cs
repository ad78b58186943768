/*
 * Same shape as the visual element editor, with Edit, UnloadElement and show and hide, plus
 * RefreshLegend for a selected VisualElement and Clear.
 */
using ZenlaVo.Common.DinaMap.DocumentModel;

namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    public interface IVisualThematic
    {
        bool Visible { get; }
        void ShowEditor();
        void HideEditor();
        void Edit(VisualElement visualElement);
        void UnloadElement();
        void RefreshLegend(VisualElement selectedVisualElement);
        void Clear();
    }
}
