/*
 * Presents the data sources known to IDataSourceManager in a checkable list. Edit fills the list
 * and shows it modally. Each button acts through the manager or the editor and then calls Refill,
 * which reads the list again from the manager so that it shows the manager's current state. A tick
 * goes straight to EnableDataSource, except while Fill is populating the list. Edit and Remove are
 * enabled only while a row is selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    /// <summary>
    /// Dialog listing the data sources of the document: ticking one enables it, and the buttons
    /// open existing data source files, create a new one with one of the registered providers,
    /// edit the selected one (saved again afterwards) or take it out of the document.
    /// </summary>
    public class FormManageDataSources : Form
    {
        #region Translatable

        private static string MSG_DataSources = "Orígenes de datos";
        private static string MSG_Open = "Abrir...";
        private static string MSG_New = "Nuevo...";
        private static string MSG_Edit = "Editar...";
        private static string MSG_Remove = "Quitar";
        private static string MSG_Close = "Cerrar";
        private static string MSG_OpenDataSource = "Abrir origen de datos";
        private static string MSG_SelectProvider = "Seleccione el proveedor del nuevo origen de datos";

        static FormManageDataSources()
        {
            Helpers.TranslateMessages<FormManageDataSources>();
        }

        #endregion

        private readonly Document document;
        private readonly IDataSourceManager dataSourceManager;
        private readonly IDataSourceEditor dataSourceEditor;
        private readonly IDependencyResolver resolver;
        /// <summary>
        /// Set while Fill adds items. listSources_ItemChecked ignores events raised during that
        /// time, so only ticks made by the user reach the manager.
        /// </summary>
        private bool filling;

        private ListView listSources;
        private Button buttonOpen;
        private Button buttonNew;
        private Button buttonEdit;
        private Button buttonRemove;
        private Button buttonClose;

        public FormManageDataSources(Document document, IDataSourceManager dataSourceManager, IDataSourceEditor dataSourceEditor, IDependencyResolver resolver)
        {
            this.document = document;
            this.dataSourceManager = dataSourceManager;
            this.dataSourceEditor = dataSourceEditor;
            this.resolver = resolver;
            InitializeComponent();
            Helpers.Translate(this);
        }

        /// <summary>
        /// Shows the given sources; the list is read again from the manager after every change.
        /// </summary>
        public void Edit(List<DataSource> sources)
        {
            Fill(sources);
            ShowDialog();
        }

        /// <summary>
        /// MultiSelect is off, so at most one row is selected; this is null when none is.
        /// </summary>
        private DataSource SelectedSource =>
            listSources.SelectedItems.Count > 0 ? (DataSource)listSources.SelectedItems[0].Tag : null;

        private void Fill(IEnumerable<DataSource> sources)
        {
            filling = true;
            listSources.Items.Clear();
            foreach (DataSource source in sources)
            {
                listSources.Items.Add(new ListViewItem(source.ToString())
                {
                    Tag = source,
                    Checked = dataSourceManager.DataSourceIsEnabled(source),
                });
            }
            filling = false;
            // Clearing the list drops the selection, so after every fill Edit and Remove start out
            // disabled.
            UpdateButtons();
        }

        private void Refill()
        {
            Fill(dataSourceManager.GetDataSources());
        }

        private void UpdateButtons()
        {
            buttonEdit.Enabled = SelectedSource != null;
            buttonRemove.Enabled = SelectedSource != null;
        }

        private void listSources_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (filling) return;
            dataSourceManager.EnableDataSource((DataSource)e.Item.Tag, e.Item.Checked);
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            // The dialog starts in the project file's folder, or with an empty folder when the
            // project has no file name yet.
            string folder = string.IsNullOrEmpty(document.ProjectFileName) ? string.Empty : Path.GetDirectoryName(document.ProjectFileName);
            // Only files with the data source extension are offered. Each chosen file is loaded in
            // turn, and the list is read again once at the end.
            foreach (string file in Util.GetOpenFiles(MSG_OpenDataSource, "*." + DataSourceManager.DmSourceExtension, folder))
            {
                dataSourceManager.LoadDataSource(file);
            }
            Refill();
        }

        private void buttonNew_Click(object sender, EventArgs e)
        {
            // Providers are made distinct by runtime type, so several registered instances of one
            // provider class appear once.
            var providers = resolver.ResolveAll<IDataSourceProvider>().Select(p => p.GetType()).Distinct().ToList();
            var providerType = FormSelectString.Select(MSG_DataSources, MSG_SelectProvider, providers, null) as Type;
            // Nothing happens when the user cancels or the chosen item is not a Type.
            if (providerType == null) return;

            // Only the provider class name is set here; the editor fills in the rest before the
            // source is saved.
            var source = new DataSource { ProviderClass = providerType.FullName };
            // Saving asks for the file and loads the new source into the document.
            if (dataSourceEditor.Edit(source))
            {
                dataSourceManager.SaveDataSource(source, true);
            }
            // The list is read again even when editing was cancelled.
            Refill();
        }

        private void buttonEdit_Click(object sender, EventArgs e)
        {
            DataSource source = SelectedSource;
            if (source == null) return;
            if (dataSourceEditor.Edit(source))
            {
                dataSourceManager.SaveDataSource(source, true);
            }
            Refill();
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            DataSource source = SelectedSource;
            if (source == null) return;
            dataSourceManager.UnloadDataSource(source, true);
            Refill();
        }

        /// <summary>
        /// The four action buttons are stacked at x 396, 29 pixels apart (tops 8, 37, 66, 95).
        /// Close sits at the bottom right and, being the CancelButton with DialogResult Cancel,
        /// also closes the dialog on Escape.
        /// </summary>
        private void InitializeComponent()
        {
            this.listSources = new ListView();
            this.buttonOpen = new Button();
            this.buttonNew = new Button();
            this.buttonEdit = new Button();
            this.buttonRemove = new Button();
            this.buttonClose = new Button();
            this.SuspendLayout();
            // 
            // listSources
            // 
            this.listSources.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listSources.CheckBoxes = true;
            this.listSources.FullRowSelect = true;
            this.listSources.HideSelection = false;
            this.listSources.Location = new System.Drawing.Point(8, 8);
            this.listSources.MultiSelect = false;
            this.listSources.Name = "listSources";
            this.listSources.Size = new System.Drawing.Size(380, 260);
            this.listSources.TabIndex = 0;
            this.listSources.View = View.List;
            this.listSources.ItemChecked += new ItemCheckedEventHandler(this.listSources_ItemChecked);
            this.listSources.SelectedIndexChanged += (s, e) => UpdateButtons();
            // 
            // buttons
            // 
            int top = 8;
            foreach (var button in new[] { this.buttonOpen, this.buttonNew, this.buttonEdit, this.buttonRemove })
            {
                button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                button.Location = new System.Drawing.Point(396, top);
                button.Size = new System.Drawing.Size(88, 23);
                top += 29;
            }
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Text = MSG_Open;
            this.buttonOpen.Click += new EventHandler(this.buttonOpen_Click);
            this.buttonNew.Name = "buttonNew";
            this.buttonNew.Text = MSG_New;
            this.buttonNew.Click += new EventHandler(this.buttonNew_Click);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Text = MSG_Edit;
            this.buttonEdit.Click += new EventHandler(this.buttonEdit_Click);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Text = MSG_Remove;
            this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(396, 245);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(88, 23);
            this.buttonClose.Text = MSG_Close;
            // 
            // FormManageDataSources
            // 
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(492, 276);
            this.Controls.Add(this.listSources);
            this.Controls.Add(this.buttonOpen);
            this.Controls.Add(this.buttonNew);
            this.Controls.Add(this.buttonEdit);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonClose);
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.Name = "FormManageDataSources";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = MSG_DataSources;
            this.ResumeLayout(false);
        }
    }
}
