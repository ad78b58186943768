/*
 * Dialog that shows an OleDbDataBase's connection string, server alias and description in text
 * boxes and hands back the same database object through Database.
 */
using System.Windows.Forms;
using Bratetia.Data;

namespace Internals
{
    /// <summary>
    /// Formulario de edición de la conexión de una base de datos OleDb
    /// </summary>
    internal partial class ConnectionEditorForm : Form
    {
        private Label labelConnectionString;
        private OleDbDataBase database;
        private Bratetia.SimpleControls.Button buttonOk;
        private Bratetia.SimpleControls.Button buttonCancel;
        private TextBox serverAliasBox;
        private Label labelServerAlias;
        private Label labelDescription;
        private TextBox descriptionBox;
        private Bratetia.SimpleControls.Button buttonBuild;
        private Panel panelButtons;
        internal TextBox connectionStringBox;
        private System.ComponentModel.Container components;

        internal ConnectionEditorForm(OleDbDataBase database)
        {
            InitializeComponent();
            Bratetia.Globalization.Translator.T(this);
            this.database = database;
            // The text boxes are filled from the passed object at construction. Neither the
            // database nor its ConnectionString property may be null, or this line throws.
            connectionStringBox.Text = database.ConnectionString.ConnectionString;
            serverAliasBox.Text = database.ServerAlias;
            descriptionBox.Text = database.Description;
        }

        /// <summary>
        /// Returns the instance given to the constructor, not a copy.
        /// </summary>
        internal OleDbDataBase Database
        {
            get
            {
                return database;
            }
        }

        /// <summary>
        /// Disposes the designer component container, if one was created, before the base form's
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
