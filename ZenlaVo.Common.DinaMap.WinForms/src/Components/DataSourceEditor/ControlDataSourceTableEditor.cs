/*
 * Edits one DataSourceTable inside a user control: its table and layer names, an optional extra
 * SQL filter, and its list of column definitions shown in a grid. SetTable must run first; it
 * stores the Document and Table that every other method reads. The grid is always bound to an
 * array copy of Table.Columns, so each action (add, delete, move, change table) changes
 * Table.Columns and then rebinds through SetDataSource. The layer-name box's TextChanged handler
 * resolves the shared layer and metadata fields, which EditColumn, ChangeTableAndLayer and
 * CheckDataIsOK rely on. The grid's cell handlers find the Factor and ReadOnly columns through
 * indexes that each binding recomputes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.WinControls;
using System.Windows.Forms;

namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor {
    public partial class ControlDataSourceTableEditor : UserControl {
        #region Error Messages

        /// <summary>
        /// Static and not readonly, so these texts can be reassigned after their initializers run,
        /// before any instance uses them.
        /// </summary>
        static string MSG_SelectALayer = "Seleccione una capa";
        static string MSG_LayerDoesNotExist = "No existe la capa";
        static string MSG_SelectATable = "Seleccione una tabla";
        static string MSG_ColumnSelection = "Selección de columna";
        static string MSG_SelectAColumn = "Seleccione una columna";
        static string MSG_ConfirmColumnDeletion = "Confirme que desea borrar las columnas seleccionadas";
        static string MSG_AttributeSelection = "Selección de atributos";
        static string MSG_SelectAAttribute = "Seleccione un atributo";
        static string MSG_NoAttribute = "No hay atributo";
        static string MSG_DoubleClickToAssignAttribute = "Pulse Doble-Click para asignar el atributo";
        static string MSG_AllColumnsInUse = "Todas las columnas de la tablas están en uso";
        static string MSG_ConfirmAllAttributesDeletion = "Confirme que desea borrar todos los atributos";
        #endregion

        #region Constructor
        /// <summary>
        /// Runs once per type, after the message initializers above and before the first instance
        /// is built.
        /// </summary>
        static ControlDataSourceTableEditor() {
            Helpers.TranslateMessages<ControlDataSourceTableEditor>();
        }

        public ControlDataSourceTableEditor() {
            InitializeComponent();
            Util.Translate(dataGridView);
            // Values below -1 match no ColumnIndex an event can carry (the row header is -1), so
            // the Factor and ReadOnly cell handlers do nothing until SetDataSource stores the real
            // positions.
            colIndexFactor = -6;
            colIndexReadOnly = -7;

            // Gray, centered style that CellFormatting gives to unselected cells the user cannot
            // edit in the Factor and ReadOnly columns.
            cellStyleReadOnly = new DataGridViewCellStyle() {
                BackColor = System.Drawing.Color.Gainsboro,
                Font = dataGridView.Font,
                Alignment = DataGridViewContentAlignment.MiddleCenter
            };

            // The combo cells take their items from the enum values, so a bound Alignment value
            // outside the enum raises DataError, which is logged and swallowed.
            columnAlignment.DataSource = Enum.GetValues(typeof(DataSourceColumnAlignment));

            // Only the designer columns are shown; each is filled through its DataPropertyName
            // from the bound DataSourceColumn objects.
            dataGridView.AutoGenerateColumns = false;
            dataGridView.DataError += DataError;
            dataGridView.CellDoubleClick += CellDoubleClick;
            dataGridView.CellErrorTextNeeded += CellErrorTextNeeded;
            dataGridView.CellBeginEdit += CellBeginEdit;
            dataGridView.CellFormatting += CellFormatting;
            dataGridView.CellParsing += CellParsing;

            // These fire whenever the text changes, including when SetTable and
            // ChangeTableAndLayer assign it, so validation and the layer lookup also run on
            // programmatic updates.
            textBoxTableName.TextChanged += (a, c) => CheckTableName();
            textBoxLayerName.TextChanged += (a, c) => CheckLayerName();
            textBoxWhereCriteria.TextChanged += (a, c) => WhereCriteriaChanged();
        }
        #endregion

        #region Public Properties
        public Document Document { get; private set; }
        public DataSourceTable Table { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Document and Table are stored before any text box is filled, because the TextChanged
        /// handlers read both. Setting Text raises no event when the text does not change, so an
        /// empty name that was already empty is checked explicitly below.
        /// </summary>
        public void SetTable(Document document, DataSourceTable table) {
            SetDataSource(null);
            Document = document;
            Table = table;

            // Internal sources hide the external table, filter, read-only and attribute controls;
            // the Searchable column is shown only for them.
            var internalTable = Table.DataSource.IsInternal;

            labelTableName.Visible = !internalTable;
            textBoxTableName.Visible = !internalTable;
            buttonChangeTableAndLayer.Visible = !internalTable;
            checkBoxReadOnly.Visible = !internalTable;
            labelWhereCriteria.Visible = !internalTable;
            textBoxWhereCriteria.Visible = !internalTable;

            columnQuery.Visible = !internalTable;
            columnLayerAttributeName.Visible = !internalTable;
            columnSearchable.Visible = internalTable;
            buttonEdit.Visible = !internalTable;

            textBoxTableName.ReadOnly = true;
            textBoxTableName.Text = table.Name;

            if(String.IsNullOrEmpty(table.Name))
                CheckTableName();

            textBoxLayerName.ReadOnly = true;
            textBoxLayerName.Text = table.LayerName;

            if(String.IsNullOrEmpty(table.LayerName))
                CheckLayerName();


            // When the text differs this raises TextChanged, which writes the trimmed text back
            // into Table.WhereCriteria.
            textBoxWhereCriteria.Text = table.WhereCriteria;
            // Display only: the box shows the table's flag and cannot be changed here.
            checkBoxReadOnly.Checked = Table.ReadOnly;
            checkBoxReadOnly.Enabled = false;

            ActiveControl = dataGridView;
            // Binds a fresh array of the columns and, if any exist, makes the first cell current.
            SetDataSource(Table.Columns.ToArray());
        }

        /// <summary>
        /// Returns false only when the table name is blank or whitespace. For internal sources with
        /// known metadata it also forces ReadOnly on every column that is read-only in the data
        /// source or whose attribute is read-only, a surface or a perimeter; other columns keep
        /// their flag. ToList materializes the query so List.ForEach can apply the change.
        /// </summary>
        public bool CheckDataIsOK() {
            if(String.IsNullOrWhiteSpace(textBoxTableName.Text))
                return false;

            if(metadata != null && Table.DataSource.IsInternal) {
                Table.Columns.Select(column => new {
                        column,
                        info = metadata.TryGetAttributeInfo(column.Name)
                })
                .Where(t => t.column.DataSourceReadOnly ||
                    (t.info != null && (t.info.ReadOnly || t.info.IsSurface || t.info.IsPerimeter))
                ).Select(t => t.column)
                .ToList().ForEach(column => column.ReadOnly = true);
            }

            return true;
        }
        #endregion

        #region Events
        private void buttonChangeTableAndLayer_Click(object sender, EventArgs e) {
            ChangeTableAndLayer();
        }

        /// <summary>
        /// Stops the grid from throwing on binding or conversion errors and only logs the
        /// exception.
        /// </summary>
        static void DataError(object sender, DataGridViewDataErrorEventArgs e) {
            e.ThrowException = false;
            ExceptionHandler.LogException(e.Exception);
        }

        /// <summary>
        /// Index 3 is the Attribute column (fourth in the designer's column list); double-clicking
        /// a data row there opens the attribute picker, while header clicks (row -1) are ignored.
        /// </summary>
        void CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
            if(e.RowIndex != -1 && e.ColumnIndex == 3)
                EditColumn(e.RowIndex);
        }

        /// <summary>
        /// Grid rows map one to one onto Table.Columns because the grid is bound to a copy of that
        /// list in the same order. A row gets an error icon on the Attribute cell when it takes
        /// part in the query but has no layer attribute.
        /// </summary>
        void CellErrorTextNeeded(object sender, DataGridViewCellErrorTextNeededEventArgs e) {
            if(e.RowIndex == -1)
                return;

            if(e.ColumnIndex == 3) {
                var column = Table.Columns[e.RowIndex];

                if(column.Query && string.IsNullOrEmpty(column.LayerAttributeName)) {
                    e.ErrorText = MSG_NoAttribute + "\n" + MSG_DoubleClickToAssignAttribute;
                    return;
                }

                e.ErrorText = string.Empty;
            }
        }

        /// <summary>
        /// Factor can be edited only for numeric column types, and the ReadOnly flag is locked when
        /// the data source itself marks the column read-only.
        /// </summary>
        void CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e) {
            if(e.ColumnIndex == colIndexFactor) {
                if(!Helpers.TypeIsNumeric(Util.GetSafeType(Table.Columns[e.RowIndex])))
                    e.Cancel = true;
            } else if(e.ColumnIndex == colIndexReadOnly) {
                if(Table.Columns[e.RowIndex].DataSourceReadOnly)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// For non-numeric columns the Factor cell is shown blank and gray unless selected; for
        /// numeric ones a stored factor whose text is "0" is shown blank, e.g. 0 shows as empty and
        /// 1.5 as 1.5.
        /// </summary>
        void CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
            if(e.ColumnIndex == colIndexFactor) {
                if(!Helpers.TypeIsNumeric(Util.GetSafeType(Table.Columns[e.RowIndex]))) {
                    if((dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].State & DataGridViewElementStates.Selected) == 0)
                        e.CellStyle = cellStyleReadOnly;

                    e.Value = string.Empty;
                    e.FormattingApplied = true;
                } else if(e.Value.ToString() == "0") {
                    e.Value = string.Empty;
                    e.FormattingApplied = true;
                }
            } else if(e.ColumnIndex == colIndexReadOnly) {
                if(Table.Columns[e.RowIndex].DataSourceReadOnly &&
                    (dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].State & DataGridViewElementStates.Selected) == 0
                ) {
                    e.CellStyle = cellStyleReadOnly;
                }
            }
        }

        /// <summary>
        /// Reverses the blank display above: an empty Factor entry is stored as a boxed double 0
        /// instead of failing to parse.
        /// </summary>
        void CellParsing(object sender, DataGridViewCellParsingEventArgs e) {
            if(e.ColumnIndex == colIndexFactor) {
                if(e.Value == null || e.Value == DBNull.Value || e.Value.ToString() == string.Empty) {
                    e.Value = (double) 0;
                    e.ParsingApplied = true;
                }
            }
        }

        /// <summary>
        /// Subscribed only inside SetDataSource, after each binding has finished.
        /// </summary>
        void DataGridViewSelectionChanged(object sender, EventArgs e) {
            SelectionChanged();
        }

        void buttonAddColumn_Click(object sender, EventArgs e) {
            AddColumn();
        }

        /// <summary>
        /// Uses the row of the current cell, whatever its column.
        /// </summary>
        void buttonEdit_Click(object sender, EventArgs e) {
            if(dataGridView.CurrentCell != null)
                EditColumn(dataGridView.CurrentCell.RowIndex);
        }

        void buttonDeleteColumn_Click(object sender, EventArgs e) {
            DeleteSelectedColumns();
        }

        void buttonDeleteAllColumns_Click(object sender, EventArgs e) {
            DeleteAllColumns();
        }

        void buttonUp_Click(object sender, EventArgs e) {
            ColumnUp();
        }

        void buttonDown_Click(object sender, EventArgs e) {
            ColumnDown();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Rebinds and makes the first cell of the first row current when there are rows.
        /// </summary>
        void SetDataSource(object dataSource) {
            SetDataSource(dataSource, 0, 0);
        }

        /// <summary>
        /// The selection handler is detached while binding so intermediate selection changes skip
        /// AdjustUpDownButtons; detaching before attaching keeps a single subscription across
        /// repeated calls. A null source only unbinds and leaves the handler off. An empty array
        /// gives zero rows, so the selection is cleared and both move buttons end disabled.
        /// </summary>
        void SetDataSource(object dataSource, int rowIndex, int colIndex) {
            if(dataSource == null) {
                dataGridView.SelectionChanged -= DataGridViewSelectionChanged;
                dataGridView.DataSource = null;
            } else {
                dataGridView.SelectionChanged -= DataGridViewSelectionChanged;

                dataGridView.DataSource = dataSource;
                colIndexFactor = dataGridView.Columns.IndexOf(columnFactor);
                colIndexReadOnly = dataGridView.Columns.IndexOf(columnReadOnly);

                if(rowIndex != -1 && rowIndex < dataGridView.Rows.Count)
                    dataGridView.CurrentCell = dataGridView.Rows[rowIndex].Cells[colIndex];
                else
                    dataGridView.ClearSelection();

                dataGridView.SelectionChanged += DataGridViewSelectionChanged;
                SelectionChanged();
            }
        }


        /// <summary>
        /// Restores a multi-cell selection after rows are moved; callers pass cell positions
        /// already shifted to the rows' new indexes. The selection is cleared first because binding
        /// sets its own current cell.
        /// </summary>
        void SetDataSource(object dataSource, List<CellInfo> cells) {
            if(dataSource == null) {
                dataGridView.SelectionChanged -= DataGridViewSelectionChanged;
                dataGridView.DataSource = null;
            } else {
                dataGridView.SelectionChanged -= DataGridViewSelectionChanged;

                dataGridView.DataSource = dataSource;
                colIndexFactor = dataGridView.Columns.IndexOf(columnFactor);
                colIndexReadOnly = dataGridView.Columns.IndexOf(columnReadOnly);

                dataGridView.ClearSelection();

                if(cells != null)
                    cells.ForEach(c => dataGridView.Rows[c.RowIndex].Cells[c.ColumnIndex].Selected = true);

                dataGridView.SelectionChanged += DataGridViewSelectionChanged;
                SelectionChanged();
            }
        }

        /// <summary>
        /// Flags only a truly empty name; a whitespace name passes here but fails CheckDataIsOK.
        /// </summary>
        void CheckTableName() {
            if(textBoxTableName.Text == string.Empty)
                errorProvider.SetError(textBoxTableName, MSG_SelectATable);
            else
                errorProvider.SetError(textBoxTableName, string.Empty);
        }

        /// <summary>
        /// An empty name clears layer and flags an error. A matching vector layer supplies
        /// metadata. Otherwise, for internal sources, table metadata from the document is accepted
        /// with layer left null; if that also fails, the error names the missing layer.
        /// </summary>
        void CheckLayerName() {
            if(textBoxLayerName.Text == string.Empty) {
                errorProvider.SetError(textBoxLayerName, MSG_SelectALayer);
                layer = null;
                return;
            }

            layer = Document.SearchVectorLayer(textBoxLayerName.Text);

            if(layer != null) {
                metadata = layer.Metadata;
                errorProvider.SetError(textBoxLayerName, string.Empty);
            } else {
                if(Table.DataSource.IsInternal) {
                    metadata = Document.GetTableMetadata(textBoxLayerName.Text);

                    if(metadata != null) {
                        errorProvider.SetError(textBoxLayerName, string.Empty);
                        return;
                    }
                }

                string errorMessage = MSG_LayerDoesNotExist + " " + textBoxLayerName.Text;
                errorProvider.SetError(textBoxLayerName, errorMessage);
            }
        }

        /// <summary>
        /// Runs on every keystroke, so the table always holds the trimmed current text.
        /// </summary>
        void WhereCriteriaChanged() {
            Table.WhereCriteria = textBoxWhereCriteria.Text.Trim();
        }

        void SelectionChanged() {
            AdjustUpDownButtons();
        }

        /// <summary>
        /// Treats Rows[0] as the topmost and the last entry as the bottommost selected row. Example
        /// with 5 columns and rows 0 and 2 selected: up is false (0 is not &gt; 0) and down is true
        /// (2 &lt; 4).
        /// </summary>
        void AdjustUpDownButtons() {
            var up = false;
            var down = false;

            if(Table != null) {
                var helper = new DataGridViewSelectionInfoHelper(dataGridView.SelectedCells);

                if(helper.Rows != null) {
                    up = helper.Rows[0] > 0;
                    down = helper.Rows[helper.Rows.Count - 1] < Table.Columns.Count - 1;
                }
            }

            buttonUp.Enabled = up;
            buttonDown.Enabled = down;
        }

        /// <summary>
        /// The new column copies the provider's read-only flag into both flags, so CellBeginEdit
        /// later locks its ReadOnly cell when the flag is true. Internal sources map the attribute
        /// to the column's own name; numeric and DateTime columns get right alignment and width 80.
        /// </summary>
        void AddColumn() {
            var columnInfo = SelectColumnName();

            if(columnInfo != null) {
                var column = Table.AddColumn(columnInfo.Name, string.Empty);
                column.ReadOnly = columnInfo.ReadOnly;
                column.DataSourceReadOnly = columnInfo.ReadOnly;
                column.LayerAttributeName = (Table.DataSource.IsInternal) ? columnInfo.Name : string.Empty;
                column.TypeName = columnInfo.DataType.Name;

                if(Helpers.TypeIsNumeric(columnInfo.DataType) || columnInfo.DataType == typeof(DateTime)) {
                    column.Alignment = DataSourceColumnAlignment.Right;
                    column.Width = 80;
                }

                SetDataSource(Table.Columns.ToArray());
            }
        }

        /// <summary>
        /// Internal sources are read through the layer name, external ones through the table name.
        /// Columns the table already holds are filtered out, and null is returned when none are
        /// left or the dialog is not confirmed.
        /// </summary>
        ColumnInfo SelectColumnName() {
            var tableName = Table.Name;

            if(Table.DataSource.IsInternal)
                tableName = Table.LayerName;

            var columns = new List<ColumnInfo>();

            foreach(var item in Table.DataSource.Provider.GetColumns(tableName))
                if(Table.Columns.TryIndexOf(item.Name) == -1)
                    columns.Add(item);

            if(columns.Count == 0) {
                Util.InfoMsg(MSG_AllColumnsInUse);
                return null;
            }

            columns.Sort();

            using(var formSelectString = new FormSelectString()) {
                formSelectString.Text = MSG_ColumnSelection;
                formSelectString.Label = MSG_SelectAColumn;
                formSelectString.DisplayMember = "Name";
                formSelectString.DataSource = columns;
                var result = formSelectString.ShowDialog();

                // Processes pending window messages before the selection is returned.
                Application.DoEvents();

                if(result != DialogResult.OK) {
                    return null;
                } else {
                    return (ColumnInfo) formSelectString.SelectedItem;
                }
            }
        }

        /// <summary>
        /// Needs a resolved vector layer; an internal table that matched only document metadata has
        /// layer null and stops here. A cancelled or empty choice leaves the attribute unchanged;
        /// otherwise Refresh repaints, since the grid shows the same column objects and needs no
        /// rebinding.
        /// </summary>
        void EditColumn(int index) {
            if(layer == null) {
                Util.CriticalError(MSG_SelectALayer);
                return;
            }

            var column = Table.Columns[index];
            string edited = SelectAttribute(layer.Metadata, column.LayerAttributeName);

            if(!string.IsNullOrEmpty(edited)) {
                column.LayerAttributeName = edited;
                dataGridView.Refresh();
            }
        }

        /// <summary>
        /// Walks the row list from its last entry to its first, so with ascending rows {1, 3} row 3
        /// is removed before row 1 and the earlier removal cannot shift the later index.
        /// </summary>
        void DeleteSelectedColumns() {
            var helper = new DataGridViewSelectionInfoHelper(dataGridView.SelectedCells);

            if(helper.Rows == null || helper.Rows.Count == 0)
                return;

            if(!Util.YesNoMsg(MSG_ConfirmColumnDeletion))
                return;

            for(int i = helper.Rows.Count - 1; i >= 0; i--)
                Table.Columns.RemoveAt(helper.Rows[i]);

            SetDataSource(Table.Columns.ToArray());
        }

        void DeleteAllColumns() {
            if(Util.YesNoMsg(MSG_ConfirmAllAttributesDeletion)) {
                Table.Columns.Clear();
                SetDataSource(Table.Columns.ToArray());
            }
        }

        /// <summary>
        /// Assigning the text boxes triggers CheckLayerName, which resolves layer and metadata
        /// before the null check. With no vector layer the new names are kept but the columns are
        /// left as they were.
        /// </summary>
        void ChangeTableAndLayer() {
            string tableName, layerName;

            if(!GetTableAndLayer(out tableName, out layerName))
                return;

            textBoxTableName.Text = tableName;
            textBoxLayerName.Text = layerName;
            Table.Name = tableName;
            Table.LayerName = layerName;

            if(layer == null) {
                //No seguimos
                return;
            }

            SetDataSource(null);
            // Snapshot of the old columns, read after the list is cleared so existing objects and
            // their settings can be reused.
            var oldcols = Table.Columns.ToArray();

            Table.Columns.Clear();

            // Rebuilds the list in provider order: matching old columns are reused, new names get
            // new columns, and columns the provider no longer reports are dropped. Type and both
            // read-only flags are reset from the provider, and the attribute name comes from
            // metadata or is cleared.
            foreach(var item in Table.DataSource.Provider.GetColumns(tableName)) {
                var column = GetColumn(oldcols, item.Name);
                var info = GetAttributeInfo(metadata, item.Name);

                if(column != null) {
                    Table.Columns.Add(column);
                } else {
                    column = Table.AddColumn(item.Name);
                }

                if(info == null) {
                    column.LayerAttributeName = string.Empty;
                } else {
                    column.LayerAttributeName = info.Name;
                    column.CodeList = info.CodeList;
                }

                column.TypeName = item.DataType.Name;
                column.ReadOnly = item.ReadOnly;
                column.DataSourceReadOnly = item.ReadOnly;

                if(Helpers.TypeIsNumeric(item.DataType) || item.DataType == typeof(DateTime)) {
                    column.Alignment = DataSourceColumnAlignment.Right;
                    column.Width = 80;
                }
            }

            SetDataSource(Table.Columns.ToArray());
        }

        /// <summary>
        /// The dialog is disposed on return; false means the user did not confirm a choice.
        /// </summary>
        bool GetTableAndLayer(out string tableName, out string layerName) {
            using(FormSelectTableAndLayer dlg = new FormSelectTableAndLayer()) {
                return dlg.Edit(Document, Table, out tableName, out layerName);
            }
        }

        /// <summary>
        /// First case-insensitive match, e.g. "ID" finds a column named "id"; null when none
        /// matches.
        /// </summary>
        static DataSourceColumn GetColumn(IEnumerable<DataSourceColumn> cols, string columnName) {
            foreach(var item in cols)
                if(string.Compare(columnName, item.Name, true) == 0)
                    return item;

            return null;
        }

        static AttributeInfo GetAttributeInfo(LayerMetadata metadata, string columnName) {
            return metadata.TryGetAttributeInfo(columnName);
        }

        /// <summary>
        /// Preselects the current attribute when there is one; returns null on cancel or when the
        /// selection is not an AttributeInfo.
        /// </summary>
        static string SelectAttribute(LayerMetadata metadata, string defaultItem) {
            using(var dlg = new FormSelectString()) {
                dlg.Text = MSG_AttributeSelection;
                dlg.Label = MSG_SelectAAttribute;
                dlg.DataSource = metadata.AttributeInfos;

                if(!string.IsNullOrEmpty(defaultItem))
                    dlg.SelectedItem = GetAttributeInfo(metadata, defaultItem);

                if(dlg.ShowDialog() != DialogResult.OK)
                    return null;

                var item = dlg.SelectedItem as AttributeInfo;
                return (item == null) ? null : item.Name;
            }
        }

        /// <summary>
        /// Each selected row moves up one place, top first, so rows 1 and 2 become 0 and 1 in their
        /// old order. Cell positions are shifted by the same amount so the same cells stay selected
        /// after rebinding.
        /// </summary>
        void ColumnUp() {
            var helper = new DataGridViewSelectionInfoHelper(dataGridView.SelectedCells);

            if(helper.Rows == null || helper.Rows[0] == 0)
                return;

            foreach(var row in helper.Rows)
                Table.Columns.Move(row, row - 1);

            foreach(var cell in helper.Cells)
                cell.RowIndex--;

            SetDataSource(Table.Columns.ToArray(), helper.Cells);
        }

        /// <summary>
        /// Iterates bottom up so a moved row never lands on a selected row not yet moved; with 5
        /// columns and rows 2 and 3 selected, row 3 moves to 4 and then row 2 to 3.
        /// </summary>
        void ColumnDown() {
            var helper = new DataGridViewSelectionInfoHelper(dataGridView.SelectedCells);

            if(helper.Rows == null || helper.Rows[helper.Rows.Count - 1] >= Table.Columns.Count - 1)
                return;

            for(int i = helper.Rows.Count - 1; i >= 0; i--) {
                var row = helper.Rows[i];
                Table.Columns.Move(row, row + 1);
            }

            foreach(var cell in helper.Cells)
                cell.RowIndex++;

            SetDataSource(Table.Columns.ToArray(), helper.Cells);
        }
        #endregion

        #region Private Vars
        /// <summary>
        /// Grid positions of the Factor and ReadOnly columns, recomputed on each binding.
        /// </summary>
        int colIndexFactor;
        int colIndexReadOnly;
        readonly DataGridViewCellStyle cellStyleReadOnly;
        /// <summary>
        /// Vector layer and metadata last resolved by CheckLayerName from the layer-name box.
        /// </summary>
        VectorLayer layer;
        LayerMetadata metadata;
        #endregion
    }
}
