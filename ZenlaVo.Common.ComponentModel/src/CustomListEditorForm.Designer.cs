namespace ZenlaVo.Common.ComponentModel
{
    partial class CustomListEditorForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pan_ButtonsPan = new System.Windows.Forms.Panel();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.listBoxElements = new System.Windows.Forms.ListBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonUp = new System.Windows.Forms.Button();
            this.buttonDown = new System.Windows.Forms.Button();
            this.listBoxSelected = new System.Windows.Forms.ListBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label = new System.Windows.Forms.Label();
            this.panelLeft = new System.Windows.Forms.Panel();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonAddAll = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonDeleteAll = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pan_ButtonsPan.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panelLeft.SuspendLayout();
            this.SuspendLayout();
            // 
            // pan_ButtonsPan
            // 
            this.pan_ButtonsPan.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pan_ButtonsPan.Controls.Add(this.buttonOK);
            this.pan_ButtonsPan.Controls.Add(this.buttonCancel);
            this.pan_ButtonsPan.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pan_ButtonsPan.Location = new System.Drawing.Point(5, 312);
            this.pan_ButtonsPan.Name = "pan_ButtonsPan";
            this.pan_ButtonsPan.Size = new System.Drawing.Size(514, 32);
            this.pan_ButtonsPan.TabIndex = 15;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(304, 1);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.buttonOK.Size = new System.Drawing.Size(100, 28);
            this.buttonOK.TabIndex = 6;
            this.buttonOK.Text = "Aceptar";
            this.toolTip.SetToolTip(this.buttonOK, "Termina la edición aceptando los cambios realizados");
            this.buttonOK.Click += new System.EventHandler(this.OnBtnOkClick);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(411, 1);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.buttonCancel.Size = new System.Drawing.Size(100, 28);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancelar";
            this.toolTip.SetToolTip(this.buttonCancel, "Cancela los cambios realizados");
            this.buttonCancel.Click += new System.EventHandler(this.OnBtnCancelClick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(5, 5);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.listBoxElements);
            this.splitContainer1.Panel1.Controls.Add(this.panel4);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panel1);
            this.splitContainer1.Panel2.Controls.Add(this.listBoxSelected);
            this.splitContainer1.Panel2.Controls.Add(this.panel3);
            this.splitContainer1.Panel2.Controls.Add(this.panelLeft);
            this.splitContainer1.Size = new System.Drawing.Size(514, 307);
            this.splitContainer1.SplitterDistance = 238;
            this.splitContainer1.TabIndex = 0;
            // 
            // listBoxElements
            // 
            this.listBoxElements.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxElements.FormattingEnabled = true;
            this.listBoxElements.IntegralHeight = false;
            this.listBoxElements.Location = new System.Drawing.Point(0, 23);
            this.listBoxElements.Name = "listBoxElements";
            this.listBoxElements.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxElements.Size = new System.Drawing.Size(238, 284);
            this.listBoxElements.TabIndex = 23;
            this.listBoxElements.DoubleClick += new System.EventHandler(this.OnListBoxElementsDoubleClick);
            this.listBoxElements.MouseEnter += new System.EventHandler(this.OnListBoxMouseEnter);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.label1);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(238, 23);
            this.panel4.TabIndex = 21;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(3);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(2);
            this.label1.Size = new System.Drawing.Size(165, 17);
            this.label1.TabIndex = 4;
            this.label1.Text = "Seleccione elementos de la lista.";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonUp);
            this.panel1.Controls.Add(this.buttonDown);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(241, 23);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(5);
            this.panel1.Size = new System.Drawing.Size(31, 284);
            this.panel1.TabIndex = 20;
            // 
            // buttonUp
            // 
            this.buttonUp.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources.arrow_up;
            this.buttonUp.Location = new System.Drawing.Point(0, 68);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(26, 24);
            this.buttonUp.TabIndex = 3;
            this.buttonUp.UseVisualStyleBackColor = true;
            this.buttonUp.Click += new System.EventHandler(this.OnBtnUpClick);
            // 
            // buttonDown
            // 
            this.buttonDown.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources.arrow_down;
            this.buttonDown.Location = new System.Drawing.Point(0, 98);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(26, 24);
            this.buttonDown.TabIndex = 4;
            this.buttonDown.UseVisualStyleBackColor = true;
            this.buttonDown.Click += new System.EventHandler(this.OnBtnDownClick);
            // 
            // listBoxSelected
            // 
            this.listBoxSelected.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxSelected.FormattingEnabled = true;
            this.listBoxSelected.IntegralHeight = false;
            this.listBoxSelected.Location = new System.Drawing.Point(31, 23);
            this.listBoxSelected.Name = "listBoxSelected";
            this.listBoxSelected.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxSelected.Size = new System.Drawing.Size(241, 284);
            this.listBoxSelected.TabIndex = 22;
            this.listBoxSelected.DoubleClick += new System.EventHandler(this.OnListBoxSelectedDoubleClick);
            this.listBoxSelected.MouseEnter += new System.EventHandler(this.OnListBoxMouseEnter);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.label);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(31, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(241, 23);
            this.panel3.TabIndex = 20;
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label.Location = new System.Drawing.Point(0, 0);
            this.label.Margin = new System.Windows.Forms.Padding(3);
            this.label.Name = "label";
            this.label.Padding = new System.Windows.Forms.Padding(2);
            this.label.Size = new System.Drawing.Size(136, 17);
            this.label.TabIndex = 4;
            this.label.Text = "Elementos Seleccionados.";
            // 
            // panelLeft
            // 
            this.panelLeft.Controls.Add(this.buttonAdd);
            this.panelLeft.Controls.Add(this.buttonAddAll);
            this.panelLeft.Controls.Add(this.buttonDelete);
            this.panelLeft.Controls.Add(this.buttonDeleteAll);
            this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelLeft.Location = new System.Drawing.Point(0, 0);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Padding = new System.Windows.Forms.Padding(5);
            this.panelLeft.Size = new System.Drawing.Size(31, 307);
            this.panelLeft.TabIndex = 19;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources._1rightarrow;
            this.buttonAdd.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAdd.Location = new System.Drawing.Point(0, 68);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonAdd.Size = new System.Drawing.Size(26, 24);
            this.buttonAdd.TabIndex = 0;
            this.buttonAdd.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.OnButtonAddClick);
            // 
            // buttonAddAll
            // 
            this.buttonAddAll.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources._2rightarrow;
            this.buttonAddAll.Location = new System.Drawing.Point(0, 139);
            this.buttonAddAll.Name = "buttonAddAll";
            this.buttonAddAll.Size = new System.Drawing.Size(26, 24);
            this.buttonAddAll.TabIndex = 3;
            this.buttonAddAll.UseVisualStyleBackColor = true;
            this.buttonAddAll.Click += new System.EventHandler(this.OnButtonAddAllClick);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources._1leftarrow;
            this.buttonDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDelete.Location = new System.Drawing.Point(0, 98);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDelete.Size = new System.Drawing.Size(26, 24);
            this.buttonDelete.TabIndex = 1;
            this.buttonDelete.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.OnButtonDeleteClick);
            // 
            // buttonDeleteAll
            // 
            this.buttonDeleteAll.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources._2leftarrow;
            this.buttonDeleteAll.Location = new System.Drawing.Point(0, 169);
            this.buttonDeleteAll.Name = "buttonDeleteAll";
            this.buttonDeleteAll.Size = new System.Drawing.Size(26, 24);
            this.buttonDeleteAll.TabIndex = 4;
            this.buttonDeleteAll.UseVisualStyleBackColor = true;
            this.buttonDeleteAll.Click += new System.EventHandler(this.OnBtnDeleteAllClick);
            // 
            // CustomListEditorForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(524, 349);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.pan_ButtonsPan);
            this.Name = "CustomListEditorForm";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.ShowInTaskbar = false;
            this.Text = "Editor de Listas";
            this.pan_ButtonsPan.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panelLeft.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pan_ButtonsPan;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.Panel panelLeft;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonAddAll;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Button buttonDeleteAll;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonUp;
        private System.Windows.Forms.Button buttonDown;
        private System.Windows.Forms.ListBox listBoxSelected;
        private System.Windows.Forms.ListBox listBoxElements;
    }
}
