/*
 * Shows the rows of a data source query in an editable grid and writes cell edits back to the
 * entities of a vector layer, the rows of a table layer, or an external data source table. A
 * Configure method picks the target and calls SetDataSourceQuery, which rebuilds the grid columns
 * and a private DataTable. SetData, CreateEntities, UpdateEntities and DeleteEntities then fill
 * and sync that table, whose hidden @dsr, @Entity and @ID columns tie each grid row to its source
 * row, entity and entity ID. Edits reach the target from CellEndEdit or from the context-menu bulk
 * actions. Calls from other threads are passed to the UI thread, and ignoreCurrentCellChanges
 * mutes LineSelected while code loads or selects rows.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.Viewer
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Diagnostics;
	using System.Linq;

	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Edit;
	using ZenlaVo.Common.Types.Geometry;
	using ZenlaVo.Common.Types.Interfaces;
	using ZenlaVo.Common.Types.Providers;

	using ZenlaVo.Common.DinaMap.Data;
	using ZenlaVo.Common.DinaMap.DocumentModel;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.DinaMap.ViewOperations;

	/// <summary>
	/// Hosts one DataGridView bound to a private DataTable. Each grid column's Tag holds a
	/// ColumnInfo that marks it as a row-number, geometry-icon or bound column, and most handlers
	/// return early unless the Tag is a Bounded ColumnInfo.
	/// </summary>
	public class ControlDataViewer : UserControl
	{
		#region Attributes and enumerations

		#region private

		// Translatable messages
		private static string MSG_ColumnDuplicated = "Nombre de columna duplicada";
		private static string MSG_UpdatingGeometry = "Actualizando geometría";
		private static string MSG_ReportGeometryInLine = "Informa si la línea posee geometría";
		private static string MSG_RowNumber = "Número de fila";
		private static string MSG_PressCtrlClickToOpenUrl = "Pulse Control-Click para abrir la URL";
		private static string MSG_NoSelectedCell = "No hay ninguna celda seleccionada";
		private static string MSG_SelectColumn = "Seleccionar todas las celdas de la columna";
		private static string MSG_AssignValueToCells = "Asignar valor a las celdas seleccionadas";
		private static string MSG_AssignValueToColumn = "Asignar valor a columnas completas";
		private static string MSG_AssignNullToCells = "Asignar NULL a las celdas seleccionadas";
		private static string MSG_LastAssignToCells = "Repetir asignar valor a las celdas";
		private static string MSG_LastAssignToColumn = "Repetir asignar valor a columnas completas";
		private static string MSG_ModifyAttribute = "Modificar atributo";

		/// <summary>
		/// Hidden bookkeeping column names. GenerateColumns adds these to the DataTable after the
		/// query columns but creates no grid columns for them, and AutoGenerateColumns is off, so
		/// they are never displayed.
		/// </summary>
		private const string EntityColumn = "@Entity";
		private const string IdColumn = "@ID";
		private const string DsrColumn = "@dsr";
		/// <summary>
		/// 12x12 icons built once in the static constructor: white with a gray border for a row
		/// without geometry, green-yellow with a firebrick border for a row whose entity has a
		/// non-empty shape.
		/// </summary>
		private static readonly Bitmap bmpGeom;
		private static readonly Bitmap bmpNoGeom;
		private static readonly Color readOnlyBackColor = Color.LightGray;

		/// <summary>
		/// For each query, the grid column indices last used by a bulk assign. The repeat menu
		/// actions read them back, and SetDataSourceQuery enables those actions only when a
		/// non-empty entry exists for the new query.
		/// </summary>
		private readonly Dictionary<IDataSourceQuery, ICollection<int>> lastColumnSelection = new Dictionary<IDataSourceQuery, ICollection<int>>();
		private IDataSourceQuery dataSourceQuery;
		/// <summary>
		/// Set only for layer or table targets. When it is non-null, edits go to entity attributes;
		/// when it is null, they go to the external DataSourceTable.
		/// </summary>
		private LayerMetadata metadata;
		private VectorLayer layer;
		private TableLayer table;
		/// <summary>
		/// Rebuilt by GenerateColumns on every query change and null while no query is set. Its
		/// first columns follow the query columns in order, so ColumnInfo.BoundColumnIndex indexes
		/// it directly.
		/// </summary>
		private DataTable dataTable;
		private readonly Font urlFont;
		private readonly DataGridViewCellStyle rowNumberCellsStyle;
		private readonly DataGridViewCellStyle geomIconCellsStyle;
		private readonly ToolStripItem funSelectColumn;
		private readonly ToolStripItem funAssignValueToCells;
		private readonly ToolStripItem funAssignNullToCells;
		private readonly ToolStripItem funAssignValueToColumn;
		private readonly ToolStripItem funLastAssignToCells;
		private readonly ToolStripItem funLastAssignToColumn;
		private readonly ContextMenuStrip menu;
		/// <summary>
		/// While true, CurrentCellChanged does nothing. Every user saves the old value and restores
		/// it in a finally block, so a nested use keeps the outer value.
		/// </summary>
		private bool ignoreCurrentCellChanges;
		private IContainer components;

		#endregion

		#region protected

		protected DataGridView dataGridView;

		#endregion

		#endregion

		#region Delegates declarations

		/// <summary>
		/// Each event starts with an empty handler, so it can be raised without a null check.
		/// </summary>
		public event EventHandler DataSourceQueryChanged = (a, e) => { };
		public event EventHandler LoadingData = (a, e) => { };
		public event EventHandler LoadedData = (a, e) => { };
		public event EventHandler UpdatedData = (a, e) => { };
		/// <summary>
		/// Carries the index of the newly current grid row, or -1 when there is none.
		/// OnLineSelected raises it only when the index differs from the last one reported.
		/// </summary>
		public event Action<int> LineSelected = (a) => { };

		#endregion

		#region Construction and initializing methods

		/// <summary>
		/// Calls Helpers.TranslateMessages for this type, then draws the two geometry icons.
		/// </summary>
		static ControlDataViewer()
		{
			ZenlaVo.Common.Types.Helpers.TranslateMessages<ControlDataViewer>();

			bmpNoGeom = new Bitmap(12, 12);
			using (Graphics g = Graphics.FromImage(bmpNoGeom))
			{
				// Width-1 and Height-1 are needed because DrawRectangle covers one pixel beyond
				// its width and height, so the border ends on the last pixel of the 12-pixel
				// bitmap.
				var rectangle = new Rectangle(0, 0, bmpNoGeom.Width - 1, bmpNoGeom.Height - 1);
				g.FillRectangle(Brushes.White, rectangle);
				g.DrawRectangle(Pens.Gray, rectangle);
			}

			bmpGeom = new Bitmap(12, 12);
			using (Graphics g = Graphics.FromImage(bmpGeom))
			{
				var rectangle = new Rectangle(0, 0, bmpGeom.Width - 1, bmpGeom.Height - 1);
				g.FillRectangle(Brushes.GreenYellow, rectangle);
				g.DrawRectangle(Pens.Firebrick, rectangle);
			}
		}

		/// <summary>
		/// InitializeComponent must run first, because the URL font and every handler hookup need
		/// dataGridView to exist. The menu items are kept in fields so that SetDataSourceQuery and
		/// the assign actions can enable or disable them later.
		/// </summary>
		public ControlDataViewer()
		{
			InitializeComponent();

			// An underlined copy of the grid's default font. CellFormatting applies it to string
			// cells that StringIsUrl accepts.
			urlFont = new Font(dataGridView.DefaultCellStyle.Font, FontStyle.Underline);

			rowNumberCellsStyle = new DataGridViewCellStyle
			{
				BackColor = Color.Moccasin,
				Alignment = DataGridViewContentAlignment.MiddleRight
			};

			geomIconCellsStyle = new DataGridViewCellStyle
			{
				BackColor = Color.Moccasin,
				Alignment = DataGridViewContentAlignment.MiddleCenter
			};

			dataGridView.DataError += DataError;
			dataGridView.ColumnWidthChanged += ColumnWidthChanged;
			dataGridView.CellValidating += CellValidating;
			dataGridView.CellBeginEdit += CellBeginEdit;
			dataGridView.CellEndEdit += CellEndEdit;
			dataGridView.CellFormatting += CellFormatting;
			dataGridView.CellParsing += CellParsing;
			dataGridView.CurrentCellChanged += CurrentCellChanged;
			dataGridView.CellContentClick += CellContentClick;
			dataGridView.CellContextMenuStripNeeded += CellContextMenuStripNeeded;

			// One shared context menu that CellContextMenuStripNeeded hands out for bound cells.
			// Its actions work on the grid's selected cells.
			menu = new ContextMenuStrip();
			funSelectColumn = menu.Items.Add(MSG_SelectColumn, null, SelectColumn);
			funAssignValueToCells = menu.Items.Add(MSG_AssignValueToCells, null, AssignValueToCells);
			funAssignValueToColumn = menu.Items.Add(MSG_AssignValueToColumn, null, AssignValueToColumn);
			funAssignNullToCells = menu.Items.Add(MSG_AssignNullToCells, null, AssignNullToCells);
			// Passing "-" makes the item collection add a separator, which divides the one-off
			// actions from the repeat actions.
			menu.Items.Add("-");
			funLastAssignToCells = menu.Items.Add(MSG_LastAssignToCells, null, LastAssignToCells);
			funLastAssignToColumn = menu.Items.Add(MSG_LastAssignToColumn, null, LastAssignToColumn);
		}

		#endregion

		#region Public properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Document Document { private get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IFramework Framework { private get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool MultiSelect
		{
			get { return dataGridView.MultiSelect; }
			set { dataGridView.MultiSelect = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowGeometryIcon { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowRowNumber { get; set; }

		/// <summary>
		/// Each Configure method sets the target fields and then calls SetDataSourceQuery. Passing
		/// the same query object again updates layer, table and metadata but rebuilds no columns,
		/// because SetDataSourceQuery returns early in that case.
		/// </summary>
		public void ConfigureLayer(IDataSourceQuery dataSourceQuery, VectorLayer vectorLayer)
		{
			layer = vectorLayer;
			table = null;
			metadata = layer == null ? null : layer.Metadata;
			SetDataSourceQuery(dataSourceQuery);
		}

		public void ConfigureTable(IDataSourceQuery dataSourceQuery, TableLayer tableLayer)
		{
			layer = null;
			table = tableLayer;
			metadata = tableLayer == null ? null : tableLayer.Metadata;
			SetDataSourceQuery(dataSourceQuery);
		}

		/// <summary>
		/// With no metadata, edits are written through the query as a DataSourceTable. Other query
		/// types can be displayed but do not store edits.
		/// </summary>
		public void ConfigureExternalTable(IDataSourceQuery dataSourceQuery)
		{
			layer = null;
			table = null;
			metadata = null;
			SetDataSourceQuery(dataSourceQuery);
		}

		public int Count
		{
			get { return dataGridView.Rows.Count; }
		}

		/// <summary>
		/// Counts distinct rows that have any selected cell, not selected cells. For example, two
		/// cells selected on one row give 1.
		/// </summary>
		public int SelectionCount
		{
			get { return Selection.Count; }
		}

		/// <summary>
		/// Computed on every call from the current cell selection, so the indices reflect the grid
		/// order at that moment.
		/// </summary>
		public IList<int> Selection
		{
			get { return GetRowsWithSelectedCells(); }
		}

		#endregion

		#region Protected methods

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Replaces every row with the given list. Called from another thread, it posts itself and
		/// returns before any row is loaded. The grid is unbound while rows are added.
		/// AcceptChanges leaves every row Unchanged, and the selection and current cell are cleared
		/// with LoadedData fired even when a row fails. A failure is logged, and rows added before
		/// it stay. A query must be set first so that dataTable exists.
		/// </summary>
		public void SetData(ICollection<DataSourceRow> list)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<ICollection<DataSourceRow>>(SetData), list);
				return;
			}

			bool saveIgnoreCurrentCellChanges = ignoreCurrentCellChanges;
			ignoreCurrentCellChanges = true;

			try
			{
				LoadingData(this, EventArgs.Empty);

				dataGridView.DataSource = null;
				dataTable.Rows.Clear();

				foreach (var dataSourceRow in list)
				{
					// Each row is linked to the entity the DataSourceRow itself carries, which may
					// be null for external tables; the @ID column is then left empty.
					CreateDataRowFrom(dataSourceRow, dataSourceRow.Entity);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.LogException(ex);
			}
			finally
			{
				dataTable.AcceptChanges();

				dataGridView.DataSource = dataTable;
				dataGridView.ClearSelection();
				dataGridView.CurrentCell = null;

				ignoreCurrentCellChanges = saveIgnoreCurrentCellChanges;

				LoadedData(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Empties the table but keeps its columns and binding. It does nothing when no query has
		/// been set.
		/// </summary>
		public void ClearData()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action(ClearData));
				return;
			}
			if (dataTable != null)
			{
				dataTable.Rows.Clear();
				dataTable.AcceptChanges();
			}
		}

		/// <summary>
		/// Acts only for layer targets. It makes the layer the document's selected vector layer,
		/// adds the current row's entity to the layer selection, and lets CenterSelection move the
		/// view of the selected visualization.
		/// </summary>
		public void Go()
		{
			if (layer == null)
				return;

			var entity = GetCurrentEntity();
			if (entity == null)
				return;

			Document.SelectedVectorLayer = layer;
			layer.Selection.Add(entity, true);	// El zoom se hará desde CenterSelection !!!

			CenterSelection.Execute(Document.SelectedVisualization, Framework.GeoTrfFactory);
		}

		/// <summary>
		/// Moves to cell 0 of the first row, which is the row-number or icon column when those are
		/// shown. The resulting CurrentCellChanged then selects the whole row and raises
		/// LineSelected.
		/// </summary>
		public void First()
		{
			if (Count == 0)
				return;

			dataGridView.CurrentCell = dataGridView.Rows[0].Cells[0];
		}

		/// <summary>
		/// Keeps the current column and does nothing on the first row or when there is no current
		/// cell.
		/// </summary>
		public void Prev()
		{
			if (Count == 0)
				return;

			var curCell = dataGridView.CurrentCell;
			if (curCell == null)
				return;

			int colIndex = curCell.ColumnIndex;
			int rowIndex = curCell.RowIndex;

			if (rowIndex > 0)
				dataGridView.CurrentCell = dataGridView.Rows[rowIndex - 1].Cells[colIndex];
		}

		public void Next()
		{
			if (Count == 0)
				return;

			var curCell = dataGridView.CurrentCell;
			if (curCell == null)
				return;

			int colIndex = curCell.ColumnIndex;
			int rowIndex = curCell.RowIndex;

			// Count - 1 is the last row, so the move stops there instead of running past the end.
			if (rowIndex < Count - 1)
				dataGridView.CurrentCell = dataGridView.Rows[rowIndex + 1].Cells[colIndex];
		}

		public IGeometryEntity GetCurrentEntity()
		{
			return GetEntity(dataGridView.CurrentRow);
		}

		/// <summary>
		/// Maps every row in Selection to its entity, so a row without an entity yields a null
		/// element in the array.
		/// </summary>
		public IGeometryEntity[] GetSelectedEntities()
		{
			return Selection.Select<int, IGeometryEntity>(GetEntity).ToArray();
		}

		/// <summary>
		/// rowIndex must be in 0..Count-1, or the grid's row collection throws.
		/// </summary>
		public IGeometryEntity GetEntity(int rowIndex)
		{
			return GetEntity(dataGridView.Rows[rowIndex]);
		}

		/// <summary>
		/// Off the UI thread this is posted with BeginInvoke, so the selection is applied after the
		/// call returns.
		/// </summary>
		public void SelectEntities(IEnumerable<IGeometryEntity> entities)
		{
			if (InvokeRequired)
			{
				Action<IEnumerable<IGeometryEntity>> action = PerformSelectEntities;
				BeginInvoke(action, entities);
				return;
			}
			PerformSelectEntities(entities);
		}

		/// <summary>
		/// Uses Invoke rather than BeginInvoke, so a caller on another thread waits until the rows
		/// exist. The query may return several DataSourceRows for one entity, and each becomes its
		/// own row linked to that entity. It reads layer.Metadata, so it relies on ConfigureLayer;
		/// any failure is caught and only logged. New rows are not accepted here, so they stay in
		/// the Added state until a later AcceptChanges.
		/// </summary>
		public void CreateEntities(IEnumerable<IGeometryEntity> entities, bool selectEntities)
		{
			if (InvokeRequired)
			{
				Action<IEnumerable<IGeometryEntity>, bool> action = CreateEntities;
				Invoke(action, entities, selectEntities);
				return;
			}
			try
			{
				foreach (var entity in entities)
				{
					var dsrs = dataSourceQuery.GetValues(layer.Metadata, entity);
					foreach (var row in dsrs)
					{
						CreateDataRowFrom(row, entity);
					}
				}

				if (selectEntities)
					PerformSelectEntities(entities);
			}
			catch (Exception ex)
			{
				ExceptionHandler.LogException(ex);
			}
		}

		public void DeleteEntities(IEnumerable<IGeometryEntity> entities)
		{
			if (InvokeRequired)
			{
				Action<IEnumerable<IGeometryEntity>> action = DeleteEntities;
				Invoke(action, entities);
				return;
			}

			// Clearing first leaves no selected cells on the rows about to be removed.
			dataGridView.ClearSelection();

			// Forzar ejecución
			var l = entities.Select(SearchRowEntity).Where(row => row != null).ToList();
			foreach (var row in l)
			{
				row.Delete();
			}

			// AcceptChanges turns the rows marked Deleted into actual removals from the table and
			// the grid.
			dataTable.AcceptChanges();
		}

		/// <summary>
		/// For each entity, pairs its existing rows with freshly queried DataSourceRows by
		/// position. For example, 3 rows and 2 new values overwrite the first 2 rows and delete the
		/// third; 1 row and 3 values overwrite 1 row and add 2. It needs a configured layer,
		/// because it reads layer.Metadata.
		/// </summary>
		public void UpdateEntities(IEnumerable<IGeometryEntity> entities, bool selectEntities)
		{
			if (InvokeRequired)
			{
				Action<IEnumerable<IGeometryEntity>, bool> action = UpdateEntities;
				BeginInvoke(action, entities, selectEntities);
				return;
			}

			foreach (var entity in entities)
			{
				// Builds a filter such as "@ID=42" on the hidden ID column to find every row
				// already shown for the entity.
				var currentRows = dataTable.Select(string.Format("{0}={1}", IdColumn, entity.ID));
				var currentDsrs = dataSourceQuery.GetValues(layer.Metadata, entity);

				int minCount = Math.Min(currentRows.Length, currentDsrs.Length);
				for (int i = 0; i < minCount; i++)
				{
					var dsr = currentDsrs[i];
					var rr = currentRows[i];
					AssignDataRowValues(rr, dsr, entity);
				}
				for (int i = minCount; i < currentRows.Length; i++)
				{
					currentRows[i].Delete();
				}
				for (int i = minCount; i < currentDsrs.Length; i++)
				{
					CreateDataRowFrom(currentDsrs[i], entity);
				}
				// Commits per entity, so deleted rows are gone before the next entity's rows are
				// searched.
				dataTable.AcceptChanges();

				if (selectEntities)
					PerformSelectEntities(entities);
			}
		}

		#endregion

		#region Private methods

		#region Común

		/// <summary>
		/// Returns distinct row indices in the order of SelectedCells, without sorting. For
		/// example, cells at rows 3, 1, 3 give [3, 1].
		/// </summary>
		private IList<int> GetRowsWithSelectedCells()
		{
			return dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.RowIndex).Distinct().ToArray();
		}

		/// <summary>
		/// Sorts and then removes duplicates, so cells in columns 2, 0, 2 give [0, 2]. The result
		/// is an array, which AssignValuesToCells stores as the repeatable selection.
		/// </summary>
		private ICollection<int> GetColumnsWithSelectedCells()
		{
			return dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.ColumnIndex).OrderBy(i => i).Distinct().ToArray();
		}

		#endregion

		#region DataTable & information schema

		/// <summary>
		/// Fills the row before adding it, so the table sees a complete row on Add.
		/// </summary>
		private void CreateDataRowFrom(DataSourceRow row, IGeometryEntity entity)
		{
			var dr = dataTable.NewRow();
			AssignDataRowValues(dr, row, entity);
			dataTable.Rows.Add(dr);
		}

		/// <summary>
		/// Copies row.ItemArray by position, so item i must line up with DataTable column i as
		/// GenerateColumns built it. An empty string for a non-string column becomes DBNull, and
		/// null for a column that allows nulls becomes DBNull. Any other value for a column type
		/// that Helpers.TypeIsDecimalNumeric accepts goes through Helpers.ChangeDecimalSeparator
		/// with the first character of the table locale's decimal separator. A cell that fails to
		/// store is logged and left as it was, and the loop goes on.
		/// </summary>
		private void AssignDataRowValues(DataRow dr, DataSourceRow row, IGeometryEntity entity)
		{
			for (int i = 0; i < row.ItemArray.Length; i++)
			{
				var value = row.ItemArray[i];
				try
				{
					var column = dataTable.Columns[i];

					if (value is string && ((string)value) == string.Empty && column.DataType != typeof(string))
					{
						value = DBNull.Value;
					}
					else
						if (value == null && column.AllowDBNull)
						{
							value = DBNull.Value;
						}
						else
							if (value != null && Helpers.TypeIsDecimalNumeric(column.DataType))
							{
								var separator = dr.Table.Locale.NumberFormat.NumberDecimalSeparator.First();
								value = Helpers.ChangeDecimalSeparator(value, separator);
							}

					dr[i] = value;
				}
				catch (Exception ex)
				{
					ExceptionHandler.LogException(ex);
				}
			}
			// The hidden columns are written outside the try, so a failure here reaches the caller
			// instead of being logged per cell.
			dr[DsrColumn] = row;
			dr[EntityColumn] = entity;

			if (entity != null)
				dr[IdColumn] = entity.ID;
		}

		#endregion

		#region Codes

		/// <summary>
		/// Finds the bound grid columns whose BoundColumnIndex equals index and loads their code
		/// lists.
		/// </summary>
		private void SetColumnCodes(int index)
		{
			var columns = dataGridView.Columns.Cast<DataGridViewColumn>().Select(column => new { column, colInfo = column.Tag as ColumnInfo });
			var cols = columns.Where(a => a.colInfo != null && a.colInfo.ColumnType == ColumnType.Bounded && a.colInfo.BoundColumnIndex == index).Select(a => new { a.column, a.colInfo });
			foreach (var a in cols)
			{
				SetCodes(a.column, a.colInfo);
			}
		}

		/// <summary>
		/// Loads codes only when the column has both a code list and a provider to read it from.
		/// </summary>
		protected virtual void SetCodes(DataGridViewColumn column, ColumnInfo columnInfo)
		{
			var ci = columnInfo.CodeList;
			var provider = columnInfo.CodeListProvider;
			if (ci != null && provider != null)
				SetCodes(column, provider, ci);
		}

		/// <summary>
		/// Reads every record of the code-list table, using an empty filter dictionary and the
		/// metadata's Date, and takes each record's CodeName value as an item. The column must be a
		/// DataGridViewComboBoxColumn, or the cast throws.
		/// </summary>
		private static void SetCodes(DataGridViewColumn column, IVectorProvider codeListProvider, CodeListInfo codeListInfo)
		{
			var tableName = codeListInfo.TableName;
			var mt = codeListProvider.GetMetadata(tableName);
			var l = codeListProvider.GetAttributes(tableName, new Dictionary<string, string>(), mt.Date).Select(a => (object)mt.GetValue(a, codeListInfo.CodeName)).ToList();
			((DataGridViewComboBoxColumn)column).DataSource = l;
		}

		#endregion

		#region Settings datasourcequery

		/// <summary>
		/// Returns early for the same query, so nothing is rebuilt or raised. Otherwise it unbinds
		/// and clears the grid, drops the table, and rebuilds columns for a non-null query. It
		/// enables the four one-off menu actions only for a writable query, and the two repeat
		/// actions only when that query also has a stored, non-empty column selection. Rows are not
		/// loaded here, so SetData must follow.
		/// </summary>
		private void SetDataSourceQuery(IDataSourceQuery value)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<IDataSourceQuery>(SetDataSourceQuery), value);
				return;
			}

			if (dataSourceQuery == value)
				return;

			dataSourceQuery = value;

			dataGridView.DataSource = null;
			dataGridView.Columns.Clear();
			// With a null query the table stays null, so SetData and the entity methods cannot
			// work until another query is set.
			dataTable = null;

			if (dataSourceQuery != null)
				GenerateColumns();

			var canModify = dataSourceQuery != null && !dataSourceQuery.ReadOnly;
			funSelectColumn.Enabled = canModify;
			funAssignValueToCells.Enabled = canModify;
			funAssignValueToColumn.Enabled = canModify;
			funAssignNullToCells.Enabled = canModify;
			if (canModify)
			{
				ICollection<int> colsSel;
				if (!lastColumnSelection.TryGetValue(dataSourceQuery, out colsSel) || colsSel.Count == 0)
					canModify = false;
			}
			funLastAssignToCells.Enabled = canModify;
			funLastAssignToColumn.Enabled = canModify;

			DataSourceQueryChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Builds the DataTable and grid columns together. The optional row-number and icon columns
		/// go only into the grid, in front of the query columns. Grid and DataTable indices
		/// therefore differ by the number of these extras: with both shown, grid column 2 is
		/// DataTable column 0, which ColumnInfo.BoundColumnIndex records.
		/// </summary>
		private void GenerateColumns()
		{
			// Layer or table metadata decides when present. The grid itself is also read-only
			// whenever the query is.
			bool readOnly = metadata != null ? metadata.ReadOnly : dataSourceQuery.ReadOnly;

			dataGridView.DataSource = null;
			dataTable = new DataTable();

			dataGridView.AutoGenerateColumns = false;
			dataGridView.Columns.Clear();
			dataGridView.ReadOnly = readOnly || dataSourceQuery.ReadOnly;
			// Replaces the designer's EditProgrammatically mode, so users can start editing by
			// typing or pressing F2.
			dataGridView.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;

			if (ShowRowNumber)
			{
				var colInfo = new ColumnInfo { ColumnType = ColumnType.RowNumber };
				var column = new DataGridViewTextBoxColumn
				{
					HeaderText = string.Empty,
					ToolTipText = MSG_RowNumber,
					Width = 30,
					ReadOnly = true,
					Frozen = true,
					HeaderCell = { Style = rowNumberCellsStyle },
					DefaultCellStyle = rowNumberCellsStyle,
					SortMode = DataGridViewColumnSortMode.NotSortable,
					Tag = colInfo
				};
				dataGridView.Columns.Add(column);
			}

			if (ShowGeometryIcon)
			{
				var colInfo = new ColumnInfo { ColumnType = ColumnType.ImageGeom };
				var column = new DataGridViewImageColumn
				{
					HeaderText = string.Empty,
					ToolTipText = MSG_ReportGeometryInLine,
					Width = 20,
					ReadOnly = true,
					Image = bmpNoGeom,
					Frozen = true,
					HeaderCell = { Style = geomIconCellsStyle },
					DefaultCellStyle = geomIconCellsStyle,
					Tag = colInfo,
					Resizable = DataGridViewTriState.False
				};
				dataGridView.Columns.Add(column);
			}

			int ndx = 0;
			var properties = dataSourceQuery.Columns;
			foreach (var property in properties)
			{
				string name = property.QualifiedName;
				var colInfo = new ColumnInfo { ColumnType = ColumnType.Bounded, BoundColumnIndex = ndx++, SourceColumn = property };

				AttributeInfo ai = null;
				bool alreadyExists = false;
				// A repeated qualified name gets a unique DataTable name, such as "X@@@5" when 4
				// columns already exist. Its query column is forced read-only, its grid column
				// gets no DataPropertyName and so is not bound, and the metadata and code-list
				// lookups are skipped.
				if (dataTable.Columns.Contains(name))
				{
					alreadyExists = true;
					ExceptionHandler.LogException(new Exception(MSG_ColumnDuplicated + " " + name));
					name = name + "@@@" + (dataTable.Columns.Count + 1);
					property.ReadOnly = true;
				}
				else
					if (metadata != null)
					{
						// UpdateLayerEntity and UpdateSelectedCellsInEntities skip any column
						// whose AttributeIndex is -1.
						colInfo.AttributeIndex = metadata.IndexOfAttribute(name);
						ai = metadata.TryGetAttributeInfo(name);
					}

				string caption = property.Caption;
				if (string.IsNullOrEmpty(caption))
					caption = property.Name;

				var propertyType = Util.GetSafeType(property);
				var dataColumn = new DataColumn(name, propertyType);
				dataTable.Columns.Add(dataColumn);
				colInfo.Column = dataColumn;

				// Code lists are looked up only for writable, non-duplicate columns of layer or
				// table targets. A vector layer named after the property's table is tried first,
				// then a table provider.
				if (!alreadyExists && !readOnly && metadata != null)
				{
					LayerMetadata codeListMetadata = null;
					var codeListLayer = Document.SearchVectorLayer(property.TableName);
					if (codeListLayer != null)
					{
						colInfo.CodeListProvider = codeListLayer.Provider;
						codeListMetadata = codeListLayer.Metadata;
					}
					else
					{
						colInfo.CodeListProvider = Document.SearchTableProvider(property.TableName);
						if (colInfo.CodeListProvider != null)
							codeListMetadata = colInfo.CodeListProvider.GetMetadata(property.TableName);
					}

					if (codeListMetadata != null)
					{
						var aix = codeListMetadata.TryGetAttributeInfo(property.Name);
						if (aix != null)
							colInfo.CodeList = aix.CodeList;
					}
				}

				DataGridViewColumn dataGridViewColumn;
				// A bool column becomes a three-state check box in which DBNull shows as
				// indeterminate. Every other type becomes a text box, limited to the attribute's
				// MaxLength when that is positive and the type is not DateTime.
				if (propertyType == typeof(bool))
				{
					dataGridViewColumn = new DataGridViewCheckBoxColumn
					{
						ThreeState = true,
						TrueValue = true,
						FalseValue = false,
						IndeterminateValue = DBNull.Value
					};
				}
				else
				{
					var dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
					dataGridViewColumn = dataGridViewTextBoxColumn;
					if (ai != null && ai.MaxLength > 0)
						if (propertyType != typeof(DateTime))
							dataGridViewTextBoxColumn.MaxInputLength = ai.MaxLength;
				}

				dataGridViewColumn.HeaderText = caption;
				dataGridViewColumn.Name = name;
				dataGridViewColumn.Visible = property.Visible;
				dataGridViewColumn.ReadOnly = property.ReadOnly;
				dataGridViewColumn.Tag = colInfo;

				if (!alreadyExists)
					dataGridViewColumn.DataPropertyName = name;

				// The same style object serves the header and the cells, so alignment and the
				// read-only gray apply to both.
				var cellStyle = new DataGridViewCellStyle();

				if (readOnly || property.ReadOnly)
				{
					dataGridViewColumn.ReadOnly = true;
					cellStyle.BackColor = readOnlyBackColor;
				}

				// Only widths above 1 are applied. A stored 0 or 1 keeps the grid default width.
				if (property.Width > 1) dataGridViewColumn.Width = property.Width;
				if (!string.IsNullOrEmpty(property.Format)) cellStyle.Format = property.Format;

				if (propertyType == typeof(bool))
				{
					cellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
				}
				else
				{
					if (property.Alignment == DataSourceColumnAlignment.Left) cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
					if (property.Alignment == DataSourceColumnAlignment.Center) cellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
					if (property.Alignment == DataSourceColumnAlignment.Right) cellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
				}

				dataGridViewColumn.HeaderCell.Style = cellStyle;
				dataGridViewColumn.DefaultCellStyle = cellStyle;

				dataGridView.Columns.Add(dataGridViewColumn);
			}

			// The hidden columns are added after the loop, so the query columns keep DataTable
			// indices 0 to n-1.
			dataTable.Columns.Add(new DataColumn(DsrColumn, typeof(DataSourceRow)));
			dataTable.Columns.Add(new DataColumn(EntityColumn, typeof(IGeometryEntity)));
			dataTable.Columns.Add(new DataColumn(IdColumn, typeof(long)));

			dataGridView.DataSource = dataTable;
		}

		#endregion

		#region DataGridView events

		/// <summary>
		/// Stops the grid from showing its own error dialog and only logs the exception.
		/// </summary>
		private static void DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			e.ThrowException = false;
			ExceptionHandler.LogException(e.Exception);
		}

		private void ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
			var colInfo = dataGridView.Columns[e.Column.Index].Tag as ColumnInfo;
			if (colInfo == null || colInfo.ColumnType != ColumnType.Bounded)
				return;

			colInfo.SourceColumn.Width = e.Column.Width;

			if (!dataSourceQuery.DataSource.AutoGenerated)
				Framework.DataSourceManager.UpdateQuery(dataSourceQuery);
		}

		private void CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			if (dataGridView.CurrentCell.RowIndex == e.RowIndex && dataGridView.CurrentCell.ColumnIndex == e.ColumnIndex)
			{
				if (dataGridView.IsCurrentCellInEditMode)
				{
				}
			}
		}

		/// <summary>
		/// Runs for every cell being painted. After reading the row's hidden source row and entity,
		/// icon columns get a bitmap set as the cell value, and row-number columns show a 1-based
		/// index (row 0 shows "1"). Bound cells get the read-only background, URL styling for
		/// strings, or numeric scaling by the source column's Factor.
		/// </summary>
		private void CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			var colInfo = dataGridView.Columns[e.ColumnIndex].Tag as ColumnInfo;
			if (colInfo == null || colInfo.ColumnType == ColumnType.None)
				return;


			DataSourceRow dsr = null;
			IGeometryEntity entity = null;
			var dataRow = GetDataRow(dataGridView.Rows[e.RowIndex]);
			if (dataRow != null)
			{
				dsr = dataRow[DsrColumn] as DataSourceRow;
				var o = dataRow[EntityColumn];
				if (o != null && o != DBNull.Value)
					entity = (IGeometryEntity)o;
			}

			// Imagen geometría
			if (colInfo.ColumnType == ColumnType.ImageGeom)
			{
				var hasGeom = Helpers.HasNonEmptyShape(entity);
				((DataGridViewImageCell)dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex]).Value = hasGeom ? bmpGeom : bmpNoGeom;
				return;
			}

			// Número de fila
			if (colInfo.ColumnType == ColumnType.RowNumber)
			{
				e.Value = (e.RowIndex + 1).ToString();
				e.FormattingApplied = true;
				return;
			}

			// Columna de datos
			if (colInfo.ColumnType != ColumnType.Bounded)
				return;

			// A cell is read-only if the grid, its query column, its source row or its entity is.
			// This is the same gray that GenerateColumns gives read-only columns.
			bool readOnly = dataGridView.ReadOnly || colInfo.SourceColumn.ReadOnly || (dsr != null && dsr.ReadOnly) || (entity != null && entity.ReadOnly);

			// Selected cells keep the selection color; only unselected cells get the gray or
			// default background.
			if ((dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].State & DataGridViewElementStates.Selected) == 0)
				e.CellStyle.BackColor = readOnly ? readOnlyBackColor : dataGridView.DefaultCellStyle.BackColor;

			if (e.Value == null || e.Value == DBNull.Value || dataSourceQuery == null)
				return;

			if (colInfo.Column.DataType == typeof(bool))
				return;

			if (colInfo.Column.DataType == typeof(string))
			{
				// The URL test reads the raw DataTable value, not the formatted e.Value.
				if (dataRow != null && StringIsUrl(dataRow[colInfo.BoundColumnIndex].ToString()))
				{
					e.CellStyle.Font = urlFont;
					e.CellStyle.ForeColor = SystemColors.HotTrack;
					dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].ToolTipText = MSG_PressCtrlClickToOpenUrl;
					e.FormattingApplied = true;
				}
				return;
			}

			// A Factor of 0 means no scaling. CellParsing makes the same check, so it never
			// divides by 0.
			if (colInfo.SourceColumn.Factor == 0f)
				return;

			double d;
			// For example, Factor 0.001 and a stored 2500 display as 2.5, formatted with the
			// column Format. A stored 0 is left alone, because d must be non-zero.
			if (Helpers.TypeIsNumeric(colInfo.Column.DataType) && double.TryParse(e.Value.ToString(), out d) && d != 0.0)
			{
				d = d * colInfo.SourceColumn.Factor;
				e.Value = e.DesiredType == typeof(string) ? d.ToString(colInfo.SourceColumn.Format) : System.Convert.ChangeType(d, e.DesiredType);
				e.FormattingApplied = true;
			}
		}

		/// <summary>
		/// The inverse of CellFormatting's scaling. With Factor 0.001, a typed 2.5 is stored as
		/// 2500, converted to the cell's DesiredType, so a value displays as it was entered.
		/// </summary>
		private void CellParsing(object sender, DataGridViewCellParsingEventArgs e)
		{
			if (e.Value == null || e.Value == DBNull.Value || dataSourceQuery == null)
				return;

			var colInfo = dataGridView.Columns[e.ColumnIndex].Tag as ColumnInfo;
			if (colInfo == null || colInfo.ColumnType != ColumnType.Bounded)
				return;

			if (colInfo.SourceColumn.Factor == 0f)
				return;

			double d;
			if (Helpers.TypeIsNumeric(colInfo.Column.DataType) && double.TryParse(e.Value.ToString(), out d) && d != 0.0)
			{
				d = d / colInfo.SourceColumn.Factor;
				e.Value = System.Convert.ChangeType(d, e.DesiredType);
				e.ParsingApplied = true;
			}
		}

		/// <summary>
		/// Opens the URL only when Ctrl alone is held, because ModifierKeys must equal Control, so
		/// Ctrl+Shift does nothing. It also needs a data row and a string bound column whose value
		/// passes StringIsUrl. Process.Start hands the string to the shell.
		/// </summary>
		private void CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if (Control.ModifierKeys != Keys.Control)
				return;

			if (e.RowIndex < 0)
				return;

			var colInfo = dataGridView.Columns[e.ColumnIndex].Tag as ColumnInfo;
			if (colInfo == null || colInfo.ColumnType != ColumnType.Bounded)
				return;

			if (colInfo.Column.DataType == typeof(string))
			{
				var dataRow = GetDataRow(dataGridView.Rows[e.RowIndex]);
				if (dataRow == null)
					return;

				var url = dataRow[colInfo.BoundColumnIndex].ToString();
				if (StringIsUrl(url))
					Process.Start(url);
			}
		}

		/// <summary>
		/// No menu is set for non-bound columns or read-only query columns, so the event args keep
		/// whatever they held.
		/// </summary>
		private void CellContextMenuStripNeeded(object sender, DataGridViewCellContextMenuStripNeededEventArgs e)
		{
			var colInfo = dataGridView.Columns[e.ColumnIndex].Tag as ColumnInfo;
			if (colInfo == null || colInfo.ColumnType != ColumnType.Bounded)
				return;

			if (colInfo.SourceColumn.ReadOnly)
				return;

			// The bulk-edit menu is shown only on editable bound columns of a writable grid, which
			// a read-only query or read-only layer metadata makes read-only.
			e.ContextMenuStrip = dataGridView.ReadOnly ? null : menu;
		}

		/// <summary>
		/// Cancels the edit for a read-only entity. Otherwise it turns off the framework command
		/// manager's keyboard processing for the length of the edit, and CellEndEdit turns it back
		/// on.
		/// </summary>
		private void CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			var entity = GetEntity(dataGridView.Rows[e.RowIndex]);
			if (entity != null && entity.ReadOnly)
			{
				e.Cancel = true;
				return;
			}

			Framework.CommandManager.ProcessKeyboardEvents = false;
		}

		private void CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			// Turned back on before any early return, so no exit path leaves keyboard processing
			// off.
			Framework.CommandManager.ProcessKeyboardEvents = true;

			var colInfo = dataGridView.Columns[e.ColumnIndex].Tag as ColumnInfo;
			if (colInfo == null || colInfo.ColumnType != ColumnType.Bounded)
				return;

			if (colInfo.SourceColumn.ReadOnly)
				return;

			// The value is written to the layer entity when metadata exists and to the external
			// table otherwise.
			var dataRow = GetDataRow(dataGridView.Rows[e.RowIndex]);
			if (dataRow == null)
				return;

			// Mono ends the edit on Enter outside its error handler: errors go to Application.ThreadException.
			try
			{
				if (metadata != null)
					UpdateLayerEntity(colInfo, dataRow);
				else
					UpdateExternalTable(colInfo, dataRow);
			}
			catch (Exception ex)
			{
				Application.OnThreadException(ex);
			}

			// The edited cell is made current again once the value has been written.
			var curCell = dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
			dataGridView.CurrentCell = curCell;
		}

		#region UpdateLayerEntity
		/// <summary>
		/// Compares the entity's attribute with the DataRow value as text, so 5 and "5" count as
		/// equal, and DBNull matches a null attribute because both give an empty string. On a
		/// difference it writes the value into the entity and applies one update in a "Modificar
		/// atributo" undo step, through the layer or, for tables, PerformTableEditOperations. When
		/// the operation is refused, the step is cancelled and UpdatedData is not raised.
		/// </summary>
		private void UpdateLayerEntity(ColumnInfo colInfo, DataRow row)
		{
			if (colInfo.AttributeIndex == -1)
				return;

			var entity = GetEntity(row);
			if (entity == null)
				return;

			var oAttrib = entity.Attributes[colInfo.AttributeIndex];
			var oDataRow = row[colInfo.BoundColumnIndex];
			var attrib1 = oAttrib == null ? string.Empty : oAttrib.ToString();
			var attrib2 = oDataRow == null ? string.Empty : oDataRow.ToString();
			if (attrib1 == attrib2)
				return;

			GeometryEditOperations gvo = new GeometryEditOperations();

			entity.Attributes[colInfo.AttributeIndex] = oDataRow;
			gvo.Update(entity);

			if (layer != null)
			{
				using (var step = Framework.UndoRedoManager.NewEditStep(MSG_ModifyAttribute))
				{
					if (!layer.PerformEditOperations(gvo, Framework.Notification))
					{
						step.Cancel();
						return;
					}
				}
			}
			else
				if (table != null)
				{
					using (var step = Framework.UndoRedoManager.NewEditStep(MSG_ModifyAttribute))
					{
						if (!PerformTableEditOperations(gvo, Framework.Notification))
						{
							step.Cancel();
							return;
						}
					}
				}

			UpdatedData(this, EventArgs.Empty);
		}

		/// <summary>
		/// Returns false, which makes the caller cancel its undo step, when the table provider is
		/// not editable, there are no changes, or the user cancels the notification. Otherwise it
		/// writes each updated entity's attributes through the provider with a progress message
		/// such as "Actualizando geometría 1 / 3". Updates sent before a cancel are not undone
		/// here.
		/// </summary>
		private bool PerformTableEditOperations(GeometryEditOperations geo, INotification notification)
		{
			var provider = table.Provider as IEditableVectorProvider;
			if (provider == null)
				return false;

			var totalSteps = geo.Changes;
			if (totalSteps == 0)
				return false;

			using (var oop = notification.Begin(string.Empty))
			{
				int step = 0;
				foreach (var e in geo.Updated)
				{
					var msg = MSG_UpdatingGeometry + " " + (++step) + " / " + totalSteps;
					oop.SendMessage(msg);
					if (oop.Cancelled)
						return false;

					provider.UpdateAttributes(table.Name, e);
				}
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Acts only when the query is a DataSourceTable. It copies the cell value into the source
		/// row under the DataTable column name, then asks the data source's provider to store that
		/// row. No comparison is made, so an unchanged value is written too.
		/// </summary>
		private void UpdateExternalTable(ColumnInfo colInfo, DataRow row)
		{
			var ds = dataSourceQuery as DataSourceTable;
			if (ds == null)
				return;

			var dsr = row[DsrColumn] as DataSourceRow;
			if (dsr == null)
				return;

			dsr[colInfo.Column.ColumnName] = row[colInfo.BoundColumnIndex];
			ds.DataSource.Provider.UpdateValues(ds, dsr);

			UpdatedData(this, EventArgs.Empty);
		}

		/// <summary>
		/// Reports the current line unless muted or the grid is empty. A null current cell reports
		/// -1. Landing on a row-number or icon column also selects the whole row, which works only
		/// with MultiSelect on.
		/// </summary>
		private void CurrentCellChanged(object sender, EventArgs e)
		{
			if (ignoreCurrentCellChanges)
				return;

			if (Count == 0)
				return;

			var cell = dataGridView.CurrentCell;
			if (cell == null)
			{
				OnLineSelected(-1);
				return;
			}

			int colIndex = cell.ColumnIndex;
			var colInfo = dataGridView.Columns[colIndex].Tag as ColumnInfo;
			if (colInfo == null || colInfo.ColumnType != ColumnType.Bounded)
			{
				SelectAllRowCells(dataGridView.Rows[cell.RowIndex]);
				OnLineSelected(cell.RowIndex);
				return;
			}

			OnLineSelected(cell.RowIndex);
		}

		#endregion

		/// <summary>
		/// Finds each entity's grid row by ID, dropping entities not shown, and does nothing when
		/// exactly those rows already have selected cells. Otherwise it reselects them with
		/// CurrentCellChanged muted. It then scrolls the first row into view if it is hidden and
		/// reports that row's index, or -1 when no entity was found.
		/// </summary>
		private void PerformSelectEntities(IEnumerable<IGeometryEntity> entities)
		{
			var dgvrs = entities.Select(SearchEntity).Where(dgvr => dgvr != null).ToArray();
			if (!SelectionHasChanged(dgvrs))
				return;

			bool saveIgnoreCurrentCellChanges = ignoreCurrentCellChanges;
			ignoreCurrentCellChanges = true;
			try
			{
				dataGridView.ClearSelection();
				foreach (var dgvr in dgvrs)
				{
					SelectAllRowCells(dgvr);
				}
			}
			finally
			{
				ignoreCurrentCellChanges = saveIgnoreCurrentCellChanges;
				var dgvr = dgvrs.FirstOrDefault();
				if (dgvr != null && !dgvr.Displayed)
					dataGridView.FirstDisplayedCell = dgvr.Cells[0];

				OnLineSelected(dgvr != null ? dgvr.Index : -1);
			}
		}

		/// <summary>
		/// The last index passed to LineSelected, starting at -1, so an initial "no line" report is
		/// suppressed.
		/// </summary>
		private int lastRowIndex = -1;
		private void OnLineSelected(int rowIndex)
		{
			if (lastRowIndex != rowIndex)
			{
				LineSelected(rowIndex);
				lastRowIndex = rowIndex;
			}
		}

		/// <summary>
		/// Compares the rows as sets: the counts differ or some wanted row has no selected cell.
		/// For example, selected rows {2, 5} and wanted rows {5, 2} count as unchanged.
		/// </summary>
		private bool SelectionHasChanged(ICollection<DataGridViewRow> rows)
		{
			var selectedCells = GetRowsWithSelectedCells();
			return selectedCells.Count != rows.Count || rows.Any(row => !selectedCells.Contains(row.Index));
		}

		/// <summary>
		/// With MultiSelect off it selects nothing, so PerformSelectEntities then leaves the grid
		/// with no selection after ClearSelection.
		/// </summary>
		private void SelectAllRowCells(DataGridViewRow dgvr)
		{
			if (!dataGridView.MultiSelect)
				return;
			for (int i = 0; i < dataGridView.Columns.Count; i++)
			{
				dgvr.Cells[i].Selected = true;
			}
		}

		/// <summary>
		/// Returns null for a null row or a row not backed by a DataRowView.
		/// </summary>
		private static IGeometryEntity GetEntity(DataGridViewRow dgvr)
		{
			if (dgvr != null && dgvr.DataBoundItem is DataRowView)
			{
				return GetEntity(((DataRowView)dgvr.DataBoundItem).Row);
			}
			return null;
		}

		private static IGeometryEntity GetEntity(DataRow row)
		{
			var o = row[EntityColumn];
			if (o != null && o != DBNull.Value)
				return (IGeometryEntity)o;

			return null;
		}

		/// <summary>
		/// Scans the grid rows in order and returns the first whose entity has the same ID, or
		/// null.
		/// </summary>
		private DataGridViewRow SearchEntity(IGeometryEntity entity)
		{
			return dataGridView.Rows.Cast<DataGridViewRow>().FirstOrDefault(dgvr =>
			{
				var e = GetEntity(dgvr);
				return e != null && e.ID == entity.ID;
			});
		}

		/// <summary>
		/// Returns only the first DataTable row with the entity's ID, so other rows showing the
		/// same entity are not found.
		/// </summary>
		private DataRow SearchRowEntity(IGeometryEntity entity)
		{
			return dataTable.Select(string.Format("{0}={1}", IdColumn, entity.ID)).FirstOrDefault();
		}

		private static DataRow GetDataRow(DataGridViewRow dgvr)
		{
			var rowView = dgvr.DataBoundItem as DataRowView;
			return rowView == null ? null : rowView.Row;
		}

		private static bool StringIsUrl(string str)
		{
			return str.StartsWith("http://") || str.StartsWith("https://") || str.StartsWith("www.");
		}

		#region Menu actions

		#region SelectColumn
		/// <summary>
		/// Extends the selection to every row of each column that already has a selected cell. With
		/// no selected cell it shows an error instead.
		/// </summary>
		private void SelectColumn(object sender, EventArgs e)
		{
			var cols = GetColumnsWithSelectedCells();
			if (cols.Count == 0)
			{
				Util.ErrorMsg(MSG_NoSelectedCell);
				return;
			}

			foreach (var colIndex in cols)
			{
				foreach (DataGridViewRow dataRow in dataGridView.Rows)
				{
					dataRow.Cells[colIndex].Selected = true;
				}
			}
		}
		#endregion

		/// <summary>
		/// The four menu handlers differ only in the two flags: repeat the stored columns, and
		/// apply to whole columns.
		/// </summary>
		private void AssignValueToCells(object sender, EventArgs e)
		{
			AssignValuesToCells(false, false);
		}

		private void AssignValueToColumn(object sender, EventArgs e)
		{
			AssignValuesToCells(false, true);
		}

		private void LastAssignToCells(object sender, EventArgs e)
		{
			AssignValuesToCells(true, false);
		}

		private void LastAssignToColumn(object sender, EventArgs e)
		{
			AssignValuesToCells(true, true);
		}

		/// <summary>
		/// Picks the stored columns for a repeat when they exist, else the currently selected
		/// columns. allRows selects whole columns. A repeat on cells selects the stored columns on
		/// rows that already have a selected cell; for example, a selection at row 4 with stored
		/// columns [2, 3] adds cells (4, 2) and (4, 3). Only writable bound columns are kept, and
		/// the values are asked for in FormDataEnter and written to every selected cell, keyed by
		/// BoundColumnIndex.
		/// </summary>
		private void AssignValuesToCells(bool useLastSelection, bool allRows)
		{
			ICollection<int> colsSel;
			if (!useLastSelection || !lastColumnSelection.TryGetValue(dataSourceQuery, out colsSel))
				colsSel = GetColumnsWithSelectedCells();

			if (colsSel.Count == 0)
			{
				Util.ErrorMsg(MSG_NoSelectedCell);
				return;
			}

			if (allRows)
			{
				foreach (var colIndex in colsSel)
				{
					foreach (DataGridViewRow dataRow in dataGridView.Rows)
					{
						dataRow.Cells[colIndex].Selected = true;
					}
				}
			}
			else
				if (useLastSelection)
				{
					var rowsSel = GetRowsWithSelectedCells();
					foreach (var colIndex in colsSel)
					{
						foreach (var rowIndex in rowsSel)
						{
							dataGridView.Rows[rowIndex].Cells[colIndex].Selected = true;
						}
					}
				}

			var colInfos = colsSel.Select(colIndex => dataGridView.Columns[colIndex].Tag as ColumnInfo).Where(colInfo => colInfo != null && colInfo.ColumnType == ColumnType.Bounded && !colInfo.SourceColumn.ReadOnly).ToList();
			if (colInfos.Count == 0)
				return;

			// Stored before the dialog opens, so even a cancelled dialog updates the repeatable
			// columns and enables the repeat actions.
			lastColumnSelection[dataSourceQuery] = colsSel;
			funLastAssignToCells.Enabled = true;
			funLastAssignToColumn.Enabled = true;

			var parameters = new Dictionary<int, object>();
			using (var form = new FormDataEnter())
			{
				form.SetData(colInfos);
				if (form.ShowDialog(this) != DialogResult.OK)
					return;

				var objects = form.GetData();
				// GetData returns values in the same order as colInfos, which is how each value
				// finds its column.
				for (int ndx = 0; ndx < colInfos.Count; ndx++)
				{
					parameters[colInfos[ndx].BoundColumnIndex] = objects[ndx];
				}
			}

			bool saveIgnoreCurrentCellChanges = ignoreCurrentCellChanges;
			ignoreCurrentCellChanges = true;
			try
			{
				if (metadata != null)
					UpdateSelectedCellsInEntities(dataGridView.SelectedCells, parameters);
				else
					UpdateSelectedCellsInExternalRows(dataGridView.SelectedCells, parameters);
			}
			finally
			{
				ignoreCurrentCellChanges = saveIgnoreCurrentCellChanges;
			}
		}

		/// <summary>
		/// Builds a null for each writable bound selected column, which the update methods turn
		/// into DBNull, and applies it without a dialog. The columns are stored for repeats as
		/// well.
		/// </summary>
		private void AssignNullToCells(object sender, EventArgs e)
		{
			var colsSel = GetColumnsWithSelectedCells();
			if (colsSel.Count == 0)
			{
				Util.ErrorMsg(MSG_NoSelectedCell);
				return;
			}

			var parameters = new Dictionary<int, object>();
			foreach (var colIndex in colsSel)
			{
				var colInfo = dataGridView.Columns[colIndex].Tag as ColumnInfo;
				if (colInfo != null && colInfo.ColumnType == ColumnType.Bounded && !colInfo.SourceColumn.ReadOnly)
					parameters[colInfo.BoundColumnIndex] = null;
			}
			if (parameters.Count == 0)
				return;

			lastColumnSelection[dataSourceQuery] = colsSel;
			funLastAssignToCells.Enabled = true;
			funLastAssignToColumn.Enabled = true;

			bool saveIgnoreCurrentCellChanges = ignoreCurrentCellChanges;
			ignoreCurrentCellChanges = true;
			try
			{
				if (metadata != null)
					UpdateSelectedCellsInEntities(dataGridView.SelectedCells, parameters);
				else
					UpdateSelectedCellsInExternalRows(dataGridView.SelectedCells, parameters);
			}
			finally
			{
				ignoreCurrentCellChanges = saveIgnoreCurrentCellChanges;
			}
		}

		/// <summary>
		/// For each selected cell it skips unwritable or unmapped columns, rows without a DataRow,
		/// and missing or read-only entities. It writes the value into the DataRow; if the text
		/// form differs from the entity attribute, it copies the value into the attribute and
		/// records the entity. All recorded entities are then applied in one undo step, as in
		/// UpdateLayerEntity. A null values dictionary writes DBNull to every cell.
		/// </summary>
		private void UpdateSelectedCellsInEntities(IList cells, Dictionary<int, object> values)
		{
			// Buscar las entidades modificadas y cambiar sus atributos
			var dgvrsModif = new Dictionary<int, IGeometryEntity>();
			foreach (DataGridViewCell cell in cells)
			{
				var colInfo = dataGridView.Columns[cell.ColumnIndex].Tag as ColumnInfo;
				// A column with no attribute in the layer metadata (-1) is skipped, as in
				// UpdateLayerEntity, so its grid cell is left as it is.
				if (colInfo == null || colInfo.ColumnType != ColumnType.Bounded || colInfo.SourceColumn.ReadOnly || colInfo.AttributeIndex == -1)
					continue;
				var row = GetDataRow(dataGridView.Rows[cell.RowIndex]);
				if (row == null)
					continue;

				object o = null;
				if (values != null && !values.TryGetValue(colInfo.BoundColumnIndex, out o))
					continue;

				if (o == null)
					o = DBNull.Value;

				try
				{
					var entity = GetEntity(row);
					if (entity == null || entity.ReadOnly)
						continue;

					row[colInfo.BoundColumnIndex] = o;

					var oAttrib = entity.Attributes[colInfo.AttributeIndex];
					var attrib1 = oAttrib == null ? string.Empty : oAttrib.ToString();
					// o is never null here, because null became DBNull, whose empty text matches a
					// null attribute, so clearing an already empty attribute records nothing.
					var attrib2 = o == null ? string.Empty : o.ToString();
					if (attrib1 == attrib2)
						continue;

					// Takes the value as the DataTable stored it, after the column-type
					// conversion, rather than o itself.
					entity.Attributes[colInfo.AttributeIndex] = row[colInfo.BoundColumnIndex];
					// Keyed by grid row, so an entity edited in several columns of the same row is
					// recorded once.
					dgvrsModif[cell.RowIndex] = entity;
				}
				catch (Exception ex)
				{
					ExceptionHandler.LogException(ex);
				}
			}
			if (dgvrsModif.Count == 0)
				return;

			var gvo = new GeometryEditOperations();
			foreach (var entity in dgvrsModif.Values)
			{
				gvo.Update(entity);
			}

			if (layer != null)
			{
				using (var step = Framework.UndoRedoManager.NewEditStep(MSG_ModifyAttribute))
				{
					if (!layer.PerformEditOperations(gvo, Framework.Notification))
					{
						step.Cancel();
						return;
					}
				}
			}
			else
				if (table != null)
				{
					using (var step = Framework.UndoRedoManager.NewEditStep(MSG_ModifyAttribute))
					{
						if (!PerformTableEditOperations(gvo, Framework.Notification))
						{
							step.Cancel();
							return;
						}
					}
				}

			UpdatedData(this, EventArgs.Empty);
		}

		/// <summary>
		/// Unlike the entity path, values must be non-null. Each cell's value goes into both the
		/// DataRow and its DataSourceRow by column name, and each changed row is sent to the
		/// provider once. No undo step is created.
		/// </summary>
		private void UpdateSelectedCellsInExternalRows(IList cells, Dictionary<int, object> values)
		{
			if (values == null)
				throw new ArgumentNullException("values");

			var ds = dataSourceQuery as DataSourceTable;
			if (ds == null)
				return;

			// Buscar las filas modificadas y cambiar sus valores
			var dgvrsModif = new Dictionary<int, DataSourceRow>();
			foreach (DataGridViewCell cell in cells)
			{
				var colInfo = dataGridView.Columns[cell.ColumnIndex].Tag as ColumnInfo;
				if (colInfo == null || colInfo.ColumnType != ColumnType.Bounded || colInfo.SourceColumn.ReadOnly)
					continue;

				var row = GetDataRow(dataGridView.Rows[cell.RowIndex]);
				if (row == null)
					continue;

				object o;
				if (!values.TryGetValue(colInfo.BoundColumnIndex, out o))
					continue;

				if (o == null)
					o = DBNull.Value;

				try
				{
					var outerRow = row[DsrColumn] as DataSourceRow;
					if (outerRow == null || outerRow.ReadOnly)
						continue;


					row[colInfo.BoundColumnIndex] = o;
					outerRow[colInfo.Column.ColumnName] = row[colInfo.BoundColumnIndex];
					dgvrsModif[cell.RowIndex] = outerRow;
				}
				catch (Exception ex)
				{
					ExceptionHandler.LogException(ex);
				}
			}
			if (dgvrsModif.Count == 0)
				return;

			foreach (var outerRow in dgvrsModif.Values)
			{
				ds.DataSource.Provider.UpdateValues(ds, outerRow);
			}

			UpdatedData(this, EventArgs.Empty);
		}

		#endregion

		#endregion

		#region Tag Uso: ControlDataViewer form

		#region Componentes autogenerados por asistentes

		/// <summary>
		/// Commits any pending cell edit, which raises CellEndEdit and so writes the value back to
		/// the target.
		/// </summary>
		public void EndEdit()
		{
			dataGridView.EndEdit();
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.dataGridView = new System.Windows.Forms.DataGridView();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.AllowUserToResizeRows = false;
			this.dataGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
			this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.dataGridView.GridColor = System.Drawing.Color.Silver;
			this.dataGridView.Location = new System.Drawing.Point(0, 0);
			this.dataGridView.MultiSelect = false;
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.ReadOnly = true;
			this.dataGridView.RowHeadersVisible = false;
			this.dataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.dataGridView.RowTemplate.Height = 20;
			this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.dataGridView.Size = new System.Drawing.Size(460, 157);
			this.dataGridView.TabIndex = 3;
			// 
			// ControlDataViewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.dataGridView);
			this.Name = "ControlDataViewer";
			this.Size = new System.Drawing.Size(460, 157);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		#endregion
	}
}
