using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Bratetia.Preferences;
using Xunit;

namespace Tests.PreferencesTests
{
    public class PreferencesTests
    {
        [Fact]
        public void PreferencesAreSavedToSQLiteAndReadBack()
        {
            string export = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".dtt2");
            try
            {
                Settings.PreferencesTable[Settings.Scope.GLOBAL, "Pruebas.Color"] = "azul";
                Settings.PreferencesTable[Settings.Scope.APP, "Pruebas.Zoom"] = 12;
                Settings.Save(export);

                // A fresh table over the exported file: the values come from the SQLite file.
                Settings.OpenPreferencesFile(export);
                // Keys match regardless of case, and each scope keeps its own values.
                Assert.Equal("azul", Settings.PreferencesTable[Settings.Scope.GLOBAL, "pruebas.color"]);
                // The value must come back as an int; a value read back as another numeric type
                // would not be equal.
                Assert.Equal(12, Settings.PreferencesTable[Settings.Scope.APP, "Pruebas.Zoom"]);
                Assert.Null(Settings.PreferencesTable[Settings.Scope.GLOBAL, "Pruebas.Zoom"]);
            }
            finally
            {
                File.Delete(export);
            }
        }

        [Fact]
        public void RemovedPreferenceStaysRemovedOnceSaved()
        {
            string export = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".dtt2");
            try
            {
                Settings.PreferencesTable[Settings.Scope.GLOBAL, "Pruebas.Borrar"] = "rojo";
                // Saving first means the removal has to be persisted, not just a key that was
                // never written.
                Settings.Save();
                Settings.PreferencesTable.Remove(Settings.Scope.GLOBAL, "Pruebas.Borrar");
                Assert.Null(Settings.PreferencesTable[Settings.Scope.GLOBAL, "Pruebas.Borrar"]);

                Settings.Save(export);
                Settings.OpenPreferencesFile(export);
                Assert.Null(Settings.PreferencesTable[Settings.Scope.GLOBAL, "Pruebas.Borrar"]);
            }
            finally
            {
                File.Delete(export);
            }
        }

        [Fact]
        public void ProxyGivenByHandIsUsedOnceSystemSettingsAreTurnedOff()
        {
            Proxy proxy = new Proxy();
            proxy.Address = "proxy.local";
            proxy.Port = 8080;
            // The first call runs with system settings still on. The later call must pick up the
            // change, not reuse that first result.
            proxy.GetIWebProxyByHostName("servidor");
            proxy.UseIESettings = false;

            Assert.Equal(new Uri("http://proxy.local:8080/"), ((WebProxy)proxy.GetIWebProxyByHostName("servidor")).Address);
        }

        /// <summary>Runs act on the first open form that matches, once it shows.</summary>
        private static void WhenShown(Func<Form, bool> match, Action<Form> act)
        {
            // A WinForms timer ticks on the UI thread, so it keeps firing while a modal dialog
            // runs its own message loop.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(match);
                if (form == null)
                    return;
                // Disposing before acting keeps it to a single run, even if act opens another
                // modal dialog.
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        /// <summary>Answers the password dialog after checking what it offers.</summary>
        private static void AnswerDialog(string expectedUser, string expectedPassword, string user, string password, bool noVolverAMostrar = false)
        {
            WhenShown(f => f.Name == "FormPasswordManager", form =>
            {
                // Controls are found by name, so renaming them in the form breaks these tests.
                TextBox txtUsuario = (TextBox)form.Controls["txtUsuario"];
                TextBox txtPassword = (TextBox)form.Controls["txtPassword"];
                Assert.Equal(expectedUser, txtUsuario.Text);
                Assert.Equal(expectedPassword, txtPassword.Text);
                txtUsuario.Text = user;
                txtPassword.Text = password;
                CheckBox noVolver = (CheckBox)form.Controls["chkNoVolverASacarEsteFormulario"];
                if (noVolverAMostrar)
                {
                    noVolver.Checked = true;
                    // The warning that follows is answered with its first button, Yes.
                    WhenShown(f => f != form && f.Visible && f.Controls.OfType<Button>().Any(), box => box.Controls.OfType<Button>().First().PerformClick());
                }
                ((Button)form.Controls["panel1"].Controls["btnOk"]).PerformClick();
            });
        }

        [Fact]
        public void PasswordIsStoredAndOfferedAgain()
        {
            // A fresh id means no password stored by an earlier run is offered.
            string id = "pruebas:" + Guid.NewGuid().ToString("N");
            // The answer is scheduled before the call because GetPasswordData blocks on the modal
            // dialog.
            AnswerDialog("", "", "ana", "s3creta");
            PasswordData pd = PasswordManager.GetPasswordData("Servidor", "servidor/base", id);
            Assert.Equal("ana", pd.User);
            Assert.Equal("s3creta", pd.Password);

            // The next request for the same connection shows the stored user and password.
            AnswerDialog("ana", "s3creta", "ana", "s3creta");
            pd = PasswordManager.GetPasswordData("Servidor", "servidor/base", id);
            Assert.Equal("s3creta", pd.Password);
        }

        [Fact]
        public void WithBypassAllowedTheDialogIsSkippedOnceTheUserSaysSo()
        {
            string id = "pruebas:" + Guid.NewGuid().ToString("N");
            PasswordManager.AllowBypassPasswordForm = true;
            try
            {
                AnswerDialog("", "", "luis", "clave1", true);
                Assert.Equal("clave1", PasswordManager.GetPasswordData("Servidor", "servidor/base", id).Password);

                // No dialog now: one that showed would be cancelled and the request would fail.
                WhenShown(f => f.Name == "FormPasswordManager", form => form.DialogResult = DialogResult.Cancel);
                PasswordData pd = PasswordManager.GetPasswordData("Servidor", "servidor/base", id);
                Assert.Equal("luis", pd.User);
                Assert.Equal("clave1", pd.Password);
            }
            finally
            {
                // The flag is static and is reset so other tests see the dialog again.
                PasswordManager.AllowBypassPasswordForm = false;
            }
        }
    }
}
