/*
 * Intersects the single selected polygon of the active layer with the overlapping geometries of a
 * chosen source layer, and writes the pieces as new geometries into a chosen destination layer. A
 * modeless configuration form holds the layer choice. Its BeginIntersect event runs Intersect, and
 * its VisibleChanged event disables the command while the form is open. Document and layer events
 * refresh the form's layer lists through SetLayers, and selection events refresh its enabled
 * state, both only while the form is visible. The chosen layer names are stored in the preferences
 * so a later SetLayers can preselect them, and all new geometries are applied in one undoable
 * step.
 */
using System;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport.Attributes;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    [Command(2057218006u)]
    public class CommandIntersect : CommandUI
    {
        private static string MSG_Description = "Intersecta la geometría seleccionada con las geometrías de otra capa";

        private static string MSG_Intersect = "Intersectar";

        private static string MSG_SelectSourceLayer = "Seleccione una Capa Origen diferente de la capa activa";

        private static string MSG_SelectDestLayer = "Seleccione una Capa Destino diferente de la capa activa";

        private static string MSG_EqualSourceAndDestLayer = "La Capa Origen y la Capa Destino deben ser diferentes";

        private static string MSG_SearchingGeometries = "Buscando geometrias en la Capa Origen";

        private static string MSG_NoOverlappingGeometries = "No se ha encontrado ninguna geometría en la Capa Origen para realizar la intersección";

        private static string MSG_NoResultFromCommand = "El comando no ha generado ningún resultado";

        private readonly GeometryEdit geometryEdit;

        private readonly IGeometrySelector geometrySelector;

        private readonly FormIntersectConfig form;

        /// <summary>
        /// Holds the last source layer used or looked up from preferences; SetLayers consults
        /// preferences only while this is null.
        /// </summary>
        private VectorLayer sourceLayer;

        private VectorLayer destLayer;

        /// <summary>
        /// Evaluated on every access through the preferences manager rather than cached.
        /// </summary>
        private ZenlaVo.Common.DinaMap.Preferences.CommandIntersectionPreferences IntersectionPrefs => base.Framework.PreferencesManager.Preferences.Commands.Intersection;

        static CommandIntersect()
        {
            Helpers.TranslateMessages<CommandIntersect>();
        }

        public CommandIntersect(IFramework framework, GeometryEdit geometryEdit, IGeometrySelector geometrySelector)
            : base(framework)
        {
            this.geometryEdit = geometryEdit;
            this.geometrySelector = geometrySelector;
            base.EnabledWithVisualization = true;
            base.Description = MSG_Description;
            sourceLayer = null;
            destLayer = null;
            form = new FormIntersectConfig(base.Document, geometryEdit);
            form.VisibleChanged += delegate
            {
                base.Enabled = !form.Visible;
            };
            form.BeginIntersect += delegate
            {
                Intersect();
            };
        }

        public override void OnDocumentCreated()
        {
            base.OnDocumentCreated();
            if (form.Visible)
            {
                SetLayers();
            }
        }

        public override void OnDocumentLoaded()
        {
            base.OnDocumentLoaded();
            if (form.Visible)
            {
                SetLayers();
            }
        }

        public override void OnVectorLayerAdded(VectorLayerEventArgs e)
        {
            base.OnVectorLayerAdded(e);
            // Skipped while the document is loading settings, unlike the other layer events.
            if (!base.Document.LoadingSettings && form.Visible)
            {
                SetLayers();
            }
        }

        public override void OnVectorLayerRemoved(VectorLayerEventArgs e)
        {
            base.OnVectorLayerRemoved(e);
            if (form.Visible)
            {
                SetLayers();
            }
        }

        public override void OnVectorLayerNameChanged(VectorLayerEventArgs args)
        {
            base.OnVectorLayerNameChanged(args);
            if (form.Visible)
            {
                SetLayers();
            }
        }

        public override void OnVectorLayerDateChanged(VectorLayerEventArgs args)
        {
            base.OnVectorLayerDateChanged(args);
            if (form.Visible)
            {
                SetLayers();
            }
        }

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            if (form.Visible)
            {
                form.SetEnabled(OperationEnabled());
            }
        }

        public override void OnSelectionChanged(SelectionEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (form.Visible)
            {
                form.SetEnabled(OperationEnabled());
            }
        }

        public override void OnVectorLayerMetadataChanged(VectorLayerEventArgs e)
        {
            base.OnVectorLayerMetadataChanged(e);
            if (form.Visible)
            {
                // Both the layer lists and the enabled state are refreshed, since OperationEnabled
                // reads the active layer's entity type from its metadata.
                SetLayers();
                form.SetEnabled(OperationEnabled());
            }
        }

        public override void OnActivated()
        {
            base.OnActivated();
            if (!form.Visible)
            {
                // Lists and enabled state are set before the form is shown, so it opens with
                // current data.
                SetLayers();
                form.SetEnabled(OperationEnabled());
                form.Show(Form.ActiveForm);
            }
        }

        /// <summary>
        /// True only when a visualization exists and the active layer has a polygonal entity type
        /// with exactly one selected entity; for example, two selected polygons give false.
        /// </summary>
        private bool OperationEnabled()
        {
            VectorLayer selectedVectorLayer = base.Document.SelectedVectorLayer;
            if (base.Document.SelectedVisualization != null && selectedVectorLayer != null && selectedVectorLayer.Metadata != null && geometryEdit.IsPolygonal(selectedVectorLayer.Metadata.EntityType))
            {
                return selectedVectorLayer.Selection.Count == 1;
            }
            return false;
        }

        private void SetLayers()
        {
            // The form rebuilds its lists first, then the remembered layers are assigned to it.
            form.UpdateLayers();
            // Preferences are looked up by layer name only while no layer is remembered, so a
            // layer picked in an earlier Intersect call takes precedence.
            if (sourceLayer == null && !string.IsNullOrEmpty(IntersectionPrefs.SourceLayer))
            {
                sourceLayer = base.Document.SearchVectorLayer(IntersectionPrefs.SourceLayer);
            }
            if (destLayer == null && !string.IsNullOrEmpty(IntersectionPrefs.DestLayer))
            {
                destLayer = base.Document.SearchVectorLayer(IntersectionPrefs.DestLayer);
            }
            // Null layers are not assigned, so the form keeps its own choice for that slot.
            if (sourceLayer != null)
            {
                form.SourceLayer = sourceLayer;
            }
            if (destLayer != null)
            {
                form.DestLayer = destLayer;
            }
        }

        private void Intersect()
        {
            VectorLayer selectedVectorLayer = base.Document.SelectedVectorLayer;
            // The form's current choice replaces the remembered layers even when the checks below
            // reject it.
            sourceLayer = form.SourceLayer;
            destLayer = form.DestLayer;
            // Together the three checks require source, destination and active layer to be
            // pairwise distinct, and each failure shows its own message.
            if (sourceLayer == null || sourceLayer == selectedVectorLayer)
            {
                Util.ErrorMsg(MSG_SelectSourceLayer);
                return;
            }
            if (destLayer == null || destLayer == selectedVectorLayer)
            {
                Util.ErrorMsg(MSG_SelectDestLayer);
                return;
            }
            if (sourceLayer == destLayer)
            {
                Util.ErrorMsg(MSG_EqualSourceAndDestLayer);
                return;
            }
            // Stored by name and saved before the search, so the choice persists even when the
            // intersection yields nothing.
            IntersectionPrefs.SourceLayer = sourceLayer.LayerName;
            IntersectionPrefs.DestLayer = destLayer.LayerName;
            base.Framework.PreferencesManager.SavePreferences();
            // Takes the first selected entity; OperationEnabled is what limits the selection to
            // one.
            IGeometryEntity selectedEntity = selectedVectorLayer.Selection.GetEntities()[0];
            IGeometryShape shape = selectedEntity.Shape;
            GeometryEditOperations geometryEditOperations = new GeometryEditOperations();
            using (base.Framework.Notification.Begin(MSG_SearchingGeometries))
            {
                // Searches the source layer inside the selected shape with overlapping entities
                // included, passing base.Trf.
                IGeometryEntity[] sourceEntities = geometrySelector.SearchGeometriesInPolygon(sourceLayer, base.Trf, shape, selectOverlapping: true);
                if (sourceEntities == null || sourceEntities.Length == 0)
                {
                    Util.ErrorMsg(MSG_NoOverlappingGeometries);
                    return;
                }
                foreach (IGeometryEntity sourceEntity in sourceEntities)
                {
                    // Each source entity's shape is intersected with the selected shape; results
                    // that are null, empty or of a non-polygonal type are dropped.
                    IGeometryShape geometryShape = geometryEdit.Intersection(sourceEntity.Shape, shape);
                    if (geometryShape != null && !geometryShape.IsEmpty && geometryEdit.IsPolygonal(geometryShape.Type))
                    {
                        // When the destination layer does not allow overlaps, the piece goes
                        // through SubstractBrothers on that layer and is skipped if nothing
                        // remains.
                        if (!destLayer.Metadata.CanOverlap)
                        {
                            geometryShape = geometryEdit.SubstractBrothers(destLayer, base.Trf, geometryShape, 0);
                            if (geometryShape == null || geometryShape.IsEmpty)
                            {
                                continue;
                            }
                        }
                        // The new geometry is queued together with the selected entity's
                        // attributes and the source entity's attributes, each passed with its
                        // layer.
                        geometryEdit.CreateGeometry(geometryEditOperations, destLayer, geometryShape, selectedVectorLayer, selectedEntity.Attributes, sourceLayer, sourceEntity.Attributes);
                    }
                }
                // Zero queued changes means every piece was dropped, so nothing is written and no
                // edit step is opened.
                if (geometryEditOperations.Changes == 0)
                {
                    Util.ErrorMsg(MSG_NoResultFromCommand);
                    return;
                }
                using (IEditStep editStep = base.Framework.UndoRedoManager.NewEditStep(MSG_Intersect))
                {
                    try
                    {
                        // Only the destination layer is modified; a false result or an exception
                        // cancels the step, and the form stays open for another run.
                        if (!destLayer.PerformEditOperations(geometryEditOperations, base.Framework.Notification))
                        {
                            editStep.Cancel();
                        }
                    }
                    catch
                    {
                        editStep.Cancel();
                        throw;
                    }
                }
            }
        }
    }
}
