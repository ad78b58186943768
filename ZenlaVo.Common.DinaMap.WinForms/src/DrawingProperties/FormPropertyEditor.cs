/*
 * Edits the given object in place in a property grid; OK closes the form, and Value hands back the
 * object the grid holds.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	public partial class FormPropertyEditor : System.Windows.Forms.Form
	{
		public FormPropertyEditor(object value)
		{
			InitializeComponent();
			formSettingsWriter1.Parent = this;
			propertyGrid.SelectedObject = value;
		}

		public object Value
		{
			get { return propertyGrid.SelectedObject; }
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
