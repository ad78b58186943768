/*
 * Edits how a data-source table links to a parent vector layer, as a list of pairs that each map a
 * table column (Name) to a parent-layer attribute (LayerAttributeName). SetTable must run first:
 * it stores the document and table and takes the table's ParentLayer.Columns list itself, so every
 * add, delete or edit here changes the table's model in place. The grid shows an array copy of
 * that list: calls that add or remove pairs rebind through SetDataSource with a fresh ToArray,
 * while edits to one pair only call Refresh. Candidate names for both sides come from the table's
 * data-source provider (GetColumns), and CheckLayerName checks the parent layer name against the
 * document's vector layers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor
{
	public partial class ControlDataSourceRelatedLayer : UserControl
	{

		#region MSG
		/// <summary>
		/// These fields are static but not readonly, so they can be reassigned at runtime, which
		/// the static constructor's call to Helpers.TranslateMessages happens before any instance
		/// exists.
		/// </summary>
		private static string MSG_LayerSelection = "Selección de capa";
		private static string MSG_SelectALayer = "Seleccione una capa";
		private static string MSG_LayerDoesNotExist = "No existe la capa";
		private static string MSG_ColumnSelection = "Selección de columna";
		private static string MSG_SelectAColumn = "Seleccione una columna";
		private static string MSG_ConfirmColumnDeletion = "Confirme que desea borrar la columna";
		private static string MSG_NoColumnName = "No hay nombre de columna";
		private static string MSG_NoAttribute = "No hay atributo";
		private static string MSG_AllColumnsInUse = "Todas las columnas de la tablas están en uso";
		private static string MSG_ConfirmAllAttributesDeletion = "Confirme que desea borrar todas las columnas";
		private static string MSG_AttributeOn = "Atributo en";
		#endregion

		#region Propiedades
		public Document Document { get; private set;}
		/// <summary>
		/// Set by CheckLayerName to the vector layer found for the parent layer name, or to null
		/// when the name is empty or not found.
		/// </summary>
		DocumentModel.VectorLayer Layer;

		public DataSourceTable Table { get; private set;}
		/// <summary>
		/// This is the same list object as Table.ParentLayer.Columns, and grid row N is item N of
		/// it, because the grid is always bound to a ToArray copy of it.
		/// </summary>
		List<DataSourceRelatedLayerColumn> relatedLayerColumns;
		#endregion

		#region Constructor
		static ControlDataSourceRelatedLayer()
		{
			Helpers.TranslateMessages<ControlDataSourceRelatedLayer>();
		}

		public ControlDataSourceRelatedLayer()
		{
			this.InitializeComponent();

			Helpers.Translate(this.dataGridView);

			// Only the four designer columns appear; the two text columns bind through their
			// DataPropertyName values Name and LayerAttributeName.
			this.dataGridView.AutoGenerateColumns = false;
			this.dataGridView.DataError += dataGridViewDataError;
			this.dataGridView.CellErrorTextNeeded += dataGridViewCellErrorTextNeeded;
			this.dataGridView.CellContentClick += this.dataGridView_CellContentClick;

			buttonChangeRelatedLayer.Click += (a, c) => { this.ChangeRelatedLayer(); };

			buttonAddColumn.Click += (a, c) => { this.AddColumn(); };
			buttonDeleteColumn.Click += (a, c) => { this.Delete(); };
			buttonDeleteAllColumns.Click += (a, c) => { this.DeleteAllColumns(); };

			textBoxRelatedLayerName.TextChanged += (a, c) => { this.CheckLayerName(); };

		}
		#endregion

		#region SetTable
		public void SetTable(Document document, DataSourceTable table)
		{
			this.Document = document;
			this.Table = table;

			if (table.ParentLayer == null)
			{
				table.ParentLayer = new DataSourceRelatedLayer();
			}

			this.relatedLayerColumns = table.ParentLayer.Columns;

			// Unbinding first means grid events cannot read the newly assigned list using row
			// indices from the array bound earlier.
			this.SetDataSource(null);

			ColumnName.HeaderText = MSG_AttributeOn + " " + table.LayerName ;

			this.textBoxLayerName.Text = table.LayerName;
			this.textBoxRelatedLayerName.Text = table.ParentLayer.LayerName;

			// When the text box was already empty, setting it to empty raises no TextChanged, so
			// the check is called here to show the error and disable the add button.
			if(string.IsNullOrEmpty(table.ParentLayer.LayerName))
			{
				this.CheckLayerName();
			}
			this.ActiveControl = this.dataGridView;

			this.SetDataSource(this.relatedLayerColumns.ToArray());
		}
		#endregion

		#region DataOK
		/// <summary>
		/// Only checks that a parent layer name is present and that at least one pair exists; it
		/// does not check that the layer exists or that each pair is filled in.
		/// </summary>
		public bool CheckDataIsOK()
		{
			return this.textBoxRelatedLayerName.Text != string.Empty && this.relatedLayerColumns.Count > 0;
		}
		#endregion

		#region DataGridView
		/// <summary>
		/// Grid data errors do not throw; they are passed to ExceptionHandler.
		/// </summary>
		private static void dataGridViewDataError(object sender, System.Windows.Forms.DataGridViewDataErrorEventArgs e)
		{
			e.ThrowException = false;
			ExceptionHandler.HandleException(e.Exception);
		}

		/// <summary>
		/// Column 0 is the table column name and column 2 the parent-layer attribute; an empty
		/// value gives that cell an error icon. Row -1 is the header row.
		/// </summary>
		private void dataGridViewCellErrorTextNeeded(object sender, System.Windows.Forms.DataGridViewCellErrorTextNeededEventArgs e)
		{
			if (e.RowIndex == -1) return;

			DataSourceRelatedLayerColumn column = this.relatedLayerColumns[e.RowIndex];
			if (e.ColumnIndex == 0)
			{
				e.ErrorText = string.IsNullOrEmpty(column.Name) ? MSG_NoColumnName : string.Empty;
			}
			else if (e.ColumnIndex == 2)
			{
				e.ErrorText = string.IsNullOrEmpty(column.LayerAttributeName) ? MSG_NoAttribute : string.Empty;
			}
		}


		/// <summary>
		/// Columns 1 and 3 are the button columns beside the name and the attribute.
		/// </summary>
		private void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex == -1) return;

			DataSourceRelatedLayerColumn column = this.relatedLayerColumns[e.RowIndex];

			if (e.ColumnIndex == 1)
			{
				this.AddPrimaryColumn(column);
			}
			else if (e.ColumnIndex == 3)
			{
				this.AddSecondaryColumn(column);
			}
		}
		#endregion

		#region AddPrimaryColumn
		/// <summary>
		/// Offers table columns not yet used by any pair, including this pair's own current name.
		/// If the parent layer has a column with the same name, the attribute is filled in too.
		/// Example: choosing "ID" when the parent layer also has "ID" sets both sides to "ID";
		/// otherwise the old attribute is kept.
		/// </summary>
		private void AddPrimaryColumn(DataSourceRelatedLayerColumn column)
		{

			List<string> used = new List<string>();
			foreach(DataSourceRelatedLayerColumn value in this.relatedLayerColumns)
			{
				used.Add(value.Name);
			}

			string columnName = this.GetColumn(this.Table.LayerName,used);
			if(string.IsNullOrEmpty(columnName))
			{
				return;
			}

			column.Name = columnName;
			if (this.ExistColumn(this.Table.ParentLayer.LayerName, columnName))
			{
				column.LayerAttributeName = columnName;
			}
			this.dataGridView.Refresh();
		}

		/// <summary>
		/// Does nothing until a parent layer is chosen; otherwise it offers parent-layer columns
		/// not already used as an attribute.
		/// </summary>
		private void AddSecondaryColumn(DataSourceRelatedLayerColumn column)
		{
			if (string.IsNullOrEmpty(this.Table.ParentLayer.LayerName))
			{
				return;
			}

			List<string> used = new List<string>();
			foreach(DataSourceRelatedLayerColumn value in this.relatedLayerColumns)
			{
				used.Add(value.LayerAttributeName);
			}

			string columnName = this.GetColumn(this.Table.ParentLayer.LayerName,used);
			if(string.IsNullOrEmpty(columnName))
			{
				return;
			}
			column.LayerAttributeName = columnName;
			this.dataGridView.Refresh();

		}
		#endregion

		#region Delete column
		void Delete()
		{
			if (this.dataGridView.CurrentCell != null)
			{
				this.DeleteColumn(this.dataGridView.CurrentCell.RowIndex);
			}
		}
		#endregion

		#region SetDataSource
		private void SetDataSource(object dataSource)
		{
			this.SetDataSource(dataSource, 0, 0);
		}

		/// <summary>
		/// After binding, the cell at rowIndex and colIndex becomes current when that row exists;
		/// with an empty list nothing is selected.
		/// </summary>
		private void SetDataSource(object dataSource, int rowIndex, int colIndex)
		{
			if (null == dataSource)
			{
				this.dataGridView.DataSource = null;
				return;
			}

			this.dataGridView.DataSource = dataSource;

			if (rowIndex < this.dataGridView.Rows.Count)
				this.dataGridView.CurrentCell = this.dataGridView.Rows[rowIndex].Cells[colIndex];
		}
		#endregion

		#region Comprueba si ha ido bien el nombre tabla
		void CheckLayerName()
		{
			// The header is read from the model, not from the text box, so ChangeRelatedLayer sets
			// the model's name before the text.
			ColumnLayerAttributeName.HeaderText = MSG_AttributeOn + " " + this.Table.ParentLayer.LayerName;

			if (textBoxRelatedLayerName.Text == string.Empty)
			{
				errorProvider.SetError(textBoxRelatedLayerName, MSG_SelectALayer);
				this.buttonAddColumn.Enabled = false;
				this.Layer = null;
				return;
			}
			// A name that is not found shows a "does not exist" error and disables adding.
			this.Layer = this.Document.SearchVectorLayer(textBoxRelatedLayerName.Text);
			if (null != this.Layer)
			{
				errorProvider.SetError(textBoxRelatedLayerName, string.Empty);
				this.buttonAddColumn.Enabled = true;
				return;
			}

			string msg = MSG_LayerDoesNotExist + " " + textBoxRelatedLayerName.Text;
			errorProvider.SetError(textBoxRelatedLayerName, msg);
			this.buttonAddColumn.Enabled = false;
		}
		#endregion 

		#region Add Column
		/// <summary>
		/// Each chosen column becomes a new pair, and its attribute is set to the same name only
		/// when the parent layer has that column. Example: choosing "A" and "B" where the parent
		/// has only "B" adds (A, "") and (B, B). The grid is rebound after each pair.
		/// </summary>
		void AddColumn()
		{
			string[] selectedColumns = SelectColumnNames();
			if (selectedColumns == null || selectedColumns.Length == 0)
			{
				return;
			}
			
			foreach(string selectedColumn in selectedColumns)
			{
				string attribute = string.Empty;
				if(this.ExistColumn(Table.ParentLayer.LayerName, selectedColumn))
				{
					attribute = selectedColumn;
				}
				this.relatedLayerColumns.Add(new DataSourceRelatedLayerColumn() {Name = selectedColumn, LayerAttributeName = attribute});
				this.SetDataSource(this.relatedLayerColumns.ToArray());
			}
		}
		#endregion

		#region SelectColumnName
		string[] SelectColumnNames()
		{
			// Names already in use are compared ignoring case under the current culture, so "Id"
			// in use hides "ID". Names in the list must be unique under this comparison, because
			// SortedList.Add throws on a duplicate key.
			SortedList<string, DataSourceRelatedLayerColumn> existingValues = new SortedList<string, DataSourceRelatedLayerColumn>(StringComparer.CurrentCultureIgnoreCase);
			foreach (DataSourceRelatedLayerColumn column in relatedLayerColumns)
			{
				existingValues.Add(column.Name, column);
			}


			List<string> availableValues = new List<string>();
			string table = Table.LayerName;
			foreach (ColumnInfo column in Table.DataSource.Provider.GetColumns(table))
			{
				if (!existingValues.ContainsKey(column.Name)) availableValues.Add(column.Name);
			}
			// Returns null after an information message when every column is taken, and also
			// returns null when the dialog is cancelled.
			if (availableValues.Count == 0)
			{
				Util.InfoMsg(MSG_AllColumnsInUse);
				return null;
			}
			availableValues.Sort();

			using (FormSelectCheckedString dialog = new FormSelectCheckedString())
			{
				dialog.Text = MSG_ColumnSelection;
				dialog.Label = MSG_SelectAColumn;
				dialog.DataSource = availableValues;

				DialogResult dr = dialog.ShowDialog();
				Application.DoEvents();
				if (dr != DialogResult.OK)
				{
					return null;
				}
				List<string> colls = new List<string>();
				foreach (string o in dialog.CheckedItems)
				{
					colls.Add(o);
				}
				return colls.ToArray();
			}
		}
		#endregion

		#region Delete column
		/// <summary>
		/// index is the grid row, which is the same as the list index; the pair is removed only
		/// after the user confirms.
		/// </summary>
		void DeleteColumn(int index)
		{
			DataSourceRelatedLayerColumn column = this.relatedLayerColumns[index];


			if (Util.YesNoMsg(MSG_ConfirmColumnDeletion + " " + column.Name))
			{
				this.relatedLayerColumns.Remove(column);
				this.SetDataSource(this.relatedLayerColumns.ToArray());
			}
		}

		void DeleteAllColumns()
		{
			if (Util.YesNoMsg(MSG_ConfirmAllAttributesDeletion))
			{
				this.relatedLayerColumns.Clear();
				this.SetDataSource(this.relatedLayerColumns.ToArray());
			}
		}
		#endregion

		#region ChangeRelatedLayer
		private void ChangeRelatedLayer()
		{
			string selected = SelectLayerFromList(GetAllLayers());
			if (string.IsNullOrEmpty(selected))
			{
				return;
			}

			// The grid is unbound while attributes are cleared, and rebound once the new name is
			// in place.
			this.SetDataSource(null);
			foreach(DataSourceRelatedLayerColumn column in this.relatedLayerColumns)
			{
				// Keeps only attributes that also exist in the new layer. Example: moving to a
				// layer that lacks "CODE" empties every pair's "CODE" attribute.
				if (!this.ExistColumn(selected, column.LayerAttributeName))
				{
					column.LayerAttributeName = string.Empty;
				}
			}
			// The model is set before the text box, because the TextChanged handler builds the
			// header from the model.
			Table.ParentLayer.LayerName = selected;
			textBoxRelatedLayerName.Text = selected;
			this.CheckLayerName();
			this.SetDataSource(this.relatedLayerColumns.ToArray());
		}
		#endregion

		#region GetAllLayers y GetColumns con sus respectivos Select
		/// <summary>
		/// Offers only layers whose LinkedLayer is null, sorted by name.
		/// </summary>
		private List<string> GetAllLayers()
		{
			List<string> list = this.Document.VectorLayers
				.Where(layer => layer.LinkedLayer == null)
				.Select(layer => layer.LayerName)
				.ToList();
			list.Sort();
			return list;
		}


		/// <summary>
		/// Removes used names by exact, case-sensitive match, unlike SelectColumnNames. Returns
		/// null when the dialog is cancelled.
		/// </summary>
		private string GetColumn(string table, IEnumerable<string> actualColumns)
		{
			ColumnInfo[] columns = this.Table.DataSource.Provider.GetColumns(table);
			List<string> names = new List<string>();
			foreach (ColumnInfo column in columns)
			{
				names.Add(column.Name);
			}
			names.Sort();
			foreach (string actual in actualColumns)
			{
				names.Remove(actual);
			}

			return (string)SelectColumnFromList(names);
		}

		/// <summary>
		/// Looks up the columns of the named table or layer through this table's provider and tests
		/// for an exact, case-sensitive match.
		/// </summary>
		private bool ExistColumn(string name, string column)
		{
			ColumnInfo[] columns = this.Table.DataSource.Provider.GetColumns(name);
			List<string> names = new List<string>();
			foreach (ColumnInfo column2 in columns)
			{
				names.Add(column2.Name);
			}
			names.Sort();
			return names.Contains(column);
		}

		/// <summary>
		/// Returns the chosen item, or null when the dialog is not closed with OK.
		/// </summary>
		private static string SelectLayerFromList(IList list)
		{
			using (FormSelectString dialog = new FormSelectString())
			{
				dialog.Text = MSG_LayerSelection;
				dialog.Label = MSG_SelectALayer;
				dialog.SetList(list);
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					return (string)dialog.SelectedItem;
				}
				return null;
			}
		}

		private static object SelectColumnFromList(IList list)
		{
			using (FormSelectString dialog = new FormSelectString())
			{
				dialog.Text = MSG_ColumnSelection;
				dialog.Label = MSG_SelectAColumn;
				dialog.SetList(list);
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					return dialog.SelectedItem;
				}
				return null;
			}
		}
		#endregion


	}
}
