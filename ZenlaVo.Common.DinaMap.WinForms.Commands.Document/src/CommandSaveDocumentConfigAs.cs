/*
 * Asks for a .dmprj file name and saves the project document there, always passing true as the
 * second SaveDocument argument. An empty dialog result, as from a cancel, saves nothing.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    /// <summary>
    /// Clase CommandSaveDocumentConfigAs
    /// </summary>
    public class CommandSaveDocumentConfigAs : CommandBase
    {
        private static string MSG_SavingProjectConfiguration = "Salvando archivo de configuración de proyecto";

        static CommandSaveDocumentConfigAs()
        {
            Helpers.TranslateMessages<CommandSaveDocumentConfigAs>();
        }

        /// <summary>
        /// Constructor de la clase CommandSaveDocumentConfigAs
        /// </summary>
        public CommandSaveDocumentConfigAs(IFramework framework, ICommandManager commandManager)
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
            string fileName = Util.GetSaveFile(MSG_SavingProjectConfiguration, "*.dmprj");
            // The document is saved directly, so unlike DocumentOperations.SaveDocument there is
            // no IsForVisor check and the written file is not signed.
            if (!string.IsNullOrEmpty(fileName))
                Document.SaveDocument(fileName, true);
        }
    }
}
