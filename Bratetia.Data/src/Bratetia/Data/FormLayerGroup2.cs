/*
 * Lets the user choose which catalog layers belong to one layer group and which of them is its
 * editable layer. CargarDatos reads the group's DataConfiguration from layerGroup.parameter, so
 * layerGroup must be set first. It fills the right list with layers already in the group and the
 * left list with the rest. The arrow buttons move items between the lists and the small buttons
 * mark or clear the editable layer, none of which touch the group. Only the OK handler writes the
 * right list and the marked layer back into layerGroup, so Cancel leaves it unchanged.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using NSpring.Logging;
using Bratetia.Globalization;
using Internals;

namespace Bratetia.Data
{
 public class FormLayerGroup2 : System.Windows.Forms.Form
	{
  /// <summary>
  /// The group being edited. CargarDatos reads it and only B_Ok_Click rewrites it.
  /// </summary>
  internal LayerGroup layerGroup;

  private System.Windows.Forms.Panel panel1;
  private Bratetia.SimpleControls.Button B_Ok;
  private Bratetia.SimpleControls.Button B_Cancel;
  private System.Windows.Forms.ListBox lstOrigen;
  private System.Windows.Forms.ListBox lstDestino;
  private System.Windows.Forms.Button btnSelect;
  private System.Windows.Forms.Button btUnselect;
  private System.Windows.Forms.TextBox editorCapaEditable;
  private System.Windows.Forms.Label label1;
  private System.Windows.Forms.Button btSelEditable;
  private System.Windows.Forms.Button btQuitarEditable;

  /// <summary>
  /// Required designer variable.
  /// </summary>
  private System.ComponentModel.Container components = null;

  public FormLayerGroup2()
  {
   //
   // Required for Windows Form Designer support
   //
   InitializeComponent();
  }

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose( bool disposing )
  {
   if( disposing )
   {
    if (components != null) 
    {
     components.Dispose();
    }
   }
   base.Dispose( disposing );
  }

  public void CargarDatos( )
  {
   int i = 0;
   int j = 0;
   LayerItem oInfo = null;
   DataConfiguration oConfig=(DataConfiguration) layerGroup.parameter;
   ProxyServer oProxyServer = null;
   DataSet dsCatalogo = null;
   String sServidor = "";
   long serverId = -1;

   for( i = 0 ; i < oConfig.ServerList.Count ; i++ )
   {
    oProxyServer = (ProxyServer) oConfig.ServerList[i];
    // Cache servers are skipped, so their tables never appear in either list.
    if( oProxyServer.isCache == false )
    {
     dsCatalogo = oProxyServer.GetCatalog( );
     // Expects at least one T_Server row; the first row names the server for every layer in this
     // catalog.
     sServidor = dsCatalogo.Tables["T_Server"].Rows[0]["Identificador_Servidor"].ToString( );
     serverId =  Int64.Parse( dsCatalogo.Tables["T_Server"].Rows[0]["ID_Servidor"].ToString( ) );
     for( j = 0 ; j < dsCatalogo.Tables["T_Table"].Rows.Count ; j++ )
     {
      oInfo = new LayerItem();
      // For example, a T_Table row whose Identificador is Rios, on a server identified as S1, is
      // shown as Rios@S1.
      oInfo.DisplayName=dsCatalogo.Tables["T_Table"].Rows[j]["Identificador"].ToString( ) + "@" + sServidor + "";
      oInfo.CatalogId = serverId;
      oInfo.LayerId = Int64.Parse( dsCatalogo.Tables["T_Table"].Rows[j]["ID"].ToString( ) );
      // Membership is matched by LayerId alone; CatalogId is stored but not consulted here.
      if	( layerGroup.ContieneCapa		( oInfo.LayerId )	== true )	{
       int pos = this.lstDestino.Items.Add( oInfo );
		  if	( oInfo.LayerId                 == layerGroup.editableLayer ) {
		   editorCapaEditable.Text = oInfo.DisplayName;
		   // The LayerItem itself is kept in the text box Tag, which B_Ok_Click reads back to set
		   // editableLayer.
		   editorCapaEditable.Tag  = oInfo;
		  } 
      } // if( layerGroup.ContieneCapa( oInfo.LayerId ) == true )
      else {
       int pos = this.lstOrigen.Items.Add( oInfo );
      }
     }// for( j = 0 ; j < dsCatalogo.Tables["T_Table"].Rows.Count ; j++ )
    } // if( oProxyServer.isCache == false )
   }// for( i = 0 ; i < oConfig.ServerList.Count ; i++ )
   this.lstOrigen.Sorted  = true;
  }

  internal Bratetia.Data.LayerGroup GetLayerGroup( )
  {
   return layerGroup;
  }

  #region Windows Form Designer generated code
  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
   System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormLayerGroup2));
   this.panel1 = new System.Windows.Forms.Panel();
   this.B_Ok = new Bratetia.SimpleControls.Button();
   this.B_Cancel = new Bratetia.SimpleControls.Button();
   this.lstOrigen = new System.Windows.Forms.ListBox();
   this.lstDestino = new System.Windows.Forms.ListBox();
   this.btnSelect = new System.Windows.Forms.Button();
   this.btUnselect = new System.Windows.Forms.Button();
   this.editorCapaEditable = new System.Windows.Forms.TextBox();
   this.label1 = new System.Windows.Forms.Label();
   this.btSelEditable = new System.Windows.Forms.Button();
   this.btQuitarEditable = new System.Windows.Forms.Button();
   this.panel1.SuspendLayout();
   this.SuspendLayout();
   // 
   // panel1
   // 
   this.panel1.Controls.Add(this.B_Ok);
   this.panel1.Controls.Add(this.B_Cancel);
   this.panel1.Location = new System.Drawing.Point(24, 336);
   this.panel1.Name = "panel1";
   this.panel1.Size = new System.Drawing.Size(568, 32);
   this.panel1.TabIndex = 6;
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
   this.B_Cancel.Click += new System.EventHandler(this.B_Cancel_Click);
   // 
   // lstOrigen
   // 
   this.lstOrigen.Location = new System.Drawing.Point(16, 40);
   this.lstOrigen.Name = "lstOrigen";
   this.lstOrigen.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
   this.lstOrigen.Size = new System.Drawing.Size(256, 277);
   this.lstOrigen.Sorted = true;
   this.lstOrigen.TabIndex = 7;
   // 
   // lstDestino
   // 
   this.lstDestino.Location = new System.Drawing.Point(320, 40);
   this.lstDestino.Name = "lstDestino";
   this.lstDestino.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
   this.lstDestino.Size = new System.Drawing.Size(256, 212);
   this.lstDestino.Sorted = true;
   this.lstDestino.TabIndex = 8;
   // 
   // btnSelect
   // 
   this.btnSelect.Location = new System.Drawing.Point(288, 104);
   this.btnSelect.Name = "btnSelect";
   this.btnSelect.Size = new System.Drawing.Size(24, 24);
   this.btnSelect.TabIndex = 9;
   this.btnSelect.Text = ">";
   this.btnSelect.Click += new System.EventHandler(this.MoveSelected);
   // 
   // btUnselect
   // 
   this.btUnselect.Location = new System.Drawing.Point(288, 152);
   this.btUnselect.Name = "btUnselect";
   this.btUnselect.Size = new System.Drawing.Size(24, 24);
   this.btUnselect.TabIndex = 10;
   this.btUnselect.Text = "<";
   this.btUnselect.Click += new System.EventHandler(this.MoveNotSelected);
   // 
   // editorCapaEditable
   // 
   this.editorCapaEditable.Location = new System.Drawing.Point(320, 297);
   this.editorCapaEditable.Name = "editorCapaEditable";
   this.editorCapaEditable.ReadOnly = true;
   this.editorCapaEditable.Size = new System.Drawing.Size(256, 20);
   this.editorCapaEditable.TabIndex = 11;
   this.editorCapaEditable.Text = "";
   // 
   // label1
   // 
   this.label1.AutoSize = true;
   this.label1.Location = new System.Drawing.Point(320, 280);
   this.label1.Name = "label1";
   this.label1.Size = new System.Drawing.Size(74, 16);
   this.label1.TabIndex = 12;
   this.label1.Text = "Capa editable";
   // 
   // btSelEditable
   // 
   this.btSelEditable.Location = new System.Drawing.Point(424, 264);
   this.btSelEditable.Name = "btSelEditable";
   this.btSelEditable.Size = new System.Drawing.Size(24, 24);
   this.btSelEditable.TabIndex = 13;
   this.btSelEditable.Text = "<";
   this.btSelEditable.Click += new System.EventHandler(this.SetEditable);
   // 
   // btQuitarEditable
   // 
   this.btQuitarEditable.Location = new System.Drawing.Point(464, 264);
   this.btQuitarEditable.Name = "btQuitarEditable";
   this.btQuitarEditable.Size = new System.Drawing.Size(24, 24);
   this.btQuitarEditable.TabIndex = 14;
   this.btQuitarEditable.Text = "x";
   this.btQuitarEditable.Click += new System.EventHandler(this.QuitarEditable);
   // 
   // FormLayerGroup2
   // 
   this.AcceptButton = this.B_Ok;
   this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
   this.CancelButton = this.B_Cancel;
   this.ClientSize = new System.Drawing.Size(600, 384);
   this.Controls.Add(this.btQuitarEditable);
   this.Controls.Add(this.btSelEditable);
   this.Controls.Add(this.label1);
   this.Controls.Add(this.editorCapaEditable);
   this.Controls.Add(this.btUnselect);
   this.Controls.Add(this.btnSelect);
   this.Controls.Add(this.lstDestino);
   this.Controls.Add(this.lstOrigen);
   this.Controls.Add(this.panel1);
   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
   this.Name = "FormLayerGroup2";
   this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
   this.Text = "Grupos de Capas";
   this.panel1.ResumeLayout(false);
   this.ResumeLayout(false);

  }
  #endregion

  // Aceptar
  private void B_Ok_Click(object sender, System.EventArgs e)
  {
   // The collection is emptied and editableLayer reset to -1 first. Layers moved out of the right
   // list are therefore dropped, and no editable layer remains unless one is marked.
   layerGroup.layerCollection.Clear( );
   layerGroup.editableLayer = -1;
   int i = 0;
   for( i = 0 ; i < lstDestino.Items.Count ; i++ )
   {
    // Only LayerId is stored. Because lstDestino is sorted, the collection ends up in display-name
    // order.
    int pos = layerGroup.layerCollection.Add( ( (LayerItem) lstDestino.Items[i] ).LayerId);
   }//for( i = 0 ; i < lstDestino.Items.Count ; i++ )

   if ( editorCapaEditable.Tag != null ) {
    layerGroup.editableLayer = ( (LayerItem) editorCapaEditable.Tag ).LayerId;
   }
  }// B_Ok_Click()

  private void MoveSelected(object sender, System.EventArgs e)
  {
   int i = 0;
   if( lstOrigen.SelectedItems.Count == 0 ) {return;}
   // The selection is copied before moving because removing items changes SelectedItems. Since
   // lstDestino is sorted, moved items land in display-name order rather than at the end.
   Object[] pInfoArray = new Object[ lstOrigen.SelectedItems.Count ];

   for( i = 0; i < lstOrigen.SelectedItems.Count; i++ )
   {
    pInfoArray[i] = lstOrigen.SelectedItems[i];
   }// for( i = 0; i < lstOrigen.SelectedItems.Count; i++ )

   for( i = 0; i < pInfoArray.Length; i++ )
   {
    lstOrigen.Items.Remove( pInfoArray[i] );
    lstDestino.Items.Add( pInfoArray[i] );
   }// for( i = 0; i < pInfoArray.Length; i++ )
  }

  private void MoveNotSelected(object sender, System.EventArgs e)
  {
   int i = 0;
   
   // Mirrors MoveSelected in the other direction, and returns at once when nothing is selected in
   // the right list.
   if( lstDestino.SelectedItems.Count == 0 ) {return;}
   Object[] pInfoArray = new Object[ lstDestino.SelectedItems.Count ];
   
   for( i = 0; i < lstDestino.SelectedItems.Count; i++ )
   {
    pInfoArray[i] = lstDestino.SelectedItems[i];
   }// for( i = 0; i < lstDestino.SelectedItems.Count; i++ )

   for( i = 0; i < pInfoArray.Length; i++ )
   {
    lstDestino.Items.Remove( pInfoArray[i] );
    int pos = lstOrigen.Items.Add( pInfoArray[i] );
   }// for( i = 0; i < pInfoArray.Length; i++ )
  }

  private void B_Cancel_Click(object sender, System.EventArgs e)
  {
  }

  // <
  private void SetEditable(object sender, System.EventArgs e)
  {	
   // Only the right list is used, so the marked layer is a group member when it is chosen. With
   // several items selected, SelectedItem is the first of them.
   if( lstDestino.SelectedItem == null ) {return;}
   editorCapaEditable.Tag  = lstDestino.SelectedItem;
   editorCapaEditable.Text = ( (LayerItem) lstDestino.SelectedItem ).DisplayName;
  }

  // x
  private void QuitarEditable(object sender, System.EventArgs e)
  {
   // A null Tag makes B_Ok_Click leave editableLayer at -1.
   editorCapaEditable.Tag  = null;
   editorCapaEditable.Text = "";
  }
 }
}

namespace Internals
{
 internal class LayerItem
 {
  public long CatalogId = -1;
  public long LayerId = -1;
  public String DisplayName = "";

  public LayerItem( )
  {
  }

  /// <summary>
  /// Both list boxes show and sort items by this text, so DisplayName decides their order.
  /// </summary>
  public override string ToString()
  {
   return DisplayName;
  }
 }
}
