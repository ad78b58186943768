using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using NSpring.Logging;

using Bratetia.Globalization;
using Internals;

namespace Bratetia.Data
{
 /// <summary>
 /// Summary description for FormSeleccionServidor.
 /// </summary>
 public class FormSeleccionServidor : System.Windows.Forms.Form
 {
  // Miembros privados de la clase

  // Servidor seleccionado
  private ProxyServer  FP_ProxyServerSelected = null;

  // Lista de servidores definidas previamente
  private ProxyServerList FP_ProxyServerList = null;

  private Bratetia.SimpleControls.Button B_Ok;
  private Bratetia.SimpleControls.Button B_Cancel;
  private System.Windows.Forms.Panel panel2;
  private System.Windows.Forms.ListBox listBox1;
  private System.ComponentModel.Container components = null;

  // Constructor
  internal FormSeleccionServidor(ProxyServerList newProxyServerList)
  {
   // Inicializamos los controles
   InitializeComponent();

   // Traducciones
   Translator.T(this);

   // Inicializamos la lista de los servidores predefinidos
   FP_ProxyServerList = newProxyServerList;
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
   base.Dispose( disposing );
  }

  #region Windows Form Designer generated code
  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
   System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormSeleccionServidor));
   this.B_Ok = new Bratetia.SimpleControls.Button();
   this.B_Cancel = new Bratetia.SimpleControls.Button();
   this.panel2 = new System.Windows.Forms.Panel();
   this.listBox1 = new System.Windows.Forms.ListBox();
   this.panel2.SuspendLayout();
   this.SuspendLayout();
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
   this.B_Ok.Size = new System.Drawing.Size(110, 32);
   this.B_Ok.TabIndex = 2;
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
   this.B_Cancel.Location = new System.Drawing.Point(188, 0);
   this.B_Cancel.Name = "B_Cancel";
   this.B_Cancel.Size = new System.Drawing.Size(110, 32);
   this.B_Cancel.TabIndex = 1;
   this.B_Cancel.Text = "Cancelar";
   // 
   // panel2
   // 
   this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
   this.B_Ok,
   this.B_Cancel});
   this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
   this.panel2.Location = new System.Drawing.Point(0, 180);
   this.panel2.Name = "panel1";
   this.panel2.Size = new System.Drawing.Size(298, 32);
   this.panel2.TabIndex = 4;
   // 
   // listBox1
   // 
   this.listBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
   this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
   this.listBox1.IntegralHeight = false;
   this.listBox1.Location = new System.Drawing.Point(0, 0);
   this.listBox1.Name = "listBox1";
   this.listBox1.Size = new System.Drawing.Size(298, 180);
   this.listBox1.TabIndex = 5;
   this.listBox1.DoubleClick += new System.EventHandler(this.listBox1_DoubleClick);
   // 
   // FormSeleccionServidor
   // 
   this.AcceptButton = this.B_Ok;
   this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
   this.CancelButton = this.B_Cancel;
   this.ClientSize = new System.Drawing.Size(298, 212);
   this.Controls.AddRange(new System.Windows.Forms.Control[] {
   this.listBox1,
   this.panel2});
   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
   this.MaximizeBox = false;
   this.MinimizeBox = false;
   this.Name = "FormSeleccionServidor";
   this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
   this.Text = "Selección del servidor";
   this.Load += new System.EventHandler(this.frmSeleccionServidor_Load);
   this.panel2.ResumeLayout(false);
   this.ResumeLayout(false);
  }
  #endregion

  /// <summary>Rellena los controles del diálogo con la lista completa de servidores</summary>
  private void frmSeleccionServidor_Load(object sender, System.EventArgs e)
  {
   // Fills the list with the supported server types, each shown through its own ToString.
   ProxyServerItem oItem;

   bool removeSingleton;

   // Carga de todas las clases que soportan el acceso por protocolo
   foreach (ProxyServer  ProxyClassInstance in DataConfiguration.ClasesUbicacionesSoportadas)
   {
    // Solo permite , en el caso de que exita previamente , un servicio Singleton de cada clase
    if (ProxyClassInstance.Singleton)
    {
     // A singleton type is offered only when no server of exactly that runtime type is configured
     // yet; with no list given it is always offered.
     removeSingleton = true;
     if (this.FP_ProxyServerList != null)
     {
      // Dejamos Habilitado/Desabilitado solamente los servidores Singleton que no pertenezcan a la lista de Servidores Predefinidos
      // NOTA : De cada clase singleton solo debera haber un servidor predefinido
      foreach (ProxyServer oItemProxyServer in this.FP_ProxyServerList)
      {
       // Matching is by exact type, so a subclass of a configured singleton type is still offered.
       if (oItemProxyServer.GetType()==ProxyClassInstance.GetType())
       {
        removeSingleton = false;
        break;
       }
      }
     }

     if (removeSingleton)
     {
      // Si el servidor es un singleton y no tenemos en la lista de servidores predefinidos servidores de ese tipo
      // cargamos el servidor
      oItem = new ProxyServerItem(	ProxyClassInstance);

      this.listBox1.Items.Add(oItem);
     }
    }
    else
    {
     oItem = new ProxyServerItem(	ProxyClassInstance);

     int pos = this.listBox1.Items.Add(oItem);
    }
   }
  }

  #region Declaración de manejadores de eventos

  private void B_Ok_Click(object sender, System.EventArgs e)
  {
   // With no selection SelectedServer stays null even though the dialog closes with OK, so callers
   // must test it.
   int i = this.listBox1.SelectedIndex;

   if (i >= 0)
   {
    this.FP_ProxyServerSelected = ((ProxyServerItem)this.listBox1.Items[i]).Server;
   }
   else
   {
    this.FP_ProxyServerSelected = null;
   }
  }// private void B_Ok_Click()

  private void listBox1_DoubleClick(object sender, System.EventArgs e)
  {
   // LLamamos a la funcion de control del boton Aceptar
   B_Ok_Click(null,null);

   // Establecemos el valor de retorno a OK
   this.DialogResult = System.Windows.Forms.DialogResult.OK;

   // Ocultamos la ventana
   this.Hide();
  }
  #endregion

  // Propiedades públicas de la clase
  /// <summary>Propiedad que define el servidor seleccionado</summary>
  internal ProxyServer SelectedServer
  {
   get
   {
    return FP_ProxyServerSelected;
   }
  }
 }
}// namespace Bratetia.Data

namespace Internals
{
 // clase para el listbox.
 internal class ProxyServerItem
 {
  // Instancia del servidor
  private Bratetia.Data.ProxyServer oProxyServer;

  /// <summary>
  /// Wraps a server so the listbox shows its ToString and the selected instance can be read back.
  /// </summary>
  public ProxyServerItem(Bratetia.Data.ProxyServer oProxyServer)
  {
   this.oProxyServer = oProxyServer;
  }

  public override string ToString()
  {
   return this.oProxyServer.ToString();
  }

  public Bratetia.Data.ProxyServer Server
  {
   get
   {
    return this.oProxyServer;
   }
  }
 }
}
