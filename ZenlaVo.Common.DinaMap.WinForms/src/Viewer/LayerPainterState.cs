/*
 * Holds the bitmaps of one drawing: a single vector bitmap and one bitmap per raster layer, keyed
 * by layer. The state owns every bitmap it holds and disposes it when that bitmap is replaced,
 * when its layer is removed or when Dispose runs. Raster entries may be null until the painter
 * creates a bitmap for that layer on its first raster data.
 */
using System.Collections.Generic;
using System.Drawing;
using ZenlaVo.Common.DinaMap.DocumentModel;

namespace ZenlaVo.Common.DinaMap.WinForms.Viewer
{
	internal class LayerPainterState
	{
		private Bitmap vectorBitmap;

		public int DrawingID { get; private set; }

		public Bitmap VectorBitmap
		{
			get { return this.vectorBitmap; }
			set
			{
				// Setting the same bitmap again keeps it; setting a different one disposes the old
				// one first, so the caller hands ownership over.
				if (this.vectorBitmap != value)
				{
					// Si había un bitmap anterior, hay que liberarlo.
					if (this.vectorBitmap != null)
						this.vectorBitmap.Dispose();

					this.vectorBitmap = value;
				}
			}
		}

		public Dictionary<VisualRasterLayer, Bitmap> RasterBitmaps { get; private set; }

		#region Constructor

		public LayerPainterState(int drawingID, IEnumerable<VisualRasterLayer> rasterLayers)
		{
			this.DrawingID = drawingID;
			this.SetRasterLayers(rasterLayers);
		}

		#endregion


		#region Public Methods

		public void SetRasterLayers(IEnumerable<VisualRasterLayer> rasterLayers)
		{
			Dictionary<VisualRasterLayer, Bitmap> newDict = new Dictionary<VisualRasterLayer, Bitmap>();

			if (rasterLayers != null)
			{
				foreach (VisualRasterLayer layer in rasterLayers)
				{
					Bitmap bmp = null;
					// An old bitmap is nulled in the old dictionary so DisposeRasterBitmaps skips
					// it and it carries over; an unknown layer gets null. Example: old {A: bmpA,
					// B: bmpB} and new layers [A, C] give {A: bmpA, C: null}, and bmpB is
					// disposed.
					if (this.RasterBitmaps != null && this.RasterBitmaps.TryGetValue(layer, out bmp))
					{
						// Para que no haga dispose del bmp.
						this.RasterBitmaps[layer] = null;
					}

					newDict[layer] = bmp;
				}
			}

			this.DisposeRasterBitmaps();

			this.RasterBitmaps = newDict;
		}

		public void Dispose()
		{
			this.VectorBitmap = null;
			this.DisposeRasterBitmaps();
		}

		#endregion


		#region Private methods

		private void DisposeRasterBitmaps()
		{
			if (this.RasterBitmaps != null)
			{
				foreach (Bitmap bmp in this.RasterBitmaps.Values)
				{
					if (bmp != null)
						bmp.Dispose();
				}

				this.RasterBitmaps.Clear();
			}
		}

		#endregion
	}
}
