namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor
{
    partial class ControlDataSourceRelatedLayer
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
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlDataSourceRelatedLayer));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxRelatedLayerName = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.buttonChangeRelatedLayer = new System.Windows.Forms.Button();
            this.buttonDeleteAllColumns = new System.Windows.Forms.Button();
            this.buttonDeleteColumn = new System.Windows.Forms.Button();
            this.buttonAddColumn = new System.Windows.Forms.Button();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnChangeColumn = new System.Windows.Forms.DataGridViewButtonColumn();
            this.ColumnLayerAttributeName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnChangeAttribute = new System.Windows.Forms.DataGridViewButtonColumn();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.textBoxLayerName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(22, 44);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(121, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Capa padre";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // textBoxRelatedLayerName
            // 
            this.textBoxRelatedLayerName.Location = new System.Drawing.Point(149, 41);
            this.textBoxRelatedLayerName.Name = "textBoxRelatedLayerName";
            this.textBoxRelatedLayerName.ReadOnly = true;
            this.textBoxRelatedLayerName.Size = new System.Drawing.Size(211, 20);
            this.textBoxRelatedLayerName.TabIndex = 1;
            // 
            // buttonChangeRelatedLayer
            // 
            this.buttonChangeRelatedLayer.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.pencil;
            this.buttonChangeRelatedLayer.Location = new System.Drawing.Point(384, 41);
            this.buttonChangeRelatedLayer.Name = "buttonChangeRelatedLayer";
            this.buttonChangeRelatedLayer.Size = new System.Drawing.Size(29, 20);
            this.buttonChangeRelatedLayer.TabIndex = 15;
            this.toolTip1.SetToolTip(this.buttonChangeRelatedLayer, "Cambia la capa relacionada");
            this.buttonChangeRelatedLayer.UseVisualStyleBackColor = true;
            // 
            // buttonDeleteAllColumns
            // 
            this.buttonDeleteAllColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeleteAllColumns.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources._095;
            this.buttonDeleteAllColumns.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteAllColumns.Location = new System.Drawing.Point(483, 168);
            this.buttonDeleteAllColumns.Name = "buttonDeleteAllColumns";
            this.buttonDeleteAllColumns.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDeleteAllColumns.Size = new System.Drawing.Size(28, 24);
            this.buttonDeleteAllColumns.TabIndex = 18;
            this.buttonDeleteAllColumns.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.buttonDeleteAllColumns, "Borra todas las columnas");
            this.buttonDeleteAllColumns.UseVisualStyleBackColor = true;
            // 
            // buttonDeleteColumn
            // 
            this.buttonDeleteColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeleteColumn.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources._101;
            this.buttonDeleteColumn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteColumn.Location = new System.Drawing.Point(483, 138);
            this.buttonDeleteColumn.Name = "buttonDeleteColumn";
            this.buttonDeleteColumn.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDeleteColumn.Size = new System.Drawing.Size(28, 24);
            this.buttonDeleteColumn.TabIndex = 17;
            this.buttonDeleteColumn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.buttonDeleteColumn, "Borra la columna seleccionada");
            this.buttonDeleteColumn.UseVisualStyleBackColor = true;
            // 
            // buttonAddColumn
            // 
            this.buttonAddColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddColumn.Image = ((System.Drawing.Image)(resources.GetObject("buttonAddColumn.Image")));
            this.buttonAddColumn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddColumn.Location = new System.Drawing.Point(483, 108);
            this.buttonAddColumn.Name = "buttonAddColumn";
            this.buttonAddColumn.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonAddColumn.Size = new System.Drawing.Size(28, 24);
            this.buttonAddColumn.TabIndex = 16;
            this.buttonAddColumn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.buttonAddColumn, "Añade una nueva columna");
            this.buttonAddColumn.UseVisualStyleBackColor = true;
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
            this.ColumnName,
            this.ColumnChangeColumn,
            this.ColumnLayerAttributeName,
            this.ColumnChangeAttribute});
            this.dataGridView.GridColor = System.Drawing.Color.LightGray;
            this.dataGridView.Location = new System.Drawing.Point(25, 88);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowHeadersWidth = 22;
            this.dataGridView.RowTemplate.Height = 20;
            this.dataGridView.Size = new System.Drawing.Size(452, 231);
            this.dataGridView.TabIndex = 14;
            // 
            // ColumnName
            // 
            this.ColumnName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColumnName.DataPropertyName = "Name";
            this.ColumnName.FillWeight = 35F;
            this.ColumnName.HeaderText = "Columna";
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.ReadOnly = true;
            this.ColumnName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnName.ToolTipText = "Nombre de la columna en la tabla";
            // 
            // ColumnChangeColumn
            // 
            this.ColumnChangeColumn.HeaderText = "";
            this.ColumnChangeColumn.Name = "ColumnChangeColumn";
            this.ColumnChangeColumn.Width = 25;
            // 
            // ColumnLayerAttributeName
            // 
            this.ColumnLayerAttributeName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColumnLayerAttributeName.DataPropertyName = "LayerAttributeName";
            this.ColumnLayerAttributeName.FillWeight = 35F;
            this.ColumnLayerAttributeName.HeaderText = "Atributo";
            this.ColumnLayerAttributeName.Name = "ColumnLayerAttributeName";
            this.ColumnLayerAttributeName.ReadOnly = true;
            this.ColumnLayerAttributeName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnLayerAttributeName.ToolTipText = "Nombre del atributo en la capa";
            // 
            // ColumnChangeAttribute
            // 
            this.ColumnChangeAttribute.HeaderText = "";
            this.ColumnChangeAttribute.Name = "ColumnChangeAttribute";
            this.ColumnChangeAttribute.Width = 25;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            this.errorProvider.SetIconAlignment(this.textBoxLayerName, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            // 
            // textBoxLayerName
            // 
            this.textBoxLayerName.Location = new System.Drawing.Point(149, 15);
            this.textBoxLayerName.Name = "textBoxLayerName";
            this.textBoxLayerName.ReadOnly = true;
            this.textBoxLayerName.Size = new System.Drawing.Size(211, 20);
            this.textBoxLayerName.TabIndex = 21;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(22, 18);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(121, 13);
            this.label5.TabIndex = 20;
            this.label5.Text = "Capa";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // ControlDataSourceRelatedLayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBoxLayerName);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.buttonDeleteAllColumns);
            this.Controls.Add(this.buttonDeleteColumn);
            this.Controls.Add(this.buttonAddColumn);
            this.Controls.Add(this.buttonChangeRelatedLayer);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.textBoxRelatedLayerName);
            this.Controls.Add(this.label1);
            this.Name = "ControlDataSourceRelatedLayer";
            this.Size = new System.Drawing.Size(539, 325);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxRelatedLayerName;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.Button buttonChangeRelatedLayer;
        private System.Windows.Forms.Button buttonDeleteAllColumns;
        private System.Windows.Forms.Button buttonDeleteColumn;
        private System.Windows.Forms.Button buttonAddColumn;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnName;
        private System.Windows.Forms.DataGridViewButtonColumn ColumnChangeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnLayerAttributeName;
        private System.Windows.Forms.DataGridViewButtonColumn ColumnChangeAttribute;
        private System.Windows.Forms.TextBox textBoxLayerName;
        private System.Windows.Forms.Label label5;
    }
}
