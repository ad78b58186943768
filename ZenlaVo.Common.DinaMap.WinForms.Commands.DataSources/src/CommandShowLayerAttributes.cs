/*
 * Provides a dockable viewer that lists the attribute rows of the selected vector layer's selected
 * entities, read through that layer's data-source query. Changes to the layer, guide layer, data
 * sources, query, metadata or selection lead to SetDataSourceForLayer or ShowData, which resolve
 * the query and start a background DataReader after cancelling the previous one. The guide layer
 * never gets a query; the viewer shows a header message for it instead. When two or more rows are
 * selected in the viewer, their entities are drawn on each visualization except "Print", with a
 * red outline and translucent green fill. The command is enabled only while the viewer is hidden,
 * and activating it shows the viewer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WeifenLuo.WinFormsUI.Docking;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Interfaces.Viewers;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    public class CommandShowLayerAttributes : CommandBase
    {
        private static string MSG_LayerAttributes = "Atributos de la capa";
        private static string MSG_RequestCancelled = "Petición de datos cancelada";
        private static string MSG_ReadingData = "Leyendo datos ...";
        private static string MSG_RowsFound = "filas encontradas";
        private static string MSG_AttributesHidden = "Los atributos de la capa guía se muestran en el Panel Capa Guía.";
        protected readonly IFramework framework;
        private readonly IViewerCollection viewerCollection;
        private readonly IDataSourceManager dataSourceManager;
        private readonly ILogger logger;
        private readonly FormDockedDataViewer viewer;
        private VectorLayer layer;
        private IDataSourceQuery currentQuery;
        private DataReader reader;
        /// <summary>
        /// True while the viewer's multi-row selection should be drawn on the map; cleared when the
        /// viewer has no selected items or when the layer's own selection changes.
        /// </summary>
        private bool EndPaintRequired;
        /// <summary>
        /// Fixed style for drawing viewer selections, built once in the constructor; protected and
        /// readonly, so subclasses can change its properties but cannot replace it.
        /// </summary>
        protected readonly VisualVectorLayerSettingsUI drawingSettingsUI;

        static CommandShowLayerAttributes()
        {
            Helpers.TranslateMessages<CommandShowLayerAttributes>();
        }

        public CommandShowLayerAttributes(IFramework framework, IViewerCollection viewerCollection)
            : base(framework.CommandManager)
        {
            this.framework = framework;
            this.viewerCollection = viewerCollection;
            dataSourceManager = framework.DataSourceManager;
            logger = framework.Logger;
            EnabledWithVisualization = true;
            // GetViewer is virtual and called from this constructor, so an override runs before
            // the body of a derived constructor has assigned that class's fields.
            viewer = GetViewer();
            viewer.PersistString = "LayerData";
            viewer.Caption = MSG_LayerAttributes;
            // Hiding or showing the dock re-evaluates enablement; on becoming visible the data is
            // reloaded, because ShowData only clears the viewer while it is hidden.
            viewer.DockStateChanged += delegate
            {
                Enabled = CanEnable();
                if (!viewer.IsHidden) SetDataSourceForLayer();
            };
            viewer.SelectionChanged += viewer_SelectionChanged;
            var settings = new VisualVectorLayerSettingsUI();
            settings.LineVisible = true;
            settings.LineColor = Color.Red;
            settings.LineWidth = 2;
            settings.FillVisible = true;
            settings.FillStyle = BrushStyle.Sólido;
            settings.SolidBrush.Color = Color.Green;
            settings.SolidBrush.Opacity = 30;
            drawingSettingsUI = settings;
        }

        protected virtual FormDockedDataViewer GetViewer()
        {
            return new FormDockedDataViewer(Document, framework);
        }

        private void viewer_SelectionChanged(object sender, EventArgs e)
        {
            // A single selected row draws nothing; with two or more, the flag is raised and the
            // viewers are refreshed so OnVisualizationEndPaint draws the selection.
            if (viewer.GetItemsCount() > 1)
            {
                EndPaintRequired = true;
                viewerCollection.Refresh(false);
            }
        }

        public override void OnVisualizationEndPaint(LayerPainterEventArgs e)
        {
            // Dibuja las selecciones del formulario.
            if (!EndPaintRequired)
                return;
            if (e.Visualization.Name == "Print")
                return;
            // A null or empty selection clears the flag, so later paints return early until the
            // viewer selection changes again.
            var geometries = viewer.GetItemsSelected();
            if (geometries == null || geometries.Count == 0)
            {
                EndPaintRequired = false;
                return;
            }
            // Each visualization draws with its own transform, so the same entities land in the
            // right place in every view.
            var drawing = new GeometryDrawing((Graphics)e.Graphics, e.Visualization.Trf, framework.GeometryLibrary, dataSourceManager, framework.PreferencesManager);
            drawing.DrawGeometries(layer, geometries, drawingSettingsUI);
        }

        protected override bool CanEnable()
        {
            // Enabled exactly while the viewer is hidden; once it is shown, the command is
            // disabled until the dock is hidden again.
            return viewer.IsHidden;
        }

        public override void OnActivated()
        {
            base.OnActivated();
            viewer.Show();
        }

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            // The other event handlers all work on this remembered layer, so it is stored before
            // the reload.
            layer = Document.SelectedVectorLayer;
            SetDataSourceForLayer();
        }

        public override void OnGuideLayerChanged()
        {
            base.OnGuideLayerChanged();
            SetDataSourceForLayer();
        }

        public override void OnDataSourcesChanged()
        {
            base.OnDataSourcesChanged();
            SetDataSourceForLayer();
        }

        public override void OnDataSourceQueryChanged(string layerName)
        {
            base.OnDataSourceQueryChanged(layerName);
            // The layer name is compared case-insensitively, and only a change to the query
            // currently shown causes a reload.
            if (currentQuery != null && string.Compare(currentQuery.LayerName, layerName, true) == 0)
                SetDataSourceForLayer();
        }

        public override void OnVectorLayerMetadataChanged(VectorLayerEventArgs e)
        {
            base.OnVectorLayerMetadataChanged(e);
            if (layer == e.Layer)
                SetDataSourceForLayer();
        }

        public override void OnSelectionChanged(SelectionEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Selections on other layers are ignored; a new selection on this layer also stops the
            // drawing of the viewer's earlier multi-row highlight.
            if (layer == e.Selection.Layer)
            {
                EndPaintRequired = false;
                ShowData(e.Selection);
            }
        }

        private void SetDataSourceForLayer()
        {
            SetCurrentSourceAndTable();
            // With no query, the viewer's layer configuration is set to null. For the guide layer
            // a header message says where its attributes appear; for any other layer the action
            // message is cleared.
            if (currentQuery == null)
            {
                // Cancela la lectura en curso.
                if (reader != null)
                {
                    reader.Cancel();
                    reader = null;
                }
                viewer.ConfigureLayer(null, null);
                if (Document.GuideLayer != null && layer == Document.GuideLayer)
                {
                    viewer.SetHeaderMessage(MSG_AttributesHidden);
                    return;
                }
                viewer.SetActionMessage(null);
            }
            else
                ShowData(layer.Selection);
        }

        private void SetCurrentSourceAndTable()
        {
            currentQuery = null;
            // Returning with a null query here is what makes SetDataSourceForLayer show the
            // guide-layer message.
            if (layer == null || layer == Document.GuideLayer)
                return;
            currentQuery = dataSourceManager.GetQuery(layer, true);
        }

        private void ShowData(Selection layerSelection)
        {
            // Cancela la lectura en curso.
            if (reader != null)
            {
                reader.Cancel();
                reader = null;
            }
            // Los atributos están ocultos, la capa no tiene fuente de datos o no hay selección actual en la capa.
            if (viewer.IsHidden || currentQuery == null || layerSelection == null)
            {
                viewer.ClearData();
                return;
            }
            // Si no es visible en ninguna vista, sale.
            if (!IsLayerVisible(layer))
            {
                viewer.ClearData();
                return;
            }
            // Lee los datos en segundo plano para no demorar la interfaz de usuario.
            reader = new DataReader(viewer, logger, layer, currentQuery, layerSelection);
        }

        private bool IsLayerVisible(VectorLayer layer)
        {
            // Every visualization of the document is checked, not just the selected one: the layer
            // counts as visible if any of them holds it and shows it in its current extent.
            var layers = Document.Visualizations.Select(view => view.SearchVectorLayer(layer));
            return layers.Any(vlayer => vlayer != null && vlayer.IsVisibleInExtension());
        }

        #region Clase DataReader

        /// <summary>
        /// Reads query rows for a selection's entities on a thread started by its own constructor
        /// and, unless cancelled, configures and fills the viewer at the end.
        /// </summary>
        private class DataReader
        {
            private readonly IDataSourceViewer viewer;
            private readonly ILogger logger;
            private readonly VectorLayer layer;
            private readonly IDataSourceQuery query;
            private readonly Selection layerSelection;
            /// <summary>
            /// Set by Cancel from the command's side or by an exception in Read. It is checked once
            /// per entity, and again in the finally block, which fills the viewer only if it is
            /// still false.
            /// </summary>
            private bool cancelled;

            public DataReader(IDataSourceViewer viewer, ILogger logger, VectorLayer layer, IDataSourceQuery query,
                              Selection layerSelection)
            {
                this.viewer = viewer;
                this.logger = logger;
                this.layer = layer;
                this.query = query;
                this.layerSelection = layerSelection;
                // Lee los datos en segundo plano.
                Helpers.BeginThread(Read);
            }

            public void Cancel()
            {
                viewer.SetActionMessage(null);
                cancelled = true;
            }

            private void Read()
            {
                List<ZenlaVo.Common.DinaMap.Data.DataSourceRow> dataTable = new List<ZenlaVo.Common.DinaMap.Data.DataSourceRow>();
                viewer.SetActionMessage(MSG_ReadingData);

                try
                {
                    // Obtiene las entidades con las que se abrirá el formulario.
                    IGeometryEntity[] geometries = layerSelection.GetEntities();
                    // Attributes are prefetched once for the whole entity set before the
                    // per-entity GetValues calls.
                    Prefetch.PrefetchAttributes(layer, query, geometries);
                    // Obtiene la fila de datos para las entidades de la capa.
                    foreach (IGeometryEntity geometry in geometries)
                    {
                        if (cancelled)
                            break;
                        ZenlaVo.Common.DinaMap.Data.DataSourceRow[] rows = query.GetValues(layer.Metadata, geometry);
                        foreach (ZenlaVo.Common.DinaMap.Data.DataSourceRow row in rows)
                        {
                            // Each row is linked to its source entity and takes that entity's
                            // read-only flag.
                            row.Entity = geometry;
                            row.ReadOnly = geometry.ReadOnly;
                        }
                        dataTable.AddRange(rows);
                    }
                }
                catch (Exception exception)
                {
                    ExceptionHandler.LogException(exception);
                    // An exception counts as a cancellation: the viewer keeps its previous rows
                    // and the cancellation message is logged instead of a row count.
                    cancelled = true;
                }
                finally
                {
                    // The reading message is always cleared; for example, 3 entities with 2 rows
                    // each log "6 filas encontradas" before the viewer is configured and given the
                    // 6 rows.
                    viewer.SetActionMessage(null);
                    if (!cancelled)
                    {
                        // Anota en el log.
                        logger.Log(dataTable.Count + " " + MSG_RowsFound);
                        // Rellena el formulario.
                        viewer.ConfigureLayer(query, layer);
                        viewer.SetData(dataTable);
                    }
                    else
                        logger.Log(MSG_RequestCancelled);
                }
            }
        }

        #endregion Clase DataReader
    }
}
