namespace Bratetia
{
	using System;
	using System.Drawing;
	using System.Drawing.Design;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Bratetia.Globalization;

	/// <summary>
	/// Editor de la textura de relleno: elige la imagen de un fichero.
	/// </summary>
	public class BrushToolTextureEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context){
			return UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// The chosen file replaces the texture's image; a cancelled dialog leaves it as it was.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value){
			BrushToolTexture texture = value as BrushToolTexture;
			if (texture == null)
				return value;
			using (OpenFileDialog dlg = new OpenFileDialog()){
				dlg.Title = Translator.T("Imagen para Textura");
				dlg.Filter = Translator.T("Imágenes") + "|*.bmp;*.jpg;*.jpeg;*.gif;*.png;*.ico;*.tif|*.*|*.*";
				if (dlg.ShowDialog() == DialogResult.OK)
					texture.Bitmap = new Bitmap(dlg.FileName);
			}
			return texture;
		}
	}
}
