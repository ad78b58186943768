/*
 * Shows a modal dialog where the user types a server URL or path, checks it when the dialog is
 * accepted, and stores it on the provider it was given. Open keeps the provider, loads earlier
 * entries from a per-user history file into both a list and the text box's autocomplete source,
 * then shows the dialog. OnFormClosing does the checking: it keeps the dialog open on empty or
 * unparsable text. Otherwise it assigns the Uri and appends the text to the history file when it
 * was not among the loaded entries. The longer Open overload and OpenAsync both go through the
 * first Open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
	// ReSharper disable once InconsistentNaming
	public class FormOpenUrl : Form, IOpenUrlProvider, IOpenFileUrlProvider
	{

		#region Constants

		/// <summary>
		/// File name of the history, which holds one URL per line; the constructor places it in a
		/// product folder under the per-user application data folder.
		/// </summary>
		private const string ListUrl = "AutoCompleteUrlSource.config";

		#endregion

		#region Locale constants

		private static string MSG_UndefinedUrl = "No se ha especificado la ruta al Servidor.";

		#endregion

		#region Inner structure

		private IProvider iProvider;
	    /// <summary>
	    /// Holds the entries read from the history file; it is used only to decide whether an
	    /// accepted URL is new and must be appended.
	    /// </summary>
	    private readonly List<string> listUrls;
	    private readonly string pathUrls;

	    #endregion

		#region Constructors

        static FormOpenUrl()
        {
            Helpers.TranslateMessages<FormOpenUrl>();
        }

        public FormOpenUrl()
		{
		    InitializeComponent();
		    listUrls = new List<string>();
			formSettingsWriter1.Parent = this;
			Helpers.Translate(this);
            string myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            pathUrls= Path.Combine(Path.Combine(myDocumentsPath, Application.ProductName), ListUrl);
		}
		
		#endregion

		#region Methods

		public bool Open(IProvider provider, string caption)
		{
            iProvider = provider;
			Text = caption;

		    // A missing history file is not an error; the list and the autocomplete source simply
		    // start empty.
		    if (File.Exists(pathUrls))
		    {
		        string[] auxUrls = File.ReadAllLines(pathUrls);
                listUrls.AddRange(auxUrls);
                textBoxPath.AutoCompleteCustomSource.AddRange(auxUrls);
		    }

		    DialogResult result = ShowDialog();
			Application.DoEvents();
			return result == DialogResult.OK;
		}

		/// <summary>
		/// File or server: the path box takes a URL or a local file path, which becomes a file Url.
		/// </summary>
		public bool Open(IProvider provider, string caption, string description, string fileDescription, string urlDescription, string fileFilter)
		{
			return Open(provider, caption);
		}

		public void OpenAsync(IProvider provider, string caption, Action<bool, IProvider> callback)
		{
			callback(Open(provider, caption), provider);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);

			// Si hemos cancelado o ya tenemos una ruta válida salimos
            if (DialogResult != DialogResult.OK)
				return;

			// If the provider already carries a Url, the typed text is neither parsed nor saved.
			if (iProvider.Url != null)
				return;

            textBoxPath.Text = textBoxPath.Text.Trim();
			if (textBoxPath.Text == String.Empty)
			{
                Util.ErrorMsg(MSG_UndefinedUrl);
                e.Cancel = true;
                return;
			}

			textBoxPath.Text = textBoxPath.Text.Replace("http://t*", "http://t0");
			if (textBoxPath.Text.EndsWith("?"))
				textBoxPath.Text = textBoxPath.Text.Remove(textBoxPath.Text.Length - 1);

			// Text that is not an absolute URI is reported and keeps the dialog open, so nothing
			// is written to the history.
			try
			{
				iProvider.Url = new Uri(textBoxPath.Text);
			}
			catch (UriFormatException ex)
			{
				Util.ErrorMsg(ex.Message);
				e.Cancel = true;
				return;
			}

		    // Guardo la url en caso de que no exista
		    if (!listUrls.Contains(textBoxPath.Text))
		    {
		        // Creates the product folder on the first save; StreamWriter in append mode
		        // creates the file if it is missing.
		        Directory.CreateDirectory(Path.GetDirectoryName(pathUrls));
		        using (var writer = new StreamWriter(pathUrls, true))
		        {
                    writer.WriteLine(textBoxPath.Text);
                }
		    }
		}
		
		#endregion

		#region Dispose override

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
		
		#endregion

		#region Windows Forms Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormOpenUrl));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxPath = new System.Windows.Forms.TextBox();
			this.formSettingsWriter1 = new ZenlaVo.Common.WinControls.FormSettingsWriter(this.components);
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(150, 61);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "Aceptar";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(250, 61);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancelar";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(44, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Url";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// textBoxPath
			// 
			this.textBoxPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxPath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.textBoxPath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.textBoxPath.Location = new System.Drawing.Point(62, 24);
			this.textBoxPath.Name = "textBoxPath";
			this.textBoxPath.Size = new System.Drawing.Size(367, 20);
			this.textBoxPath.TabIndex = 0;
			// 
			// formSettingsWriter1
			// 
			this.formSettingsWriter1.Parent = null;
			// 
			// FormOpenUrl
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(474, 96);
			this.Controls.Add(this.textBoxPath);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormOpenUrl";
			this.Text = "Proveedor de datos raster Servidor de Imágenes Local";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private ZenlaVo.Common.WinControls.FormSettingsWriter formSettingsWriter1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxPath;
		#endregion
	}
}
