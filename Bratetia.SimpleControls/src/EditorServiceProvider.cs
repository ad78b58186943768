using System;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Windows.Forms;

namespace Bratetia.SimpleControls


{
	/// <summary>
	/// Implementation of <see cref="IWindowsFormsEditorService"></see> and <see cref="IServiceProvider"></see> 
	/// interfaces.
	/// </summary>	
	public class EditorServiceProvider: IServiceProvider, IWindowsFormsEditorService
	{
		private DropDownHolder dropDownHolder;
		private Control editableControl; // Owner control.

		/// <summary>
		/// Initializes a new instance of <see cref="EditorServiceProvider"></see>.
		/// </summary>
		/// <param name="editableControl">Control to use as owner.</param>		
		public EditorServiceProvider( Control editableControl)
		{			
			this.editableControl = editableControl;
		}

		#region IWindowsFormsEditorServiceMembers Members

		/// <summary>
		/// Closes any previously opened drop-down list area. 
		/// </summary>
		public void CloseDropDown() 
		{
			if(dropDownHolder != null)
			{
				dropDownHolder.Hide();
			}
		}

		/// <summary>
		/// Displays the specified control in a drop-down area below a value field.
		/// </summary>
		/// <param name="ctl">The Systems.Windows.Forms.Control to display in the drop-down area. </param>	
		public void DropDownControl(Control ctl) 
		{
			if(ctl == null)
				return;

			if(editableControl == null)
				return;

			// One holder is created lazily and reused for every drop-down of this provider.
			if(dropDownHolder == null)
			{
				dropDownHolder = new DropDownHolder();
			}

			dropDownHolder.SetControl(ctl);
			dropDownHolder.Location = GetBestDisplayPoint(dropDownHolder, editableControl);
			// ShowDialog makes the drop-down modal, so this call blocks until CloseDropDown hides
			// the holder. Afterwards the owner's form is reactivated.
			dropDownHolder.ShowDialog();
			editableControl.FindForm().Activate();
		}
		/// <summary>
		/// Opens a dialog box using the specified form.
		/// </summary>
		/// <param name="dialog"></param>
		/// <returns>One of the <see cref="DialogResult"></see> values.</returns>
		public DialogResult ShowDialog(Form dialog)
		{
			if(this.editableControl != null && dialog != null)
			{
				// The dialog is owned by the control's form, so it stays in front of it.
				return dialog.ShowDialog(editableControl.FindForm());
			}
		
			return DialogResult.Cancel;
		
		}
		#endregion

		#region IServiceProvider Members
		/// <summary>
		/// Returns this class as an editor service.
		/// </summary>
		/// <param name="serviceType"></param>
		/// <returns>An <see cref="IWindowsFormsEditorService"></see> objet referencing
		/// this object. null if it cannot provide the requested service.</returns>
		public object GetService(Type serviceType)
		{
			// Only the editor service is offered. Editors asking for any other service get null.
			if(serviceType.Equals(typeof(IWindowsFormsEditorService)))
			{
				return this;
			}
			return null;
		}

		#endregion
		/// <summary>
		/// Gets the best displaying position for a form from a control.
		/// </summary>
		/// <param name="frm">Form to display on a position.</param>
		/// <param name="ctl">Control that is the reference point to
		/// display the form.</param>
		/// <returns>Location (<see cref="Point"></see>) where the form
		/// must be displayed.</returns>
		///<remarks>
		/// The function checks to prevent the form to overlap the screen
		/// limits, and change the position if necessary.
		/// </remarks>
		private Point  GetBestDisplayPoint(Form frm, Control ctl)
		{
			Point p = ctl.PointToScreen(new Point(0,0));

			int x = p.X;
			int y = p.Y + ctl.Height;

			int w = frm.Width;
			int h = frm.Height;
			int maxHeight,  maxWidth;
		
		
			// The limits come from the working area of the screen that shows the control.
			Rectangle area = Screen.FromControl(ctl).WorkingArea;
			maxHeight = area.Bottom;
			maxWidth = area.Right;

			// Check if form overlap left border of screen
			if(x < area.Left)
			{
				x = area.Left;
			}
			// Check if form overlap right border of screen
			else if(x + w > maxWidth)
			{
				// This shifts the form left so its right edge meets the limit. With a width of
				// 1024, w = 300 and x = 900, x becomes 724.
				x = maxWidth - w;
			}
			// Check if form overlap top border of screen
			if(y < area.Top)
			{
				y = area.Top;
			}
			// Check if form overlap bottom border of screen
			else if(y + h > maxHeight)
			{
				// This flips the form above the control. With the control's top at 700, height 20,
				// h = 200 and a max of 768, y goes from 720 to 500, so the form ends at the
				// control's top.
				y = y - h - ctl.Height;
			}
			return new Point(x, y);			
		}
	}
}
