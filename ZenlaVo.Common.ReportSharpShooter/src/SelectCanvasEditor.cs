/*
 * Supplies the property-grid drop-down for choosing a canvas by name. It walks every page of the
 * edited control's document, recursing into nested container controls, and lists each canvas name
 * in a ListBox. The current value is preselected with a case-insensitive match. Picking an entry
 * closes the drop-down through the stored editor service, and the chosen name becomes the new
 * value.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using ZenlaVo.Common.Types;
using NineRays.Reporting.DOM;
using System.Windows.Forms.Design;
using ContainerControl = NineRays.Reporting.DOM.ContainerControl;


namespace ZenlaVo.Common.ReportSharpShooter
{
    public class SelectCanvasEditor : UITypeEditor
    {
        /// <summary>
        /// Stored in a field so the selection handler can close the drop-down that EditValue
        /// opened.
        /// </summary>
        private IWindowsFormsEditorService edSvc = null;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // A drop-down is offered only when an actual instance is being edited.
            if (context != null && context.Instance != null)
                return UITypeEditorEditStyle.DropDown;
            return base.GetEditStyle(context);
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context != null && context.Instance != null && provider != null)
            {
                edSvc =
                    (IWindowsFormsEditorService)
                    provider.GetService(typeof (IWindowsFormsEditorService));
                if (edSvc != null)
                {
                    var container = (ReportControl) context.Instance;

                    // Upper-cased only for matching. The value returned is the list item's own
                    // text.
                    var inValue = value.ToString().ToUpper();
                    var d = container.Document;
                    using (var lst = new ListBox())
                    {
                        foreach (Page page in d.Pages)
                        {
                            AddCanvasToListBox(lst, page);
                        }
                        foreach (var item in lst.Items)
                        {
                            if (item.ToString().ToUpper() == inValue)
                            {
                                lst.SelectedItem = item;
                                break;
                            }
                        }

                        // Attached after preselection, so setting SelectedItem above does not
                        // close the drop-down at once.
                        lst.SelectedIndexChanged += lst_SelectedIndexChanged;
                        // Blocks until the drop-down closes, either through a selection or because
                        // the user dismisses it.
                        edSvc.DropDownControl(lst);
                        // Dismissing the list keeps any preselected name. If nothing is selected,
                        // for example because no canvas exists, an empty string is returned.
                        return lst.SelectedIndex != -1 ? lst.SelectedItem.ToString() : "";
                    }
                }
            }
            // Without a context instance, provider or editor service, the value comes back
            // unchanged.
            return value;
        }

        private static void AddCanvasToListBox(ListBox lst, ContainerControl container)
        {
            foreach (ReportControl control in container.Controls)
            {
                // Names are added in control order, so a nested container's canvases appear at
                // that container's position.
                if (control is Canvas)
                    lst.Items.Add(((Canvas) control).Name);
                else if (control is ContainerControl)
                {
                    AddCanvasToListBox(lst, (ContainerControl) control);
                }
            }
        }

        private void lst_SelectedIndexChanged(object sender, EventArgs e)
        {
            edSvc.CloseDropDown();
        }
    }
}
