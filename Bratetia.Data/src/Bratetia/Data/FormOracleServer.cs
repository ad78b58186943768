/*
 * Modal editor dialog for one Oracle connection's settings. The constructor copies each
 * OracleServerSettings value into a control, and the OK button's handler copies them back into
 * that same object, so Cancel leaves it as it was. EditedServer hands back the instance that was
 * passed in rather than a copy. OracleTypeEditor lets a property grid open this dialog for a
 * settings value, creating a new settings object when the value is null.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Bratetia.Data;
using Bratetia.SimpleControls;
using Internals;

namespace Bratetia.Data{
	public  partial class FormOracleServer :  Form{
    private OracleServerSettings oracleServer;
		internal FormOracleServer(OracleServerSettings oracleServer){
			InitializeComponent();
			Bratetia.Globalization.Translator.T(this);
      this.oracleServer = oracleServer;
      chkAuthenticationType.Checked = this.oracleServer.UseWindowsAuth;
      chkEnabled.Checked = this.oracleServer.Enabled;
      txtTns.Text = this.oracleServer.TnsAlias;
      txtAlias.Text = this.oracleServer.ServerAlias;
      txtUsuario.Text = this.oracleServer.UserName;
      // The password box is filled with the stored, already encrypted text, and BtnOk_Click
      // compares against that same text to tell whether the user typed a new password.
      txtPassword.Text = this.oracleServer.EncryptedPassword;
      ckkSavePassword.Checked = this.oracleServer.StorePassword;
      txtDescripcion.Text = this.oracleServer.Description;
		}
    internal OracleServerSettings EditedServer{get{return oracleServer;}}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ){
            if( disposing ){
			    if (components != null) {
				    components.Dispose();
			    }
            }
            base.Dispose( disposing );
		}
    #region Windows Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
    private void InitializeComponent(){
	    System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormOracleServer));
	    this.txtTns = new System.Windows.Forms.TextBox();
	    this.chkAuthenticationType = new System.Windows.Forms.CheckBox();
	    this.label3 = new System.Windows.Forms.Label();
	    this.txtUsuario = new System.Windows.Forms.TextBox();
	    this.label6 = new System.Windows.Forms.Label();
	    this.txtPassword = new System.Windows.Forms.TextBox();
	    this.label7 = new System.Windows.Forms.Label();
	    this.BtnAceptar = new Bratetia.SimpleControls.Button();
	    this.BtnCancelar = new Bratetia.SimpleControls.Button();
	    this.ckkSavePassword = new System.Windows.Forms.CheckBox();
	    this.label9 = new System.Windows.Forms.Label();
	    this.txtDescripcion = new System.Windows.Forms.TextBox();
	    this.label8 = new System.Windows.Forms.Label();
	    this.txtAlias = new System.Windows.Forms.TextBox();
	    this.chkEnabled = new System.Windows.Forms.CheckBox();
	    this.SuspendLayout();
	    // 
	    // txtTns
	    // 
	    this.txtTns.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
	    this.txtTns.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
	    this.txtTns.Location = new System.Drawing.Point(76, 12);
	    this.txtTns.Name = "txtTns";
	    this.txtTns.Size = new System.Drawing.Size(236, 20);
	    this.txtTns.TabIndex = 0;
	    this.txtTns.Text = "";
	    // 
	    // chkAuthenticationType
	    // 
	    this.chkAuthenticationType.Enabled = false;
	    this.chkAuthenticationType.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
	    this.chkAuthenticationType.Location = new System.Drawing.Point(12, 120);
	    this.chkAuthenticationType.Name = "chkAuthenticationType";
	    this.chkAuthenticationType.Size = new System.Drawing.Size(136, 24);
	    this.chkAuthenticationType.TabIndex = 3;
	    this.chkAuthenticationType.Text = "Windows Authentication";
	    this.chkAuthenticationType.CheckedChanged += new System.EventHandler(this.chkAuthenticationType_CheckedChanged);
	    // 
	    // label3
	    // 
	    this.label3.AutoSize = true;
	    this.label3.Location = new System.Drawing.Point(12, 16);
	    this.label3.Name = "label3";
	    this.label3.Size = new System.Drawing.Size(46, 16);
	    this.label3.TabIndex = 2;
	    this.label3.Text = "Server:";
	    this.label3.Click += new System.EventHandler(this.label3_Click);
	    // 
	    // txtUsuario
	    // 
	    this.txtUsuario.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
	    this.txtUsuario.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
	    this.txtUsuario.Location = new System.Drawing.Point(76, 152);
	    this.txtUsuario.Name = "txtUsuario";
	    this.txtUsuario.Size = new System.Drawing.Size(236, 20);
	    this.txtUsuario.TabIndex = 4;
	    this.txtUsuario.Text = "";
	    // 
	    // label6
	    // 
	    this.label6.AutoSize = true;
	    this.label6.Location = new System.Drawing.Point(12, 156);
	    this.label6.Name = "label6";
	    this.label6.Size = new System.Drawing.Size(43, 16);
	    this.label6.TabIndex = 4;
	    this.label6.Text = "Usuario";
	    // 
	    // txtPassword
	    // 
	    this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
	    this.txtPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
	    this.txtPassword.Location = new System.Drawing.Point(76, 180);
	    this.txtPassword.Name = "txtPassword";
	    this.txtPassword.PasswordChar = '*';
	    this.txtPassword.Size = new System.Drawing.Size(236, 20);
	    this.txtPassword.TabIndex = 5;
	    this.txtPassword.Text = "";
	    // 
	    // label7
	    // 
	    this.label7.AutoSize = true;
	    this.label7.Location = new System.Drawing.Point(12, 184);
	    this.label7.Name = "label7";
	    this.label7.Size = new System.Drawing.Size(54, 16);
	    this.label7.TabIndex = 6;
	    this.label7.Text = "Password";
	    // 
	    // BtnAceptar
	    // 
	    this.BtnAceptar.BackColor = System.Drawing.SystemColors.Control;
	    this.BtnAceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
	    this.BtnAceptar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
	    this.BtnAceptar.ForeColor = System.Drawing.Color.Blue;
	    this.BtnAceptar.Image = ((System.Drawing.Image)(resources.GetObject("BtnAceptar.Image")));
	    this.BtnAceptar.Location = new System.Drawing.Point(12, 285);
	    this.BtnAceptar.Name = "BtnAceptar";
	    this.BtnAceptar.Size = new System.Drawing.Size(92, 32);
	    this.BtnAceptar.TabIndex = 7;
	    this.BtnAceptar.Text = "Aceptar";
	    this.BtnAceptar.Click += new System.EventHandler(this.BtnOk_Click);
	    // 
	    // BtnCancelar
	    // 
	    this.BtnCancelar.BackColor = System.Drawing.SystemColors.Control;
	    this.BtnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
	    this.BtnCancelar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
	    this.BtnCancelar.ForeColor = System.Drawing.Color.Blue;
	    this.BtnCancelar.Image = ((System.Drawing.Image)(resources.GetObject("BtnCancelar.Image")));
	    this.BtnCancelar.Location = new System.Drawing.Point(216, 285);
	    this.BtnCancelar.Name = "BtnCancelar";
	    this.BtnCancelar.Size = new System.Drawing.Size(92, 32);
	    this.BtnCancelar.TabIndex = 8;
	    this.BtnCancelar.Text = "Cancelar";
	    // 
	    // ckkSavePassword
	    // 
	    this.ckkSavePassword.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
	    this.ckkSavePassword.Location = new System.Drawing.Point(12, 220);
	    this.ckkSavePassword.Name = "ckkSavePassword";
	    this.ckkSavePassword.Size = new System.Drawing.Size(152, 24);
	    this.ckkSavePassword.TabIndex = 6;
	    this.ckkSavePassword.Text = "Guardar password";
	    // 
	    // label9
	    // 
	    this.label9.Location = new System.Drawing.Point(12, 72);
	    this.label9.Name = "label9";
	    this.label9.Size = new System.Drawing.Size(64, 16);
	    this.label9.TabIndex = 10;
	    this.label9.Text = "Descripción";
	    // 
	    // txtDescripcion
	    // 
	    this.txtDescripcion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
	    this.txtDescripcion.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
	    this.txtDescripcion.Location = new System.Drawing.Point(76, 68);
	    this.txtDescripcion.Name = "txtDescripcion";
	    this.txtDescripcion.Size = new System.Drawing.Size(236, 20);
	    this.txtDescripcion.TabIndex = 2;
	    this.txtDescripcion.Text = "";
	    this.txtDescripcion.TextChanged += new System.EventHandler(this.txtDescripcion_TextChanged);
	    // 
	    // label8
	    // 
	    this.label8.Location = new System.Drawing.Point(12, 44);
	    this.label8.Name = "label8";
	    this.label8.Size = new System.Drawing.Size(64, 16);
	    this.label8.TabIndex = 12;
	    this.label8.Text = "Alias";
	    // 
	    // txtAlias
	    // 
	    this.txtAlias.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
	    this.txtAlias.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
	    this.txtAlias.Location = new System.Drawing.Point(76, 40);
	    this.txtAlias.Name = "txtAlias";
	    this.txtAlias.Size = new System.Drawing.Size(236, 20);
	    this.txtAlias.TabIndex = 1;
	    this.txtAlias.Text = "";
	    // 
	    // chkEnabled
	    // 
	    this.chkEnabled.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
	    this.chkEnabled.Location = new System.Drawing.Point(12, 244);
	    this.chkEnabled.Name = "chkEnabled";
	    this.chkEnabled.TabIndex = 13;
	    this.chkEnabled.Text = "Habilitado";
	    // 
	    // FormOracleServer
	    // 
	    this.AcceptButton = this.BtnAceptar;
	    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
	    this.CancelButton = this.BtnCancelar;
	    this.ClientSize = new System.Drawing.Size(324, 322);
	    this.Controls.Add(this.chkEnabled);
	    this.Controls.Add(this.txtAlias);
	    this.Controls.Add(this.txtDescripcion);
	    this.Controls.Add(this.label7);
	    this.Controls.Add(this.txtPassword);
	    this.Controls.Add(this.label6);
	    this.Controls.Add(this.txtUsuario);
	    this.Controls.Add(this.label3);
	    this.Controls.Add(this.txtTns);
	    this.Controls.Add(this.label8);
	    this.Controls.Add(this.label9);
	    this.Controls.Add(this.ckkSavePassword);
	    this.Controls.Add(this.BtnCancelar);
	    this.Controls.Add(this.BtnAceptar);
	    this.Controls.Add(this.chkAuthenticationType);
	    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
	    this.MaximizeBox = false;
	    this.MinimizeBox = false;
	    this.Name = "FormOracleServer";
	    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
	    this.Text = "Definición de proveedor Oracle";
	    this.ResumeLayout(false);

    }
    #endregion

    private void label3_Click(object sender, System.EventArgs e){
	
    }

    private void chkAuthenticationType_CheckedChanged(object sender, System.EventArgs e) {
	
    }

    private void BtnOk_Click(object sender, System.EventArgs e){
      oracleServer.ServerAlias = txtAlias.Text;
      oracleServer.UseWindowsAuth = chkAuthenticationType.Checked;
      oracleServer.Enabled = chkEnabled.Checked;
      oracleServer.TnsAlias = txtTns.Text;
      oracleServer.UserName = txtUsuario.Text;
      // The setter encrypts whatever it receives, so storing the unchanged box text would encrypt
      // the ciphertext a second time; only an edited entry is assigned.
      if( txtPassword.Text != oracleServer.EncryptedPassword )
        oracleServer.EncryptedPassword = txtPassword.Text; 
      oracleServer.StorePassword = ckkSavePassword.Checked;
      oracleServer.Description = txtDescripcion.Text;
	
    }

    private void txtDescripcion_TextChanged(object sender, System.EventArgs e) {
	
    }
	}
	public class OracleTypeEditor : System.Drawing.Design.UITypeEditor{
		public OracleTypeEditor() {
	

		}
		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value ){
			IWindowsFormsEditorService edSvc = ( IWindowsFormsEditorService )provider.GetService( typeof( IWindowsFormsEditorService ) );
      if (value == null)
        value = new OracleServerSettings();
      
      FormOracleServer f = new FormOracleServer( ( OracleServerSettings )value );

      // The dialog result is not checked: after Cancel the returned object is simply the
      // unmodified one, since edits are only written in BtnOk_Click.
      DialogResult dlgResult = f.ShowDialog();
			
			return f.EditedServer;

		}
		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context ){
			return System.Drawing.Design.UITypeEditorEditStyle.Modal;
		}
	}

}
