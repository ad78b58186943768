namespace ZenlaVo.Common.ComponentModel{

    partial class CustomCollectionEditorForm{

        private System.Windows.Forms.Panel pan_ButtonsPan;
        public System.Windows.Forms.Panel pan_MainPan;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ListBox lbItems;
        private System.Windows.Forms.PropertyGrid propGrid;
        private System.Windows.Forms.Panel panelLeft;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonUp;
        private System.Windows.Forms.Button buttonDeleteAll;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Button buttonDown;
        private System.Windows.Forms.ToolTip toolTip;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnClone;
        private System.Windows.Forms.Button buttonCancel;

        private void InitializeComponent(){
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomCollectionEditorForm));
            this.pan_ButtonsPan = new System.Windows.Forms.Panel();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.pan_MainPan = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.lbItems = new System.Windows.Forms.ListBox();
            this.propGrid = new System.Windows.Forms.PropertyGrid();
            this.panelLeft = new System.Windows.Forms.Panel();
            this.btnClone = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonUp = new System.Windows.Forms.Button();
            this.buttonDeleteAll = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonDown = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pan_ButtonsPan.SuspendLayout();
            this.pan_MainPan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panelLeft.SuspendLayout();
            this.SuspendLayout();
            // 
            // pan_ButtonsPan
            // 
            this.pan_ButtonsPan.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pan_ButtonsPan.Controls.Add(this.buttonOK);
            this.pan_ButtonsPan.Controls.Add(this.buttonCancel);
            this.pan_ButtonsPan.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pan_ButtonsPan.Location = new System.Drawing.Point(5, 374);
            this.pan_ButtonsPan.Name = "pan_ButtonsPan";
            this.pan_ButtonsPan.Size = new System.Drawing.Size(572, 32);
            this.pan_ButtonsPan.TabIndex = 12;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(362, 2);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.buttonOK.Size = new System.Drawing.Size(100, 28);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "Aceptar";
            this.toolTip.SetToolTip(this.buttonOK, "Termina la edición aceptando los cambios realizados");
            this.buttonOK.Click += new System.EventHandler(this.OnBtnOkClick);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(469, 2);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.buttonCancel.Size = new System.Drawing.Size(100, 28);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancelar";
            this.toolTip.SetToolTip(this.buttonCancel, "Cancela los cambios realizados");
            this.buttonCancel.Click += new System.EventHandler(this.OnBtnCancelClick);
            // 
            // pan_MainPan
            // 
            this.pan_MainPan.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pan_MainPan.Controls.Add(this.splitContainer1);
            this.pan_MainPan.Controls.Add(this.panelLeft);
            this.pan_MainPan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pan_MainPan.Location = new System.Drawing.Point(5, 5);
            this.pan_MainPan.Name = "pan_MainPan";
            this.pan_MainPan.Size = new System.Drawing.Size(572, 369);
            this.pan_MainPan.TabIndex = 13;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(31, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.lbItems);
            this.splitContainer1.Panel2.Controls.Add(this.propGrid);
            this.splitContainer1.Size = new System.Drawing.Size(539, 367);
            this.splitContainer1.SplitterDistance = 205;
            this.splitContainer1.TabIndex = 19;
            // 
            // lbItems
            // 
            this.lbItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbItems.IntegralHeight = false;
            this.lbItems.Location = new System.Drawing.Point(0, 0);
            this.lbItems.Name = "lbItems";
            this.lbItems.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbItems.Size = new System.Drawing.Size(205, 367);
            this.lbItems.TabIndex = 16;
            this.lbItems.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
            // 
            // propGrid
            // 
            this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propGrid.HelpBackColor = System.Drawing.SystemColors.Info;
            this.propGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propGrid.Location = new System.Drawing.Point(0, 0);
            this.propGrid.Name = "propGrid";
            this.propGrid.Size = new System.Drawing.Size(330, 367);
            this.propGrid.TabIndex = 1;
            this.propGrid.ToolbarVisible = false;
            this.propGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.OnPropertyValueChanged);
            // 
            // panelLeft
            // 
            this.panelLeft.Controls.Add(this.btnClone);
            this.panelLeft.Controls.Add(this.buttonAdd);
            this.panelLeft.Controls.Add(this.buttonUp);
            this.panelLeft.Controls.Add(this.buttonDeleteAll);
            this.panelLeft.Controls.Add(this.buttonDelete);
            this.panelLeft.Controls.Add(this.buttonDown);
            this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelLeft.Location = new System.Drawing.Point(0, 0);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Size = new System.Drawing.Size(31, 367);
            this.panelLeft.TabIndex = 18;
            // 
            // btnClone
            // 
            this.btnClone.Image = Properties.Resources.clone;
            this.btnClone.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnClone.Location = new System.Drawing.Point(0, 194);
            this.btnClone.Name = "btnClone";
            this.btnClone.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.btnClone.Size = new System.Drawing.Size(26, 24);
            this.btnClone.TabIndex = 5;
            this.btnClone.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.btnClone, "Duplica el elemento seleccionado");
            this.btnClone.UseVisualStyleBackColor = true;
            this.btnClone.Click += new System.EventHandler(this.OnBtnCloneClick);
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
            this.toolTip.SetToolTip(this.buttonAdd, "Añade nuevo elemento");
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.OnBtnAddClick);
            // 
            // buttonUp
            // 
            this.buttonUp.Image = Properties.Resources.arrow_up;
            this.buttonUp.Location = new System.Drawing.Point(0, 121);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(26, 24);
            this.buttonUp.TabIndex = 3;
            this.toolTip.SetToolTip(this.buttonUp, "Mover hacia arriba el elemento seleccionado");
            this.buttonUp.UseVisualStyleBackColor = true;
            this.buttonUp.Click += new System.EventHandler(this.OnBtnUpClick);
            // 
            // buttonDeleteAll
            // 
            this.buttonDeleteAll.Image = Properties.Resources._095;
            this.buttonDeleteAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteAll.Location = new System.Drawing.Point(0, 78);
            this.buttonDeleteAll.Name = "buttonDeleteAll";
            this.buttonDeleteAll.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDeleteAll.Size = new System.Drawing.Size(26, 24);
            this.buttonDeleteAll.TabIndex = 2;
            this.buttonDeleteAll.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonDeleteAll, "Eliminar todos los elementos");
            this.buttonDeleteAll.UseVisualStyleBackColor = true;
            this.buttonDeleteAll.Click += new System.EventHandler(this.OnBtnDeleteAllClick);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Image = Properties.Resources._101;
            this.buttonDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDelete.Location = new System.Drawing.Point(0, 48);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDelete.Size = new System.Drawing.Size(26, 24);
            this.buttonDelete.TabIndex = 1;
            this.buttonDelete.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonDelete, "Eliminar el elemento seleccionado");
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.OnBtnRemoveClick);
            // 
            // buttonDown
            // 
            this.buttonDown.Image = Properties.Resources.arrow_down;
            this.buttonDown.Location = new System.Drawing.Point(0, 151);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(26, 24);
            this.buttonDown.TabIndex = 4;
            this.toolTip.SetToolTip(this.buttonDown, "Mover hacia abajo el elemento seleccionado");
            this.buttonDown.UseVisualStyleBackColor = true;
            this.buttonDown.Click += new System.EventHandler(this.OnBtnDownClick);
            // 
            // CustomCollectionEditorForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(582, 411);
            this.ControlBox = false;
            this.Controls.Add(this.pan_MainPan);
            this.Controls.Add(this.pan_ButtonsPan);
            this.MinimumSize = new System.Drawing.Size(480, 300);
            this.Name = "CustomCollectionEditorForm";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.ShowInTaskbar = false;
            this.Text = "Editor de Colecciones";
            this.VisibleChanged += new System.EventHandler(this.CustomCollectionEditorForm_VisibleChanged);
            this.pan_ButtonsPan.ResumeLayout(false);
            this.pan_MainPan.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panelLeft.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
