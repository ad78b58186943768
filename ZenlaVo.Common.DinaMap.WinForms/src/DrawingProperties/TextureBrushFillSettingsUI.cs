/*
 * Holds a texture fill for property-grid editing. The image is loaded from FillSettings at
 * construction, and a TextureBrush is rebuilt eagerly whenever the image or the opacity changes.
 * The instance owns the loaded Image, so Dispose releases both the brush and the image.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	/// <summary>Editor de propiedades de
	/// aparencia</summary>
	[Editor(typeof(TextureBrushEditor), typeof(UITypeEditor))]
	[TypeConverter(typeof(PropertySorter))]
	public class TextureBrushFillSettingsUI : System.IDisposable
	{
		private const string CategoryAppearance = "Apariencia";
		private readonly FillSettings settings;
		private bool disposed;

		/// <summary>Inicializa una nueva instancia de <see cref="TextureBrushFillSettingsUI"/></summary>
		/// <param name="settings">Elemento de dibujo</param>
		public TextureBrushFillSettingsUI(FillSettings settings)
		{
			this.settings = settings;
			// With no stored image the loader is given null as its fallback, and Brush then stays
			// null too.
			bitmap = DrawingTool.LoadImage(settings.TextureImage, null);
			CreateBrush();
		}

		public override string ToString()
		{
			return string.Empty;
		}

		[PropertyOrder(1)]
		[LocalizedCategory(CategoryAppearance)]
		[LocalizedDisplayName("Imagen para la Textura")]
		[LocalizedDescription("Selecione una imagen para usar como relleno: bmp, jpg, ico, ..")]
		public Image Bitmap
		{
			get { return bitmap; }
			set
			{
				// The brush is dropped first because it was built from the current image. The old
				// image is disposed only when a different one arrives, so reassigning the same
				// image keeps it alive.
				ResetBrush();
				if (!ReferenceEquals(bitmap, value))
					ResetBitmap();
				bitmap = value;
				// The image is saved back on every assignment, even when the same object is set
				// again.
				settings.TextureImage = DrawingTool.SaveImage(value);
				CreateBrush();
			}
		}

		private Image bitmap;

		[PropertyOrder(2)]
		[LocalizedCategory(CategoryAppearance)]
		[LocalizedDisplayName("Grado de opacidad")]
		[LocalizedDescription("Indica el grado de opacidad de la textura: 0 es transparente y 100 opaco")]
		public int Opacity
		{
			get { return settings.TextureOpacity; }
			set
			{
				value = value > 100 ? 100 : value < 0 ? 0 : value;
				if (settings.TextureOpacity != value)
				{
					settings.TextureOpacity = value;
					ResetBrush();
					CreateBrush();
				}
			}
		}

		[Browsable(false)]
		public Brush Brush { get { return brush; } }

		private void CreateBrush()
		{
			if (this.bitmap == null)
			{
				brush = null;
				return;
			}
			// Below full opacity the whole image rectangle is drawn through an alpha-scaling
			// colour matrix; at 100 the image is used as is.
			if (settings.TextureOpacity < 100)
			{
				brush = new TextureBrush(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImgTransparency(settings.TextureOpacity));
			}
			else
			{
				brush = new TextureBrush(bitmap);
			}
			// Tiling repeats the image across areas larger than the image itself.
			brush.WrapMode = System.Drawing.Drawing2D.WrapMode.Tile;
		}
		
		private TextureBrush brush;

		/// <summary>Libera los recursos utilizados por el objeto</summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					ResetBrush();
					ResetBitmap();
				}
			}
			this.disposed = true;
		}

		private void ResetBitmap()
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
				bitmap = null;
			}
		}

		private void ResetBrush()
		{
			if (brush != null)
			{
				brush.Dispose();
				brush = null;
			}
		}

		/// <summary>
		/// Builds an identity colour matrix except for the alpha diagonal entry, which scales each
		/// pixel's alpha. For example, opacity 40 gives 0.4, so a fully opaque pixel ends up with
		/// alpha 102.
		/// </summary>
		private static ImageAttributes ImgTransparency(int opacity)
		{
			const float IDENTITY = 1f;
			const float ZERO = 0f;
			float alpha = opacity / 100f;

			float[][] opacityArray ={
						new float[]{IDENTITY, ZERO, ZERO, ZERO, ZERO},
						new float[]{ZERO, IDENTITY, ZERO, ZERO, ZERO},
						new float[]{ZERO, ZERO, IDENTITY, ZERO, ZERO},
						new float[]{ZERO, ZERO, ZERO, alpha, ZERO},
						new float[]{ZERO, ZERO, ZERO, ZERO, IDENTITY}};
			ColorMatrix colorMatrix = new ColorMatrix(opacityArray);
			ImageAttributes img_attrib = new ImageAttributes();
			img_attrib.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			return img_attrib;
		}

	}
}
