/*
 * Wraps the hatch fill of a FillSettings for property-grid editing. The constructor reads the
 * style and both colours from their stored strings. Each setter writes its new value back as a
 * string and drops the cached brush, and Brush rebuilds a HatchBrush from the current three values
 * on its next read. Dispose releases only that cached brush, because the FillSettings object is
 * shared and not owned here.
 */
using System.ComponentModel;
using System.Drawing.Design;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	/// <summary>Editor de propiedades de aparencia </summary>
	[Editor(typeof(HatchBrushEditor), typeof(UITypeEditor))]
	[TypeConverter(typeof(PropertySorter))]
	public class HatchBrushFillSettingsUI : System.IDisposable
	{
		private const string CategoryAppearance = "Apariencia";

		/// <summary>Configuración de color y textura retornada por el editor</summary>
		private readonly FillSettings settings;

		/// <summary>Inicializa una nueva instancia de <see cref="HatchBrushFillSettingsUI"/></summary>
		/// <param name="settings">Elemento de dibujo</param>
		public HatchBrushFillSettingsUI(FillSettings settings)
		{
			this.settings = settings;
			// The second argument to each DrawingTool loader is the fallback it is given: backward
			// diagonal, black lines and a transparent background.
			this.hatchStyle = DrawingTool.LoadEnum(settings.HatchStyle, System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal);
			this.foreColor = DrawingTool.LoadColor(settings.HatchForeColor, System.Drawing.Color.Black);
			this.backColor = DrawingTool.LoadColor(settings.HatchBackColor, System.Drawing.Color.Transparent);
		}

		[PropertyOrder(1)]
		[LocalizedCategory(CategoryAppearance)]
		[LocalizedDisplayName("Estilo")]
		[LocalizedDescription("Tipo de trama.")]
		public System.Drawing.Drawing2D.HatchStyle HatchStyle
		{
			get { return hatchStyle; }
			set
			{
				// Assigning the current value does nothing, so the stored string and the cached
				// brush are left untouched.
				if (hatchStyle != value)
				{
					hatchStyle = value;
					settings.HatchStyle = value.ToString();
					ResetBrush();
				}
			}
		}

		private System.Drawing.Drawing2D.HatchStyle hatchStyle;

		[PropertyOrder(2)]
		[LocalizedCategory(CategoryAppearance)]
		[LocalizedDisplayName("Color de rallado")]
		[LocalizedDescription("Color de las líneas de la trama.")]
		public System.Drawing.Color ForeColor
		{
			get { return foreColor; }
			set
			{
				if (foreColor != value)
				{
					foreColor = value;
					settings.HatchForeColor = DrawingTool.SaveColor(value);
					ResetBrush();
				}
			}
		}

		private System.Drawing.Color foreColor;

		[PropertyOrder(3)]
		[LocalizedCategory(CategoryAppearance)]
		[LocalizedDisplayName("Color de fondo")]
		[LocalizedDescription("Color de fondo de la trama.")]
		public System.Drawing.Color BackColor
		{
			get { return backColor; }
			set
			{
				if (backColor != value)
				{
					backColor = value;
					settings.HatchBackColor = DrawingTool.SaveColor(value);
					ResetBrush();
				}
			}
		}

		private System.Drawing.Color backColor;

		/// <summary>
		/// An empty string keeps the grid from showing the type name as this object's value text.
		/// </summary>
		public override string ToString()
		{
			return string.Empty;
		}

		[Browsable(false)]
		public System.Drawing.Brush Brush
		{
			get
			{
				// The brush is built lazily and kept until a setter or Dispose clears it, so
				// repeated reads return the same brush; callers must not dispose it themselves.
				if (brush == null)
				{
					brush = new System.Drawing.Drawing2D.HatchBrush(HatchStyle, ForeColor, BackColor);
				}
				return brush;
			}
		}

		private System.Drawing.Brush brush;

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
