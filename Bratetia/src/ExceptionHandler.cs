/*
 * Shows exceptions in a modal, always-on-top dialog, or rethrows them when there is no interactive
 * session. The static handler properties wrap OnThreadException and OnUnhandledException, and both
 * lead through ShowException to DoShowException. DoShowException skips SilentException, logs to
 * AppInfo when its log is open, and then builds the form. An ApplicationException gets a short
 * message-only layout. Any other exception fills the details through SetException. The Details
 * check box calls ShowDetails or HideDetails, which resize the window around the fixed-height
 * message panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Threading;

using Bratetia.Globalization;

namespace Bratetia
{
	/// <summary>
	/// Description résumée de CustomExceptionForm.
	/// </summary>
	public class ExceptionHandler : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBoxTrace;
		private System.Windows.Forms.TextBox textBoxType;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxTargetSite;
		private System.Windows.Forms.Label labelError;
		private System.Windows.Forms.Button bClose;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.CheckBox bDetails;
		private System.Windows.Forms.Panel panelMessage;
		private System.Windows.Forms.GroupBox groupBoxDetails;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.PictureBox pbIcon;
		private System.ComponentModel.IContainer components;

		public ExceptionHandler ()
		{
			// Necesario para la compatibilidad con el Diseñador de Windows Forms
			InitializeComponent();
			// Runs after InitializeComponent, once the controls passed with the form exist.
			Translator.T (this);

			// The dialog starts collapsed, so the details group only appears after the check box
			// is ticked.
			HideDetails ();
		}

		private void bClose_Click (object sender, System.EventArgs e)
		{
			Close ();
		}


		private void bDetails_CheckedChanged(object sender, System.EventArgs e)
		{
			if (bDetails. Checked)
			{
				ShowDetails ();
			}
			else
			{
				HideDetails ();
			}
		}

		private void HideDetails ()
		{
			// The border height is the title bar plus the frame. With Height 474 and
			// ClientSize.Height 448 it is 26, so the collapsed height is 26 + 138 + 3 + 3 = 170.
			int borderHeight = Height - ClientSize. Height;
			groupBoxDetails. Visible = false;
			Height = borderHeight + panelMessage. Height + DockPadding. Top + DockPadding. Bottom;

			this. CenterToScreen ();
		}

		private void ShowDetails ()
		{
			int borderHeight = Height - ClientSize. Height;
			groupBoxDetails. Visible = true;
			// Reserves 300 pixels for the details group. With the same numbers the expanded height
			// is 26 + 300 + 138 + 6 = 470.
			Height = borderHeight + 300 + panelMessage. Height + DockPadding. Top + DockPadding. Bottom;

			this. CenterToScreen ();
		}

		private void SetException (Exception ex, string caption)
		{

			Text			= caption;
			textBoxType. Text		= ex. GetType (). ToString ();
			textBoxTargetSite. Text		= ex. TargetSite != null ? ex. TargetSite. ToString (): "";
			// For these two wrapper types, the inner exception's stack trace is placed before the
			// outer one.
			if (ex. InnerException != null && 
				(ex is TargetInvocationException || ex is InvalidOperationException))
			{
				textBoxTrace. Text		= ex. InnerException.StackTrace + "\r\n" + ex. StackTrace;
			}
			else
			{
				textBoxTrace. Text		= ex. StackTrace;
			}


			string texto = Bratetia.Globalization.Translator.T (ex.Message);
			// Walks to the innermost exception and appends each translated message after ":" and a
			// newline. After the loop, ex is the innermost exception, so the checks below see only
			// that one.
			while (ex.InnerException != null)
			{
				ex = ex.InnerException;
				texto += ":" + "\n" + Bratetia.Globalization.Translator.T (ex.Message);
			}
			if (ex is System.IO.FileNotFoundException)
			{
				texto += Bratetia.Globalization.Translator.T ("\nArchivo: '") + (ex as System.IO.FileNotFoundException).FileName + "'";
			}
			else if (ex is ArgumentException)
			{
				ArgumentException argException = (ex as ArgumentException);
				texto += Bratetia.Globalization.Translator.T ("\nParámetro: '") + argException.ParamName + "'";
			}
			labelError. Text		= texto;
		}

		/// <summary>
		/// Each get returns a new delegate. It can be subscribed to an event of type
		/// ThreadExceptionEventHandler.
		/// </summary>
		public static ThreadExceptionEventHandler EventHandler
		{
			get
			{
				return new ThreadExceptionEventHandler (OnThreadException);
			}
		}

		private static void OnThreadException (object sender, ThreadExceptionEventArgs t)
		{
			Exception ex	= t. Exception;
			if (ex != null)
			{
				ShowException (t. Exception);
			}
		}

		public static UnhandledExceptionEventHandler UnhandledEventHandler
		{
			get
			{
				return new UnhandledExceptionEventHandler (OnUnhandledException);
			}
		}

		private static void OnUnhandledException (object sender, UnhandledExceptionEventArgs e)
		{
			// If ExceptionObject is not an Exception, the cast gives null and nothing is shown.
			Exception ex = e. ExceptionObject as Exception;
			if (ex != null)
			{
				ShowException (ex);
			}
		}

		public static void ShowException (Exception ex)
		{
			DoShowException (ex, "ERROR");
		}

		public static void ShowException (Exception ex, string caption)
		{
			DoShowException (ex, caption);
		}

		private static void DoShowException (Exception ex, string caption)
		{
			// Si la excepción es una SilentException no mostramos el error. Utilizado en combinación con CommandLibrary para no mostrar errores que provoca
			// el cerrar el programa
			if (ex is SilentException)
				return;

			// saving info
			if (AppInfo.LogIsOpen)
				AppInfo.Log (ex);

			// Without a user session, the exception is rethrown after logging instead of opening a
			// dialog.
			if (!SystemInformation.UserInteractive)
				throw ex;

			try
			{
				ExceptionHandler eh = new ExceptionHandler ();

				// An ApplicationException shows its untranslated message on white, with the
				// details hidden, image 0 and half the width.
				if (ex is ApplicationException)
				{
					// message without details
					eh. Text					= Bratetia.Globalization.Translator.T ("Mensaje de la Aplicación");
					eh. labelError. Text		= ex. Message;
					eh. panel1. BackColor	= Color. White;
					eh. groupBoxDetails. Visible	= false;
					eh. bDetails. Visible	= false;
					eh. pbIcon. Image			= eh. imageList. Images [0];

					// ancho más pequeño
					eh. Width					/= 2;
				}
				else
				{
					// The caption is translated here, and image 1 marks an error.
					eh. SetException (ex, Bratetia.Globalization.Translator.T (caption));
					eh. pbIcon. Image			= eh. imageList. Images [1];
				}

				eh. ShowDialog ();
			}
			catch (Exception ex2)
			{
				// If building or showing the dialog fails, both messages and the original trace go
				// to Utils.CriticalError.
				Bratetia . Utils.CriticalError (ex2. Message + "\n\n" + ex. Message + "\n\n" + ex. StackTrace);
			}
		}

		/// <summary>
		/// Limpiar los recursos que se estén utilizando.
		/// </summary>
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
		/// Método necesario para admitir el Diseñador. No se puede modificar
		/// el contenido de este método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Bratetia.ExceptionHandler));
			this.groupBoxDetails = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxTargetSite = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxType = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxTrace = new System.Windows.Forms.TextBox();
			this.labelError = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pbIcon = new System.Windows.Forms.PictureBox();
			this.bClose = new System.Windows.Forms.Button();
			this.panel3 = new System.Windows.Forms.Panel();
			this.bDetails = new System.Windows.Forms.CheckBox();
			this.panelMessage = new System.Windows.Forms.Panel();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.groupBoxDetails.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panelMessage.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxDetails
			// 
			this.groupBoxDetails.Controls.Add(this.label2);
			this.groupBoxDetails.Controls.Add(this.textBoxTargetSite);
			this.groupBoxDetails.Controls.Add(this.label3);
			this.groupBoxDetails.Controls.Add(this.textBoxType);
			this.groupBoxDetails.Controls.Add(this.label1);
			this.groupBoxDetails.Controls.Add(this.textBoxTrace);
			this.groupBoxDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxDetails.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBoxDetails.Location = new System.Drawing.Point(3, 141);
			this.groupBoxDetails.Name = "groupBoxDetails";
			this.groupBoxDetails.Size = new System.Drawing.Size(632, 304);
			this.groupBoxDetails.TabIndex = 2;
			this.groupBoxDetails.TabStop = false;
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(8, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "Traza";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxTargetSite
			// 
			this.textBoxTargetSite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.textBoxTargetSite.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.textBoxTargetSite.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxTargetSite.Location = new System.Drawing.Point(56, 40);
			this.textBoxTargetSite.Name = "textBoxTargetSite";
			this.textBoxTargetSite.ReadOnly = true;
			this.textBoxTargetSite.Size = new System.Drawing.Size(564, 13);
			this.textBoxTargetSite.TabIndex = 3;
			this.textBoxTargetSite.Text = "";
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Location = new System.Drawing.Point(8, 40);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Lugar: ";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxType
			// 
			this.textBoxType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.textBoxType.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.textBoxType.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxType.Location = new System.Drawing.Point(56, 20);
			this.textBoxType.Name = "textBoxType";
			this.textBoxType.ReadOnly = true;
			this.textBoxType.Size = new System.Drawing.Size(564, 13);
			this.textBoxType.TabIndex = 1;
			this.textBoxType.Text = "";
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(8, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Tipo: ";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxTrace
			// 
			this.textBoxTrace.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxTrace.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.textBoxTrace.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxTrace.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBoxTrace.Location = new System.Drawing.Point(8, 72);
			this.textBoxTrace.Multiline = true;
			this.textBoxTrace.Name = "textBoxTrace";
			this.textBoxTrace.ReadOnly = true;
			this.textBoxTrace.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxTrace.Size = new System.Drawing.Size(615, 226);
			this.textBoxTrace.TabIndex = 5;
			this.textBoxTrace.Text = "";
			this.textBoxTrace.WordWrap = false;
			// 
			// labelError
			// 
			this.labelError.BackColor = System.Drawing.Color.Transparent;
			this.labelError.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelError.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.labelError.Location = new System.Drawing.Point(35, 3);
			this.labelError.Name = "labelError";
			this.labelError.Size = new System.Drawing.Size(592, 98);
			this.labelError.TabIndex = 0;
			this.labelError.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Gold;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.labelError);
			this.panel1.Controls.Add(this.pbIcon);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.DockPadding.All = 3;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(632, 106);
			this.panel1.TabIndex = 9;
			// 
			// pbIcon
			// 
			this.pbIcon.Dock = System.Windows.Forms.DockStyle.Left;
			this.pbIcon.Image = ((System.Drawing.Image)(resources.GetObject("pbIcon.Image")));
			this.pbIcon.Location = new System.Drawing.Point(3, 3);
			this.pbIcon.Name = "pbIcon";
			this.pbIcon.Size = new System.Drawing.Size(32, 32);
			this.pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbIcon.TabIndex = 1;
			this.pbIcon.TabStop = false;
			// 
			// bClose
			// 
			this.bClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bClose.Dock = System.Windows.Forms.DockStyle.Right;
			this.bClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bClose.Location = new System.Drawing.Point(531, 3);
			this.bClose.Name = "bClose";
			this.bClose.Size = new System.Drawing.Size(98, 26);
			this.bClose.TabIndex = 0;
			this.bClose.Text = "Cerrar";
			this.bClose.Click += new System.EventHandler(this.bClose_Click);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.bDetails);
			this.panel3.Controls.Add(this.bClose);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel3.DockPadding.All = 3;
			this.panel3.Location = new System.Drawing.Point(0, 106);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(632, 32);
			this.panel3.TabIndex = 3;
			// 
			// bDetails
			// 
			this.bDetails.Dock = System.Windows.Forms.DockStyle.Left;
			this.bDetails.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bDetails.Location = new System.Drawing.Point(3, 3);
			this.bDetails.Name = "bDetails";
			this.bDetails.Size = new System.Drawing.Size(98, 26);
			this.bDetails.TabIndex = 1;
			this.bDetails.Text = "Detalles ...";
			this.bDetails.CheckedChanged += new System.EventHandler(this.bDetails_CheckedChanged);
			// 
			// panelMessage
			// 
			this.panelMessage.Controls.Add(this.panel1);
			this.panelMessage.Controls.Add(this.panel3);
			this.panelMessage.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelMessage.Location = new System.Drawing.Point(3, 3);
			this.panelMessage.Name = "panelMessage";
			this.panelMessage.Size = new System.Drawing.Size(632, 138);
			this.panelMessage.TabIndex = 4;
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList.ImageSize = new System.Drawing.Size(32, 32);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ExceptionHandler
			// 
			this.AcceptButton = this.bClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.bClose;
			this.ClientSize = new System.Drawing.Size(638, 448);
			this.Controls.Add(this.groupBoxDetails);
			this.Controls.Add(this.panelMessage);
			this.DockPadding.All = 3;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExceptionHandler";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.groupBoxDetails.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panelMessage.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
