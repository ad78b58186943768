/*
 * Property grid editor that opens ConnectionEditorForm modally for an OleDbDataBase value,
 * creating a new database object when the property is null.
 */
using System;
using System.ComponentModel;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Internals;
namespace Bratetia.Data
{
	public class oleDBTypeEditor : UITypeEditor
	{
		public oleDBTypeEditor(){}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

			//Si el valor es nulo, lo instanciamos en un contenedor
			if (value == null)
			{
				value = new OleDbDataBase();
			}
			//Instanciamos el formulario
			ConnectionEditorForm fm = new ConnectionEditorForm((OleDbDataBase)value);

			//Mostramos el formulario
			fm.ShowDialog();
			// Returns the same instance the form was built with, whichever way the dialog was
			// closed.
			return fm.Database;
		}
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
