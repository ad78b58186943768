using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;


namespace Bratetia.Data
{
    /// <summary>
    /// Editor personalizado para la marca con el nombre de proveedor en la cadena de conexión
    /// </summary>
    public class OleDbConnectionStringTypeEditor : UITypeEditor
    {
        public OleDbConnectionStringTypeEditor() { }
        /// <summary>
        /// Edita la marca del proveedor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService svcService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            OleDbConnectionString s = (OleDbConnectionString)value;
            s.EditarAtributos();
            value = s;
            return value;
        }
        /// <summary>
        /// Modal so the property grid shows a button that opens the editor.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;

        }
    }
}
