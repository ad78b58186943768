/*
 * Shows a modal dialog that asks for a user name and password for a connection, with a prompt
 * line, a read-only server line and a "Guardar" checkbox the caller reads back afterwards. The
 * caller fills it through SetUserData or the Opt and plain properties before showing it. The
 * caller also sets MostrarOpcionNoVolverAMostrarFormulario before Load so the extra "don't show
 * again" checkbox appears. Return in the user box moves focus to the password box, and Return
 * there closes the dialog with OK. Clicking OK runs btnOk_Click, which may keep the dialog open by
 * resetting DialogResult to None.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Bratetia.Preferences
{
	internal class FormPasswordManager:Form
	{
		private TextBox txtUsuario;
		private TextBox txtPassword;
		private Label label1;
		private Label label2;
		private Button btnCancel;
		private Button btnOk;
		private Panel panel1;
		private Label label3;
		private CheckBox chkGuardar;
		private Label lblPrompt;
		private TextBox txtServerData;
		private Panel panel2;
		private Panel panel4;
		private CheckBox chkNoVolverASacarEsteFormulario;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Written only in btnOk_Click, from the extra checkbox, once its checks have passed.
		/// </summary>
		private bool usuarioNoQuiereVolverAVerFormulario = false;
		/// <summary>
		/// Read only in the Load handler, so it must be set before the form is shown.
		/// </summary>
		private bool mostrarOpcionNoVolverAMostrarFormulario = false;

		public FormPasswordManager()
		{
			this.InitializeComponent();
		}

		public string Usuario
		{
			get
			{
				return this.txtUsuario.Text;
			}

			set
			{
				this.txtUsuario.Text = value;
			}
		}

		public string Password
		{
			get
			{
				return this.txtPassword.Text;
			}

			set
			{
				this.txtPassword.Text = value;
			}
		}

		public bool UsuarioNoQuiereVolverAVerFormulario
		{
			get
			{
				return usuarioNoQuiereVolverAVerFormulario;
			}
			set
			{
				usuarioNoQuiereVolverAVerFormulario = value;
			}
		}

		public bool MostrarOpcionNoVolverAMostrarFormulario
		{
			get
			{
				return mostrarOpcionNoVolverAMostrarFormulario;
			}
			set
			{
				mostrarOpcionNoVolverAMostrarFormulario = value;
			}
		}



		protected override void Dispose(bool disposing)
		{
			// components is never assigned here and stays null, so the type test fails and only
			// the base dispose runs.
			if (disposing && this.components is IContainer)
			{
				this.components.Dispose();
			}
			
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Bratetia.Preferences.FormPasswordManager));
			this.txtUsuario = new TextBox();
			this.txtPassword = new TextBox();
			this.label1 = new Label();
			this.label2 = new Label();
			this.btnCancel = new Button();
			this.btnOk = new Button();
			this.panel1 = new Panel();
			this.label3 = new Label();
			this.lblPrompt = new Label();
			this.txtServerData = new TextBox();
			this.chkGuardar = new CheckBox();
			this.panel2 = new Panel();
			this.panel4 = new Panel();
			this.chkNoVolverASacarEsteFormulario = new CheckBox();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			base.SuspendLayout();
			this.txtUsuario.Anchor = ((((AnchorStyles.Top | AnchorStyles.Left)|AnchorStyles.Right)));
			this.txtUsuario.BorderStyle = BorderStyle.FixedSingle;
			this.txtUsuario.Location = new Point(0x37, 88);
			this.txtUsuario.Name = "txtUsuario";
			this.txtUsuario.Size = new Size(280, 20);
			this.txtUsuario.TabIndex = 0;
			this.txtUsuario.KeyUp += new KeyEventHandler(this.txtUsuario_KeyUp);
			this.txtPassword.Anchor = ((((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.txtPassword.BorderStyle = BorderStyle.FixedSingle;
			this.txtPassword.Location = new Point(0x37, 120);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new Size(280, 20);
			this.txtPassword.TabIndex = 1;
			this.txtPassword.KeyUp += new KeyEventHandler(this.txtPassword_KeyUp);
			this.label1.AutoSize = true;
			this.label1.Location = new Point(3, 88);
			this.label1.Name = "label1";
			int tmpSizeWidth = 50;
			this.label1.Size = new Size(tmpSizeWidth, 15);
			this.label1.TabIndex = 2;
			this.label1.Text = "Usuario";
			this.label2.AutoSize = true;
			this.label2.Location = new Point(3, 120);
			this.label2.Name = "label2";
			tmpSizeWidth = 37;
			this.label2.Size = new Size(tmpSizeWidth, 15);
			this.label2.TabIndex = 3;
			this.label2.Text = "Clave";
			this.btnCancel.BackColor = SystemColors.Control;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Dock = DockStyle.Right;
			this.btnCancel.FlatStyle = FlatStyle.Popup;
			this.btnCancel.ForeColor = Color.Blue;
			this.btnCancel.Image = (resources.GetObject("btnCancel.Image") as Image);
			this.btnCancel.ImageAlign = ContentAlignment.MiddleLeft;
			this.btnCancel.Location = new Point(0xf8, 0);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(92, 32);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancelar";
			this.btnCancel.UseVisualStyleBackColor = false;
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			this.btnOk.BackColor = SystemColors.Control;
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Dock = DockStyle.Left;
			this.btnOk.FlatStyle = FlatStyle.Popup;
			this.btnOk.ForeColor = Color.Blue;
			this.btnOk.Image = (resources.GetObject("btnOk.Image") as Image);
			this.btnOk.ImageAlign = ContentAlignment.MiddleLeft;
			this.btnOk.Location = new Point(0, 0);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new Size(92, 32);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "Aceptar";
			this.btnOk.UseVisualStyleBackColor = false;
			this.btnOk.Click += new EventHandler(this.btnOk_Click);
			this.panel1.Controls.Add(this.btnOk);
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Dock = DockStyle.Bottom;
			this.panel1.Location = new Point(3, 171);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(340, 32);
			this.panel1.TabIndex = 4;
			this.label3.BackColor = SystemColors.Info;
			this.label3.Dock = DockStyle.Left;
			this.label3.Image = (resources.GetObject("label3.Image") as Image);
			this.label3.ImageAlign = ContentAlignment.TopLeft;
			this.label3.Location = new Point(0, 0);
			this.label3.Name = "label3";
			tmpSizeWidth = 32;
			int tmpSizeHeight1 = 0x26;
			this.label3.Size = new Size(tmpSizeWidth, tmpSizeHeight1);
			this.label3.TabIndex = 5;
			this.lblPrompt.BackColor = SystemColors.Info;
			this.lblPrompt.Dock = DockStyle.Fill;
			this.lblPrompt.Font = new Font("Times New Roman", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.lblPrompt.ForeColor = Color.OrangeRed;
			this.lblPrompt.Location = new Point(32, 0);
			this.lblPrompt.Name = "lblPrompt";
			tmpSizeWidth = 0x132;
			this.lblPrompt.Size = new Size(tmpSizeWidth, tmpSizeHeight1);
			this.lblPrompt.TabIndex = 6;
			this.lblPrompt.Text = "Prompt";
			this.lblPrompt.TextAlign = ContentAlignment.MiddleCenter;
			this.txtServerData.BorderStyle = BorderStyle.FixedSingle;
			this.txtServerData.Dock = DockStyle.Top;
			this.txtServerData.Location = new Point(3, 0x33);
			this.txtServerData.Name = "txtServerData";
			this.txtServerData.ReadOnly = true;
			this.txtServerData.Size = new Size(340, 20);
			this.txtServerData.TabIndex = 7;
			this.chkGuardar.Checked = true;
			this.chkGuardar.CheckState = CheckState.Checked;
			this.chkGuardar.Location = new Point(3, 152);
			this.chkGuardar.Name = "chkGuardar";
			tmpSizeWidth = 0x60;
			tmpSizeHeight1 = 0x10;
			this.chkGuardar.Size = new Size(tmpSizeWidth, tmpSizeHeight1);
			this.chkGuardar.TabIndex = 8;
			this.chkGuardar.Text = "Guardar";
			this.panel2.BorderStyle = BorderStyle.FixedSingle;
			this.panel2.Controls.Add(this.lblPrompt);
			this.panel2.Controls.Add(this.label3);
			this.panel2.Dock = DockStyle.Top;
			this.panel2.Location = new Point(3, 3);
			this.panel2.Name = "panel2";
			this.panel2.Size = new Size(340, 40);
			this.panel2.TabIndex = 9;
			this.panel4.Dock = DockStyle.Top;
			this.panel4.Location = new Point(3, 0x2b);
			this.panel4.Name = "panel4";
			tmpSizeWidth = 340;
			tmpSizeHeight1 = 8;
			this.panel4.Size = new Size(tmpSizeWidth, tmpSizeHeight1);
			this.panel4.TabIndex = 0xb;
			this.chkNoVolverASacarEsteFormulario.BackColor = SystemColors.Control;
			this.chkNoVolverASacarEsteFormulario.Location = new Point(0x69, 152);
			this.chkNoVolverASacarEsteFormulario.Name = "chkNoVolverASacarEsteFormulario";
			this.chkNoVolverASacarEsteFormulario.Size = new Size(230, 16);
			this.chkNoVolverASacarEsteFormulario.TabIndex = 12;
			this.chkNoVolverASacarEsteFormulario.Text = "No volver a sacar este formulario";
			this.chkNoVolverASacarEsteFormulario.UseVisualStyleBackColor = false;
			this.chkNoVolverASacarEsteFormulario.Visible = false;
			this.AcceptButton = this.btnOk;
			base.AutoScaleBaseSize = new Size(5, 13);
			this.CancelButton = this.btnCancel;
			tmpSizeWidth = 0x15a;
			int tmpSizeHeight = 0xce;
			base.ClientSize = new Size(tmpSizeWidth, tmpSizeHeight);
			base.Controls.Add(this.chkNoVolverASacarEsteFormulario);
			base.Controls.Add(this.txtServerData);
			base.Controls.Add(this.panel4);
			base.Controls.Add(this.chkGuardar);
			base.Controls.Add(this.panel1);
			base.Controls.Add(this.panel2);
			base.Controls.Add(this.txtUsuario);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.txtPassword);
			base.Controls.Add(this.label2);
			base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			base.MaximizeBox = false;
			tmpSizeWidth = 0x160;
			tmpSizeHeight = 0xe8;
			base.MaximumSize = new Size(tmpSizeWidth, tmpSizeHeight);
			base.MinimizeBox = false;
			tmpSizeWidth = 0x160;
			tmpSizeHeight = 0xe8;
			base.MinimumSize = new Size(tmpSizeWidth, tmpSizeHeight);
			this.Name = "FormPasswordManager";
			this.Padding = new System.Windows.Forms.Padding(3);
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Indique los datos de conexión";
			base.TopMost = true;
			base.Load += new EventHandler(this.FormPasswordManager_Load);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private void txtUsuario_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				this.txtPassword.Focus();
			}
		}

		private void txtPassword_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				this.btnOk.Focus();
				// Setting DialogResult on a modal form closes it with this result.
				base.DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// A null user or pwd leaves the current box text as it is, while the prompt and server
		/// text are always replaced.
		/// </summary>
		public void SetUserData(string txtprompt, string txtServerData, string user, string pwd)
		{
			this.lblPrompt.Text = txtprompt;
			this.txtServerData.Text = txtServerData;
			if (user != null)
			{
				this.txtUsuario.Text = user;
			}
			if (pwd != null)
			{
				this.txtPassword.Text = pwd;
			}
		}

		private void FormPasswordManager_Load(object sender, EventArgs e)
		{
			// Makes the main window the owner when one exists.
			if (AppInfo.MainForm != null)
			{
				this.Owner = AppInfo.MainForm;
			}
			if (mostrarOpcionNoVolverAMostrarFormulario == true)
			{
				chkNoVolverASacarEsteFormulario.Visible = true;
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
		}

		public string OptUser
		{
			get
			{
				return this.txtUsuario.Text;
			}

			set
			{
				// Null becomes an empty string, whereas the Usuario setter assigns the value
				// straight through.
				if (value != null)
				{
					this.txtUsuario.Text = value;
				}
				else
				{
					this.txtUsuario.Text = "";
				}
			}
		}

		public string OptPassword
		{
			get
			{
				return this.txtPassword.Text;
			}

			set
			{
				if (value != null)
				{
					this.txtPassword.Text = value;
				}
				else
				{
					this.txtPassword.Text = "";
				}
			}
		}

		public bool OptStorePassword
		{
			get
			{
				return this.chkGuardar.Checked;
			}

			set
			{
                this.chkGuardar.Checked = value;
			}
		}

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (chkNoVolverASacarEsteFormulario.Checked == true)
            {
                if (chkGuardar.Checked == false)
                {
                    MessageBox.Show(this, "Si marca la opción de 'No volver a sacar este formulario', debe elegir necesariamente la opción de 'Guardar' contraseña", "Opciones incompatibles");
                    // btnOk carries DialogResult.OK and would otherwise close the form after this
                    // handler; None keeps it open so the user can change the options.
                    this.DialogResult = DialogResult.None;
                    return;
                }

                if (MessageBox.Show(this, "Al marcar la opción de 'No volver a sacar este formulario' no tendrá opción de volver a ver este formulario en esta conexión. Por tanto:\n1.- El usuario actual podrá seguir accediendo a esta dirección sin teclear la contraseña\n2.- Si desea evitar que este usuario siga accediendo a esta dirección, deberá cambiar la contraseña de acceso\nEsta opción sólo debe ser usada en entornos de acceso seguro. ¿Desea continuar con esta opción activada?", "Atención", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                {
                    this.DialogResult = DialogResult.None;
                    return;
                }
            }
            // Reached only when the extra checkbox is unchecked, or when "Guardar" is checked and
            // the user answered Yes.
            this.UsuarioNoQuiereVolverAVerFormulario = chkNoVolverASacarEsteFormulario.Checked;
        }


	}
}
