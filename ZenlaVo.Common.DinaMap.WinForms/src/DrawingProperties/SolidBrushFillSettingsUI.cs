/*
 * Exposes the solid fill of a FillSettings for property-grid editing. Color is read once from its
 * stored string and written back on change, while Opacity reads and writes the settings directly.
 * Both setters drop the cached brush, which Brush rebuilds on its next read.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	/// <summary>Editor de propiedades de
	/// aparencia</summary>
	[Editor(typeof(SolidBrushEditor), typeof(UITypeEditor))]
	[TypeConverter(typeof(PropertySorter))]
	public class SolidBrushFillSettingsUI : System.IDisposable
	{
		private const string CategoryAppearance = "Apariencia";
		private readonly FillSettings settings;

		/// <summary>Inicializa una nueva instancia de <see cref="SolidBrushFillSettingsUI"/></summary>
		/// <param name="settings">Elemento de dibujo</param>
		public SolidBrushFillSettingsUI(FillSettings settings)
		{
			this.settings = settings;
			// Yellow is the fallback handed to the loader for the stored colour.
			color = DrawingTool.LoadColor(settings.SolidColor, Color.Yellow);
		}

		public override string ToString()
		{
			return string.Empty;
		}

		[PropertyOrder(1)]
		[LocalizedCategory(CategoryAppearance)]
		[LocalizedDisplayName("Color")]
		[LocalizedDescription("Color de Relleno")]
		public Color Color
		{
			get { return color; }
			set
			{
				if (color != value)
				{
					color = value;
					settings.SolidColor = DrawingTool.SaveColor(value);
					ResetBrush();
				}
			}
		}

		private Color color;

		[PropertyOrder(2)]
		[LocalizedCategory(CategoryAppearance)]
		[LocalizedDisplayName("Grado de opacidad")]
		[LocalizedDescription("Indica el grado de opacidad del color de relleno: 0 es transparente y 100 opaco")]
		public int Opacity
		{
			get { return settings.SolidOpacity; }
			set
			{
				// Out-of-range input is clamped to 0–100 before the comparison, so 150 stores 100
				// and -5 stores 0.
				value = value > 100 ? 100 : value < 0 ? 0 : value;
				if (settings.SolidOpacity != value)
				{
					settings.SolidOpacity = value;
					ResetBrush();
				}
			}
		}

		[Browsable(false)]
		public Brush Brush
		{
			get
			{
				if (brush == null)
				{
					// Opacity 0–100 becomes alpha 0–255 by truncating Opacity × 2.55: 50 gives
					// 127, and 100 gives 255.
					brush = new SolidBrush(Color.FromArgb((int)(Opacity * 2.55), Color));
				}
				return brush;
			}
		}
		private Brush brush;

		/// <summary>Libera los recursos utilizados por el objeto</summary>
		public void Dispose()
		{
			ResetBrush();
		}

		private void ResetBrush()
		{
			if (brush != null)
			{
				brush.Dispose();
				brush = null;
			}
		}
	}

}
