/*
 * Modal dialog that edits the list of directories of an AccesoCache. The constructor copies the
 * existing directories into the list box, and the add and remove buttons change only that list.
 * The accept button's click handler writes the list back into the AccesoCache before the dialog
 * closes with OK. Cancel closes without writing, leaving the object as it was.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Text;
using System.Data;
using Internals;

namespace Bratetia.Data
{
    /// <summary>
    /// Formulario que representa los atributos de acceso a cache
    /// </summary>
    public class FormAccesoCache : System.Windows.Forms.Form
    {
        AccesoCache accesoCache = null;
        private Bratetia.SimpleControls.Button buttonAceptar;
        private Bratetia.SimpleControls.Button buttonCancelar;
        private System.Windows.Forms.Panel panelBotones;
        private System.Windows.Forms.GroupBox groupBoxDirectorios;
        private System.Windows.Forms.Panel panelDirectorios;
        private Bratetia.SimpleControls.Button buttonQuitar;
        private Bratetia.SimpleControls.Button buttonAnadir;
        private System.Windows.Forms.ListBox listBoxDirectorios;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Inicializa una nueva instancia de FormAccesoCache
        /// </summary>
        /// <param name="accesoCache"></param>
        internal FormAccesoCache(AccesoCache accesoCache)
        {
            InitializeComponent();
            Bratetia.Globalization.Translator.T(this);

            this.accesoCache = accesoCache;

            listBoxDirectorios.Items.Clear();
            // A null Directorios leaves the list empty, and Directorios then reads back as an
            // empty array rather than null.
            if (this.accesoCache.Directorios != null)
            {
                foreach (string directory in this.accesoCache.Directorios)
                {
                    listBoxDirectorios.Items.Add(directory);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormAccesoCache));
            this.buttonAceptar = new Bratetia.SimpleControls.Button();
            this.buttonCancelar = new Bratetia.SimpleControls.Button();
            this.panelBotones = new System.Windows.Forms.Panel();
            this.groupBoxDirectorios = new System.Windows.Forms.GroupBox();
            this.panelDirectorios = new System.Windows.Forms.Panel();
            this.buttonQuitar = new Bratetia.SimpleControls.Button();
            this.buttonAnadir = new Bratetia.SimpleControls.Button();
            this.listBoxDirectorios = new System.Windows.Forms.ListBox();
            this.panelBotones.SuspendLayout();
            this.groupBoxDirectorios.SuspendLayout();
            this.panelDirectorios.SuspendLayout();
            this.SuspendLayout();
            this.buttonAceptar.BackColor = System.Drawing.SystemColors.Control;
            this.buttonAceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonAceptar.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonAceptar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonAceptar.ForeColor = System.Drawing.Color.Blue;
            this.buttonAceptar.Image = (System.Drawing.Image)resources.GetObject(EmbeddedDataLoader.GetString(25327));
            this.buttonAceptar.Location = new System.Drawing.Point(0, 0);
            this.buttonAceptar.Name = EmbeddedDataLoader.GetString(25350);
            this.buttonAceptar.Size = new System.Drawing.Size(120, 32);
            this.buttonAceptar.TabIndex = 2;
            this.buttonAceptar.Text = EmbeddedDataLoader.GetString(23988);
            this.buttonAceptar.Click += new System.EventHandler(this.buttonAceptar_Click);
            this.buttonCancelar.BackColor = System.Drawing.SystemColors.Control;
            this.buttonCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancelar.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonCancelar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonCancelar.ForeColor = System.Drawing.Color.Blue;
            this.buttonCancelar.Image = (System.Drawing.Image)resources.GetObject(EmbeddedDataLoader.GetString(41535));
            this.buttonCancelar.Location = new System.Drawing.Point(412, 0);
            this.buttonCancelar.Name = EmbeddedDataLoader.GetString(41570);
            this.buttonCancelar.Size = new System.Drawing.Size(120, 32);
            this.buttonCancelar.TabIndex = 3;
            this.buttonCancelar.Text = EmbeddedDataLoader.GetString(24803);
            this.panelBotones.Controls.Add(this.buttonAceptar);
            this.panelBotones.Controls.Add(this.buttonCancelar);
            this.panelBotones.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBotones.Location = new System.Drawing.Point(0, 314);
            this.panelBotones.Name = EmbeddedDataLoader.GetString(24119);
            this.panelBotones.Size = new System.Drawing.Size(532, 32);
            this.panelBotones.TabIndex = 5;
            this.groupBoxDirectorios.BackColor = System.Drawing.SystemColors.Info;
            this.groupBoxDirectorios.Controls.Add(this.panelDirectorios);
            this.groupBoxDirectorios.Controls.Add(this.listBoxDirectorios);
            this.groupBoxDirectorios.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDirectorios.Location = new System.Drawing.Point(0, 0);
            this.groupBoxDirectorios.Name = EmbeddedDataLoader.GetString(72976);
            this.groupBoxDirectorios.Size = new System.Drawing.Size(532, 314);
            this.groupBoxDirectorios.TabIndex = 6;
            this.groupBoxDirectorios.TabStop = false;
            this.groupBoxDirectorios.Text = EmbeddedDataLoader.GetString(73005);
            this.panelDirectorios.Controls.Add(this.buttonQuitar);
            this.panelDirectorios.Controls.Add(this.buttonAnadir);
            this.panelDirectorios.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelDirectorios.Location = new System.Drawing.Point(3, 267);
            this.panelDirectorios.Name = EmbeddedDataLoader.GetString(25361);
            this.panelDirectorios.Size = new System.Drawing.Size(526, 44);
            this.panelDirectorios.TabIndex = 3;
            this.buttonQuitar.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.buttonQuitar.BackColor = System.Drawing.SystemColors.Control;
            this.buttonQuitar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonQuitar.ForeColor = System.Drawing.Color.Blue;
            this.buttonQuitar.Location = new System.Drawing.Point(88, 8);
            this.buttonQuitar.Name = EmbeddedDataLoader.GetString(73098);
            this.buttonQuitar.Size = new System.Drawing.Size(66, 30);
            this.buttonQuitar.TabIndex = 2;
            this.buttonQuitar.Text = EmbeddedDataLoader.GetString(73123);
            this.buttonQuitar.Click += new System.EventHandler(this.buttonQuitar_Click);
            this.buttonAnadir.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.buttonAnadir.BackColor = System.Drawing.SystemColors.Control;
            this.buttonAnadir.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonAnadir.ForeColor = System.Drawing.Color.Blue;
            this.buttonAnadir.Location = new System.Drawing.Point(4, 8);
            this.buttonAnadir.Name = EmbeddedDataLoader.GetString(73136);
            this.buttonAnadir.Size = new System.Drawing.Size(66, 30);
            this.buttonAnadir.TabIndex = 1;
            this.buttonAnadir.Text = EmbeddedDataLoader.GetString(26225);
            this.buttonAnadir.Click += new System.EventHandler(this.buttonAnadir_Click);
            this.listBoxDirectorios.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listBoxDirectorios.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxDirectorios.Location = new System.Drawing.Point(3, 16);
            this.listBoxDirectorios.Name = EmbeddedDataLoader.GetString(73159);
            this.listBoxDirectorios.Size = new System.Drawing.Size(526, 288);
            this.listBoxDirectorios.TabIndex = 0;
            this.AcceptButton = this.buttonAceptar;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancelar;
            this.ClientSize = new System.Drawing.Size(532, 346);
            this.Controls.Add(this.groupBoxDirectorios);
            this.Controls.Add(this.panelBotones);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(376, 296);
            this.Name = EmbeddedDataLoader.GetString(73188);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = EmbeddedDataLoader.GetString(73219);
            this.panelBotones.ResumeLayout(false);
            this.groupBoxDirectorios.ResumeLayout(false);
            this.panelDirectorios.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void buttonAnadir_Click(object sender, System.EventArgs e)
        {
            DirBrowser dirBrowser = new DirBrowser();
            dirBrowser.Description = EmbeddedDataLoader.GetString(73270);
            // A path is added only when OK is chosen; the list does not check for duplicates, so
            // the same directory can appear twice.
            if (dirBrowser.ShowDialog() == DialogResult.OK)
            {
                listBoxDirectorios.Items.Add(dirBrowser.ReturnPath);
            }
        }

        private void buttonQuitar_Click(object sender, System.EventArgs e)
        {
            int index = listBoxDirectorios.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected, so the click then does nothing.
            if (index >= 0)
            {
                listBoxDirectorios.Items.RemoveAt(index);
            }
        }

        private void buttonAceptar_Click(object sender, System.EventArgs e)
        {
            // Runs before the dialog closes, because the button's DialogResult is OK; this is the
            // only place the list is copied into the AccesoCache.
            accesoCache.Directorios = Directorios;
        }

        /// <summary>
        /// Obtiene los directorios de la lista
        /// </summary>
        public string[] Directorios
        {
            get
            {
                // Builds a fresh array on each read, in list order: two directories give an array
                // of length 2, and an empty list gives length 0.
                string[] directorios = new string[listBoxDirectorios.Items.Count];
                for (int i = 0; i < listBoxDirectorios.Items.Count; i++)
                {
                    directorios[i] = (string)listBoxDirectorios.Items[i];
                }
                return directorios;
            }
        }
    }
}
