/*
 * Edits a list of layer groups in a dialog. The list box shows the groups, the property grid edits
 * the selected one, and the buttons add or remove groups. The caller passes in its own ArrayList
 * and must set configuration before calling CargarDatos, which gives that configuration to each
 * loaded group. ReadLayerGroups rewrites that same ArrayList in place from the list box, so the
 * caller's list changes only when ReadLayerGroups is called.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Bratetia.Globalization;

namespace Bratetia.Data
{
 public class FormLayerGroup : System.Windows.Forms.Form
 {
  private System.Collections.ArrayList arrayListaGruposCapas;
  /// <summary>
  /// Set by the owner before CargarDatos. Each loaded or newly added group receives it as its
  /// parameter, and the OK button raises its change notification.
  /// </summary>
  internal Bratetia.Data.DataConfiguration configuration;

  private System.Windows.Forms.Panel panel1;
  private Bratetia.SimpleControls.Button B_Ok;
  private Bratetia.SimpleControls.Button B_Cancel;
  private System.Windows.Forms.Panel panel2;
  private System.Windows.Forms.Panel panel3;
  private System.Windows.Forms.Button buttonAdd;
  private System.Windows.Forms.Button buttonRemove;
  private System.Windows.Forms.ListBox listBox1;
  private System.Windows.Forms.Panel panel4;
  private System.Windows.Forms.PropertyGrid propertyGrid1;
  private System.ComponentModel.Container components;

  public FormLayerGroup(System.Collections.ArrayList layerGroupList)
  {
   InitializeComponent();

   this.arrayListaGruposCapas = layerGroupList;
  }

  protected override void Dispose( bool disposing )
  {
   if( disposing ) 
   {
    if (components != null) 
    {
     components.Dispose();
    }
   }
   base.Dispose(disposing);
  }

  #region Windows Form Designer generated code
  private void InitializeComponent()
  {
   System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormLayerGroup));
   this.panel1 = new System.Windows.Forms.Panel();
   this.B_Ok = new Bratetia.SimpleControls.Button();
   this.B_Cancel = new Bratetia.SimpleControls.Button();
   this.panel2 = new System.Windows.Forms.Panel();
   this.listBox1 = new System.Windows.Forms.ListBox();
   this.panel3 = new System.Windows.Forms.Panel();
   this.buttonAdd = new System.Windows.Forms.Button();
   this.buttonRemove = new System.Windows.Forms.Button();
   this.panel4 = new System.Windows.Forms.Panel();
   this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
   this.panel1.SuspendLayout( );
   this.panel2.SuspendLayout( );
   this.panel3.SuspendLayout( );
   this.panel4.SuspendLayout( );
   this.SuspendLayout();
   // 
   // panel1
   // 
   this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																this.B_Ok,
																this.B_Cancel});
   this.panel1.Location = new System.Drawing.Point(8, 382);
   this.panel1.Name = "panel1";
   this.panel1.Size = new System.Drawing.Size(568, 32);
   this.panel1.TabIndex = 5;
   // 
   // B_Ok
   // 
   this.B_Ok.BackColor = System.Drawing.SystemColors.Control;
   this.B_Ok.DialogResult = System.Windows.Forms.DialogResult.OK;
   this.B_Ok.Dock = System.Windows.Forms.DockStyle.Left;
   this.B_Ok.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
   this.B_Ok.ForeColor = System.Drawing.Color.Blue;
   this.B_Ok.Image = ((System.Drawing.Image)(resources.GetObject("B_Ok.Image")));
   this.B_Ok.Location = new System.Drawing.Point(0, 0);
   this.B_Ok.Name = "B_Ok";
   this.B_Ok.Size = new System.Drawing.Size(120, 32);
   this.B_Ok.TabIndex = 6;
   this.B_Ok.Text = "OK";
   this.B_Ok.Click += new System.EventHandler(this.B_Ok_Click);
   // 
   // B_Cancel
   // 
   this.B_Cancel.BackColor = System.Drawing.SystemColors.Control;
   this.B_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
   this.B_Cancel.Dock = System.Windows.Forms.DockStyle.Right;
   this.B_Cancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
   this.B_Cancel.ForeColor = System.Drawing.Color.Blue;
   this.B_Cancel.Image = ((System.Drawing.Image)(resources.GetObject("B_Cancel.Image")));
   this.B_Cancel.Location = new System.Drawing.Point(444, 0);
   this.B_Cancel.Name = "B_Cancel";
   this.B_Cancel.Size = new System.Drawing.Size(124, 32);
   this.B_Cancel.TabIndex = 5;
   this.B_Cancel.Text = "Cancelar";
   // 
   // panel2
   // 
   this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
																this.listBox1,
																this.panel3});
   this.panel2.Location = new System.Drawing.Point(8, 8);
   this.panel2.Name = "panel2";
   this.panel2.Size = new System.Drawing.Size(288, 368);
   this.panel2.TabIndex = 6;
   // 
   // listBox1
   // 
   this.listBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
   this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
   this.listBox1.IntegralHeight = false;
   this.listBox1.Location = new System.Drawing.Point(0, 0);
   this.listBox1.Name = "listBox1";
   this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
   this.listBox1.Size = new System.Drawing.Size(288, 340);
   this.listBox1.TabIndex = 14;
   this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
   // 
   // panel3
   // 
   this.panel3.Controls.AddRange(new System.Windows.Forms.Control[] {
																this.buttonAdd,
																this.buttonRemove});
   this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
   this.panel3.Location = new System.Drawing.Point(0, 340);
   this.panel3.Name = "panel3";
   this.panel3.Size = new System.Drawing.Size(288, 28);
   this.panel3.TabIndex = 13;
   // 
   // buttonAdd
   // 
   this.buttonAdd.Dock = System.Windows.Forms.DockStyle.Right;
   this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
   this.buttonAdd.ForeColor = System.Drawing.Color.Blue;
   this.buttonAdd.Image = ((System.Drawing.Image)(resources.GetObject("buttonAdd.Image")));
   this.buttonAdd.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
   this.buttonAdd.Location = new System.Drawing.Point(200, 0);
   this.buttonAdd.Name = "buttonAdd";
   this.buttonAdd.Size = new System.Drawing.Size(88, 28);
   this.buttonAdd.TabIndex = 2;
   this.buttonAdd.Text = "Añadir";
   this.buttonAdd.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
   this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
   // 
   // buttonRemove
   // 
   this.buttonRemove.Dock = System.Windows.Forms.DockStyle.Left;
   this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
   this.buttonRemove.ForeColor = System.Drawing.Color.Blue;
   this.buttonRemove.Image = ((System.Drawing.Image)(resources.GetObject("buttonRemove.Image")));
   this.buttonRemove.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
   this.buttonRemove.Location = new System.Drawing.Point(0, 0);
   this.buttonRemove.Name = "buttonRemove";
   this.buttonRemove.Size = new System.Drawing.Size(88, 28);
   this.buttonRemove.TabIndex = 1;
   this.buttonRemove.Text = "Eliminar";
   this.buttonRemove.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
   this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
   // 
   // panel4
   // 
   this.panel4.Controls.AddRange(new System.Windows.Forms.Control[] {
																this.propertyGrid1});
   this.panel4.Location = new System.Drawing.Point(301, 8);
   this.panel4.Name = "panel4";
   this.panel4.Size = new System.Drawing.Size(280, 368);
   this.panel4.TabIndex = 7;
   // 
   // propertyGrid1
   // 
   this.propertyGrid1.CommandsVisibleIfAvailable = true;
   this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
   this.propertyGrid1.HelpBackColor = System.Drawing.SystemColors.Info;
   this.propertyGrid1.LargeButtons = false;
   this.propertyGrid1.LineColor = System.Drawing.SystemColors.ScrollBar;
   this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
   this.propertyGrid1.Name = "propertyGrid1";
   this.propertyGrid1.Size = new System.Drawing.Size(280, 368);
   this.propertyGrid1.TabIndex = 1;
   this.propertyGrid1.Text = "propertyGrid1";
   this.propertyGrid1.ToolbarVisible = false;
   this.propertyGrid1.ViewBackColor = System.Drawing.SystemColors.Window;
   this.propertyGrid1.ViewForeColor = System.Drawing.SystemColors.WindowText;
   // 
   // FormLayerGroup
   // 
   this.AcceptButton = this.B_Ok;
   this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
   this.CancelButton = this.B_Cancel;
   this.ClientSize = new System.Drawing.Size(592, 424);
   this.Controls.AddRange(new System.Windows.Forms.Control[] {
																this.panel4,
																this.panel2,
																this.panel1});
   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
   this.Name = "FormLayerGroup";
   this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
   this.Text = "Grupos de Capas";
   this.panel1.ResumeLayout(false);
   this.panel2.ResumeLayout(false);
   this.panel3.ResumeLayout(false);
   this.panel4.ResumeLayout(false);
   this.ResumeLayout(false);

  }
  #endregion

  /// <summary>
  /// Carga los grupos de capas en el listbox para edición.
  /// </summary>
  public void CargarDatos( )
  {
   int i = 0;

   for( i = 0 ; i < arrayListaGruposCapas.Count ; i++ )
   {
    ( (LayerGroup) arrayListaGruposCapas[i] ).parameter = this.configuration;
    this.listBox1.Items.Add( arrayListaGruposCapas[i] );
   }// for( int i = 0 ; i < arrayListaGruposCapas.Count ; i++ )
  }

  /// <summary>
  /// Devuelve la lista de grupos de capas con los añadidos 
  /// </summary>
  /// <returns></returns>
  internal System.Collections.ArrayList ReadLayerGroups( )
  {
   // Clearing and refilling keeps the caller's ArrayList object, so anyone holding that reference
   // sees the new contents and order of the list box.
   this.arrayListaGruposCapas.Clear( );
   for( int i = 0 ; i < this.listBox1.Items.Count ; i++ )
   {
    this.arrayListaGruposCapas.Add( this.listBox1.Items[i] );
   }

   return this.arrayListaGruposCapas;
  }

  // Aceptar
  private void B_Ok_Click(object sender, System.EventArgs e)
  {
   this.configuration.NotifyDataConfigurationChanged();
  }

  // Añadir grupo de capas
  private void buttonAdd_Click(object sender, System.EventArgs e)
  {
   LayerGroup oLayerGroup = new LayerGroup( );
   oLayerGroup.parameter = this.configuration;

   int pos = this.listBox1.Items.Add( oLayerGroup );
   listBox1.ClearSelected();
   // The list box is not sorted, so the last item is the new group. Selecting it raises
   // SelectedIndexChanged, which shows the new group in the property grid.
   listBox1.SelectedItem = listBox1.Items[listBox1.Items.Count - 1];
  }

  // Mostramos propiedades del grupo de capas seleccionado
  private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
  {
   // With extended multi-selection, SelectedIndex is the first selected item, or -1 when nothing
   // is selected; in that case the grid keeps showing the last group.
   if( this.listBox1.SelectedIndex >= 0 )
   {
    propertyGrid1.SelectedObject = listBox1.SelectedItem;
   }// if( this.listBox1.SelectedIndex >= 0 )
  }

  // Eliminar grupo de capas
  private void buttonRemove_Click(object sender, System.EventArgs e)
  {
   int i = 0;
   
   if( this.listBox1.SelectedItems.Count == 0 ) {return;}
   // The selected items are copied first because removing items from the list box changes
   // SelectedItems while it would be iterated.
   Object[] pLayerGroupArray = new Object[ listBox1.SelectedItems.Count ];
   
   for( i = 0; i < listBox1.SelectedItems.Count; i++ )
   {
    pLayerGroupArray[i] = listBox1.SelectedItems[i];
   }

   for( i = 0; i < pLayerGroupArray.Length; i++ )
   {
    listBox1.Items.Remove( pLayerGroupArray[i] );
   }// for( i = 0; i < pLayerGroupArray.Length; i++ )

   // Selecting the first remaining group refreshes the grid. With none left, the grid is cleared
   // so it no longer shows a removed group.
   if ( this.listBox1.Items.Count > 0 ) {
    this.listBox1.SelectedIndex = 0;
   }
   else {
    this.propertyGrid1.SelectedObject  = null;
   }
  }
 }
}
