/*
 * Presents the document's visualizations as a layer tree in a WinForms control and turns the
 * user's actions on that tree into changes to the document. The constructor subscribes to the
 * control's command events, the tree view's selection and expand events, and the document's layer
 * and visualization events. Document events are moved onto the UI thread with BeginInvoke when
 * needed. They then update the tree model, either by refreshing the top node's children or by
 * locating one node through a recursive search. The activeVisualization field decides which
 * visualization the tree shows, and changing it rebuilds the LayerTreeModel. Each command resolves
 * the selected node's LayerTreeNode tag to a VisualElement and passes it to the save, export,
 * zoom, link or date-change logic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Aga.Controls.Tree;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Document;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.DinaMap.Commands;
using ZenlaVo.Common.DinaMap.Data;

using Action = System.Action;
using IFramework = ZenlaVo.Common.DinaMap.Interfaces.IFramework;

namespace ZenlaVo.Common.DinaMap.WinForms.Legend.LeyendaSimple
{
    public class LayerConfiguratorPresenter
    {
        #region Messages

        /// <summary>
        /// Default Spanish texts for the header and the dialogs. They are writable statics rather
        /// than const, and the static constructor passes this type to Helpers.TranslateMessages
        /// before any instance reads them.
        /// </summary>
        static string MSG_Layers = "Capas",
                    MSG_LayersOf = "Capas de",
                    MSG_CantObtainLayerExtension = "No se puede obtener la extensión de la capa solicitada",
                    MSG_LayerIsLinked = "La capa seleccionada ya está siendo visualizada en otra fecha.",
                    MSG_AllGroupLayersAreLinked = "Todas las capas del grupo ya se visualizan en otra fecha",
                    MSG_Confirm = "Confirme que desea continuar.";

        /// <summary>
        /// Runs once per process, before the first instance is created or any static member is
        /// used, so the message fields are set up by the time a handler shows them.
        /// </summary>
        static LayerConfiguratorPresenter()
        {
            Helpers.TranslateMessages<LayerConfiguratorPresenter>();
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Keeps only the collaborators that later handlers call, wires every handler, and ends
        /// with OnSelectedVisualizationChanged so the tree matches the document's current
        /// selection. When the document has no selected visualization, both that and
        /// activeVisualization are null, the call returns early, and model stays null.
        /// </summary>
        public LayerConfiguratorPresenter(ControlLayerConfigurator controlLayer, Document document, CommandNewVectorLayer commandNewVectorLayer, CommandOpenVectorLayer commandOpenVectorLayer, CommandOpenRasterLayer commandOpenRasterLayer, CommandShowProperties commandShowProperties, CommandSaveViewConfig commandSaveViewConfig, IVisualElementEditor visualElementEditor, ILayerMetadataEditor layerMetadataEditor, ILayerIO layerIO, IExportEntities exportEntities, ILayerMetadataIO layerMetadataIO, ISelectProviderLayers selectProviderLayers, ISelectDate selectDate, IFramework framework)
        {
            this.controlLayer = controlLayer;
            this.document = document;
            this.commandSaveViewConfig = commandSaveViewConfig;
            this.visualElementEditor = visualElementEditor;
            this.layerIO = layerIO;
            this.exportEntities = exportEntities;
            this.selectDate = selectDate;
            // The preferences manager is read on each tree selection for the legend-activation
            // switch, and both managers are handed to every new LayerTreeModel.
            preferencesManager = framework.PreferencesManager;
            this.dataSourceManager = framework.DataSourceManager;

            controlLayer.LayerRemoved += controlLayer_RemoveLayer;
            controlLayer.ZoomToVectorLayer += controlLayer_ZoomToVectorLayer;
            controlLayer.ZoomToRasterLayer += controlLayer_ZoomToRasterLayer;
            controlLayer.LayerEnabledChanged += controlLayer_EnabledChanged;
            controlLayer.SaveConfig += controlLayer_SaveConfig;
            controlLayer.Save += controlLayer_Save;
            controlLayer.SaveAs += controlLayer_SaveAs;
            controlLayer.ExportToShape += controlLayer_ExportToShape;
            controlLayer.ExportSelectionToShape += controlLayer_ExportSelectionToShape;
            controlLayer.ExportToKML += controlLayer_ExportToKML;
            controlLayer.ExportSelectionToKML += controlLayer_ExportSelectionToKML;
            controlLayer.ExportToCroquisWKT += controlLayer_ExportToCroquisWKT;
            controlLayer.ExportSelectionToCroquisWKT += controlLayer_ExportSelectionToCroquisWKT;
            controlLayer.LinkVectorLayer += controlLayer_LinkVectorLayer;
            controlLayer.ChangeDateVectorLayer += controlLayer_ChangeDateVectorLayer;

            treeView = controlLayer.TreeView;
            // With single selection, every command handler can treat treeView.SelectedNode as its
            // one target.
            treeView.SelectionMode = TreeSelectionMode.Single;
            treeView.SelectionChanged += treeView_SelectionChanged;
            // Both events share one handler, which reads e.Node.IsExpanded to tell which of the
            // two happened.
            treeView.Collapsed += treeView_ExpandedCollapsed;
            treeView.Expanded += treeView_ExpandedCollapsed;

            document.VectorProviderAdded += VectorProviderAdded;
            document.VectorLayerAdded += VectorLayerAdded;
            document.VectorLayerRemoved += VectorLayerRemoved;

            document.RasterLayerAdded += RasterLayerAdded;
            document.RasterLayerRemoved += RasterLayerRemoved;
            document.GuideLayerChanged += GuideLayerChanged;

            document.SelectedVectorLayerChanged += SelectedVectorLayerChanged;

            document.SelectedVisualizationChanged += SelectedVisualizationChanged;
            document.VectorLayerDateChanged += document_VectorLayerDateChanged;
            document.VisualizationExtensionChanged += VisualizationExtensionChanged;
            document.VisualizationNameChanged += VisualizationNameChanged;
            // A group change is routed to the name handler because that handler only rewrites the
            // header label for the active visualization.
            document.VisualizationGroupChanged += VisualizationNameChanged;

            document.VisualizationLayerAdded += VisualizationLayerAdded;
            document.VisualizationLayerRemoved += VisualizationLayerRemoved;
            document.VisualizationLayerNameChanged += VisualizationLayerNameChanged;
            document.VisualizationLayerVisibleChanged += VisualizationLayerVisibleChanged;
            document.VisualizationLayerEnabledChanged += VisualizationLayerEnabledChanged;

            // Builds the initial model the same way a later selection change would; the
            // early-return check inside relies on activeVisualization still being null here.
            OnSelectedVisualizationChanged();
        }
        #endregion

        #region Events
        /// <summary>
        /// The document handlers below only unpack their event arguments and forward them to the
        /// On… methods, which do the thread marshalling and the tree work.
        /// </summary>
        void VectorProviderAdded(object sender, VectorProviderEventArgs e)
        {
            OnVectorProviderAdded();
        }

        void VectorLayerAdded(object sender, VectorLayerEventArgs e)
        {
            OnVectorLayerAdded(e.Layer);
        }

        void VectorLayerRemoved(object sender, VectorLayerEventArgs e)
        {
            OnVectorLayerRemoved(e.Layer);
        }

        void RasterLayerAdded(object sender, RasterLayerEventArgs e)
        {
            OnRasterLayerAdded(e.Layer);
        }

        void RasterLayerRemoved(object sender, RasterLayerEventArgs e)
        {
            OnRasterLayerRemoved(e.Layer);
        }

        void GuideLayerChanged(object sender, EventArgs e)
        {
            OnGuideLayerChanged();
        }

        void SelectedVectorLayerChanged(object sender, EventArgs e)
        {
            OnSelectedVectorLayerChanged();
        }

        void SelectedVisualizationChanged(object sender, EventArgs e)
        {
            OnSelectedVisualizationChanged();
        }

        void VisualizationExtensionChanged(object sender, VisualizationExtensionChangeEventArgs e)
        {
            OnVisualizationExtensionChanged();
        }

        void VisualizationNameChanged(object sender, VisualizationEventArgs e)
        {
            OnVisualizationNameChanged(e.Visualization);
        }

        void VisualizationLayerAdded(object sender, VisualElementEventArgs e)
        {
            OnVisualizationLayerAdded(e.VisualElement);
        }

        void VisualizationLayerRemoved(object sender, VisualElementEventArgs e)
        {
            OnVisualizationLayerRemoved(e.VisualElement);
        }

        void VisualizationLayerNameChanged(object sender, VisualElementEventArgs e)
        {
            OnVisualizationLayerNameChanged(e.VisualElement);
        }

        void VisualizationLayerVisibleChanged(object sender, VisualElementEventArgs e)
        {
            OnVisualizationLayerVisibleChanged(e.VisualElement);
        }

        void VisualizationLayerEnabledChanged(object sender, VisualElementEventArgs e)
        {
            OnVisualizationLayerEnabledChanged(e.VisualElement);
        }

        /// <summary>
        /// A date change is not traced to one node; the whole top node's children are refreshed
        /// instead.
        /// </summary>
        void document_VectorLayerDateChanged(object sender, VectorLayerEventArgs e)
        {
            RefreshTree();
        }
        #endregion

        #region RaiseEvents
        /// <summary>
        /// Has no InvokeRequired check of its own because RefreshTree marshals itself onto the UI
        /// thread.
        /// </summary>
        void OnVectorProviderAdded()
        {
            if (activeVisualization == null)
                return;

            RefreshTree();
        }

        void OnVectorLayerAdded(VectorLayer layer)
        {
            // BeginInvoke posts the call asynchronously and returns, so the thread raising the
            // document event is not blocked; the re-entered call passes the same layer and
            // continues past this check on the UI thread.
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action<VectorLayer>)OnVectorLayerAdded, new object[] { layer });
                return;
            }

            // Layers that arrive while the document is loading its settings or its visualization
            // settings are not given visual elements here.
            if (document.LoadingSettings || document.LoadingVisualizationSettings)
                return;

            if (activeVisualization == null)
                return;

            // Ordinary layers get a visual element in every visualization, while link layers go
            // only into the active one. For example, with three visualizations a plain layer
            // produces three VisualVectorLayer objects and a link layer produces one.
            foreach (Visualization visual in document.Visualizations.Where((visual => !layer.IsLink || visual == activeVisualization)))
                AddVectorLayer(visual, layer);
        }

        void OnVectorLayerRemoved(VectorLayer layer)
        {
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action<VectorLayer>)OnVectorLayerRemoved, new object[] { layer });
                return;
            }

            if (activeVisualization == null)
                return;

            // Only the tree of the active visualization is searched, and the first node found
            // depth-first wins.
            TreeNodeAdv node = SearchILayer(layer);
            // Level counts the steps from the tree root, so only nodes at least three levels down
            // are removed; nodes nearer the root are left alone. The layer is unloaded as well
            // (unloadLayer is true).
            if (node != null && node.Level > 2) // lo busca en la visualización activa
                RemoveVisualElement(node, true);
        }

        void OnRasterLayerAdded(RasterLayer layer)
        {
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action<RasterLayer>)OnRasterLayerAdded, new object[] { layer });
                return;
            }

            // Unlike vector layers, only LoadingSettings suppresses raster insertion, and there is
            // no link filtering, so every visualization receives the raster layer.
            if (document.LoadingSettings)
                return;

            if (activeVisualization == null)
                return;

            foreach (Visualization visual in document.Visualizations)
                AddRasterLayer(visual, layer);
        }

        void OnRasterLayerRemoved(RasterLayer layer)
        {
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action<RasterLayer>)OnRasterLayerRemoved, new object[] { layer });
                return;
            }
            
            if (activeVisualization == null)
                return;

            TreeNodeAdv node = SearchILayer(layer);
            if (node != null && node.Level > 2) // lo busca en la visualización activa
                RemoveVisualElement(node, true);
        }

        void OnGuideLayerChanged()
        {
            RefreshTree();
        }

        void OnSelectedVectorLayerChanged()
        {
            RefreshTree();
        } 

        void OnSelectedVisualizationChanged()
        {
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action)OnSelectedVisualizationChanged);
                return;
            }

            // The compare stops a repeated event for the same visualization from throwing away the
            // current model and the user's expansion state.
            if (activeVisualization == document.SelectedVisualization)
                return;

            activeVisualization = document.SelectedVisualization;
            // A fresh model replaces the old one, and every node below the root is then expanded.
            treeView.Model = model = new LayerTreeModel(treeView, activeVisualization, dataSourceManager, preferencesManager);
            LayerTreeModel.Expand(treeView.Root);

            if (activeVisualization != null)
            {
                VisualElement element = GetVisualElementToSelect();
                // Assigning SelectedNode fires treeView_SelectionChanged, which writes the element
                // back to the document and the visualization and opens it in the editor.
                if (element != null)
                    treeView.SelectedNode = SearchVisualElement(element);
            }

            // Also refreshes the tree when a visualization is active (see SetLabelHead).
            SetLabelHead();
        }

        void OnVisualizationExtensionChanged()
        {
            RefreshTree();
        }

        void OnVisualizationNameChanged(Visualization visualization)
        {
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action<Visualization>)OnVisualizationNameChanged, new object[] { visualization });
                return;
            }

            // Name and group changes of other visualizations are ignored because only the active
            // one's name appears in the header.
            if (visualization == activeVisualization)
                SetLabelHead();
        }

        void OnVisualizationLayerAdded(VisualElement visualElement)
        {
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action<VisualElement>)OnVisualizationLayerAdded, new object[] { visualElement });
                return;
            }

            if (visualElement.Visualization != activeVisualization)
                return;

            // Refreshing the parent's children makes the new element appear in place. If the
            // parent has no node in the tree, nothing is refreshed.
            VisualElement parent = visualElement.Parent;
            TreeNodeAdv node = SearchVisualElement(parent);
            if (node != null)
                model.RefreshChildren(node);
        }

        void OnVisualizationLayerRemoved(VisualElement visualElement)
        {
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action<VisualElement>)OnVisualizationLayerRemoved, new object[] { visualElement });
                return;
            }

            if (visualElement.Visualization != activeVisualization)
                return;

            // Removal refreshes from the top node instead of the parent, because the removed
            // element can no longer be found through SearchVisualElement.
            RefreshTree();
        }

        void OnVisualizationLayerNameChanged(VisualElement visualElement)
        {
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action<VisualElement>)OnVisualizationLayerNameChanged, new object[] { visualElement });
                return;
            }

            if (visualElement.Visualization != activeVisualization)
                return;

            TreeNodeAdv node = SearchVisualElement(visualElement);
            if (node != null)
            {
                // After the node is redrawn, the element is handed to the editor again so it shows
                // the changed name.
                model.NodeChanged(node);
                visualElementEditor.Edit(visualElement);
            }
        }

        void OnVisualizationLayerVisibleChanged(VisualElement visualElement)
        {
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action<VisualElement>)OnVisualizationLayerVisibleChanged, new object[] { visualElement });
                return;
            }

            if (visualElement.Visualization != activeVisualization)
                return;

            TreeNodeAdv node = SearchVisualElement(visualElement);
            if (node != null)
                model.NodeChanged(node);
        }

        void OnVisualizationLayerEnabledChanged(VisualElement visualElement)
        {
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action<VisualElement>)OnVisualizationLayerEnabledChanged, new object[] { visualElement });
                return;
            }

            if (visualElement.Visualization != activeVisualization)
                return;

            TreeNodeAdv node = SearchVisualElement(visualElement);
            if (node != null)
                model.RefreshChildren(node.Parent);
        }
        #endregion

        #region Update Tree
        /// <summary>
        /// Chooses the element to highlight after a visualization switch, so the tree does not
        /// contradict the document's selected vector layer. With no remembered selection, it uses
        /// the visual element of the document's selected layer, or null. If the visualization
        /// remembers layer A while the document has layer B selected, it returns null. Otherwise it
        /// returns the remembered element. Requires activeVisualization to be non-null.
        /// </summary>
        VisualElement GetVisualElementToSelect()
        {
            VectorLayer layer = document.SelectedVectorLayer;
            VisualElement selected = activeVisualization.SelectedVisualElement;

            if (selected == null)
            {
                if (layer != null)
                    return activeVisualization.SearchVectorLayer(layer);
                return null;
            }

            if (selected is VisualVectorLayer && layer != null && ((VisualVectorLayer)selected).Layer != layer)
                return null;

            return selected;
        }

        void SetLabelHead()
        {
            if (activeVisualization == null)
            {
                controlLayer.Text = MSG_Layers;
                return;
            }

            // The visualization's ToString supplies the name, giving "Capas de" followed by a
            // space and that text.
            controlLayer.Text = MSG_LayersOf + " " + activeVisualization;
            RefreshTree();
        }

        void RefreshTree()
        {
            if (controlLayer.InvokeRequired)
            {
                controlLayer.BeginInvoke((Action)RefreshTree);
                return;
            }

            // Only the first top-level node is refreshed; any further top-level nodes are left
            // untouched, and an empty tree is a no-op.
            ReadOnlyCollection<TreeNodeAdv> nodes = treeView.Root.Children;
            if (nodes.Any())
                model.RefreshChildren(nodes[0]);
        }
        #endregion

        #region Tasks

        /// <summary>
        /// Decides which group receives the new visual layer. In the active visualization this
        /// follows the tree selection: nothing or the visualization node selected means the
        /// VectorLayers root; a group node means that group; any other node means its parent's
        /// group. Other visualizations always use their VectorLayers root.
        /// </summary>
        void AddVectorLayer(Visualization visual, VectorLayer layer)
        {
            VisualGroup parent; //Grupo en el que el nuevo elemento se insertará.

            if (visual == activeVisualization) //solo se considera la selección en la visualización activa.
            {
                TreeNodeAdv selectedNode = treeView.SelectedNode;
                if (selectedNode == null || IsVisualization(selectedNode))
                    parent = activeVisualization.VectorLayers;
                else
                {
                    if (!IsGroup(selectedNode))
                        selectedNode = selectedNode.Parent;

                    if (selectedNode == null)
                        return;

                    parent = GetVisualElement<VisualGroup>(selectedNode);
                    // A group outside the vector tree, such as the raster root or one of its
                    // subgroups, is replaced by the VectorLayers root. So adding a vector layer
                    // while a raster group is selected puts it at the top of the vector layers.
                    if (parent.RootGroup != activeVisualization.VectorLayers)
                        parent = activeVisualization.VectorLayers;
                }
            }
            else //capas vectoriales a otras visualizaciones no seleccionadas.
                parent = visual.VectorLayers;

            var vectorLayer = new VisualVectorLayer(visual, layer); //capa visual
            // The guide layer ignores the chosen parent: it is forced visible and inserted at
            // index 0 of the root VectorLayers group.
            if (layer == document.GuideLayer)
            {
                vectorLayer.Visible = true;
                visual.VectorLayers.Insert(0, vectorLayer);
                return;
            }

            // A link layer is placed right after the layer it links, inside that layer's group.
            // The link is made visible and the original is hidden, so only one of the pair is
            // drawn. If the linked layer isn't found, the link is added like an ordinary layer.
            if (layer.IsLink)
            {
                VisualElement linked = visual.VectorLayers.SearchLayer(layer.LinkedLayer);
                if (linked != null)
                {
                    vectorLayer.Visible = true;
                    linked.Visible = false;
                    parent = linked.Parent;
                    parent.Insert(linked.Index + 1, vectorLayer);
                    // This search covers only the active tree, which is enough because
                    // OnVectorLayerAdded sends link layers only to the active visualization.
                    treeView.SelectedNode = SearchVisualElement(vectorLayer);
                    return;
                }
            }
            // A new layer takes its group's visibility, so adding it to a hidden group keeps it
            // hidden.
            vectorLayer.Visible = parent.Visible;
            parent.Add(vectorLayer);
        }

        /// <summary>
        /// Uses the same parent selection as AddVectorLayer, with the RasterLayers root in place of
        /// VectorLayers and no guide or link handling.
        /// </summary>
        void AddRasterLayer(Visualization visual, RasterLayer layer)
        {
            VisualGroup parent;

            if (visual == activeVisualization)
            {
                TreeNodeAdv selectedNode = treeView.SelectedNode;
                if (selectedNode == null || IsVisualization(selectedNode))
                    parent = activeVisualization.RasterLayers;
                else
                {
                    if (!IsGroup(selectedNode))
                        selectedNode = selectedNode.Parent;

                    if (selectedNode == null)
                        return;

                    parent = GetVisualElement<VisualGroup>(selectedNode);
                    if (parent.RootGroup != activeVisualization.RasterLayers)
                        parent = activeVisualization.RasterLayers;
                }
            }
            else
                parent = visual.RasterLayers;

            var rasterLayer = new VisualRasterLayer(visual, layer) { Visible = parent.Visible };
            parent.Add(rasterLayer);
        }

        void treeView_SelectionChanged(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = treeView.SelectedNode;
            if (activeVisualization == null || selectedNode == null)
                return;

            VisualElement element = GetVisualElement(selectedNode);

            // The preference is read on each selection, so changing it takes effect without
            // rebuilding the tree.
            bool activarCapaGenerico = !preferencesManager.Preferences.Advanced.LegendDisableActivateVectorLayer; //Habilita el cambio de capa activa por selección manual en la leyenda.

            // A vector layer becomes the document's selected layer only if it is enabled and the
            // preference allows it. Tables and raster layers are forwarded to their own document
            // properties. Other elements, such as groups, change only the visualization's
            // remembered selection.
            if (element is VisualVectorLayer && element.Enabled && activarCapaGenerico)
                document.SelectedVectorLayer = ((VisualVectorLayer)element).Layer;
            else if (element is VisualTable)
                document.SelectedTable = element as VisualTable;   
            else if (element is VisualRasterLayer)
                document.SelectedRasterLayer = ((VisualRasterLayer)element).Layer;

            activeVisualization.SelectedVisualElement = element;
            // The editor call is handed to Helpers.BeginThread together with the element instead
            // of being made inline in this handler.
            Helpers.BeginThread(
                (visualElement) =>
                    {
                        visualElementEditor.Edit(visualElement);
                    },
                element);
        }

        void treeView_ExpandedCollapsed(object sender, TreeViewAdvEventArgs e)
        {
            if (activeVisualization == null)
                return;

            if (e.Node == null)
                return;

            if (e.Node.Tag == null)
                return;

            // The expansion state is written back to the VisualGroup, so it travels with the
            // visualization. Non-group nodes are ignored.
            var visualGroup = GetVisualElement(e.Node) as VisualGroup;
            if (visualGroup != null)
                visualGroup.Collapsed = !e.Node.IsExpanded;
        }

        void controlLayer_RemoveLayer(object sender, EventArgs e)
        {
            var visualLayer = GetVisualElement(treeView.SelectedNode) as VisualVectorLayer;
            if (visualLayer == null)
                return;
            VectorLayer layer = visualLayer.Layer;
            // Only link layers are removed here; for any other selected vector layer the command
            // does nothing.
            if (layer.LinkedLayer == null)
                return;
            // Removes and unloads the visual element for this link layer in every visualization
            // that holds one, not only the active tree.
            foreach (VisualVectorLayer vlayer in document.Visualizations.Select(visual => visual.SearchVectorLayer(layer)).Where(vlayer => vlayer != null))
                vlayer.Remove(true);
        }

        void controlLayer_LinkVectorLayer(object sender, EventArgs e)
        {
            TreeNodeAdv node = treeView.SelectedNode;

            if (node != null)
                LinkVectorLayer(GetVisualElement(node));
        }

        void controlLayer_ChangeDateVectorLayer(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node == null)
                return;
            ChangeDate(GetVisualElement(node));
            // The node is redrawn whether or not the date dialog was confirmed.
            model.NodeChanged(node);
        }

        void controlLayer_ZoomToVectorLayer(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node == null)
                return;
            var visualLayer = GetVisualElement(node) as VisualVectorLayer;
            if (visualLayer != null)
            {
                // The extent is requested in the document's SRID, and a null result means it could
                // not be obtained.
                var extension = visualLayer.Layer.GetExtension(document.SRID);
                if (extension != null)
                {
                    // Grows the box by 4% of its width and height before zooming, so the layer
                    // doesn't touch the view edges. For example, a 1000 × 500 extent calls
                    // Inflate(40, 20).
                    extension.Inflate(extension.Width * 0.04, extension.Height * 0.04);
                    activeVisualization.CurrentExtension = new BoxEntity(document.SRID, extension);
                }
                else
                    Util.ErrorMsg(MSG_CantObtainLayerExtension);
            }
        }

        void controlLayer_ZoomToRasterLayer(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node == null)
                return;
            var visualLayer = GetVisualElement(node) as VisualRasterLayer;
            if (visualLayer != null)
            {
                var extension = visualLayer.Layer.GetExtension(document.SRID);
                if (extension != null)
                {
                    // Same 4% inflation as the vector zoom, applied to the raster layer's extent.
                    extension.Inflate(extension.Width * 0.04, extension.Height * 0.04);
                    activeVisualization.CurrentExtension = new BoxEntity(document.SRID, extension);
                }
                else
                    Util.ErrorMsg(MSG_CantObtainLayerExtension);
            }
        }

        void controlLayer_EnabledChanged(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;

            // The visualization node itself cannot be toggled; any other node flips its element's
            // Enabled flag.
            if (node != null && !IsVisualization(node))
            {
                var element = GetVisualElement(node);
                element.Enabled = !element.Enabled;
            }
        }

        void controlLayer_SaveConfig(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            // The view configuration is saved only when the visualization node is the selection;
            // other nodes ignore this command.
            if (node != null && IsVisualization(node))
                commandSaveViewConfig.Execute();
        }

        /// <summary>
        /// The save and export handlers follow one pattern: take the selected node, skip when there
        /// is none, and pass its element on. The called method ignores elements of the wrong kind.
        /// </summary>
        void controlLayer_Save(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node != null)
                Save(GetVisualElement(node));
        }

        void controlLayer_SaveAs(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node != null)
                SaveAs(GetVisualElement(node));
        }

        void controlLayer_ExportToShape(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node != null)
                ExportToShape(GetVisualElement(node));
        }

        void controlLayer_ExportSelectionToShape(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node != null)
                ExportSelectionToShape(GetVisualElement(node));
        }

        void controlLayer_ExportToKML(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node != null)
                ExportToKML(GetVisualElement(node));
        }

        void controlLayer_ExportSelectionToKML(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node != null)
                ExportSelectionToKML(GetVisualElement(node));
        }

        void controlLayer_ExportToCroquisWKT(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node != null)
                ExportToCroquisWKT(GetVisualElement(node));
        }

        void controlLayer_ExportSelectionToCroquisWKT(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (node != null)
                ExportSelectionToCroquisWKT(GetVisualElement(node));
        }

        /// <summary>
        /// Recursive save. A vector layer saves itself, a visualization saves through its
        /// VectorLayers group, and a group saves each child in turn, so nested groups are walked
        /// all the way down. Raster layers and other elements are skipped.
        /// </summary>
        static void Save(VisualElement element)
        {
            var vectorLayer = element as VisualVectorLayer;
            if (vectorLayer != null)
                vectorLayer.Layer.Save();
            else
            {
                // Visualization is tested before VisualGroup, so a visualization's raster layers
                // are never reached by this save.
                var visual = element as Visualization;
                if (visual != null)
                    Save(visual.VectorLayers);
                else
                {
                    var group = element as VisualGroup;
                    if (group != null)
                        foreach (VisualElement child in group)
                            Save(child);
                }
            }
        }

        void SaveAs(VisualElement element)
        {
            var vectorLayer = element as VisualVectorLayer;
            // Only vector layers can be saved under a new name; layerIO is passed so the layer can
            // use it for the save.
            if (vectorLayer != null)
                vectorLayer.Layer.SaveAs(layerIO);
        }

        void ExportToShape(VisualElement element)
        {
            var vectorLayer = element as VisualVectorLayer;
            // The whole-layer exports pass null as the entity list, while the Selection variants
            // below pass the layer's selected entities.
            if (vectorLayer != null)
                exportEntities.ExportToShape(vectorLayer.Layer, null);
        }

        void ExportSelectionToShape(VisualElement element)
        {
            var vectorLayer = element as VisualVectorLayer;
            if (vectorLayer != null)
                exportEntities.ExportToShape(vectorLayer.Layer, vectorLayer.Layer.Selection.GetEntities());
        }

        void ExportToKML(VisualElement element)
        {
            var vectorLayer = element as VisualVectorLayer;
            if (vectorLayer != null)
                exportEntities.ExportToKML(vectorLayer.Layer, null);
        }

        void ExportSelectionToKML(VisualElement element)
        {
            var vectorLayer = element as VisualVectorLayer;
            if (vectorLayer != null)
                exportEntities.ExportToKML(vectorLayer.Layer, vectorLayer.Layer.Selection.GetEntities());
        }

        void ExportToCroquisWKT(VisualElement element)
        {
            var vectorLayer = element as VisualVectorLayer;
            if (vectorLayer != null)
                exportEntities.ExportToCroquisWKT(vectorLayer.Layer, null);
        }

        void ExportSelectionToCroquisWKT(VisualElement element)
        {
            var vectorLayer = element as VisualVectorLayer;
            if (vectorLayer != null)
                exportEntities.ExportToCroquisWKT(vectorLayer.Layer, vectorLayer.Layer.Selection.GetEntities());
        }

        /// <summary>
        /// Creates date-bound links. For one layer, it must support temporality and must not itself
        /// be a link. If another layer in the same group already links to it, the user must confirm
        /// first. A date dialog with no preset follows, and a null date means cancel. For a group,
        /// every qualifying direct child that isn't already linked in the group gets a link with
        /// one shared date.
        /// </summary>
        void LinkVectorLayer(VisualElement element)
        {
            var visualLayer = element as VisualVectorLayer;
            if (visualLayer != null)
            {
                var layer = visualLayer.Layer;
                if (layer.SupportsTemporality && !layer.IsLink)
                {
                    if (LayerIsLinkedInGroup(visualLayer.Parent, layer))
                        if (!Util.OKCancelMsg(MSG_LayerIsLinked + "\n" + MSG_Confirm))
                            return;

                    DateTime? date = selectDate.SelectDate(null);
                    if (date != null)
                        document.AddLinkToLayer(layer, date);
                }
            }
            else
            {
                var visualGroup = element as VisualGroup;
                if (visualGroup != null)
                {
                    IEnumerable<ILayer> layers = GetILayers(visualGroup);
                    var vectorList = layers.Cast<VectorLayer>()
                                           .Where((layer) => layer.SupportsTemporality && !layer.IsLink && !ContainsLinkedLayer(layers, layer)).ToArray();

                    if (!vectorList.Any())
                    {
                        Util.ErrorMsg(MSG_AllGroupLayersAreLinked);
                        return;
                    }

                    DateTime? date = selectDate.SelectDate(null);
                    if (date != null)
                        foreach (VectorLayer layer in vectorList)
                            document.AddLinkToLayer(layer, date);
                }
            }
        }

        /// <summary>
        /// Checks only the direct children of the group, via GetILayers.
        /// </summary>
        static bool LayerIsLinkedInGroup(VisualGroup group, VectorLayer layer)
        {
            return ContainsLinkedLayer(GetILayers(group), layer);
        }

        /// <summary>
        /// True when any layer in the list links to the given layer.
        /// </summary>
        static bool ContainsLinkedLayer(IEnumerable<ILayer> list, VectorLayer layer)
        {
            return list.Cast<VectorLayer>().Any(ly => ly.LinkedLayer == layer);
        }

        /// <summary>
        /// Changes the date of existing links. A single link layer's dialog is preset to its
        /// current date. For a group, only direct children that are temporal links are updated, the
        /// dialog has no preset, and all of them receive the same date. A group with no such
        /// children shows no dialog.
        /// </summary>
        void ChangeDate(VisualElement element)
        {
            var visualLayer = element as VisualVectorLayer;
            if (visualLayer != null)
            {
                var layer = visualLayer.Layer;
                if (layer.SupportsTemporality && layer.IsLink)
                {
                    DateTime? date = selectDate.SelectDate(layer.Date);
                    // The date is written to both the visual settings and the layer, so the saved
                    // configuration and the shown data stay the same. A cancelled dialog leaves
                    // both as they were.
                    if (date == null)
                        return;
                    visualLayer.Settings.SetDate(date);
                    layer.Date = date;
                }
            }
            else
            {
                var visualGroup = element as VisualGroup;
                if (visualGroup != null)
                {
                    var visualVectorArray = visualGroup.OfType<VisualVectorLayer>().Where((vLayer) => vLayer.Layer.SupportsTemporality && vLayer.Layer.IsLink).ToArray();
                    if (!visualVectorArray.Any())
                        return;
                    DateTime? date = selectDate.SelectDate(null);
                    if (date == null)
                        return;
                    foreach (VisualVectorLayer visualVector in visualVectorArray)
                    {
                        visualVector.Settings.SetDate(date);
                        visualVector.Layer.Date = date;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the layers of the group's direct children only. Nested groups are not descended
        /// into, and wrappers whose Layer is null are skipped.
        /// </summary>
        static IEnumerable<ILayer> GetILayers(VisualGroup group)
        {
            var list = new List<ILayer>();
            foreach (VisualElement child in group)
            {
                if (child is VisualVectorLayer)
                {
                    var visualLayer = (VisualVectorLayer)child;
                    if (visualLayer.Layer != null)
                        list.Add(visualLayer.Layer);
                }
                else if (child is VisualRasterLayer)
                {
                    var visualLayer = (VisualRasterLayer)child;
                    if (visualLayer.Layer != null)
                        list.Add(visualLayer.Layer);
                }
            }
            return list;
        }

        /// <summary>
        /// Depth-first search over the whole tree from the root. A node matches when its vector or
        /// raster wrapper holds the same layer, and the first match is returned.
        /// </summary>
        TreeNodeAdv SearchILayer(ILayer layer)
        {
            return SearchILayer(treeView.Root, layer);
        }

        /// <summary>
        /// Each node is tested before its children, so a matching node is returned before any
        /// matching node inside it.
        /// </summary>
        static TreeNodeAdv SearchILayer(TreeNodeAdv parent, ILayer layer)
        {
            foreach (TreeNodeAdv node in parent.Children)
            {
                VisualElement element = GetVisualElement(node);
                var visualLayer = element as VisualVectorLayer;
                if (visualLayer != null && visualLayer.Layer == layer)
                    return node;

                var visualRaster = element as VisualRasterLayer;
                if (visualRaster != null && visualRaster.Layer == layer)
                    return node;

                TreeNodeAdv adv = SearchILayer(node, layer);
                if (adv != null)
                    return adv;
            }
            return null;
        }

        /// <summary>
        /// A null element returns null at once rather than walking the tree.
        /// </summary>
        TreeNodeAdv SearchVisualElement(VisualElement element)
        {
            if (element != null)
                return SearchVisualElement(treeView.Root, element);

            return null;
        }

        static TreeNodeAdv SearchVisualElement(TreeNodeAdv parent, VisualElement element)
        {
            foreach (TreeNodeAdv node in parent.Children)
            {
                if (GetVisualElement(node) == element)
                    return node;

                TreeNodeAdv adv = SearchVisualElement(node, element);
                if (adv != null)
                    return adv;
            }
            return null;
        }
        #endregion

        #region Utils
        /// <summary>
        /// Assumes every node's Tag is a LayerTreeNode; the cast throws otherwise.
        /// </summary>
        static bool IsVisualization(TreeNodeAdv node)
        {
            return ((LayerTreeNode)node.Tag).Element is Visualization;
        }

        static bool IsGroup(TreeNodeAdv node)
        {
            return ((LayerTreeNode)node.Tag).Element is VisualGroup;
        }

        /// <summary>
        /// The cast throws InvalidCastException when the element is not a T.
        /// </summary>
        static T GetVisualElement<T>(TreeNodeAdv node) where T : VisualElement
        {
            return (T)((LayerTreeNode)node.Tag).Element;
        }

        /// <summary>
        /// Null-tolerant form, so handlers can pass treeView.SelectedNode straight in when nothing
        /// is selected.
        /// </summary>
        static VisualElement GetVisualElement(TreeNodeAdv node)
        {
            if (node != null)
                return ((LayerTreeNode)node.Tag).Element;
            return null;
        }

        /// <summary>
        /// The unloadLayer flag is passed through to VisualElement.Remove.
        /// </summary>
        static void RemoveVisualElement(TreeNodeAdv node, bool unloadLayer)
        {
            var visual = GetVisualElement(node);
            if (visual != null)
                visual.Remove(unloadLayer);
        }
        #endregion

        #region Fields
        readonly ControlLayerConfigurator controlLayer;
        readonly Document document;
        readonly CommandSaveViewConfig commandSaveViewConfig;
        readonly IVisualElementEditor visualElementEditor;
        readonly ILayerIO layerIO;
        readonly IExportEntities exportEntities;
        readonly ISelectDate selectDate;
        readonly IPreferencesManager preferencesManager;
        readonly IDataSourceManager dataSourceManager;

        /// <summary>
        /// Taken from the control once in the constructor; every later selection and search goes
        /// through it.
        /// </summary>
        readonly TreeViewAdv treeView;
        /// <summary>
        /// Replaced by a new LayerTreeModel each time the active visualization changes, and stays
        /// null until the first visualization is shown.
        /// </summary>
        LayerTreeModel model;
        /// <summary>
        /// The visualization the tree currently shows. It is compared with
        /// document.SelectedVisualization to skip redundant rebuilds, and most handlers check it
        /// before acting.
        /// </summary>
        Visualization activeVisualization;
        #endregion
    }
}
