using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    /// <summary>
    /// Clase CommandSaveDocumentConfig
    /// </summary>
    public class CommandSaveDocumentConfig : CommandBase
    {
        private readonly IFramework framework;

        /// <summary>
        /// Constructor de la clase CommandSaveDocumentConfig
        /// </summary>
        public CommandSaveDocumentConfig(IFramework framework, ICommandManager commandManager)
            : base(commandManager)
        {
            this.framework=framework;

            Visible = !framework.PreferencesManager.FunctionalLimitation;
            // Enabled also depends on the document being writable, unlike Visible.
            Enabled = CanBeEnabled();

        }

        /// <summary>
        /// Método que comprueba si el comando debe activarse
        /// </summary>
        /// <returns></returns>
        private bool CanBeEnabled()
        {
            return Visible && !Document.ReadOnly;
        }

        protected override bool CanEnable()
        {
            return CanBeEnabled();
        }

        /// <summary>
        /// Método que se ejecuta al activarse el comando
        /// </summary>
        public override void OnActivated()
        {
            base.OnActivated();
            // forceSave true; an unnamed project prompts for a file name, and a cancelled dialog
            // saves nothing.
            DocumentOperations.SaveDocument(Document, framework, true);
        }

        /// <summary>
        /// Método que se ejecuta cuando el documento se ha creado
        /// </summary>
        public override void OnDocumentCreated()
        {
            // ReadOnly can change with each new or loaded document, so enablement is recomputed on
            // both events.
            Enabled = CanEnable();
        }
        /// <summary>
        /// Método que se ejecuta cuando el documento se ha cargado
        /// </summary>
        public override void OnDocumentLoaded()
        {
            Enabled = CanEnable();
        }
    }
}
