/*
 * Modal dialog that edits a list of directory paths shown in a list box. Entries come from the
 * constructor, from a multi-select folder dialog, or from typing into an overlay text box. Editing
 * opens on double-click, Enter, F2 or a right-click menu, and Directorios returns the non-empty
 * entries.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.ComponentModel.Properties;

#endregion

namespace ZenlaVo.Common.ComponentModel
{
	/// <summary>
	/// Summary description for DirRasterEditorForm.
	/// </summary>
	public class DirRasterEditorForm : Form
	{
		private Button btnOk;
		private Button btnCancelar;
		private Panel panelButtonsH;
		private GroupBox grpDirectorios;
		private Panel panelButtonsV;
		private ListBox lstDirectorios;
		private readonly FolderSelectDialog folderSelectDialog;
		private TextBox editBox;
		private Button btnNuevoDir;
		private Button buttonDeleteAll;
		private Button btnBorrarDir;
		/// <summary>
		/// Inset in pixels between an item's rectangle and the overlay edit box.
		/// </summary>
		private const int delta = 5;
		private static readonly string MSG_DeleteAll = "Se eliminarán todos los  elementos.";
		private static readonly string MSG_DeleteAllCaption = "Colección";

		/// <summary>
		/// Constructor de la clase.
		/// </summary>
		public DirRasterEditorForm(IEnumerable<string> directory)
		{
			InitializeComponent();
			folderSelectDialog = new FolderSelectDialog {Title = "Seleccione directorio de Ficheros", Multiselect = true};

			lstDirectorios.Items.Clear();
			// Entries are upper-cased so they match the upper-cased paths compared in
			// OnBtnNuevoDirClick.
			if (directory != null) foreach (string d in directory) lstDirectorios.Items.Add(d.ToUpper());
		}

		#region Código generado por el diseñador

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DirRasterEditorForm));
			this.panelButtonsH = new System.Windows.Forms.Panel();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancelar = new System.Windows.Forms.Button();
			this.grpDirectorios = new System.Windows.Forms.GroupBox();
			this.lstDirectorios = new System.Windows.Forms.ListBox();
			this.editBox = new System.Windows.Forms.TextBox();
			this.panelButtonsV = new System.Windows.Forms.Panel();
			this.btnNuevoDir = new System.Windows.Forms.Button();
			this.buttonDeleteAll = new System.Windows.Forms.Button();
			this.btnBorrarDir = new System.Windows.Forms.Button();
			this.panelButtonsH.SuspendLayout();
			this.grpDirectorios.SuspendLayout();
			this.lstDirectorios.SuspendLayout();
			this.panelButtonsV.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelButtonsH
			// 
			this.panelButtonsH.Controls.Add(this.btnOk);
			this.panelButtonsH.Controls.Add(this.btnCancelar);
			this.panelButtonsH.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelButtonsH.Location = new System.Drawing.Point(0, 314);
			this.panelButtonsH.Name = "panelButtonsH";
			this.panelButtonsH.Size = new System.Drawing.Size(532, 32);
			this.panelButtonsH.TabIndex = 5;
			// 
			// btnOk
			// 
			this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btnOk.BackColor = System.Drawing.SystemColors.Control;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnOk.Location = new System.Drawing.Point(311, 2);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(100, 28);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "Aceptar";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// btnCancelar
			// 
			this.btnCancelar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btnCancelar.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancelar.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancelar.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnCancelar.Location = new System.Drawing.Point(429, 2);
			this.btnCancelar.Name = "btnCancelar";
			this.btnCancelar.Size = new System.Drawing.Size(100, 28);
			this.btnCancelar.TabIndex = 3;
			this.btnCancelar.Text = "Cancelar";
			this.btnCancelar.UseVisualStyleBackColor = true;
			// 
			// grpDirectorios
			// 
			this.grpDirectorios.BackColor = System.Drawing.SystemColors.Info;
			this.grpDirectorios.Controls.Add(this.lstDirectorios);
			this.grpDirectorios.Controls.Add(this.panelButtonsV);
			this.grpDirectorios.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grpDirectorios.Location = new System.Drawing.Point(0, 0);
			this.grpDirectorios.Name = "grpDirectorios";
			this.grpDirectorios.Size = new System.Drawing.Size(532, 314);
			this.grpDirectorios.TabIndex = 6;
			this.grpDirectorios.TabStop = false;
			this.grpDirectorios.Text = "Seleccione los directorios donde se encuentran los ficheros";
			// 
			// lstDirectorios
			// 
			this.lstDirectorios.Controls.Add(this.editBox);
			this.lstDirectorios.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstDirectorios.Location = new System.Drawing.Point(31, 16);
			this.lstDirectorios.Name = "lstDirectorios";
			this.lstDirectorios.Size = new System.Drawing.Size(498, 295);
			this.lstDirectorios.TabIndex = 0;
			this.lstDirectorios.Click += new System.EventHandler(this.OnLstDirectoriosClick);
			this.lstDirectorios.DoubleClick += new System.EventHandler(this.OnLstDirectoriosDoubleClick);
			this.lstDirectorios.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnLstDirectoriosKeyDown);
			this.lstDirectorios.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnLstDirectoriosKeyPress);
			this.lstDirectorios.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnLstDirectoriosMouseUp);
			// 
			// editBox
			// 
			this.editBox.AcceptsReturn = true;
			this.editBox.BackColor = System.Drawing.Color.Beige;
			this.editBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.editBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
			this.editBox.ForeColor = System.Drawing.Color.Blue;
			this.editBox.Location = new System.Drawing.Point(0, 0);
			this.editBox.Name = "editBox";
			this.editBox.Size = new System.Drawing.Size(0, 24);
			this.editBox.TabIndex = 0;
			this.editBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.EditOver);
			this.editBox.LostFocus += new System.EventHandler(this.FocusOver);
			// 
			// panelButtonsV
			// 
			this.panelButtonsV.BackColor = System.Drawing.SystemColors.Control;
			this.panelButtonsV.Controls.Add(this.btnNuevoDir);
			this.panelButtonsV.Controls.Add(this.buttonDeleteAll);
			this.panelButtonsV.Controls.Add(this.btnBorrarDir);
			this.panelButtonsV.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelButtonsV.Location = new System.Drawing.Point(3, 16);
			this.panelButtonsV.Name = "panelButtonsV";
			this.panelButtonsV.Size = new System.Drawing.Size(28, 295);
			this.panelButtonsV.TabIndex = 3;
			// 
			// btnNuevoDir
			// 
			this.btnNuevoDir.Image = ((System.Drawing.Image)(resources.GetObject("btnNuevoDir.Image")));
			this.btnNuevoDir.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnNuevoDir.Location = new System.Drawing.Point(1, 3);
			this.btnNuevoDir.Name = "btnNuevoDir";
			this.btnNuevoDir.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.btnNuevoDir.Size = new System.Drawing.Size(26, 24);
			this.btnNuevoDir.TabIndex = 3;
			this.btnNuevoDir.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnNuevoDir.UseVisualStyleBackColor = true;
			this.btnNuevoDir.Click += new System.EventHandler(this.OnBtnNuevoDirClick);
			// 
			// buttonDeleteAll
			// 
			this.buttonDeleteAll.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources._095;
			this.buttonDeleteAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonDeleteAll.Location = new System.Drawing.Point(1, 63);
			this.buttonDeleteAll.Name = "buttonDeleteAll";
			this.buttonDeleteAll.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.buttonDeleteAll.Size = new System.Drawing.Size(26, 24);
			this.buttonDeleteAll.TabIndex = 5;
			this.buttonDeleteAll.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.buttonDeleteAll.UseVisualStyleBackColor = true;
			this.buttonDeleteAll.Click += new System.EventHandler(this.OnButtonDeleteAllClick);
			// 
			// btnBorrarDir
			// 
			this.btnBorrarDir.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources._101;
			this.btnBorrarDir.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnBorrarDir.Location = new System.Drawing.Point(1, 33);
			this.btnBorrarDir.Name = "btnBorrarDir";
			this.btnBorrarDir.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.btnBorrarDir.Size = new System.Drawing.Size(26, 24);
			this.btnBorrarDir.TabIndex = 4;
			this.btnBorrarDir.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnBorrarDir.UseVisualStyleBackColor = true;
			this.btnBorrarDir.Click += new System.EventHandler(this.OnBtnBorrarDirClick);
			// 
			// DirRasterEditorForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancelar;
			this.ClientSize = new System.Drawing.Size(532, 346);
			this.Controls.Add(this.grpDirectorios);
			this.Controls.Add(this.panelButtonsH);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(376, 296);
			this.Name = "DirRasterEditorForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Directorios";
			this.panelButtonsH.ResumeLayout(false);
			this.grpDirectorios.ResumeLayout(false);
			this.lstDirectorios.ResumeLayout(false);
			this.lstDirectorios.PerformLayout();
			this.panelButtonsV.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

	    private void OnBtnNuevoDirClick(object sender, EventArgs e)
		{
			// Nothing is added if the folder dialog is not confirmed.
			if (!folderSelectDialog.ShowDialog()) return;

			// Skips empty names and paths already listed, comparing the upper-cased form with the
			// stored entries.
			foreach (string s in folderSelectDialog.FileNames)
				if (!string.IsNullOrEmpty(s) && !lstDirectorios.Items.Contains(s.ToUpper())) lstDirectorios.Items.Add(s.ToUpper());
		}

		private void OnLstDirectoriosKeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r') CreateEditBox(sender);
		}

		private void OnLstDirectoriosDoubleClick(object sender, EventArgs e)
		{
			CreateEditBox(sender);
		}

		private void OnLstDirectoriosKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.F2) CreateEditBox(sender);
		}

		private void CreateEditBox(object sender)
		{
			lstDirectorios = (ListBox) sender;

			// With nothing selected, a blank row is appended and selected, unless the last row is
			// already blank, so the box edits a new entry.
			if (lstDirectorios.SelectedIndex < 0)
			{
				if (lstDirectorios.Items.Count == 0 || lstDirectorios.Items[lstDirectorios.Items.Count - 1].ToString() != "")
					lstDirectorios.Items.Add("");

				lstDirectorios.SetSelected(lstDirectorios.Items.Count - 1, true);
			}

			Rectangle rect = lstDirectorios.GetItemRectangle(lstDirectorios.SelectedIndex);
			string text = (string) lstDirectorios.Items[lstDirectorios.SelectedIndex];

			// Example: an item rectangle at (0, 30) sized 480x20 places the box at (5, 35) sized
			// 470x15.
			editBox.Location = new Point(rect.X + delta, rect.Y + delta);
			editBox.Size = new Size(rect.Width - (delta*2), rect.Height - delta);
			editBox.Show();
			lstDirectorios.Controls.AddRange(new Control[] {editBox});
			editBox.Text = text;
			editBox.Focus();
			editBox.SelectAll();

			// Clearing the accept and cancel buttons keeps Enter and Esc typed in the box from
			// closing the dialog; FocusOver restores them.
			AcceptButton = null;
			CancelButton = null;
		}

		private void FocusOver(object sender, EventArgs e)
		{
			// Losing focus commits the box text into the selected row, so clicking elsewhere ends
			// an edit.
			lstDirectorios.Items[lstDirectorios.SelectedIndex] = editBox.Text;
			editBox.Hide();
			AcceptButton = btnOk;
			CancelButton = btnCancelar;
			btnOk.Focus();
		}

		private void EditOver(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				lstDirectorios.Items[lstDirectorios.SelectedIndex] = editBox.Text;
				editBox.Hide();
			}
			else if (e.KeyChar == 27)
			{
				// Esc puts the row's old text back into the box before hiding it, so any later
				// commit of the box text by FocusOver writes back the unchanged value.
				editBox.Text = lstDirectorios.Items[lstDirectorios.SelectedIndex].ToString();
				editBox.Hide();
			}
		}

		private void OnBtnBorrarDirClick(object sender, EventArgs e)
		{
			lstDirectorios.Items.Remove(lstDirectorios.SelectedItem);
		}

		/// <summary>
		/// Collección de directorios editados.
		/// </summary>
		public string[] Directorios
		{
			get
			{
				var lstDir = new ArrayList();
				foreach (string d in lstDirectorios.Items)
				{
					// Blank rows, such as unused placeholders added by CreateEditBox, are left out
					// of the result.
					if (d != "") lstDir.Add(d);
				}
				return (lstDir.ToArray(typeof (string)) as string[]);
			}
		}

		public string Description
		{
			get { return grpDirectorios.Text; }
			set { grpDirectorios.Text = value; }
		}

		private void OnLstDirectoriosMouseUp(object sender, MouseEventArgs e)
		{
			// mniNewDir will be a ContextMenu child item
			if (e.Button == MouseButtons.Right)
			{
                var mniNewDir = new MenuItem("Nuevo Directorio");
                mniNewDir.Click += OnMItemNewDirClick;
                var menuItems = new[] { mniNewDir };
                
                var contextMenu = new ContextMenu(menuItems);
                contextMenu.Show(lstDirectorios, new Point(e.X, e.Y));
            }
		}

		private void OnMItemNewDirClick(object sender, EventArgs e)
		{
			var mniNewDir = sender as MenuItem;
			// Deselecting first makes CreateEditBox append a blank row instead of editing the
			// current one.
			if (lstDirectorios.SelectedIndex >= 0) lstDirectorios.SetSelected(lstDirectorios.SelectedIndex, false);
			CreateEditBox(lstDirectorios);
			// The handler unhooks itself from the menu item after it runs.
			if (mniNewDir != null) mniNewDir.Click -= OnMItemNewDirClick;
		}

		private void OnButtonDeleteAllClick(object sender, EventArgs e)
		{
			// The list is cleared only when the user confirms with OK.
			if (MessageBox.Show(MSG_DeleteAll, MSG_DeleteAllCaption, MessageBoxButtons.OKCancel) != DialogResult.OK) return;
			lstDirectorios.Items.Clear();
		}

		private void OnLstDirectoriosClick(object sender, EventArgs e)
		{
			if (lstDirectorios.SelectedIndex < 0) return;
			// A click outside the selected item's rectangle clears the selection, so the next edit
			// starts a new row.
			if (!lstDirectorios.GetItemRectangle(lstDirectorios.SelectedIndex).Contains(((MouseEventArgs) e).X, ((MouseEventArgs) e).Y))
				lstDirectorios.SelectedIndex = -1;
		}
	}
}
