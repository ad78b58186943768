/*
 * Specializes the inherited vertex editing for a single selected guide-layer entity. Activation
 * points the inherited layer at the guide layer and sets its metadata to allow overlap and to hold
 * multipolygons. It then selects the entity and stores the entity's parent and brothers' shapes in
 * inherited fields for the base editing logic. Any change of guide selection ends the current edit
 * and re-evaluates Enabled.
 */
using System;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Edit;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuideEditVertices : CommandEditVerticesBase
    {
        private static string MSG_Description = "Edita los vértices de la línea seleccionada";

        static CommandGuideEditVertices()
        {
            ZenlaVo.Common.Types.Helpers.TranslateMessages<CommandGuideEditVertices>();
        }

        public CommandGuideEditVertices(IFramework framework, IGuideLayerManager guideLayerManager, GeometryEdit geometryEdit,
            IGeometrySelector geometrySelector, IDisplaySelectionInfo displaySelectionInfo) :
            base(framework, guideLayerManager, geometryEdit, geometrySelector, displaySelectionInfo)
        {
            guideLayerManager.SelectedEntitiesChanged += new EventHandler(guideLayerManager_SelectedEntitiesChanged);
            Description = CommandGuideEditVertices.MSG_Description;
        }

        private void guideLayerManager_SelectedEntitiesChanged(object sender, EventArgs e)
        {
            Terminate();
            Enabled = CanEnable();
        }

        #region Control events

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            Enabled = CanEnable();
        }
        public override void OnParentLayerChanged(VectorLayerEventArgs e)
        {
            base.OnParentLayerChanged(e);
            Enabled = CanEnable();
        }

        #endregion

        /// <summary>
        /// Requires an editable guide layer with a parent and exactly one selected entity with a
        /// non-empty shape; the count is checked on the manager and again on the returned list.
        /// </summary>
        protected override bool CanEnable()
        {
            if (Document.GuideLayer == null ||
                Document.GuideLayer.ParentLayer == null ||
                Document.GuideLayer.Metadata == null ||
                Document.GuideLayer.Metadata.ReadOnly ||
                guideLayerManager.SelectionCount != 1)
                return false;

            IList<IGeometryEntity> list = guideLayerManager.GetSelectedEntities();
            if (list.Count != 1 || !ZenlaVo.Common.Types.Helpers.HasNonEmptyShape(list[0]))
                return false;

            return true;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            layer = Document.GuideLayer;

            // These values are set on the guide layer's metadata before the entity is selected, so
            // the inherited editing starts with overlap allowed and a multipolygon type.
            layer.Metadata.CanOverlap = true;
            layer.Metadata.EntityType = GeometryType.MultiPolygon;

            IList<IGeometryEntity> list = guideLayerManager.GetSelectedEntities();

            // Indexing list[0] relies on the exactly-one check in CanEnable that enabled the
            // command.
            SelectEntity(list[0]);

            parentShape = guideLayerManager.GetParentShape(SelectedEntity);
            brothersShape = guideLayerManager.GetBrothersShape(SelectedEntity);
        }

        #region Mouse Events

        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Re-checked after every key the base handles, so Enabled follows any change that key
            // made to the selection or to the entity's shape.
            Enabled = CanEnable();
        }

        #endregion
    }
}
