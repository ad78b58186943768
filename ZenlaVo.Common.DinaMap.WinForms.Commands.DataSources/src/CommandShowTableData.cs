/*
 * Shows the attribute rows of the selected table layer in a dockable grid viewer and reloads them
 * when the selection, the data sources, that layer's query or a committed edit changes. Every
 * trigger ends in SetCurrentQuery, which looks up the layer's query through the data source
 * manager and then either clears the viewer or starts a DataReader. Only one reader is kept at a
 * time, and any earlier reader is cancelled before a new one replaces it, so superseded results
 * are never shown. The reader is started through Helpers.BeginThread, and it hands its rows and
 * table configuration to the viewer only if it was not cancelled.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    public class CommandShowTableData : CommandUI
    {
        // Translatable messages
        private static string MSG_TableData = "Tabla";
        private static string MSG_RowsFound = "filas encontradas";
        private static string MSG_RequestCancelled = "Petición de datos cancelada";
        private static string MSG_ReadingData = "Leyendo datos ...";

        private readonly IDataSourceManager dataSourceManager;
        private readonly ILogger logger;
        private readonly FormDockedDataViewer viewer;
        /// <summary>
        /// Set from the selected visual table and null when none is selected; while null, committed
        /// edits are ignored and SetCurrentQuery clears the viewer.
        /// </summary>
        private TableLayer tableLayer;
        /// <summary>
        /// Recomputed on every SetCurrentQuery and compared by layer name when a query change is
        /// announced.
        /// </summary>
        private IDataSourceQuery currentQuery;

        /// <summary>
        /// The one in-flight reader, or null; it is cancelled and dropped before being replaced or
        /// when the viewer is cleared.
        /// </summary>
        private DataReader reader;

        static CommandShowTableData()
        {
            Helpers.TranslateMessages<CommandShowTableData>();
        }

        public CommandShowTableData(IFramework framework)
            : base(framework)
        {
            this.dataSourceManager = framework.DataSourceManager;
            this.logger = ((IBaseFramework)framework).Logger;

            this.EnabledWithVisualization = true;

            framework.UndoRedoManager.EditStepCommited += undoRedoManager_EditStepCommited;

            viewer = new FormDockedDataViewer(Document, framework)
                         {
                             PersistString = "TableData",
                             Caption = MSG_TableData,
                             ButtonGoVisible = false,
                             ButtonClearVisible = false,
                         };

            // Showing or hiding the viewer flips the command's enabled state and then reloads or
            // clears the data to match.
            viewer.DockStateChanged += (e, s) =>
                {
                    Enabled = CanEnable();
                    SetCurrentQuery();
                };
        }

        protected override bool CanEnable()
        {
            // The command is enabled only while the viewer is hidden, so it serves purely to
            // reopen the viewer.
            return viewer.IsHidden;
        }

        public override void OnActivated()
        {
            base.OnActivated();
            viewer.Show();
        }

        public override void OnSelectedTableChanged()
        {
            base.OnSelectedTableChanged();
            var visualTable = Document.SelectedTable;
            tableLayer = visualTable != null ? visualTable.Table : null;
            SetCurrentQuery();
        }

        public override void OnDataSourcesChanged()
        {
            base.OnDataSourcesChanged();
            SetCurrentQuery();
        }

        public override void OnDataSourceQueryChanged(string layerName)
        {
            base.OnDataSourceQueryChanged(layerName);

            // The comparison ignores case, so a change announced for "ROADS" reloads a current
            // query whose layer is "Roads".
            if (currentQuery != null && string.Compare(currentQuery.LayerName, layerName, true) == 0)
            {
                SetCurrentQuery();
            }
        }

        private void undoRedoManager_EditStepCommited(UndoRedoManagerAction action, EditStepChanges changes)
        {
            if (tableLayer == null)
                return;
            // After a restore, the previously read rows no longer match the document, so the query
            // is re-resolved and read again.
            if(action == UndoRedoManagerAction.Restore)
            {
                // Case: query data, close, open -> data needs to be re-read
                SetCurrentQuery();
                return;
            }
            if (action == UndoRedoManagerAction.Edit || action == UndoRedoManagerAction.Undo)
            {
                // refresh grid 
                if (null == changes)
                    return;
                // Only operations on this layer's metadata count; a commit that touches other
                // layers leaves the grid as it is.
                GeometryEditOperations operations = changes.GetOperations(tableLayer.Metadata);
                if (null == operations || operations.Changes == 0)
                {
                    return;
                }
                SetCurrentQuery();
            }
                    
        }

        private void SetCurrentQuery()
        {
            // Cleared first so that a failed lookup, or a missing table layer, never leaves a
            // stale query in place.
            currentQuery = null;
            if (tableLayer != null)
                currentQuery = dataSourceManager.GetQuery(tableLayer, true);
            // With nothing to show, any running read is cancelled and the viewer's table
            // configuration is reset to empty.
            if (viewer.IsHidden || currentQuery == null)
            {
                if (reader != null)
                {
                    reader.Cancel();
                    reader = null;
                }
                viewer.ConfigureTable(null, null);
                return;
            }
            ShowData();
        }

        private void ShowData()
        {
            // Cancelling here means only the newest reader can ever publish rows.
            if (reader != null)
            {
                reader.Cancel();
                reader = null;
            }
            if (viewer.IsHidden || currentQuery == null)
            {
                viewer.ClearData();
                return;
            }
            // The constructor starts reading immediately, so creating the reader is all that is
            // needed.
            reader = new DataReader(viewer, logger, tableLayer, currentQuery);
        }

        #region Nested type: DataReader

        private class DataReader
        {
            private readonly IDataSourceViewer viewer;
            private readonly ILogger logger;
            private readonly TableLayer tableLayer;
            private readonly IDataSourceQuery query;
            /// <summary>
            /// Set by Cancel or by an exception and checked between entities and between columns;
            /// it also decides whether results are published.
            /// </summary>
            private bool cancelled;

            public DataReader(IDataSourceViewer viewer, ILogger logger, TableLayer tableLayer, IDataSourceQuery query)
            {
                this.viewer = viewer;
                this.logger = logger;
                this.tableLayer = tableLayer;
                this.query = query;
                Helpers.BeginThread(Read);
            }

            public void Cancel()
            {
                // The busy message is cleared at once rather than when the read actually stops.
                viewer.SetActionMessage(null);
                cancelled = true;
            }

            private void Read()
            {
                List<DataSourceRow> resultRows = new List<DataSourceRow>();

                viewer.SetActionMessage(MSG_ReadingData);
                try
                {
                    // A table query is used directly, while a view is resolved to the data source
                    // table that has the view's name.
                    DataSourceTable table = query as DataSourceTable;
                    if (table == null && query is DataSourceView)
                    {
                        table = query.DataSource.GetTable(((DataSourceView)query).Name);
                    }

                    // Returning inside try still runs finally: when nothing was cancelled, the
                    // viewer receives zero rows and "0" is logged with the rows-found message.
                    if (table == null)
                        return;

                    var keys = new Dictionary<string, string>();

                    var docEntities = tableLayer.Provider.GetAttributes(tableLayer.Name, keys, tableLayer.Metadata.Date);
                    if (docEntities != null)
                    {

                        foreach (IGeometryEntity docEntity in docEntities)
                        {
                            object[] attributes = docEntity.Attributes;
                            // On cancellation the loop stops early, and finally then discards the
                            // partial rows.
                            if (cancelled)
                                break;
                            var row = new DataSourceRow(query)
                                          {
                                              Entity = docEntity,
                                              ReadOnly = docEntity.ReadOnly
                                          };
                            foreach (var column in table.Columns)
                            {
                                if (cancelled)
                                    break;
                                // Each column is filled by name from the entity's raw attribute
                                // array, as mapped by the layer metadata.
                                row[column.Name] = tableLayer.Metadata.GetValue(attributes, column.Name);
                            }
                            resultRows.Add(row);
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception is treated as a cancellation, so the rows gathered so far are
                    // not shown.
                    ExceptionHandler.LogException(e);
                    cancelled = true;
                }
                finally
                {
                    viewer.SetActionMessage(null);
                    if (!cancelled)
                    {
                        logger.Log(resultRows.Count + " " + MSG_RowsFound);
                        viewer.ConfigureTable(query, tableLayer);
                        viewer.SetData(resultRows);
                    }
                    else
                    {
                        logger.Log(MSG_RequestCancelled);
                    }

                }
            }
        }

        #endregion
    }
}
