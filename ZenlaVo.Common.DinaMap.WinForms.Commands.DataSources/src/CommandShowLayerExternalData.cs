/*
 * Provides a dockable viewer for the external data linked to the selected vector layer's entities.
 * The query comes from the data-source manager by layer name, and the save button is enabled only
 * when that query's provider reports modifications. Layer, data-source, metadata and selection
 * events lead to SetDataSourceForLayer or ShowData, which cancel any running DataReader and start
 * a new background read over the selected entities. Unlike the attributes viewer, it has no
 * guide-layer case, no layer-visibility check and draws nothing on the map.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    public class CommandShowLayerExternalData : CommandBase
    {
        private static string MSG_LayerExternalData = "Datos externos de la capa";
        private static string MSG_RowsFound = "filas encontradas";
        private static string MSG_RequestCancelled = "Petición de datos cancelada";
        private static string MSG_ReadingData = "Leyendo datos ...";
        private static string MSG_NoQueryDefined = "No hay ninguna columna marcada con Query para la capa";
        private readonly IDataSourceManager dataSourceManager;
        private readonly ILogger logger;
        private readonly FormDockedDataViewer viewer;
        private VectorLayer layer;
        private IDataSourceQuery currentQuery;
        private DataReader reader;

        static CommandShowLayerExternalData()
        {
            Helpers.TranslateMessages<CommandShowLayerExternalData>();
        }

        public CommandShowLayerExternalData(IFramework framework)
            : base(framework.CommandManager)
        {
            dataSourceManager = framework.DataSourceManager;
            logger = framework.Logger;
            EnabledWithVisualization = true;
            viewer = new FormDockedDataViewer(Document, framework)
                         {
                             PersistString = "ExternalData",
                             Caption = MSG_LayerExternalData,
                             ButtonGoVisible = false,
                             ButtonSaveVisible = true
                         };
            // Enablement follows the dock's hidden state, and becoming visible reloads the data,
            // as in the attributes command.
            viewer.DockStateChanged += delegate
            {
                Enabled = CanEnable();
                if (!viewer.IsHidden) SetDataSourceForLayer();
            };
        }

        protected override bool CanEnable()
        {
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
            layer = Document.SelectedVectorLayer;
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
            // The layer name is matched case-insensitively; only the query and save-button state
            // are refreshed here, and no new read is started.
            if (currentQuery != null && string.Compare(currentQuery.LayerName, layerName, true) == 0)
                SetCurrentQuery();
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
            // Only selections on the remembered layer start a read.
            if (layer == e.Selection.Layer)
                ShowData(e.Selection);
        }

        private void SetDataSourceForLayer()
        {
            SetCurrentQuery();
            // With no external query, any running read is cancelled and the viewer's layer
            // configuration is reset to null.
            if (currentQuery == null)
            {
                // Cancela la lectura en curso.
                if (reader != null)
                {
                    reader.Cancel();
                    reader = null;
                }
                viewer.ConfigureLayer(null, null);
            }
            else
                ShowData(layer.Selection);
        }

        private void SetCurrentQuery()
        {
            currentQuery = null;
            if (layer != null)
                currentQuery = dataSourceManager.GetExternalQuery(layer.LayerName);
            // Recomputed each time the query is resolved, so the save button reflects the
            // provider's Modified flag at that moment; with no layer or no external query it is
            // false.
            viewer.ButtonSaveEnabled = currentQuery != null && currentQuery.DataSource.Provider.Modified;
        }

        private void ShowData(Selection selection)
        {
            // Cancela la lectura en curso.
            if (reader != null)
            {
                reader.Cancel();
                reader = null;
            }
            // An empty selection (Count 0) also clears the viewer, in addition to a hidden viewer,
            // a missing query or a null selection.
            if (viewer.IsHidden || currentQuery == null || selection == null || selection.Count == 0)
            {
                viewer.ClearData();
                return;
            }

            // Lee los datos en segundo plano para no demorar la interfaz de usuario.
            IGeometryEntity[] geometries = selection.GetEntities();

            // The entities are taken from the selection here and passed to the reader as an array.
            reader = new DataReader(viewer, logger, layer, geometries, currentQuery);
        }

        /// <summary>
        /// Background reader for an external query: it checks the join criteria, collects the rows
        /// for each entity, then configures the viewer for the external table and fills it unless
        /// cancelled.
        /// </summary>
        private class DataReader
        {
            private readonly FormDockedDataViewer viewer;
            private readonly ILogger logger;
            private readonly VectorLayer layer;
            private readonly IEnumerable<IGeometryEntity> geometries;
            private readonly IDataSourceQuery query;
            /// <summary>
            /// Set by Cancel or by an exception. It is checked before and after each GetValues
            /// call, so rows from a call that returns after cancellation are not added.
            /// </summary>
            private bool cancelled;

            public DataReader(FormDockedDataViewer viewer, ILogger logger, VectorLayer layer,
                              IEnumerable<IGeometryEntity> geometries, IDataSourceQuery query)
            {
                this.viewer = viewer;
                this.logger = logger;
                this.layer = layer;
                this.geometries = geometries;
                this.query = query;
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
                List<DataSourceRow> dataTable = new List<DataSourceRow>();
                viewer.SetActionMessage(MSG_ReadingData);

                try
                {
                    // Without join criteria no rows are read. The missing-query text is logged as
                    // an exception, and the return still runs the finally block with cancelled
                    // false. The viewer is therefore configured with an empty table, and "0 filas
                    // encontradas" is logged.
                    if (!query.DataSource.HasJoinCriteria(query))
                    {
                        string message = MSG_NoQueryDefined + " " + layer.LayerName;
                        logger.Log(new Exception(message));
                        return;
                    }

                    // Obtiene las entidades de la capa.
                    foreach (IGeometryEntity geometry in geometries)
                    {
                        // La operación se ha cancelado. Sale del bucle de geometrías.
                        if (cancelled)
                            break;

                        // Obtiene los datos de la consulta.
                        DataSourceRow[] rows = query.GetValues(layer.Metadata, geometry);
                        // La operación se ha cancelado, sale del bucle de geometrías.
                        if (cancelled)
                            break;

                        dataTable.AddRange(rows);
                    }
                }
                catch (Exception exception)
                {
                    // An exception counts as a cancellation: the viewer keeps its previous rows
                    // and the cancellation message is logged.
                    cancelled = true;
                    ExceptionHandler.LogException(exception);
                }
                finally
                {
                    viewer.SetActionMessage(null);
                    if (!cancelled)
                    {
                        // Anota en el log.
                        logger.Log(dataTable.Count + " " + MSG_RowsFound);
                        // Rellena el formulario.
                        viewer.ConfigureExternalTable(query);
                        viewer.SetData(dataTable);
                    }
                    else
                        logger.Log(MSG_RequestCancelled);
                }
            }
        }
    }
}
