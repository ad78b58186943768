/*
 * Gives property grids a modal editor for list-valued properties. When the grid edits a property
 * on a non-null instance and an editor service is available, it passes the current list to one
 * shared CustomCollectionEditorForm. It can also pass a candidates list that it reads by
 * reflection from the same instance. If the user accepts, the list the form builds replaces the
 * value, CollectionChanged is raised with the owning instance and that list, and the context is
 * told of the change. Otherwise the incoming value is returned as it came.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms.Design;
using System.Collections;
using System.Windows.Forms;

namespace ZenlaVo.Common.ComponentModel{

    public class CustomCollectionEditor : UITypeEditor{

        /// <summary>
        /// One form instance serves every edit made through this editor; its Collection and
        /// CandidatesCollection are reassigned before each dialog.
        /// </summary>
        private readonly CustomCollectionEditorForm frm = new CustomCollectionEditorForm();
        private IWindowsFormsEditorService edSvc = null;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value){
            if (context.Instance != null){
                edSvc = (IWindowsFormsEditorService) provider.GetService(typeof (IWindowsFormsEditorService));
                if (edSvc != null){
                    if (context.PropertyDescriptor != null){
                        string name = context.PropertyDescriptor.Name;
                        // The candidates list is looked up as a property named after the edited
                        // one plus "Candidates", e.g. Layers gives LayersCandidates.
                        PropertyInfo propInfo = context.Instance.GetType().GetProperty(name + "Candidates");
                        if (propInfo != null){
                            frm.CandidatesCollection = (IList)propInfo.GetValue(context.Instance, null);
                        }
                    }
                    frm.Collection = (IList) value;
                    context.OnComponentChanging();
                    if (edSvc.ShowDialog(frm) == DialogResult.OK){
                        // On OK, value becomes the new list the form built in its OK handler; on
                        // any other result the original object is returned.
                        value = frm.Collection;
                        OnCollectionChanged(context.Instance, value);
                        context.OnComponentChanged();
                    }
                }
            }
            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context){
            if (context.Instance == null){
                return base.GetEditStyle(context);
            }
            else{
                return UITypeEditorEditStyle.Modal;
            }
        }

        public delegate void CollectionChangedEventHandler(object sender, object instance, object value);

        /// <summary>
        /// Initialising with an empty delegate lets OnCollectionChanged raise the event without a
        /// null check.
        /// </summary>
        public event CollectionChangedEventHandler CollectionChanged = delegate{ };

        protected virtual void OnCollectionChanged(object instance, object value){
            CollectionChanged(this, instance, value);
        }
    }
}
