/*
 * Implements IQueryPasswords by showing a modal LoginForm prefilled with the caller's credentials
 * and a translated title naming the location and connection type.
 */
namespace Internals
{
  using Bratetia.Data;
  using System.Windows.Forms;
  using Bratetia.Globalization;

  internal class PasswordPrompt : IQueryPasswords
  {
    public PasswordPrompt()
    {
    }
    #region IQueryPasswords Miembros
    public DialogResult QueryPassword(string tipoConexion, string nombreUbicacion, 
      ref string usuario, ref string password)
    {
      LoginForm dlg = new LoginForm();
      dlg.UserName = usuario;
      dlg.Password = password;
      dlg.Text = string.Format(Translator.T("Autentificación de la Conexión a {0} de tipo {1}"), 
        nombreUbicacion,tipoConexion);
      DialogResult res = dlg.ShowDialog();
      // Credentials are written back only on OK, so cancelling leaves the caller's values
      // unchanged.
      if (res == DialogResult.OK)
      {
        usuario = dlg.UserName;
        password = dlg.Password;
      }
      Application.DoEvents();
      return res;
    }
    #endregion
  }
}
