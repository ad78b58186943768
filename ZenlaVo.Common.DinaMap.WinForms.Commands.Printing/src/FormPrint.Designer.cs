namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Printing
{
    partial class FormPrint
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
			_printDocumentFactory.DeleteTempFiles();

			if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPrint));
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnOpenRst = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btnPrint = new System.Windows.Forms.ToolStripDropDownButton();
			this.btnPrintSelectedEntities = new System.Windows.Forms.ToolStripMenuItem();
			this.btnPrintCurrentView = new System.Windows.Forms.ToolStripMenuItem();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.formSettingsWriter1 = new ZenlaVo.Common.WinControls.FormSettingsWriter(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.lblInfo = new System.Windows.Forms.Label();
			this.chkScreenVisulization = new System.Windows.Forms.CheckBox();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnOpenRst,
            this.toolStripSeparator1,
            this.btnPrint});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(364, 25);
			this.toolStrip1.TabIndex = 6;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// btnOpenRst
			// 
			this.btnOpenRst.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnOpenRst.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.Printing.Properties.Resources.Folder;
			this.btnOpenRst.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnOpenRst.Name = "btnOpenRst";
			this.btnOpenRst.Size = new System.Drawing.Size(23, 22);
			this.btnOpenRst.Text = "Seleccionar una plantilla";
			this.btnOpenRst.Click += new System.EventHandler(this.btnOpenRst_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// btnPrint
			// 
			this.btnPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnPrint.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnPrintSelectedEntities,
            this.btnPrintCurrentView});
			this.btnPrint.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.Printing.Properties.Resources.printer;
			this.btnPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnPrint.Name = "btnPrint";
			this.btnPrint.Size = new System.Drawing.Size(29, 22);
			this.btnPrint.Text = "toolStripDropDownButton1";
			// 
			// btnPrintSelectedEntities
			// 
			this.btnPrintSelectedEntities.Name = "btnPrintSelectedEntities";
			this.btnPrintSelectedEntities.Size = new System.Drawing.Size(202, 22);
			this.btnPrintSelectedEntities.Text = "Entidades Seleccionadas";
			this.btnPrintSelectedEntities.Click += new System.EventHandler(this.btnPrintSelectedEntities_Click);
			// 
			// btnPrintCurrentView
			// 
			this.btnPrintCurrentView.Name = "btnPrintCurrentView";
			this.btnPrintCurrentView.Size = new System.Drawing.Size(202, 22);
			this.btnPrintCurrentView.Text = "Vista Actual";
			this.btnPrintCurrentView.Click += new System.EventHandler(this.btnPrintCurrentView_Click);
			// 
			// pictureBox
			// 
			this.pictureBox.BackColor = System.Drawing.Color.White;
			this.pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox.Location = new System.Drawing.Point(0, 91);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(364, 168);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 11;
			this.pictureBox.TabStop = false;
			// 
			// formSettingsWriter1
			// 
			this.formSettingsWriter1.Parent = this;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.lblInfo);
			this.panel1.Controls.Add(this.chkScreenVisulization);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.ForeColor = System.Drawing.Color.DarkRed;
			this.panel1.Location = new System.Drawing.Point(0, 25);
			this.panel1.Name = "panel1";
			this.panel1.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.panel1.Size = new System.Drawing.Size(364, 66);
			this.panel1.TabIndex = 14;
			// 
			// lblInfo
			// 
			this.lblInfo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblInfo.Location = new System.Drawing.Point(5, 0);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(354, 32);
			this.lblInfo.TabIndex = 13;
			this.lblInfo.Text = "...";
			this.lblInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// chkScreenVisulization
			// 
			this.chkScreenVisulization.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.chkScreenVisulization.Location = new System.Drawing.Point(5, 32);
			this.chkScreenVisulization.Name = "chkScreenVisulization";
			this.chkScreenVisulization.Size = new System.Drawing.Size(354, 34);
			this.chkScreenVisulization.TabIndex = 15;
			this.chkScreenVisulization.Text = "Utilizar la configuración de vista activa en pantalla ";
			this.chkScreenVisulization.UseVisualStyleBackColor = true;
			// 
			// FormPrint
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(364, 259);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.toolStrip1);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormPrint";
			this.TabText = "Imprimir";
			this.Text = "Imprimir";
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton btnOpenRst;
		protected System.Windows.Forms.PictureBox pictureBox;
		private ZenlaVo.Common.WinControls.FormSettingsWriter formSettingsWriter1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.CheckBox chkScreenVisulization;
		private System.Windows.Forms.ToolStripDropDownButton btnPrint;
		private System.Windows.Forms.ToolStripMenuItem btnPrintSelectedEntities;
		private System.Windows.Forms.ToolStripMenuItem btnPrintCurrentView;
	}
}
