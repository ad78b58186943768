/*
 * Binds a WinForms canvas to one map visualization. It builds a viewer transformation from the
 * canvas client area and a layer painter for drawing. It then routes canvas mouse events to the
 * command manager and turns document, undo/redo and layer events into either a redraw of the
 * current bitmap or a read of layer data through the layer reader manager. Nothing is read or
 * painted until the transformation has a vector box, which comes from the visualization's current
 * extension. Canvas resizes are only counted when they happen and are applied on the next
 * Application.Idle. Dispose cancels pending reads, removes every handler and disposes the painter.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.LayerReaders;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces.Viewers;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Viewer
{
	public class LayerViewer : IViewer, IDisposable
	{
		private readonly CommandManagerUI		commandManagerUI;
		private readonly IFramework				framework;
		private readonly ILayerReaderManager	layerReaderManager;
		private readonly IUndoRedoManager		undoRedoManager;
		/// <summary>
		/// Maps between canvas pixels and world coordinates. The visualization also holds it, and
		/// every mouse handler receives it.
		/// </summary>
		private readonly IViewerTransformation	trf;
		private			 Document				document;
		private			 Visualization			visualization;
		/// <summary>
		/// Counts SizeChanged events since the last idle pass, guarded by syncObject, so a burst of
		/// resizes leads to one ProcessCanvasResize call.
		/// </summary>
		private			 int					canvasResizeCount;
		private			 Form					form;
		/// <summary>
		/// Set by IsCovered while another maximized MDI child hides this form. The next paint after
		/// the form is uncovered reloads data instead of redrawing the old bitmap.
		/// </summary>
		private			 bool					wasCovered;
		private readonly object					syncObject = new object();

		#region Public Properties
		public Control	Canvas { get; private set; }
		public ILayerPainter Painter { get; private set; }
		#endregion

		#region Constructor
		public LayerViewer(CommandManagerUI commandManagerUI, IFramework framework, Control canvas, Visualization visualization, ILayerReaderManager layerReaderManager)
		{
			Canvas									= canvas;
			this.document							= visualization.Document;
			this.commandManagerUI					= commandManagerUI;
			this.framework							= framework;
			this.layerReaderManager					= layerReaderManager;
			this.undoRedoManager					= framework.UndoRedoManager;
			var viewerBox							= new IntBox(canvas.ClientRectangle.Left, canvas.ClientRectangle.Top, canvas.ClientRectangle.Right, canvas.ClientRectangle.Bottom);
			trf										= new ViewerTransformation(visualization, viewerBox);
			// The transformation is given to the visualization before the Visualization property
			// creates the painter.
			visualization.Trf						= trf;

			SubscribeToCanvasEvents();
			SubscribeToDocumentEvents();

			// The field is still null at this point, so the setter does not return early and a
			// painter is created.
			Visualization							= visualization;
			// FindForm returns null when the canvas is not yet on a form. In that case IsCovered
			// is false and ProcessCanvasResize returns early.
			form									= Canvas.FindForm();
		}
		#endregion

		#region Public Properties
		public Visualization  Visualization 
		{
			get
			{
				return visualization;
			}

			// Switching detaches and disposes the old painter before a new LayerPainter is made
			// for the new visualization. Assigning null leaves the viewer without a painter.
			set
			{
				if (visualization == value)
					return;
				if (visualization != null)
				{
					visualization.Painter			= null;
				}
				if (Painter != null)
				{
					Painter.Dispose();
					Painter							= null;
				}
				visualization						= value;
				if (visualization != null)
				{
					Painter							= new LayerPainter(Canvas, visualization, framework);
					visualization.Painter			= Painter;
				}
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// With reloadData set, layer data is read again; otherwise the painter only redraws its
		/// current bitmap. Calls from other threads are posted with BeginInvoke, so the caller does
		/// not wait.
		/// </summary>
		public void Refresh(bool reloadData)
		{
			// A provider refreshes the viewers from its own thread (the WMS capabilities): the
			// refresh runs on the canvas's thread, where the document's events and the legend are used.
			if (Canvas.InvokeRequired)
			{
				Canvas.BeginInvoke(new Action<bool>(Refresh), reloadData);
				return;
			}
			if (document.Exiting || visualization == null)
				return;
			// On the first call no vector box exists yet. Without a current extension, the visible
			// layers' total extent is stored as the extension and nothing is painted in this call.
			// With one, the extension and the document SRID seed the transformation and painting
			// goes on.
			if (trf.VectorBox == null)
			{
				if (visualization.CurrentExtension == null)
				{
					var totalExtension				= GetTotalExtension();
					if (totalExtension != null)
					{
						// For example, a 1000 × 500 extent calls Inflate(40, 20).
						totalExtension.Inflate(totalExtension.Width * 0.04, totalExtension.Height * 0.04);		// Add 4% extra to avoid artifacts!
						visualization.CurrentExtension= totalExtension;
					}
					return;
				}
				else
				{
					trf.SRID						= document.SRID;
					trf.VectorBox					= visualization.CurrentExtension;
				}
			}

			if (reloadData)
				ReadDataAndPaint();
			else
				Painter.RedrawCurrentBitmap();
		}

		/// <summary>
		/// Vector and raster refreshes do nothing until a vector box has been set.
		/// </summary>
		public void RefreshVectorLayers()
		{
			if (visualization == null || trf.VectorBox == null)
				return;
			ReadVectorDataAndPaint();
		}

		public void RefreshRasterLayers()
		{
			if (visualization == null || trf.VectorBox == null)
				return;
			ReadRasterDataAndPaint();
		}
		
		public void CancelRead()
		{
			layerReaderManager.Cancel(visualization);
		}

		/// <summary>
		/// Pending reads are cancelled before the handlers are removed and the painter is disposed.
		/// </summary>
		public void Dispose()
		{
			CancelRead();

			UnsubscribeToCanvasEvents();
			UnsubscribeFromDocumentEvents();
			
			visualization.Painter				= null;
			visualization						= null;
			if (Painter != null)
			{
				Painter.Dispose();
				Painter							= null;
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Starts with an empty delegate, so raising it never needs a null check.
		/// </summary>
		public event ViewerEventHandler ViewClosing = delegate{};
		
		private void SubscribeToCanvasEvents()
		{
			if (Canvas != null)
			{
				Canvas.MouseDown				+= new MouseEventHandler(canvas_MouseDown);
				Canvas.MouseMove				+= new MouseEventHandler(canvas_MouseMove);
				Canvas.MouseUp					+= new MouseEventHandler(canvas_MouseUp);
				Canvas.MouseWheel				+= new MouseEventHandler(canvas_MouseWheel);
				Canvas.Paint					+= new PaintEventHandler(canvas_Paint);
				Canvas.SizeChanged				+= new EventHandler(canvas_SizeChanged);
				// Application.Idle is a static event, so this handler keeps the viewer reachable
				// until it is removed in Dispose.
				Application.Idle				+= new EventHandler(Application_Idle);
			}
		}

		/// <summary>
		/// Removing a new delegate instance works because delegates compare equal by target and
		/// method.
		/// </summary>
		private void UnsubscribeToCanvasEvents()
		{
			if (Canvas != null)
			{
				Canvas.MouseDown				-= new MouseEventHandler(canvas_MouseDown);
				Canvas.MouseMove				-= new MouseEventHandler(canvas_MouseMove);
				Canvas.MouseUp					-= new MouseEventHandler(canvas_MouseUp);
				Canvas.MouseWheel				-= new MouseEventHandler(canvas_MouseWheel);
				Canvas.Paint					-= new PaintEventHandler(canvas_Paint);
				Canvas.SizeChanged				-= new EventHandler(canvas_SizeChanged);
				Application.Idle				-= new EventHandler(Application_Idle);
			}
		}
		
		private void SubscribeToDocumentEvents()
		{
			if (document != null)
			{
				document.SelectionChanged				+= new EventHandler<SelectionEventArgs>(document_SelectionChanged);
				document.SelectionSubGeometriesChanged	+= new EventHandler<SelectionSubGeometriesEventArgs>(document_SelectionSubGeometriesChanged);
				document.SelectedVectorLayerChanged		+= new EventHandler(document_SelectedVectorLayerChanged);
				document.VisualizationLayerLayoutChanged+= new EventHandler<VisualizationEventArgs>(visualization_LayerLayoutChanged);
				document.VisualizationExtensionChanging	+= new EventHandler<VisualizationExtensionChangeEventArgs>(visualization_ExtensionChanging);
				document.SRIDChanged					+= new EventHandler<SRIDChangedEventArgs>(document_SRIDChanged);
				document.VisualizationLayerVisibleChanged+= new EventHandler<VisualElementEventArgs>(visualization_LayerVisibleChanged);
			}

			if (undoRedoManager != null)
			{
				undoRedoManager.EditStepCommited	+= new Action<UndoRedoManagerAction, EditStepChanges>(undoRedoManager_Changed);
				undoRedoManager.EditStepCancelled	+= new EventHandler(undoRedoManager_Cancelled);
			}
		}

		/// <summary>
		/// Also clears the document reference once its handlers are removed.
		/// </summary>
		private void UnsubscribeFromDocumentEvents()
		{
			if (document != null)
			{
				document.SelectionChanged				-= new EventHandler<SelectionEventArgs>(document_SelectionChanged);
				document.SelectionSubGeometriesChanged	-= new EventHandler<SelectionSubGeometriesEventArgs>(document_SelectionSubGeometriesChanged);
				document.SelectedVectorLayerChanged		-= new EventHandler(document_SelectedVectorLayerChanged);
				document.VisualizationLayerLayoutChanged-= new EventHandler<VisualizationEventArgs>(visualization_LayerLayoutChanged);
				document.VisualizationExtensionChanging	-= new EventHandler<VisualizationExtensionChangeEventArgs>(visualization_ExtensionChanging);
				document.SRIDChanged					-= new EventHandler<SRIDChangedEventArgs>(document_SRIDChanged);
				document.VisualizationLayerVisibleChanged-= new EventHandler<VisualElementEventArgs>(visualization_LayerVisibleChanged);
				document								= null;
			}

			if (undoRedoManager != null)
			{
				undoRedoManager.EditStepCommited	-= new Action<UndoRedoManagerAction, EditStepChanges>(undoRedoManager_Changed);
				undoRedoManager.EditStepCancelled	-= new EventHandler(undoRedoManager_Cancelled);
			}

		}
		/// <summary>
		/// Only selection changes in the document's selected vector layer cause a redraw, and no
		/// data is reloaded.
		/// </summary>
		private void document_SelectionChanged(object sender, SelectionEventArgs e)
		{
			if (e.Selection.Layer == document.SelectedVectorLayer)
				Refresh(false);
		}
		
		private void document_SelectionSubGeometriesChanged(object sender, SelectionSubGeometriesEventArgs e)
		{
			if (e.Selection.Layer == document.SelectedVectorLayer)
				Refresh(false);
		}
		
		private void document_SelectedVectorLayerChanged(object sender, EventArgs e)
		{
			Refresh(false);
		}
		
		/// <summary>
		/// Committed and cancelled edit steps both reload all layer data.
		/// </summary>
		private void undoRedoManager_Changed(UndoRedoManagerAction action, EditStepChanges changes)
		{
			Refresh(true);
		}

		private void undoRedoManager_Cancelled(object sender, EventArgs e)
		{
			Refresh(true);
		}
		
		/// <summary>
		/// Ignores other visualizations. A vector layer rereads only vector data, a raster layer
		/// only raster data, and any other element rereads everything.
		/// </summary>
		private void visualization_LayerVisibleChanged(object sender, VisualElementEventArgs e)
		{
			if (e.VisualElement.Visualization != visualization)
				return;
				
			if (e.VisualElement is VisualVectorLayer)
			{
				ReadVectorDataAndPaint();
			}
			else if (e.VisualElement is VisualRasterLayer)
			{
				ReadRasterDataAndPaint();
			}
			else
			{
				ReadDataAndPaint();
			}
		}

		/// <summary>
		/// Ignored while the document loads settings. Otherwise it follows the same first-extension
		/// rules as Refresh, then reloads all data.
		/// </summary>
		private void visualization_LayerLayoutChanged(object sender, VisualizationEventArgs e)
		{
			if (document.LoadingSettings)
				return;

			if (e.Visualization != visualization)
				return;

			trf.ViewerBox							= new IntBox(Canvas.ClientRectangle.Left, Canvas.ClientRectangle.Top, Canvas.ClientRectangle.Right, Canvas.ClientRectangle.Bottom);

			if (trf.VectorBox == null)
			{
				if (visualization.CurrentExtension == null)
				{
					var totalExtension				= GetTotalExtension();
					if (totalExtension != null)
					{
						totalExtension.Inflate(totalExtension.Width * 0.04, totalExtension.Height * 0.04);		// Add 4% extra to avoid artifacts!
						visualization.CurrentExtension= totalExtension;
					}
					return;
				}
				else
				{
					trf.SRID						= document.SRID;
					trf.VectorBox					= visualization.CurrentExtension;
				}
			}

			ReadDataAndPaint();
		}

		/// <summary>
		/// The transformation takes the new extension even when the form is covered, so later
		/// paints use it. Only an uncovered viewer reports the world position under the mouse and
		/// reloads.
		/// </summary>
		private void visualization_ExtensionChanging(object sender, VisualizationExtensionChangeEventArgs e)
		{
			if (e.Visualization != visualization)
				return;

			trf.ViewerBox							= new IntBox(Canvas.ClientRectangle.Left, Canvas.ClientRectangle.Top, Canvas.ClientRectangle.Right, Canvas.ClientRectangle.Bottom);
			trf.SRID								= document.SRID;
			trf.VectorBox							= e.Extension;
			if (IsCovered)
				return;

			// Control.MousePosition is in screen coordinates, so it is mapped to canvas
			// coordinates before the reported position is computed.
			var mousePosition						= Canvas.PointToClient(Control.MousePosition);
			var worldPosition						= trf.ViewerToVector(mousePosition.X, mousePosition.Y);
			document.NotifyVisualizationPositionChanged(visualization, worldPosition);
			ReadDataAndPaint();
		}

		/// <summary>
		/// Not filtered by visualization: any SRID change retargets the transformation and reloads.
		/// </summary>
		void document_SRIDChanged(object sender, SRIDChangedEventArgs e)
		{
			trf.SRID = e.ToSRID;
			ReadDataAndPaint();
		}

		/// <summary>
		/// Resizes are only counted here; the work waits for ProcessCanvasResize on the next idle
		/// pass.
		/// </summary>
		private void canvas_SizeChanged(object sender, EventArgs e)
		{
			lock (syncObject)
				canvasResizeCount++;
		}
		
		private void Application_Idle(object sender, EventArgs args)
		{
			lock (syncObject)
			{
				if (canvasResizeCount == 0)
					return;

				// The counter is reset inside the lock, but the resize is processed outside it.
				canvasResizeCount				= 0;
			}
			ProcessCanvasResize();
		}

		/// <summary>
		/// Skipped while the form or its MDI parent is minimized, while the form is covered, or
		/// while the client area has zero width or height. Otherwise the viewer box follows the
		/// canvas, and the current vector box is assigned back to the visualization's extension.
		/// </summary>
		private void ProcessCanvasResize()
		{
			if (form == null || form.WindowState == FormWindowState.Minimized)
				return;

			var mdiParent						= form.MdiParent;
			if (mdiParent != null)
			{
				if (mdiParent.WindowState == FormWindowState.Minimized || IsCovered)
					return;				
			}

			if (Canvas.ClientRectangle.Width == 0 || Canvas.ClientRectangle.Height == 0)
				return;

			trf.ViewerBox						= new IntBox(Canvas.ClientRectangle.Left, Canvas.ClientRectangle.Top, Canvas.ClientRectangle.Right, Canvas.ClientRectangle.Bottom);
			if (visualization != null && trf.VectorBox != null)
			{
				visualization.CurrentExtension	= trf.VectorBox;			// Update the UI!
			}
		}

		/// <summary>
		/// True only for an MDI child whose parent's active child is a different, maximized form.
		/// For example, with children A and B and B maximized and active, A is covered and B is
		/// not. Reading it also sets wasCovered.
		/// </summary>
		private bool IsCovered
		{
			get
			{
				if (form == null || form.MdiParent == null)
					return false;

				var mdiParent					= form.MdiParent.ActiveMdiChild;
				var covered						= mdiParent != null && mdiParent.WindowState == FormWindowState.Maximized && mdiParent != form;
				if (covered)
					wasCovered					= true;
				
				return covered;
			}
		}

		private void canvas_Paint(object sender, PaintEventArgs e)
		{
			if (Canvas.ClientRectangle.Width == 0 || Canvas.ClientRectangle.Height == 0)
				return;

			if (visualization == null || trf.VectorBox == null)
				return;

			if (IsCovered)
				return;

			if (wasCovered)
			{
				wasCovered						= false;
				ReadDataAndPaint();
				return;
			}

			// When the client size differs from the stored viewer box, only the box is updated and
			// no bitmap is redrawn here. When it matches, the current bitmap is redrawn.
			var viewerBox						= new IntBox(Canvas.ClientRectangle.Left, Canvas.ClientRectangle.Top, Canvas.ClientRectangle.Right, Canvas.ClientRectangle.Bottom);
			var changed							= (trf.ViewerBox != viewerBox);
			trf.ViewerBox						= new IntBox(Canvas.ClientRectangle.Left, Canvas.ClientRectangle.Top, Canvas.ClientRectangle.Right, Canvas.ClientRectangle.Bottom);
			if (!changed)
				Painter.RedrawCurrentBitmap();
		}
		#endregion

		#region commandManagerUI
		/// <summary>
		/// Each mouse handler passes the viewer, canvas, painter and transformation to the command
		/// manager.
		/// </summary>
		private void canvas_MouseDown(object sender, MouseEventArgs e)
		{
			commandManagerUI.OnMouseDown(this, Canvas, Painter, trf, e);
		}

		private void canvas_MouseMove(object sender, MouseEventArgs e)
		{
			commandManagerUI.OnMouseMove(this, Canvas, Painter, trf, e);
		}

		private void canvas_MouseUp(object sender, MouseEventArgs e)
		{
			commandManagerUI.OnMouseUp(this, Canvas, Painter, trf, e);

			// After a mouse release, focus moves to the canvas's parent if that parent does not
			// already have it. This needs the canvas to have a parent.
			if (!Canvas.Parent.Focused)
			{
				Canvas.Parent.Focus();
			}
		}

		private void canvas_MouseWheel(object sender, MouseEventArgs e)
		{
			// Wheel events count only when the pointer lies inside the canvas's display rectangle.
			if (Canvas.DisplayRectangle.Contains(e.X, e.Y))
				commandManagerUI.OnMouseWheel(this, Canvas, Painter, trf, e);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Requires a visualization, a vector box, a non-empty canvas and an uncovered form. Line
		/// colors are filled in before the read so the new drawing uses them.
		/// </summary>
		private void ReadDataAndPaint()
		{
			if (visualization == null || trf.VectorBox == null || Canvas.ClientRectangle.Width == 0 || Canvas.ClientRectangle.Height == 0)
				return;

			if (IsCovered)
				return;

			AdjustColors(visualization.VectorLayers);
			layerReaderManager.Read(visualization, Painter);
		}

		private void ReadVectorDataAndPaint()
		{
			if (visualization == null || trf.VectorBox == null || Canvas.ClientRectangle.Width == 0 || Canvas.ClientRectangle.Height == 0)
				return;

			if (IsCovered)
				return;

			AdjustColors(visualization.VectorLayers);
			// While the painter's CurrentDrawingID is 0, a full read is done instead of a
			// vector-only read.
			if (Painter.CurrentDrawingID == 0)
				layerReaderManager.Read(visualization, Painter);
			else
				layerReaderManager.ReadVector(visualization, Painter);
		}

		private void ReadRasterDataAndPaint()
		{
			if (visualization == null || trf.VectorBox == null || Canvas.ClientRectangle.Width == 0 || Canvas.ClientRectangle.Height == 0)
				return;

			if (IsCovered)
				return;

			// Raster reads skip AdjustColors, because it only touches vector line colors.
			if (Painter.CurrentDrawingID == 0)
				layerReaderManager.Read(visualization, Painter);
			else
				layerReaderManager.ReadRaster(visualization, Painter);
		}

		private BoxEntity GetTotalExtension()
		{
			// Uses the visible vector layers, or the enabled ones when none are visible. Providers
			// are deduplicated, so a provider shared by several layers is queried once. Extents
			// are requested in the document SRID and joined into one box, and a null union gives
			// null.
			var layers				= visualization.VectorLayers.VisibleVectorLayers;
			if (layers.Length == 0 )
				layers				= visualization.VectorLayers.EnabledVectorLayers;
				
			var boxDoubles			= layers.Select(layer => layer.Provider).Distinct().Select(provider => provider.GetTotalExtension(document.SRID)).ToArray();
			var totalExtension		=	DoubleBox.Union(boxDoubles);
			
			if (totalExtension != null)
				return new BoxEntity(document.SRID, totalExtension);

			return null;
		}

		/// <summary>
		/// Walks groups recursively whatever their own visibility. A visible, enabled vector layer
		/// with a null or empty line color gets the name of a random color from DrawingTool, and
		/// colors already set stay unchanged.
		/// </summary>
		private static void AdjustColors(VisualGroup group)
		{
			foreach (var element in group)
			{
				if (element is VisualGroup)
				{
					AdjustColors(element as VisualGroup);
					continue;
				}
				if ((element is VisualVectorLayer) && element.Visible && element.Enabled)
				{
					var visualVectorLayer = (VisualVectorLayer)element;
					if (string.IsNullOrEmpty(visualVectorLayer.Settings.LineSettings.Color))
						visualVectorLayer.Settings.LineSettings.Color = DrawingProperties.DrawingTool.GetRandomUsefulColor().Name;
				}
			}
		}
		#endregion

	}
}
