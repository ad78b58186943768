namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Reflection;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.AppSupport;
	using ZenlaVo.Common.WinControls;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.DinaMap.WinForms;

	/// <summary>
	/// Summary description for FormSplash.
	/// </summary>
	public class FormSplash : Form, ISplash
	{
		/// <summary>
		/// Static constructor, so the message translation call runs once, before any splash builds
		/// its version text from MSG_Version.
		/// </summary>
		static FormSplash()
		{
			Helpers.TranslateMessages<FormSplash>();
		}

		private static string MSG_Version = "Versión";

		private readonly IApp app;
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label labelAppName;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label labelCopyright;
		private RoundedPanel roundedPanel1;
		private System.Windows.Forms.Label labelStatus;

		public FormSplash(IApp app)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Translations
			Helpers.Translate(this);

			this.app = app;

			// The entry assembly is read rather than this one, so the title and version are those
			// of the running executable.
			AssemblyInfoData data = new AssemblyInfoData(Assembly.GetEntryAssembly());
			labelAppName.Text = data.Title;
			string ver = Util.GetVersionStr(data.Version, true);
			// The text is built as "{0} {1} ({2})". For example, MSG_Version "Versión", version
			// string v and platform p give "Versión v (p)". It is set after translation, so it
			// replaces the designer text.
			labelVersion.Text = string.Format("{0} {1} ({2})", MSG_Version, ver, app.Platform);
			labelCopyright.Text = app.Copyright;
			// Clears the designer placeholder so the status line starts blank.
			labelStatus.Text = "";
		}

		/// <summary>
		/// Clean up any resources being used.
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSplash));
			this.roundedPanel1 = new RoundedPanel();
			this.labelAppName = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.labelVersion = new System.Windows.Forms.Label();
			this.labelStatus = new System.Windows.Forms.Label();
			this.labelCopyright = new System.Windows.Forms.Label();
			this.roundedPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// roundedPanel1
			// 
			this.roundedPanel1.BackColor = System.Drawing.Color.White;
			this.roundedPanel1.BackColor2 = System.Drawing.Color.Gainsboro;
			this.roundedPanel1.BorderColor = System.Drawing.Color.CornflowerBlue;
			this.roundedPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.roundedPanel1.BorderWidth = 3;
			this.roundedPanel1.Controls.Add(this.labelAppName);
			this.roundedPanel1.Controls.Add(this.pictureBox1);
			this.roundedPanel1.Controls.Add(this.labelVersion);
			this.roundedPanel1.Controls.Add(this.labelStatus);
			this.roundedPanel1.Controls.Add(this.labelCopyright);
			this.roundedPanel1.CurveMode = ((ZenlaVo.Common.WinControls.CornerCurveMode)(((ZenlaVo.Common.WinControls.CornerCurveMode.TopLeft | ZenlaVo.Common.WinControls.CornerCurveMode.TopRight) 
				| ZenlaVo.Common.WinControls.CornerCurveMode.BottomRight) 
				| ZenlaVo.Common.WinControls.CornerCurveMode.BottomLeft));
			this.roundedPanel1.CurveRadius = 4;
			this.roundedPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.roundedPanel1.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.roundedPanel1.Location = new System.Drawing.Point(0, 0);
			this.roundedPanel1.Name = "roundedPanel1";
			this.roundedPanel1.Size = new System.Drawing.Size(468, 143);
			this.roundedPanel1.TabIndex = 2;
			// 
			// labelAppName
			// 
			this.labelAppName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelAppName.AutoSize = true;
			this.labelAppName.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelAppName.Location = new System.Drawing.Point(92, 26);
			this.labelAppName.Name = "labelAppName";
			this.labelAppName.Size = new System.Drawing.Size(157, 29);
			this.labelAppName.TabIndex = 0;
			this.labelAppName.Text = "DinaMap2010";
			this.labelAppName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(12, 26);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(64, 64);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			// 
			// labelVersion
			// 
			this.labelVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelVersion.AutoSize = true;
			this.labelVersion.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelVersion.Location = new System.Drawing.Point(94, 58);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(44, 14);
			this.labelVersion.TabIndex = 0;
			this.labelVersion.Text = "Versión";
			this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelStatus
			// 
			this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelStatus.AutoSize = true;
			this.labelStatus.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelStatus.Location = new System.Drawing.Point(94, 114);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(45, 14);
			this.labelStatus.TabIndex = 0;
			this.labelStatus.Text = "Etiqueta";
			this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelCopyright
			// 
			this.labelCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelCopyright.AutoSize = true;
			this.labelCopyright.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelCopyright.Location = new System.Drawing.Point(94, 77);
			this.labelCopyright.Name = "labelCopyright";
			this.labelCopyright.Size = new System.Drawing.Size(170, 14);
			this.labelCopyright.TabIndex = 0;
			this.labelCopyright.Text = "Copyright © 2008-2011 Bratetia";
			this.labelCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// FormSplash
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(468, 143);
			this.Controls.Add(this.roundedPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormSplash";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DinaMap2009";
			this.TopMost = true;
			this.roundedPanel1.ResumeLayout(false);
			this.roundedPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}

		#region ISplash Members

		/// <summary>
		/// Gets or sets the image displayed in this splash screen
		/// </summary>
		public Image Image
		{
			get
			{
				return pictureBox1.Image;
			}

			set
			{
				pictureBox1.Image = value;
			}
		}

		/// <summary>
		/// Displays a message
		/// </summary>
		/// <param name="msg">Message string</param>
		public void SetStatus(string msg)
		{
			labelStatus.Text = msg;
			// DoEvents processes pending messages, so the label repaints during startup work on
			// this thread. Other queued messages also run here.
			Application.DoEvents();
		}

		/// <summary>
		/// Make visible
		/// </summary>
		void ISplash.Show()
		{
			// An explicit interface member, reachable only through ISplash, that delegates to the
			// inherited Form Show.
			base.Show();
		}

		/// <summary>
		/// Make invisible
		/// </summary>
		void ISplash.Close()
		{
			// this.Close resolves to Form.Close, not to this explicit ISplash member, so there is
			// no recursion.
			this.Close();
		}

		#endregion
	}
}
