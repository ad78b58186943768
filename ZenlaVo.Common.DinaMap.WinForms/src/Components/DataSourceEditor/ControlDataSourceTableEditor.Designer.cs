namespace ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor
{
    partial class ControlDataSourceTableEditor
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            #region Variable Declaration

            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlDataSourceTableEditor));
            this.checkBoxReadOnly = new System.Windows.Forms.CheckBox();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.columnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnCaption = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnQuery = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnLayerAttributeName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnDataType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnReadOnly = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnVisible = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnSearchable = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnWidth = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnAlignment = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.columnFormat = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnFactor = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.textBoxLayerName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBoxTableName = new System.Windows.Forms.TextBox();
            this.labelTableName = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.buttonDeleteAllColumns = new System.Windows.Forms.Button();
            this.buttonChangeTableAndLayer = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.buttonDown = new System.Windows.Forms.Button();
            this.buttonUp = new System.Windows.Forms.Button();
            this.buttonDeleteColumn = new System.Windows.Forms.Button();
            this.buttonAddColumn = new System.Windows.Forms.Button();
            this.buttonEdit = new System.Windows.Forms.Button();
            this.labelWhereCriteria = new System.Windows.Forms.Label();
            this.textBoxWhereCriteria = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            #endregion

            //
            // checkBoxReadOnly
            //
            this.checkBoxReadOnly.AutoSize = true;
            this.checkBoxReadOnly.Location = new System.Drawing.Point(111, 76);
            this.checkBoxReadOnly.Name = "checkBoxReadOnly";
            this.checkBoxReadOnly.Size = new System.Drawing.Size(82, 17);
            this.checkBoxReadOnly.TabIndex = 5;
            this.checkBoxReadOnly.Text = "Sólo lectura";
            this.checkBoxReadOnly.UseVisualStyleBackColor = true;

            //
            // dataGridView
            //
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnName,
            this.columnCaption,
            this.columnQuery,
            this.columnLayerAttributeName,
            this.columnDataType,
            this.columnReadOnly,
            this.columnVisible,
            this.columnSearchable,
            this.columnWidth,
            this.columnAlignment,
            this.columnFormat,
            this.columnFactor});
            this.dataGridView.GridColor = System.Drawing.Color.Silver;
            this.dataGridView.Location = new System.Drawing.Point(6, 113);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowHeadersWidth = 22;
            this.dataGridView.RowTemplate.Height = 20;
            this.dataGridView.Size = new System.Drawing.Size(693, 224);
            this.dataGridView.TabIndex = 13;

            //
            // columnName
            //
            this.columnName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnName.DataPropertyName = "Name";
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Gainsboro;
            this.columnName.DefaultCellStyle = dataGridViewCellStyle1;
            this.columnName.FillWeight = 35F;
            this.columnName.HeaderText = "Columna";
            this.columnName.Name = "columnName";
            this.columnName.ReadOnly = true;
            this.columnName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnName.ToolTipText = "Nombre de la columna en la tabla";
            //
            // columnCaption
            //
            this.columnCaption.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnCaption.DataPropertyName = "Caption";
            this.columnCaption.FillWeight = 30F;
            this.columnCaption.HeaderText = "Título";
            this.columnCaption.Name = "columnCaption";
            this.columnCaption.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnCaption.ToolTipText = "Título de la columna en el panel de datos";
            //
            // columnQuery
            //
            this.columnQuery.DataPropertyName = "Query";
            this.columnQuery.HeaderText = "Query";
            this.columnQuery.Name = "columnQuery";
            this.columnQuery.ToolTipText = "Determina si la columna participa en la selección";
            this.columnQuery.Width = 40;
            //
            // columnLayerAttributeName
            //
            this.columnLayerAttributeName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnLayerAttributeName.DataPropertyName = "LayerAttributeName";
            this.columnLayerAttributeName.FillWeight = 35F;
            this.columnLayerAttributeName.HeaderText = "Atributo";
            this.columnLayerAttributeName.Name = "columnLayerAttributeName";
            this.columnLayerAttributeName.ReadOnly = true;
            this.columnLayerAttributeName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnLayerAttributeName.ToolTipText = "Nombre del atributo en la capa";
            //
            // columnDataType
            //
            this.columnDataType.DataPropertyName = "TypeName";
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.Gainsboro;
            this.columnDataType.DefaultCellStyle = dataGridViewCellStyle2;
            this.columnDataType.HeaderText = "Tipo de datos";
            this.columnDataType.Name = "columnDataType";
            this.columnDataType.ReadOnly = true;
            this.columnDataType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnDataType.ToolTipText = "Tipo de datos asociado a la columna";
            this.columnDataType.Width = 80;
            //
            // columnReadOnly
            //
            this.columnReadOnly.DataPropertyName = "ReadOnly";
            this.columnReadOnly.HeaderText = "Sólo lectura";
            this.columnReadOnly.Name = "columnReadOnly";
            this.columnReadOnly.ToolTipText = "Determina si se pueden modificar los valores del atributo";
            this.columnReadOnly.Width = 70;
            
            //
            // columnVisible
            //
            this.columnVisible.DataPropertyName = "Visible";
            this.columnVisible.HeaderText = "Visible";
            this.columnVisible.Name = "columnVisible";
            this.columnVisible.ToolTipText = "Determina si la columna es visible";
            this.columnVisible.Width = 45;
            //
            // columnSearchable
            //
            this.columnSearchable.DataPropertyName = "Searchable";
            this.columnSearchable.HeaderText = "Buscar";
            this.columnSearchable.Name = "columnSearchable";
            this.columnSearchable.ToolTipText = "Determina si la columna se puede utilizar en las búsquedas dentro de la capa";
            this.columnSearchable.Width = 45;
            //
            // columnWidth
            //
            this.columnWidth.DataPropertyName = "Width";
            this.columnWidth.HeaderText = "Ancho";
            this.columnWidth.Name = "columnWidth";
            this.columnWidth.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnWidth.ToolTipText = "Ancho de la columna";
            this.columnWidth.Width = 45;
            //
            // columnAlignment
            //
            this.columnAlignment.DataPropertyName = "Alignment";
            this.columnAlignment.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.Nothing;
            this.columnAlignment.HeaderText = "Alineación";
            this.columnAlignment.Name = "columnAlignment";
            this.columnAlignment.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.columnAlignment.ToolTipText = "Tipo de alineación en el panel de datos";
            this.columnAlignment.Width = 65;
            //
            // columnFormat
            //
            this.columnFormat.DataPropertyName = "Format";
            this.columnFormat.HeaderText = "Formato";
            this.columnFormat.Name = "columnFormat";
            this.columnFormat.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnFormat.ToolTipText = "Formato de presentación de los valores";
            this.columnFormat.Width = 70;
            //
            // columnFactor
            //
            this.columnFactor.DataPropertyName = "Factor";
            this.columnFactor.HeaderText = "Factor";
            this.columnFactor.Name = "columnFactor";
            this.columnFactor.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnFactor.ToolTipText = "Multiplicador para el valor de la columna";
            this.columnFactor.Width = 50;
            //
            // textBoxLayerName
            //
            this.textBoxLayerName.Location = new System.Drawing.Point(111, 50);
            this.textBoxLayerName.Name = "textBoxLayerName";
            this.textBoxLayerName.Size = new System.Drawing.Size(200, 20);
            this.textBoxLayerName.TabIndex = 3;
            this.toolTip.SetToolTip(this.textBoxLayerName, "Nombre de la capa relacionada con la tabla anterior.\r\nLa relación entre la tabla " +
                    "y la capa se realiza a través de las columnas marcadas como Query.");
            //
            // label5
            //
            this.label5.Location = new System.Drawing.Point(3, 53);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(102, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Capa asociada";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            // textBoxTableName
            //
            this.textBoxTableName.Location = new System.Drawing.Point(111, 24);
            this.textBoxTableName.Name = "textBoxTableName";
            this.textBoxTableName.Size = new System.Drawing.Size(200, 20);
            this.textBoxTableName.TabIndex = 1;
            this.toolTip.SetToolTip(this.textBoxTableName, "Capa configurada dentro del DataSource.");
            //
            // labelTableName
            //
            this.labelTableName.Location = new System.Drawing.Point(3, 27);
            this.labelTableName.Name = "labelTableName";
            this.labelTableName.Size = new System.Drawing.Size(102, 13);
            this.labelTableName.TabIndex = 0;
            this.labelTableName.Text = "Tabla externa";
            this.labelTableName.TextAlign = System.Drawing.ContentAlignment.TopRight;
            //
            // errorProvider
            //
            this.errorProvider.ContainerControl = this;
            //
            // buttonDeleteAllColumns
            //
            this.buttonDeleteAllColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeleteAllColumns.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources._095;
            this.buttonDeleteAllColumns.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteAllColumns.Location = new System.Drawing.Point(705, 271);
            this.buttonDeleteAllColumns.Name = "buttonDeleteAllColumns";
            this.buttonDeleteAllColumns.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDeleteAllColumns.Size = new System.Drawing.Size(28, 24);
            this.buttonDeleteAllColumns.TabIndex = 11;
            this.buttonDeleteAllColumns.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonDeleteAllColumns, "Borra todas las columnas");
            this.buttonDeleteAllColumns.UseVisualStyleBackColor = true;
            this.buttonDeleteAllColumns.Click += new System.EventHandler(this.buttonDeleteAllColumns_Click);
            //
            // buttonChangeTableAndLayer
            //
            this.buttonChangeTableAndLayer.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.pencil;
            this.buttonChangeTableAndLayer.Location = new System.Drawing.Point(332, 24);
            this.buttonChangeTableAndLayer.Name = "buttonChangeTableAndLayer";
            this.buttonChangeTableAndLayer.Size = new System.Drawing.Size(29, 46);
            this.buttonChangeTableAndLayer.TabIndex = 4;
            this.toolTip.SetToolTip(this.buttonChangeTableAndLayer, "Cambia la tabla y la capa");
            this.buttonChangeTableAndLayer.UseVisualStyleBackColor = true;
            this.buttonChangeTableAndLayer.Click += new System.EventHandler(this.buttonChangeTableAndLayer_Click);
            //
            // buttonDown
            //
            this.buttonDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDown.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.arrow_down;
            this.buttonDown.Location = new System.Drawing.Point(705, 162);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(28, 24);
            this.buttonDown.TabIndex = 15;
            this.toolTip.SetToolTip(this.buttonDown, "Mueve hacia abajo las columnas seleccionadas");
            this.buttonDown.UseVisualStyleBackColor = true;
            this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
            //
            // buttonUp
            //
            this.buttonUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUp.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.arrow_up;
            this.buttonUp.Location = new System.Drawing.Point(705, 132);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(28, 24);
            this.buttonUp.TabIndex = 14;
            this.toolTip.SetToolTip(this.buttonUp, "Mueve hacia arriba las columnas seleccionadas");
            this.buttonUp.UseVisualStyleBackColor = true;
            this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
            //
            // buttonDeleteColumn
            //
            this.buttonDeleteColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeleteColumn.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources._101;
            this.buttonDeleteColumn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteColumn.Location = new System.Drawing.Point(705, 241);
            this.buttonDeleteColumn.Name = "buttonDeleteColumn";
            this.buttonDeleteColumn.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDeleteColumn.Size = new System.Drawing.Size(28, 24);
            this.buttonDeleteColumn.TabIndex = 10;
            this.buttonDeleteColumn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonDeleteColumn, "Borra las columnas seleccionadas");
            this.buttonDeleteColumn.UseVisualStyleBackColor = true;
            this.buttonDeleteColumn.Click += new System.EventHandler(this.buttonDeleteColumn_Click);
            //
            // buttonAddColumn
            //
            this.buttonAddColumn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddColumn.Image = ((System.Drawing.Image)(resources.GetObject("buttonAddColumn.Image")));
            this.buttonAddColumn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddColumn.Location = new System.Drawing.Point(705, 211);
            this.buttonAddColumn.Name = "buttonAddColumn";
            this.buttonAddColumn.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonAddColumn.Size = new System.Drawing.Size(28, 24);
            this.buttonAddColumn.TabIndex = 9;
            this.buttonAddColumn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonAddColumn, "Añade una nueva columna");
            this.buttonAddColumn.UseVisualStyleBackColor = true;
            this.buttonAddColumn.Click += new System.EventHandler(this.buttonAddColumn_Click);
            //
            // buttonEdit
            //
            this.buttonEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEdit.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.pencil;
            this.buttonEdit.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonEdit.Location = new System.Drawing.Point(705, 301);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonEdit.Size = new System.Drawing.Size(28, 24);
            this.buttonEdit.TabIndex = 12;
            this.buttonEdit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonEdit, "Cambia el Atributo");
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
            //
            // labelWhereCriteria
            //
            this.labelWhereCriteria.AutoSize = true;
            this.labelWhereCriteria.Location = new System.Drawing.Point(383, 6);
            this.labelWhereCriteria.Name = "labelWhereCriteria";
            this.labelWhereCriteria.Size = new System.Drawing.Size(282, 13 * 2);
            this.labelWhereCriteria.TabIndex = 6;
            this.labelWhereCriteria.Text = "Sentencia SQL adicional opcional.\r\nSe añadirá al filtro de campos. No use la palab" +
                "ra WHERE.";
            //
            // textBoxWhereCriteria
            //
            this.textBoxWhereCriteria.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxWhereCriteria.Location = new System.Drawing.Point(386, 38);
            this.textBoxWhereCriteria.Multiline = true;
            this.textBoxWhereCriteria.Name = "textBoxWhereCriteria";
            this.textBoxWhereCriteria.Size = new System.Drawing.Size(313, 55);
            this.textBoxWhereCriteria.TabIndex = 7;
            //
            // ControlDataSourceTableEditor
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonDown);
            this.Controls.Add(this.buttonUp);
            this.Controls.Add(this.buttonDeleteAllColumns);
            this.Controls.Add(this.buttonDeleteColumn);
            this.Controls.Add(this.buttonChangeTableAndLayer);
            this.Controls.Add(this.buttonEdit);
            this.Controls.Add(this.buttonAddColumn);
            this.Controls.Add(this.checkBoxReadOnly);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.textBoxWhereCriteria);
            this.Controls.Add(this.labelWhereCriteria);
            this.Controls.Add(this.textBoxLayerName);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textBoxTableName);
            this.Controls.Add(this.labelTableName);
            this.MinimumSize = new System.Drawing.Size(740, 340);
            this.Name = "ControlDataSourceTableEditor";
            this.Size = new System.Drawing.Size(740, 340);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox checkBoxReadOnly;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.TextBox textBoxLayerName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textBoxTableName;
        private System.Windows.Forms.Label labelTableName;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Button buttonDeleteAllColumns;
        private System.Windows.Forms.Button buttonDeleteColumn;
        private System.Windows.Forms.Button buttonAddColumn;
        private System.Windows.Forms.Button buttonChangeTableAndLayer;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Button buttonDown;
        private System.Windows.Forms.Button buttonUp;
        private System.Windows.Forms.Button buttonEdit;
        private System.Windows.Forms.TextBox textBoxWhereCriteria;
        private System.Windows.Forms.Label labelWhereCriteria;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnCaption;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnQuery;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnLayerAttributeName;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnDataType;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnReadOnly;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnVisible;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnSearchable;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnWidth;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnAlignment;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFormat;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFactor;
    }
}
