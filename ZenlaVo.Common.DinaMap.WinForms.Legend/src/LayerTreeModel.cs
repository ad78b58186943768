/*
 * Supplies the hierarchy shown by a TreeViewAdv legend. The single root is the visualization node.
 * Its children are the vector and raster layer nodes, and, depending on preferences and content, a
 * tables node and a data sources node. GetChildren dispatches on the ElementType of the last
 * node's element. The data source list built while listing the root's children is kept in a field
 * and reused when the data sources node is expanded, so the root must be listed first.
 * RefreshChildren and NodeChanged raise the base model's change events for a given tree node, and
 * Expand reopens a subtree while honouring each group's Collapsed flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Aga.Controls.Tree;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.Preferences;

namespace ZenlaVo.Common.DinaMap.WinForms.Legend {
    public class LayerTreeModel : TreeModelBase {
        /// <summary>
        /// Captions of the tables and data sources group nodes that the constructor creates.
        /// </summary>
        static string MSG_Tables = "Tablas";
        static string MSG_DataSources = "DataSources";
        private readonly TreeViewAdv treeView;
        private readonly IDataSourceManager dataSourceManager;

        private readonly bool displayProviderName;
        private readonly bool displayTables;
        private readonly bool displayDataSources;


        private readonly Visualization visualization;
        private readonly VisualGroup tables;
        private readonly VisualGroup dataSourcesGroup;
        private readonly LayerTreeNode nodeVisualization;
        private readonly LayerTreeNode nodeVectorLayers;
        private readonly LayerTreeNode nodeRasterLayers;
        private readonly LayerTreeNode nodeTables;
        private readonly LayerTreeNode nodeDataSources;
        /// <summary>
        /// Rebuilt each time the visualization node's children are listed. The data sources branch
        /// of GetChildren reads it, so it stays null until that listing happens.
        /// </summary>
        private List<VisualDataSource> dataSources;

        static LayerTreeModel() {
            Helpers.TranslateMessages<LayerTreeModel>();
        }

        public LayerTreeModel(TreeViewAdv treeView, Visualization visualization, IDataSourceManager dataSourceManager, ZenlaVo.Common.DinaMap.Preferences.IPreferencesManager preferencesManager) {
            this.treeView = treeView;
            this.visualization = visualization;
            this.dataSourceManager = dataSourceManager;

            AdvancedPreferences advPref = preferencesManager.Preferences.Advanced;

            displayProviderName = advPref.LegendDisplayProviderName;
            displayTables = advPref.LegendDisplayTables;
            // Data sources stay hidden whenever the preferences manager reports a functional
            // limitation, whatever the advanced preference says.
            displayDataSources = advPref.LegendDisplayDataSources && !preferencesManager.FunctionalLimitation;

            // Without a visualization no nodes are built, and GetChildren yields nothing.
            if (visualization == null) return;

            nodeVisualization = new LayerTreeNode(visualization);
            nodeVectorLayers = new LayerTreeNode(visualization.VectorLayers);
            nodeRasterLayers = new LayerTreeNode(visualization.RasterLayers);

            // Tables and data sources have no element of their own, so group elements are made
            // here with the ElementType values that GetChildren tests for.
            var tables = new VisualGroup(visualization, MSG_Tables, false, false) { ElementType = VisualElement.NodeTables };
            this.tables = tables;
            nodeTables = new LayerTreeNode(this.tables);

            var dataSourcesGroup = new VisualGroup(visualization, MSG_DataSources, false, false) { ElementType = VisualElement.NodeDataSources };
            this.dataSourcesGroup = dataSourcesGroup;
            nodeDataSources = new LayerTreeNode(this.dataSourcesGroup);
        }

        public override IEnumerable GetChildren(TreePath treePath) {
            if (visualization == null) yield break;
            // An empty path asks for the top level, which is only the visualization node.
            if (treePath.IsEmpty()) {
                yield return nodeVisualization;
            }
            else {
                LayerTreeNode node = (LayerTreeNode)treePath.LastNode;
                var element = node.Element;
                if (element.ElementType == VisualElement.NodeVisualization) {
                    yield return nodeVectorLayers;

                    yield return nodeRasterLayers;

                    // The tables node appears only when it is enabled and the document has at
                    // least one table layer.
                    if (displayTables && visualization.Document.TableLayers.Count > 0) {
                        yield return nodeTables;
                    }

                    if (displayDataSources) {
                        // Internal sources are dropped, and each remaining source is wrapped with
                        // Visible set from whether the manager reports it enabled. The node itself
                        // is offered only if at least one source remains.
                        dataSources = dataSourceManager.GetDataSources()
                            .Where(source => !source.IsInternal)
                            .Select(source => {
                                bool isEnabled = dataSourceManager.DataSourceIsEnabled(source);
                                return new VisualDataSource(visualization, dataSourceManager, source) { Visible = isEnabled };
                            })
                            .ToList();

                        if (dataSources.Count > 0) {
                            yield return nodeDataSources;
                        }
                    }
                    yield break;
                }
                // Table and data source children are new LayerTreeNode objects on every call,
                // unlike the group members below.
                if (element.ElementType == VisualElement.NodeTables) {
                    using (var e = visualization.Document.TableLayers.GetEnumerator()) {
                        while (e.MoveNext()) {
                            var item = e.Current;
                            var visualtable = new VisualTable(visualization, item);
                            yield return new LayerTreeNode(visualtable);
                        }
                    }
                    yield break;
                }

                if (element.ElementType == VisualElement.NodeDataSources) {
                    using (var e = dataSources.GetEnumerator()) {
                        while (e.MoveNext()) {
                            var visualDataSource = e.Current;
                            yield return new LayerTreeNode(visualDataSource);
                        }
                    }
                    yield break;
                }

                // Any other group lists its members. Each member's LayerTreeNode is created once
                // and stored in its Tag, so later listings return the same node object.
                VisualGroup group = element as VisualGroup;
                if (group != null) {
                    using (var e = group.GetEnumerator()) {
                        while (e.MoveNext()) {
                            var current = e.Current;
                            if (current.Tag == null) { current.Tag = new LayerTreeNode(current, displayProviderName); }
                            yield return current.Tag;
                        }
                    }
                }
            }
        }

        public override bool IsLeaf(TreePath treePath) {
            LayerTreeNode node = (LayerTreeNode)treePath.LastNode;
            // Only raster layers are leaves; every other element reports itself as expandable,
            // even when it has no children.
            return node.Element is VisualRasterLayer;
        }

        /// <summary>
        /// Raises a structure change for the node's subtree and expands it again. It then restores
        /// the earlier selection by finding the node that now carries the old selected Tag.
        /// Restoring is skipped when there was no selection or when the first root child is the
        /// node being refreshed.
        /// </summary>
        public void RefreshChildren(TreeNodeAdv node) {
            TreePath parentTreePath = treeView.GetPath(node);
            if (parentTreePath == null) { return; }
            TreeNodeAdv oldSelected = treeView.SelectedNode;
            OnStructureChanged(new TreePathEventArgs(parentTreePath));
            Expand(node);
            if (oldSelected == null || oldSelected.Tag == null || node == treeView.Root.Children[0]) { return; }
            TreeNodeAdv newSelected = treeView.FindNodeByTag(oldSelected.Tag);
            treeView.SelectedNode = newSelected;
        }

        public void NodeChanged(TreeNodeAdv node) {
            // Change events are addressed by the parent's path plus the changed child, so a node
            // whose parent has no path is ignored.
            TreePath parentTreePath = treeView.GetPath(node.Parent);
            if (parentTreePath != null) {
                OnNodesChanged(new TreeModelEventArgs(parentTreePath, new TreeNodeAdv[] { node }));
            }
        }

        public static void Expand(TreeNodeAdv node) {
            if (node.Tag is LayerTreeNode layerTreeNode) {
                // A group marked Collapsed is collapsed and its subtree is left alone. Any other
                // node is expanded, and its children are handled recursively.
                if (layerTreeNode.Element is VisualGroup visualGroup && visualGroup.Collapsed) {
                    node.Collapse();
                    return;
                }
            }

            node.Expand();
            foreach (TreeNodeAdv child in node.Children) { Expand(child); }
        }
    }
}
