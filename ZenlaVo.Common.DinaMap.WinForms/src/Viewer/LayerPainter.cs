using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Viewer
{
	public class LayerPainter : ILayerPainter, IDisposable
	{
		#region Static variables

		private static string MSG_ErrorReadingImage = "Error leyendo imagen";
		private static string MSG_Layer = "Capa";
		private static string MSG_Url = "Url";

		private static int nextDrawingID;

		#endregion


		#region Static constructor

		static LayerPainter()
		{
			Helpers.TranslateMessages<LayerPainter>();
		}

		#endregion


		#region Private fields

		private readonly Control canvas;
		private readonly Visualization visualization;
		private readonly ICommandManager commandManager;
		private readonly IDataSourceManager dataSourceManager;
		private readonly IPreferencesManager preferencesManager;
		private readonly IGeometryLibrary library;
		private readonly ILogger logger;

		private Bitmap tempBitmap;

		private readonly List<LayerPainterTask> operations;
		private readonly EventWaitHandle waitHandle;
		private readonly Thread painterThread;
		private volatile bool disposed;

		private LayerPainterState currentState;
		private LayerPainterState pendingState;

		private readonly object bitmapLock = new object();
		private readonly object stateLock = new object();

		#endregion


		#region Settings

		public bool DrawSelectionOnRedraw { get; set; }

		#endregion


		#region Public events

		public event EventHandler<LayerPainterEventArgs> BeginPaint = delegate { };
		public event EventHandler<LayerPainterEventArgs> EndPaint = delegate { };

		#endregion


		#region Constructor

		public LayerPainter(Control canvas, Visualization visualization, IFramework framework)
		{
			this.canvas = canvas;
			this.visualization = visualization;
			this.DrawSelectionOnRedraw = true;

			this.commandManager = framework.CommandManager;
			this.dataSourceManager = framework.DataSourceManager;
			this.preferencesManager = framework.PreferencesManager;
			this.library = framework.GeometryLibrary;
			this.logger = framework.Logger;

			this.operations = new List<LayerPainterTask>();
			this.waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

			this.painterThread = Helpers.BeginThread(this.PainterWorker);
		}

		#endregion


		#region IDisposable

		public void Dispose()
		{
			// The painter thread ends before what it draws with is freed.
			this.disposed = true;
			this.waitHandle.Set();
			this.painterThread.Join();

			Dispose(ref this.pendingState);
			Dispose(ref this.currentState);

			if (this.tempBitmap != null)
			{
				this.tempBitmap.Dispose();
				this.tempBitmap = null;
			}
		}

		private static void Dispose(ref LayerPainterState state)
		{
			if (state != null)
			{
				state.Dispose();
				state = null;
			}
		}

		#endregion


		#region Public methods related to ILayerPainter

		public Bitmap GetImageBitmap()
		{
			lock (this.bitmapLock)
			{
				if (this.tempBitmap != null)
					return new Bitmap(this.tempBitmap);
				else
					return null;
			}
		}

		public void Clear()
		{
			if (this.canvas.IsDisposed)
				return;

			// The drawing started so far is dropped here, as StartDrawing drops it: the queued
			// clear runs later and must not drop a drawing started after it.
			lock (this.stateLock)
			{
				Dispose(ref this.pendingState);
			}
			LayerPainterTask task = new LayerPainterTask(PaintTaskType.Clear);
			this.EnqueueTask(task);
		}

		public void RedrawCurrentBitmap()
		{
			if (this.canvas.IsDisposed)
				return;

			LayerPainterTask task = new LayerPainterTask(PaintTaskType.RedrawCurrentBitmap);
			this.EnqueueTask(task);
		}

		public void MoveCurrentBitmap(int x, int y)
		{
			if (this.canvas.IsDisposed)
				return;

			this.EnqueueTask(new LayerPainterTaskMove(x, y));
		}

		public void DrawCurrentBitmap(int x, int y, int width, int height)
		{
			if (this.canvas.IsDisposed)
				return;

			this.EnqueueTask(new LayerPainterTaskDrawCurrentBitmap(x, y, width, height));
		}

		public int CurrentDrawingID
		{
			get 
			{
				if (currentState == null)
					return 0;
				else
					return currentState.DrawingID;
			}
		}

		public int StartDrawing(VisualRasterLayer[] rasterLayers)
		{
			lock (this.stateLock)
			{
				int drawingID = nextDrawingID++;

				Dispose(ref this.pendingState);
				this.pendingState = new LayerPainterState(drawingID, rasterLayers);

				return drawingID;
			}
		}

		public int ContinueDrawing(VisualRasterLayer[] rasterLayers)
		{
			if (this.currentState == null)
				return this.StartDrawing(rasterLayers);

			this.currentState.SetRasterLayers(rasterLayers);
			return this.currentState.DrawingID;
		}

		public void DrawVectorData(int drawID, VisualVectorLayerGeometries[] layerGeometries)
		{
			if (this.canvas.IsDisposed || this.canvas.ClientRectangle.Width == 0 || this.canvas.ClientRectangle.Height == 0)
				return;

			// Dibujamos la geometría en un Bitmap
			Bitmap bitmap = new Bitmap(this.canvas.ClientRectangle.Width, this.canvas.ClientRectangle.Height);
			try
			{
				using (Graphics grp = Graphics.FromImage(bitmap))
				{
					grp.Clear(Color.Transparent);

					if (layerGeometries != null)
					{
						GeometryDrawing dr = new GeometryDrawing(grp, this.visualization.Trf, this.library, this.dataSourceManager, this.preferencesManager);
						foreach (VisualVectorLayerGeometries visualLayerGeometries in layerGeometries)
						{
							dr.DrawGeometries
							(
								visualLayerGeometries.VisualLayer,
								visualLayerGeometries.Geometries
							);
						}
					}

					grp.Flush(FlushIntention.Flush);
				}
			}
			catch
			{
				bitmap.Dispose();
				throw;
			}

			// Publicamos la operación en el hilo
			LayerPainterTaskVector task = new LayerPainterTaskVector(drawID, bitmap);
			this.EnqueueTask(task);
		}

		public void DrawRasterData(int drawID, RasterData[] data)
		{
			if (this.canvas.IsDisposed || this.canvas.ClientRectangle.Width == 0 || this.canvas.ClientRectangle.Height == 0)
				return;

			// Publicamos la operación en el hilo.
			this.EnqueueTask(drawID, data);
		}

		#endregion


		#region Operazioen queue management

		private void EnqueueTask(LayerPainterTask task)
		{
			lock (this.operations)
			{
				this.operations.Add(task);
			}

			this.waitHandle.Set();
		}

		private void EnqueueTask(int drawID, RasterData[] data)
		{
			lock (this.operations)
			{
				bool added = false;

				if (data != null && data.Length > 0)
				{
					foreach (LayerPainterTask oper in this.operations)
					{
						LayerPainterTaskRaster rasterOper = oper as LayerPainterTaskRaster;
						if (rasterOper != null &&
							rasterOper.VisualLayer == data[0].UserData &&
							rasterOper.DrawID == drawID)
						{
							rasterOper.RasterDatas.AddRange(data);
							added = true;
							break;
						}
					}
				}

				if (!added)
				{
					LayerPainterTaskRaster task = new LayerPainterTaskRaster(drawID, data);
					this.operations.Add(task);
				}
			}

			this.waitHandle.Set();
		}

		private LayerPainterTask GetOperation()
		{
			lock (this.operations)
			{
				if (this.operations.Count == 0)
					return null;

				int maxDrawingID = -1;
				int minIndex = -1;

				for (int i = 0; i < this.operations.Count; i++)
				{
					if (this.operations[i].DrawID > maxDrawingID)
					{
						maxDrawingID = this.operations[i].DrawID;
						minIndex = i;
					}
				}

				if (minIndex != -1)
				{
					LayerPainterTask retV = this.operations[minIndex];
					this.operations.RemoveRange(0, minIndex + 1);
					return retV;
				}
				else
				{
					LayerPainterTask retV = this.operations[0];
					this.operations.RemoveAt(0);
					return retV;
				}
			}
		}

		#endregion


		#region Thread methods

		private void PainterWorker()
		{
			Dictionary<PaintTaskType, Action<LayerPainterTask>> actions =
				new Dictionary<PaintTaskType, Action<LayerPainterTask>>
				{
					{ PaintTaskType.Clear, this.PerformTaskClear },
					{ PaintTaskType.RedrawCurrentBitmap, this.PerformTaskRedrawCurrentBitmap },
					{ PaintTaskType.MoveCurrentBitmap, this.PerformTaskMoveCurrentBitmap },
					{ PaintTaskType.DrawCurrentBitmap, this.PerformTaskDrawCurrentBitmap },
					{ PaintTaskType.SetVectorBitmap, this.PerformTaskSetVectorBitmap },
					{ PaintTaskType.SetRasterBitmap, this.PerformTaskSetRasterBitmap },
				};

			while (!this.disposed)
			{
#if !DEBUG
				try
				{
#endif					
					LayerPainterTask task = this.GetOperation();
					if (task != null)
						actions[task.TaskType](task);
					else
						this.waitHandle.WaitOne();
#if !DEBUG
				}
				catch (Exception exc)
				{
					ExceptionHandler.LogException(exc);
				}
#endif
			}
		}

		#endregion


		#region Painter operations invocated in thread

		#region PerformTaskClear

		private void PerformTaskClear(LayerPainterTask task)
		{
			Dispose(ref this.currentState);

			// Borramos
			using (Graphics gr = this.canvas.CreateGraphics())
			{
				this.PaintBackground(gr);
				gr.Flush(FlushIntention.Flush);
			}
		}

		#endregion


		#region PerformTaskRedrawCurrentBitmap

		private void PerformTaskRedrawCurrentBitmap(LayerPainterTask task)
		{
			if (this.canvas.IsDisposed || this.canvas.ClientRectangle.Width == 0 || this.canvas.ClientRectangle.Height == 0)
				return;

			this.Redraw(LayerPaintReason.None);
		}

		#endregion


		#region PerformTaskMoveCurrentBitmap

		private void PerformTaskMoveCurrentBitmap(LayerPainterTask task)
		{
			if (this.canvas.IsDisposed || this.canvas.ClientRectangle.Width == 0 || this.canvas.ClientRectangle.Height == 0)
				return;

			if (this.currentState == null)
				return;

			commandManager.SuspendUIEvents();
			try
			{
				Monitor.Enter(this.bitmapLock);
				LayerPainterTaskMove pars = (LayerPainterTaskMove)task;

				int x = pars.X;
				int y = pars.Y;

				// Creamos las imágenes.
				this.tempBitmap = this.CreateBitmap(this.tempBitmap);

				// Dibujamos
				using (Graphics grp = Graphics.FromImage(this.tempBitmap))
				{
					// Borramos
					this.PaintBackground(grp);

					foreach (Bitmap bitmap in this.currentState.RasterBitmaps.Values)
					{
						if (bitmap != null)
							grp.DrawImageUnscaled(bitmap, x, y);
					}

					if (this.currentState.VectorBitmap != null)
						grp.DrawImageUnscaled(this.currentState.VectorBitmap, x, y);

					grp.Flush(FlushIntention.Flush);
				}

				// Publicamos
				using (Graphics gr = this.canvas.CreateGraphics())
				{
					gr.DrawImageUnscaled(this.tempBitmap, 0, 0);
					gr.Flush(FlushIntention.Flush);
				}
			}
			finally
			{
				Monitor.Exit(this.bitmapLock);
				commandManager.ResumeUIEvents();
			}
		}

		#endregion


		#region PerformTaskDrawCurrentBitmap

		private void PerformTaskDrawCurrentBitmap(LayerPainterTask task)
		{
			if (this.canvas.IsDisposed || this.canvas.ClientRectangle.Width == 0 || this.canvas.ClientRectangle.Height == 0)
				return;

			if (this.currentState == null)
				return;

			commandManager.SuspendUIEvents();
			try
			{
				Monitor.Enter(this.bitmapLock);
				LayerPainterTaskDrawCurrentBitmap pars = (LayerPainterTaskDrawCurrentBitmap)task;

				int x = pars.X;
				int y = pars.Y;
				int width = pars.Width;
				int height = pars.Height;

				// Creamos las imágenes.
				this.tempBitmap = this.CreateBitmap(this.tempBitmap);

				// Dibujamos
				using (Graphics grp = Graphics.FromImage(this.tempBitmap))
				{
					// Borramos
					this.PaintBackground(grp);
					this.FireBeginPaint(grp, LayerPaintReason.None);
					try
					{
						foreach (Bitmap bitmap in this.currentState.RasterBitmaps.Values)
						{
							if (bitmap != null)
								grp.DrawImage(bitmap, x, y, width, height);
						}

						if (this.currentState.VectorBitmap != null)
							grp.DrawImage(this.currentState.VectorBitmap, x, y, width, height);
					}
					finally
					{
						this.FireEndPaint(grp, LayerPaintReason.None);
					}

					grp.Flush(FlushIntention.Flush);
				}

				// Publicamos
				using (Graphics gr = this.canvas.CreateGraphics())
				{
					gr.DrawImageUnscaled(this.tempBitmap, 0, 0);
					gr.Flush(FlushIntention.Flush);
				}
			}
			finally
			{
				Monitor.Exit(this.bitmapLock);
				commandManager.ResumeUIEvents();
			}
		}

		#endregion


		#region CheckState

		private bool CheckState(int taskDrawID)
		{
			if (this.canvas.IsDisposed || this.canvas.ClientRectangle.Width == 0 || this.canvas.ClientRectangle.Height == 0)
				// El canvas no se puede dibujar.
				return false;

			// Si hay un currentState
			if (this.currentState != null)
			{
				if (taskDrawID < currentState.DrawingID)
					// taskDrawID pertenece a una tarea antigua que ya fue sustituida por el currentState.
					return false;
				else if (taskDrawID == currentState.DrawingID)
					// taskDrawID pertenece a una tarea del currentState.
					return true;
			}

			// Si no es de currentState, miramos si es de pendingState.
			lock (this.stateLock)
			{
				if (this.pendingState != null)
				{
					if (taskDrawID < pendingState.DrawingID)
						// taskDrawID pertenece a una tarea antigua que ya fue sustituida por el pendingState.
						return false;
					else if (taskDrawID == pendingState.DrawingID)
					{
						// taskDrawID pertenece a una tarea del pendingState.
						// El pendingState pasa a ser el currentState.
						Dispose(ref this.currentState);
						this.currentState = this.pendingState;
						this.pendingState = null;
						return true;
					}
				}
			}

			return false;
		}

		#endregion


		#region PerformTaskSetVectorBitmap

		private void PerformTaskSetVectorBitmap(LayerPainterTask task)
		{
			if (!this.CheckState(task.DrawID))
				return;

			this.currentState.VectorBitmap = ((LayerPainterTaskVector)task).Bitmap;
			this.Redraw(LayerPaintReason.VectorLayerDataAvailable);
		}

		#endregion


		#region PerformTaskSetRasterBitmap

		private void PerformTaskSetRasterBitmap(LayerPainterTask task)
		{
			if (!this.CheckState(task.DrawID))
				return;

			LayerPainterTaskRaster pars = (LayerPainterTaskRaster)task;

			if (pars.VisualLayer == null)
			{
				this.Redraw(LayerPaintReason.RasterLayerDataAvailable);
				return;
			}

			Bitmap bmp;
			if (!this.currentState.RasterBitmaps.TryGetValue(pars.VisualLayer, out bmp))
				return;

			if (bmp == null)
			{
				// Creamos las imágenes, si no han sido creadas ya.
				bmp = this.CreateBitmap(null);
				this.currentState.RasterBitmaps[pars.VisualLayer] = bmp;
			}

			using (Graphics grp = Graphics.FromImage(bmp))
			{
				grp.InterpolationMode = InterpolationMode.NearestNeighbor;

				StringFormat stringFormat = new StringFormat
				{
					LineAlignment = StringAlignment.Center,
					Alignment = StringAlignment.Center,
				};

				foreach (RasterData rasterData in pars.RasterDatas)
				{
					Rectangle destRect;
					if (rasterData.ImageBox == null)
						destRect = this.canvas.ClientRectangle;
					else
					{
						IntBox vBox = this.visualization.Trf.VectorToViewer(rasterData.ImageBox);
						destRect = new Rectangle(vBox.XMin, vBox.YMin, vBox.Width + 1, vBox.Height + 1);
					}

					byte[] bytes = (byte[])rasterData.ImageData;

					if (bytes == null || bytes.Length == 0)
					{
						grp.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
						grp.DrawString(LayerPainter.MSG_ErrorReadingImage, this.canvas.Font, Brushes.Black, destRect, stringFormat);

						string msg = LayerPainter.MSG_ErrorReadingImage + ". " + LayerPainter.MSG_Layer + ": " + pars.VisualLayer.LayerName + ". " + LayerPainter.MSG_Url + ": " + rasterData.Url;
						this.logger.Log(LoggerLevel.Error, msg);
					}
					else
					{
						using (Bitmap image = new Bitmap(new MemoryStream(bytes)))
						{
							// Por alguna razón nos llegan imágenes de 1x1 que no sabemos de dónde vienen.
							if (image.Width > 1 && image.Height > 1)
							{
								ImageAttributes imageAttributes = null;
								VisualRasterLayer visualRasterLayer = (VisualRasterLayer)rasterData.UserData;
								if (visualRasterLayer.Settings.Opacity < 100)
									imageAttributes = LayerPainter.ImgTransparency(100 - visualRasterLayer.Settings.Opacity);

								if (rasterData.ImageBox == null)
								{
									if (imageAttributes == null)
										grp.DrawImage(image, 0, 0);
									else
										grp.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
								}
								else
								{
									if (imageAttributes == null)
										grp.DrawImage(image, destRect);
									else
										grp.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
								}
							}
						}
					}
				}

				grp.Flush(FlushIntention.Flush);
			}

			this.Redraw(LayerPaintReason.RasterLayerDataAvailable);
		}

		#endregion


		#region Redraw

		private void Redraw(LayerPaintReason reason)
		{
			if (this.currentState == null || this.canvas.IsDisposed)
				return;

			lock (this.bitmapLock)
			{
				// Creamos las imágenes, si no han sido creadas ya.
				this.tempBitmap = this.CreateBitmap(this.tempBitmap);

				using (Graphics grp = Graphics.FromImage(this.tempBitmap))
				{
					this.PaintBackground(grp);

					this.FireBeginPaint(grp, reason);
					try
					{
						foreach (KeyValuePair<VisualRasterLayer, Bitmap> rasterBitmap in this.currentState.RasterBitmaps)
						{
							Bitmap bitmap = rasterBitmap.Value;
							if (bitmap != null)
								grp.DrawImageUnscaled(bitmap, 0, 0);
						}

						if (this.currentState.VectorBitmap != null)
							grp.DrawImageUnscaled(this.currentState.VectorBitmap, 0, 0);

						if (this.DrawSelectionOnRedraw)
						{
							GeometryDrawing dr = new GeometryDrawing(grp, this.visualization.Trf, this.library, this.dataSourceManager, this.preferencesManager);
							dr.DrawSelection(this.visualization);
						}
					}
					finally
					{
						this.FireEndPaint(grp, reason);
					}

					grp.Flush(FlushIntention.Flush);
				}

				if (this.canvas.IsDisposed)
					return;

				if (this.tempBitmap == null)
					return;

				using (Graphics gr = this.canvas.CreateGraphics())
				{
					gr.DrawImageUnscaled(this.tempBitmap, 0, 0);
					gr.Flush(FlushIntention.Flush);
				}
			}
		}

		#endregion


		#region PaintBackground

		private void PaintBackground(Graphics gr)
		{
			Color backColor = DrawingTool.LoadColor(this.visualization.BackColor, this.canvas.BackColor);
			gr.Clear(backColor);
		}

		protected void FireBeginPaint(Graphics grc, LayerPaintReason reason)
		{
			try
			{
				this.BeginPaint(this, new LayerPainterEventArgs(this.visualization, grc, reason));
			}
			catch (Exception exc)
			{
				ExceptionHandler.LogException(exc);
			}
		}

		private void FireEndPaint(Graphics grc, LayerPaintReason reason)
		{
			try
			{
				this.EndPaint(this, new LayerPainterEventArgs(this.visualization, grc, reason));
			}
			catch (Exception exc)
			{
				ExceptionHandler.LogException(exc);
			}
		}

		#endregion


		#region CreateBitmap

		private Bitmap CreateBitmap(Bitmap bmp)
		{
			int width = this.canvas.ClientRectangle.Width;
			int height = this.canvas.ClientRectangle.Height;

			if (bmp == null)
				return new Bitmap(width, height);
			else
			{
				if (bmp.Width != width || bmp.Height != height)
				{
					bmp.Dispose();
					return new Bitmap(width, height);
				}
				else
					return bmp;
			}
		}

		#endregion


		private static ImageAttributes ImgTransparency(int tpc)
		{
			float v = 1 - (float)tpc / 100;
			float[][] colorMatrixElements = { 
			   new float[] {1,  0,  0,  0, 0},        // red scaling factor of 1
			   new float[] {0,  1,  0,  0, 0},        // green scaling factor of 1
			   new float[] {0,  0,  1,  0, 0},        // blue scaling factor of 1
			   new float[] {0,  0,  0,  v, 0},        // alpha scaling factor of v
			   new float[] {0,  0,  0,  0, 1}};

			ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);
			ImageAttributes imageAttributes = new ImageAttributes();
			imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			return imageAttributes;
		}

		#endregion
	}
}
