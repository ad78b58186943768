/*
 * Designer half of the dialog. It lays out a grid with three bound columns, side buttons for up,
 * down, add, delete, delete-all and edit, and the OK and Cancel buttons. It creates the tooltip
 * and settings writer in a component container that Dispose frees.
 */
using System.Windows.Forms;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    partial class FormConfigureTopology
    {
        /// <summary>
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben eliminar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            // The container holds the tooltip and settings writer, and it is only disposed during
            // explicit disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConfigureTopology));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.buttonDown = new System.Windows.Forms.Button();
            this.buttonUp = new System.Windows.Forms.Button();
            this.buttonDeleteAll = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonEdit = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.formSettingsWriter1 = new ZenlaVo.Common.WinControls.FormSettingsWriter(this.components);
            this.columnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnCaption = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnQuery = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonOK.Location = new System.Drawing.Point(108, 306);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 7;
            this.buttonOK.Text = "Aceptar";
            this.toolTip1.SetToolTip(this.buttonOK, "Acepta los cambios y termina");
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonCancel.Location = new System.Drawing.Point(201, 306);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancelar";
            this.toolTip1.SetToolTip(this.buttonCancel, "Cancela todos los cambios  y termina");
            this.buttonCancel.UseVisualStyleBackColor = true;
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
            this.columnQuery});
            this.dataGridView.GridColor = System.Drawing.Color.Silver;
            this.dataGridView.Location = new System.Drawing.Point(12, 21);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowHeadersWidth = 22;
            this.dataGridView.RowTemplate.Height = 20;
            this.dataGridView.Size = new System.Drawing.Size(513, 279);
            this.dataGridView.TabIndex = 0;
            // 
            // buttonDown
            // 
            this.buttonDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDown.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.Document.Properties.Resources.arrow_down;
            this.buttonDown.Location = new System.Drawing.Point(531, 82);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(28, 24);
            this.buttonDown.TabIndex = 2;
            this.toolTip1.SetToolTip(this.buttonDown, "Mueva hacia abajo el elemento seleccionado");
            this.buttonDown.UseVisualStyleBackColor = true;
            // 
            // buttonUp
            // 
            this.buttonUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUp.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.Document.Properties.Resources.arrow_up;
            this.buttonUp.Location = new System.Drawing.Point(531, 52);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(28, 24);
            this.buttonUp.TabIndex = 1;
            this.toolTip1.SetToolTip(this.buttonUp, "Mueva hacia arriba el elemento seleccionado");
            this.buttonUp.UseVisualStyleBackColor = true;
            // 
            // buttonDeleteAll
            // 
            this.buttonDeleteAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeleteAll.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.Document.Properties.Resources.Delete;
            this.buttonDeleteAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteAll.Location = new System.Drawing.Point(531, 191);
            this.buttonDeleteAll.Name = "buttonDeleteAll";
            this.buttonDeleteAll.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDeleteAll.Size = new System.Drawing.Size(28, 24);
            this.buttonDeleteAll.TabIndex = 5;
            this.buttonDeleteAll.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.buttonDeleteAll, "Borra todas las reglas topológicas");
            this.buttonDeleteAll.UseVisualStyleBackColor = true;
            // 
            // buttonDelete
            // 
            this.buttonDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDelete.Image = ((System.Drawing.Image)(resources.GetObject("buttonDelete.Image")));
            this.buttonDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDelete.Location = new System.Drawing.Point(531, 161);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonDelete.Size = new System.Drawing.Size(28, 24);
            this.buttonDelete.TabIndex = 4;
            this.buttonDelete.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.buttonDelete, "Borra la regla topológica seleccionada");
            this.buttonDelete.UseVisualStyleBackColor = true;
            // 
            // buttonEdit
            // 
            this.buttonEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEdit.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.Document.Properties.Resources.EditVertices;
            this.buttonEdit.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonEdit.Location = new System.Drawing.Point(531, 221);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonEdit.Size = new System.Drawing.Size(28, 24);
            this.buttonEdit.TabIndex = 6;
            this.buttonEdit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.buttonEdit, "Modifica la regla topológica seleccionada");
            this.buttonEdit.UseVisualStyleBackColor = true;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAdd.Image = ((System.Drawing.Image)(resources.GetObject("buttonAdd.Image")));
            this.buttonAdd.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAdd.Location = new System.Drawing.Point(531, 131);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.buttonAdd.Size = new System.Drawing.Size(28, 24);
            this.buttonAdd.TabIndex = 3;
            this.buttonAdd.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.buttonAdd, "Añade una nueva regla topológica");
            this.buttonAdd.UseVisualStyleBackColor = true;
            // 
            // formSettingsWriter1
            // 
            this.formSettingsWriter1.Parent = this;
            // 
            // columnName
            // 
            this.columnName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnName.DataPropertyName = "LayerName";
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Gainsboro;
            this.columnName.DefaultCellStyle = dataGridViewCellStyle1;
            this.columnName.FillWeight = 35F;
            this.columnName.HeaderText = "Capa";
            this.columnName.Name = "columnName";
            this.columnName.ReadOnly = true;
            this.columnName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnName.ToolTipText = "Nombre de la capa sobre la que se define la regla topológica";
            // 
            // columnCaption
            // 
            this.columnCaption.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnCaption.DataPropertyName = "ParentLayerName";
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.Gainsboro;
            this.columnCaption.DefaultCellStyle = dataGridViewCellStyle2;
            this.columnCaption.FillWeight = 35F;
            this.columnCaption.HeaderText = "Capa padre";
            this.columnCaption.Name = "columnCaption";
            this.columnCaption.ReadOnly = true;
            this.columnCaption.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnCaption.ToolTipText = "Nombre de la capa padre";
            // 
            // columnQuery
            // 
            this.columnQuery.DataPropertyName = "ShareEdges";
            this.columnQuery.HeaderText = "Compartir vértices";
            this.columnQuery.Name = "columnQuery";
            this.columnQuery.ToolTipText = "Determina si las 2 capas comparten vértices";
            // 
            // FormConfigureTopology
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(571, 341);
            this.Controls.Add(this.buttonDown);
            this.Controls.Add(this.buttonUp);
            this.Controls.Add(this.buttonDeleteAll);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonEdit);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.MinimumSize = new System.Drawing.Size(390, 330);
            this.Name = "FormConfigureTopology";
            this.Text = "Topología del proyecto";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private ZenlaVo.Common.WinControls.FormSettingsWriter formSettingsWriter1;
        private Button buttonOK;
        private Button buttonCancel;
        private Button buttonDown;
        private Button buttonUp;
        private Button buttonDeleteAll;
        private Button buttonDelete;
        private Button buttonEdit;
        private Button buttonAdd;
        private DataGridView dataGridView;
        private ToolTip toolTip1;
        /// <summary>
        /// columnCaption is bound to ParentLayerName and columnQuery to ShareEdges; only
        /// columnQuery is editable.
        /// </summary>
        private DataGridViewTextBoxColumn columnName;
        private DataGridViewTextBoxColumn columnCaption;
        private DataGridViewCheckBoxColumn columnQuery;
    }
}
