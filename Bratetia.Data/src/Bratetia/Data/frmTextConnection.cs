/*
 * Shows a small fixed dialog with two status labels, one for reading the server database and one
 * for saving on the client. TextReadServer and TextWriteServer mark the current step by painting
 * its label red and the other black. Callers switch between them as the work moves from one step
 * to the next.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Bratetia.Globalization;

namespace Bratetia.Data
{
	/// <summary>
	/// Summary description for frmTextConnection.
	/// </summary>
	/// 
	public class frmTextConnection : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblServidor;
		private System.Windows.Forms.Label lblCliente;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmTextConnection()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Runs after InitializeComponent, so the labels already exist when the form is handed
			// to Translator.T.
			Translator.T(this);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Código generado por el Diseñador de Windows Forms
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblServidor = new System.Windows.Forms.Label();
			this.lblCliente = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblServidor
			// 
			this.lblServidor.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblServidor.ForeColor = System.Drawing.Color.Black;
			this.lblServidor.Location = new System.Drawing.Point(40, 24);
			this.lblServidor.Name = "lblServidor";
			this.lblServidor.Size = new System.Drawing.Size(248, 16);
			this.lblServidor.TabIndex = 0;
			this.lblServidor.Text = "Lectura de base de datos del servidor...";
			// 
			// lblCliente
			// 
			this.lblCliente.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCliente.ForeColor = System.Drawing.Color.Black;
			this.lblCliente.Location = new System.Drawing.Point(40, 64);
			this.lblCliente.Name = "lblCliente";
			this.lblCliente.Size = new System.Drawing.Size(248, 16);
			this.lblCliente.TabIndex = 1;
			this.lblCliente.Text = "Guardando datos en el cliente...";
			// 
			// frmTextConnection
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(338, 127);
			this.Controls.Add(this.lblCliente);
			this.Controls.Add(this.lblServidor);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmTextConnection";
			this.ShowInTaskbar = false;
			this.Text = "Conexión a datos alfanuméricos";
			this.TopMost = true;
			this.ResumeLayout(false);

		}



		#endregion

		public void TextReadServer()
		{
			this.lblServidor.ForeColor=Color.Red;
			this.lblCliente.ForeColor=Color.Black;
		}

		public void  TextWriteServer()
		{
			this.lblCliente.ForeColor=Color.Red;
			this.lblServidor.ForeColor=Color.Black;
		}
	}
}
