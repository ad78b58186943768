using WeifenLuo.WinFormsUI.Docking;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    partial class FormShowInfo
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
            this.PropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // PropertyGrid
            // 
            this.PropertyGrid.BackColor = System.Drawing.SystemColors.Control;
            this.PropertyGrid.CategoryForeColor = System.Drawing.Color.Maroon;
            this.PropertyGrid.CommandsForeColor = System.Drawing.SystemColors.ControlText;
            this.PropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PropertyGrid.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PropertyGrid.HelpVisible = false;
            this.PropertyGrid.Location = new System.Drawing.Point(0, 0);
            this.PropertyGrid.Name = "PropertyGrid";
            this.PropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.PropertyGrid.Size = new System.Drawing.Size(264, 470);
            this.PropertyGrid.TabIndex = 0;
            this.PropertyGrid.ToolbarVisible = false;
            this.PropertyGrid.ViewForeColor = System.Drawing.Color.Navy;
            // 
            // FormShowInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(264, 470);
            this.Controls.Add(this.PropertyGrid);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HideOnClose = true;
            this.Name = "FormShowParentGuideInfo";
            this.ShowHint = DockState.DockRight;
            this.TabText = "Info";
            this.Text = "Info";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
