/*
 * Edits a DataGrid column through one hidden ComboBox shared by all rows: Edit places it over the
 * cell and loads the stored value, a committed choice sets the inEdit flag, and Commit writes the
 * selected ValueMember back, DBNull when nothing is selected. Abort and ConcedeFocus hide the box;
 * GetColumnValueAtRow turns stored values into display text for painting.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// DataGrid column whose cells hold a ValueMember of DataSource: a cell shows the item's
	/// DisplayMember and is edited with a drop-down list of the items.
	/// </summary>
	public class DataGridComboBoxColumn : DataGridTextBoxColumn
	{
		private readonly ComboBox comboBox = new ComboBox();
		private readonly object dataSource;
		private readonly string valueMember;
		private readonly string displayMember;
		/// <summary>
		/// Set only when the user commits a choice in the box, so a Commit after merely moving
		/// through a cell leaves its value untouched.
		/// </summary>
		private bool inEdit;

		public DataGridComboBoxColumn(object dataSource, string valueMember, string displayMember)
		{
			this.dataSource = dataSource;
			this.valueMember = valueMember;
			this.displayMember = displayMember;
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox.Visible = false;
			comboBox.DataSource = dataSource;
			comboBox.DisplayMember = displayMember;
			comboBox.ValueMember = valueMember;
			comboBox.SelectionChangeCommitted += new EventHandler(comboBox_SelectionChangeCommitted);
		}

		private void comboBox_SelectionChangeCommitted(object sender, EventArgs e)
		{
			if (!inEdit)
			{
				inEdit = true;
				// Tells the grid that this column's cell is now being edited, only once per edit
				// because of the flag.
				ColumnStartedEditing(comboBox);
			}
		}

		protected override void SetDataGridInColumn(DataGrid value)
		{
			base.SetDataGridInColumn(value);
			// Moves the combo box into the grid's controls so it can be placed over cells,
			// detaching it from an earlier parent first when the column is moved to another grid.
			if (comboBox.Parent != value)
			{
				if (comboBox.Parent != null)
					comboBox.Parent.Controls.Remove(comboBox);
				if (value != null)
					value.Controls.Add(comboBox);
			}
		}

		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible);
			this.TextBox.Visible = false;
			// The raw stored value is read through the base class because this class's override
			// would return the display text instead.
			object value = base.GetColumnValueAtRow(source, rowNum);
			// An empty cell (DBNull) is shown as no selection.
			comboBox.SelectedValue = value == DBNull.Value ? null : value;
			comboBox.Bounds = bounds;
			comboBox.Visible = cellIsVisible && !readOnly && !this.ReadOnly;
			if (comboBox.Visible)
				comboBox.Focus();
		}

		protected override bool Commit(CurrencyManager source, int rowNum)
		{
			comboBox.Visible = false;
			if (inEdit)
			{
				SetColumnValueAtRow(source, rowNum, comboBox.SelectedValue ?? DBNull.Value);
				inEdit = false;
			}
			return true;
		}

		protected override void Abort(int rowNum)
		{
			inEdit = false;
			comboBox.Visible = false;
			base.Abort(rowNum);
		}

		protected override void ConcedeFocus()
		{
			comboBox.Visible = false;
			base.ConcedeFocus();
		}

		/// <summary>
		/// What the cell shows: the DisplayMember of the item whose ValueMember equals the stored
		/// value; a value no item has is shown as it is.
		/// </summary>
		protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
		{
			object value = base.GetColumnValueAtRow(source, rowNum);
			IList items = ListBindingHelper.GetList(dataSource) as IList;
			if (items == null || value == DBNull.Value) return value;
			foreach (object item in items)
			{
				PropertyDescriptorCollection props = TypeDescriptor.GetProperties(item);
				PropertyDescriptor vp = props.Find(valueMember, true);
				if (vp != null && value.Equals(vp.GetValue(item)))
				{
					PropertyDescriptor dp = props.Find(displayMember, true);
					return dp == null ? item : dp.GetValue(item);
				}
			}
			return value;
		}
	}
}
