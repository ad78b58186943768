/*
 * Edits a thematic, meaning an attribute name, a visible flag and an ordered list of conditions,
 * in a modal dialog. The constructor builds a separate editable thematic from the object passed
 * in, and all commands then change only that one. After any change to the list, a fresh array is
 * built from it and rebound through SetDataSource, which also syncs the up/down buttons and the
 * property grid. Grid and property-grid edits are pushed to each other through their change
 * events. The result is read from Value once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Xml;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.WinForms.Properties;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	public partial class FormThematicEditor : Form
	{
		#region Localization params
		private static string MSG_ConfirmConditionDeletion = "Confirme que desea borrar la condición";
		private static string MSG_ConfirmAllConditionDeletion = "Confirme que desea borrar todas las condiciones";
		private static string MSG_LoadThematic = "Leyendo temático de un archivo";
		private static string MSG_SaveThematic = "Salvando temático a un archivo";


		#endregion
		/// <summary>
		/// Passed as the file pattern to both the open and the save file dialogs.
		/// </summary>
		public const string ThematicExtension = "*.dmthx";
		/// <summary>
		/// GetFields adds this as the last combo item, so it can be picked and stored in
		/// AttributeName like any real column name.
		/// </summary>
		public const string CalculatedExpression = "Expresión calculada";

		/// <summary>
		/// Null when the constructor argument is not a ThematicSettingsUI; Cancel puts this object
		/// back as the result.
		/// </summary>
		private readonly ThematicSettingsUI originalThematic; // original
		private ThematicSettingsUI thematic; // editable


		#region Constructors and fields in designer
		/// <summary>
		/// Runs once, before the first instance is built, so whatever TranslateMessages does to
		/// this type's message fields is done before any dialog shows them.
		/// </summary>
		static FormThematicEditor()
		{
			Helpers.TranslateMessages<FormThematicEditor>();
		}

		public FormThematicEditor(object value)
		{
			InitializeComponent();

			// Parent starts as null in the designer, so it is linked to this form only here, after
			// InitializeComponent.
			this.formSettingsWriter.Parent = this;
			this.Translate();
			this.dataGridView.Translate();

			#region Events
			this.buttonAdd.Click += (a, c) => this.Add();
			this.buttonDelete.Click += (a, c) => this.Delete();
			this.buttonDeleteAll.Click += (a, c) => this.DeleteAll();
			this.buttonUp.Click += (a, c) => this.Up();
			this.buttonDown.Click += (a, c) => this.Down();
			this.buttonLoadThematic.Click += (a, c) => this.LoadThematic();
			this.buttonSaveThematic.Click += (a, c) => this.SaveThematic();
			this.buttonOK.Click += (a, c) => this.OK();
			this.buttonCancel.Click += (a, c) => this.Cancel();
			this.checkBoxVisible.CheckedChanged += (a, c) => this.ThematicActiveChanged();
			#endregion

			// The as cast yields null for any other type, which leaves thematic new and without
			// conditions.
			this.originalThematic = value as ThematicSettingsUI;
			this.thematic = new ThematicSettingsUI();

			if (this.originalThematic != null)
			{
				this.thematic.Visible = this.originalThematic.Visible;
				this.thematic.AttributeName = this.originalThematic.AttributeName;
				this.thematic.VisualLayer = this.originalThematic.VisualLayer;
				// Editing works on this separate list of copied conditions; edits, add, delete and
				// reorder leave originalThematic untouched.
				this.thematic.Conditions.AddRange(this.originalThematic.Conditions.Select(c => new ThematicConditionSettingsUI(new ThematicConditionSettings(c.Condition), this.originalThematic.VisualLayer)));
			}

			this.dataGridView.AutoGenerateColumns = false;
			this.dataGridView.DataError += new DataGridViewDataErrorEventHandler(dataGridView_DataError);
			this.dataGridView.CurrentCellDirtyStateChanged += new EventHandler(dataGridView_CurrentCellDirtyStateChanged);
			this.dataGridView.CellValueChanged += new DataGridViewCellEventHandler(dataGridView_CellValueChanged);
			this.propertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(propertyGrid_PropertyValueChanged);

			// Setting Checked raises CheckedChanged, which only writes the same value back into
			// thematic.Visible.
			this.checkBoxVisible.Checked = this.thematic.Visible;
			this.SetDataSource(this.thematic.Conditions.ToArray()); // list view binds to an array

			// The attribute combo is filled only when a visual layer exists; otherwise it stays
			// empty and AttributeName is never changed by it.
			var attributes = new List<string>();
			if (this.thematic.VisualLayer != null)
			{
				var ds = IoC.Resolve<IDataSourceManager>();
				var fields = this.GetFields(ds);
				attributes.AddRange(fields);
				this.comboBoxAttribute.DataSource = attributes;
				this.comboBoxAttribute.SelectedIndex = -1; // force event when selecting the first in the combo, as we have a default value in the form field
				// The handler is attached only after SelectedIndex is set to -1, so that reset
				// does not blank thematic.AttributeName.
				this.comboBoxAttribute.SelectedIndexChanged += new EventHandler(this.comboBox_SelectedIndexChanged);
				this.SelectAttributeNameInCombo();
			}

			this.ActiveControl = this.dataGridView;
		}

		/// <summary>
		/// The LINQ queries are lazy; they run when the caller's AddRange enumerates them.
		/// </summary>
		private IEnumerable<string> GetFields(IDataSourceManager dataSourceManager)
		{
			var dataSourceQuery = dataSourceManager.GetQuery(this.thematic.VisualLayer.Layer, false);

			IEnumerable<string> columnNames;
			if (dataSourceQuery == null)
			{
				// With no query for the layer, the names come from the layer's attribute metadata
				// instead.
				columnNames = from info in this.thematic.VisualLayer.Layer.Metadata.AttributeInfos select info.Name;
			}
			else
			{
				var isDataSourceView = dataSourceQuery is DataSourceView;
				// Columns of a DataSourceView are listed by qualified name, other queries by plain
				// name.
				columnNames = from c in dataSourceQuery.Columns select isDataSourceView ? c.QualifiedName : c.Name;
			}

			columnNames = columnNames.Concat(new[] { FormThematicEditor.CalculatedExpression }); // this is for human consumption only, it means an Expression-calculated column for the TypeConditionExpressionThematic provider

			return columnNames;
		}

		private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// An index of -1 means nothing is selected, so AttributeName becomes an empty string
			// rather than null.
			this.thematic.AttributeName = this.comboBoxAttribute.SelectedIndex == -1 ? string.Empty : (string)this.comboBoxAttribute.SelectedItem;
		}

		/// <summary>
		/// After OK this is the edited copy; after Cancel it is the original object, which is null
		/// if the constructor got anything other than a ThematicSettingsUI.
		/// </summary>
		public object Value { get { return this.thematic; } }
		#endregion

		#region Main commands
		/// <summary>
		/// Edits are already in thematic, so only the dialog result is set; on a modal form this
		/// closes the dialog.
		/// </summary>
		private void OK()
		{
			this.DialogResult = DialogResult.OK;
		}

		private void Cancel()
		{
			this.DialogResult = DialogResult.Cancel;

			this.thematic = this.originalThematic;
		}
		#endregion
		#region Top Panel events
		private void ThematicActiveChanged()
		{
			this.thematic.Visible = this.checkBoxVisible.Checked;
		}
		#endregion
		#region Exception handling
		private static void dataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			// Stops the grid from throwing on a bad cell value; the error goes to the shared
			// handler instead.
			e.ThrowException = false;
			ExceptionHandler.HandleException(e.Exception);
		}
		#endregion
		#region Update binding source after changes
		private void propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			// HACK: for cell status update
			// It seems that PropertyGrid uses different binding semantics than DataGridView.

			if (this.dataGridView.CurrentRow == null)
			{
				return;
			}

			// Only the current row is refreshed, because the property grid always shows the
			// condition of the current row.
			var index = this.dataGridView.CurrentRow.Index;

			var changedPropertyName = e.ChangedItem.PropertyDescriptor.Name;

			foreach (DataGridViewColumn column in this.dataGridView.Columns)
			{
				// Matches case-insensitively; a property with no bound column, such as a style
				// setting, needs no cell refresh and the loop just ends.
				if (string.Compare(column.DataPropertyName, changedPropertyName, true) == 0)
				{
					this.dataGridView.UpdateCellValue(column.Index, index);
					return;
				}
			}
		}

		private void dataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// Keeps the property grid showing values typed into the grid.
			this.propertyGrid.Refresh();
		}

		private void dataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
			// Checkbox clicks otherwise stay uncommitted until the cell is left; committing at
			// once makes CellValueChanged fire and the property grid update right away.
			if (this.dataGridView.Columns[this.dataGridView.CurrentCell.ColumnIndex] is DataGridViewCheckBoxColumn)
			{
				this.dataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit); // get value after change, so update propertygrid
			}
		}

		private void dataGridView_SelectionChanged(object sender, EventArgs e)
		{
			this.SelectionChanged();
		}

		private void SelectionChanged()
		{
			this.AdjustUpDownButtons();

			var cell = this.dataGridView.CurrentCell;

			if (cell != null && cell.RowIndex >= 0)
			{
				// The row index can be used on the list because every data source is an array
				// built from thematic.Conditions in the same order.
				this.propertyGrid.SelectedObject = this.thematic.Conditions[cell.RowIndex];
			}
		}

		private void AdjustUpDownButtons()
		{
			if (this.dataGridView.CurrentCell != null)
			{
				var rowIndex = this.dataGridView.CurrentCell.RowIndex;
				// With 3 conditions, row 0 enables only Down, row 1 both, and row 2 only Up.
				this.buttonUp.Enabled = rowIndex > 0;
				this.buttonDown.Enabled = rowIndex < this.thematic.Conditions.Count - 1;
			}
			else
			{
				this.buttonUp.Enabled = false;
				this.buttonDown.Enabled = false;
			}
		}
		#endregion
		#region Bottom panel commands
		private void Add()
		{
			if (this.thematic == null)
			{
				return;
			}

			var condition = new ThematicConditionSettingsUI();
			// Taken before the add, so count is the new row's index: with 3 conditions the new one
			// lands at index 3 and that row is selected.
			var count = this.thematic.Conditions.Count;

			if (count > 0)
			{
				// Copies the last condition's operator, activity and drawing flags so new rows
				// continue its style; Value is not copied.
				var lastCondition = this.thematic.Conditions[count - 1];
				condition.Op = lastCondition.Op;
				condition.Active = lastCondition.Active;
				condition.LineVisible = lastCondition.LineVisible;
				condition.FillVisible = lastCondition.FillVisible;
				condition.FillStyle = lastCondition.FillStyle;
				condition.SolidBrush.Opacity = lastCondition.SolidBrush.Opacity;
				condition.SymbolVisible = lastCondition.SymbolVisible;
			}
			else // probable defaults
			{
				condition.FillVisible = true;

				if (this.thematic.VisualLayer != null)
				{
					var geomType = this.thematic.VisualLayer.Layer.Metadata.EntityType;
					// Points are drawn by symbol, so show it by default for them.
					if (geomType.IsPuntual())
					{
						condition.SymbolVisible = true;
					}
				}
			}

			this.thematic.Conditions.Add(condition);

			this.SetDataSource(this.thematic.Conditions.ToArray(), count, 0);
		}

		private void Delete()
		{
			var cell = this.dataGridView.CurrentCell;

			if (cell == null || cell.RowIndex < 0)
			{
				return;
			}

			// Nothing is removed unless the user answers yes.
			if (Util.YesNoMsg(FormThematicEditor.MSG_ConfirmConditionDeletion))
			{
				this.dataGridView.ClearSelection();
				// The current cell is still current after ClearSelection, so the row to remove is
				// read from the saved cell.
				this.thematic.Conditions.RemoveAt(cell.RowIndex);
				this.SetDataSource(this.thematic.Conditions.ToArray());
			}
		}

		private void DeleteAll()
		{
			// After clearing, the grid has no rows, so SetDataSource sets no current cell and both
			// move buttons end up disabled.
			if (Util.YesNoMsg(FormThematicEditor.MSG_ConfirmAllConditionDeletion))
			{
				this.dataGridView.ClearSelection();
				this.thematic.Conditions.Clear();
				this.SetDataSource(this.thematic.Conditions.ToArray());
			}
		}

		private void Up()
		{
			var cell = this.dataGridView.CurrentCell;

			if (cell == null)
			{
				return;
			}

			var colIndex = cell.ColumnIndex;
			var rowIndex = cell.RowIndex;

			if (rowIndex == 0)
			{
				return;
			}

			// Swaps with the row above: for the current cell at row 2, column 1, the condition
			// moves to index 1 and the cursor follows it to row 1, column 1.
			var removed = this.thematic.Conditions[rowIndex];
			this.thematic.Conditions.RemoveAt(rowIndex);
			this.thematic.Conditions.Insert(rowIndex - 1, removed);

			this.SetDataSource(this.thematic.Conditions.ToArray(), rowIndex - 1, colIndex);
		}

		private void Down()
		{
			var cell = this.dataGridView.CurrentCell;

			if (cell == null)
			{
				return;
			}

			var colIndex = cell.ColumnIndex;
			var rowIndex = cell.RowIndex;

			// The last row cannot move down; this also covers an empty list.
			if (rowIndex >= this.thematic.Conditions.Count - 1)
			{
				return;
			}

			var removed = this.thematic.Conditions[rowIndex];
			this.thematic.Conditions.RemoveAt(rowIndex);
			this.thematic.Conditions.Insert(rowIndex + 1, removed);

			this.SetDataSource(this.thematic.Conditions.ToArray(), rowIndex + 1, colIndex);
		}
		#endregion
		#region Load - Save
		private void LoadThematic()
		{
			var fileName = Util.GetOpenFile(FormThematicEditor.MSG_LoadThematic, FormThematicEditor.ThematicExtension);

			if (string.IsNullOrEmpty(fileName))
			{
				return;
			}

			// Only the visible flag, attribute name and conditions are replaced; the current
			// VisualLayer is kept and handed to every loaded condition.
			var thematicSettings = new XmlSerialization().DeserializeFromFile<ThematicSettings>(fileName);
			this.thematic.Visible = thematicSettings.Visible;
			this.thematic.AttributeName = thematicSettings.AttributeName;
			this.thematic.Conditions = thematicSettings.Conditions.Select(conditionSetting => new ThematicConditionSettingsUI(conditionSetting, this.thematic.VisualLayer)).ToList();

			this.checkBoxVisible.Checked = this.thematic.Visible;
			// If no combo item matches the loaded name, the combo keeps its previous selection.
			this.SelectAttributeNameInCombo();

			this.SetDataSource(this.thematic.Conditions.ToArray());
		}

		private void SelectAttributeNameInCombo()
		{
			// select the proper value in the combo if the name is in the list
			for (int i = 0; i < this.comboBoxAttribute.Items.Count; i++)
			{
				var attributeName = this.comboBoxAttribute.Items[i] as string;
				// Case-insensitive, so a stored name differing only in case still selects the
				// combo item.
				if (string.Compare(this.thematic.AttributeName, attributeName, true) == 0)
				{
					this.comboBoxAttribute.SelectedIndex = i;
					return;
				}
			}
		}

		private void SaveThematic()
		{
			var fileName = Util.GetSaveFile(FormThematicEditor.MSG_SaveThematic, FormThematicEditor.ThematicExtension);

			if (string.IsNullOrEmpty(fileName))
			{
				return;
			}

			// Saves only the visible flag, attribute name and each condition's underlying
			// Condition; the visual layer is not written.
			var thematicSettings = new ThematicSettings { Visible = this.thematic.Visible, AttributeName = this.thematic.AttributeName };
			var conditions = this.thematic.Conditions.Select(c => c.Condition);
			thematicSettings.Conditions.AddRange(conditions);

			new XmlSerialization().SerializeToFile(thematicSettings, fileName);
		}
		#endregion
		#region Utility methods
		private void SetDataSource(object dataSource)
		{
			// Rebinding without a position selects the first cell when any rows exist.
			this.SetDataSource(dataSource, 0, 0);
		}

		private void SetDataSource(object dataSource, int rowIndex, int colIndex)
		{
			if (dataSource == null)
			{
				// The handler is detached here and not attached again, so a null source leaves
				// selection changes unhandled.
				this.dataGridView.SelectionChanged -= new EventHandler(this.dataGridView_SelectionChanged);
				this.dataGridView.DataSource = null;
			}
			else
			{
				// Removing before adding keeps exactly one subscription however often this runs,
				// and stops the rebind and the CurrentCell change from raising SelectionChanged on
				// a half-updated grid.
				this.dataGridView.SelectionChanged -= new EventHandler(this.dataGridView_SelectionChanged);
				this.dataGridView.DataSource = dataSource;

				// An out-of-range row, such as 0 on an empty grid, is skipped rather than
				// throwing.
				if (rowIndex < this.dataGridView.Rows.Count)
				{
					this.dataGridView.CurrentCell = this.dataGridView.Rows[rowIndex].Cells[colIndex];
				}

				this.dataGridView.SelectionChanged += new EventHandler(this.dataGridView_SelectionChanged);

				// Called directly because the event was detached during the rebind; it syncs the
				// move buttons and the property grid with the new current cell.
				this.SelectionChanged();
			}
		}
		#endregion
	}
}
