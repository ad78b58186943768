using System.ComponentModel;
using System.Drawing.Design;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	/// <summary>
	/// Shows a sample of the texture fill in the property grid; the fill itself is edited through
	/// the expanded properties of <see cref="TextureBrushFillSettingsUI"/>.
	/// </summary>
	public class TextureBrushEditor : UITypeEditor
	{
		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override void PaintValue(PaintValueEventArgs e)
		{
			var settings = e.Value as TextureBrushFillSettingsUI;
			if (settings != null && settings.Brush != null)
				e.Graphics.FillRectangle(settings.Brush, e.Bounds);
		}
	}
}
