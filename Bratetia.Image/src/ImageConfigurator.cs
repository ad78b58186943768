/*
 * A user control that shows a caption strip above a property grid filling the rest of its area,
 * for editing image settings; beyond exposing the grid it has no logic of its own.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Bratetia.Image
{
  /// <summary>
  /// Control para configurar las imagenes
  /// </summary>
  public class ImageConfigurator : System.Windows.Forms.UserControl
  {
    private System.Windows.Forms.PropertyGrid PropGridElements;
    private System.Windows.Forms.Label lblTexto;
    private System.ComponentModel.IContainer components;

		public ImageConfigurator()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

    /// <summary>
    /// Exposes the inner grid so the hosting code can choose which object it edits.
    /// </summary>
    public System.Windows.Forms.PropertyGrid PropGrid
    {
      get { return PropGridElements; }
    }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
      this.lblTexto = new System.Windows.Forms.Label();
      this.PropGridElements = new System.Windows.Forms.PropertyGrid();
      this.SuspendLayout();
      // 
      // lblTexto
      // 
      this.lblTexto.BackColor = System.Drawing.SystemColors.Info;
      this.lblTexto.Dock = System.Windows.Forms.DockStyle.Top;
      this.lblTexto.Location = new System.Drawing.Point(0, 0);
      this.lblTexto.Name = "lblTexto";
      this.lblTexto.Size = new System.Drawing.Size(428, 20);
      this.lblTexto.TabIndex = 0;
      this.lblTexto.Text = "Configuración de Imágenes";
      this.lblTexto.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // PropGridElements
      // 
      this.PropGridElements.Dock = System.Windows.Forms.DockStyle.Fill;
      this.PropGridElements.HelpBackColor = System.Drawing.SystemColors.Info;
      this.PropGridElements.LineColor = System.Drawing.SystemColors.ScrollBar;
      this.PropGridElements.Location = new System.Drawing.Point(0, 20);
      this.PropGridElements.Name = "PropGridElements";
      this.PropGridElements.Size = new System.Drawing.Size(428, 436);
      this.PropGridElements.TabIndex = 1;
      this.PropGridElements.ToolbarVisible = false;
      // 
      // ImageConfigurator
      // 
      this.Controls.Add(this.PropGridElements);
      this.Controls.Add(this.lblTexto);
      this.Name = "ImageConfigurator";
      this.Size = new System.Drawing.Size(428, 456);
      this.ResumeLayout(false);

		}
		#endregion
	}
}
