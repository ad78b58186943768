namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.DinaMap.DocumentModel;
	using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
	using ZenlaVo.Common.DinaMap.WinForms;

	/// <summary>
	/// Form with support for multiple visualization (views)
	/// </summary>
	public class FormView : Form
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Position is set by the caller, since StartPosition is Manual. KeyPreview lets the form
		/// see keys before its child controls.
		/// </summary>
		public FormView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Runs after InitializeComponent so the controls to translate already exist.
			Helpers.Translate(this);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormView));
			this.SuspendLayout();
			// 
			// FormView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "FormView";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Vista";
			this.ResumeLayout(false);
		}
	}
}
