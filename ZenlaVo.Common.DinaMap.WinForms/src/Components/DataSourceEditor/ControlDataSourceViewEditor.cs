/*
 * Edits a DataSourceView in a WinForms user control: the vector layer it applies to, its primary
 * table, its secondary (joined) tables and the ordered list of columns it exposes. SetView must be
 * called first. It stores the Document, View and serialization factory that the handlers read, and
 * binds two grids to array snapshots of View.SecondaryTables and View.Columns. Button handlers
 * change the View's lists directly and then rebind a fresh snapshot, so a grid row index always
 * equals the index into the matching View list. Cell events on the column grid apply per-row
 * rules, and an ErrorProvider marks an empty or unknown layer or primary table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor
{
    /// <summary>
    /// User control that changes the DataSourceView passed to SetView in place; it keeps no copy,
    /// so every edit is live on the caller's object.
    /// </summary>
    public class ControlDataSourceViewEditor : UserControl
    {
        #region translatable constants
        /// <summary>
        /// User-visible messages used by the confirmation, selection and error calls below; they
        /// are static and not readonly.
        /// </summary>
        static string MSG_PrimaryTableNotDefined = "No se ha definido la tabla principal de la consulta";
        static string MSG_SelectALayer = "Seleccione una capa";
        static string MSG_LayerDoesNotExist = "No existe la capa";
        static string MSG_SelectATable = "Seleccione una tabla";
        static string MSG_TableNotConfiguredInDataSource = "No se ha configurado en el DataSource la tabla";
        static string MSG_ConfirmDeletingSecondaryTable = "Confirme que desea borrar la tabla secundaria";
        static string MSG_TableSelection = "Selección de tabla";
        static string MSG_LayerSelection = "Selección de capa";
        static string MSG_ColumnSelection = "Selección de columna";
        static string MSG_SelectAColumn = "Seleccione una columna";
        static string MSG_ConfirmColumnDeletion = "Confirme que desea borrar las columnas seleccionadas";
        static string MSG_ConfirmAllColumnsDeletion = "Confirme que desea borrar todas las columnas";
        static string MSG_AttributeSelection = "Selección de atributos";
        static string MSG_SelectAAttribute = "Seleccione un atributo";
        static string MSG_NoAttribute = "No hay atributo";
        static string MSG_DoubleClickToAssignAttribute = "Pulse Doble-Click para asignar el atributo";
        #endregion

        /// <summary>
        /// Runs once, before the first instance is built or any message field is read, so the
        /// translation step sees the messages before they are shown.
        /// </summary>
        static ControlDataSourceViewEditor()
        {
            ZenlaVo.Common.Types.Helpers.TranslateMessages<ControlDataSourceViewEditor>();
        }

        /// <summary>
        /// Layer resolved by CheckLayerName or chosen in ChangeLayer; null when the layer name is
        /// empty or the document has no such layer. EditColumn refuses to run while it is null.
        /// </summary>
        VectorLayer layer;
        /// <summary>
        /// Holds the grid's index of columnFactor once SetDataSource has bound data. Before that it
        /// holds a preset negative value.
        /// </summary>
        int colIndexFactor; // para comprobar el tipo de la columna antes del evento BeginEdit
        /// <summary>
        /// Holds the grid's index of columnReadOnly, refreshed by both SetDataSource overloads
        /// after each rebind.
        /// </summary>
        int colIndexReadOnly; // para comprobar si la columna es ReadOnly antes del evento BeginEdit
        // cell style to show readonly cells
        readonly DataGridViewCellStyle cellStyleReadOnly;

        /// <summary>
        /// Set only by SetView; ChangeLayer lists its vector layers and CheckLayerName searches it,
        /// so both need SetView to have run.
        /// </summary>
        public Document Document { get; private set; }
        /// <summary>
        /// View being edited. Its Columns and SecondaryTables lists are the source of truth; the
        /// grids only show array copies of them.
        /// </summary>
        public DataSourceView View { get; private set; }
        /// <summary>
        /// Used by AddColumn to clone data-source columns, so the view gets its own column objects
        /// rather than the data source's.
        /// </summary>
        public IXmlSerializationFactory XmlSerializationFactory { get; private set; }

        /// <summary>
        /// Builds the designer controls, the shared read-only cell style and all event wiring. No
        /// view is bound until SetView is called.
        /// </summary>
        public ControlDataSourceViewEditor()
        {
            this.InitializeComponent();

            Util.Translate(this.dataGridView);
            Util.Translate(this.dataGridViewJoin);
            // preasigna los valores de los índices de las columnas 
            this.colIndexFactor = -6;
            this.colIndexReadOnly = -7;

            // create cell style
            this.cellStyleReadOnly = new DataGridViewCellStyle
            {
                BackColor = Color.Gainsboro,
                Font = this.dataGridView.Font,
                Alignment = DataGridViewContentAlignment.MiddleCenter
            };

            // datasource para columnAlignment
            this.columnAlignment.DataSource = Enum.GetValues(typeof(DataSourceColumnAlignment));

            #region Eventos del control
            // With auto-generation off, only the designer columns appear, and each reads its value
            // through its DataPropertyName. The join grid's second column has no property name and
            // is filled in dataGridViewJoin_CellFormatting.
            this.dataGridViewJoin.AutoGenerateColumns = false;
            // Both grids share one static handler that logs binding errors instead of throwing.
            this.dataGridViewJoin.DataError += DataError;
            this.dataGridViewJoin.CellFormatting += this.dataGridViewJoin_CellFormatting;
            this.dataGridViewJoin.CellContentClick += this.dataGridViewJoin_CellContentClick;

            // The column grid shows only the thirteen designer columns, bound by property name to
            // DataSourceColumn objects.
            this.dataGridView.AutoGenerateColumns = false;
            this.dataGridView.DataError += DataError;
            this.dataGridView.CellDoubleClick += this.dataGridView_CellDoubleClick;
            this.dataGridView.CellErrorTextNeeded += this.dataGridView_CellErrorTextNeeded;
            this.dataGridView.CellBeginEdit += this.dataGridView_CellBeginEdit;
            this.dataGridView.CellFormatting += this.dataGridView_CellFormatting;
            this.dataGridView.CellParsing += this.dataGridView_CellParsing;

            // Any assignment to textBoxPrimaryTable.Text, from code or from the user, re-runs the
            // primary-table check.
            this.textBoxPrimaryTable.TextChanged += delegate { this.CheckPrimaryTable(); };
            this.buttonChangeLayer.Click += delegate { this.ChangeLayer(); };
            this.buttonChangePrimaryTable.Click += delegate { this.ChangePrimaryTable(); };
            this.buttonAddTable.Click += delegate { this.AddSecondaryTable(); };
            this.buttonDeleteTable.Click += delegate { this.DeleteSecondaryTable(); };
            this.buttonUp.Click += delegate { this.ColumnUp(); };
            this.buttonDown.Click += delegate { this.ColumnDown(); };
            this.buttonAddColumn.Click += delegate { this.AddColumn(); };
            this.buttonDeleteColumn.Click += delegate { this.DeleteSelectedColumns(); };
            this.buttonDeleteAllColumns.Click += delegate { this.DeleteAllColumns(); };
            #endregion
        }

        #region Public methods
        /// <summary>
        /// Entry point: binds this control to a view. The grid is unbound first, so its
        /// SelectionChanged handler and cell events cannot read the new View through rows built
        /// from the previous one. Visibility then follows IsInternal. External sources show the
        /// Query and Atributo columns and the primary-table controls. Internal ones show only
        /// Buscar.
        /// </summary>
        public void SetView(Document document, DataSourceView view, IXmlSerializationFactory xmlSerializationFactory)
        {
            SetDataSource(null);

            this.Document = document;
            this.View = view;
            this.XmlSerializationFactory = xmlSerializationFactory;

            // Internal data sources are those whose primary table follows the layer name (see
            // ChangeLayer), which is why their primary-table controls are hidden.
            Boolean isInternal = this.View.DataSource.IsInternal;

            // control de acceso para columnas dependiendo si es externo o interno
            this.columnAttribute.Visible = !isInternal;
            this.columnQuery.Visible = !isInternal;
            this.columnSearchable.Visible = isInternal;

            this.textBoxLayerName.ReadOnly = true;
            this.textBoxLayerName.Text = view.LayerName;
            // Also sets the layer field, which EditColumn needs later.
            this.CheckLayerName();

            this.labelPrimaryTable.Visible = !isInternal;
            this.textBoxPrimaryTable.Visible = !isInternal;
            this.buttonChangePrimaryTable.Visible = !isInternal;
            this.textBoxPrimaryTable.ReadOnly = true;
            this.textBoxPrimaryTable.Text = view.Name;
            // Assigning a different Text already fired TextChanged and ran the check. When the
            // name is empty the box may already be empty, so no event fires and the check is
            // called here instead.
            if (String.IsNullOrEmpty(view.Name))
                this.CheckPrimaryTable();

            // ToArray gives the grid a snapshot. Row i here is View.SecondaryTables[i], which the
            // join grid handlers depend on.
            this.dataGridViewJoin.DataSource = this.View.SecondaryTables.ToArray();

            // Binds the columns and selects cell (0,0) when any row exists, then enables the
            // up/down buttons to match.
            this.SetDataSource(this.View.Columns.ToArray());

            this.ActiveControl = this.dataGridView;
        }
        #endregion

        #region Events handlers for DataGridView/dataGridViewJoin
        /// <summary>
        /// Column 1 of the join grid has no bound property. Its text is built here by joining the
        /// PrimaryColumn of each join column of that row's secondary table with ", ". For example,
        /// join columns with primary columns A and B show "A, B", and a table with no join columns
        /// shows an empty cell.
        /// </summary>
        private void dataGridViewJoin_CellFormatting(Object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex == -1)
                return;

            if (e.ColumnIndex == 1)
            {
                String text = String.Empty;
                foreach (DataSourceJoinColumn relation in View.SecondaryTables[e.RowIndex].JoinColumns)
                {
                    if (text != String.Empty)
                        text += ", ";
                    text += relation.PrimaryColumn;
                }
                e.Value = text;
                e.FormattingApplied = true;
            }
        }

        /// <summary>
        /// Column 2 is the "Cambiar" button column. Clicking it has already made that row current,
        /// and EditSecondaryTable reads the current row.
        /// </summary>
        private void dataGridViewJoin_CellContentClick(Object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1)
                return;

            if (e.ColumnIndex == 2)
                this.EditSecondaryTable();
        }

        /// <summary>
        /// Marks binding errors as handled so the grid does not throw, and logs them instead.
        /// </summary>
        private static void DataError(Object sender, DataGridViewDataErrorEventArgs e)
        {
            // evita error de índice al intentar acceder al dato de una columna que no existe en el grid
            e.ThrowException = false;
            ExceptionHandler.LogException(e.Exception);
        }
        #endregion

        #region Events handlers for DataGridView
        /// <summary>
        /// Index 4 is columnAttribute in the designer order. A double-click there opens the
        /// attribute picker for that row. The column is hidden for internal sources, so this path
        /// is only reachable for external ones.
        /// </summary>
        void dataGridView_CellDoubleClick(Object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1)
                return;

            if (e.ColumnIndex == 4)
                this.EditColumn(e.RowIndex);
        }

        /// <summary>
        /// Shows the grid's error icon on the attribute cell of any row marked Query that has no
        /// layer attribute. Otherwise it clears the error text, so the icon goes away as soon as an
        /// attribute is assigned.
        /// </summary>
        void dataGridView_CellErrorTextNeeded(Object sender, DataGridViewCellErrorTextNeededEventArgs e)
        {
            if (e.RowIndex == -1)
                return;

            if (e.ColumnIndex == 4) // columnAttribute
            {
                DataSourceColumn column = this.View.Columns[e.RowIndex];
                if (column.Query && String.IsNullOrEmpty(column.LayerAttributeName))
                {
                    e.ErrorText = MSG_NoAttribute + "\n" + MSG_DoubleClickToAssignAttribute;
                    return;
                }
                e.ErrorText = String.Empty;
            }
        }

        /// <summary>
        /// Cancels editing before it starts. The Factor cell is editable only when the column's
        /// type is numeric. The read-only checkbox cannot be changed for columns that are read-only
        /// in the data source.
        /// </summary>
        void dataGridView_CellBeginEdit(Object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.ColumnIndex == this.colIndexFactor) // columnLabelFactor
            {
                // si la columna no es numérica no se puede editar
                if (!ZenlaVo.Common.Types.Helpers.TypeIsNumeric(Util.GetSafeType(this.View.Columns[e.RowIndex])))
                    e.Cancel = true;
            }
            else if ((e.ColumnIndex == this.colIndexReadOnly) && this.View.Columns[e.RowIndex].DataSourceReadOnly) // columnDataSourceReadOnly
                e.Cancel = true;
        }

        /// <summary>
        /// Paints the cells that BeginEdit locks in the gray read-only style, except while they are
        /// selected so the selection colour still shows. A non-numeric Factor shows blank. A
        /// numeric Factor of 0 also shows blank: a stored 0.0 formats as "0" and is replaced with
        /// an empty string, while 1.5 shows "1.5".
        /// </summary>
        void dataGridView_CellFormatting(Object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex == -1)
                return;

            if (e.ColumnIndex == this.colIndexFactor) // columnFactor
            {
                // si la columna no es numérica la pinta de gris
                if (!ZenlaVo.Common.Types.Helpers.TypeIsNumeric(Util.GetSafeType(this.View.Columns[e.RowIndex])))
                {
                    if ((this.dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].State & DataGridViewElementStates.Selected) == 0) // si la celda no está seleccionada
                        e.CellStyle = this.cellStyleReadOnly;
                    e.Value = String.Empty;
                    e.FormattingApplied = true;
                }
                else if (e.Value.ToString() == "0")
                {
                    e.Value = String.Empty;
                    e.FormattingApplied = true;
                }
            }
            else if (e.ColumnIndex == this.colIndexReadOnly) // columnDataSourceReadOnly
            {
                if (this.View.Columns[e.RowIndex].DataSourceReadOnly)
                    if ((this.dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].State & DataGridViewElementStates.Selected) == 0) // si la celda no está seleccionada
                        e.CellStyle = this.cellStyleReadOnly;
            }
        }

        /// <summary>
        /// Counterpart of the formatting rule: clearing a Factor cell, or leaving it empty, stores
        /// 0.0 instead of failing to parse. A blank cell and a zero factor therefore mean the same
        /// thing.
        /// </summary>
        void dataGridView_CellParsing(Object sender, DataGridViewCellParsingEventArgs e)
        {
            if (e.ColumnIndex == this.colIndexFactor) // columnFactor
            {
                if (e.Value == null || e.Value == DBNull.Value || e.Value.ToString() == String.Empty)
                {
                    e.Value = 0.0;
                    e.ParsingApplied = true;
                }
            }
        }

        /// <summary>
        /// Attached only while a data source is bound. The SetDataSource overloads detach it during
        /// rebinding.
        /// </summary>
        void dataGridView_SelectionChanged(Object sender, EventArgs e)
        {
            this.SelectionChanged();
        }

        #endregion

        #region SetDataSources Helpers
        /// <summary>
        /// Rebinds and makes cell (0,0) current. Passing null just unbinds.
        /// </summary>
        private void SetDataSource(Object dataSource)
        {
            this.SetDataSource(dataSource, 0, 0);
        }

        /// <param name="rowIndex">Corresponds to the zero-based index of the selected cell.</param>
        /// <param name="colIndex">Corresponds to the zero-based index of the selected cell.</param>
        private void SetDataSource(Object dataSource, Int32 rowIndex, Int32 colIndex)
        {
            if (dataSource == null)
            {
                this.dataGridView.SelectionChanged -= this.dataGridView_SelectionChanged;
                this.dataGridView.DataSource = null;
                return;
            }

            this.dataGridView.SelectionChanged -= this.dataGridView_SelectionChanged;

            this.dataGridView.DataSource = dataSource;

            // preasigna los valores de los índices de las columnas 
            this.colIndexFactor = this.dataGridView.Columns.IndexOf(this.columnFactor);
            this.colIndexReadOnly = this.dataGridView.Columns.IndexOf(this.columnReadOnly);

            if (rowIndex < this.dataGridView.Rows.Count)
                this.dataGridView.CurrentCell = this.dataGridView.Rows[rowIndex].Cells[colIndex];

            this.dataGridView.SelectionChanged += this.dataGridView_SelectionChanged;

            this.SelectionChanged(); // para actualizar los botones
        }

        /// <param name="cells">Una lista de objetos que especifican las celdas que han de quedar marcadas.</param>
        private void SetDataSource(Object dataSource, List<CellInfo> cells)
        {
            if (dataSource == null)
            {
                this.dataGridView.SelectionChanged -= this.dataGridView_SelectionChanged;
                this.dataGridView.DataSource = null;
                return;
            }

            this.dataGridView.SelectionChanged -= this.dataGridView_SelectionChanged;

            this.dataGridView.DataSource = dataSource;

            // preasigna los valores de los índices de las columnas 
            this.colIndexFactor = this.dataGridView.Columns.IndexOf(this.columnFactor);
            this.colIndexReadOnly = this.dataGridView.Columns.IndexOf(this.columnReadOnly);

            this.dataGridView.ClearSelection();
            if (cells != null)
                foreach (CellInfo ci in cells)
                    this.dataGridView.Rows[ci.RowIndex].Cells[ci.ColumnIndex].Selected = true;

            this.dataGridView.SelectionChanged += this.dataGridView_SelectionChanged;

            this.SelectionChanged(); // para actualizar los botones
        }
        #endregion

        #region Methods for check input over errorProvider
        /// <summary>
        /// Validates the read-only layer box and refreshes the layer field at the same time. An
        /// empty name or an unknown layer leaves layer null and shows an error. A found layer
        /// clears the error.
        /// </summary>
        private void CheckLayerName()
        {
            TextBox textBox = this.textBoxLayerName;
            if (textBox.Text == String.Empty) // todas las vistas deben tener el nombre de capa
            {
                this.errorProvider.SetError(textBox, MSG_SelectALayer);
                this.layer = null;
                return;
            }

            this.layer = this.Document.SearchVectorLayer(textBox.Text);
            if (this.layer != null)
            {
                this.errorProvider.SetError(textBox, String.Empty);
            }
            else
            {
                // la capa no existe en el documento
                String err = MSG_LayerDoesNotExist + " " + textBox.Text; // no existe la capa
                this.errorProvider.SetError(textBox, err);
            }
        }

        /// <summary>
        /// Update from textBoxPrimaryTable
        /// </summary>
        private void CheckPrimaryTable()
        {
            TextBox textBox = this.textBoxPrimaryTable;
            if (textBox.Text == String.Empty) // todas las vistas deben tener la tabla principal
            {
                this.errorProvider.SetError(textBox, MSG_SelectATable);
                return;
            }

            if (this.ExistTable(this.View.Name))
            {
                this.errorProvider.SetError(textBox, String.Empty);
            }
            else
            {
                // no existe la tabla en el datasource
                String err = MSG_TableNotConfiguredInDataSource + " " + this.View.Name;
                this.errorProvider.SetError(textBox, err);
            }
        }
        #endregion

        #region For control 'View' and 'Data'
        /// <summary>
        /// Selecciona la capa a la que está asociada la consulta
        /// </summary>
        private void ChangeLayer()
        {
            // The list is materialised so the selection form receives an IList.
            var list = this.Document.VectorLayers.Where(vlayer => vlayer.LinkedLayer == null).OrderBy(vlayer => vlayer.LayerName).ToList();

            VectorLayer selected = (VectorLayer)SelectLayerFromList(list);
            if (selected == null)
                return;
            this.layer = selected;

            String name = this.layer.LayerName;

            this.textBoxLayerName.Text = name;
            this.errorProvider.SetError(this.textBoxLayerName, String.Empty);

            this.View.LayerName = name;

            if (this.View.DataSource.IsInternal)
            {
                this.View.Name = name;
                this.textBoxPrimaryTable.Text = name;
            }

            this.View.Columns.Clear(); // las columnas ya no son válidas
            this.SetDataSource(this.View.Columns.ToArray());
        }

        /// <summary>
        /// Elige la tabla principal de la consulta
        /// </summary>
        private void ChangePrimaryTable()
        {
            string value = SelectTableFromList(this.GetAllTables());
            if (!String.IsNullOrEmpty(value))
            {
                this.View.Name = value;
                this.textBoxPrimaryTable.Text = value;
            }
        }

        /// <summary>
        /// Añade una tabla secundaria
        /// </summary>
        private void AddSecondaryTable()
        {
            DataSourceSecondaryTable item = new DataSourceSecondaryTable();
            using (FormSecondaryTableEditor form = new FormSecondaryTableEditor())
            {
                if (form.Edit(this.Document, this.View, item))
                {
                    this.dataGridViewJoin.ClearSelection();
                    this.dataGridViewJoin.DataSource = null;
                    this.View.AddSecondaryTable(item);
                    this.dataGridViewJoin.DataSource = this.View.SecondaryTables.ToArray();
                }
            }
        }

        /// <summary>
        /// Edita los parámetros de una tabla secundaria
        /// </summary>
        private void EditSecondaryTable()
        {
            if (this.dataGridViewJoin.CurrentCell == null || this.dataGridViewJoin.CurrentCell.RowIndex == -1)
                return;

            DataSourceSecondaryTable item = this.View.SecondaryTables[this.dataGridViewJoin.CurrentCell.RowIndex];
            using (FormSecondaryTableEditor form = new FormSecondaryTableEditor())
            {
                if (form.Edit(this.Document, this.View, item))
                    this.dataGridViewJoin.Refresh();
            }
        }

        /// <summary>
        /// Borra una tabla secundaria con sus columnas
        /// </summary>
        private void DeleteSecondaryTable()
        {
            if (this.dataGridViewJoin.CurrentCell == null || this.dataGridViewJoin.CurrentCell.RowIndex == -1)
                return;

            DataSourceSecondaryTable item = this.View.SecondaryTables[this.dataGridViewJoin.CurrentCell.RowIndex];
            if (Util.OKCancelMsg(MSG_ConfirmDeletingSecondaryTable + " " + item.Name))
            {
                this.dataGridViewJoin.ClearSelection();
                this.dataGridViewJoin.DataSource = null;
                View.RemoveSecondaryTable(item);
                this.dataGridViewJoin.DataSource = this.View.SecondaryTables.ToArray();

                Boolean exec = false;
                for (Int32 i = View.Columns.Count - 1; i >= 0; i--)
                    if (String.Compare(this.View.Columns[i].TableName, item.Name, true) == 0)
                    {
                        this.View.Columns.RemoveAt(i);
                        exec = true;
                    }

                if (exec)
                    this.SetDataSource(this.View.Columns.ToArray());
            }
        }

        /// <summary>
        /// ordenado alfabéticamente
        /// </summary>
        private List<String> GetAllTables()
        {
            List<String> tables = new List<String>(View.DataSource.Provider.GetTables()); // ordenada
            tables.AddRange(View.DataSource.Provider.GetViews()); // no está ordenada
            tables.Sort();

            return tables;
        }

        /// <summary>
        /// Comprueba si el nombre de tabla está en la lista 
        /// </summary>
        private Boolean ExistTable(String name)
        {
            List<String> tables = this.GetAllTables();
            return tables.Contains(name);
        }

        /// <summary>
        /// Muestra un List en un FormSelectString
        /// </summary>
        private static String SelectTableFromList(IList list)
        {
            return (String)FormSelectString.Select(MSG_TableSelection, MSG_SelectATable, list, null);
        }

         /// <summary>
        /// Muestra un List en un FormSelectString
        /// </summary>
        private static Object SelectLayerFromList(IList list)
        {
            return FormSelectString.Select(MSG_LayerSelection, MSG_SelectALayer, list, null);
        }

        /// <summary>
        /// Actualiza los botones si hay cambio de selección en el grid
        /// </summary>
        private void SelectionChanged()
        {
            this.AdjustUpDownButtons();
        }

        /// <summary>
        /// Adjust enabled status for Up/Down buttons
        /// </summary>
        private void AdjustUpDownButtons()
        {
            Boolean enabledUp = false;
            Boolean enabledDown = false;
            if (this.View != null)
            {
                DataGridViewSelectionInfoHelper selection = new DataGridViewSelectionInfoHelper(this.dataGridView.SelectedCells);
                if (selection.Rows != null)
                {
                    enabledUp = (selection.Rows[0] > 0);
                    enabledDown = (selection.Rows[selection.Rows.Count - 1] < View.Columns.Count - 1);
                }
            }
            this.buttonUp.Enabled = enabledUp;
            this.buttonDown.Enabled = enabledDown;
        }

        /// <summary>
        /// Añade una o varias columnas al grid
        /// </summary>
        private void AddColumn()
        {
            if (String.IsNullOrEmpty(this.View.Name)) // la tabla principal es obligatoria
            {
                Util.CriticalError(MSG_PrimaryTableNotDefined);
                return;
            }

            // obtiene la lista de columnas de todas las tablas de la consulta
            List<String> all = new List<String>();
            this.AddColumnsForTable(all, this.View.Name);
            this.View.SecondaryTables.ForEach(table => this.AddColumnsForTable(all, table.Name));

            // elimina las que ya están en el grid
            foreach (DataSourceColumn column in this.View.Columns)
                all.Remove(column.TableName + "." + column.Name);

            using (FormSelectCheckedString form = new FormSelectCheckedString())
            {
                form.Text = MSG_ColumnSelection;
                form.Label = MSG_SelectAColumn;
                form.SetList(all);
                if (form.ShowDialog() != DialogResult.OK)
                    return;

                foreach (Object item in form.CheckedItems)
                {
                    // el string item está formado por el nombre de la tabla y el nombre de columna
                    String[] pair = ((String)item).Split('.');
                    String tableName = pair[0];
                    String colName = pair[1];

                    DataSourceColumn column = View.DataSource.GetTable(tableName).Columns[colName];
                    // This writes to the data source's own column object before cloning, so the
                    // clone carries the table name.
                    column.TableName = tableName;
                    DataSourceColumn clone = XmlSerializationFactory.Clone(column);
                    clone.DataSourceReadOnly = column.DataSourceReadOnly;
                    this.View.Columns.Add(clone);
                }

                // actualiza el grid
                this.SetDataSource(this.View.Columns.ToArray());
            }
        }

        /// <summary>
        /// Añade a la lista los nombres de las columnas de la tabla especificada
        /// </summary>
        private void AddColumnsForTable(ICollection<String> list, String tableName)
        {
            DataSourceTable table = this.View.DataSource.GetTable(tableName);
            foreach (DataSourceColumn column in table.Columns)
            {
                column.TableName = tableName;
                list.Add(table.Name + "." + column.Name);
            }
        }

        /// <summary>
        /// Borra las columnas selecionadas
        /// </summary>
        private void DeleteSelectedColumns()
        {
            DataGridViewSelectionInfoHelper selection = new DataGridViewSelectionInfoHelper(this.dataGridView.SelectedCells);
            if (selection.Rows == null || selection.Rows.Count == 0)
                return;

            if (!Util.YesNoMsg(MSG_ConfirmColumnDeletion)) return;

            for (Int32 i = selection.Rows.Count - 1; i >= 0; i--)
                this.View.Columns.RemoveAt(selection.Rows[i]);

            this.SetDataSource(this.View.Columns.ToArray());
        }

        /// <summary>
        /// Borra todas las columnas del grid
        /// </summary>
        private void DeleteAllColumns()
        {
            if (Util.YesNoMsg(MSG_ConfirmAllColumnsDeletion))
            {
                this.View.Columns.Clear();
                this.SetDataSource(this.View.Columns.ToArray());
            }
        }

        /// <summary>
        /// Irradia las filas hacia arriba
        /// </summary>
        private void ColumnUp()
        {
            DataGridViewSelectionInfoHelper selection = new DataGridViewSelectionInfoHelper(this.dataGridView.SelectedCells);
            if (selection.Rows == null || selection.Rows[0] == 0) // la primera fila no se mueve
                return;

            foreach (Int32 item in selection.Rows)
                this.View.MoveColumn(item, item - 1);

            foreach (CellInfo cell in selection.Cells)
                cell.RowIndex--;

            this.SetDataSource(this.View.Columns.ToArray(), selection.Cells);
        }

        /// <summary>
        /// Irradia las columnas hacia abajo
        /// </summary>
        private void ColumnDown()
        {
            DataGridViewSelectionInfoHelper selection = new DataGridViewSelectionInfoHelper(this.dataGridView.SelectedCells);
            if (selection.Rows == null || selection.Rows[selection.Rows.Count - 1] >= this.View.Columns.Count - 1) // la última fila no se mueve
                return;

            // empieza por el final para no sobrescribir los cambios
            for (Int32 i = selection.Rows.Count - 1; i >= 0; i--)
            {
                Int32 item = selection.Rows[i];
                this.View.MoveColumn(item, item + 1);
            }

            foreach (CellInfo cell in selection.Cells)
                cell.RowIndex++;

            this.SetDataSource(this.View.Columns.ToArray(), selection.Cells);
        }

        /// <summary>
        /// Selecciona el atributo de la capa que corresponde a la columna seleccionada
        /// </summary>
        private void EditColumn(Int32 index)
        {
            if (this.layer == null)
            {
                Util.CriticalError(MSG_SelectALayer);
                return;
            }

            DataSourceColumn column = this.View.Columns[index];
            String name = SelectAttribute(this.layer.Metadata, column.LayerAttributeName);
            if (String.IsNullOrEmpty(name))
                return;

            column.LayerAttributeName = name;
            // actualiza el grid
            this.dataGridView.Refresh();
        }

        /// <summary>
        /// Lists the layer's attribute infos and preselects the current one when there is one. It
        /// returns the chosen attribute's name, or null on cancel or when no AttributeInfo is
        /// selected.
        /// </summary>
        private static String SelectAttribute(LayerMetadata metadata, String defaultItem)
        {
            using (FormSelectString form = new FormSelectString())
            {
                form.Text = MSG_AttributeSelection;
                form.Label = MSG_SelectAAttribute;
                form.DataSource = metadata.AttributeInfos;
                if (!String.IsNullOrEmpty(defaultItem))
                    form.SelectedItem = GetAttributeInfo(metadata, defaultItem);
                if (form.ShowDialog() != DialogResult.OK)
                    return null;
                AttributeInfo result = form.SelectedItem as AttributeInfo;
                return (result != null) ? result.Name : null;
            }
        }

        /// <summary>
        /// Looks an attribute up by name so the picker can preselect it; what TryGetAttributeInfo
        /// returns for an unknown name decides what is preselected.
        /// </summary>
        private static AttributeInfo GetAttributeInfo(LayerMetadata metadata, String columnName)
        {
            return metadata.TryGetAttributeInfo(columnName);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Owns the ErrorProvider and ToolTip so that Dispose releases them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the component container only on explicit disposal, then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The AddRange order set here fixes the grid column indices used as literals in the
        /// handlers. In the join grid, index 1 is the joined-column text and index 2 is the button.
        /// In the column grid, index 4 is columnAttribute. Reordering the columns requires updating
        /// those literals; Factor and ReadOnly are found by IndexOf instead.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlDataSourceViewEditor));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.labelLayerName = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.textBoxLayerName = new System.Windows.Forms.TextBox();
            this.textBoxPrimaryTable = new System.Windows.Forms.TextBox();
            this.buttonDeleteAllColumns = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.buttonDown = new System.Windows.Forms.Button();
            this.buttonUp = new System.Windows.Forms.Button();
            this.buttonDeleteColumn = new System.Windows.Forms.Button();
            this.buttonAddColumn = new System.Windows.Forms.Button();
            this.buttonAddTable = new System.Windows.Forms.Button();
            this.buttonDeleteTable = new System.Windows.Forms.Button();
            this.buttonChangeLayer = new System.Windows.Forms.Button();
            this.buttonChangePrimaryTable = new System.Windows.Forms.Button();
            this.labelPrimaryTable = new System.Windows.Forms.Label();
            this.dataGridViewJoin = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnChangeSecondaryTable = new System.Windows.Forms.DataGridViewButtonColumn();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.columnTable = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnCaption = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnQuery = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnAttribute = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnDataType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnReadOnly = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnVisible = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnSearchable = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnWidth = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnAlignment = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.columnFormat = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnFactor = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewJoin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // labelLayerName
            // 
            this.labelLayerName.Location = new System.Drawing.Point(17, 22);
            this.labelLayerName.Name = "labelLayerName";
            this.labelLayerName.Size = new System.Drawing.Size(208, 13);
            this.labelLayerName.TabIndex = 0;
            this.labelLayerName.Text = "Capa a la que se aplica la consulta";
            this.labelLayerName.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(17, 204);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(122, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Columnas de la consulta";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // textBoxLayerName
            // 
            this.errorProvider.SetIconAlignment(this.textBoxLayerName, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.textBoxLayerName.Location = new System.Drawing.Point(246, 18);
            this.textBoxLayerName.Name = "textBoxLayerName";
            this.textBoxLayerName.Size = new System.Drawing.Size(211, 20);
            this.textBoxLayerName.TabIndex = 1;
            // 
            // textBoxPrimaryTable
            // 
            this.errorProvider.SetIconAlignment(this.textBoxPrimaryTable, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.textBoxPrimaryTable.Location = new System.Drawing.Point(246, 44);
            this.textBoxPrimaryTable.Name = "textBoxPrimaryTable";
            this.textBoxPrimaryTable.Size = new System.Drawing.Size(211, 20);
            this.textBoxPrimaryTable.TabIndex = 4;
            // 
            // buttonDeleteAllColumns
            // 
            this.buttonDeleteAllColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeleteAllColumns.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources._095;
            this.buttonDeleteAllColumns.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteAllColumns.Location = new System.Drawing.Point(708, 358);
            this.buttonDeleteAllColumns.Name = "buttonDeleteAllColumns";
            this.buttonDeleteAllColumns.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDeleteAllColumns.Size = new System.Drawing.Size(28, 24);
            this.buttonDeleteAllColumns.TabIndex = 16;
            this.buttonDeleteAllColumns.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonDeleteAllColumns, "Borra todas las columnas");
            this.buttonDeleteAllColumns.UseVisualStyleBackColor = true;
            // 
            // buttonDown
            // 
            this.buttonDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDown.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.arrow_down;
            this.buttonDown.Location = new System.Drawing.Point(708, 266);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(28, 24);
            this.buttonDown.TabIndex = 13;
            this.toolTip.SetToolTip(this.buttonDown, "Mueve hacia abajo las columnas seleccionadas");
            this.buttonDown.UseVisualStyleBackColor = true;
            // 
            // buttonUp
            // 
            this.buttonUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUp.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.arrow_up;
            this.buttonUp.Location = new System.Drawing.Point(708, 238);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(28, 24);
            this.buttonUp.TabIndex = 12;
            this.toolTip.SetToolTip(this.buttonUp, "Mueve hacia arriba las columnas seleccionadas");
            this.buttonUp.UseVisualStyleBackColor = true;
            // 
            // buttonDeleteColumn
            // 
            this.buttonDeleteColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeleteColumn.Image = ((System.Drawing.Image)(resources.GetObject("buttonDeleteColumn.Image")));
            this.buttonDeleteColumn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteColumn.Location = new System.Drawing.Point(708, 330);
            this.buttonDeleteColumn.Name = "buttonDeleteColumn";
            this.buttonDeleteColumn.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDeleteColumn.Size = new System.Drawing.Size(28, 24);
            this.buttonDeleteColumn.TabIndex = 15;
            this.buttonDeleteColumn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonDeleteColumn, "Borra las columnas seleccionadas");
            this.buttonDeleteColumn.UseVisualStyleBackColor = true;
            // 
            // buttonAddColumn
            // 
            this.buttonAddColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddColumn.Image = ((System.Drawing.Image)(resources.GetObject("buttonAddColumn.Image")));
            this.buttonAddColumn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddColumn.Location = new System.Drawing.Point(708, 302);
            this.buttonAddColumn.Name = "buttonAddColumn";
            this.buttonAddColumn.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonAddColumn.Size = new System.Drawing.Size(28, 24);
            this.buttonAddColumn.TabIndex = 14;
            this.buttonAddColumn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonAddColumn, "Añade una nueva columna");
            this.buttonAddColumn.UseVisualStyleBackColor = true;
            // 
            // buttonAddTable
            // 
            this.buttonAddTable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddTable.Image = ((System.Drawing.Image)(resources.GetObject("buttonAddTable.Image")));
            this.buttonAddTable.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddTable.Location = new System.Drawing.Point(708, 109);
            this.buttonAddTable.Name = "buttonAddTable";
            this.buttonAddTable.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonAddTable.Size = new System.Drawing.Size(28, 24);
            this.buttonAddTable.TabIndex = 7;
            this.buttonAddTable.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonAddTable, "Añade una tabla secundaria");
            this.buttonAddTable.UseVisualStyleBackColor = true;
            // 
            // buttonDeleteTable
            // 
            this.buttonDeleteTable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeleteTable.Image = ((System.Drawing.Image)(resources.GetObject("buttonDeleteTable.Image")));
            this.buttonDeleteTable.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteTable.Location = new System.Drawing.Point(708, 137);
            this.buttonDeleteTable.Name = "buttonDeleteTable";
            this.buttonDeleteTable.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDeleteTable.Size = new System.Drawing.Size(28, 24);
            this.buttonDeleteTable.TabIndex = 9;
            this.buttonDeleteTable.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonDeleteTable, "Borra la tabla secundaria seleccionada");
            this.buttonDeleteTable.UseVisualStyleBackColor = true;
            // 
            // buttonChangeLayer
            // 
            this.buttonChangeLayer.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.pencil;
            this.buttonChangeLayer.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonChangeLayer.Location = new System.Drawing.Point(463, 18);
            this.buttonChangeLayer.Name = "buttonChangeLayer";
            this.buttonChangeLayer.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonChangeLayer.Size = new System.Drawing.Size(28, 20);
            this.buttonChangeLayer.TabIndex = 2;
            this.buttonChangeLayer.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonChangeLayer, "Cambia la capa");
            this.buttonChangeLayer.UseVisualStyleBackColor = true;
            // 
            // buttonChangePrimaryTable
            // 
            this.buttonChangePrimaryTable.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.pencil;
            this.buttonChangePrimaryTable.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonChangePrimaryTable.Location = new System.Drawing.Point(463, 44);
            this.buttonChangePrimaryTable.Name = "buttonChangePrimaryTable";
            this.buttonChangePrimaryTable.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonChangePrimaryTable.Size = new System.Drawing.Size(28, 20);
            this.buttonChangePrimaryTable.TabIndex = 5;
            this.buttonChangePrimaryTable.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonChangePrimaryTable, "Cambia la tabla principal de la consulta");
            this.buttonChangePrimaryTable.UseVisualStyleBackColor = true;
            // 
            // labelPrimaryTable
            // 
            this.labelPrimaryTable.Location = new System.Drawing.Point(17, 48);
            this.labelPrimaryTable.Name = "labelPrimaryTable";
            this.labelPrimaryTable.Size = new System.Drawing.Size(208, 13);
            this.labelPrimaryTable.TabIndex = 3;
            this.labelPrimaryTable.Text = "Tabla principal";
            this.labelPrimaryTable.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // dataGridViewJoin
            // 
            this.dataGridViewJoin.AllowUserToAddRows = false;
            this.dataGridViewJoin.AllowUserToDeleteRows = false;
            this.dataGridViewJoin.AllowUserToResizeRows = false;
            this.dataGridViewJoin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewJoin.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dataGridViewJoin.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridViewJoin.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewJoin.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2,
            this.columnChangeSecondaryTable});
            this.dataGridViewJoin.GridColor = System.Drawing.Color.Silver;
            this.dataGridViewJoin.Location = new System.Drawing.Point(14, 91);
            this.dataGridViewJoin.MultiSelect = false;
            this.dataGridViewJoin.Name = "dataGridViewJoin";
            this.dataGridViewJoin.RowHeadersWidth = 22;
            this.dataGridViewJoin.RowTemplate.Height = 20;
            this.dataGridViewJoin.Size = new System.Drawing.Size(688, 87);
            this.dataGridViewJoin.TabIndex = 6;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn1.DataPropertyName = "Name";
            this.dataGridViewTextBoxColumn1.FillWeight = 40F;
            this.dataGridViewTextBoxColumn1.HeaderText = "Tablas secundarias";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn1.ToolTipText = "Nombre de la tabla";
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn2.FillWeight = 60F;
            this.dataGridViewTextBoxColumn2.HeaderText = "Columnas";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn2.ToolTipText = "Columnas que forman la unión";
            // 
            // columnChangeSecondaryTable
            // 
            this.columnChangeSecondaryTable.HeaderText = "";
            this.columnChangeSecondaryTable.Name = "columnChangeSecondaryTable";
            this.columnChangeSecondaryTable.ReadOnly = true;
            this.columnChangeSecondaryTable.Text = "Cambiar";
            this.columnChangeSecondaryTable.ToolTipText = "Cambiar la tabla";
            this.columnChangeSecondaryTable.UseColumnTextForButtonValue = true;
            this.columnChangeSecondaryTable.Width = 60;
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnTable,
            this.columnName,
            this.columnCaption,
            this.columnQuery,
            this.columnAttribute,
            this.columnDataType,
            this.columnReadOnly,
            this.columnVisible,
            this.columnSearchable,
            this.columnWidth,
            this.columnAlignment,
            this.columnFormat,
            this.columnFactor});
            this.dataGridView.GridColor = System.Drawing.Color.Silver;
            this.dataGridView.Location = new System.Drawing.Point(14, 220);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowHeadersWidth = 22;
            this.dataGridView.RowTemplate.Height = 20;
            this.dataGridView.Size = new System.Drawing.Size(688, 206);
            this.dataGridView.TabIndex = 11;
            // 
            // columnTable
            // 
            this.columnTable.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnTable.DataPropertyName = "TableName";
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightGray;
            this.columnTable.DefaultCellStyle = dataGridViewCellStyle1;
            this.columnTable.FillWeight = 25F;
            this.columnTable.HeaderText = "Tabla";
            this.columnTable.Name = "columnTable";
            this.columnTable.ReadOnly = true;
            // 
            // columnName
            // 
            this.columnName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnName.DataPropertyName = "Name";
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.LightGray;
            this.columnName.DefaultCellStyle = dataGridViewCellStyle2;
            this.columnName.FillWeight = 25F;
            this.columnName.HeaderText = "Columna";
            this.columnName.Name = "columnName";
            this.columnName.ReadOnly = true;
            this.columnName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnName.ToolTipText = "Nombre de la columna en la tabla";
            // 
            // columnCaption
            // 
            this.columnCaption.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnCaption.DataPropertyName = "Caption";
            this.columnCaption.FillWeight = 25F;
            this.columnCaption.HeaderText = "Título";
            this.columnCaption.Name = "columnCaption";
            this.columnCaption.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnCaption.ToolTipText = "Título de la columna en el panel de datos";
            // 
            // columnQuery
            // 
            this.columnQuery.DataPropertyName = "Query";
            this.columnQuery.HeaderText = "Query";
            this.columnQuery.Name = "columnQuery";
            this.columnQuery.ToolTipText = "Determina si la columna participa en la selección";
            this.columnQuery.Width = 40;
            // 
            // columnAttribute
            // 
            this.columnAttribute.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnAttribute.DataPropertyName = "LayerAttributeName";
            this.columnAttribute.FillWeight = 25F;
            this.columnAttribute.HeaderText = "Atributo";
            this.columnAttribute.Name = "columnAttribute";
            this.columnAttribute.ReadOnly = true;
            this.columnAttribute.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnAttribute.ToolTipText = "Nombre del atributo en la capa";
            // 
            // columnDataType
            // 
            this.columnDataType.DataPropertyName = "TypeName";
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.Gainsboro;
            this.columnDataType.DefaultCellStyle = dataGridViewCellStyle3;
            this.columnDataType.HeaderText = "Tipo de datos";
            this.columnDataType.Name = "columnDataType";
            this.columnDataType.ReadOnly = true;
            this.columnDataType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnDataType.Width = 80;
            // 
            // columnReadOnly
            // 
            this.columnReadOnly.DataPropertyName = "ReadOnly";
            this.columnReadOnly.HeaderText = "Sólo lectura";
            this.columnReadOnly.Name = "columnReadOnly";
            this.columnReadOnly.ToolTipText = "Determina si se pueden modificar los valores del atributo";
            this.columnReadOnly.Width = 68;
            // 
            // columnVisible
            // 
            this.columnVisible.DataPropertyName = "Visible";
            this.columnVisible.HeaderText = "Visible";
            this.columnVisible.Name = "columnVisible";
            this.columnVisible.ToolTipText = "Determina si la columna es visible";
            this.columnVisible.Width = 40;
            // 
            // columnSearchable
            // 
            this.columnSearchable.DataPropertyName = "Searchable";
            this.columnSearchable.HeaderText = "Buscar";
            this.columnSearchable.Name = "columnSearchable";
            this.columnSearchable.ToolTipText = "Determina si la columna se puede utilizar en las búsquedas dentro de la capa";
            this.columnSearchable.Width = 40;
            // 
            // columnWidth
            // 
            this.columnWidth.DataPropertyName = "Width";
            this.columnWidth.HeaderText = "Ancho";
            this.columnWidth.Name = "columnWidth";
            this.columnWidth.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnWidth.ToolTipText = "Ancho de la columna";
            this.columnWidth.Width = 40;
            // 
            // columnAlignment
            // 
            this.columnAlignment.DataPropertyName = "Alignment";
            this.columnAlignment.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.Nothing;
            this.columnAlignment.HeaderText = "Alineación";
            this.columnAlignment.Name = "columnAlignment";
            this.columnAlignment.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.columnAlignment.ToolTipText = "Tipo de alineación en el panel de datos";
            this.columnAlignment.Width = 60;
            // 
            // columnFormat
            // 
            this.columnFormat.DataPropertyName = "Format";
            this.columnFormat.HeaderText = "Formato";
            this.columnFormat.Name = "columnFormat";
            this.columnFormat.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnFormat.ToolTipText = "Formato de presentación de los valores";
            this.columnFormat.Width = 70;
            // 
            // columnFactor
            // 
            this.columnFactor.DataPropertyName = "Factor";
            this.columnFactor.HeaderText = "Factor";
            this.columnFactor.Name = "columnFactor";
            this.columnFactor.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnFactor.ToolTipText = "Multiplicador para el valor de la columna";
            this.columnFactor.Width = 50;
            // 
            // ControlDataSourceViewEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.textBoxPrimaryTable);
            this.Controls.Add(this.textBoxLayerName);
            this.Controls.Add(this.buttonDown);
            this.Controls.Add(this.buttonUp);
            this.Controls.Add(this.buttonDeleteAllColumns);
            this.Controls.Add(this.buttonDeleteColumn);
            this.Controls.Add(this.buttonDeleteTable);
            this.Controls.Add(this.buttonChangePrimaryTable);
            this.Controls.Add(this.buttonChangeLayer);
            this.Controls.Add(this.buttonAddTable);
            this.Controls.Add(this.buttonAddColumn);
            this.Controls.Add(this.dataGridViewJoin);
            this.Controls.Add(this.labelPrimaryTable);
            this.Controls.Add(this.labelLayerName);
            this.Controls.Add(this.label4);
            this.MinimumSize = new System.Drawing.Size(740, 390);
            this.Name = "ControlDataSourceViewEditor";
            this.Size = new System.Drawing.Size(744, 429);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewJoin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelLayerName;
        private System.Windows.Forms.Label label4;
        /// <summary>
        /// Shows the layer and primary-table validation messages next to their boxes, with the icon
        /// on the left.
        /// </summary>
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Button buttonDeleteAllColumns;
        private System.Windows.Forms.Button buttonDeleteColumn;
        private System.Windows.Forms.Button buttonAddColumn;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Button buttonDown;
        private System.Windows.Forms.Button buttonUp;
        private System.Windows.Forms.Label labelPrimaryTable;
        private System.Windows.Forms.TextBox textBoxLayerName;
        private System.Windows.Forms.Button buttonChangeLayer;
        private System.Windows.Forms.TextBox textBoxPrimaryTable;
        private System.Windows.Forms.Button buttonChangePrimaryTable;
        /// <summary>
        /// Shows one row per View.SecondaryTables entry; single selection, no add or delete by the
        /// user.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridViewJoin;
        private System.Windows.Forms.Button buttonDeleteTable;
        private System.Windows.Forms.Button buttonAddTable;
        /// <summary>
        /// Shows one row per View.Columns entry. Multi-select is allowed, and the move and delete
        /// actions work on the selected rows.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewButtonColumn columnChangeSecondaryTable;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnTable;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnCaption;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnQuery;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnAttribute;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnDataType;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnReadOnly;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnVisible;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnSearchable;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnWidth;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnAlignment;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFormat;
        /// <summary>
        /// Found by IndexOf after each bind and stored in colIndexFactor.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFactor;
        #endregion
    }
}
