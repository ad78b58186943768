/*
 * A property-grid type editor that edits an IList property in a modal CustomListEditorForm. The
 * choices come from a sibling property named "<property>Candidates" on the edited object. On OK it
 * returns the form's rebuilt collection and raises CollectionChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System;
using System.Reflection;
using System.Collections;

namespace ZenlaVo.Common.ComponentModel
{
	public class CustomListEditor : UITypeEditor
	{
		public delegate void CollectionChangedEventHandler(object sender, object instance, object value);

		public event CollectionChangedEventHandler CollectionChanged = delegate { };

		/// <summary>
		/// One form lives as long as the editor, so its lists are reloaded on each edit.
		/// </summary>
		private readonly CustomListEditorForm frm = new CustomListEditorForm();

		private IWindowsFormsEditorService edSvc;

		#region Events


        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Values whose runtime type name is "MultiMergeCollection" are returned unchanged
            // without a dialog.
            if (context != null && context.Instance != null && provider != null && value != null &&
                value.GetType().Name != "MultiMergeCollection")
            {
                edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (edSvc != null)
                {
                    string propName = context.PropertyDescriptor.Name;
                    object instance = context.Instance;
                    // For a property named Columns, the candidates are read from a public property
                    // ColumnsCandidates; if none exists, the form keeps the candidates from a
                    // previous edit.
                    PropertyInfo pi = instance.GetType().GetProperty(propName + "Candidates");

                    if (pi != null)
                    {
                        Object candidates = pi.GetValue(instance, null);
                        frm.CandidatesCollection = (IList)candidates;
                    }
                    // Must follow CandidatesCollection, because the Collection setter uses the
                    // candidates to fill and filter both lists.
                    frm.Collection = (IList)value;
                    context.OnComponentChanging();
                    if (edSvc.ShowDialog(frm) == DialogResult.OK)
                    {
                        // The form has built a new collection instance, so the value returned
                        // differs from the one passed in.
                        value = frm.Collection;
                        OnCollectionChanged(context.Instance, value);
                        context.OnComponentChanged();
                    }
                }
            }
            return value;
        }


		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if ((context != null) && (context.Instance != null))
			{
				return UITypeEditorEditStyle.Modal;
			}
			return base.GetEditStyle(context);
		}

		protected virtual void OnCollectionChanged(object instance, object value)
		{
			CollectionChanged(this, instance, value);
		}
		#endregion
	}
}
