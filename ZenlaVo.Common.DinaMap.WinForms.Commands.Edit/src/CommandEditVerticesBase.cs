/*
 * Runs an interactive map command for editing the vertices of one geometry entity in the selected
 * vector layer. A left click first selects the entity. Later clicks drag the vertex under the
 * cursor, insert a vertex on the nearest part of the shape, or delete the hovered vertex when Ctrl
 * is held. The mouse and key handlers change SelectedEntity.Shape in place and set
 * entityIsModified. Paint only asks for a redraw, and OnVisualizationEndPaint then draws the shape
 * and any neighbour entities that EditionHelper reports. AcceptEditing validates and normalises
 * the shape and stores it, with any neighbour changes, in one undo step per acceptance.
 * CancelChanges discards the edit, and SelectEntity and UnselectEntity set up and reset the shared
 * per-edit fields around each edit.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using Cursor = System.Windows.Forms.Cursor;
    using Cursors = System.Windows.Forms.Cursors;
    using ZenlaVo.Common.DinaMap.CommandSupport;
    using ZenlaVo.Common.DinaMap.Data;
    using ZenlaVo.Common.DinaMap.DocumentModel;
    using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
    using ZenlaVo.Common.DinaMap.Interfaces;
    using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
    using ZenlaVo.Common.DinaMap.Preferences;
    using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
    using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
    using ZenlaVo.Common.DinaMap.WinForms.Viewer;
    using ZenlaVo.Common.DinaMap.ViewOperations;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Edit;
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.Types.Interfaces;

    /// <summary>
    /// Base class for vertex-editing commands. Derived classes can override SetZ, AcceptEditing,
    /// TerminateCommand, SelectEntity, GetEditionHelper and UnselectEntity to change Z handling,
    /// storing, termination, selection and the topology helper.
    /// </summary>
    public class CommandEditVerticesBase : CommandPointable
    {
        #region Constants
        /// <summary>
        /// The messages are static but not readonly, so they can be replaced at runtime. The static
        /// constructor hands this type to Helpers.TranslateMessages before any instance shows them.
        /// </summary>
        private static string MSG_EndEditingAcceptingOrCanceliing = "Termine la edición aceptando o cancelando los cambios";
        private static string MSG_GeometryIsInvalid = "La geometría creada no es válida";
        private static string MSG_EditingVertices = "Editar vértices";
        private static string MSG_SelectOneGeometry = "Seleccione una entidad geométrica";
        private static string MSG_SelectOnlyOneGeometry = "Seleccione sólo una entidad geométrica";
        private static string MSG_StoringGeometry = "Almacenando cambios";
        private static string MSG_ValidatingGeometry = "Comprobando validez de la geometría";
        private static string MSG_GeometryEmpty = "La geometría resultante es vacía";
        private static string MSG_WarnChangingLayerInEdition = "No se recomienda cambiar de capa en medio de una edición";
        private static string MSG_CanTerminateEdition = "No se puede terminar la edición porque se ha cambiado de capa";
        private static string MSG_EntityIsReadOnly = "La entidad seleccionada es de sólo lectura";

        /// <summary>
        /// The runtime runs this static constructor once, before the first instance is created or
        /// any static member is used.
        /// </summary>
        static CommandEditVerticesBase()
        {
            Helpers.TranslateMessages<CommandEditVerticesBase>();
        }
        #endregion

        #region Properties
        /// <summary> 
        //  Selected geometry entity for edit vertices.
        /// </summary>
        protected IGeometryEntity SelectedEntity { get; private set; }

        /// <summary>
        /// Editing logic of the selected entity
        /// </summary>
        protected EditVerticesHelper EditionHelper { get; private set; }
        #endregion

        #region Fields
        #region Protected
        /// <summary> Undo/redo manager.</summary>
        protected readonly IUndoRedoManager undoRedoManager;
        /// <summary> Log manager. </summary>
        protected readonly ILogger logger;
        /// <summary> Interface for geometrical library. </summary>
        protected readonly IGeometryLibrary library;
        /// <summary>
        /// Opens the progress region in AcceptEditing and is passed to PerformEditOperations for
        /// each edited layer.
        /// </summary>
        protected readonly INotification notification;
        /// <summary> Interface for sending messages to the status bar. </summary>
        protected readonly IStatusMessage statusMessage;
        /// <summary> Interface for geometrical transformations. </summary>
        protected readonly IGeoTrfFactory geoTrfFactory;
        /// <summary> Operations for GeometryEdit. </summary>
        protected readonly GeometryEdit geometryEdit;
        /// <summary> Operations for GeometrySelector. </summary>
        protected readonly IGeometrySelector geometrySelector;
        /// <summary> Operations for DisplaySelectionInfo. </summary>
        protected readonly IDisplaySelectionInfo displaySelectionInfo;
        /// <summary> Operations for GuideVectorLayer. </summary>
        protected readonly IGuideLayerManager guideLayerManager;
        /// <summary> Operations for PreferencesManager. </summary>
        protected readonly IPreferencesManager preferencesManager;
        /// <summary> Operations for managing DataSources. </summary>
        protected readonly IDataSourceManager dataSourceManager;
        /// <summary>
        /// Configuracion de dibujo para la entidad modificada
        /// </summary>
        protected readonly VisualVectorLayerSettingsUI drawingSettingsUI;
        /// <summary>
        /// Configuracion de dibujo para las entidades tangenciales
        /// </summary>
        protected readonly VisualVectorLayerSettingsUI drawingSettingsUIOther;
        /// <summary> Indicates wheter the selected entiti has been modified or not. </summary>
        protected bool entityIsModified;
        /// <summary>Currently edited layer.</summary>
        protected VectorLayer selectEntityLayer;
        /// <summary> Current vector layer into which entities are selected. </summary>
        protected VectorLayer layer;
        /// <summary>
        /// Vertex under the cursor or being dragged. It is the same object held in the shape's
        /// point list, so writing its X and Y in OnMouseMove moves the vertex. For a point entity
        /// it is the shape itself.
        /// </summary>
        protected DoublePoint selectedPoint;
        /// <summary>
        /// Point list that holds selectedPoint. OnMouseMove compares its first element with
        /// selectedPoint to detect the closing vertex of a polygon ring.
        /// </summary>
        protected DoubleLine selectedLine;
        /// <summary>
        /// True from a mouse-down that grabbed or inserted a vertex until the next left mouse-up.
        /// SelectEntity also sets it for point entities, so moving the mouse drags the point
        /// straight away.
        /// </summary>
        protected bool dragging;
        /// <summary>
        /// Set only when the entity comes from the document's guide layer and that layer has a
        /// parent layer. Without topologic rules, OnMouseUp intersects the edited shape with it
        /// after each drag.
        /// </summary>
        protected IGeometryShape parentShape;
        /// <summary>
        /// Set under the same guide-layer condition as parentShape. Without topologic rules,
        /// OnMouseUp subtracts it from the edited shape after each drag.
        /// </summary>
        protected IGeometryShape brothersShape;
        #endregion
        #region Private
        /// <summary>
        /// The cursors are static and shared by all instances, and LoadCursors reloads them each
        /// time an instance is constructed.
        /// </summary>
        private static Cursor cursorDefault;
        private static Cursor cursorAddVertex;
        private static Cursor cursorDeleteVertex;
        private static Cursor cursorMoveVertex;
        private static Cursor cursorForbidden;
        #endregion
        #endregion

        #region Constructors and initializers
        /// <summary>
        /// Caches the framework services used by the handlers and builds two drawing styles. The
        /// edited entity gets a red 3-pixel outline with blue vertex marks. Neighbour entities
        /// changed by topologic editing get a pink outline with grey marks. Both styles leave fill
        /// hidden and vertex numbering off.
        /// </summary>
        protected CommandEditVerticesBase(IFramework framework, IGuideLayerManager guideLayerManager, GeometryEdit geometryEdit, IGeometrySelector geometrySelector, IDisplaySelectionInfo displaySelectionInfo) : base(framework)
        {
            this.dataSourceManager = framework.DataSourceManager;
            this.undoRedoManager = framework.UndoRedoManager;
            this.preferencesManager = framework.PreferencesManager;
            // The logger is reached through a cast to IBaseFramework, so a framework object that
            // does not implement that interface makes the constructor throw InvalidCastException.
            this.logger = ((IBaseFramework)framework).Logger;
            this.library = framework.GeometryLibrary;
            this.notification = framework.Notification;
            this.statusMessage = framework.StatusMessage;
            this.geoTrfFactory = framework.GeoTrfFactory;
            this.guideLayerManager = guideLayerManager;
            this.geometryEdit = geometryEdit;
            this.geometrySelector = geometrySelector;
            this.displaySelectionInfo = displaySelectionInfo;

            CommandType = CommandType.Edition;
            EnabledWithVisualization = true;
            if (drawingSettingsUI == null)
            {
                LoadCursors();

                drawingSettingsUI = new VisualVectorLayerSettingsUI();
                drawingSettingsUI.LineVisible = true;
                drawingSettingsUI.LineColor = Color.Red;
                drawingSettingsUI.LineWidth = 3;
                drawingSettingsUI.FillVisible = false;
                drawingSettingsUI.FillStyle = BrushStyle.Sólido;
                drawingSettingsUI.SolidBrush.Color = Color.Chocolate;
                drawingSettingsUI.SolidBrush.Opacity = 100;
                drawingSettingsUI.SymbolVisible = true;
                drawingSettingsUI.MarksVisible = true;
                drawingSettingsUI.MarksLineColor = Color.Blue;
                drawingSettingsUI.MarksFillColor = Color.Chocolate;
                drawingSettingsUI.MarksNumberingVisible = false;

                drawingSettingsUIOther = new VisualVectorLayerSettingsUI();
                drawingSettingsUIOther.LineVisible = true;
                drawingSettingsUIOther.LineColor = Color.Pink;
                drawingSettingsUIOther.LineWidth = 3;
                drawingSettingsUIOther.FillVisible = false;
                drawingSettingsUIOther.FillStyle = BrushStyle.Sólido;
                drawingSettingsUIOther.SolidBrush.Color = Color.Sienna;
                drawingSettingsUIOther.SolidBrush.Opacity = 40;
                drawingSettingsUIOther.SymbolVisible = true;
                drawingSettingsUIOther.MarksVisible = true;
                drawingSettingsUIOther.MarksLineColor = Color.LightGray;
                drawingSettingsUIOther.MarksFillColor = Color.Gray;
                drawingSettingsUIOther.MarksNumberingVisible = false;
            }
        }

        /// <summary>
        /// Registers NewViewPoint with every point provider. UnsubscribePointProviders must pass
        /// the same handler so the subscription is removed.
        /// </summary>
        protected override void SubscribePointProviders()
        {
            PointProvidersService.SubscribeAll(null, NewViewPoint);
        }

        protected override void UnsubscribePointProviders()
        {
            PointProvidersService.UnsubscribeAll(null, NewViewPoint);
        }
        #endregion

        #region Event handling
        /// <summary>Called by IPointProvider when publishes a new point.<br/>
        /// Translate client point to vector coordinates.</summary>
        /// <param name="pointProvider">Provider where originates the change.</param>
        /// <param name="x">X coordinate of the new point.</param>
        /// <param name="y">Y coordinate of the new point.</param>
        private void NewViewPoint(IPointProvider pointProvider, int x, int y)
        {
            DoublePoint paintedPoint = Trf.ViewerToVector(x, y);
        }

        /// <summary>Called by ICommandManager when the current vector layer changes.</summary>
        public override void OnSelectedVectorLayerChanged()
        {
            // CanEnable refreshes the layer field as a side effect. If an edit is open on another
            // layer, the user only gets a status warning; AcceptEditing refuses to store while the
            // two layers differ.
            base.OnSelectedVectorLayerChanged();
            Enabled = CanEnable();
            if (selectEntityLayer != null && selectEntityLayer != layer)
            {
                statusMessage.SendMessage(MSG_WarnChangingLayerInEdition);
            }
        }

        public override void OnSRIDChanged(int fromSRID, int toSRID)
        {
            base.OnSRIDChanged(fromSRID, toSRID);
            // Reprojects the entity being edited from fromSRID to toSRID so it stays aligned with
            // the map. This is skipped before activation, with no selection, or when the shape
            // already uses toSRID.
            if (State != CommandState.Created && SelectedEntity != null && SelectedEntity.Shape.SRID != toSRID)
            {
                IGeoTrf projector = geoTrfFactory.CreateProjector(fromSRID, toSRID, Mallas.Single);
                SelectedEntity.Shape.ChangeSRID(projector);
                Paint();
            }
        }

        /// <summary>Get current vector layer. Determines if command is enabled.</summary>
        protected override bool CanEnable()
        {
            // Assigning layer here matters: every other method treats it as the target layer for
            // selecting and storing. The command is enabled only for a layer that has metadata and
            // is not read-only.
            layer = Document.SelectedVectorLayer;
            return layer != null && layer.Metadata != null && !layer.Metadata.ReadOnly;
        }

        /// <summary>Register self and initializes computations. Set cursor.</summary>
        public override void OnActivated()
        {
            base.OnActivated();
            // This class's own OnUserDataChanged acts only on StartEdition and CancelEdition, so
            // its ContinueEdition and Interrupt broadcasts do not trigger accept or cancel here.
            CommandManager.OnUserDataChanged(EditOperation.ContinueEdition);

            // Starts with no selection and a fresh EditionHelper. OnMouseUp reads
            // EditionHelper.TopologicRules even when nothing is selected, so the helper must exist
            // from activation onwards.
            UnselectEntity();
            Canvas.Cursor = cursorDefault;
        }

        /// <summary>Disables changing entities. Cancels operation.</summary>
        public override void OnInterrupted()
        {
            base.OnInterrupted();
            CommandManager.OnUserDataChanged(EditOperation.Interrupt);
        }

        /// <summary>Continues edition. Repaints to show selection handles.</summary>
        public override void OnResumed()
        {
            base.OnResumed();
            CommandManager.OnUserDataChanged(EditOperation.ContinueEdition);
            Paint();
        }

        /// <summary>Unregisters self and clear internal status.</summary>
        public override void OnDeactivated()
        {
            base.OnDeactivated();
            CommandManager.OnUserDataChanged(EditOperation.Interrupt);
        }

        /// <summary>Checks if any changes are pending to be stored.<br />
        /// Asks the user to whether accept or cancel changes if there are any.</summary>
        public override bool CanDeactivate(ICommand activatingCommand)
        {
            // Deactivation is allowed, with the edit discarded and no terminate call, when nothing
            // was modified or when no command is being activated. Otherwise it logs a request to
            // accept or cancel first and returns false, which keeps this command active.
            if (!entityIsModified || activatingCommand == null)
            {
                CancelChanges(false);
                return true;
            }
            else
            {
                logger.Log(LoggerLevel.Info, MSG_EndEditingAcceptingOrCanceliing);
                return false;
            }
        }

        /// <summary>Processes notifications from Command Manager.<br />
        /// Accept changes if the EditOp is StartEdition. Cancels them if it's CancelEdition.</summary>
        /// <param name="userData">The operation being notified.</param>
        public override void OnUserDataChanged(object userData)
        {
            base.OnUserDataChanged(userData);

            // Only an active command reacts. StartEdition stores the edit through AcceptEditing,
            // and CancelEdition discards it and terminates.
            if (State == CommandState.Active && userData is EditOperation)
            {
                EditOperation op = (EditOperation)userData;
                if (op == EditOperation.StartEdition)
                {
                    AcceptEditing();
                }
                else if (op == EditOperation.CancelEdition)
                {
                    CancelChanges(true);
                }
            }
        }

        /// <summary>Search geometry or select it.</summary>
        public override void OnMouseDown(MouseEventArgs e)
        {
            // Other buttons return before the base handler runs.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            base.OnMouseDown(e);

            // The click position converted from viewer pixels to map coordinates, used for both
            // entity search and vertex insertion.
            DoublePoint viewerPoint = Trf.ViewerToVector(e.X, e.Y);

            // With no entity selected, a click only tries to select the single entity containing
            // the point.
            if (SelectedEntity == null)
            {
                SearchEntityContainingPoint(viewerPoint);
            }
            else // Selected entity: can move vertex or add a new one
            {
                if (selectedPoint != null)
                {
                    // Ctrl plus a click on a hovered vertex deletes it. selectedPoint was set by
                    // SearchPointUnderCursor on the previous mouse move. The selection and drag
                    // state are cleared so later moves do not touch the removed vertex.
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                    {
                        SelectedEntity.Shape.DeletePoint(selectedPoint);
                        entityIsModified = true;
                        selectedLine = null;
                        selectedPoint = null;
                        dragging = false;
                        Paint();
                        UpdateSelectionInfo();
                        return;
                    }
                    else
                    {
                        // A plain click on a hovered vertex starts a drag that OnMouseMove carries
                        // out.
                        dragging = true;
                    }
                }
                else if ((Control.ModifierKeys & Keys.Control) == 0) // New point
                {
                    ClosestPointInfo info = new ClosestPointInfo(Trf);
                    if (info.GetClosestPoint(SelectedEntity.Shape, viewerPoint))
                    {
                        // The found point goes right after vertex IndexPoint. For example,
                        // IndexPoint 3 inserts it at index 4, and the old vertex 4 moves to index
                        // 5.
                        info.Line.Insert(info.IndexPoint + 1, info.FoundPoint);
                        entityIsModified = true;

                        // The new vertex becomes the selected, dragged vertex, so one
                        // press-and-drag both inserts and moves it.
                        selectedLine = info.Line;
                        selectedPoint = info.FoundPoint;
                        if (EditionHelper.TopologicRules)
                        {
                            EditionHelper.SetPoint(info, false);
                        }
                        Paint();
                        UpdateSelectionInfo();
                        dragging = true;
                    }
                    else if (!entityIsModified) // If we haven't modified we can change entity
                    {
                        SearchEntityContainingPoint(viewerPoint);
                    }
                }
            }
        }

        /// <summary>Shows or moves vertex (if dragging).</summary>
        public override void OnMouseMove(MouseEventArgs e)
        {
            // Handles hovering with no button and dragging with the left button; moves with other
            // buttons are ignored.
            if (e.Button != MouseButtons.None && e.Button != MouseButtons.Left)
            {
                return;
            }
            if (!dragging)
            {
                // When hovering, this only updates the hovered vertex, the cursor and the status
                // text.
                SearchPointUnderCursor(e.Location);
            }
            else
            {
                DoublePoint point = Trf.ViewerToVector(e.X, e.Y);
                if (EditionHelper.TopologicRules)
                {
                    // With topologic rules the pointer is snapped through EditionHelper. A null
                    // result skips this move entirely.
                    point = EditionHelper.GetSnapPoint(point);
                }
                if (point != null)
                {
                    DoublePoint firstPoint = selectedLine == null ? null : selectedLine[0];
                    // In a polygon, the first point of a ring is repeated as its last. When the
                    // first vertex is dragged, both are moved so the ring stays closed. For
                    // example, dragging point 0 of a five-point ring to (10,20) also sets point 4
                    // to (10,20).
                    if (firstPoint != null && geometryEdit.IsPolygonal(SelectedEntity.Shape) && selectedPoint.Equals(firstPoint))
                    {
                        firstPoint.X = point.X;
                        firstPoint.Y = point.Y;
                        SetZ(firstPoint, point);

                        DoublePoint lastPoint = selectedLine[selectedLine.Count - 1];
                        lastPoint.X = point.X;
                        lastPoint.Y = point.Y;
                        SetZ(lastPoint, point);
                    }
                    else
                    {
                        selectedPoint.X = point.X;
                        selectedPoint.Y = point.Y;
                        SetZ(selectedPoint, point);
                    }
                    // Validity is checked on every move, and the forbidden cursor warns that the
                    // shape is currently invalid. The move itself is still applied; AcceptEditing
                    // is where an invalid shape gets rejected.
                    Canvas.Cursor = library.IsValid(SelectedEntity.Shape) ? cursorDefault : cursorForbidden;

                    if(EditionHelper.TopologicRules) 
                    {
                        // EditionHelper receives the snapped position so it can follow the move
                        // with its own tracked points.
                        EditionHelper.MovePoint(point);
                    }

                    entityIsModified = true;

                    Paint();
                    UpdateSelectionInfo();
                }
            }
        }

        /// <summary>
        /// Copies Z only when the new position carries one; otherwise the vertex keeps its current
        /// Z. Derived commands can override this to handle heights differently.
        /// </summary>
        protected virtual void SetZ(DoublePoint point, DoublePoint newPoint)
        {
            if (newPoint.HasZ)
                point.Z = newPoint.Z;
        }

        /// <summary>Stop dragging.</summary>
        public override void OnMouseUp(MouseEventArgs e)
        {
            // Unlike OnMouseDown, the base handler runs before the button check.
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            // Without topologic rules, a guide-layer entity is clipped after each release: it is
            // intersected with its parent shape, then its sibling shapes are subtracted. Both
            // calls replace SelectedEntity.Shape with the returned shape.
            if (!EditionHelper.TopologicRules)
            {
                if (parentShape != null)
                {
                    SelectedEntity.Shape = geometryEdit.Intersection(SelectedEntity.Shape, parentShape);
                }
                if (brothersShape != null)
                {
                    SelectedEntity.Shape = geometryEdit.Difference(SelectedEntity.Shape, brothersShape);
                }
            }
            else
            {
                // With topologic rules, EditionHelper finishes the move first with the edited
                // shape and then with no argument. The order of the two calls is kept.
                EditionHelper.FinalizeMovePoint(SelectedEntity.Shape);
                EditionHelper.FinalizeMovePoint();
            }
            dragging = false;
            Paint();
        }

        /// <summary>Update position of vertex when moving cursor.</summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Refreshing the cursor on key events lets pressing or releasing Ctrl switch between
            // the move and delete cursors without moving the mouse.
            UpdateCursorOnPoint();
            // Enter stores the edit, and Handled stops further processing of the key.
            if (e.KeyData == Keys.Return)
            {
                e.Handled = true;
                AcceptEditing();
            }
        }

        /// <summary>Update position of vertex when moving cursor.</summary>
        public override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            UpdateCursorOnPoint();
        }

        /// <summary>Paint current entity, drawing handles for all vertices.</summary>
        public override void OnVisualizationEndPaint(LayerPainterEventArgs e)
        {
            base.OnVisualizationEndPaint(e);
            // Draws only on the document's selected visualization and only after the command has
            // left the Created state.
            if (e.Visualization != Document.SelectedVisualization || State == CommandState.Created)
            {
                return;
            }

            if (selectEntityLayer != null && SelectedEntity != null)
            {
                // The paint arguments carry a GDI+ Graphics, cast here so smoothing can be set
                // before drawing.
                Graphics graphics = (Graphics)e.Graphics;
                graphics.SmoothingMode = SmoothingMode.HighQuality;

                GeometryDrawing helper = new GeometryDrawing(graphics, Trf, library, dataSourceManager, preferencesManager);

                // Neighbour entities changed by topologic editing are drawn first, so the edited
                // entity is painted on top of them.
                if (EditionHelper.TopologicRules)
                {
                    foreach (var layerEntity in EditionHelper.GetModifiedEntities())
                    {
                        helper.DrawGeometries(layerEntity.Key, layerEntity.Value, drawingSettingsUIOther);
                    }
                }

                helper.DrawGeometry(selectEntityLayer, SelectedEntity, drawingSettingsUI);
            }
        }
        #endregion

        #region Auxiliary methods
        /// <summary>Load cursor resources for the vertex edition tools.</summary>
        private void LoadCursors()
        {
            // Loads the five cursors from embedded resources by file name.
            cursorDefault = ResourceHelper.LoadEmbeddedCursor("NoVertexToEdit.cur");
            cursorAddVertex = ResourceHelper.LoadEmbeddedCursor("AddVertex.cur");
            cursorDeleteVertex = ResourceHelper.LoadEmbeddedCursor("DeleteVertex.cur");
            cursorMoveVertex = ResourceHelper.LoadEmbeddedCursor("MoveVertex.cur");
            cursorForbidden = ResourceHelper.LoadEmbeddedCursor("Forbidden.cur");
        }

        /// <summary>Accept changes if validation is sucessful. Terminate. Store "undo".</summary>
        protected virtual void AcceptEditing()
        {
            // With no changes there is nothing to store. The selection is cleared and refreshed,
            // and the command ends through Terminate rather than the TerminateCommand hook.
            if (!entityIsModified)
            {
                UnselectEntity();
                layer.Selection.RefreshSelection();
                Terminate();
                return;
            }

            // Storing is refused if the current layer is not the one the entity came from. The
            // edit stays open so the user can return to that layer.
            if (selectEntityLayer != layer)
            {
                Util.ErrorMsg(MSG_CanTerminateEdition);
                return;
            }
            // Opens a notification region that shows validation and storing progress messages.
            using (var region = notification.Begin(""))
            {
                region.SendMessage(MSG_ValidatingGeometry);
                // An invalid shape is reported and nothing is stored. The edit stays open for
                // correction.
                if (!library.IsValid(SelectedEntity.Shape))
                {
                    Util.ErrorMsg(MSG_GeometryIsInvalid);
                    return;
                }

                // On a polygon layer that does not allow overlap, and without topologic rules, the
                // other entities of the layer are subtracted from the shape, excluding the
                // entity's own ID. If nothing is left, storing is refused.
                if (!EditionHelper.TopologicRules && !layer.Metadata.CanOverlap && geometryEdit.IsPolygonal(SelectedEntity.Shape))
                {
                    IGeometryShape shape = SelectedEntity.Shape;
                    shape = geometryEdit.SubstractBrothers(layer, Trf, shape, SelectedEntity.ID);
                    if (shape == null || shape.IsEmpty)
                    {
                        Util.ErrorMsg(MSG_GeometryEmpty);
                        return;
                    }
                    geometryEdit.AssignShapeToEntity(layer, SelectedEntity, shape);
                }

                // layerOperations maps each layer to its batch of edits. The edited layer always
                // has an entry, and other layers are added only for topologic neighbours.
                GeometryEditOperations operations = new GeometryEditOperations();
                Dictionary<VectorLayer, GeometryEditOperations> layerOperations = new Dictionary<VectorLayer, GeometryEditOperations>();
                layerOperations[layer] = operations;

                region.SendMessage(MSG_StoringGeometry);

                // All changes go into one undo step. It is cancelled when any layer fails to apply
                // its batch or when an exception is thrown.
                using (IEditStep editStep = undoRedoManager.NewEditStep(MSG_EditingVertices))
                {
                    try
                    {
                        // Polygons are rebuilt with a zero-distance buffer, a common way to
                        // normalise their rings, before simplification.
                        if (geometryEdit.IsPolygonal(SelectedEntity.Shape))
                        {
                            SelectedEntity.Shape = library.Buffer(SelectedEntity.Shape, 0);
                        }

                        geometryEdit.Simplify(SelectedEntity.Shape);

                        // If simplification leaves nothing, the entity is deleted instead of
                        // updated. The earlier validity check ran before this point.
                        if (SelectedEntity.Shape.IsEmpty)
                        {
                            operations.Delete(SelectedEntity);
                        }
                        else
                        {
                            operations.Update(SelectedEntity);
                        }

                        if (EditionHelper.TopologicRules)
                        {
                            foreach (var layerEntity in EditionHelper.GetModifiedEntities())
                            {
                                VectorLayer selection = layerEntity.Key;
                                // Neighbours on the edited layer join that layer's batch. Those on
                                // other layers get a batch of their own.
                                if (selection == layer)
                                {
                                    operations.Update(layerEntity.Value);
                                }
                                else
                                {
                                    GeometryEditOperations op = new GeometryEditOperations();
                                    layerOperations[selection] = op;
                                    op.Update(layerEntity.Value);
                                }
                            }
                        }

                        foreach (var kvp in layerOperations)
                        {
                            VectorLayer editedLayer = kvp.Key;
                            GeometryEditOperations op = kvp.Value;

                            // Batches are applied layer by layer. The first failure cancels the
                            // step and returns before unselecting, so the edit stays open.
                            if (!editedLayer.PerformEditOperations(op, notification))
                            {
                                // aka Rollback
                                editStep.Cancel();
                                return;
                            }
                        }
                    }
                    catch
                    {
                        // aka Rollback
                        editStep.Cancel();
                        // The exception is rethrown with throw; after cancelling the step, so the
                        // caller sees the original stack trace.
                        throw;
                    }
                }
            }

            // Only a successful store reaches this point. The selection is cleared and refreshed,
            // then the overridable TerminateCommand runs.
            UnselectEntity();
            layer.Selection.RefreshSelection();
            TerminateCommand();
        }

        /// <summary>
        /// Hook that ends the command after a successful store. Derived commands can override it to
        /// end differently.
        /// </summary>
        protected virtual void TerminateCommand()
        {
            Terminate();
        }

        /// <summary>Reverts changes to original entity.</summary>
        private void CancelChanges(bool terminateCommand)
        {
            // SelectEntity replaced the Shape on the entity object itself. An edited entity is
            // therefore dropped by clearing the layer's cache and selection and refreshing all
            // vector layers. An unmodified one only needs its handles repainted.
            if (entityIsModified)
            {
                if (selectEntityLayer != null)
                {
                    selectEntityLayer.ClearCache();
                    selectEntityLayer.Selection.Clear();
                }
                UnselectEntity();
                LayerViewer.RefreshVectorLayers();
            }
            else
            {
                UnselectEntity();
                Paint();
            }
            // Terminates only when asked. CanDeactivate passes false because deactivation already
            // ends the command.
            if (terminateCommand)
            {
                Terminate();
            }
        }

        /// <summary>Search all entities containing point.</summary>
        private void SearchEntityContainingPoint(DoublePoint point)
        {
            // Exactly one hit is required. Zero or several hits show an error only when no entity
            // is selected yet; otherwise the current selection is kept silently.
            IGeometryEntity[] geometries = geometrySelector.SearchGeometriesContainingPoint(layer, Trf, point);
            if (geometries == null || geometries.Length != 1)
            {
                if (SelectedEntity == null)
                {
                    Util.ErrorMsg((geometries == null || geometries.Length == 0) ? MSG_SelectOneGeometry : MSG_SelectOnlyOneGeometry);
                }
                return;
            }

            // A read-only entity is reported and not selected.
            if (geometries[0].ReadOnly)
            {
                Util.ErrorMsg(MSG_EntityIsReadOnly);
                return;
            }

            SelectEntity(geometries[0]);

            // For guide-layer entities whose layer has a parent, the parent and sibling shapes are
            // fetched for the clipping that OnMouseUp applies.
            if (Document.GuideLayer != null && selectEntityLayer == Document.GuideLayer && Document.GuideLayer.ParentLayer != null)
            {
                parentShape = guideLayerManager.GetParentShape(SelectedEntity);
                brothersShape = guideLayerManager.GetBrothersShape(SelectedEntity);
            }
        }

        /// <summary>
        /// Selecting the entity already selected does nothing. Otherwise the entity's shape is
        /// replaced by its Clone and, for polygons, simplified and despeckled. If that empties the
        /// shape, the entity is not selected. The shape is then reprojected to the document SRID,
        /// the per-edit state is reset and the entity is added to the layer selection.
        /// </summary>
        protected virtual void SelectEntity(IGeometryEntity entity)
        {
            if (SelectedEntity == entity)
            {
                return;
            }

            entity.Shape = entity.Shape.Clone();
            if (geometryEdit.IsPolygonal(entity.Shape))
            {
                geometryEdit.Simplify(entity.Shape);
                geometryEdit.Despeckle(entity.Shape);
                if (entity.Shape.IsEmpty)
                {
                    return;
                }
            }

            if (entity.Shape.SRID != Document.SRID)
            {
                IGeoTrf projector = geoTrfFactory.CreateProjector(entity.Shape.SRID, Document.SRID, Mallas.Single);
                entity.Shape.ChangeSRID(projector);
            }
            entityIsModified = false;
            SelectedEntity = entity;
            selectEntityLayer = layer;

            // The helper is created after selectEntityLayer is set, because GetEditionHelper
            // builds it for that layer.
            EditionHelper = GetEditionHelper();

            selectedLine = null;
            selectedPoint = null;
            dragging = false;
            Paint();

            // Punto
            if (SelectedEntity.Type == GeometryType.Point)
            {
                selectedPoint = SelectedEntity.Shape as DoublePoint;
                dragging = true;
            }

            selectEntityLayer.Selection.Add(entity, true);

            if (EditionHelper.TopologicRules)
            {
                // With topologic rules, the helper is told which entity is being edited before any
                // vertex moves.
                EditionHelper.SetEditionEntity(SelectedEntity);
            }
        }

        /// <summary>
        /// Factory for the topology helper, built for the current selectEntityLayer, which is null
        /// after UnselectEntity. Derived commands can supply their own helper.
        /// </summary>
        protected virtual EditVerticesHelper GetEditionHelper()
        {
            return new EditVerticesHelper(Framework, Document, selectEntityLayer, geometryEdit);
        }

        /// <summary>
        /// Clears every per-edit field and creates a fresh helper, so no snapping or neighbour
        /// state carries over to the next entity.
        /// </summary>
        protected virtual void UnselectEntity()
        {
            entityIsModified = false;
            SelectedEntity = null;
            selectEntityLayer = null;

            EditionHelper = GetEditionHelper();

            selectedLine = null;
            selectedPoint = null;
            dragging = false;
            parentShape = null;
            brothersShape = null;
        }

        private void SearchPointUnderCursor(Point location)
        {
            if (SelectedEntity == null)
            {
                return;
            }

            DoublePoint point = Trf.ViewerToVector(location.X, location.Y);
            // The pick tolerance is 8 viewer pixels converted to map units, so it stays the same
            // size on screen at any zoom.
            double delta = Trf.ViewerToVectorD(8);
            DoubleBox box = new DoubleBox(point, delta, delta);

            // Both out parameters overwrite selectedLine and selectedPoint on each hover.
            // OnMouseDown relies on them to choose between drag, delete and insert.
            if (geometryEdit.SearchPointInShape(box, SelectedEntity.Shape, out selectedLine, out selectedPoint))
            {
                UpdateCursorOnPoint();
                if (EditionHelper.TopologicRules)
                {
                    EditionHelper.SetPoint(selectedPoint, false);

                    // The status text reports EditionHelper.DetectedPoints and, when it is above
                    // zero, MissingPoints.
                    string message = "Puntos enganchados: " + EditionHelper.DetectedPoints;

                    if (EditionHelper.MissingPoints > 0)
                    {
                        message += ", Puntos a crear: " + EditionHelper.MissingPoints;
                    }

                    Framework.StatusMessage.SendMessage(message);
                }
            }
            else
            {
                // With no vertex hit, a nearby point on the shape gets the add-vertex cursor.
                // Anywhere else gets the default cursor and clears the status bar.
                ClosestPointInfo info = new ClosestPointInfo(Trf);
                if (info.GetClosestPoint(SelectedEntity.Shape, point))
                {
                    if (EditionHelper.TopologicRules)
                    {
                        EditionHelper.SetPoint(info, false);

                        string message = "Puntos enganchados: " + EditionHelper.DetectedPoints;

                        if (EditionHelper.MissingPoints > 0)
                        {
                            message += ", Puntos a crear: " + EditionHelper.MissingPoints;
                        }

                        Framework.StatusMessage.SendMessage(message);
                    }

                    Canvas.Cursor = cursorAddVertex;
                }
                else
                {
                    Canvas.Cursor = cursorDefault;
                    Framework.StatusMessage.SendMessage("");
                }
            }
        }

        /// <summary>
        /// Applies only while a vertex is hovered. Holding Ctrl chooses the delete cursor,
        /// otherwise the move cursor is shown.
        /// </summary>
        private void UpdateCursorOnPoint()
        {
            if (selectedPoint != null)
            {
                Canvas.Cursor = (Control.ModifierKeys & Keys.Control) == Keys.Control ? cursorDeleteVertex : cursorMoveVertex;
            }
        }

        /// <summary>
        /// Only asks the command manager to redraw. The edited shape and handles are drawn later in
        /// OnVisualizationEndPaint.
        /// </summary>
        private void Paint()
        {
            CommandManager.RedrawCurrentBitmap();
        }
        #endregion

        /// <summary>
        /// Builds a temporary selection holding only the edited entity, so the selection info
        /// display shows the shape as it is mid-edit.
        /// </summary>
        private void UpdateSelectionInfo()
        {
            if (selectEntityLayer != null && SelectedEntity != null)
            {
                Selection selection = new Selection(null, selectEntityLayer);
                selection.Add(SelectedEntity);
                displaySelectionInfo.DisplaySelectionInfo(selection);
            }
        }
    }
}
