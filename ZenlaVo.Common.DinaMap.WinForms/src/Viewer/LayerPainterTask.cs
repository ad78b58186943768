/*
 * Task records queued for the painter thread, each tagged with the action that handles it. The
 * base class holds the action type and the drawing ID. Subclasses carry a move offset, a target
 * rectangle for drawing the current bitmaps, a batch of raster data for one layer, or an already
 * rendered vector bitmap. The queue in LayerPainter takes the first task holding the highest
 * DrawID and removes every task queued before it.
 */
using System.Collections.Generic;
using System.Drawing;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Viewer
{
	internal class LayerPainterTask
	{
		public PaintTaskType TaskType { get; private set; }
		/// <summary>
		/// Tasks built without one keep DrawID 0.
		/// </summary>
		public int DrawID { get; set; }  // No lo ponemos en el constructor porque se asigna directamente cuando hay que asignarlo; no se asigna a la vez que se crea.

		public LayerPainterTask(PaintTaskType taskType)
		{
			this.TaskType = taskType;
		}
	}

	internal class LayerPainterTaskMove : LayerPainterTask
	{
		public int X { get; private set; }
		public int Y { get; private set; }

		public LayerPainterTaskMove(int x, int y)
			: base(PaintTaskType.MoveCurrentBitmap)
		{
			this.X = x;
			this.Y = y;
		}
	}

	internal class LayerPainterTaskDrawCurrentBitmap : LayerPainterTask
	{
		public int X { get; private set; }
		public int Y { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }

		public LayerPainterTaskDrawCurrentBitmap(int x, int y, int width, int height)
			: base(PaintTaskType.DrawCurrentBitmap)
		{
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
		}
	}

	internal class LayerPainterTaskRaster : LayerPainterTask
	{
		public VisualRasterLayer VisualLayer { get; private set; }
		public List<RasterData> RasterDatas { get; private set; }

		public LayerPainterTaskRaster(int drawID, RasterData[] rasterDatas)
			: base(PaintTaskType.SetRasterBitmap)
		{
			this.DrawID = drawID;
			this.RasterDatas = new List<RasterData>();

			if (rasterDatas != null && rasterDatas.Length > 0)
			{
				// The layer is read from the first item only, because the queue merges new data
				// into a waiting task whose layer and DrawID match. A null or empty array leaves
				// VisualLayer null and the list empty, and its handler then only redraws.
				this.VisualLayer = (VisualRasterLayer)rasterDatas[0].UserData;
				this.RasterDatas.AddRange(rasterDatas);
			}
		}
	}

	internal class LayerPainterTaskVector : LayerPainterTask
	{
		/// <summary>
		/// Once the handler accepts the task, it passes this bitmap to the current state, which
		/// disposes it when it is replaced.
		/// </summary>
		public Bitmap Bitmap { get; private set; }

		public LayerPainterTaskVector(int drawID, Bitmap bitmap)
			: base(PaintTaskType.SetVectorBitmap)
		{
			this.DrawID = drawID;
			this.Bitmap = bitmap;
		}
	}
}
