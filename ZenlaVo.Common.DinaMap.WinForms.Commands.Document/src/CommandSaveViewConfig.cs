/*
 * Saves the selected visualization to a .dmcfg file chosen in a save dialog. FunctionalLimitation
 * is read once in the constructor and kept in functioanlLimitation for later CanEnable calls.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    /// <summary>
    /// Clase CommandSaveViewConfig
    /// </summary>
    public class CommandSaveViewConfig : CommandBase
    {
        private static string MSG_SavingViewConfig = "Salvando archivo de configuración de vista";

        private readonly bool functioanlLimitation;
        static CommandSaveViewConfig()
        {
            Helpers.TranslateMessages<CommandSaveViewConfig>();
        }

        public CommandSaveViewConfig(IFramework framework, ICommandManager commandManager)
            : base(commandManager)
        {
            EnabledWithVisualization = true;

            functioanlLimitation = framework.PreferencesManager.FunctionalLimitation;    
            Visible = !functioanlLimitation;
            // Only at construction does the command also need a selected visualization to start
            // enabled.
            Enabled = Visible && Document.SelectedVisualization != null;
        }

        /// <summary>
        /// Método que se ejecuta al activarse el comando
        /// </summary>
        public override void OnActivated()
        {
            base.OnActivated();
            string fileName = Util.GetSaveFile(MSG_SavingViewConfig, "*.dmcfg");
            // An empty file name, as from a cancelled dialog, skips the save.
            if (!string.IsNullOrEmpty(fileName))
                Document.SelectedVisualization.Save(fileName);
        }

        /// <summary>
        /// Método que comprueba si el comando debe activarse
        /// </summary>
        protected override bool CanEnable()
        {
            // This checks only functioanlLimitation, not whether a visualization is selected.
            return !functioanlLimitation;
        }
    }
}
