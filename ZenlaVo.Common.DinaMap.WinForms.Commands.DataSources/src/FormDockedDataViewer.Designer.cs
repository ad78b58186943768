using WeifenLuo.WinFormsUI.Docking;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    partial class FormDockedDataViewer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDockedDataViewer));
            this.controlDataViewer = GetControlDataViewer();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.buttonConfigure = new System.Windows.Forms.ToolStripButton();
            this.buttonClear = new System.Windows.Forms.ToolStripButton();
            this.buttonGo = new System.Windows.Forms.ToolStripButton();
            this.buttonSave = new System.Windows.Forms.ToolStripButton();
            this.labelHeader = new System.Windows.Forms.ToolStripLabel();
            this.labelProgress = new System.Windows.Forms.ToolStripLabel();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // controlDataViewer
            // 
            this.controlDataViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlDataViewer.Location = new System.Drawing.Point(0, 25);
            this.controlDataViewer.Name = "controlDataViewer";
            this.controlDataViewer.Size = new System.Drawing.Size(445, 253);
            this.controlDataViewer.TabIndex = 1;
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonConfigure,
            this.buttonClear,
            this.buttonGo,
            this.buttonSave,
            this.labelHeader,
            this.labelProgress});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip.Size = new System.Drawing.Size(445, 25);
            this.toolStrip.TabIndex = 3;
            this.toolStrip.Text = "toolStrip";
            // 
            // buttonConfigure
            // 
            this.buttonConfigure.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonConfigure.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources.Properties.Resources.table_gear;
            this.buttonConfigure.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonConfigure.Margin = new System.Windows.Forms.Padding(2, 1, 0, 2);
            this.buttonConfigure.Name = "buttonConfigure";
            this.buttonConfigure.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.buttonConfigure.Size = new System.Drawing.Size(23, 22);
            this.buttonConfigure.Text = "toolStripButton1";
            this.buttonConfigure.ToolTipText = "Configura el DataSource asociado";
            // 
            // buttonClear
            // 
            this.buttonClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonClear.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources.Properties.Resources._095;
            this.buttonClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonClear.Margin = new System.Windows.Forms.Padding(2, 1, 0, 2);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.buttonClear.Size = new System.Drawing.Size(23, 22);
            this.buttonClear.Text = "toolStripButton1";
            this.buttonClear.ToolTipText = "Borra el contenido de la lista";
            // 
            // buttonGo
            // 
            this.buttonGo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonGo.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources.Properties.Resources.bullet_go;
            this.buttonGo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonGo.Margin = new System.Windows.Forms.Padding(2, 1, 0, 2);
            this.buttonGo.Name = "buttonGo";
            this.buttonGo.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.buttonGo.Size = new System.Drawing.Size(23, 22);
            this.buttonGo.Text = "Selecciona entidad";
            this.buttonGo.ToolTipText = "Selecciona la entidad geométrica relacionada";
            // 
            // buttonSave
            // 
            this.buttonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonSave.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources.Properties.Resources.save;
            this.buttonSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonSave.Margin = new System.Windows.Forms.Padding(2, 1, 0, 2);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.buttonSave.Size = new System.Drawing.Size(23, 22);
            this.buttonSave.Text = "Salvar";
            this.buttonSave.ToolTipText = "Salva los cambios realizados";
            // 
            // labelHeader
            // 
            this.labelHeader.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(0, 22);
            // 
            // labelProgress
            // 
            this.labelProgress.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.labelProgress.BackColor = System.Drawing.Color.Orange;
            this.labelProgress.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelProgress.ForeColor = System.Drawing.Color.Navy;
            this.labelProgress.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.labelProgress.Name = "labelProgress";
            this.labelProgress.Size = new System.Drawing.Size(0, 22);
            // 
            // FormDockedDataViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(445, 278);
            this.Controls.Add(this.controlDataViewer);
            this.Controls.Add(this.toolStrip);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HideOnClose = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormDockedDataViewer";
            this.ShowHint = DockState.DockBottom;
            this.TabText = "Datos de la capa";
            this.Text = "Datos de la capa";
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private ZenlaVo.Common.DinaMap.WinForms.Viewer.ControlDataViewer controlDataViewer;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton buttonConfigure;
        private System.Windows.Forms.ToolStripButton buttonClear;
        private System.Windows.Forms.ToolStripButton buttonGo;
        private System.Windows.Forms.ToolStripLabel labelHeader;
        private System.Windows.Forms.ToolStripButton buttonSave;
        private System.Windows.Forms.ToolStripLabel labelProgress;
    }
}
