/*
 * Loads a view (visualization) configuration from a .dmcfg file into the document. The file comes
 * from ConfigFile when a caller has set it, and otherwise from an open-file dialog. Each
 * activation uses up ConfigFile.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    /// <summary>
    /// CommandLoadViewConfig
    /// </summary>
    public class CommandLoadViewConfig : CommandBase
    {
        static string MSG_ReadingViewConfig = "Leyendo archivo de configuración de vista";

        static CommandLoadViewConfig()
        {
            Helpers.TranslateMessages<CommandLoadViewConfig>();
        }

        public CommandLoadViewConfig(IFramework framework, ICommandManager commandManager)
            : base(commandManager)
        {
            Enabled = Visible = !framework.PreferencesManager.FunctionalLimitation;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            if (string.IsNullOrEmpty(ConfigFile))
            ConfigFile = Util.GetOpenFile(MSG_ReadingViewConfig, "*.dmcfg");

            // Cleared before loading, so the next activation prompts again whether this load
            // succeeds or fails.
            string configFile = ConfigFile;
            ConfigFile = null;
            if (string.IsNullOrEmpty(configFile))
                return;

            // An existing visualization is reused only when it is empty. When none is selected, or
            // the selected one has content, a new one is created and selected, so the load never
            // overwrites a populated view.
            if (Document.SelectedVisualization == null || !Document.SelectedVisualization.IsEmpty())
                Document.SelectedVisualization = Document.CreateVisualization();

            Document.SelectedVisualization.Load(configFile);
        }

        /// <summary>
        /// ConfigFile
        /// </summary>
        public string ConfigFile { get; set; }
    }
}
