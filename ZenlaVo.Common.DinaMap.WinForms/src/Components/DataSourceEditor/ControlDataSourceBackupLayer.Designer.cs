using System.ComponentModel;
using System.Windows.Forms;

namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor {
  partial class ControlDataSourceBackupLayer {
    private IContainer components = null;

    private ToolTip toolTip;
    private ErrorProvider errorProvider;
    private GroupBox grpBackupLayer;
    private TextBox tbLayerName;
    private Label lblLayer;
    private Button btnSelectBackupProvider;
    private TextBox tbProviderName;
    private Label lblProviderName;
    private CheckBox cbActivateBackupLayer;
    private TextBox tbDeclId;
    private Label lblDeclId;
    private Button btnSelectBackupLayer;
    private Button btnSelectBackupId;
    private CheckBox cbExclude;

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.btnSelectBackupProvider = new System.Windows.Forms.Button();
      this.tbLayerName = new System.Windows.Forms.TextBox();
      this.tbDeclId = new System.Windows.Forms.TextBox();
      this.tbProviderName = new System.Windows.Forms.TextBox();
      this.btnSelectBackupLayer = new System.Windows.Forms.Button();
      this.btnSelectBackupId = new System.Windows.Forms.Button();
      this.cbExclude = new System.Windows.Forms.CheckBox();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.grpBackupLayer = new System.Windows.Forms.GroupBox();
      this.lblDeclId = new System.Windows.Forms.Label();
      this.lblLayer = new System.Windows.Forms.Label();
      this.lblProviderName = new System.Windows.Forms.Label();
      this.cbActivateBackupLayer = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.grpBackupLayer.SuspendLayout();
      this.SuspendLayout();
      // 
      // btnSelectBackupProvider
      // 
      this.btnSelectBackupProvider.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnSelectBackupProvider.AutoSize = true;
      this.btnSelectBackupProvider.Location = new System.Drawing.Point(320, 25);
      this.btnSelectBackupProvider.Name = "btnSelectBackupProvider";
      this.btnSelectBackupProvider.Size = new System.Drawing.Size(82, 23);
      this.btnSelectBackupProvider.TabIndex = 26;
      this.btnSelectBackupProvider.Text = "Seleccionar...";
      this.toolTip.SetToolTip(this.btnSelectBackupProvider, "Selecciona el proveedor de la capa de respaldo");
      this.btnSelectBackupProvider.UseVisualStyleBackColor = true;
      this.btnSelectBackupProvider.Click += new System.EventHandler(this.SelectBackupProvider);
      // 
      // tbLayerName
      // 
      this.tbLayerName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.errorProvider.SetIconAlignment(this.tbLayerName, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
      this.tbLayerName.Location = new System.Drawing.Point(79, 53);
      this.tbLayerName.Name = "tbLayerName";
      this.tbLayerName.ReadOnly = true;
      this.tbLayerName.Size = new System.Drawing.Size(235, 20);
      this.tbLayerName.TabIndex = 28;
      this.toolTip.SetToolTip(this.tbLayerName, "Nombre de la capa de respaldo");
      // 
      // tbDeclId
      // 
      this.tbDeclId.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.errorProvider.SetIconAlignment(this.tbDeclId, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
      this.tbDeclId.Location = new System.Drawing.Point(79, 79);
      this.tbDeclId.Name = "tbDeclId";
      this.tbDeclId.ReadOnly = true;
      this.tbDeclId.Size = new System.Drawing.Size(235, 20);
      this.tbDeclId.TabIndex = 30;
      this.toolTip.SetToolTip(this.tbDeclId, "Campo identificador de líneas de declaración en la capa de respaldo");
      // 
      // tbProviderName
      // 
      this.tbProviderName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.tbProviderName.Location = new System.Drawing.Point(79, 27);
      this.tbProviderName.Name = "tbProviderName";
      this.tbProviderName.ReadOnly = true;
      this.tbProviderName.Size = new System.Drawing.Size(235, 20);
      this.tbProviderName.TabIndex = 25;
      this.toolTip.SetToolTip(this.tbProviderName, "Proveedor vectorial de la capa de respaldo");
      // 
      // btnSelectBackupLayer
      // 
      this.btnSelectBackupLayer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnSelectBackupLayer.AutoSize = true;
      this.btnSelectBackupLayer.Enabled = false;
      this.btnSelectBackupLayer.Location = new System.Drawing.Point(320, 51);
      this.btnSelectBackupLayer.Name = "btnSelectBackupLayer";
      this.btnSelectBackupLayer.Size = new System.Drawing.Size(82, 23);
      this.btnSelectBackupLayer.TabIndex = 31;
      this.btnSelectBackupLayer.Text = "Seleccionar...";
      this.toolTip.SetToolTip(this.btnSelectBackupLayer, "Selecciona la capa de respaldo");
      this.btnSelectBackupLayer.UseVisualStyleBackColor = true;
      this.btnSelectBackupLayer.Click += new System.EventHandler(this.SelectBackupLayer);
      // 
      // btnSelectBackupId
      // 
      this.btnSelectBackupId.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnSelectBackupId.AutoSize = true;
      this.btnSelectBackupId.Enabled = false;
      this.btnSelectBackupId.Location = new System.Drawing.Point(320, 77);
      this.btnSelectBackupId.Name = "btnSelectBackupId";
      this.btnSelectBackupId.Size = new System.Drawing.Size(82, 23);
      this.btnSelectBackupId.TabIndex = 32;
      this.btnSelectBackupId.Text = "Seleccionar...";
      this.toolTip.SetToolTip(this.btnSelectBackupId, "Selecciona el identificador de la capa de respaldo");
      this.btnSelectBackupId.UseVisualStyleBackColor = true;
      this.btnSelectBackupId.Click += new System.EventHandler(this.SelectBackupId);
      // 
      // cbExclude
      // 
      this.cbExclude.AutoSize = true;
      this.cbExclude.Location = new System.Drawing.Point(22, 108);
      this.cbExclude.Name = "cbExclude";
      this.cbExclude.Size = new System.Drawing.Size(229, 17);
      this.cbExclude.TabIndex = 31;
      this.cbExclude.Text = "Excluir líneas de declaración sin geometría";
      this.toolTip.SetToolTip(this.cbExclude, "No se guardarán las líneas de declaración que no tengan geometría");
      this.cbExclude.UseVisualStyleBackColor = true;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // grpBackupLayer
      // 
      this.grpBackupLayer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.grpBackupLayer.Controls.Add(this.cbExclude);
      this.grpBackupLayer.Controls.Add(this.btnSelectBackupId);
      this.grpBackupLayer.Controls.Add(this.btnSelectBackupLayer);
      this.grpBackupLayer.Controls.Add(this.tbDeclId);
      this.grpBackupLayer.Controls.Add(this.lblDeclId);
      this.grpBackupLayer.Controls.Add(this.tbLayerName);
      this.grpBackupLayer.Controls.Add(this.lblLayer);
      this.grpBackupLayer.Controls.Add(this.btnSelectBackupProvider);
      this.grpBackupLayer.Controls.Add(this.tbProviderName);
      this.grpBackupLayer.Controls.Add(this.lblProviderName);
      this.grpBackupLayer.Enabled = false;
      this.grpBackupLayer.Location = new System.Drawing.Point(25, 15);
      this.grpBackupLayer.Name = "grpBackupLayer";
      this.grpBackupLayer.Size = new System.Drawing.Size(420, 131);
      this.grpBackupLayer.TabIndex = 23;
      this.grpBackupLayer.TabStop = false;
      // 
      // lblDeclId
      // 
      this.lblDeclId.AutoSize = true;
      this.lblDeclId.Location = new System.Drawing.Point(21, 82);
      this.lblDeclId.Name = "lblDeclId";
      this.lblDeclId.Size = new System.Drawing.Size(54, 13);
      this.lblDeclId.TabIndex = 29;
      this.lblDeclId.Text = "Campo ID";
      this.lblDeclId.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // lblLayer
      // 
      this.lblLayer.AutoSize = true;
      this.lblLayer.Location = new System.Drawing.Point(43, 56);
      this.lblLayer.Name = "lblLayer";
      this.lblLayer.Size = new System.Drawing.Size(32, 13);
      this.lblLayer.TabIndex = 27;
      this.lblLayer.Text = "Capa";
      this.lblLayer.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // lblProviderName
      // 
      this.lblProviderName.AutoSize = true;
      this.lblProviderName.Location = new System.Drawing.Point(19, 30);
      this.lblProviderName.Name = "lblProviderName";
      this.lblProviderName.Size = new System.Drawing.Size(56, 13);
      this.lblProviderName.TabIndex = 24;
      this.lblProviderName.Text = "Proveedor";
      this.lblProviderName.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // cbActivateBackupLayer
      // 
      this.cbActivateBackupLayer.AutoSize = true;
      this.cbActivateBackupLayer.Location = new System.Drawing.Point(35, 15);
      this.cbActivateBackupLayer.Name = "cbActivateBackupLayer";
      this.cbActivateBackupLayer.Size = new System.Drawing.Size(144, 17);
      this.cbActivateBackupLayer.TabIndex = 25;
      this.cbActivateBackupLayer.Text = "Activar capa de respaldo";
      this.cbActivateBackupLayer.UseVisualStyleBackColor = true;
      this.cbActivateBackupLayer.CheckedChanged += new System.EventHandler(this.ActivateBackupLayer);
      // 
      // ControlDataSourceBackupLayer
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.cbActivateBackupLayer);
      this.Controls.Add(this.grpBackupLayer);
      this.Name = "ControlDataSourceBackupLayer";
      this.Size = new System.Drawing.Size(470, 250);
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.grpBackupLayer.ResumeLayout(false);
      this.grpBackupLayer.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
