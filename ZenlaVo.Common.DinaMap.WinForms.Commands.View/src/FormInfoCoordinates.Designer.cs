namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    partial class FormInfoCoordinates
    {
        private System.ComponentModel.IContainer components;
        private ZenlaVo.Common.WinControls.FormSettingsWriter formSettingsWriter;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ListView lvCoordinates;
        private System.Windows.Forms.ColumnHeader columnHeaderX;
        private System.Windows.Forms.ColumnHeader columnHeaderY;
        private System.Windows.Forms.ColumnHeader columnHeaderIdx;
        private System.Windows.Forms.ColumnHeader columnHeaderZ;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        private System.Windows.Forms.Label lblId;
        private System.Windows.Forms.Label lblIdLabel;
        private System.Windows.Forms.Label lblSrid;
        private System.Windows.Forms.Label lblSridLabel;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.formSettingsWriter = new ZenlaVo.Common.WinControls.FormSettingsWriter(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.lvCoordinates = new System.Windows.Forms.ListView();
            this.columnHeaderIdx = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderX = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderY = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderZ = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.lblIdLabel = new System.Windows.Forms.Label();
            this.lblId = new System.Windows.Forms.Label();
            this.lblSridLabel = new System.Windows.Forms.Label();
            this.lblSrid = new System.Windows.Forms.Label();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // formSettingsWriter
            // 
            this.formSettingsWriter.Parent = this;
            // 
            // lvCoordinates
            // 
            this.lvCoordinates.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                                        | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lvCoordinates.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]
                                                {
                                                    this.columnHeaderIdx,
                                                    this.columnHeaderX,
                                                    this.columnHeaderY,
                                                    this.columnHeaderZ
                                                });
            this.lvCoordinates.ContextMenuStrip = this.contextMenuStrip;
            this.lvCoordinates.FullRowSelect = true;
            this.lvCoordinates.GridLines = true;
            this.lvCoordinates.LabelWrap = false;
            this.lvCoordinates.Location = new System.Drawing.Point(12, 47);
            this.lvCoordinates.Name = "lvCoordinates";
            this.lvCoordinates.Size = new System.Drawing.Size(301, 207);
            this.lvCoordinates.TabIndex = 9;
            this.toolTip1.SetToolTip(this.lvCoordinates, "Coordenadas de la geometría seleccionada");
            this.lvCoordinates.UseCompatibleStateImageBehavior = false;
            this.lvCoordinates.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderIdx
            // 
            this.columnHeaderIdx.Text = "#";
            this.columnHeaderIdx.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeaderIdx.Width = 40;
            // 
            // columnHeaderX
            // 
            this.columnHeaderX.Text = "X";
            this.columnHeaderX.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeaderX.Width = 80;
            // 
            // columnHeaderY
            // 
            this.columnHeaderY.Text = "Y";
            this.columnHeaderY.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeaderY.Width = 80;
            // 
            // columnHeaderZ
            // 
            this.columnHeaderZ.Text = "Z";
            this.columnHeaderZ.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeaderZ.Width = 80;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.copyToolStripMenuItem });
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(152, 26);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Image = ZenlaVo.Common.DinaMap.WinForms.Commands.View.Properties.Resources.page_copy;
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control;
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.copyToolStripMenuItem.Text = "&Copiar";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.Copy);
            // 
            // lblIdLabel
            // 
            this.lblIdLabel.AutoSize = true;
            this.lblIdLabel.Location = new System.Drawing.Point(12, 13);
            this.lblIdLabel.Name = "lblIdLabel";
            this.lblIdLabel.Size = new System.Drawing.Size(87, 13);
            this.lblIdLabel.TabIndex = 10;
            this.lblIdLabel.Text = "ID de geometría:";
            // 
            // lblId
            // 
            this.lblId.AutoSize = true;
            this.lblId.Location = new System.Drawing.Point(105, 13);
            this.lblId.Name = "lblId";
            this.lblId.Size = new System.Drawing.Size(10, 13);
            this.lblId.TabIndex = 11;
            this.lblId.Text = "-";
            // 
            // lblSridLabel
            // 
            this.lblSridLabel.AutoSize = true;
            this.lblSridLabel.Location = new System.Drawing.Point(12, 31);
            this.lblSridLabel.Name = "lblSridLabel";
            this.lblSridLabel.Size = new System.Drawing.Size(102, 13);
            this.lblSridLabel.TabIndex = 10;
            this.lblSridLabel.Text = "SRID de geometría:";
            // 
            // lblSrid
            // 
            this.lblSrid.AutoSize = true;
            this.lblSrid.Location = new System.Drawing.Point(120, 31);
            this.lblSrid.Name = "lblSrid";
            this.lblSrid.Size = new System.Drawing.Size(10, 13);
            this.lblSrid.TabIndex = 11;
            this.lblSrid.Text = "-";
            // 
            // FormInfoCoordinates
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(325, 266);
            this.Controls.Add(this.lblSrid);
            this.Controls.Add(this.lblId);
            this.Controls.Add(this.lblSridLabel);
            this.Controls.Add(this.lblIdLabel);
            this.Controls.Add(this.lvCoordinates);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(341, 151);
            this.Name = "FormInfoCoordinates";
            this.ShowInTaskbar = false;
            this.Text = "Información de coordenadas";
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPressed);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
