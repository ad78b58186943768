using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    /// <summary>
    /// Clase CommandNewDocument
    /// </summary>
    public class CommandNewDocument : CommandUI
    {
        /// <summary>
        /// Constructor de la clase CommandNewDocument
        /// </summary>
        public CommandNewDocument(IFramework framework) : base(framework)
        {
            Enabled = Visible = !framework.PreferencesManager.FunctionalLimitation;
        }

        /// <summary>
        /// Método que se ejecuta al activarse el comando
        /// </summary>
        public override void OnActivated()
        {
            base.OnActivated();
            // Llamamos al framework para que cierre el documento actual, si se confirma
            if (DocumentOperations.SaveGeometriesIfModified(Document, Framework) &&
                                DocumentOperations.SaveDataSourcesIfModified(Framework) &&
                DocumentOperations.SaveDocumentIfModified(Document, Framework))
                Document.ClearDocument();
        }
    }
}
