/*
 * Builds one print document holding a set of template pages for each selected guide-layer entity,
 * then opens its PDF. It is enabled only while the guide layer has a parent layer, metadata that
 * is not read-only, and a non-empty selection, and it rechecks this on guide selection changes and
 * parent-layer changes. Activation asks for a template, ends the guide viewer's pending edit,
 * clears the factory's temporary files and creates the document. For each entity it adds pages,
 * highlights the entity and its first parent entity, inserts their attribute rows as "Data" and
 * per-species tree counts as "ArbolesCroquis", and frames every view. A progress form shows the
 * entity count and can cancel the run, which closes the document without opening it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.Printing;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Data;
using ZenlaVo.Common.DinaMap;
using ZenlaVo.Common.WinControls;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuidePrint : CommandUI
    {
        private static string MSG_Description;
        private static string MSG_SelectRST;
        private static string MSG_GeneratingReport;
        private static string MSG_ProcessingEntity;

        private readonly IDataSourceManager dataSourceManager;

        private readonly IPreferencesManager preferencesManager;

        private readonly IGuideLayerManager _guideLayerManager;

        private readonly IPrintDocumentFactory _printDocumentFactory;

        private readonly IGeometrySelector _geometrySelector;

        static CommandGuidePrint()
        {
            MSG_Description = "Impresión de una salida gráfica de las líneas seleccionadas";
            MSG_SelectRST = "Seleccione una plantilla de impresión";
            MSG_GeneratingReport = "Generando informe";
            MSG_ProcessingEntity = "Procesando entidad";

            Helpers.TranslateMessages<CommandGuidePrint>();
        }

        public CommandGuidePrint(IFramework framework, IGuideLayerManager guideLayerManager, IPrintDocumentFactory printDocumentFactory, IGeometrySelector geometrySelector)
            : base(framework)
        {
            _guideLayerManager = guideLayerManager;

            _printDocumentFactory = printDocumentFactory;

            _geometrySelector = geometrySelector;

            dataSourceManager = framework.DataSourceManager;

            preferencesManager = framework.PreferencesManager;

            EnabledWithVisualization = true;
            Description = MSG_Description;

            _guideLayerManager.SelectedEntitiesChanged += this.guideLayerManager_SelectedEntitiesChanged;
        }

        private void guideLayerManager_SelectedEntitiesChanged(object sender, EventArgs e)
        {
            Enabled = CanEnable();
        }

        public override void OnParentLayerChanged(VectorLayerEventArgs e)
        {
            base.OnParentLayerChanged(e);

            Enabled = CanEnable();
        }

        protected override bool CanEnable()
        {
            // All five conditions must pass. A guide layer whose metadata is ReadOnly cannot be
            // printed even with entities selected.
            if (Document.GuideLayer == null
                || Document.GuideLayer.ParentLayer == null
                || Document.GuideLayer.Metadata == null
                || Document.GuideLayer.Metadata.ReadOnly
                || _guideLayerManager.SelectionCount == 0)
            {
                return false;
            }

            return true;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            var guideLayer = Document.GuideLayer;

            if (guideLayer == null)
            {
                return;
            }

            try
            {
                string templateFile = string.Empty;
                using (var openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Title = MSG_SelectRST;
                    // Two separate filter entries, .dmrst listed first and .rst second.
                    openFileDialog.Filter = @"*.dmrst|*.dmrst|*.rst|*.rst";

                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        templateFile = openFileDialog.FileName;
                    }

                    // An empty template path, from Cancel or any non-OK result, terminates the
                    // command before temporary files are touched or a document is created.
                    if (string.IsNullOrEmpty(templateFile))
                    {
                        Terminate();
                        return;
                    }
                }

                _guideLayerManager.DataViewer.EndEdit();

                // Temporary files from earlier runs are deleted before the new document is
                // created.
                _printDocumentFactory.DeleteTempFiles();
                var printDocument = _printDocumentFactory.CreatePrintDocument();

                using (var dlgProgress = new FormProgress())
                {
                    dlgProgress.Text = MSG_GeneratingReport;
                    dlgProgress.SendMessage(MSG_ProcessingEntity);
                    dlgProgress.Show();

                    // Both queries are fetched once and reused for every entity. The parent query
                    // stays null when there is no parent layer, and parent rows are then never
                    // added.
                    var guideLayerQuery = dataSourceManager.GetQuery(guideLayer, false);
                    IDataSourceQuery parentLayerQuery = null;

                    if (guideLayer.ParentLayer != null)
                    {
                        parentLayerQuery = dataSourceManager.GetQuery(guideLayer.ParentLayer, false);
                    }

                    int contador = 0;
                    var entities = _guideLayerManager.GetSelectedEntities();
                    foreach (var entity in entities)
                    {
                        // The counter is pre-incremented, so with 3 entities the messages count 1,
                        // 2, 3 of 3.
                        dlgProgress.SendMessage($"{MSG_ProcessingEntity} {++contador} de {entities.Count}");

                        // Cancelling closes the document and returns, so no PDF is opened.
                        if (dlgProgress.Cancelled)
                        {
                            printDocument.Close();
                            Terminate();
                            return;
                        }

                        // The template's pages are added once per entity, so N selected entities
                        // give N copies of the template in one document.
                        printDocument.AddPages(templateFile);

                        var guideHighlight = preferencesManager.Preferences.Appearance.Printer.GuideLayerHighlight;
                        // Clearing first keeps the previous entity's highlights from carrying over
                        // to this entity's pages.
                        printDocument.MapPainter.ClearHighlightItems();

                        printDocument.MapPainter.AddHighlightItems(guideLayer, new[] { entity }, guideHighlight);

                        IGeometryEntity layerEntity = null;
                        // Only the first parent entity is used, for highlighting, for the parent
                        // attribute row and for framing the views, even if more are returned.
                        var layerEntities = _guideLayerManager.GetParentEntities(entity);
                        if (layerEntities != null && layerEntities.Count > 0)
                        {
                            layerEntity = layerEntities[0];
                            var layerHighlight = preferencesManager.Preferences.Appearance.Printer.LayerHighlight;
                            printDocument.MapPainter.AddHighlightItems(guideLayer.ParentLayer, new[] { layerEntity }, layerHighlight);
                        }

                        // The data object starts from the guide query's data source. A guide row
                        // is added only if the query returns one, and a parent row only if a
                        // parent entity, a parent query and rows all exist.
                        var data = new DataSourceDynamicObject(Document, new[] { guideLayerQuery.DataSource });
                        var rows = guideLayerQuery.GetValues(guideLayer.Metadata, entity);
                        if (rows.Length > 0)
                        {
                            data.AddRow(guideLayer, guideLayerQuery, rows[0]);
                        }

                        if (layerEntity != null && parentLayerQuery != null)
                        {
                            var parentRows = parentLayerQuery.GetValues(guideLayer.ParentLayer.Metadata, layerEntity);
                            if (parentRows != null && parentRows.Length > 0)
                            {
                                data.AddRow(guideLayer.ParentLayer, parentLayerQuery, parentRows[0]);
                            }
                        }

                        data.AddTables(dataSourceManager);

                        // Inserted under the fixed names "Data" and "ArbolesCroquis"; renaming
                        // either changes what the template receives.
                        printDocument.InsertData("Data", data);

                        // The tree counts use the guide entity's own shape as the search polygon,
                        // not the parent's.
                        var arbolDataObject = GetArboles(entity.Shape);
                        printDocument.InsertData("ArbolesCroquis", arbolDataObject);

                        // Views are framed on the parent entity's bounding box when one was found,
                        // otherwise on the guide entity's box.
                        var shape = layerEntity != null ? layerEntity.Shape : entity.Shape;

                        foreach (var view in printDocument.Views)
                        {
                            // A new BoxEntity is built for each view from the shape's SRID and
                            // box.
                            var boxEntity = new BoxEntity(shape.SRID, shape.Box);
                            printDocument.InsertView(view, boxEntity, null, 0); 
                        }
                    }
                }

                if (printDocument != null)
                {
                    printDocument.Close();
                    // Process.Start on the file path opens the PDF with the handler registered for
                    // that file type.
                    Process.Start(printDocument.PdfFile);
                }
            }
            catch (Exception ex)
            {
                // Any failure goes to the shared handler, and the command is still terminated
                // below.
                ExceptionHandler.HandleException(ex);
            }

            Terminate();
        }

        /// <summary>
        /// Counts the features of a tree layer that fall inside polygon, grouped by their ESPECIE
        /// code, and returns six integer counts plus TotalFS. Every count stays 0 when no tree
        /// layer matches, it has no ESPECIE attribute, or polygon or its box is null.
        /// </summary>
        private DynamicObject GetArboles(IGeometryShape polygon)
        {
            int almendros = 0;
            int avellanos = 0;
            int algarrobos = 0;
            int nogales = 0;
            int pistachos = 0;
            int otros = 0;

            // Layer names are compared ignoring case. The first document layer, in VectorLayers
            // order, that matches any of these names is used.
            string[] trees = { "ARBOL_FS_FEGA", "ARBOL_FS", "T$ARBOL_FS", "ARBOLES" };

            // Despite its name, this holds the matched tree layer, not the document's guide layer.
            VectorLayer guideLayer = null;
            foreach (var vectorLayer in this.Document.VectorLayers)
            {
                foreach (var tree in trees)
                {
                    if (string.Equals(vectorLayer.LayerName, tree, StringComparison.OrdinalIgnoreCase))
                    {
                        guideLayer = vectorLayer;
                        break;
                    }
                }

                if (guideLayer != null)
                {
                    break;
                }
            }

            if (guideLayer != null)
            {
                int idEspecie = -1;
                // The attribute is found by an exact, case-sensitive match on "ESPECIE".
                for (int i = 0; i < guideLayer.Metadata.AttributeInfos.Length; i++)
                {
                    if (guideLayer.Metadata.AttributeInfos[i].Name == "ESPECIE")
                    {
                        idEspecie = i;
                        break;
                    }
                }

                if (idEspecie != -1 && polygon != null && polygon.Box != null)
                {
                    var geometries = this.GetGeometriesInPolygon(guideLayer, polygon);
                    foreach (var geometry in geometries)
                    {
                        // Codes are compared exactly after ToString, so lowercase or unknown codes
                        // fall to default and are left out of TotalFS. For example, codes L, L, P,
                        // X give Almendros 2, Pistachos 1 and TotalFS 3.
                        switch (geometry.Attributes[idEspecie].ToString())
                        {
                            case "L":
                                almendros++;
                                break;
                            case "V":
                                avellanos++;
                                break;
                            case "G":
                                algarrobos++;
                                break;
                            case "N":
                                nogales++;
                                break;
                            case "P":
                                pistachos++;
                                break;
                            case "O":
                                otros++;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            var dynamicObject = new DynamicObject();
            // Type.GetType("System.Int32") resolves to the same type as typeof(int).
            dynamicObject.AddProperty("Almendros", Type.GetType("System.Int32"), almendros);
            dynamicObject.AddProperty("Avellanos", Type.GetType("System.Int32"), avellanos);
            dynamicObject.AddProperty("Algarrobos", Type.GetType("System.Int32"), algarrobos);
            dynamicObject.AddProperty("Nogales", Type.GetType("System.Int32"), nogales);
            dynamicObject.AddProperty("Pistachos", Type.GetType("System.Int32"), pistachos);
            dynamicObject.AddProperty("OtrosFS", Type.GetType("System.Int32"), otros);
            dynamicObject.AddProperty("TotalFS", Type.GetType("System.Int32"), almendros + avellanos + algarrobos + nogales + pistachos + otros);

            return dynamicObject;
        }

        /// <summary>
        /// Copies the selector's matches for polygon in geometriesLayer into a new list. The
        /// command's Trf and a true flag are passed through to the selector unchanged.
        /// </summary>
        public IList<IGeometryEntity> GetGeometriesInPolygon(VectorLayer geometriesLayer, IGeometryShape polygon)
        {
            return new List<IGeometryEntity>(_geometrySelector.SearchGeometriesInPolygon(geometriesLayer, Trf, polygon, true));
        }
    }
}
