using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Combo box that opens a form (DropDownForm) below itself instead of a list. Value is the
	/// Value property of that form; the box shows it, and ValueChanged is raised when it is set
	/// or when the form, closed with OK, hands back another value.
	/// </summary>
	public class FormComboBox : ComboBox
	{
		public event ValueChangedEventHandler ValueChanged;

		private Form dropDownForm;
		private CustomBorderStyle customBorderStyle = CustomBorderStyle.FixedSingle;

		public Form DropDownForm
		{
			get { return dropDownForm; }
			set
			{
				dropDownForm = value;
				ShowValue();
			}
		}

		/// <summary>
		/// None draws the box flat, FixedSingle standard, Hot flat until the mouse is over it.
		/// </summary>
		public CustomBorderStyle CustomBorderStyle
		{
			get { return customBorderStyle; }
			set
			{
				customBorderStyle = value;
				this.FlatStyle = value == CustomBorderStyle.None ? FlatStyle.Flat
					: value == CustomBorderStyle.Hot ? FlatStyle.Popup : FlatStyle.Standard;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object Value
		{
			get
			{
				PropertyDescriptor pd = ValueProperty;
				return pd == null ? null : pd.GetValue(dropDownForm);
			}
			set
			{
				PropertyDescriptor pd = ValueProperty;
				if (pd == null) return;
				pd.SetValue(dropDownForm, value);
				ShowValue();
				OnValueChanged(EventArgs.Empty);
			}
		}

		private PropertyDescriptor ValueProperty
		{
			get { return dropDownForm == null ? null : TypeDescriptor.GetProperties(dropDownForm)["Value"]; }
		}

		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null)
				ValueChanged(this, e);
		}

		protected override void OnDropDown(EventArgs e)
		{
			base.OnDropDown(e);
			if (dropDownForm != null)
				this.BeginInvoke(new MethodInvoker(ShowDropDownForm));
		}

		private void ShowDropDownForm()
		{
			this.DroppedDown = false;
			object old = Value;
			dropDownForm.StartPosition = FormStartPosition.Manual;
			dropDownForm.Location = this.PointToScreen(new Point(0, this.Height));
			if (dropDownForm.ShowDialog(this.FindForm()) == DialogResult.OK && !Equals(old, Value))
			{
				ShowValue();
				OnValueChanged(EventArgs.Empty);
			}
		}

		/// <summary>The box's only item is the current value.</summary>
		private void ShowValue()
		{
			object value = Value;
			this.Items.Clear();
			if (value == null) return;
			this.Items.Add(value);
			this.SelectedIndex = 0;
		}
	}
}
