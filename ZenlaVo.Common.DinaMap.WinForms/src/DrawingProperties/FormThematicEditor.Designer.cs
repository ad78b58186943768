namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	partial class FormThematicEditor
	{
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Panel panelDown;
		private System.Windows.Forms.PropertyGrid propertyGrid;
		private ZenlaVo.Common.WinControls.FormSettingsWriter formSettingsWriter;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.DataGridView dataGridView;
		private System.Windows.Forms.Button buttonDown;
		private System.Windows.Forms.Button buttonUp;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.SplitContainer splitContainer;
		private System.Windows.Forms.Panel panelLeft;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.Button buttonDeleteAll;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnOp;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnValue;
		private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnContinue;
		private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnActive;
		private System.Windows.Forms.CheckBox checkBoxVisible;
		private System.Windows.Forms.ComboBox comboBoxAttribute;
		private System.Windows.Forms.Button buttonSaveThematic;
		private System.Windows.Forms.Button buttonLoadThematic;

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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormThematicEditor));
			this.panelDown = new System.Windows.Forms.Panel();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.ColumnOp = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnContinue = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.ColumnActive = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.buttonDown = new System.Windows.Forms.Button();
			this.buttonUp = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.panelLeft = new System.Windows.Forms.Panel();
			this.buttonDeleteAll = new System.Windows.Forms.Button();
			this.buttonLoadThematic = new System.Windows.Forms.Button();
			this.buttonSaveThematic = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.checkBoxVisible = new System.Windows.Forms.CheckBox();
			this.panelTop = new System.Windows.Forms.Panel();
			this.comboBoxAttribute = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.formSettingsWriter = new ZenlaVo.Common.WinControls.FormSettingsWriter(this.components);
			this.panelDown.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.panelLeft.SuspendLayout();
			this.panelTop.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelDown
			// 
			this.panelDown.Controls.Add(this.buttonCancel);
			this.panelDown.Controls.Add(this.buttonOK);
			this.panelDown.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelDown.Location = new System.Drawing.Point(5, 354);
			this.panelDown.Name = "panelDown";
			this.panelDown.Size = new System.Drawing.Size(536, 32);
			this.panelDown.TabIndex = 2;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(433, 4);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.buttonCancel.Size = new System.Drawing.Size(100, 28);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancelar";
			this.toolTip.SetToolTip(this.buttonCancel, "Cancela los cambios realizados");
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(327, 4);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.buttonOK.Size = new System.Drawing.Size(100, 28);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "Aceptar";
			this.toolTip.SetToolTip(this.buttonOK, "Termina la edición aceptando los cambios realizados");
			// 
			// propertyGrid
			// 
			this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid.Location = new System.Drawing.Point(0, 0);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.Size = new System.Drawing.Size(252, 287);
			this.propertyGrid.TabIndex = 0;
			this.propertyGrid.ToolbarVisible = false;
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.AllowUserToResizeRows = false;
			this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
			this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.ColumnOp,
				this.ColumnValue,
				this.ColumnContinue,
				this.ColumnActive});
			this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView.GridColor = System.Drawing.Color.LightGray;
			this.dataGridView.Location = new System.Drawing.Point(0, 0);
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.RowHeadersWidth = 22;
			this.dataGridView.RowTemplate.Height = 20;
			this.dataGridView.Size = new System.Drawing.Size(249, 287);
			this.dataGridView.TabIndex = 0;
			// 
			// ColumnOp
			// 
			this.ColumnOp.DataPropertyName = "Op";
			this.ColumnOp.FillWeight = 30F;
			this.ColumnOp.HeaderText = "Op";
			this.ColumnOp.Name = "ColumnOp";
			this.ColumnOp.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.ColumnOp.ToolTipText = "Operación a realizar";
			this.ColumnOp.Width = 30;
			// 
			// ColumnValue
			// 
			this.ColumnValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.ColumnValue.DataPropertyName = "Value";
			this.ColumnValue.FillWeight = 35F;
			this.ColumnValue.HeaderText = "Valor";
			this.ColumnValue.Name = "ColumnValue";
			this.ColumnValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.ColumnValue.ToolTipText = "Valor de la condición";
			// 
			// ColumnContinue
			// 
			this.ColumnContinue.DataPropertyName = "ContinueOnSuccess";
			this.ColumnContinue.HeaderText = "Continuar";
			this.ColumnContinue.Name = "ColumnContinue";
			this.ColumnContinue.ToolTipText = "Continuar con la siguiente condición aún cuando se cumpla esta";
			this.ColumnContinue.Visible = false;
			this.ColumnContinue.Width = 60;
			// 
			// ColumnActive
			// 
			this.ColumnActive.DataPropertyName = "Active";
			this.ColumnActive.HeaderText = "Activa";
			this.ColumnActive.Name = "ColumnActive";
			this.ColumnActive.Width = 50;
			// 
			// buttonDown
			// 
			this.buttonDown.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.arrow_down;
			this.buttonDown.Location = new System.Drawing.Point(0, 151);
			this.buttonDown.Name = "buttonDown";
			this.buttonDown.Size = new System.Drawing.Size(26, 24);
			this.buttonDown.TabIndex = 4;
			this.toolTip.SetToolTip(this.buttonDown, "Mueve hacia abajo la condición seleccionada");
			this.buttonDown.UseVisualStyleBackColor = true;
			// 
			// buttonUp
			// 
			this.buttonUp.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.arrow_up;
			this.buttonUp.Location = new System.Drawing.Point(0, 121);
			this.buttonUp.Name = "buttonUp";
			this.buttonUp.Size = new System.Drawing.Size(26, 24);
			this.buttonUp.TabIndex = 3;
			this.toolTip.SetToolTip(this.buttonUp, "Mueve hacia arriba la condición seleccionada");
			this.buttonUp.UseVisualStyleBackColor = true;
			// 
			// buttonDelete
			// 
			this.buttonDelete.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources._101;
			this.buttonDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonDelete.Location = new System.Drawing.Point(0, 48);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.buttonDelete.Size = new System.Drawing.Size(26, 24);
			this.buttonDelete.TabIndex = 1;
			this.buttonDelete.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTip.SetToolTip(this.buttonDelete, "Quita la condición seleccionada");
			this.buttonDelete.UseVisualStyleBackColor = true;
			// 
			// buttonAdd
			// 
			this.buttonAdd.Image = ((System.Drawing.Image)(resources.GetObject("buttonAdd.Image")));
			this.buttonAdd.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonAdd.Location = new System.Drawing.Point(0, 18);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.buttonAdd.Size = new System.Drawing.Size(26, 24);
			this.buttonAdd.TabIndex = 0;
			this.buttonAdd.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTip.SetToolTip(this.buttonAdd, "Añade una nueva condición");
			this.buttonAdd.UseVisualStyleBackColor = true;
			// 
			// splitContainer
			// 
			this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer.Location = new System.Drawing.Point(36, 67);
			this.splitContainer.Name = "splitContainer";
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.dataGridView);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.propertyGrid);
			this.splitContainer.Size = new System.Drawing.Size(505, 287);
			this.splitContainer.SplitterDistance = 249;
			this.splitContainer.TabIndex = 19;
			// 
			// panelLeft
			// 
			this.panelLeft.Controls.Add(this.buttonAdd);
			this.panelLeft.Controls.Add(this.buttonUp);
			this.panelLeft.Controls.Add(this.buttonDeleteAll);
			this.panelLeft.Controls.Add(this.buttonDelete);
			this.panelLeft.Controls.Add(this.buttonLoadThematic);
			this.panelLeft.Controls.Add(this.buttonSaveThematic);
			this.panelLeft.Controls.Add(this.buttonDown);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(5, 67);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(31, 287);
			this.panelLeft.TabIndex = 1;
			// 
			// buttonDeleteAll
			// 
			this.buttonDeleteAll.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources._095;
			this.buttonDeleteAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonDeleteAll.Location = new System.Drawing.Point(0, 78);
			this.buttonDeleteAll.Name = "buttonDeleteAll";
			this.buttonDeleteAll.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.buttonDeleteAll.Size = new System.Drawing.Size(26, 24);
			this.buttonDeleteAll.TabIndex = 2;
			this.buttonDeleteAll.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTip.SetToolTip(this.buttonDeleteAll, "Borra todas las condiciones del temático");
			this.buttonDeleteAll.UseVisualStyleBackColor = true;
			// 
			// buttonLoadThematic
			// 
			this.buttonLoadThematic.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.OpenView;
			this.buttonLoadThematic.Location = new System.Drawing.Point(0, 190);
			this.buttonLoadThematic.Name = "buttonLoadThematic";
			this.buttonLoadThematic.Size = new System.Drawing.Size(26, 24);
			this.buttonLoadThematic.TabIndex = 4;
			this.toolTip.SetToolTip(this.buttonLoadThematic, "Lee el temático de un archivo");
			this.buttonLoadThematic.UseVisualStyleBackColor = true;
			// 
			// buttonSaveThematic
			// 
			this.buttonSaveThematic.Image = global::ZenlaVo.Common.DinaMap.WinForms.Properties.Resources.Save;
			this.buttonSaveThematic.Location = new System.Drawing.Point(0, 220);
			this.buttonSaveThematic.Name = "buttonSaveThematic";
			this.buttonSaveThematic.Size = new System.Drawing.Size(26, 24);
			this.buttonSaveThematic.TabIndex = 4;
			this.buttonSaveThematic.UseVisualStyleBackColor = true;
			// 
			// checkBoxVisible
			// 
			this.checkBoxVisible.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.checkBoxVisible.Location = new System.Drawing.Point(15, 10);
			this.checkBoxVisible.Name = "checkBoxVisible";
			this.checkBoxVisible.Size = new System.Drawing.Size(92, 17);
			this.checkBoxVisible.TabIndex = 0;
			this.checkBoxVisible.Text = "Visible";
			this.checkBoxVisible.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolTip.SetToolTip(this.checkBoxVisible, "Determina si el temático es visible o está temporalmente deshabilitado");
			this.checkBoxVisible.UseVisualStyleBackColor = true;
			// 
			// panelTop
			// 
			this.panelTop.Controls.Add(this.comboBoxAttribute);
			this.panelTop.Controls.Add(this.checkBoxVisible);
			this.panelTop.Controls.Add(this.label1);
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(5, 5);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(536, 62);
			this.panelTop.TabIndex = 0;
			// 
			// comboBoxAttribute
			// 
			this.comboBoxAttribute.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxAttribute.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxAttribute.FormattingEnabled = true;
			this.comboBoxAttribute.Location = new System.Drawing.Point(93, 33);
			this.comboBoxAttribute.MaxDropDownItems = 24;
			this.comboBoxAttribute.Name = "comboBoxAttribute";
			this.comboBoxAttribute.Size = new System.Drawing.Size(254, 21);
			this.comboBoxAttribute.TabIndex = 5;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(13, 37);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(74, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Atributo";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// formSettingsWriter
			// 
			this.formSettingsWriter.Parent = null;
			// 
			// FormThematicEditor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(546, 391);
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.panelLeft);
			this.Controls.Add(this.panelDown);
			this.Controls.Add(this.panelTop);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(350, 340);
			this.Name = "FormThematicEditor";
			this.Padding = new System.Windows.Forms.Padding(5);
			this.ShowInTaskbar = false;
			this.Text = "Editor de Temáticos";
			this.panelDown.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.ResumeLayout(false);
			this.panelLeft.ResumeLayout(false);
			this.panelTop.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
