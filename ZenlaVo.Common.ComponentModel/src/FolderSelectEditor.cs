#region

using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

#endregion

namespace ZenlaVo.Common.ComponentModel
{
	/// <summary>
	/// Clase para presentar un Dialog de FolderSelectEditor.
	/// </summary>
	public class WindowWrapper : IWin32Window
	{
		/// <summary>
		/// Only holds the handle; it neither creates nor releases the window.
		/// </summary>
		private readonly IntPtr hwnd;

		public WindowWrapper(IntPtr handle)
		{
			hwnd = handle;
		}

		/// <summary>
		/// Gets the handle to the window represented by the implementer.
		/// </summary>
		/// <value></value>
		/// <remarks>
		/// Classes that implement this interface must provide 
		/// this member.
		/// </remarks>
		public IntPtr Handle
		{
		    get { return hwnd; }
		}
	}

	/// <summary>
	/// This editor provides a folder browser that can be used to select
	/// a folder name and return it as a string value.
	/// </summary>
	public class FolderSelectEditor : UITypeEditor
	{
		private IWindowsFormsEditorService edSvc;
		/// <summary>
		/// One dialog per editor instance, so its state carries over between edits.
		/// </summary>
		private readonly FolderSelectDialog folderSelectDialog = new FolderSelectDialog();

		/// <summary>
		/// For this override, it's import to understand what context.Instance means.
		/// If you just have a UITypeEditor for a string, then context.Instance will be
		/// the string instance itself. However, if your UITypeEditor is being used 
		/// within a PropertyDescriptor, then context.Instance will be the object 
		/// that was returned by the PropertyDescriptor's GetPropertyOwner method.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="provider"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// With no instance or no editor service, the value is returned unchanged.
			if (context.Instance != null)
			{
				edSvc = (IWindowsFormsEditorService)
						provider.GetService(typeof (IWindowsFormsEditorService));

				if (edSvc != null)
				{
					// A non-empty current value is used as the starting folder.
					if (!string.IsNullOrEmpty(value as string)) folderSelectDialog.InitialDirectory = value as string;

					// Notify the context that changes we're about to make are part of the same
					// unit of work, so this should be an all-or-nothing change.
					context.OnComponentChanging();

					// On confirm the new folder is returned; otherwise the original value falls
					// through.
					if (folderSelectDialog.ShowDialog())
					{
						context.OnComponentChanged();
						return folderSelectDialog.FileName;
					}
				}
			}
			return value;
		}

		/// <summary>
		/// UITypeEditors can provide one of three edit styles: 
		/// None, 
		/// Modal, or 
		/// DropDown. This method specifies the edit style.
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// With no instance, the base style applies, matching EditValue returning the value
			// untouched.
			if (context.Instance == null) return base.GetEditStyle(context);
			return UITypeEditorEditStyle.Modal;
		}
	}
}
