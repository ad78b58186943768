/*
 * Vertex-editing command that refuses to enable while the selected vector layer is the document's
 * guide layer, and otherwise uses the base class's rule.
 */
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.ViewOperations;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    public class CommandEditVertices : CommandEditVerticesBase
    {
        public CommandEditVertices(IFramework framework, IGuideLayerManager guideLayerManager, GeometryEdit geometryEdit, 
            IGeometrySelector geometrySelector, IDisplaySelectionInfo displaySelectionInfo)
            : base(framework, guideLayerManager, geometryEdit, geometrySelector, displaySelectionInfo)
        {
        }

        /// <summary>
        /// Assigns the inherited layer field on every call, whatever the result, before the guide
        /// layer check.
        /// </summary>
        protected override bool CanEnable()
        {
            // you should not be able to edit a Guide layer
            layer = Document.SelectedVectorLayer;

            if (layer == Document.GuideLayer)
                return false;

            return base.CanEnable();
        }
    }
}
