/*
 * Shows a list box in a property-grid drop-down and returns the item the user picks, while each
 * subclass decides only what goes into the list. EditValue gets the editor service, builds and
 * fills the list, preselects the current value and then waits in DropDownControl. A click on the
 * list calls List_Click, which closes the drop-down. The service is kept in a field only for that
 * span so the click handler can reach it.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Windows.Forms.Design;

namespace Bratetia.SimpleControls
{
    public abstract class BaseDropDownListTypeEditor:UITypeEditor
    {
        /// <summary>
        /// Set only while EditValue runs and cleared in its finally block.
        /// </summary>
        private IWindowsFormsEditorService fEdSvc;

        protected abstract void FillInList(ITypeDescriptorContext pContext, IServiceProvider pProvider, ListBox pListBox);

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext pContext)
        {
            // If the type editor is invoked in a control context, show the drop-down.
            if ((null != pContext) && (null != pContext.Instance))
            {
                return UITypeEditorEditStyle.DropDown;
            }

            // Otherwise, show the default (...) editor.
            return base.GetEditStyle(pContext);
        }

        public override object EditValue(ITypeDescriptorContext pContext,
            IServiceProvider pProvider, object pValue)
        {
            if ((null != pContext) && (null != pContext.Instance) && (null != pProvider))
            {
                try
                {
                    fEdSvc = (IWindowsFormsEditorService)pProvider.GetService(typeof(IWindowsFormsEditorService));

                    ListBox lb = new ListBox();
                    lb.Click += new EventHandler(this.List_Click);

                    // The list is filled before the current value is selected so that value can be
                    // matched against the items; if it is not among them, nothing is preselected.
                    this.FillInList(pContext, pProvider, lb);

                    lb.SelectedItem = pValue;
                    fEdSvc.DropDownControl(lb);

                    return lb.SelectedItem;
                }
                finally
                {
                    fEdSvc = null;
                }
            }

            // At this point, the control context is invalid, so don't call the UI methods
            return pValue;
        }

        protected void List_Click(object pSender, EventArgs pArgs)
        {
            fEdSvc.CloseDropDown();
        }
    }
}
