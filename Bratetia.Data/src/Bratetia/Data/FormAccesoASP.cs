/*
 * Shows a fixed tool window for editing the connection settings of an AccesoASPX. The constructor
 * copies each setting into a control, and the AccesoASPX property reads the controls back into a
 * new instance, so callers read it after ShowDialog returns OK. The OK and Cancel buttons close
 * the dialog through their DialogResult. Two handlers keep the firewall idle-minutes fields in
 * step with their checkbox and range-check the minutes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Windows.Forms.Design;

using Oracle.DataAccess.Client;

using System.Data.Common;

using Bratetia.Globalization;
using Bratetia.Geometry;
using Bratetia.Network;
using Bratetia.SimpleControls;

namespace Bratetia.Data
{
	/// <summary>
	/// Description of FormAccesoASP.
	/// </summary>
	public class FormAccesoASP : System.Windows.Forms.Form
	{
		public System.Windows.Forms.TextBox txtDescripcion;
		private System.Windows.Forms.Label label7;
		private Bratetia.SimpleControls.Button btnCancelar;
		private Bratetia.SimpleControls.Button btnOK;
		private System.Windows.Forms.Label label8;
		public System.Windows.Forms.TextBox txtUrl;
		private System.Windows.Forms.Label label6;
		public System.Windows.Forms.TextBox txtServidor;
		private System.Windows.Forms.CheckBox chkSeguro;
		private System.Windows.Forms.Label lbConnSegura;
		public CheckBox chkHttps;
		private System.Windows.Forms.Label lbProxyCompat;
		private System.Windows.Forms.CheckBox chkProxyCompat;
		private Label lbCompresion;
		private System.Windows.Forms.CheckBox chkUsarCompresion;
		private Label lbResolucionNombres;
		private CheckBox chkResolucionNombres;
		private Label label2;
		private CheckBox chkCortafuego;
		private Label lbt;
		private Label label1;
		private TextBox txtMinutos;
		
		
		private System.ComponentModel.Container components;

		
		public FormAccesoASP(AccesoASPX aspx)
		{
			
			// InitializeComponent must run first so the controls exist; the copies below then
			// replace designer defaults such as 30 minutes and the ticked compression and firewall
			// boxes.
			InitializeComponent();
			Translator.T(this);
			
			txtUrl.Text = aspx.URL;
			chkHttps.Checked = aspx.connSeguraAlGrabar;
			txtDescripcion.Text = aspx.Description;
			txtServidor.Text = aspx.ServerAlias;
			chkProxyCompat.Checked = aspx.compatProxyAntiguo;
			// Only Compress ticks the box; any other compression type shows unchecked and comes
			// back as NoCompress.
			if(aspx.tipoCompresionEnvio == AccesoASPX.AspxCompressionType.Compress)
				chkUsarCompresion.Checked = true;
			else
				chkUsarCompresion.Checked = false;
			
			chkResolucionNombres.Checked = aspx.resolucionPreviaNombres;
			// A false value differs from the designer's ticked default, so CheckedChanged fires
			// and hides the minutes fields; true fires nothing and they stay visible.
			chkCortafuego.Checked = aspx.firewallPresent;
			// Changing Text fires txtMinutos_TextChanged, so a stored value outside 5 to 60 shows
			// the warning before the dialog opens.
			txtMinutos.Text = aspx.firewallIddleMinutes.ToString();
		}
		

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAccesoASP));
			this.txtDescripcion = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.btnCancelar = new Bratetia.SimpleControls.Button();
			this.btnOK = new Bratetia.SimpleControls.Button();
			this.label8 = new System.Windows.Forms.Label();
			this.txtUrl = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.txtServidor = new System.Windows.Forms.TextBox();
			this.chkSeguro = new System.Windows.Forms.CheckBox();
			this.lbConnSegura = new System.Windows.Forms.Label();
			this.chkHttps = new System.Windows.Forms.CheckBox();
			this.lbProxyCompat = new System.Windows.Forms.Label();
			this.chkProxyCompat = new System.Windows.Forms.CheckBox();
			this.lbCompresion = new System.Windows.Forms.Label();
			this.chkUsarCompresion = new System.Windows.Forms.CheckBox();
			this.lbResolucionNombres = new System.Windows.Forms.Label();
			this.chkResolucionNombres = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.chkCortafuego = new System.Windows.Forms.CheckBox();
			this.lbt = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.txtMinutos = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// txtDescripcion
			// 
			this.txtDescripcion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtDescripcion.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtDescripcion.Location = new System.Drawing.Point(118, 92);
			
			this.txtDescripcion.Name = "txtDescripcion";
			this.txtDescripcion.Size = new System.Drawing.Size(462, 20);
			this.txtDescripcion.TabIndex = 3;
			
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(12, 92);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(63, 13);
			this.label7.TabIndex = 16;
			this.label7.Text = "Descripción";
			// 
			// btnCancelar
			// 
			this.btnCancelar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancelar.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancelar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCancelar.ForeColor = System.Drawing.Color.Blue;
			this.btnCancelar.Image = ((System.Drawing.Image)(resources.GetObject("btnCancelar.Image")));
			this.btnCancelar.Location = new System.Drawing.Point(476, 325);
			this.btnCancelar.Name = "btnCancelar";
			this.btnCancelar.Size = new System.Drawing.Size(104, 32);
			this.btnCancelar.TabIndex = 5;
			this.btnCancelar.Text = "&Cancelar";
			this.btnCancelar.UseVisualStyleBackColor = false;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnOK.BackColor = System.Drawing.SystemColors.Control;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnOK.ForeColor = System.Drawing.Color.Blue;
			this.btnOK.Image = ((System.Drawing.Image)(resources.GetObject("btnOK.Image")));
			
			this.btnOK.Location = new System.Drawing.Point(12, 325);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(104, 32);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "&Aceptar";
			this.btnOK.UseVisualStyleBackColor = false;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(12, 14);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(77, 13);
			this.label8.TabIndex = 13;
			this.label8.Text = "URL del reposit.";
			// 
			// txtUrl
			// 
			this.txtUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtUrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtUrl.Location = new System.Drawing.Point(118, 14);
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.Size = new System.Drawing.Size(462, 20);
			this.txtUrl.TabIndex = 1;
			this.txtUrl.Text = "txtUrl";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(12, 66);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(29, 13);
			this.label6.TabIndex = 19;
			this.label6.Text = "Alias";
			// 
			// txtServidor
			// 
			this.txtServidor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtServidor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtServidor.Location = new System.Drawing.Point(118, 66);
			this.txtServidor.Name = "txtServidor";
			this.txtServidor.Size = new System.Drawing.Size(462, 20);
			this.txtServidor.TabIndex = 2;
			// 
			// chkSeguro
			// 
			this.chkSeguro.Checked = true;
			this.chkSeguro.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkSeguro.Location = new System.Drawing.Point(265, 153);
			this.chkSeguro.Name = "chkSeguro";
			this.chkSeguro.Size = new System.Drawing.Size(24, 24);
			this.chkSeguro.TabIndex = 20;
			// 
			// lbConnSegura
			// 
			this.lbConnSegura.AutoSize = true;
			this.lbConnSegura.Location = new System.Drawing.Point(12, 160);
			this.lbConnSegura.Name = "lbConnSegura";
			this.lbConnSegura.Size = new System.Drawing.Size(101, 13);
			this.lbConnSegura.TabIndex = 21;
			this.lbConnSegura.Text = "Conexión segura";
			// 
			// chkHttps
			// 
			
			this.chkHttps.Location = new System.Drawing.Point(118, 40);
			this.chkHttps.Name = "chkHttps";
			this.chkHttps.Size = new System.Drawing.Size(204, 16);
			this.chkHttps.TabIndex = 24;
			this.chkHttps.Text = "Conectar HTTPS";
			// 
			// lbProxyCompat
			// 
			this.lbProxyCompat.AutoSize = true;
			this.lbProxyCompat.Location = new System.Drawing.Point(12, 188);
			this.lbProxyCompat.Name = "lbProxyCompat";
			this.lbProxyCompat.Size = new System.Drawing.Size(153, 13);
			this.lbProxyCompat.TabIndex = 25;
			this.lbProxyCompat.Text = "Compatible con proxys viejos";
			// 
			// chkProxyCompat
			// 
			this.chkProxyCompat.Location = new System.Drawing.Point(265, 181);
			this.chkProxyCompat.Name = "chkProxyCompat";
			this.chkProxyCompat.Size = new System.Drawing.Size(24, 24);
			this.chkProxyCompat.TabIndex = 26;
			// 
			// lbCompresion
			// 
			this.lbCompresion.AutoSize = true;
			this.lbCompresion.Location = new System.Drawing.Point(12, 134);
			this.lbCompresion.Name = "lbCompresion";
			this.lbCompresion.Size = new System.Drawing.Size(124, 13);
			this.lbCompresion.TabIndex = 27;
			this.lbCompresion.Text = "Comprimir datos enviados";
			// 
			// chkUsarCompresion
			// 
			this.chkUsarCompresion.AutoSize = true;
			this.chkUsarCompresion.Checked = true;
			this.chkUsarCompresion.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkUsarCompresion.Location = new System.Drawing.Point(265, 133);
			this.chkUsarCompresion.Name = "chkUsarCompresion";
			this.chkUsarCompresion.Size = new System.Drawing.Size(15, 14);
			this.chkUsarCompresion.TabIndex = 28;
			this.chkUsarCompresion.UseVisualStyleBackColor = true;
			// 
			// lbResolucionNombres
			// 
			this.lbResolucionNombres.AutoSize = true;
			this.lbResolucionNombres.Location = new System.Drawing.Point(12, 214);
			this.lbResolucionNombres.Name = "lbResolucionNombres";
			this.lbResolucionNombres.Size = new System.Drawing.Size(236, 13);
			this.lbResolucionNombres.TabIndex = 29;
			this.lbResolucionNombres.Text = "Mandar resolver identificadores antes del envío";
			// 
			// chkResolucionNombres
			// 
			this.chkResolucionNombres.AutoSize = true;
			this.chkResolucionNombres.Location = new System.Drawing.Point(265, 211);
			this.chkResolucionNombres.Name = "chkResolucionNombres";
			this.chkResolucionNombres.Size = new System.Drawing.Size(15, 14);
			this.chkResolucionNombres.TabIndex = 30;
			this.chkResolucionNombres.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 242);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(309, 13);
			this.label2.TabIndex = 31;
			this.label2.Text = "El acceso a través de este ASPX se realiza tras cortafuegos";
			// 
			// chkCortafuego
			// 
			this.chkCortafuego.AutoSize = true;
			this.chkCortafuego.Checked = true;
			this.chkCortafuego.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkCortafuego.Location = new System.Drawing.Point(340, 241);
			this.chkCortafuego.Name = "chkCortafuego";
			this.chkCortafuego.Size = new System.Drawing.Size(15, 14);
			this.chkCortafuego.TabIndex = 33;
			this.chkCortafuego.UseVisualStyleBackColor = true;
			this.chkCortafuego.CheckedChanged += new System.EventHandler(this.chkCortafuego_CheckedChanged);
			// 
			// lbt
			// 
			this.lbt.AutoSize = true;
			this.lbt.Location = new System.Drawing.Point(367, 242);
			this.lbt.Name = "lbt";
			this.lbt.Size = new System.Drawing.Size(64, 13);
			this.lbt.TabIndex = 32;
			this.lbt.Text = "Tiempo ocioso";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(483, 242);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(87, 13);
			this.label1.TabIndex = 32;
			this.label1.Text = "minutos antes del";
			// 
			// txtMinutos
			// 
			this.txtMinutos.Location = new System.Drawing.Point(440, 238);
			this.txtMinutos.Name = "txtMinutos";
			this.txtMinutos.Size = new System.Drawing.Size(33, 20);
			this.txtMinutos.TabIndex = 34;
			this.txtMinutos.Text = "30";
			this.txtMinutos.TextChanged += new System.EventHandler(this.txtMinutos_TextChanged);
			// 
			// FormAccesoASP
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancelar;
			this.ClientSize = new System.Drawing.Size(598, 371);
			this.Controls.Add(this.txtMinutos);
			this.Controls.Add(this.chkCortafuego);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbt);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.chkResolucionNombres);
			this.Controls.Add(this.lbResolucionNombres);
			this.Controls.Add(this.chkUsarCompresion);
			this.Controls.Add(this.lbCompresion);
			this.Controls.Add(this.chkProxyCompat);
			this.Controls.Add(this.lbProxyCompat);
			this.Controls.Add(this.chkHttps);
			this.Controls.Add(this.lbConnSegura);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.txtServidor);
			this.Controls.Add(this.txtDescripcion);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.txtUrl);
			this.Controls.Add(this.chkSeguro);
			this.Controls.Add(this.btnCancelar);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FormAccesoASP";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Propiedades del origen ASPX";
			this.Load += new System.EventHandler(this.FormAccesoASP_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
			
		}


		#endregion
		
		/// <summary>
		/// Each read returns a new object; a number left out of range, such as 3, is only warned
		/// about by the TextChanged handler and is stored as it is.
		/// </summary>
		public AccesoASPX AccesoASPX
		{
			get
			{
				AccesoASPX acc = new AccesoASPX();
				acc.URL = this.txtUrl.Text;
				acc.connSeguraAlGrabar = this.chkHttps.Checked;
				acc.Description = this.txtDescripcion.Text;
				acc.ServerAlias = this.txtServidor.Text;
				acc.compatProxyAntiguo = this.chkProxyCompat.Checked;
				if(this.chkUsarCompresion.Checked)
					acc.tipoCompresionEnvio = AccesoASPX.AspxCompressionType.Compress;
				else
					acc.tipoCompresionEnvio = AccesoASPX.AspxCompressionType.NoCompress;
				
				acc.resolucionPreviaNombres = chkResolucionNombres.Checked;
				acc.firewallPresent = chkCortafuego.Checked;
				acc.firewallIddleMinutes = Convert.ToInt32( txtMinutos.Text );

				return acc;
			}
		}

		private void btnOK_Click( object sender, System.EventArgs e )
		{
		}

		private void FormAccesoASP_Load( object sender, System.EventArgs e )
		{
		}

		private void chkCortafuego_CheckedChanged( object sender, System.EventArgs e )
		{
			bool ch = this.chkCortafuego.Checked;
			this.txtMinutos.Visible = ch;
			this.lbt.Visible = ch;
			this.label1.Visible = ch;
		}
		
		/// <summary>
		/// Runs on each edit: 45 passes, but typing it shows the warning at 4 and keeps the text,
		/// while unparsable text such as an empty box warns and resets to 30, which re-enters this
		/// handler in range.
		/// </summary>
		private void txtMinutos_TextChanged( object sender, EventArgs e )
		{
			try
			{
				int m = Convert.ToInt32( this.txtMinutos.Text );
				if( m < 5 || m > 60 )
				{
					DialogResult dr = MessageBox.Show( this, "El número de minutos debe ser un entero entre 5 y 60" );
				}
			}
			catch( Exception )
			{
				DialogResult dr = MessageBox.Show( this, "El número de minutos debe ser un entero entre 5 y 60" );
				this.txtMinutos.Text = "30";
			}
		}
	} // Fin de la clase FormAccesoASP
} // Fin del namespace Data
