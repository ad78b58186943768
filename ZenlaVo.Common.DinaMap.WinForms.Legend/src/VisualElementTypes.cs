using ZenlaVo.Common.DinaMap.DocumentModel;

namespace ZenlaVo.Common.DinaMap.WinForms.Legend
{
    /// <summary>
    /// The VisualElement.ElementType values the legend draws or offers commands for. The vector
    /// root group is the document's own (VisualElement.NodeVectorLayers); the other kinds are
    /// groups that the sources building them (DCV, KML, dynamic and local files) mark with these
    /// values through VisualGroup.ElementType.
    /// </summary>
    public static class VisualElementTypes
    {
        public const int GrupoRootVector = VisualElement.NodeVectorLayers;
        public const int GrupoDCV = 40;
        public const int GrupoRootKML = 41;
        public const int GrupoRootKMLDinamico = 42;
        public const int GrupoRootDinamico = 43;
        public const int GrupoVectorLocal = 44;
        public const int CategoriaRasterLocal = 45;
    }
}
