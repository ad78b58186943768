/*
 * Builds a legend node's context menu by node type, after the simple legend's base entries and a
 * separator. Visualizations and groups get layer creation, opening and group handling. Vector
 * layers get properties, thematic legend, configuration, metadata saving, provider layers, GPX
 * import and removal. Raster layers get properties and removal, and loaded files get unloading.
 * Each item raises one of the events below with this control as sender, except the two Remove
 * layer items, which use OnLayerRemoved. Limited is read each time a menu is built, so a change
 * applies to the next menu opened.
 */
using System;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Legend.Leyenda
{
    /// <summary>
    /// Layer tree of the docked legend: the simple legend's tree and menu, plus the commands that
    /// create, open, group, remove and configure layers. As in the simple legend, the menu items
    /// only raise events; the presenter does the work on the selected node. With Limited set
    /// (functional limitation) the items that change the document's layers are left out.
    /// </summary>
    public class ControlLayerConfigurator : LeyendaSimple.ControlLayerConfigurator
    {
        #region TRANSLATE

        static string MSG_NewLayer = "Nueva capa";
        static string MSG_OpenLayer = "Abrir capa";
        static string MSG_NewGroup = "Nuevo grupo";
        static string MSG_DeleteGroup = "Quitar grupo";
        static string MSG_RemoveAllLayers = "Quitar todas las capas";
        static string MSG_RemoveLayer = "Quitar capa";
        static string MSG_Properties = "Propiedades";
        static string MSG_ThematicLegend = "Leyenda temática";
        static string MSG_ConfigureLayer = "Configurar capa";
        static string MSG_OtherLayers = "Añadir otras capas del proveedor";
        static string MSG_SaveMetadata = "Salvar metadatos";
        static string MSG_ImportGPX = "Importar GPX";
        static string MSG_UnloadFile = "Descargar fichero";

        static ControlLayerConfigurator()
        {
            Helpers.TranslateMessages<ControlLayerConfigurator>();
        }

        #endregion

        /// <summary>
        /// Each event starts with an empty delegate, so raising it from a menu handler never meets
        /// null even with no subscribers.
        /// </summary>
        public event EventHandler LayerCreated = delegate { };
        public event EventHandler LayerOpen = delegate { };
        public event EventHandler ReselectVectorLayers = delegate { };
        public event EventHandler ConfigureLayer = delegate { };
        public event EventHandler GroupCreated = delegate { };
        public event EventHandler GroupDeleted = delegate { };
        public event EventHandler AllLayersRemoved = delegate { };
        public event EventHandler ShowProperties = delegate { };
        public event EventHandler ShowThematicLegend = delegate { };
        public event EventHandler UnloadFile = delegate { };
        public event EventHandler ImportGPX = delegate { };
        public event EventHandler SaveMetadata = delegate { };

        /// <summary>
        /// Functional limitation: the document's layers may be viewed but not added, removed or
        /// reconfigured.
        /// </summary>
        public bool Limited { get; set; }

        /// <summary>
        /// Element types are tested in order. A node matching none of them gets only the base
        /// entries and the separator.
        /// </summary>
        protected override void CreateMenu(VisualElement element)
        {
            base.CreateMenu(element);
            this.contextMenu.AddSep();

            if (element is Visualization || element is VisualGroup)
            {
                // With Limited set, a visualization or group gets nothing beyond the base entries
                // and the separator.
                if (Limited) return;
                // New layers are vector layers only, so New is offered where they would go.
                if (element is Visualization || element.RootGroup == element.Visualization.VectorLayers)
                {
                    this.MenuItem(MSG_NewLayer, Properties.Resources.vector_add, (s, e) => this.LayerCreated(this, e));
                }
                // Open is offered on every visualization and group, including groups outside the
                // vector layer root where New is left out.
                this.MenuItem(MSG_OpenLayer, Properties.Resources.Folder, (s, e) => this.LayerOpen(this, e));
                if (element is VisualGroup group)
                {
                    this.contextMenu.AddSep();
                    this.MenuItem(MSG_NewGroup, Properties.Resources.chart_organisation_add, (s, e) => this.GroupCreated(this, e));
                    // The root groups of the view can't be removed.
                    if (group.Parent != null)
                    {
                        this.MenuItem(MSG_DeleteGroup, Properties.Resources.chart_organisation_delete, (s, e) => this.GroupDeleted(this, e));
                    }
                    // Remove all layers is offered on every group, root groups included.
                    this.MenuItem(MSG_RemoveAllLayers, Properties.Resources.vector_delete, (s, e) => this.AllLayersRemoved(this, e));
                }
            }
            else if (element is VisualVectorLayer visualVectorLayer)
            {
                var layer = visualVectorLayer.Layer;
                this.MenuItem(MSG_Properties, Properties.Resources.PropertiesHS, (s, e) => this.ShowProperties(this, e));
                this.MenuItem(MSG_ThematicLegend, Properties.Resources.chart_line_edit, (s, e) => this.ShowThematicLegend(this, e));
                // Properties and Thematic legend stay available in limited mode and for a node
                // without a layer. Every item after this needs Limited off and a layer.
                if (Limited || layer == null) return;
                this.contextMenu.AddSep();
                // Configuring and saving metadata both require the layer's metadata.
                if (layer.Metadata != null)
                {
                    this.MenuItem(MSG_ConfigureLayer, Properties.Resources.map_edit, (s, e) => this.ConfigureLayer(this, e));
                    this.MenuItem(MSG_SaveMetadata, Properties.Resources.table_save, (s, e) => this.SaveMetadata(this, e));
                }
                if (layer.Provider != null)
                {
                    this.MenuItem(MSG_OtherLayers, Properties.Resources.table_row_insert, (s, e) => this.ReselectVectorLayers(this, e));
                    // GPX import also needs metadata and a provider implementing
                    // IEditableVectorProvider. With a provider of another kind, only Add other
                    // layers is shown.
                    if (layer.Metadata != null && layer.Provider is IEditableVectorProvider)
                    {
                        this.MenuItem(MSG_ImportGPX, Properties.Resources.table_row_insert, (s, e) => this.ImportGPX(this, e));
                    }
                }
                // The simple legend already offers removal for dated links.
                if (!layer.IsLink)
                {
                    // Removal goes through OnLayerRemoved rather than through an event of this
                    // control.
                    this.MenuItem(MSG_RemoveLayer, Properties.Resources.vector_delete, this.OnLayerRemoved);
                }
            }
            else if (element is VisualRasterLayer)
            {
                this.MenuItem(MSG_Properties, Properties.Resources.PropertiesHS, (s, e) => this.ShowProperties(this, e));
                // A raster layer keeps Properties under Limited but loses removal.
                if (Limited) return;
                this.MenuItem(MSG_RemoveLayer, Properties.Resources.vector_delete, this.OnLayerRemoved);
            }
            else if (element is VisualElementFile)
            {
                // Under Limited a file node gets no entries of its own.
                if (Limited) return;
                this.MenuItem(MSG_UnloadFile, Properties.Resources.database, (s, e) => this.UnloadFile(this, e));
            }
        }
    }
}
