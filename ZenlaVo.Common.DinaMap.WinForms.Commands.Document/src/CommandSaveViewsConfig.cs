/*
 * Writes the view settings of every visualization in the current document to the per-user
 * AmbientSettings.config store. Because true is passed, they also go to a .dmprjx file beside the
 * project. Nothing is written while the project has no file name.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    /// <summary>
    /// Clase CommandSaveViewsConfig
    /// </summary>
    public class CommandSaveViewsConfig : CommandBase
    {
        private static string MSG_SavingViewsConfiguration = "Salvando archivo de configuración de vistas";

        static CommandSaveViewsConfig()
        {
            Helpers.TranslateMessages<CommandSaveViewsConfig>();
        }

        public CommandSaveViewsConfig(IFramework framework, ICommandManager commandManager)
            : base(commandManager)
        {
            Enabled = Visible = !framework.PreferencesManager.FunctionalLimitation;
        }

        /// <summary>
        /// Método que se ejecuta al activarse el comando
        /// </summary>
        public override void OnActivated()
        {
            base.OnActivated();
            DocumentOperations.SaveDocumentAmbientSettings(Document, true);
        }
    }
}
