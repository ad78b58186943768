/*
 * Shows a dialog for editing the aliases of either layers or images in a grid, built from an alias
 * list that the caller passes in and keeps sharing. The constructor turns each alias object into a
 * row of a DataTable with a unique Alias column and binds that table to the grid. For layers,
 * extra read-only columns are filled by looking the ID up in the project configuration's data
 * info. The up and down buttons swap the current row with its neighbour by building a reordered
 * copy of the table, and they reorder the shared list to match. OK rebuilds the shared list from
 * the rows and hands it to the layer or image alias manager.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Bratetia.AliasManager;
using Bratetia.Data;
using Bratetia.Globalization;



namespace Bratetia
{
	public class NameAliasEditor : System.Windows.Forms.Form
	{
		/// <summary>
		/// Shared with the caller by reference: OK and each row move clear and refill it in place,
		/// so the caller's list sees the edits.
		/// </summary>
		internal System.Collections.ArrayList AliasDefinitionList;
		private System.ComponentModel.Container components = null;
		private ProjectCfg pcfg = ProjectCfg.GetInstance();	
		/// <summary>
		/// Grid source; it is replaced by a reordered copy on each up or down move, so handlers
		/// attached to it must be attached again then.
		/// </summary>
		private System.Data.DataTable dataTable = new System.Data.DataTable();

		private System.Windows.Forms.DataGrid dataGridLayerAlias;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button botonInf;
		private System.Windows.Forms.Button botonSup;
		/// <summary>
		/// Set in the constructor; picks the layer or image schema, the alias type built on OK and
		/// which alias manager receives the list.
		/// </summary>
		private bool isLayer;

		public NameAliasEditor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			

			Bratetia.Globalization.Translator.T(this);


		}

		/// <summary>
		/// LayerOrImage only feeds the window title; alias must hold IdAliasValues when isLayer is
		/// true and NameAliasValues otherwise, since the fill loops cast each element to that type.
		/// </summary>
		public NameAliasEditor(string LayerOrImage,System.Collections.ArrayList alias, bool isLayer) 		
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Bratetia.Globalization.Translator.T(this);

			AliasDefinitionList = alias;
			this.isLayer = isLayer;
			if (isLayer)
				CreateAndFillLayersTable();
			else
				CreateAndFillImagesTable();

			// Register events
			dataTable.RowDeleting += new System.Data.DataRowChangeEventHandler(this.RowDeleting);
			// The two handlers together undo any delete: pending edits are committed just before
			// the row goes, then RejectChanges brings the deleted row back.
			dataTable.RowDeleted  += new System.Data.DataRowChangeEventHandler(this.RowDeleted);

			// Link datagrid to the main data table
			dataGridLayerAlias.DataSource = dataTable;
			Utils.SizeDataGridColumnsToContent(dataGridLayerAlias,-1);


			this.Text = "Lista de Alias - " + LayerOrImage;
			// Pairs column styles with table columns by position, so it needs a table style at
			// index 0 with one column style per column in the same order; read-only table columns
			// become read-only in the grid, and userName is hidden by a zero width.
			DataGridTableStyle tableStyle = dataGridLayerAlias.TableStyles[0];

			for(short i=0; i < dataTable.Columns.Count; i++)
			{
				DataGridColumnStyle colStyle = tableStyle.GridColumnStyles[i];
				DataColumn dc = dataTable.Columns[i];
				colStyle.ReadOnly = dc.ReadOnly;
				if(dc.ColumnName == "userName")
					colStyle.Width = 0;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#region Generación de la tabla

		private void CreateAndFillImagesTable()
		{
			AddColumn(dataTable,typeof(bool),"Configurable",false);
			AddColumn(dataTable,typeof(string),"Alias",false);	
			AddColumn(dataTable,typeof(string),"ID",true);
			AddColumn(dataTable,typeof(string),"userName",false);
			
			// NO puede haber alias duplicados
			dataTable.Columns["Alias"].Unique = true;

			// Añadir filas
			foreach (NameAliasValues nav in AliasDefinitionList)
			{
				// Because Alias is unique, a list holding the same alias twice makes Rows.Add
				// throw a ConstraintException here.
				System.Data.DataRow dr = dataTable.NewRow();
                
				dr["Configurable"] = nav.IsConfig;
				dr["Alias"] = nav.Alias;
				dr["ID"] = nav.Name;
				dr["userName"] = nav.UserName;
				dataTable.Rows.Add(dr);
			}	

		}

		
		private void CreateAndFillLayersTable()
		{
			AddColumn(dataTable,typeof(bool),"Configurable",false);
			AddColumn(dataTable,typeof(string),"userName",false);
			AddColumn(dataTable,typeof(string),"Alias",false);	
			// The layer ID is a long so that OK can cast it back with (long); the three columns
			// after it are filled by a lookup on the project's data info.
			AddColumn(dataTable,typeof(long),"ID",true);
			AddColumn(dataTable,typeof(string),"TableName",true);
			AddColumn(dataTable,typeof(string),"ServerId",true);

			AddColumn(dataTable,typeof(string),"Source",true);
			
			// NO puede haber alias duplicados
			dataTable.Columns["Alias"].Unique = true;

			// Añadir filas
			foreach (IdAliasValues iav in AliasDefinitionList)
			{
				ProjectCfg p = ProjectCfg.GetInstance();
				System.Data.DataRow dr = dataTable.NewRow();
                
				dr["Configurable"] = iav.IsConfig;
				dr["Alias"] = iav.Alias;
				dr["ID"] = iav.Id;
				dr["ServerId"] = GetLayerServerId(iav.Id);
				dr["Source"] = GetLayerSource(iav.Id);
				dr["TableName"] = GetLayerTableName(iav.Id);
				dr["userName"] = iav.UserName;
				
				dataTable.Rows.Add(dr);
			}
		}

		private void AddColumn(System.Data.DataTable dt, System.Type type, string name, bool readOnly)
		{
			DataColumn col = new DataColumn();
			col.DataType = type;
			col.ColumnName = name;
			col.ReadOnly = readOnly;
			dt.Columns.Add(col);
		}

		private void RowDeleting(object sender, System.Data.DataRowChangeEventArgs e)
		{
			// Guardar cambios
			dataTable.AcceptChanges();
		}

		/// <summary>
		/// Runs after the removal; RejectChanges returns the table to the state committed in
		/// RowDeleting, so the row reappears and the grid is redrawn to show it.
		/// </summary>
		private void RowDeleted(object sender, System.Data.DataRowChangeEventArgs e)
		{
			// Deshacer
			dataTable.RejectChanges();
			dataGridLayerAlias.Refresh();		
		}

		#endregion

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Commits grid edits before the rows are read; a row whose ID is empty is skipped,
			// including the DBNull ID of a row added in the grid, where ID is read-only.
			dataTable.AcceptChanges();
			AliasDefinitionList.Clear();
			
			foreach (DataRow dr in dataTable.Rows)
			{
				if (dr["ID"] != null
					&& dr["ID"].ToString() != "")
				{
					if (isLayer)
					{
						// Layer rows get their column list from the project configuration by layer
						// number; bool.Parse needs Configurable to read True or False.
						long LayerNumber = (long) dr["ID"];               
						ArrayList	columns = ProjectCfg.GetColumns(LayerNumber);
						IdAliasValues lnav = new IdAliasValues(dr["Alias"].ToString(),
							LayerNumber, 
							columns,
							dr["UserName"].ToString(),
							dr["TableName"].ToString());
						
						lnav.IsConfig = bool.Parse(dr["Configurable"].ToString());
						AliasDefinitionList.Add(lnav);
					}
					else
					{
						// Image aliases are rebuilt from Alias and ID only.
						NameAliasValues nav = new NameAliasValues(dr["Alias"].ToString(), dr["ID"].ToString());                      
                        nav.IsConfig = bool.Parse(dr["Configurable"].ToString());
						AliasDefinitionList.Add(nav);
					}
				}
			}

			ProjectCfg.GetInstance();
			// The same list object is handed to the manager, so later edits to AliasDefinitionList
			// are shared with it.
			if (isLayer)	
			    DataAliasManager.LayerAliasCollection = AliasDefinitionList;
			else			   
                ImageAliasManager.ImageAliasCollection = AliasDefinitionList;
		}


		protected override void OnVisibleChanged (EventArgs e)
		{
			base.OnVisibleChanged (e);
		}




		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NameAliasEditor));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.dataGridLayerAlias = new System.Windows.Forms.DataGrid();
            this.panel1 = new System.Windows.Forms.Panel();
            this.botonInf = new System.Windows.Forms.Button();
            this.botonSup = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridLayerAlias)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnOk.ForeColor = System.Drawing.Color.Blue;
            this.btnOk.Image = ((System.Drawing.Image)(resources.GetObject("btnOk.Image")));
            this.btnOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOk.Location = new System.Drawing.Point(3, 3);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(84, 38);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "Aceptar";
            this.btnOk.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnCancel.ForeColor = System.Drawing.Color.Blue;
            this.btnCancel.Image = ((System.Drawing.Image)(resources.GetObject("btnCancel.Image")));
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new System.Drawing.Point(566, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(95, 38);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancelar";
            this.btnCancel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dataGridLayerAlias
            // 
            this.dataGridLayerAlias.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridLayerAlias.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.dataGridLayerAlias.DataMember = "";
            this.dataGridLayerAlias.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridLayerAlias.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridLayerAlias.Location = new System.Drawing.Point(0, 0);
            this.dataGridLayerAlias.Name = "dataGridLayerAlias";
            this.dataGridLayerAlias.Size = new System.Drawing.Size(664, 358);
            this.dataGridLayerAlias.TabIndex = 4;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.botonInf);
            this.panel1.Controls.Add(this.botonSup);
            this.panel1.Controls.Add(this.btnOk);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 358);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(3);
            this.panel1.Size = new System.Drawing.Size(664, 44);
            this.panel1.TabIndex = 5;
            // 
            // botonInf
            // 
            this.botonInf.Image = ((System.Drawing.Image)(resources.GetObject("botonInf.Image")));
            this.botonInf.Location = new System.Drawing.Point(129, 11);
            this.botonInf.Name = "botonInf";
            this.botonInf.Size = new System.Drawing.Size(18, 25);
            this.botonInf.TabIndex = 5;
            this.botonInf.UseVisualStyleBackColor = true;
            this.botonInf.Click += new System.EventHandler(this.botonInf_Click);
            // 
            // botonSup
            // 
            this.botonSup.Image = ((System.Drawing.Image)(resources.GetObject("botonSup.Image")));
            this.botonSup.Location = new System.Drawing.Point(104, 11);
            this.botonSup.Name = "botonSup";
            this.botonSup.Size = new System.Drawing.Size(19, 25);
            this.botonSup.TabIndex = 4;
            this.botonSup.UseVisualStyleBackColor = true;
            this.botonSup.Click += new System.EventHandler(this.botonSup_Click);
            // 
            // NameAliasEditor
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(664, 402);
            this.Controls.Add(this.dataGridLayerAlias);
            this.Controls.Add(this.panel1);
            this.MinimizeBox = false;
            this.Name = "NameAliasEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ((System.ComponentModel.ISupportInitialize)(this.dataGridLayerAlias)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		internal string GetLayerSource(long id)
		{
			// Linear search over every data info entry; it returns null when no entry has the ID.
			// The two methods below follow the same pattern.
			DataInfo[] di = this.pcfg.GetAllDataInfo();
			foreach (DataInfo d in di)
				if (d.Id == id)
					return d.Source;
			return null;
		}

		internal string GetLayerServerId(long id)
		{
			DataInfo[] di = this.pcfg.GetAllDataInfo();
			foreach (DataInfo d in di)
				if (d.Id == id)
					return d.ServerId;
			return null;
		}
		
		internal string GetLayerTableName(long id)
		{
			DataInfo[] di = this.pcfg.GetAllDataInfo();
			foreach (DataInfo d in di)
				if (d.Id == id)
					return d.TableName;
			return null;
		}

		private void botonSup_Click(object sender, System.EventArgs e)
		{
			// Moves the current row up one place; the first row (index 0) cannot move up.
			int indice = dataGridLayerAlias.CurrentRowIndex;
			int indiceIntercambio = -1;
			if(indice>0)
				this.realizaCambio(indice, indiceIntercambio);
		}

		/// <summary>
		/// cambio is -1 to swap with the row above or 1 to swap with the row below. The swap is
		/// done on a schema clone rather than in place. The grid is rebound to the clone, and the
		/// delete handlers are attached again because they were on the old table. The current row
		/// then follows the moved row.
		/// </summary>
		private void realizaCambio(int indice, int cambio)
		{
			/* Crea a partir de las dos filas seleccionadas y el índice, una nueva tabla 
				con las filas intercambiadas. */
			System.Data.DataTable copiaModificada = this.dataTable.Clone();
			construyeCopia(copiaModificada, indice, cambio);

			this.dataGridLayerAlias.DataSource = copiaModificada;
			this.dataTable = copiaModificada;
			this.dataTable.RowDeleting += new System.Data.DataRowChangeEventHandler(this.RowDeleting);
			this.dataTable.RowDeleted  += new System.Data.DataRowChangeEventHandler(this.RowDeleted);

			this.dataGridLayerAlias.CurrentRowIndex = indice + cambio;

			GC.Collect();
		}

		private void construyeCopia(System.Data.DataTable copiaModificada, int indice, int cambio)
		{
			// filaAct is the neighbour and filaAnt the moved row. Example: rows A, B, C with
			// indice 2 and cambio -1: at i=1 C is written, at i=2 B, giving A, C, B, and the
			// cursor goes to row 1.
			System.Data.DataRow filaAct = this.dataTable.Rows[indice + cambio];
			System.Data.DataRow filaAnt = this.dataTable.Rows[indice];
			/* Los alias */
			System.Collections.ArrayList listaModificados = new System.Collections.ArrayList();

			for (int i=0; i<this.dataTable.Rows.Count; i++)
			{
				if (i == indice + cambio)
				{
					copiaModificada.Rows.Add(this.copiaFila(copiaModificada, filaAnt));
					// The list is reordered alongside the rows; the index checks skip grid rows
					// that have no list entry, such as rows added in the grid, so the list can end
					// up shorter than the table.
					if (indice < this.AliasDefinitionList.Count)
						listaModificados.Add(this.AliasDefinitionList[indice]);
				}
				else if (i == indice)
				{
					copiaModificada.Rows.Add(this.copiaFila(copiaModificada, filaAct));
					if (indice + cambio < this.AliasDefinitionList.Count)
						listaModificados.Add(this.AliasDefinitionList[indice + cambio]);
				}
				else
				{
					copiaModificada.Rows.Add(this.copiaFila(copiaModificada, this.dataTable.Rows[i]));
					if (i < this.AliasDefinitionList.Count)
						listaModificados.Add(this.AliasDefinitionList[i]);
				}
			}

			// The shared list is refilled in place, and the reordered list goes to the alias
			// manager at once, before OK is pressed.
			this.AliasDefinitionList.Clear();
			this.AliasDefinitionList.AddRange(listaModificados);

			if (isLayer)
				DataAliasManager.LayerAliasCollection = listaModificados;
			else
				ImageAliasManager.ImageAliasCollection = listaModificados;
		}

		/// <summary>
		/// Copies values by column name, only for columns present in both tables; a null source row
		/// gives null.
		/// </summary>
		private System.Data.DataRow copiaFila(System.Data.DataTable dt, DataRow dr)
		{
			System.Data.DataRow ndr;
			ndr = dt.NewRow();
			if (dr == null)
				return null;
			foreach(DataColumn d in dr.Table.Columns)
			{
				if (ndr.Table.Columns.Contains(d.ColumnName))
				{
					ndr[d.ColumnName] = dr[d.ColumnName];
				}
			}
			return ndr;
		}

		private void botonInf_Click(object sender, System.EventArgs e)
		{
			// Moves the current row down one place; the last row cannot move down.
			int indice = this.dataGridLayerAlias.CurrentRowIndex;
			int indiceIntercambio = 1;
			if (indice < this.dataTable.Rows.Count - 1)
				this.realizaCambio(indice, indiceIntercambio);
		}
	}	
}
