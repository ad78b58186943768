/*
 * Keeps a layer tree (the legend) in step with the document's selected view and turns the legend
 * control's commands and drags into changes on the document, its views and their layers. Document
 * and data-source events reach private On… handlers, which hop onto the control's UI thread and
 * then refresh the tree model or single nodes. User actions read the tree's selected node, unwrap
 * its VisualElement from the node's LayerTreeNode tag, and act on the layer, group or view. The
 * active view and its LayerTreeModel are replaced together whenever the selected view changes. The
 * constructor subscribes every handler first and then builds the initial tree.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.Legend.Leyenda
{
    using Aga.Controls.Tree;
    using ZenlaVo.Common.DinaMap.Commands;
    using ZenlaVo.Common.DinaMap.Data;
    using ZenlaVo.Common.DinaMap.DocumentModel;
    using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
    using ZenlaVo.Common.DinaMap.Interfaces;
    using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
    using ZenlaVo.Common.DinaMap.Preferences;
    using ZenlaVo.Common.DinaMap.ViewOperations;
    using ZenlaVo.Common.DinaMap.WinForms.Commands.Document;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Edit;
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.Types.Providers;
    using ZenlaVo.Common.Vector.StdLocalGPXSource;
    using AutoWaitCursor = Bratetia.AutoWaitCursor;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows.Forms;
    using System.Linq;

    /// <summary>
    /// Presenter between a ControlLayerConfigurator, its TreeViewAdv and the Document; all tree
    /// lookups go through node tags holding LayerTreeNode objects.
    /// </summary>
    public class LayerConfiguratorPresenter
    {
        /// <summary>
        /// Takes every collaborator ready-made and reads the preferences and data-source managers
        /// from the framework before wiring events. It ends by building the tree, so every handler
        /// is in place before the first tree model exists.
        /// </summary>
        public LayerConfiguratorPresenter(ControlLayerConfigurator controlLayer, Document document, CommandNewVectorLayer commandNewVectorLayer, CommandOpenVectorLayer commandOpenVectorLayer, CommandOpenRasterLayer commandOpenRasterLayer, CommandShowProperties commandShowProperties, CommandSaveViewConfig commandSaveViewConfig, CommandShowThematicLegend commandShowThematicLegend, IVisualElementEditor visualElementEditor, ILayerMetadataEditor layerMetadataEditor, ILayerIO layerIO, IExportEntities exportEntities, ILayerMetadataIO layerMetadataIO, ISelectProviderLayers selectProviderLayers, ISelectDate selectDate, IFramework framework, GeometryEdit geometryEdit)
        {
            this.controlLayer = controlLayer;
            this.document = document;
            this.commandNewVectorLayer = commandNewVectorLayer;
            this.commandOpenVectorLayer = commandOpenVectorLayer;
            this.commandOpenRasterLayer = commandOpenRasterLayer;
            this.commandShowProperties = commandShowProperties;
            this.commandShowThematicLegend = commandShowThematicLegend;
            this.layerMetadataEditor = layerMetadataEditor;
            this.layerMetadataIO = layerMetadataIO;
            this.selectProviderLayers = selectProviderLayers;
            this.selectDate = selectDate;
            this.framework = framework;
            this.geometryEdit = geometryEdit;
            this.commandSaveViewConfig = commandSaveViewConfig;
            this.visualElementEditor = visualElementEditor;
            this.layerIO = layerIO;
            this.exportEntities = exportEntities;

            this.preferencesManager = framework.PreferencesManager;
            this.dataSourceManager = framework.DataSourceManager;

            // The control's Limited flag follows the preference FunctionalLimitation as read once
            // here; later preference changes do not reach it.
            controlLayer.Limited = this.preferencesManager.FunctionalLimitation;
            controlLayer.LayerCreated += this.controlLayer_NewLayer;
            controlLayer.LayerOpen += this.controlLayer_OpenLayer;
            controlLayer.ReselectVectorLayers += this.controlLayer_ReselectVectorLayers;
            controlLayer.ConfigureLayer += this.controlLayer_ConfigureLayer;
            controlLayer.GroupCreated += this.controlLayer_CreateLayerGroup;
            controlLayer.GroupDeleted += this.controlLayer_GroupDeleted;
            controlLayer.LayerRemoved += this.controlLayer_RemoveLayer;
            controlLayer.AllLayersRemoved += this.controlLayer_RemoveAllLayers;
            controlLayer.ShowProperties += this.controlLayer_ShowProperties;
            controlLayer.ShowThematicLegend += this.controlLayer_ShowThematicLegend;
            controlLayer.UnloadFile += this.controlLayer_UnloadFile;
            controlLayer.ZoomToVectorLayer += this.controlLayer_ZoomToVectorLayer;
            controlLayer.ZoomToRasterLayer += this.controlLayer_ZoomToRasterLayer;
            controlLayer.LayerEnabledChanged += this.controlLayer_EnabledChanged;
            controlLayer.SaveConfig += this.controlLayer_SaveConfig;
            controlLayer.Save += this.controlLayer_Save;
            controlLayer.SaveAs += this.controlLayer_SaveAs;
            controlLayer.ImportGPX += this.controlLayer_ImportGPX;
            controlLayer.ExportToShape += this.controlLayer_ExportToShape;
            controlLayer.ExportSelectionToShape += this.controlLayer_ExportSelectionToShape;
            controlLayer.ExportToKML += this.controlLayer_ExportToKML;
            controlLayer.ExportSelectionToKML += this.controlLayer_ExportSelectionToKML;
            controlLayer.ExportToCroquisWKT += this.controlLayer_ExportToCroquisWKT;
            controlLayer.ExportSelectionToCroquisWKT += this.controlLayer_ExportSelectionToCroquisWKT;
            controlLayer.SaveMetadata += this.controlLayer_SaveMetadata;
            controlLayer.LinkVectorLayer += this.controlLayer_LinkVectorLayer;
            controlLayer.ChangeDateVectorLayer += this.controlLayer_ChangeDateVectorLayer;

            // The tree allows only one selected node at a time. Every command handler below reads
            // SelectedNode as the single target and never looks at a multi-selection.
            this.treeView = controlLayer.TreeView;
            this.treeView.SelectionMode = TreeSelectionMode.Single;
            this.treeView.SelectionChanged += this.treeView_SelectionChanged;
            this.treeView.Collapsed += this.treeView_ExpandedCollapsed;
            this.treeView.Expanded += this.treeView_ExpandedCollapsed;
            // Drops are enabled so nodes can be reordered inside the tree. ItemDrag starts a move,
            // and DragOver and DragDrop decide whether it is legal and where it lands.
            this.treeView.AllowDrop = true;
            this.treeView.ItemDrag += this.treeView_ItemDrag;
            this.treeView.DragEnter += treeView_DragEnter;
            this.treeView.DragOver += this.treeView_DragOver;
            this.treeView.DragDrop += this.treeView_DragDrop;

            // Document events feed the tree. Whole-tree refreshes and per-node updates are split
            // across the handlers below according to how much of the tree a change can touch.
            document.VectorProviderAdded += this.VectorProviderAdded;
            document.VectorLayerAdded += this.VectorLayerAdded;
            document.VectorLayerRemoved += this.VectorLayerRemoved;
            document.RasterLayerAdded += this.RasterLayerAdded;
            document.RasterLayerRemoved += this.RasterLayerRemoved;
            document.GuideLayerChanged += this.GuideLayerChanged;
            document.SelectedVectorLayerChanged += this.SelectedVectorLayerChanged;
            document.SelectedVisualizationChanged += this.SelectedVisualizationChanged;
            document.VectorLayerDateChanged += this.document_VectorLayerDateChanged;
            // The data-source event carries no arguments, so its handler simply refreshes the
            // whole tree.
            dataSourceManager.DataSourcesChanged += this.dataSourceManager_DataSourcesChanged;
            document.VisualizationExtensionChanged += this.VisualizationExtensionChanged;
            document.VisualizationNameChanged += this.VisualizationNameChanged;
            // A group change reuses the name handler, which only rebuilds the header label for the
            // active view.
            document.VisualizationGroupChanged += this.VisualizationNameChanged;
            // A view opened from a file takes its name with its settings.
            document.VisualizationLoadedSettings += this.VisualizationNameChanged;
            document.VisualizationLayerAdded += this.VisualizationLayerAdded;
            document.VisualizationLayerRemoved += this.VisualizationLayerRemoved;
            document.VisualizationLayerNameChanged += this.VisualizationLayerNameChanged;
            document.VisualizationLayerVisibleChanged += this.VisualizationLayerVisibleChanged;
            document.VisualizationLayerEnabledChanged += this.VisualizationLayerEnabledChanged;

            // Builds the first tree model for the document's current view. If the document has no
            // selected view, activeVisualization is already null, so the method returns at once.
            this.OnSelectedVisualizationChanged();
        }

        /// <summary>
        /// This handler and the next ones only unpack the event arguments and forward to the
        /// matching On… method, which holds the thread hop and the filtering.
        /// </summary>
        private void VectorProviderAdded(object sender, VectorProviderEventArgs e)
        {
            this.OnVectorProviderAdded();
        }

        private void VectorLayerAdded(object sender, VectorLayerEventArgs e)
        {
            this.OnVectorLayerAdded(e.Layer);
        }

        private void VectorLayerRemoved(object sender, VectorLayerEventArgs e)
        {
            this.OnVectorLayerRemoved(e.Layer);
        }

        private void RasterLayerAdded(object sender, RasterLayerEventArgs e)
        {
            this.OnRasterLayerAdded(e.Layer);
        }

        private void RasterLayerRemoved(object sender, RasterLayerEventArgs e)
        {
            this.OnRasterLayerRemoved(e.Layer);
        }

        private void GuideLayerChanged(object sender, EventArgs e)
        {
            this.OnGuideLayerChanged();
        }

        private void SelectedVectorLayerChanged(object sender, EventArgs e)
        {
            this.OnSelectedVectorLayerChanged();
        }

        private void SelectedVisualizationChanged(object sender, EventArgs e)
        {
            this.OnSelectedVisualizationChanged();
        }

        private void VisualizationExtensionChanged(object sender, VisualizationExtensionChangeEventArgs e)
        {
            this.OnVisualizationExtensionChanged();
        }

        private void VisualizationNameChanged(object sender, VisualizationEventArgs e)
        {
            this.OnVisualizationNameChanged(e.Visualization);
        }

        private void VisualizationLayerAdded(object sender, VisualElementEventArgs e)
        {
            this.OnVisualizationLayerAdded(e.VisualElement);
        }

        private void VisualizationLayerRemoved(object sender, VisualElementEventArgs e)
        {
            this.OnVisualizationLayerRemoved(e.VisualElement);
        }

        private void VisualizationLayerNameChanged(object sender, VisualElementEventArgs e)
        {
            this.OnVisualizationLayerNameChanged(e.VisualElement);
        }

        private void VisualizationLayerVisibleChanged(object sender, VisualElementEventArgs e)
        {
            this.OnVisualizationLayerVisibleChanged(e.VisualElement);
        }

        private void VisualizationLayerEnabledChanged(object sender, VisualElementEventArgs e)
        {
            this.OnVisualizationLayerEnabledChanged(e.VisualElement);
        }

        /// <summary>
        /// Takes no sender or arguments because the data-source manager's event passes none; every
        /// data-source change redraws the tree's nodes.
        /// </summary>
        private void dataSourceManager_DataSourcesChanged()
        {
            this.RefreshTree();
        }

        /// <summary>
        /// A layer's date is shown in its node, so a date change refreshes the tree to redraw the
        /// labels.
        /// </summary>
        private void document_VectorLayerDateChanged(object sender, VectorLayerEventArgs e)
        {
            this.RefreshTree();
        }

        /// <summary>
        /// New providers matter only while a view is shown; with no active view there is no model
        /// to refresh.
        /// </summary>
        private void OnVectorProviderAdded()
        {
            if (this.activeVisualization == null)
            {
                return;
            }

            this.RefreshTree();
        }

        /// <summary>
        /// Adds a visual element for the new layer to each view of the document. A linked layer is
        /// added only to the active view, as the inner comment notes.
        /// </summary>
        private void OnVectorLayerAdded(VectorLayer layer)
        {
            // Events can arrive off the UI thread. BeginInvoke re-posts the same call
            // asynchronously on the control's thread and returns, so the tree is touched only from
            // that thread.
            if (this.controlLayer.InvokeRequired)
            {
                this.controlLayer.BeginInvoke(new Action<VectorLayer>(this.OnVectorLayerAdded), new object[] { layer });
                return;
            }

            // While the document or a view is loading its settings, the loaded settings already
            // describe which views show the layer. Adding elements here as well would create
            // duplicates.
            if (this.document.LoadingSettings || this.document.LoadingVisualizationSettings)
            {
                return;
            }

            if (this.activeVisualization == null)
            {
                return;
            }

            foreach (Visualization v in this.document.Visualizations)
            {
                // Si es una capa linkada, solo se agrega en la vista actual
                if (!layer.IsLink || (v == this.activeVisualization))
                {
                    this.AddVectorLayer(v, layer);
                }
            }
        }

        /// <summary>
        /// Removes the tree element showing a vector layer that left the document, unloading it
        /// through Remove(true).
        /// </summary>
        private void OnVectorLayerRemoved(VectorLayer layer)
        {
            if (this.controlLayer.InvokeRequired)
            {
                this.controlLayer.BeginInvoke(new Action<VectorLayer>(this.OnVectorLayerRemoved), new object[] { layer });
                return;
            }

            if (this.activeVisualization == null)
            {
                return;
            }

            // SearchILayer returns the first node, depth-first across the whole tree, whose vector
            // or raster element wraps this exact layer object; null means the active view does not
            // show it.
            TreeNodeAdv tn = this.SearchILayer(layer);
            if (tn != null)
            {
                // GetTopNodeGroup treats level 2 as the top group under the view node. Only nodes
                // deeper than that are layer elements, so the view node and the top vector and
                // raster groups are never removed here.
                if (tn.Level > 2)
                {
                    RemoveVisualElement(tn, true);
                }
            }
        }

        /// <summary>
        /// Raster counterpart of OnVectorLayerAdded. Every view gets the layer, since raster layers
        /// have no link case, and only document-wide LoadingSettings suppresses the add.
        /// </summary>
        private void OnRasterLayerAdded(RasterLayer layer)
        {
            if (this.controlLayer.InvokeRequired)
            {
                this.controlLayer.BeginInvoke(new Action<RasterLayer>(this.OnRasterLayerAdded), new object[] { layer });
                return;
            }

            if (this.document.LoadingSettings)
            {
                return;
            }

            if (this.activeVisualization == null)
            {
                return;
            }

            foreach (Visualization v in this.document.Visualizations)
            {
                this.AddRasterLayer(v, layer);
            }
        }

        /// <summary>
        /// Raster counterpart of OnVectorLayerRemoved, with the same level check against the view
        /// node and top groups.
        /// </summary>
        private void OnRasterLayerRemoved(RasterLayer layer)
        {
            if (this.controlLayer.InvokeRequired)
            {
                this.controlLayer.BeginInvoke(new Action<RasterLayer>(this.OnRasterLayerRemoved), new object[] { layer });
                return;
            }

            if (this.activeVisualization == null)
            {
                return;
            }

            TreeNodeAdv tn = this.SearchILayer(layer);
            if (tn != null)
            {
                if (tn.Level > 2)
                {
                    RemoveVisualElement(tn, true);
                }
            }
        }

        /// <summary>
        /// Changing the guide layer can change how nodes are drawn, so the whole tree is refreshed.
        /// </summary>
        private void OnGuideLayerChanged()
        {
            this.RefreshTree();
        }

        /// <summary>
        /// Refreshes the tree, then opens the element editor for the document's selected vector
        /// layer, but only when the tree has no node selected. A selection made in the tree keeps
        /// priority over one made elsewhere.
        /// </summary>
        private void OnSelectedVectorLayerChanged()
        {
            this.RefreshTree();

            // Si hay una selección no se cambia la seleccionada
            if ((this.treeView.SelectedNode != null))
            {
                return;
            }

            if (this.activeVisualization == null)
            {
                return;
            }

            // SearchVectorLayer can return null when the view does not show the selected layer.
            // The result is handed to Helpers.BeginThread with the editor call as it is.
            VisualVectorLayer vElement = this.activeVisualization.SearchVectorLayer(this.document.SelectedVectorLayer);
            Helpers.BeginThread<VisualVectorLayer>((VisualVectorLayer visualElement) => this.visualElementEditor.Edit(visualElement), vElement);
        }

        /// <summary>
        /// Swaps the tree over to the document's currently selected view, building a new
        /// LayerTreeModel for it.
        /// </summary>
        private void OnSelectedVisualizationChanged()
        {
            if (this.controlLayer.InvokeRequired)
            {
                this.controlLayer.BeginInvoke(new Action(this.OnSelectedVisualizationChanged));
                return;
            }

            // Rebuilding is skipped when the view did not change, so repeated events do not reset
            // expansion or selection.
            if (this.activeVisualization == this.document.SelectedVisualization)
            {
                return;
            }

            this.activeVisualization = this.document.SelectedVisualization;
            // The model is stored both in the tree and in this.model. Later handlers call
            // RefreshChildren and NodeChanged on this.model, so the two must always be the same
            // instance.
            this.treeView.Model = this.model = new LayerTreeModel(this.treeView, this.activeVisualization, this.dataSourceManager, this.preferencesManager);
            // The new model starts fully expanded from the root. Groups the user collapsed are
            // tracked separately in VisualGroup.Collapsed by treeView_ExpandedCollapsed.
            LayerTreeModel.Expand(this.treeView.Root);
            if (this.activeVisualization != null)
            {
                // Restores a selection for the new view. SearchVisualElement returns null when the
                // element has no node, which leaves the tree with no selection.
                var visualElementToSelect = this.GetVisualElementToSelect();
                if (visualElementToSelect != null)
                {
                    this.treeView.SelectedNode = this.SearchVisualElement(visualElementToSelect);
                }
            }

            // The header is rebuilt last so it names the view whose model is now in place.
            this.SetLabelHead();
        }

        private void OnVisualizationExtensionChanged()
        {
            this.RefreshTree();
        }

        /// <summary>
        /// The header shows the active view's text, so only changes to that view rebuild it; other
        /// views' renames are ignored.
        /// </summary>
        private void OnVisualizationNameChanged(Visualization visualization)
        {
            if (this.controlLayer.InvokeRequired)
            {
                this.controlLayer.BeginInvoke(new Action<Visualization>(this.OnVisualizationNameChanged), new object[] { visualization });
                return;
            }

            if (visualization == this.activeVisualization)
            {
                this.SetLabelHead();
            }
        }

        /// <summary>
        /// Refreshes the children of the new element's parent node so the element appears in place
        /// without rebuilding the rest of the tree.
        /// </summary>
        private void OnVisualizationLayerAdded(VisualElement visualElement)
        {
            if (this.controlLayer.InvokeRequired)
            {
                // Unlike the other handlers this uses Invoke, so the raising thread waits until
                // the tree has been refreshed before it continues.
                this.controlLayer.Invoke(new Action<VisualElement>(this.OnVisualizationLayerAdded), new object[] { visualElement });
                return;
            }

            if (visualElement.Visualization != this.activeVisualization)
            {
                return;
            }

            // If the parent has no node, for instance a group not yet shown, nothing is refreshed
            // here.
            VisualElement parent = visualElement.Parent;
            TreeNodeAdv parentNode = this.SearchVisualElement(parent);
            if (parentNode != null)
            {
                this.model.RefreshChildren(parentNode);
            }
        }

        /// <summary>
        /// Removal can reshape several levels, such as an emptied group, so the whole tree is
        /// refreshed rather than one parent.
        /// </summary>
        private void OnVisualizationLayerRemoved(VisualElement visualElement)
        {
            if (this.controlLayer.InvokeRequired)
            {
                this.controlLayer.BeginInvoke(new Action<VisualElement>(this.OnVisualizationLayerRemoved), new object[] { visualElement });
                return;
            }

            if (visualElement.Visualization != this.activeVisualization)
            {
                return;
            }

            this.RefreshTree();
        }

        /// <summary>
        /// Redraws the renamed element's node and reopens the element editor on it, so an open
        /// editor reflects the new name.
        /// </summary>
        private void OnVisualizationLayerNameChanged(VisualElement visualElement)
        {
            if (this.controlLayer.InvokeRequired)
            {
                this.controlLayer.BeginInvoke(new Action<VisualElement>(this.OnVisualizationLayerNameChanged), new object[] { visualElement });
                return;
            }

            if (visualElement.Visualization != this.activeVisualization)
            {
                return;
            }

            TreeNodeAdv node = this.SearchVisualElement(visualElement);
            if (node != null)
            {
                this.model.NodeChanged(node);
                this.visualElementEditor.Edit(visualElement);
            }
        }

        /// <summary>
        /// Visibility only changes how the node is drawn, so NodeChanged on that single node is
        /// enough.
        /// </summary>
        private void OnVisualizationLayerVisibleChanged(VisualElement visualElement)
        {
            if (this.controlLayer.InvokeRequired)
            {
                this.controlLayer.BeginInvoke(new Action<VisualElement>(this.OnVisualizationLayerVisibleChanged), new object[] { visualElement });
                return;
            }

            if (visualElement.Visualization != this.activeVisualization)
            {
                return;
            }

            TreeNodeAdv node = this.SearchVisualElement(visualElement);
            if (node != null)
            {
                this.model.NodeChanged(node);
            }
        }

        /// <summary>
        /// Enabling or disabling an element is redrawn through its parent's children; NodeChanged
        /// on the node alone is not used here.
        /// </summary>
        private void OnVisualizationLayerEnabledChanged(VisualElement visualElement)
        {
            if (this.controlLayer.InvokeRequired)
            {
                this.controlLayer.BeginInvoke(new Action<VisualElement>(this.OnVisualizationLayerEnabledChanged), new object[] { visualElement });
                return;
            }

            if (visualElement.Visualization != this.activeVisualization)
            {
                return;
            }

            TreeNodeAdv node = this.SearchVisualElement(visualElement);
            if (node != null)
            {
                this.model.RefreshChildren(node.Parent);
            }
        }

        /// <summary>
        /// Gets visual element to select
        /// </summary>
        private VisualElement GetVisualElementToSelect()
        {
            // Worked cases: no element stored in the view but document layer L selected gives L's
            // element; a group stored gives that group; a vector element for L stored with L
            // selected gives it; a vector element for M stored while L is selected gives null, so
            // no node is selected.
            var selectedVectorLayer = this.document.SelectedVectorLayer;
            var selectedVisualElement = this.activeVisualization.SelectedVisualElement;

            // If no visual element is selected then select it by document, so we can have the selected layer highlighted from start.
            if (selectedVisualElement == null)
            {
                if (selectedVectorLayer != null)
                {
                    return this.activeVisualization.SearchVectorLayer(selectedVectorLayer);
                }

                return null;
            }

            // If some visual element is selected, but it's not a vector layer return it (Only if we want to select vector layers by document).
            if (!(selectedVisualElement is VisualVectorLayer))
            {
                return selectedVisualElement;
            }

            // If some visual element is selected and it IS A VECTOR LAYER, select it only if the current visual element is not the selected layer of the document.
            if (selectedVectorLayer == null || (selectedVisualElement as VisualVectorLayer).Layer == selectedVectorLayer)
            {
                return selectedVisualElement;
            }

            return null;
        }

        /// <summary>
        /// Sets the control's title to the plain layers label when no view is active, or to the
        /// label followed by the view's ToString text. It then refreshes the tree.
        /// </summary>
        private void SetLabelHead()
        {
            if (this.activeVisualization == null)
            {
                this.controlLayer.Text = MSG_Layers;
                return;
            }

            // Example: for a view whose ToString yields "Norte", the title becomes MSG_LayersOf, a
            // space, then "Norte".
            this.controlLayer.Text = string.Concat(MSG_LayersOf, " ", this.activeVisualization.ToString());
            this.RefreshTree();
        }

        /// <summary>
        /// Refreshes everything below the first top-level node, the node under which the view's
        /// groups hang. It also hops onto the UI thread as the other handlers do.
        /// </summary>
        private void RefreshTree()
        {
            if (this.controlLayer.InvokeRequired)
            {
                this.controlLayer.BeginInvoke(new Action(this.RefreshTree));
                return;
            }

            // An empty root (no model content yet) is skipped, so calling this before a view is
            // shown is harmless.
            ReadOnlyCollection<TreeNodeAdv> children = this.treeView.Root.Children;
            if (children.Any())
            {
                this.model.RefreshChildren(children[0]);
            }
        }

        /// <summary>
        /// Chooses the group a new vector layer goes into, then adds it, with special placement for
        /// the guide layer and for links.
        /// </summary>
        private void AddVectorLayer(Visualization visual, VectorLayer layer)
        {
            VisualGroup group;

            // In the active view the target follows the tree selection: nothing or the view node
            // selected gives the root vector group; a group gives that group; a layer gives its
            // parent group.
            if (visual == this.activeVisualization)
            {
                TreeNodeAdv selectedNode = this.treeView.SelectedNode;
                if ((selectedNode == null) || IsVisualization(selectedNode))
                {
                    group = this.activeVisualization.VectorLayers;
                }
                else
                {
                    if (!IsGroup(selectedNode))
                    {
                        selectedNode = selectedNode.Parent;
                    }

                    if (selectedNode == null)
                    {
                        return;
                    }

                    // A selection in the raster branch yields a group whose RootGroup is the
                    // raster root. Such a target falls back to the root vector group, so vector
                    // layers never land among raster ones.
                    group = GetVisualElement<VisualGroup>(selectedNode);
                    if (group.RootGroup != this.activeVisualization.VectorLayers)
                    {
                        group = this.activeVisualization.VectorLayers;
                    }
                }
            }
            else
            {
                group = visual.VectorLayers;
            }

            VisualVectorLayer item = new VisualVectorLayer(visual, layer);
            // The guide layer always goes first in the root vector group and is visible, whichever
            // group was chosen above.
            if (layer == this.document.GuideLayer)
            {
                item.Visible = true;
                visual.VectorLayers.Insert(0, item);
                return;
            }

            // A link is placed right after the layer it links to, wherever that layer sits. The
            // link is shown and the original hidden, so the view shows the dated copy in the
            // original's place.
            if (layer.IsLink)
            {
                VisualElement element = visual.VectorLayers.SearchLayer(layer.LinkedLayer);
                if (element != null)
                {
                    item.Visible = true;
                    element.Visible = false;
                    group = element.Parent;
                    group.Insert(element.Index + 1, item);

                    // The new link is selected in the tree. OnVectorLayerAdded sends links only to
                    // the active view, whose tree this search walks.
                    this.treeView.SelectedNode = this.SearchVisualElement(item);
                    return;
                }
            }

            // An ordinary layer inherits its group's visibility, so adding into a hidden group
            // keeps it hidden.
            item.Visible = group.Visible;
            group.Add(item);
        }

        /// <summary>
        /// Raster counterpart of AddVectorLayer, with the same selection rules against the root
        /// raster group; it has no guide or link placement.
        /// </summary>
        private void AddRasterLayer(Visualization visual, RasterLayer layer)
        {
            VisualGroup group;

            if (visual == this.activeVisualization)
            {
                TreeNodeAdv selectedNode = this.treeView.SelectedNode;
                if ((selectedNode == null) || IsVisualization(selectedNode))
                {
                    group = this.activeVisualization.RasterLayers;
                }
                else
                {
                    if (!IsGroup(selectedNode))
                    {
                        selectedNode = selectedNode.Parent;
                    }
                    if (selectedNode == null)
                    {
                        return;
                    }

                    group = GetVisualElement<VisualGroup>(selectedNode);
                    if (group.RootGroup != this.activeVisualization.RasterLayers)
                    {
                        group = this.activeVisualization.RasterLayers;
                    }
                }
            }
            else
            {
                group = visual.RasterLayers;
            }

            VisualRasterLayer item = new VisualRasterLayer(visual, layer)
            {
                Visible = group.Visible,
            };
            group.Add(item);
        }

        /// <summary>
        /// Mirrors a tree selection into the document and the view, then opens the element editor.
        /// </summary>
        private void treeView_SelectionChanged(object sender, EventArgs e)
        {
            if ((this.activeVisualization == null) || (this.treeView.SelectedNode == null))
            {
                return;
            }

            VisualElement item = GetVisualElement(this.treeView.SelectedNode);
            // A vector layer becomes the document's selected layer only when it is enabled and the
            // advanced preference LegendDisableActivateVectorLayer is off. Otherwise it matches
            // none of the branches and the document's selection stays as it was.
            bool enableAutoSelect = !this.preferencesManager.Preferences.Advanced.LegendDisableActivateVectorLayer;
            if ((item is VisualVectorLayer && item.Enabled) && enableAutoSelect)
            {
                // If the document reports this change through SelectedVectorLayerChanged, the tree
                // still has a node selected, so OnSelectedVectorLayerChanged only refreshes and
                // does not reopen the editor.
                this.document.SelectedVectorLayer = (item as VisualVectorLayer).Layer;
            }
            else if (item is VisualTable)
            {
                this.document.SelectedTable = item as VisualTable;
            }
            else if (item is VisualRasterLayer)
            {
                this.document.SelectedRasterLayer = (item as VisualRasterLayer).Layer;
            }

            // Stored in the view so GetVisualElementToSelect can restore this selection when the
            // view is shown again.
            this.activeVisualization.SelectedVisualElement = item;

            Helpers.BeginThread<VisualElement>((VisualElement visualElement) => this.visualElementEditor.Edit(visualElement), item);
        }

        /// <summary>
        /// Saves each group's expanded state into VisualGroup.Collapsed. Nodes without a tag and
        /// elements that are not groups are ignored.
        /// </summary>
        private void treeView_ExpandedCollapsed(object sender, TreeViewAdvEventArgs e)
        {
            if (this.activeVisualization == null)
            {
                return;
            }

            if (e.Node == null)
            {
                return;
            }

            if (e.Node.Tag == null)
            {
                return;
            }

            VisualGroup element = GetVisualElement(e.Node) as VisualGroup;
            if (element != null)
            {
                element.Collapsed = !e.Node.IsExpanded;
            }
        }

        /// <summary>
        /// Creates a new group named by MSG_LayerGroup inside the selected group, or inside the
        /// parent group of a selected layer. Nothing happens when the view node or no node is
        /// selected.
        /// </summary>
        private void controlLayer_CreateLayerGroup(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if ((selectedNode == null) || IsVisualization(selectedNode))
            {
                return;
            }

            if (!IsGroup(selectedNode))
            {
                selectedNode = selectedNode.Parent;
            }

            if (selectedNode == null)
            {
                return;
            }

            VisualGroup visualElement = GetVisualElement<VisualGroup>(selectedNode);
            // The new group copies the containing group's visibility, so it matches the branch it
            // is created in.
            VisualGroup group = new VisualGroup(this.activeVisualization, MSG_LayerGroup, true, false)
            {
                Visible = visualElement.Visible,
            };
            visualElement.Add(group);
        }

        /// <summary>
        /// Removes the selected group after the user confirms; the second button is the dialog's
        /// default.
        /// </summary>
        private void controlLayer_GroupDeleted(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if ((selectedNode == null) || !IsGroup(selectedNode))
            {
                return;
            }

            VisualGroup visualElement = GetVisualElement<VisualGroup>(selectedNode);
            if (!Util.OKCancelMsg(MSG_ConfirmGroupDeletion + " " + visualElement.Name, MessageBoxDefaultButton.Button2))
            {
                return;
            }

            // The group's contents are cleared before the group itself is removed with
            // Remove(true).
            visualElement.Clear();

            visualElement.Remove(true);
        }

        /// <summary>
        /// Starts the new-vector-layer command only when the selection is empty, is the view node,
        /// or lies in the vector branch. Its top group is then the root vector group.
        /// </summary>
        private void controlLayer_NewLayer(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            // GetTopNodeGroup maps any node to its level-2 ancestor, so a layer nested three
            // groups deep still tests against the root vector group.
            if ((selectedNode == null) || IsVisualization(selectedNode) || (GetVisualElement(GetTopNodeGroup(selectedNode)) == this.activeVisualization.VectorLayers))
            {
                this.commandNewVectorLayer.Execute();
            }
        }

        /// <summary>
        /// Edits the selected vector layer's metadata; the editor returns null when nothing is to
        /// be applied.
        /// </summary>
        private void controlLayer_ConfigureLayer(object sender, EventArgs e)
        {
            if (GetVisualElement(this.treeView.SelectedNode) is VisualVectorLayer selected)
            {
                LayerMetadata metadata = this.layerMetadataEditor.Edit(selected.Layer.Metadata);

                if (metadata != null)
                {
                    selected.Layer.ChangeMetadata(metadata);
                    // The layer's metadata feeds how its node is drawn, so the tree is repainted
                    // after the change.
                    this.treeView.Invalidate(false);
                }
            }
        }

        /// <summary>
        /// Chooses between the vector and raster open commands by where the selection sits.
        /// Anything outside the vector branch, including raster groups and layers, opens a raster
        /// layer.
        /// </summary>
        private void controlLayer_OpenLayer(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if ((selectedNode == null) || IsVisualization(selectedNode) || (GetVisualElement(GetTopNodeGroup(selectedNode)) == this.activeVisualization.VectorLayers))
            {
                this.commandOpenVectorLayer.Execute();
            }
            else
            {
                this.commandOpenRasterLayer.Execute();
            }
        }

        /// <summary>
        /// Offers the remaining layers of the selected vector layer's provider and creates the ones
        /// the user picks. It needs a selected vector layer with both a layer and a provider.
        /// </summary>
        private void controlLayer_ReselectVectorLayers(object sender, EventArgs e)
        {
            if (!(GetVisualElement(this.treeView.SelectedNode) is VisualVectorLayer visualVectorLayer) || (visualVectorLayer.Layer == null) || (visualVectorLayer.Layer.Provider == null))
            {
                return;
            }

            IVectorProvider provider = visualVectorLayer.Layer.Provider;

            string[] availableLayers;
            // A wait cursor and a framework notification last only while the provider is queried
            // and filtered.
            using (new AutoWaitCursor())
            using (this.framework.Notification.Begin(MSG_GettingOtherLayers))
            {
                availableLayers = provider.Layers;
                if (availableLayers == null)
                {
                    return;
                }

                // A provider layer counts as new when the document has no vector layer by that
                // name. Example: provider ["a","b","c"] with "a" already open leaves ["b","c"].
                string[] layers = availableLayers.Where((string name) => this.document.SearchVectorLayer(name) == null).ToArray();

                //  No hay nuevas capas ¿Qué puede haber pasado?
                //  Debido a la autoselección soportada en versiones anteriores se ha producido una renovación de las capas. En lugar de actualizar la información se han creado nuevas capas y las anteriores con los mismos nombres se han eliminado.
                //  La forma de actualizar las referencias de las capas a los provider consiste en simplemente crear una nueva capa.
                //  Quizás estamos aún usando una versión anterior del servidor de DinaMap.
                if (!layers.Any())
                {
                    Util.ErrorMsg(MSG_NoMoreLayersOnProvider);
                    return;
                }

                // Writing the filtered list back to availableLayers lets the choice dialog open
                // after the wait cursor and notification are disposed.
                availableLayers = layers;
            }

            string[] selectedLayers = this.selectProviderLayers.SelectLayers(availableLayers);
            if (!Helpers.IsNullOrEmpty<string>(selectedLayers))
            {
                foreach (string layer in selectedLayers)
                {
                    // Each chosen name becomes a document vector layer on the same provider, with
                    // empty strings for the two text arguments and true for the last.
                    this.document.CreateVectorLayer(provider, layer, string.Empty, string.Empty, true);
                }
            }
        }

        /// <summary>
        /// Removes the selected vector or raster layer from every view after confirmation. For
        /// vector layers, the links that point at it go too.
        /// </summary>
        private void controlLayer_RemoveLayer(object sender, EventArgs e)
        {
            VisualElement element = GetVisualElement(this.treeView.SelectedNode);
            VisualVectorLayer visualVectorLayer = element as VisualVectorLayer;
            if (visualVectorLayer != null)
            {
                VectorLayer layer = visualVectorLayer.Layer;
                string msg;
                // The message depends on whether the layer is a link: a link's message includes
                // its date, while a plain layer's message warns that all views are affected.
                if ((layer == null) || (layer.LinkedLayer == null))
                {
                    msg = MSG_DeleteVectorLayerFromAllViews + ".\n\n" + MSG_Layer + ": " + visualVectorLayer.Name + "\n" + MSG_Confirm;
                }
                else
                {
                    msg = MSG_DeleteLinkedLayer + ".\n\n" + MSG_Layer + ": " + visualVectorLayer.Name + " " + layer.Date + "\n" + MSG_Confirm;
                }

                // Si no se confirma no se hace nada
                if (!Util.OKCancelMsg(msg, MessageBoxDefaultButton.Button2))
                {
                    return;
                }

                // Se elimina de todas las vistas la capa visualizada y las que tengan el mismo nombre
                foreach (Visualization visualization in this.document.Visualizations)
                {
                    // GetAllVisualVectorLayers returns a new list, so removals below do not
                    // disturb the foreach over it.
                    IEnumerable<VisualVectorLayer> visualVectorLayers = GetAllVisualVectorLayers(visualization.VectorLayers);
                    VisualVectorLayer visualVectorLayerToRemove;
                    // In other views the element is found by layer object. When the selected
                    // element has no layer, it is found by LayerName, matched case-insensitively
                    // under the current culture.
                    if (visualization != visualVectorLayer.Visualization)
                    {
                        // O por la capa o por el nombre (soporte versiones anteriores)
                        visualVectorLayerToRemove = (layer != null)
                            ? visualization.SearchVectorLayer(layer)
                            : visualVectorLayers.FirstOrDefault((vvl) => vvl.LayerName.Equals(visualVectorLayer.LayerName, StringComparison.CurrentCultureIgnoreCase));
                    }
                    else
                    {
                        visualVectorLayerToRemove = visualVectorLayer;
                    }

                    // A view that does not show the layer yields null, and nothing is removed
                    // there.
                    visualVectorLayerToRemove?.Remove(true);

                    // Any element in the view whose layer links to the removed layer is removed
                    // with it, so no link is left pointing at a layer that is gone.
                    if (layer != null)
                    {
                        foreach (VisualVectorLayer vvlayer in visualVectorLayers)
                        {
                            if ((vvlayer.Layer != null) && (vvlayer.Layer.LinkedLayer == layer))
                            {
                                vvlayer.Remove(true);
                            }
                        }
                    }
                }
            }
            else
            {
                // Raster branch: elements that are neither vector nor raster layers, such as
                // groups or files, get no removal.
                VisualRasterLayer visualRasterLayer = element as VisualRasterLayer;
                if (visualRasterLayer == null)
                {
                    return;
                }

                if (!Util.OKCancelMsg(MSG_DeleteRasterLayerFromAllViews + ".\n\n" + MSG_Layer + ": " + visualRasterLayer.Name + "\n" + MSG_Confirm, MessageBoxDefaultButton.Button2))
                {
                    return;
                }

                RasterLayer layer2 = visualRasterLayer.Layer;
                // For each view the query yields the element for the raster layer object, or the
                // first name match when the layer is null. Views with no match are filtered out
                // before Remove(true).
                foreach (VisualRasterLayer rlayer in (from v in this.document.Visualizations
                                                      select (layer2 != null) ? v.SearchRasterLayer(layer2) : GetAllVisualRasterLayers(v.RasterLayers).FirstOrDefault((vvl) => vvl.LayerName.Equals(visualRasterLayer.LayerName, StringComparison.CurrentCultureIgnoreCase))
                                                      into rlayer
                                                      where rlayer != null
                                                      select rlayer))
                {
                    rlayer.Remove(true);
                }
            }
        }

        /// <summary>
        /// Removes every layer found under the selected group, or under the selected layer's parent
        /// group, from all views after confirmation.
        /// </summary>
        private void controlLayer_RemoveAllLayers(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if ((selectedNode == null) || IsVisualization(selectedNode))
            {
                return;
            }

            // Si no se confirma no se hace nada
            if (!Util.OKCancelMsg(MSG_ConfirmAllLayersDeletion, MessageBoxDefaultButton.Button2))
            {
                return;
            }

            // Se busca el grupo que contiene realmente las capas
            if (!IsGroup(selectedNode))
            {
                selectedNode = selectedNode.Parent;
                this.treeView.SelectedNode = selectedNode;
            }

            // GetAllILayers walks nested groups and gathers layer objects before anything is
            // removed, so the removals cannot change what is collected.
            VisualGroup visualElement = GetVisualElement<VisualGroup>(selectedNode);
            IEnumerable<ILayer> layers = GetAllILayers(visualElement);
            // Layout is suspended for the whole batch and resumed in finally, so it is recomputed
            // once even if a removal throws.
            this.activeVisualization.SuspendLayerLayout();
            try
            {
                foreach (ILayer layer in layers)
                {
                    // Se elimina de todas las vistas las capas visualizadas
                    foreach (Visualization visualization in this.document.Visualizations)
                    {
                        if (layer is VectorLayer)
                        {
                            VisualVectorLayer visualLayer = visualization.SearchVectorLayer(layer);
                            visualLayer?.Remove(true);

                            // Se eliminan las que tengan la capa como capa linkada
                            foreach (VisualVectorLayer vvlayer in GetAllVisualVectorLayers(visualization.VectorLayers))
                            {
                                // Elements without a layer are skipped, as in the branch that
                                // removes a single layer.
                                if ((vvlayer.Layer != null) && (vvlayer.Layer.LinkedLayer == layer))
                                {
                                    // Links are removed with false, while the layers themselves
                                    // above use true.
                                    vvlayer.Remove(false);
                                }
                            }
                        }
                        else if (layer is RasterLayer)
                        {
                            VisualRasterLayer rasterLayer = visualization.SearchRasterLayer(layer);
                            rasterLayer?.Remove(true);
                        }
                    }
                }

            }
            finally
            {
                this.activeVisualization.ResumeLayerLayout(true);
            }

            // Elements that carried no layer object, and emptied subgroups, are still in the
            // group; Clear removes them.
            if (visualElement.Count > 0)
            {
                visualElement.Clear();
            }

            this.RefreshTree();
        }

        /// <summary>
        /// Collects the layer objects of a group's direct vector and raster children; nested groups
        /// and elements without a layer are left out.
        /// </summary>
        private static IEnumerable<ILayer> GetILayers(VisualGroup group)
        {
            List<ILayer> list = new List<ILayer>();

            foreach (VisualElement item in group)
            {
                if (item is VisualVectorLayer)
                {
                    VisualVectorLayer layer = (VisualVectorLayer)item;
                    if (layer.Layer != null)
                    {
                        list.Add(layer.Layer);
                    }
                }
                else if (item is VisualRasterLayer)
                {
                    VisualRasterLayer layer2 = (VisualRasterLayer)item;
                    if (layer2.Layer != null)
                    {
                        list.Add(layer2.Layer);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Recursive form of GetILayers: depth-first through nested groups, skipping elements whose
        /// layer is null.
        /// </summary>
        private static IEnumerable<ILayer> GetAllILayers(VisualGroup group)
        {
            List<ILayer> list = new List<ILayer>();
            GetAllILayers(group, list);
            return list;
        }

        private static void GetAllILayers(VisualGroup group, List<ILayer> list)
        {
            foreach (VisualElement item in group)
            {
                if (item is VisualGroup)
                {
                    GetAllILayers(item as VisualGroup, list);
                }
                else if (item is VisualVectorLayer)
                {
                    VisualVectorLayer layer = (VisualVectorLayer)item;
                    if (layer.Layer != null)
                    {
                        list.Add(layer.Layer);
                    }
                }
                else if (item is VisualRasterLayer)
                {
                    VisualRasterLayer layer2 = (VisualRasterLayer)item;
                    if (layer2.Layer != null)
                    {
                        list.Add(layer2.Layer);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens a group into its raster elements. Each child is either returned as a
        /// one-element array when it is raster, or expanded recursively as a group.
        /// </summary>
        private static IEnumerable<VisualRasterLayer> GetAllVisualRasterLayers(VisualGroup group) => from ve in @group select !(ve is VisualRasterLayer) ? GetAllVisualRasterLayers(ve as VisualGroup) : new[] { ve as VisualRasterLayer } into rlayer from vrl in rlayer select vrl;

        /// <summary>
        /// Collects every vector element under the group depth-first, including those whose Layer
        /// is null; callers check Layer themselves.
        /// </summary>
        private static IEnumerable<VisualVectorLayer> GetAllVisualVectorLayers(VisualGroup group)
        {
            List<VisualVectorLayer> list = new List<VisualVectorLayer>();
            GetAllVisualVectorLayers(group, list);
            return list;
        }

        private static void GetAllVisualVectorLayers(VisualGroup group, List<VisualVectorLayer> list)
        {
            foreach (VisualElement item in group)
            {
                if (item is VisualGroup)
                {
                    GetAllVisualVectorLayers(item as VisualGroup, list);
                }
                else if (item is VisualVectorLayer)
                {
                    VisualVectorLayer layer = (VisualVectorLayer)item;
                    list.Add(layer);
                }
            }
        }

        /// <summary>
        /// Shows properties for the selected node's element. It first stores the element as the
        /// view's SelectedVisualElement so the view matches the node the command was started from.
        /// </summary>
        private void controlLayer_ShowProperties(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode == null)
            {
                return;
            }

            this.activeVisualization.SelectedVisualElement = GetVisualElement(selectedNode);
            this.commandShowProperties.Execute();
        }

        /// <summary>
        /// Unloads one file from its layer; only VisualElementFile nodes act, passing the file
        /// element's Name to the owning layer.
        /// </summary>
        private void controlLayer_UnloadFile(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode == null)
            {
                return;
            }

            if (GetVisualElement(selectedNode) is VisualElementFile visualElementFile)
            {
                visualElementFile.VisualLayer.Layer.UnloadFile(visualElementFile.Name);
            }
        }

        private void controlLayer_SaveMetadata(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode == null)
            {
                return;
            }

            this.SaveMetadata(GetVisualElement(selectedNode));
        }

        private void controlLayer_LinkVectorLayer(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode == null)
            {
                return;
            }

            this.LinkVectorLayer(GetVisualElement(selectedNode));
        }

        /// <summary>
        /// Changes the date of the selected link or group of links. NodeChanged then redraws the
        /// node, whose label shows the date.
        /// </summary>
        private void controlLayer_ChangeDateVectorLayer(object sender, EventArgs e)
        {
            TreeNodeAdv node = this.treeView.SelectedNode;
            if (node == null)
            {
                return;
            }

            this.ChangeDate(GetVisualElement(node));
            this.model.NodeChanged(node);
        }

        private void controlLayer_ShowThematicLegend(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode == null)
            {
                return;
            }

            this.activeVisualization.SelectedVisualElement = GetVisualElement(selectedNode);
            this.commandShowThematicLegend.Execute();
        }

        /// <summary>
        /// Zooms the active view to the selected vector layer's extent in the document's SRID; an
        /// extent that cannot be obtained (null) shows an error instead.
        /// </summary>
        private void controlLayer_ZoomToVectorLayer(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode == null)
            {
                return;
            }

            if (GetVisualElement(selectedNode) is VisualVectorLayer visualVectorLayer)
            {
                DoubleBox extension = visualVectorLayer.Layer.GetExtension(this.document.SRID);
                if (extension != null)
                {
                    // The extent grows by 4% of its width and height. Example: a 1000 by 500 box
                    // calls Inflate(40, 20), leaving a margin around the layer.
                    extension.Inflate(extension.Width * 0.04, extension.Height * 0.04);
                    this.activeVisualization.CurrentExtension = new BoxEntity(this.document.SRID, extension);
                }
                else
                {
                    Util.ErrorMsg(MSG_CantObtainLayerExtension);
                }
            }
        }

        /// <summary>
        /// Raster counterpart of controlLayer_ZoomToVectorLayer, with the same 4% margin and error
        /// on a null extent.
        /// </summary>
        private void controlLayer_ZoomToRasterLayer(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode == null)
            {
                return;
            }

            VisualElement element = GetVisualElement(selectedNode);
            if (element is VisualRasterLayer visualRasterLayer)
            {
                DoubleBox extension = visualRasterLayer.Layer.GetExtension(this.document.SRID);
                if (extension != null)
                {
                    extension.Inflate(extension.Width * 0.04, extension.Height * 0.04);
                    this.activeVisualization.CurrentExtension = new BoxEntity(this.document.SRID, extension);
                }
                else
                {
                    Util.ErrorMsg(MSG_CantObtainLayerExtension);
                }
            }
        }

        /// <summary>
        /// Toggles Enabled on the selected element. The view node is excluded, and the change comes
        /// back through OnVisualizationLayerEnabledChanged to redraw.
        /// </summary>
        private void controlLayer_EnabledChanged(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if ((selectedNode != null) && !IsVisualization(selectedNode))
            {
                VisualElement element = GetVisualElement(selectedNode);
                element.Enabled = !element.Enabled;
            }
        }

        /// <summary>
        /// Saving the view configuration is offered only when the view node itself is selected.
        /// </summary>
        private void controlLayer_SaveConfig(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if ((selectedNode != null) && IsVisualization(selectedNode))
            {
                this.commandSaveViewConfig.Execute();
            }
        }

        private void controlLayer_Save(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode != null)
            {
                Save(GetVisualElement(selectedNode));
            }
        }

        private void controlLayer_SaveAs(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode != null)
            {
                this.SaveAs(GetVisualElement(selectedNode));
            }
        }

        private void controlLayer_ImportGPX(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode != null)
            {
                this.ImportGPX(GetVisualElement(selectedNode));
            }
        }

        private void controlLayer_ExportToShape(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode != null)
            {
                this.ExportToShape(GetVisualElement(selectedNode));
            }
        }

        private void controlLayer_ExportSelectionToShape(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode != null)
            {
                this.ExportSelectionToShape(GetVisualElement(selectedNode));
            }
        }

        private void controlLayer_ExportToKML(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode != null)
            {
                this.ExportToKML(GetVisualElement(selectedNode));
            }
        }

        private void controlLayer_ExportSelectionToKML(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode != null)
            {
                this.ExportSelectionToKML(GetVisualElement(selectedNode));
            }
        }

        private void controlLayer_ExportToCroquisWKT(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode != null)
            {
                this.ExportToCroquisWKT(GetVisualElement(selectedNode));
            }
        }

        private void controlLayer_ExportSelectionToCroquisWKT(object sender, EventArgs e)
        {
            TreeNodeAdv selectedNode = this.treeView.SelectedNode;
            if (selectedNode != null)
            {
                this.ExportSelectionToCroquisWKT(GetVisualElement(selectedNode));
            }
        }

        /// <summary>
        /// Saves vector layers recursively. A view saves its vector branch, a group saves each
        /// child, and raster layers and other elements are skipped. Example: a group holding two
        /// vector layers and a subgroup saves all three levels' vector layers.
        /// </summary>
        private static void Save(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                visualVectorLayer.Layer.Save();
                return;
            }

            if (element is Visualization visualization)
            {
                Save(visualization.VectorLayers);
                return;
            }

            if (element is VisualGroup visualGroup)
            {
                foreach (VisualElement item in visualGroup)
                {
                    Save(item);
                }
            }
        }

        /// <summary>
        /// Only vector layers can be saved under a new name; the layer uses layerIO for that.
        /// </summary>
        private void SaveAs(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                visualVectorLayer.Layer.SaveAs(this.layerIO);
            }
        }

        /// <summary>
        /// Imports GPX track points into the selected vector layer as geometries of its entity
        /// type, as one undoable edit.
        /// </summary>
        private void ImportGPX(VisualElement element)
        {
            if (!(element is VisualVectorLayer visualVectorLayer))
            {
                return;
            }

            VectorLayer layer = visualVectorLayer.Layer;
            // Only layers whose provider is an IEditableVectorProvider take imported geometry.
            if (!(layer.Provider is IEditableVectorProvider))
            {
                return;
            }

            // Asks for one or more files with the .gpx filter; a null or empty result ends the
            // import.
            string[] files = Util.GetOpenFiles("Archivo GPX", "*.gpx", string.Empty);
            if (Helpers.IsNullOrEmpty<string>(files))
            {
                return;
            }

            // The counters feed the closing warning, and every geometry is queued in one
            // GeometryEditOperations so all files form a single edit.
            int polygons = 0;
            int unclosedPolygons = 0;
            GeometryEditOperations operations = new GeometryEditOperations();
            GeometryType targetEntityType = layer.Metadata.EntityType;

            foreach (string file in files)
            {
                GpxVectorLayer gpx = new GpxVectorLayer(File.ReadAllText(file));
                int pointsCount = gpx.Trkpts.Count;
                // Track point count decides the shape: 0 skips the file, 1 goes to point handling,
                // and 2 or more becomes a line or polygon unless the target layer is punctual.
                switch (pointsCount)
                {
                    case 0:
                        continue;
                    case 1:
                        break;
                    default:
                        // El destino no es puntual: lineal o poligonal
                        if (!Helpers.IsPuntual(targetEntityType))
                        {
                            DoubleLine line = new DoubleLine(SridInfo.WGS84, gpx.Trkpts);
                            // Two points can only make a line, so they become a line even for a
                            // polygon layer. Example: 5 points into a polygon layer give a
                            // polygon, and 2 points give a line.
                            if ((pointsCount < 3) || Helpers.IsLineal(targetEntityType))
                            {
                                this.geometryEdit.CreateGeometry(operations, layer, line, null);
                            }
                            else
                            {
                                polygons++;
                                // A track whose first and last points differ is still turned into
                                // a polygon; it is only counted for the warning.
                                if (!LineIsClosed(line))
                                {
                                    unclosedPolygons++;
                                }

                                DoublePolygon polygon = new DoublePolygon(SridInfo.WGS84);
                                polygon.Add(line);

                                // The polygon goes through the framework geometry library's
                                // MakeValid before it is queued.
                                IGeometryShape validPolygon = this.framework.GeometryLibrary.MakeValid(polygon);
                                this.geometryEdit.CreateGeometry(operations, layer, validPolygon, null);
                            }

                            continue;
                        }

                        // A punctual target with two or more points breaks out of the switch to
                        // the point handling below.
                        break;
                }

                // Puntual
                if (targetEntityType == GeometryType.Point)
                {
                    // Point layers get one point per track point in WGS84. Other target types,
                    // such as a line layer with a one-point track, create nothing from that file.
                    foreach (DoublePoint point in gpx.Trkpts)
                    {
                        DoublePoint p = new DoublePoint(SridInfo.WGS84, point);
                        this.geometryEdit.CreateGeometry(operations, layer, p, null);
                    }
                }
                else if (targetEntityType == GeometryType.MultiPoint)
                {
                    // Multipoint layers get all the file's track points as a single geometry.
                    DoubleMultiPoint multiPoint = new DoubleMultiPoint(SridInfo.WGS84, gpx.Trkpts);
                    this.geometryEdit.CreateGeometry(operations, layer, multiPoint, null);
                }
            }

            // With nothing queued, no undo step is created.
            if (operations.Changes == 0)
            {
                return;
            }

            // Operations run inside a new undo step. A false result or an exception cancels the
            // step, and the exception is rethrown.
            using (IEditStep edit = this.framework.UndoRedoManager.NewEditStep(MSG_ImportGPX))
            {
                try
                {
                    if (!layer.PerformEditOperations(operations, this.framework.Notification))
                    {
                        edit.Cancel();
                        return;
                    }
                }
                catch
                {
                    edit.Cancel();
                    throw;
                }
            }

            // The warning reports how many polygons were built and how many were open. The message
            // text tells the user that the first and last points of the open ones were joined.
            if (unclosedPolygons > 0)
            {
                Util.WarningMsg("Se ha importado {0} polígonos de los cuales {1} no estaban cerrados.\nEn estos polígonos se ha unido el primero y el último punto.\nEl resultado puede que no sea el correcto.", new object[] { polygons, unclosedPolygons });
            }
        }

        /// <summary>
        /// Closed means at least three points with the first equal to the last. Example: A-B-C-A is
        /// closed, A-B-C is not, and a null line is not.
        /// </summary>
        private static bool LineIsClosed(DoubleLine line) => (line != null) && (line.Count >= 3) && (line[0].Equals(line[line.Count - 1]));

        /// <summary>
        /// The export methods act only on vector layers. A null entity list exports the whole
        /// layer, while the Selection variants pass the layer's selected entities.
        /// </summary>
        private void ExportToShape(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                this.exportEntities.ExportToShape(visualVectorLayer.Layer, null);
            }
        }

        private void ExportSelectionToShape(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                this.exportEntities.ExportToShape(visualVectorLayer.Layer, visualVectorLayer.Layer.Selection.GetEntities());
            }
        }

        private void ExportToKML(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                this.exportEntities.ExportToKML(visualVectorLayer.Layer, null);
            }
        }

        private void ExportSelectionToKML(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                this.exportEntities.ExportToKML(visualVectorLayer.Layer, visualVectorLayer.Layer.Selection.GetEntities());
            }
        }

        private void ExportToCroquisWKT(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                this.exportEntities.ExportToCroquisWKT(visualVectorLayer.Layer, null);
            }
        }

        private void ExportSelectionToCroquis(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                this.exportEntities.ExportToCroquis(visualVectorLayer.Layer, visualVectorLayer.Layer.Selection.GetEntities());
            }
        }

        private void ExportSelectionToCroquisWKT(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                this.exportEntities.ExportToCroquisWKT(visualVectorLayer.Layer, visualVectorLayer.Layer.Selection.GetEntities());
            }
        }

        private void SaveMetadata(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                visualVectorLayer.Layer.SaveMetadata(this.layerMetadataIO);
            }
        }

        /// <summary>
        /// Creates dated links for a temporal layer or for the eligible layers of a group, after
        /// asking for a date. A cancelled date dialog creates none.
        /// </summary>
        private void LinkVectorLayer(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                VectorLayer layer = visualVectorLayer.Layer;
                if (layer.SupportsTemporality)
                {
                    if (!layer.IsLink)
                    {
                        // When the layer's group already holds a link to it, the user must confirm
                        // before another date is linked.
                        if (LayerIsLinkedInGroup(visualVectorLayer.Parent, layer) && !Util.OKCancelMsg(MSG_LayerIsLinked + "\n" + MSG_Confirm))
                        {
                            return;
                        }

                        DateTime? date = this.selectDate.SelectDate(null);

                        if (date.HasValue)
                        {
                            this.document.AddLinkToLayer(layer, date);
                        }
                    }
                }
            }
            else if (element is VisualGroup)
            {
                VisualGroup group = element as VisualGroup;

                IEnumerable<ILayer> layers = GetILayers(group);

                // Group case: only direct-child temporal layers that are not links and have no
                // link in the group qualify. Example: A, a link to A, and B give only B.
                var localLayers = from layer in layers.Cast<VectorLayer>()
                                  where layer.SupportsTemporality && !layer.IsLink && !ContainsLinkedLayer(layers, layer)
                                  select layer;
                var vectorLayers = localLayers.ToArray();
                if (!vectorLayers.Any())
                {
                    Util.ErrorMsg(MSG_AllGroupLayersAreLinked);
                    return;
                }

                DateTime? date = this.selectDate.SelectDate(null);

                if (date.HasValue)
                {
                    foreach (VectorLayer layer in vectorLayers)
                    {
                        this.document.AddLinkToLayer(layer, date);
                    }
                }
            }
        }

        /// <summary>
        /// True when any direct child of the group is a link to this layer.
        /// </summary>
        private static bool LayerIsLinkedInGroup(VisualGroup group, VectorLayer layer) => ContainsLinkedLayer(GetILayers(group), layer);

        /// <summary>
        /// Casts every listed layer to VectorLayer and tests whether any of them has this layer as
        /// its LinkedLayer.
        /// </summary>
        private static bool ContainsLinkedLayer(IEnumerable<ILayer> list, VectorLayer layer) => list.Cast<VectorLayer>().Any((ly) => ly.LinkedLayer == layer);

        /// <summary>
        /// Changes the date of dated links, either the selected one or every direct-child link in a
        /// selected group.
        /// </summary>
        private void ChangeDate(VisualElement element)
        {
            if (element is VisualVectorLayer visualVectorLayer)
            {
                VectorLayer layer = visualVectorLayer.Layer;
                // Only dated links can change their date. The date is set both in the element
                // settings and on the layer; a cancelled dialog leaves both as they were.
                if (layer.SupportsTemporality && layer.IsLink)
                {
                    DateTime? date = this.selectDate.SelectDate(layer.Date);
                    if (!date.HasValue)
                    {
                        return;
                    }

                    visualVectorLayer.Settings.SetDate(date);
                    layer.Date = date;
                }
            }
            else if (element is VisualGroup)
            {
                VisualGroup group = element as VisualGroup;
                // Only direct children of the group are considered; links in nested groups keep
                // their dates.
                VisualVectorLayer[] usefulVectorLayers = (from vLayer in @group.OfType<VisualVectorLayer>()
                                                          where (vLayer.Layer.SupportsTemporality && vLayer.Layer.IsLink)
                                                          select vLayer).ToArray();
                if (!usefulVectorLayers.Any())
                {
                    return;
                }

                // The dialog opens with no initial date, and the one date chosen is applied to
                // every qualifying link in the group.
                DateTime? date = this.selectDate.SelectDate(null);
                if (!date.HasValue)
                {
                    return;
                }

                foreach (VisualVectorLayer vvLayer in usefulVectorLayers)
                {
                    vvLayer.Settings.SetDate(date);
                    vvLayer.Layer.Date = date;
                }
            }
        }

        #region drag and drop support
        /// <summary>
        /// Appends the dragged node's element at the end of the target group.
        /// </summary>
        private static void AddVisualElement(TreeNodeAdv dest, TreeNodeAdv node)
        {
            GetVisualElement<VisualGroup>(dest).Add(GetVisualElement(node));
        }

        private static void InsertVisualElement(TreeNodeAdv dest, int index, TreeNodeAdv node)
        {
            GetVisualElement<VisualGroup>(dest).Insert(index, GetVisualElement(node));
        }

        /// <summary>
        /// A left-button drag starts a move of the selected nodes; the dragged data is the
        /// TreeNodeAdv array read back in DragOver and DragDrop.
        /// </summary>
        private void treeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.treeView.DoDragDropSelectedNodes(DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Accepts the drag on entry; DragOver narrows the effect once a drop position is known.
        /// </summary>
        private static void treeView_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.AllowedEffect;
        }

        /// <summary>
        /// Allows the move only when every dragged node passes AllowMove against the target group;
        /// otherwise the effect is None.
        /// </summary>
        private void treeView_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(TreeNodeAdv[]))
               && (this.treeView.DropPosition.Node != null))
            {
                TreeNodeAdv[] nodes = (TreeNodeAdv[])e.Data.GetData(typeof(TreeNodeAdv[]));
                TreeNodeAdv dropNode = this.treeView.DropPosition.Node;
                // A drop before or after a node lands in that node's parent, so the parent is what
                // gets checked.
                if (this.treeView.DropPosition.Position != NodePosition.Inside)
                {
                    dropNode = dropNode.Parent;
                }

                foreach (TreeNodeAdv node in nodes)
                {
                    if (!AllowMove(dropNode, node))
                    {
                        e.Effect = DragDropEffects.None;
                        return;
                    }
                }

                e.Effect = e.AllowedEffect;
            }
        }

        /// <summary>
        /// Decides whether a node may be moved into a target group.
        /// </summary>
        private static bool AllowMove(TreeNodeAdv targetNode, TreeNodeAdv draggedNode)
        {
            // Blocks moving a node into itself or into one of its own descendants, which would
            // detach the subtree.
            if (ContainsNode(draggedNode, targetNode))
            {
                return false;
            }

            if (((LayerTreeNode)draggedNode.Tag).Element is VisualElementFile)
            {
                return false;
            }

            if (((LayerTreeNode)draggedNode.Tag).Element is VisualTable)
            {
                return false;
            }

            if (IsVisualization(targetNode))
            {
                return false;
            }

            // Both nodes must share the same level-2 top group, so vector elements stay in the
            // vector branch and raster in the raster branch.
            if (GetTopNodeGroup(targetNode) != GetTopNodeGroup(draggedNode))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Performs the move checked in DragOver: into a group, or before or after a node in that
        /// node's parent.
        /// </summary>
        private void treeView_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Effect != DragDropEffects.Move)
            {
                return;
            }

            TreeNodeAdv[] nodes = (TreeNodeAdv[])e.Data.GetData(typeof(TreeNodeAdv[]));
            TreeNodeAdv dropNode = this.treeView.DropPosition.Node;

            // Dropping a single node onto itself changes nothing.
            if ((nodes.Length == 1) && (nodes[0] == dropNode))
            {
                return;
            }

            // Layout is suspended for all moves and resumed in finally, so it is recomputed once
            // even if a move throws.
            this.activeVisualization.SuspendLayerLayout();
            try
            {
                // Dropping inside a group appends each node at its end. Each element is removed
                // with false so its layer stays loaded while it moves.
                if ((this.treeView.DropPosition.Position == NodePosition.Inside) && IsGroup(dropNode))
                {
                    foreach (TreeNodeAdv node in nodes)
                    {
                        RemoveVisualElement(node, false);
                        AddVisualElement(dropNode, node);
                    }
                }
                else
                {
                    TreeNodeAdv parent = dropNode.Parent;

                    foreach (TreeNodeAdv node in nodes)
                    {
                        // All dragged elements leave their groups before the drop index is read,
                        // so the index already reflects their absence.
                        RemoveVisualElement(node, false);
                    }

                    // Example: group [A,B,C,D], drag A to after C. After removing A, C has index
                    // 1; After makes it 2, and A is inserted there, giving [B,C,A,D].
                    int index = GetVisualElement(dropNode).Index;
                    if (index >= 0)
                    {
                        if (this.treeView.DropPosition.Position == NodePosition.After)
                        {
                            index++;
                        }

                        foreach (TreeNodeAdv node in nodes)
                        {
                            // index++ inserts the nodes one after another, keeping their dragged
                            // order.
                            InsertVisualElement(parent, index++, node);
                        }
                    }

                }
            }
            finally
            {
                this.activeVisualization.ResumeLayerLayout(true);
            }
        }
        #endregion

        #region search methods
        /// <summary>
        /// Searches the whole tree from its root, depth-first; the first node whose vector or
        /// raster element wraps this layer object wins.
        /// </summary>
        private TreeNodeAdv SearchILayer(ILayer layer) => SearchILayer(this.treeView.Root, layer);

        private static TreeNodeAdv SearchILayer(TreeNodeAdv parent, ILayer layer)
        {
            foreach (TreeNodeAdv node in parent.Children)
            {
                VisualElement element = GetVisualElement(node);

                if (element is VisualVectorLayer visualVectorLayer && visualVectorLayer.Layer == layer)
                {
                    return node;
                }

                if (element is VisualRasterLayer visualRasterLayer && visualRasterLayer.Layer == layer)
                {
                    return node;
                }

                TreeNodeAdv result = SearchILayer(node, layer);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        private TreeNodeAdv SearchVisualElement(VisualElement element)
        {
            if (element == null)
            {
                return null;
            }

            return SearchVisualElement(this.treeView.Root, element);
        }

        /// <summary>
        /// Depth-first search for the node tagged with this exact element, by reference; null when
        /// the element has no node.
        /// </summary>
        private static TreeNodeAdv SearchVisualElement(TreeNodeAdv parent, VisualElement element)
        {
            foreach (TreeNodeAdv node in parent.Children)
            {
                if (GetVisualElement(node) == element)
                {
                    return node;
                }

                TreeNodeAdv result = SearchVisualElement(node, element);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        #endregion

        #region utils
        /// <summary>
        /// Walks up from childNode through its parents. A node counts as containing itself, which
        /// also stops a node from being dropped onto itself.
        /// </summary>
        private static bool ContainsNode(TreeNodeAdv parentNode, TreeNodeAdv childNode)
        {
            while (childNode != null)
            {
                if (childNode == parentNode)
                {
                    return true;
                }

                childNode = childNode.Parent;
            }
            return false;
        }

        /// <summary>
        /// Every node's Tag is expected to be a LayerTreeNode; these helpers cast without checking.
        /// </summary>
        private static bool IsVisualization(TreeNodeAdv node) => ((LayerTreeNode)node.Tag).Element is Visualization;

        private static bool IsGroup(TreeNodeAdv node) => ((LayerTreeNode)node.Tag).Element is VisualGroup;

        /// <summary>
        /// The cast throws when the element is not a T, so callers test IsGroup or similar first
        /// when unsure.
        /// </summary>
        private static T GetVisualElement<T>(TreeNodeAdv node) where T : VisualElement => (T)((LayerTreeNode)node.Tag).Element;

        /// <summary>
        /// Null-tolerant form: a null node, such as no selection, gives a null element.
        /// </summary>
        private static VisualElement GetVisualElement(TreeNodeAdv node) => node != null ? ((LayerTreeNode)node.Tag).Element : null;

        /// <summary>
        /// Removes a node's element from its group. unloadLayer is true for deletions and false for
        /// drag moves.
        /// </summary>
        private static void RemoveVisualElement(TreeNodeAdv node, bool unloadLayer)
        {
            VisualElement element = GetVisualElement(node);
            element?.Remove(unloadLayer);
        }

        /// <summary>
        /// Climbs from a node to its level-2 ancestor, the top group under the view node. Levels 1
        /// and 2 return the node itself and nodes below level 1 give null; for example a layer at
        /// level 4 returns its level-2 group.
        /// </summary>
        private static TreeNodeAdv GetTopNodeGroup(TreeNodeAdv node)
        {
            if ((node == null) || (node.Level < 1))
            {
                return null;
            }

            while (node.Level > 2)
            {
                node = node.Parent;
            }

            return node;
        }

        /// <summary>
        /// Spanish default texts for titles, prompts and errors. They are static fields, so their
        /// initializers run before the static constructor below.
        /// </summary>
        private static string MSG_Layer = "Capa";
        private static string MSG_Layers = "Capas";
        private static string MSG_LayersOf = "Capas de";
        private static string MSG_LayerGroup = "Grupo de capas";
        private static string MSG_ConfirmGroupDeletion = "Confirme que desea quitar el grupo";
        private static string MSG_ConfirmAllLayersDeletion = "Confirme que desea quitar todas las capas";
        private static string MSG_NoMoreLayersOnProvider = "No hay más capas disponibles en el provider";
        private static string MSG_CantObtainLayerExtension = "No se puede obtener la extensión de la capa solicitada";
        private static string MSG_LayerIsLinked = "La capa seleccionada ya está siendo visualizada en otra fecha.";
        private static string MSG_AllGroupLayersAreLinked = "Todas las capas del grupo ya se visualizan en otra fecha";
        private static string MSG_Confirm = "Confirme que desea continuar.";
        private static string MSG_GettingOtherLayers = "Obteniendo otras capas...";
        private static string MSG_DeleteVectorLayerFromAllViews = "Se va a eliminar la capa vectorial en todas las vistas.\nSe eliminarán también las capas con igual nombre visualizadas en otra fecha";
        private static string MSG_DeleteRasterLayerFromAllViews = "Se va a eliminar la capa raster en todas las vistas";
        private static string MSG_DeleteLinkedLayer = "Se va a eliminar la capa visualizada en otra fecha.\nSolamente se eliminará de la vista actual";
        private static string MSG_ImportGPX = "Importando archivo GPX";

        /// <summary>
        /// Runs Helpers.TranslateMessages for this class before first use, after the MSG_ fields
        /// already hold their defaults.
        /// </summary>
        static LayerConfiguratorPresenter()
        {
            Helpers.TranslateMessages<LayerConfiguratorPresenter>();
        }
        #endregion

        private readonly CommandNewVectorLayer commandNewVectorLayer;
        private readonly CommandOpenRasterLayer commandOpenRasterLayer;
        private readonly CommandOpenVectorLayer commandOpenVectorLayer;
        private readonly CommandSaveViewConfig commandSaveViewConfig;
        private readonly CommandShowProperties commandShowProperties;
        private readonly CommandShowThematicLegend commandShowThematicLegend;
        private readonly ControlLayerConfigurator controlLayer;
        private readonly IDataSourceManager dataSourceManager;
        private readonly Document document;
        private readonly IExportEntities exportEntities;
        private readonly ILayerIO layerIO;
        private readonly ILayerMetadataEditor layerMetadataEditor;
        private readonly ILayerMetadataIO layerMetadataIO;
        private readonly IPreferencesManager preferencesManager;
        private readonly ISelectDate selectDate;
        private readonly IFramework framework;
        private readonly GeometryEdit geometryEdit;
        private readonly ISelectProviderLayers selectProviderLayers;
        private readonly TreeViewAdv treeView;
        private readonly IVisualElementEditor visualElementEditor;
        /// <summary>
        /// The view the tree currently shows; null until the document selects one. Most handlers
        /// return early while it is null.
        /// </summary>
        private Visualization activeVisualization;
        /// <summary>
        /// Model of the current tree, replaced together with activeVisualization in
        /// OnSelectedVisualizationChanged.
        /// </summary>
        private LayerTreeModel model;
    }
}
