/*
 * Login dialog whose UserName and Password properties read and write the two text boxes directly,
 * so values set before showing appear in the fields and edits are read back after the dialog
 * closes.
 */
namespace Internals
{
  using System.ComponentModel;
  using System.Windows.Forms;
  using Bratetia.Data;
  using Bratetia.Globalization;

  partial class LoginForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.TextBox tbUsuario;
    private System.Windows.Forms.TextBox tbPassword;
    private System.Windows.Forms.Label lblUsuario;
    private System.Windows.Forms.Label lblPassword;
    private Bratetia.SimpleControls.Button btnOk;
    private Bratetia.SimpleControls.Button btnCancelar;
    private System.Windows.Forms.Panel pnlControlesPassword;

    /// <summary>
    /// Null unless assigned elsewhere, hence the null check in Dispose.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public LoginForm()
    {
      InitializeComponent();
    }
    #region Operadores

    public string UserName
    {
      get { return tbUsuario.Text; }
      set { tbUsuario.Text = value; }
    }
    public string Password
    {
      get { return tbPassword.Text; }
      set { tbPassword.Text = value; }
    }
    #endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Managed components are released only on explicit disposal, not from the finalizer path.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }
  }
}
