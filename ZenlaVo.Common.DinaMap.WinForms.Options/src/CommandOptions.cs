using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Options {
    /// <summary>
    /// Clase de tipo <see cref="Command"/> que permite editar las opciones de la aplicaci&oacute;n.
    /// </summary>   
    public class CommandOptions : CommandUI {
        private static string MSG_DESCRIPTION;

        /// <summary>
        /// Clase de tipo <see cref="CommandOptions"/> que permite editar las opciones de la aplicaci&oacute;n.
        /// </summary>
        /// <param name="framework">Marco de trabajo.</param>
        public CommandOptions(IFramework framework)
            : base(framework) {
                Description = MSG_DESCRIPTION;
                // The command is both hidden and disabled in the restricted mode, so it cannot be
                // reached from menus or invoked while hidden.
                Enabled = Visible = !framework.PreferencesManager.FunctionalLimitation;
        }

        /// <summary>
        /// Realiza las operaciones necesarias al activar el comando.
        /// </summary>
        public override void OnActivated() {
            base.OnActivated();
            ShowForm(Framework);
        }

        static CommandOptions() {
            MSG_DESCRIPTION = "Edición de las opciones de la aplicación.";
            // Runs after the Spanish default is assigned, so a translation replaces it; instances
            // copy the message in their constructor, so this must finish first.
            Helpers.TranslateMessages<CommandOptions>();
        }

        private static void ShowForm(IFramework framework) {
            // Preferences are applied only when the dialog closes with OK; the form is disposed
            // either way.
            using (var form = new FormOptions(framework))
                if (form.ShowDialog() == DialogResult.OK)
                    framework.PreferencesManager.SetPreferences(form.Preferences);
        }
    }
}
