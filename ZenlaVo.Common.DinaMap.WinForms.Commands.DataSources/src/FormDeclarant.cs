/*
 * The constructor leaves the grid empty, so ReadDeclarante has to be called before the dialog is
 * shown. Accept closes with OK once the commit succeeds or when there is nothing to commit. Cancel
 * closes through its own DialogResult without touching the declarant.
 */
using System;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    /// <summary>
    /// Dialog that shows the guide layer's declarant in a property grid. Accepting writes the edited
    /// values back through Declarante.Commit; cancelling leaves the provider untouched.
    /// </summary>
    public class FormDeclarant : Form
    {
        #region Translatable

        private static string MSG_Declarant = "Declarante";
        private static string MSG_Accept = "Aceptar";
        private static string MSG_Cancel = "Cancelar";

        static FormDeclarant()
        {
            // Runs before any instance is built, so InitializeComponent reads the messages after
            // they have been translated.
            Helpers.TranslateMessages<FormDeclarant>();
        }

        #endregion

        private readonly Document document;
        private readonly IFramework framework;
        private PropertyGrid propertyGrid;
        private Button buttonAccept;
        private Button buttonCancel;

        public FormDeclarant(Document document, IFramework framework)
        {
            this.document = document;
            this.framework = framework;
            InitializeComponent();
            // Placed after InitializeComponent, because the controls it translates must already
            // exist.
            Helpers.Translate(this);
        }

        /// <summary>
        /// The declarant read by the last ReadDeclarante; null when the guide layer has no
        /// DECLARANTE table or the table has no record.
        /// </summary>
        public Declarante Declarante { get; private set; }

        /// <summary>
        /// Reads the declarant again from the guide layer's provider, dropping unsaved edits.
        /// </summary>
        public void ReadDeclarante()
        {
            var declarante = new Declarante(document, framework.DataSourceManager, framework.UndoRedoManager);
            // A declarant with no properties counts as absent, so the grid shows nothing and
            // Accept skips the commit.
            Declarante = declarante.Properties.Count > 0 ? declarante : null;
            propertyGrid.SelectedObject = Declarante;
        }

        private void buttonAccept_Click(object sender, EventArgs e)
        {
            if (Declarante != null)
            {
                try
                {
                    Declarante.Commit();
                }
                catch (Exception ex)
                {
                    // A provider that cannot be edited keeps the dialog open with its message.
                    ExceptionHandler.HandleException(ex);
                    return;
                }
            }
            // The Accept button has no DialogResult of its own, so the failure path above can
            // return and keep the dialog open; setting it here closes the modal dialog.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.propertyGrid = new PropertyGrid();
            this.buttonAccept = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // propertyGrid
            // 
            this.propertyGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.propertyGrid.HelpVisible = false;
            this.propertyGrid.Location = new System.Drawing.Point(8, 8);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.PropertySort = PropertySort.Categorized;
            this.propertyGrid.Size = new System.Drawing.Size(368, 310);
            this.propertyGrid.TabIndex = 0;
            this.propertyGrid.ToolbarVisible = false;
            // 
            // buttonAccept
            // 
            this.buttonAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonAccept.Location = new System.Drawing.Point(220, 326);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new System.Drawing.Size(75, 23);
            this.buttonAccept.TabIndex = 1;
            this.buttonAccept.Text = MSG_Accept;
            this.buttonAccept.Click += new EventHandler(this.buttonAccept_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(301, 326);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = MSG_Cancel;
            // 
            // FormDeclarant
            // 
            this.AcceptButton = this.buttonAccept;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 357);
            this.Controls.Add(this.propertyGrid);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.buttonCancel);
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.Name = "FormDeclarant";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = MSG_Declarant;
            this.ResumeLayout(false);
        }
    }
}
