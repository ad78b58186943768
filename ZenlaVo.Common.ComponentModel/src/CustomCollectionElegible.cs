/*
 * Opens one shared CustomCollectionElegibleForm modally for the instance being edited, passing
 * that instance as Sender. If the dialog returns OK, it raises CollectionChanged with the instance
 * and the incoming value and notifies the context. In every case it returns value exactly as
 * passed in.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace ZenlaVo.Common.ComponentModel{

    public class CustomCollectionElegible : UITypeEditor{

        private readonly CustomCollectionElegibleForm frm = new CustomCollectionElegibleForm();
        private IWindowsFormsEditorService edSvc = null;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value){
            if (context.Instance != null){
                edSvc = (IWindowsFormsEditorService) provider.GetService(typeof (IWindowsFormsEditorService));
                if (edSvc != null){
                    // The form gets the owning instance rather than the property value, which this
                    // editor never hands to it.
                    frm.Sender = context.Instance;
                    context.OnComponentChanging();
                    if (edSvc.ShowDialog(frm) == DialogResult.OK){
                        // value is still the object passed in, since this editor never replaces
                        // it.
                        OnCollectionChanged(context.Instance, value);
                        context.OnComponentChanged();
                    }
                }
            }
            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context){
            // Without an instance the base style applies, so the grid offers no dialog.
            if (context.Instance == null){
                return base.GetEditStyle(context);
            }
            else{
                return UITypeEditorEditStyle.Modal;
            }
        }

        public delegate void CollectionChangedEventHandler(object sender, object instance, object value);

        /// <summary>
        /// The empty delegate lets OnCollectionChanged raise the event without a null check.
        /// </summary>
        public event CollectionChangedEventHandler CollectionChanged = delegate { };

        protected virtual void OnCollectionChanged(object instance, object value){
            CollectionChanged(this, instance, value);
        }
    }
}
