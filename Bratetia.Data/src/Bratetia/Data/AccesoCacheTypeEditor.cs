using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Bratetia.Data.Server.AccesoCache;

namespace Bratetia.Data
{
    /// <summary>
    /// Modal property editor that opens FormAccesoCache for an AccesoCache value.
    /// </summary>
    public class AccesoCacheTypeEditor : UITypeEditor
    {
        /// <summary>
        /// Inicializa una nueva instancia de AccesoCacheTypeEditor
        /// </summary>
        public AccesoCacheTypeEditor() {}

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            object valorOriginal = value;

            //Si el valor es nulo, lo instanciamos en un AccesoCache
            if (value == null){value = new AccesoCache();}
            
            //Instanciamos el formulario
            FormAccesoCache fm = new FormAccesoCache((AccesoCache)value);

            //Mostramos el formulario
            DialogResult dlgres = fm.ShowDialog();

            //Si se cancela, se conserva el valor original
            if (dlgres == DialogResult.Cancel){return valorOriginal;}

            //Retornamos el resultado
            return fm.Directorios;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
