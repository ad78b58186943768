namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor
{
    partial class FormSecondaryTableEditor
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonAccept;
        private System.Windows.Forms.Button buttonCancel;
        private ZenlaVo.Common.WinControls.FormSettingsWriter persistWindowState1;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.TextBox textBoxSecondaryTable;
        private System.Windows.Forms.TextBox textBoxPrimaryTable;
        private System.Windows.Forms.Button buttonChangedSecondaryTable;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.Button buttonDeleteJoinColumn;
        private System.Windows.Forms.Button buttonAddJoinColumn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnPrimary;
        private System.Windows.Forms.DataGridViewButtonColumn columnSelectPrimaryColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSecondary;
        private System.Windows.Forms.DataGridViewButtonColumn columnSelectSecondaryColumn;
        private System.Windows.Forms.ToolTip toolTip1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSecondaryTableEditor));
            this.buttonAccept = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.textBoxPrimaryTable = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.buttonChangedSecondaryTable = new System.Windows.Forms.Button();
            this.textBoxSecondaryTable = new System.Windows.Forms.TextBox();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.columnPrimary = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnSelectPrimaryColumn = new System.Windows.Forms.DataGridViewButtonColumn();
            this.columnSecondary = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnSelectSecondaryColumn = new System.Windows.Forms.DataGridViewButtonColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonAddJoinColumn = new System.Windows.Forms.Button();
            this.buttonDeleteJoinColumn = new System.Windows.Forms.Button();
            this.persistWindowState1 = new ZenlaVo.Common.WinControls.FormSettingsWriter(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonAccept
            // 
            this.buttonAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonAccept.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonAccept.Location = new System.Drawing.Point(132, 234);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new System.Drawing.Size(90, 26);
            this.buttonAccept.TabIndex = 13;
            this.buttonAccept.Text = "Aceptar";
            this.buttonAccept.UseVisualStyleBackColor = false;
            this.buttonAccept.Click += new System.EventHandler(this.buttonAccept_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(228, 234);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(90, 26);
            this.buttonCancel.TabIndex = 14;
            this.buttonCancel.Text = "Cancelar";
            this.buttonCancel.UseVisualStyleBackColor = false;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            this.errorProvider.SetIconAlignment(this.textBoxPrimaryTable, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            // 
            // textBoxPrimaryTable
            // 
            this.textBoxPrimaryTable.Location = new System.Drawing.Point(142, 22);
            this.textBoxPrimaryTable.Name = "textBoxPrimaryTable";
            this.textBoxPrimaryTable.ReadOnly = true;
            this.textBoxPrimaryTable.Size = new System.Drawing.Size(211, 20);
            this.textBoxPrimaryTable.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(12, 25);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(124, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Tabla principal";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(12, 51);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(124, 13);
            this.label7.TabIndex = 2;
            this.label7.Text = "Tabla secundaria";
            this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // buttonChangedSecondaryTable
            // 
            this.buttonChangedSecondaryTable.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.pencil;
            this.buttonChangedSecondaryTable.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonChangedSecondaryTable.Location = new System.Drawing.Point(373, 48);
            this.buttonChangedSecondaryTable.Name = "buttonChangedSecondaryTable";
            this.buttonChangedSecondaryTable.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonChangedSecondaryTable.Size = new System.Drawing.Size(28, 20);
            this.buttonChangedSecondaryTable.TabIndex = 4;
            this.buttonChangedSecondaryTable.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.buttonChangedSecondaryTable, "Cambiar tabla");
            this.buttonChangedSecondaryTable.UseVisualStyleBackColor = true;
            // 
            // textBoxSecondaryTable
            // 
            this.textBoxSecondaryTable.Location = new System.Drawing.Point(142, 48);
            this.textBoxSecondaryTable.Name = "textBoxSecondaryTable";
            this.textBoxSecondaryTable.ReadOnly = true;
            this.textBoxSecondaryTable.Size = new System.Drawing.Size(211, 20);
            this.textBoxSecondaryTable.TabIndex = 3;
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnPrimary,
            this.columnSelectPrimaryColumn,
            this.columnSecondary,
            this.columnSelectSecondaryColumn});
            this.dataGridView.GridColor = System.Drawing.Color.LightGray;
            this.dataGridView.Location = new System.Drawing.Point(29, 101);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowHeadersWidth = 22;
            this.dataGridView.RowTemplate.Height = 20;
            this.dataGridView.Size = new System.Drawing.Size(357, 127);
            this.dataGridView.TabIndex = 26;
            // 
            // columnPrimary
            // 
            this.columnPrimary.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnPrimary.DataPropertyName = "PrimaryColumn";
            this.columnPrimary.FillWeight = 35F;
            this.columnPrimary.HeaderText = "Principal";
            this.columnPrimary.Name = "columnPrimary";
            this.columnPrimary.ReadOnly = true;
            this.columnPrimary.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.columnPrimary.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnPrimary.ToolTipText = "Nombre de la columna en la tabla principal";
            // 
            // columnSelectPrimaryColumn
            // 
            this.columnSelectPrimaryColumn.HeaderText = "";
            this.columnSelectPrimaryColumn.Name = "columnSelectPrimaryColumn";
            this.columnSelectPrimaryColumn.Text = "...";
            this.columnSelectPrimaryColumn.ToolTipText = "Seleccionar columna primaria";
            this.columnSelectPrimaryColumn.UseColumnTextForButtonValue = true;
            this.columnSelectPrimaryColumn.Width = 25;
            // 
            // columnSecondary
            // 
            this.columnSecondary.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnSecondary.DataPropertyName = "SecondaryColumn";
            this.columnSecondary.FillWeight = 35F;
            this.columnSecondary.HeaderText = "Secundaria";
            this.columnSecondary.Name = "columnSecondary";
            this.columnSecondary.ReadOnly = true;
            this.columnSecondary.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.columnSecondary.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnSecondary.ToolTipText = "Nombre de la columna en la tabla secundaria";
            // 
            // columnSelectSecondaryColumn
            // 
            this.columnSelectSecondaryColumn.HeaderText = "";
            this.columnSelectSecondaryColumn.Name = "columnSelectSecondaryColumn";
            this.columnSelectSecondaryColumn.Text = "...";
            this.columnSelectSecondaryColumn.ToolTipText = "Seleccionar columna secundaria";
            this.columnSelectSecondaryColumn.UseColumnTextForButtonValue = true;
            this.columnSelectSecondaryColumn.Width = 25;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(26, 85);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(163, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Columnas que definen la relación";
            // 
            // buttonAddJoinColumn
            // 
            this.buttonAddJoinColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddJoinColumn.Image = ((System.Drawing.Image)(resources.GetObject("buttonAddJoinColumn.Image")));
            this.buttonAddJoinColumn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddJoinColumn.Location = new System.Drawing.Point(393, 120);
            this.buttonAddJoinColumn.Name = "buttonAddJoinColumn";
            this.buttonAddJoinColumn.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonAddJoinColumn.Size = new System.Drawing.Size(28, 20);
            this.buttonAddJoinColumn.TabIndex = 11;
            this.buttonAddJoinColumn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.buttonAddJoinColumn, "Añadir columna");
            this.buttonAddJoinColumn.UseVisualStyleBackColor = true;
            // 
            // buttonDeleteJoinColumn
            // 
            this.buttonDeleteJoinColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeleteJoinColumn.Image = ((System.Drawing.Image)(resources.GetObject("buttonDeleteJoinColumn.Image")));
            this.buttonDeleteJoinColumn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteJoinColumn.Location = new System.Drawing.Point(393, 143);
            this.buttonDeleteJoinColumn.Name = "buttonDeleteJoinColumn";
            this.buttonDeleteJoinColumn.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDeleteJoinColumn.Size = new System.Drawing.Size(28, 20);
            this.buttonDeleteJoinColumn.TabIndex = 12;
            this.buttonDeleteJoinColumn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.buttonDeleteJoinColumn, "Quitar la columna seleccionada");
            this.buttonDeleteJoinColumn.UseVisualStyleBackColor = true;
            // 
            // persistWindowState1
            // 
            this.persistWindowState1.Parent = null;
            // 
            // FormSecondaryTableEditor
            // 
            this.AcceptButton = this.buttonAccept;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(450, 266);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.textBoxSecondaryTable);
            this.Controls.Add(this.textBoxPrimaryTable);
            this.Controls.Add(this.buttonDeleteJoinColumn);
            this.Controls.Add(this.buttonChangedSecondaryTable);
            this.Controls.Add(this.buttonAddJoinColumn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonAccept);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormSecondaryTableEditor";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Tabla secundaria de una Consulta";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
