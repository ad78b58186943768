/*
 * Keeps a docked grid viewer in step with the document's guide layer and tracks which guide
 * geometries are selected. When the guide layer changes, or its data source query is reconfigured,
 * ReadQuery sets Query and then LoadData refills the viewer. Setting Query links the parent layer
 * and may load a backup layer. Grid row clicks and committed undo/redo steps both go through
 * StoreSelectedEntities, which re-reads the selected geometries by ID, and then raise
 * SelectedEntitiesChanged. Parent and sibling lookups build criteria from the query and merge the
 * resulting shapes with GeometryEdit.Union for editing tools. ZoomToSelection fits the current
 * visualization to the selection, preferring parent entities when there are any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.DinaMap.ViewOperations;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class GuideLayerManager : IGuideLayerManager
    {
        #region End user messages

        /// <summary>
        /// These fields are not readonly, so they can be reassigned at run time. They supply the
        /// viewer caption, the logged missing-parent error and the zoom failure message.
        /// </summary>
        static string MSG_GuideLayer = "Panel Capa Guía: ";
        static string MSG_GuideLayerCroquis = "Declaración: ";
        static string MSG_RelatedLayerDoesNotExist = "No existe la capa padre";
        static string MSG_GeometryNotFound = "Geometría no encontrada";

        /// <summary>
        /// The static constructor runs once, before the first instance is created or a static
        /// member is used, so the helper call happens before any message field is read.
        /// </summary>
        static GuideLayerManager()
        {
            Helpers.TranslateMessages<GuideLayerManager>();
        }

        #endregion End user messages

        /// <summary>
        /// Both events start with an empty delegate, so raising them needs no null check even when
        /// nothing is subscribed.
        /// </summary>
        public event EventHandler LoadedData = delegate { };
        public event EventHandler SelectedEntitiesChanged = delegate { };
        private readonly Document document;
        private readonly IFramework framework;
        private readonly GeometryEdit geometryEdit;
        private readonly ILogger logger;
        private readonly FormDockedGuideLayerViewer form;
        /// <summary>
        /// Holds guide-layer geometries re-read in the document SRID. It is replaced wholesale
        /// rather than edited, and LoadData uses it to restore the grid selection.
        /// </summary>
        private List<IGeometryEntity> selectedEntities;
        /// <summary>
        /// Written only through the Query setter. It is null while there is no guide layer, and
        /// LoadData then shows an empty viewer.
        /// </summary>
        private IDataSourceQuery query;
        private IGeoTrfFactory geoTrfFactory;

        /// <summary>
        /// The caption is chosen once, from the croquis preference at construction time. The five
        /// subscriptions below are what drive every later reload and selection update.
        /// </summary>
        public GuideLayerManager(Document document, IFramework framework, GeometryEdit geometryEdit)
        {
            this.document = document;
            this.framework = framework;
            this.geometryEdit = geometryEdit;
            this.logger = framework.Logger;

            this.geoTrfFactory = framework.GeoTrfFactory;
            this.selectedEntities = new List<IGeometryEntity>();

            this.form = new FormDockedGuideLayerViewer(document, framework)
            {
                ShowHint = global::WeifenLuo.WinFormsUI.Docking.DockState.DockTop,
                Caption = (framework.PreferencesManager.Preferences.ModeCroquis ? MSG_GuideLayerCroquis : MSG_GuideLayer)
            };
            this.form.ControlDataViewer.LineSelected += new Action<int>(ControlDataViewer_LineSelected);
            this.form.ControlDataViewer.LoadedData += new EventHandler(ControlDataViewer_LoadedData);
            framework.UndoRedoManager.EditStepCommited += new Action<UndoRedoManagerAction, EditStepChanges>(undoRedoManager_EditStepCommited);
            document.GuideLayerChanged += document_GuideLayerChanged;
            framework.DataSourceManager.QueryChanged += dataSourceManager_QueryChanged;
        }

        public IDataSourceViewer DataViewer
        {
            get { return this.form; }
        }

        public int LineCount
        {
            get { return form.LineCount; }
        }

        public int CurrentLine
        {
            get { return form.CurrentLine; }
        }

        public int SelectionCount
        {
            get { return form.SelectionCount; }
        }

        public void SelectPrevLine()
        {
            form.SelectPrevLine();
        }

        /// <summary>
        /// Selecciona siguiente registro de la capa guía
        /// </summary>
        public void SelectNextLine()
        {
            form.SelectNextLine();
        }

        /// <summary>
        /// Returns a copy, so callers cannot alter the stored selection.
        /// </summary>
        public IList<IGeometryEntity> GetSelectedEntities()
        {
            return new List<IGeometryEntity>(this.selectedEntities);
        }

        /// <summary>
        /// Clears only the stored list. The grid's selected lines and the layer's Selection are
        /// left as they are.
        /// </summary>
        public void ClearSelection()
        {
            if (this.selectedEntities != null) this.selectedEntities.Clear();
        }

        /// <summary>
        /// Fuente de datos de la capa guía
        /// </summary>
        public IDataSourceQuery Query
        {
            get
            {
                return this.query;
            }
            set
            {
                // On an interface type this is a reference comparison, so assigning the same query
                // object again does not redo the parent link or the backup load.
                if (this.query == value) return;
                this.query = value;

                // The old parent link is dropped first, so a null query or a query without a
                // parent never keeps the previous query's parent.
                if (this.document.GuideLayer != null) this.document.GuideLayer.ParentLayer = null;
                if (this.query == null) return;

                // Asigna la capa padre a la capa guía
                if (this.query.ParentLayer != null && !string.IsNullOrEmpty(this.query.ParentLayer.LayerName))
                {
                    // The result may be null. It is still assigned to the guide layer, and the
                    // missing layer is only logged, not thrown.
                    var parent = document.SearchVectorLayer(this.query.ParentLayer.LayerName);
                    if (this.document.GuideLayer != null)
                    {
                        this.document.GuideLayer.ParentLayer = parent;
                    }
                    if (parent == null)
                    {
                        string msg = MSG_RelatedLayerDoesNotExist + " " +
                            this.query.ParentLayer.LayerName;
                        this.logger.Log(new Exception(msg));
                    }
                }

                // Asigna el backup provider al backup layer
                if (this.query is DataSourceTable)
                {
                    // Only table-based queries load a backup layer; other query kinds leave the
                    // backup layer untouched.
                    document.LoadBackupLayer((this.query as DataSourceTable).BackupProviderSettings);
                }
            }
        }



        /// <summary>
        /// Opcional, Para retorna la o las entidades polígonos de la capa vectorial
        /// Asociadas a la entidad de la capa guía
        /// </summary>
        /// <param name="geometryEntity"></param>
        /// <returns></returns>
        public IList<IGeometryEntity> GetParentEntities(IGeometryEntity geometryEntity)
        {
            // Returns an empty list, never null, when there is no guide layer, no parent layer, or
            // the query yields no join criteria.
            List<IGeometryEntity> result = new List<IGeometryEntity>();
            var layer = this.document.GuideLayer;
            if (layer != null && layer.ParentLayer != null)
            {
                var criteria = query.GetParentJoinCriteria(layer.Metadata, geometryEntity);
                if (criteria != null && criteria.Count > 0)
                {
                    var parent = layer.ParentLayer.GetGeometries(criteria, document.SRID);
                    if (parent != null)
                    {
                        result.AddRange(parent);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Opcional, para obtener el shape de la capa polígono padre de la capa guía.
        /// Lo utiliza la herramienta de edición por vértices y líneas para no permitir que se salga de su
        /// predio asociado.
        /// </summary>
        /// <param name="geometryEntity"></param>
        /// <returns></returns>
        public IGeometryShape GetParentShape(IGeometryEntity geometryEntity)
        {
            // Returns null rather than an empty shape when no parent is found, so callers must
            // check for null before use.
            var geometries = GetParentEntities(geometryEntity);
            if (geometries == null || geometries.Count == 0) return null;
            return this.geometryEdit.Union(geometries);
        }

        /// <summary>
        /// Opcional, retorna los hermanos de la que me envían. Por ejemplo, si me envía un lote, me retorna todos los lotes
        /// que correspondan al mismo código de pedazo
        /// </summary>
        /// <param name="geometryEntity"></param>
        /// <returns></returns>
        public IList<IGeometryEntity> GetBrothersEntities(IGeometryEntity geometryEntity)
        {
            // Siblings are guide-layer entities that share the parent-key column values with the
            // given one. The entity itself is excluded from the result.
            List<IGeometryEntity> result = new List<IGeometryEntity>();

            var layer = this.document.GuideLayer;
            if (layer == null) return result;

            Dictionary<string, string> criterias = new Dictionary<string, string>();

            IList<IGeometryEntity> geometries;

            if (this.query != null && this.query.ParentLayer != null && this.query.ParentLayer.Columns != null)
            {
                foreach (var column in this.query.ParentLayer.Columns)
                {
                    // Each parent column is read from the guide entity's own metadata. For
                    // example, columns A and B with values "12 " and "3" become criteria {A:"12",
                    // B:"3"} after trimming.
                    var columnValue = layer.Metadata.GetValue(geometryEntity, column.Name);
                    // A missing key value returns null, not an empty list, so callers see null and
                    // empty as different outcomes.
                    if (columnValue == null || columnValue == DBNull.Value) return null;
                    criterias[column.Name] = columnValue.ToString().Trim();
                }
            }

            if (criterias.Count == 0)
                return result;

            // The search runs on the guide layer itself, not on the parent, which is why matches
            // are siblings.
            geometries = layer.GetGeometries(criterias, document.SRID);
            if (geometries == null || geometries.Count == 0) return result;
            result.AddRange(geometries);

            // Only the first entity with the same ID is removed. The break right after Remove
            // matters, because continuing a foreach over a modified List throws
            // InvalidOperationException.
            foreach (var entity in result)
            {
                if (entity.ID == geometryEntity.ID)
                {
                    result.Remove(entity);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Opcional, para obtener el shape, sin el hueco, de la capa polígono hermana que corresponda a la
        /// capa guía.
        /// </summary>
        /// <param name="geometryEntity"></param>
        /// <returns></returns>
        public IGeometryShape GetBrothersShape(IGeometryEntity geometryEntity)
        {
            // Whatever GetBrothersEntities returns, whether null, empty or filled, is passed to
            // Union unchanged.
            var geometries = GetBrothersEntities(geometryEntity);
            return this.geometryEdit.Union(geometries);
        }

        void undoRedoManager_EditStepCommited(UndoRedoManagerAction action, EditStepChanges changes)
        {
            // After each committed edit, the geometries are re-read by ID so the stored selection
            // holds the edited shapes. The viewer is reloaded when lines come or go (and on undo);
            // a commit that only changes lines updates those lines in place (their surface too) once
            // the grid has ended the cell edit that made it (and moved on, as Enter does).
            this.StoreSelectedEntities();
            var guideLayer = this.document.GuideLayer;
            // operations is null when there is no guide layer or no change set, and the code then
            // falls through to the reload below.
            var operations = guideLayer == null || changes == null ? null : changes.GetOperations(guideLayer.Metadata);
            // && binds tighter than ||, so the viewer reloads on any undo or redo, and on a commit
            // that creates or deletes lines. A commit with 0 created, 0 deleted and 2 updated
            // lines instead posts clones of those two to the grid through BeginInvoke, which
            // defers the update past the current message. The event is raised in every case.
            if (action != UndoRedoManagerAction.Commit || operations != null && operations.Created.Count + operations.Deleted.Count > 0)
                this.LoadData();
            else if (operations != null && this.query != null)
                this.form.ControlDataViewer.BeginInvoke(new Action<IEnumerable<IGeometryEntity>, bool>(this.form.ControlDataViewer.UpdateEntities), operations.Updated.Select(e => e.Clone()).ToList(), false);
            SelectedEntitiesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A new guide layer, or a new configuration of its data source, gives the Query (and with
        /// it the parent layer) and the records the viewer lists.
        /// </summary>
        void document_GuideLayerChanged(object sender, EventArgs e)
        {
            // Clearing first makes LoadData's SelectLines restore nothing from the previous layer.
            // The form is shown for a new layer but is not hidden when the layer goes away.
            this.ClearSelection();
            this.ReadQuery();
            if (this.document.GuideLayer != null) this.form.Show();
        }

        void dataSourceManager_QueryChanged(string layerName)
        {
            var guideLayer = this.document.GuideLayer;
            // Query changes for other layers are ignored. The name match ignores case under the
            // current culture.
            if (guideLayer != null && string.Equals(guideLayer.LayerName, layerName, StringComparison.CurrentCultureIgnoreCase))
                this.ReadQuery();
        }

        private void ReadQuery()
        {
            var guideLayer = this.document.GuideLayer;
            this.Query = guideLayer == null ? null : this.framework.DataSourceManager.GetQuery(guideLayer, true);
            this.LoadData();
        }

        private void LoadData()
        {
            // With no layer or no query, the viewer is reset to an unconfigured, empty state.
            var guideLayer = this.document.GuideLayer;
            if (guideLayer == null || this.query == null)
            {
                this.form.ConfigureLayer(null, null);
                this.form.ClearData();
                return;
            }
            var rows = new List<DataSourceRow>();
            // One entity can give zero or more rows. Each row is tagged with its entity and takes
            // that entity's read-only flag.
            foreach (var entity in guideLayer.GetAllGeometries(this.document.SRID))
            {
                foreach (var row in this.query.GetValues(guideLayer.Metadata, entity))
                {
                    row.Entity = entity;
                    row.ReadOnly = entity.ReadOnly;
                    rows.Add(row);
                }
            }
            // The layer is configured before the data is set, and the stored selection is
            // reapplied last, once the rows exist.
            this.form.ConfigureLayer(this.query, guideLayer);
            this.form.SetData(rows);
            this.form.SelectLines(this.selectedEntities);
        }

        void ControlDataViewer_LoadedData(object sender, EventArgs e)
        {
            // The grid's own sender is forwarded. The automatic zoom can throw the
            // GeometryNotFound exception when no selected entity has a shape, and that exception
            // leaves this handler.
            LoadedData(sender, e);

            // Zoom automático a los Figuras seleccionadas
            if (this.framework.PreferencesManager.Preferences.Croquis.InitialZoom && this.LineCount > 0)
            {
                ZoomToSelection();
            }
        }

        void ControlDataViewer_LineSelected(int rowIndex)
        {
            this.StoreSelectedEntities();
            SelectedEntitiesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hace zoom a las Figuras seleccionadas
        /// </summary>
        public void ZoomToSelection()
        {
            IList<IGeometryEntity> entities = this.GetSelectedEntities();
            var guideLayer = this.document.GuideLayer;
            if (guideLayer != null && guideLayer.ParentLayer != null)
            {
                // Parents replace the selection only when at least one is found; otherwise the
                // guide entities themselves are framed.
                var parents = entities.SelectMany(x => this.GetParentEntities(x)).ToList();
                if (parents.Any()) entities = parents;
            }
            DoubleBox selectionBox = null;
            foreach (var entity in entities)
            {
                if (entity != null && entity.Shape != null)
                {
                    DoubleBox entityBox = entity.Shape.Box;
                    // Boxes in another SRID are projected into the document SRID before the union,
                    // so every box is combined in the same coordinates.
                    if (entity.Shape.SRID != this.document.SRID)
                    {
                        entityBox = this.geoTrfFactory.CreateProjector(
                            entity.Shape.SRID, this.document.SRID, Mallas.Datum2009).Trf(entityBox);
                    }
                    selectionBox = DoubleBox.Union(selectionBox, entityBox);
                }
            }
            if (selectionBox == null)
                throw new ApplicationException(MSG_GeometryNotFound);

            // The box grows by 4% of its width and height, so a width of 1000 grows by 40. A zero
            // side stays zero after this step, so a point or an axis-aligned line then gets a
            // margin of 20 viewer units converted to vector units.
            selectionBox.Inflate(selectionBox.Width * 0.04, selectionBox.Height * 0.04);
            if (selectionBox.Width == 0 || selectionBox.Height == 0)
            {
                var delta = document.SelectedVisualization.Trf.ViewerToVectorD(20);
                selectionBox.Inflate(delta);
            }
            var extension = new BoxEntity(
                document.SRID, selectionBox);
            document.SelectedVisualization.CurrentExtension = extension;
        }

        private void StoreSelectedEntities()
        {
            // With no guide layer the previous list is kept unchanged.
            var guideLayer = this.document.GuideLayer;
            if (guideLayer == null) return;

            var entities = form.ControlDataViewer.GetSelectedEntities();
            // IDs are looked up again in the document SRID, so edited shapes replace stale ones
            // and entities that no longer exist are dropped. The layer's Selection is only added
            // to when something remains.
            this.selectedEntities = entities.Select(
                entity => guideLayer.GetGeometry(entity.ID, document.SRID)).Where(g => g != null).ToList();
            if (this.selectedEntities.Any())
                guideLayer.Selection.AddRange(this.selectedEntities, true);
        }
    }
}
