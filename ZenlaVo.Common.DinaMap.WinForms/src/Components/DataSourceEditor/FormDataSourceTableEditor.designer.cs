namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor
{
  partial class FormDataSourceTableEditor
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Button buttonAccept;
    private System.Windows.Forms.Button buttonCancel;
    private ZenlaVo.Common.WinControls.FormSettingsWriter persistWindowState1;
    private System.Windows.Forms.ErrorProvider errorProvider;
    private ControlDataSourceTableEditor controlDataSourceTableEditor;
    private System.Windows.Forms.TabControl tabControl;
    private System.Windows.Forms.TabPage tabPage1;
    private System.Windows.Forms.TabPage parentLayerPage;
    private ControlDataSourceRelatedLayer controlDataSourceRelatedLayer;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.TabPage backupLayerPage;
    private ControlDataSourceBackupLayer controlDataSourceBackupLayer;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDataSourceTableEditor));
      this.buttonAccept = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.tabControl = new System.Windows.Forms.TabControl();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.controlDataSourceTableEditor = new ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor.ControlDataSourceTableEditor();
      this.parentLayerPage = new System.Windows.Forms.TabPage();
      this.controlDataSourceRelatedLayer = new ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor.ControlDataSourceRelatedLayer();
      this.backupLayerPage = new System.Windows.Forms.TabPage();
      this.panel1 = new System.Windows.Forms.Panel();
      this.persistWindowState1 = new ZenlaVo.Common.WinControls.FormSettingsWriter(this.components);
      this.controlDataSourceBackupLayer = new ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor.ControlDataSourceBackupLayer();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.tabControl.SuspendLayout();
      this.tabPage1.SuspendLayout();
      this.parentLayerPage.SuspendLayout();
      this.backupLayerPage.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // buttonAccept
      // 
      this.buttonAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonAccept.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonAccept.Location = new System.Drawing.Point(522, 3);
      this.buttonAccept.Name = "buttonAccept";
      this.buttonAccept.Size = new System.Drawing.Size(90, 26);
      this.buttonAccept.TabIndex = 1;
      this.buttonAccept.Text = "Aceptar";
      this.buttonAccept.UseVisualStyleBackColor = false;
      this.buttonAccept.Click += new System.EventHandler(this.buttonAccept_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.buttonCancel.Location = new System.Drawing.Point(618, 3);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(90, 26);
      this.buttonCancel.TabIndex = 2;
      this.buttonCancel.Text = "Cancelar";
      this.buttonCancel.UseVisualStyleBackColor = false;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // tabControl
      // 
      this.tabControl.Controls.Add(this.tabPage1);
      this.tabControl.Controls.Add(this.parentLayerPage);
      this.tabControl.Controls.Add(this.backupLayerPage);
      this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl.Location = new System.Drawing.Point(4, 4);
      this.tabControl.Name = "tabControl";
      this.tabControl.SelectedIndex = 0;
      this.tabControl.Size = new System.Drawing.Size(754, 380);
      this.tabControl.TabIndex = 3;
      // 
      // tabPage1
      // 
      this.tabPage1.Controls.Add(this.controlDataSourceTableEditor);
      this.tabPage1.Location = new System.Drawing.Point(4, 22);
      this.tabPage1.Name = "tabPage1";
      this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage1.Size = new System.Drawing.Size(746, 354);
      this.tabPage1.TabIndex = 0;
      this.tabPage1.Text = "Definición de datos";
      this.tabPage1.UseVisualStyleBackColor = true;
      // 
      // controlDataSourceTableEditor
      // 
      this.controlDataSourceTableEditor.Dock = System.Windows.Forms.DockStyle.Fill;
      this.controlDataSourceTableEditor.Location = new System.Drawing.Point(3, 3);
      this.controlDataSourceTableEditor.MinimumSize = new System.Drawing.Size(740, 340);
      this.controlDataSourceTableEditor.Name = "controlDataSourceTableEditor";
      this.controlDataSourceTableEditor.Size = new System.Drawing.Size(740, 348);
      this.controlDataSourceTableEditor.TabIndex = 0;
      // 
      // parentLayerPage
      // 
      this.parentLayerPage.Controls.Add(this.controlDataSourceRelatedLayer);
      this.parentLayerPage.Location = new System.Drawing.Point(4, 22);
      this.parentLayerPage.Name = "parentLayerPage";
      this.parentLayerPage.Padding = new System.Windows.Forms.Padding(3);
      this.parentLayerPage.Size = new System.Drawing.Size(746, 354);
      this.parentLayerPage.TabIndex = 1;
      this.parentLayerPage.Text = "Capa padre";
      this.parentLayerPage.UseVisualStyleBackColor = true;
      // 
      // controlDataSourceRelatedLayer
      // 
      this.controlDataSourceRelatedLayer.Dock = System.Windows.Forms.DockStyle.Fill;
      this.controlDataSourceRelatedLayer.Location = new System.Drawing.Point(3, 3);
      this.controlDataSourceRelatedLayer.Name = "controlDataSourceRelatedLayer";
      this.controlDataSourceRelatedLayer.Size = new System.Drawing.Size(740, 348);
      this.controlDataSourceRelatedLayer.TabIndex = 0;
      // 
      // backupLayerPage
      // 
      this.backupLayerPage.Controls.Add(this.controlDataSourceBackupLayer);
      this.backupLayerPage.Location = new System.Drawing.Point(4, 22);
      this.backupLayerPage.Name = "backupLayerPage";
      this.backupLayerPage.Padding = new System.Windows.Forms.Padding(3);
      this.backupLayerPage.Size = new System.Drawing.Size(746, 354);
      this.backupLayerPage.TabIndex = 2;
      this.backupLayerPage.Text = "Capa de respaldo";
      this.backupLayerPage.UseVisualStyleBackColor = true;
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.buttonAccept);
      this.panel1.Controls.Add(this.buttonCancel);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel1.Location = new System.Drawing.Point(4, 384);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(754, 34);
      this.panel1.TabIndex = 4;
      // 
      // persistWindowState1
      // 
      this.persistWindowState1.Parent = null;
      // 
      // controlDataSourceBackupLayer
      // 
      this.controlDataSourceBackupLayer.Dock = System.Windows.Forms.DockStyle.Fill;
      this.controlDataSourceBackupLayer.Location = new System.Drawing.Point(3, 3);
      this.controlDataSourceBackupLayer.Name = "controlDataSourceBackupLayer";
      this.controlDataSourceBackupLayer.Size = new System.Drawing.Size(740, 348);
      this.controlDataSourceBackupLayer.TabIndex = 0;
      // 
      // FormDataSourceTableEditor
      // 
      this.AcceptButton = this.buttonAccept;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(762, 418);
      this.Controls.Add(this.tabControl);
      this.Controls.Add(this.panel1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MinimumSize = new System.Drawing.Size(770, 445);
      this.Name = "FormDataSourceTableEditor";
      this.Padding = new System.Windows.Forms.Padding(4, 4, 4, 0);
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Editor de Tablas";
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.tabControl.ResumeLayout(false);
      this.tabPage1.ResumeLayout(false);
      this.parentLayerPage.ResumeLayout(false);
      this.backupLayerPage.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion
  }
}
