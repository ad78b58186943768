/*
 * Modal dialog for choosing the secondary table of a query and pairing columns from the view's
 * table with columns from that secondary table. Edit stores the document, view and secondary
 * table, then binds the grid to an array copy of the join columns. The table button, add and
 * delete buttons and grid button cells all change that same secondary table object in place. After
 * changes to the join column list, the grid is detached and bound again to a fresh copy. Column
 * lookups and table checks query the view's data source provider each time. Validation is shown
 * through the error provider and the grid's per-cell error text.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

using ZenlaVo.Common;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.WinControls;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;

namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor
{
    public partial class FormSecondaryTableEditor : Form
    {
        public Document Document { get; private set; }
        public DataSourceView View { get; private set; }
        public DataSourceSecondaryTable SecondaryTable { get; private set; }

        public FormSecondaryTableEditor()
        {
            InitializeComponent();
            // The designer leaves this component's Parent null, so it is attached here once the
            // controls exist.
            persistWindowState1.Parent = this;
            Helpers.Translate(this);
            Util.Translate(this.dataGridView);

            // Without this, the grid would add its own columns for the bound objects' properties.
            // With it, only the four designer columns appear, bound through their PrimaryColumn
            // and SecondaryColumn property names.
            this.dataGridView.AutoGenerateColumns = false;
            this.dataGridView.DataError += dataGridView_DataError;
            this.dataGridView.CellErrorTextNeeded += dataGridView_CellErrorTextNeeded;
            this.dataGridView.CellContentClick += dataGridView_CellContentClick;

            this.buttonChangedSecondaryTable.Click += (a, c) => ChangeSecondaryTable();
            this.buttonAddJoinColumn.Click += (a, c) => AddJoinColumn();
            this.buttonDeleteJoinColumn.Click += (a, c) => DeleteJoinColumn();
        }


        /// <summary>
        /// Returns true only when the dialog closes with OK. The edits are made directly on the
        /// passed objects, and nothing here undoes them on cancel.
        /// </summary>
        public bool Edit(Document document, DataSourceView view, DataSourceSecondaryTable secondaryTable)
        {
            this.Document = document;
            this.View = view;
            this.SecondaryTable = secondaryTable;

            textBoxPrimaryTable.Text = view.Name;
            textBoxSecondaryTable.Text = secondaryTable.Name;
            CheckSecondaryTable();

            // ToArray binds a copy. Later changes to the list show only after the grid is bound
            // again, while edits to an item's properties show on Refresh.
            dataGridView.DataSource = SecondaryTable.JoinColumns.ToArray();

            // With no primary table name, focus starts on the secondary table box; otherwise it
            // starts on the grid.
            this.ActiveControl = (string.IsNullOrEmpty(view.Name)) ? (Control)textBoxSecondaryTable : dataGridView;
            return this.ShowDialog() == DialogResult.OK;
        }

        void CheckSecondaryTable()
        {
            string error = string.Empty;
            var textBox = textBoxSecondaryTable;

            // An empty box and an unknown table give different messages. Passing an empty string
            // to SetError removes the icon.
            if (textBox.Text == string.Empty)
            {
                error = MSG_SelectATable;
            }
            else if (!ExistTable(SecondaryTable.Name))
            {
                error = MSG_TableNotFound + " " + SecondaryTable.Name;
            }
            errorProvider.SetError(textBox, error);
        }

        void ChangeSecondaryTable()
        {
            var list = GetAllTables();
            string selected = SelectTableFromList(list);
            if (!string.IsNullOrEmpty(selected))
            {
                // The grid is detached first so it does not read the join columns while they are
                // being changed.
                dataGridView.DataSource = null;
                foreach (DataSourceJoinColumn c in SecondaryTable.JoinColumns)
                {
                    // Secondary column names missing from the new table are cleared, and the
                    // others are kept. For example, with "Id" and "Code" where the new table has
                    // only "Id", the result is "Id" and "".
                    if (!ExistColumn(selected, c.SecondaryColumn)) c.SecondaryColumn = string.Empty;
                }
                SecondaryTable.Name = selected;

                textBoxSecondaryTable.Text = SecondaryTable.Name;
                CheckSecondaryTable();

                dataGridView.DataSource = SecondaryTable.JoinColumns.ToArray();
            }
        }
        
        void AddJoinColumn()
        {
            dataGridView.ClearSelection();
            dataGridView.DataSource = null;
            // The new join column appears only once the grid is bound to a new array.
            SecondaryTable.AddJoinColumn();
            dataGridView.DataSource = SecondaryTable.JoinColumns.ToArray();
        }

        void DeleteJoinColumn()
        {
            // With no current cell, there is no row to delete.
            if (dataGridView.CurrentCell == null) return;

            // No me gusta pero de otro modo no es posible conservar la selección.
            DataSourceJoinColumn column = this.SecondaryTable.JoinColumns[dataGridView.CurrentCell.RowIndex];
            dataGridView.ClearSelection();
            dataGridView.DataSource = null;
            SecondaryTable.DeleteJoinColumn(column);
            dataGridView.DataSource = SecondaryTable.JoinColumns.ToArray();
        }

        /// <summary>
        /// Setting ThrowException to false stops the grid's own error dialog. The exception goes to
        /// the shared handler instead.
        /// </summary>
        static void dataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
            ExceptionHandler.HandleException(e.Exception);
        }

        void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // A row index of -1 is the header row.
            if (e.RowIndex == -1) return;

            // Grid rows map to JoinColumns by position, which holds because the grid is bound to a
            // copy of that same list in the same order.
            var column = this.SecondaryTable.JoinColumns[e.RowIndex];
            if (column == null) return;

            // The indexes follow the designer's column order: 0 primary text, 1 primary button, 2
            // secondary text, 3 secondary button.
            if (e.ColumnIndex == 1/*primary*/)
            {
                AddPrimaryColumn(column);
            }
            else if (e.ColumnIndex == 3/*secondary*/)
            {
                AddSecondaryColumn(column);
            }
        }


        void AddPrimaryColumn(DataSourceJoinColumn column)
        {
            // Every row's primary column counts as used, including this row's own value. That
            // value is therefore not offered again.
            List<string> usedColumns = new List<string>();
            foreach (DataSourceJoinColumn c in this.SecondaryTable.JoinColumns)
            {
                usedColumns.Add(c.PrimaryColumn);
            }

            // Obtener todas las columnas de la tabla de la consulta y eliminar las ya usadas
            string selected = GetColumn(View.Name, usedColumns);

            if (!string.IsNullOrEmpty(selected))
            {
                column.PrimaryColumn = selected;
                // Si existe la columna en la tabla secundaria, es posible 
                // que el usuario quiera definirla como columna secundaria
                if (ExistColumn(this.SecondaryTable.Name, selected))
                {
                    column.SecondaryColumn = selected;
                }
                dataGridView.Refresh();
                return;
            }
        }

        void AddSecondaryColumn(DataSourceJoinColumn column)
        {
            // With no secondary table, there are no columns to offer.
            if (string.IsNullOrEmpty(this.SecondaryTable.Name)) return;

            List<string> usedColumns = new List<string>();
            foreach (DataSourceJoinColumn c in this.SecondaryTable.JoinColumns)
            {
                usedColumns.Add(c.SecondaryColumn);
            }

            // Obtener todas las columnas de la tabla secundaria y eliminar las ya usadas
            string selected = GetColumn(this.SecondaryTable.Name, usedColumns);
            if (!string.IsNullOrEmpty(selected))
            {
                column.SecondaryColumn = selected;
                dataGridView.Refresh();
                return;
            }
        }

        void dataGridView_CellErrorTextNeeded(object sender, DataGridViewCellErrorTextNeededEventArgs e)
        {
            if (e.RowIndex == -1) return;

            // The grid raises this for each cell it draws with errors, so these checks run again
            // on every repaint.
            DataSourceJoinColumn column = this.SecondaryTable.JoinColumns[e.RowIndex];
            if (column == null) return;

            // Columna principal
            if (e.ColumnIndex == 0)
            {
                if (string.IsNullOrEmpty(this.View.Name))
                {
                    e.ErrorText = MSG_UndefinedPrimaryTable;
                    // Besides setting text, this hides or shows the selector button column. A
                    // missing table hides the buttons.
                    columnSelectPrimaryColumn.Visible = false;
                    return;
                }

                columnSelectPrimaryColumn.Visible = true;
                if (string.IsNullOrEmpty(column.PrimaryColumn))
                {
                    e.ErrorText = MSG_UndefinedPrimaryColumn;
                    return;
                }

                if (!ExistColumn(this.View.Name, column.PrimaryColumn))
                {
                    e.ErrorText = MSG_ColumnDoesNotExist + " " + this.View.Name + "." + column.PrimaryColumn;
                    return;
                }
            }

            // Columna secundaria
            else if (e.ColumnIndex == 2)
            {
                if (string.IsNullOrEmpty(this.SecondaryTable.Name))
                {
                    e.ErrorText = MSG_UndefinedSecondaryTable;
                    columnSelectSecondaryColumn.Visible = false;
                    return;
                }

                columnSelectSecondaryColumn.Visible = true;
                if (string.IsNullOrEmpty(column.SecondaryColumn))
                {
                    e.ErrorText = MSG_UndefinedSecondaryColumn;
                    return;
                }

                if (!ExistColumn(this.SecondaryTable.Name, column.SecondaryColumn))
                {
                    e.ErrorText = MSG_ColumnDoesNotExist + " " + this.SecondaryTable.Name + "." + column.SecondaryColumn;
                    return;
                }
            }

            // Button cells and valid cells reach here with an empty error text, which clears any
            // earlier error.
            e.ErrorText = string.Empty;
        }

        void buttonAccept_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, so ShowDialog in Edit returns OK.
            DialogResult = DialogResult.OK;
        }
        
        private List<string> GetAllTables()
        {
            // Tables and views are merged into one sorted list, so a view name also passes
            // ExistTable.
            List<string> list = new List<string>(this.View.DataSource.Provider.GetTables());
            list.AddRange(this.View.DataSource.Provider.GetViews());
            list.Sort();
            return list;
        }

        string GetColumn(string table, IEnumerable<string> actualColumns)
        {
            // Every call asks the provider for the table's columns again; nothing is cached.
            ColumnInfo[] columns = this.View.DataSource.Provider.GetColumns(table);
            List<string> list = new List<string>();
            foreach (ColumnInfo c in columns)
            {
                list.Add(c.Name);
            }
            list.Sort();

            // Eliminar las columnas que ya existen
            foreach (string c in actualColumns)
            {
                // Remove deletes only the first match. Names that are not in the list, such as an
                // empty string, are ignored.
                list.Remove(c);
            }
            // A cancelled selection gives null, which callers treat like an empty string.
            return (string)SelectColumnFromList(list);
        }

        private bool ExistTable(string name)
        {
            var list = GetAllTables();
            return list.Contains(name);
        }

        private bool ExistColumn(string name, string column)
        {
            ColumnInfo[] columns = this.View.DataSource.Provider.GetColumns(name);
            List<string> list = new List<string>();
            foreach (ColumnInfo c in columns)
            {
                list.Add(c.Name);
            }
            list.Sort();
            // List Contains compares strings by exact, case-sensitive match, so "ID" does not
            // match "Id".
            return list.Contains(column);
        }

        private static string SelectTableFromList(IList list)
        {
            using (FormSelectString form = new FormSelectString())
            {
                form.Text = MSG_TableSelection;
                form.Label = MSG_SelectATable;
                form.SetList(list);
                // Null means the user cancelled. The form is disposed on either path by the using
                // block.
                if (form.ShowDialog() == DialogResult.OK) return (string)form.SelectedItem;
                return null;
            }
        }

        private static object SelectColumnFromList(IList list)
        {
            using (FormSelectString form = new FormSelectString())
            {
                form.Text = MSG_ColumnSelection;
                form.Label = MSG_SelectAColumn;
                form.SetList(list);
                if (form.ShowDialog() == DialogResult.OK) return form.SelectedItem;
                return null;
            }
        }


        #region static - Translations

        static FormSecondaryTableEditor()
        {
            // Static field initializers run before this body, so the MSG_ fields already hold
            // their Spanish defaults when this call runs.
            Types.Helpers.TranslateMessages<FormSecondaryTableEditor>();
        }

        private static string MSG_ColumnDoesNotExist = "No existe la columna";
        private static string MSG_ColumnSelection = "Selección de columna";
        private static string MSG_SelectAColumn = "Seleccione una columna";
        private static string MSG_SelectATable = "Seleccione una tabla";
        private static string MSG_TableNotFound = "No existe la tabla";
        private static string MSG_TableSelection = "Selección de tabla";
        private static string MSG_UndefinedPrimaryColumn = "No se ha definido la columna principal";
        private static string MSG_UndefinedPrimaryTable = "No se ha definido la tabla principal";
        private static string MSG_UndefinedSecondaryTable = "No se ha definido la tabla secundaria";
        private static string MSG_UndefinedSecondaryColumn = "No se ha definido la columna secundaria";

        #endregion
    }
}
