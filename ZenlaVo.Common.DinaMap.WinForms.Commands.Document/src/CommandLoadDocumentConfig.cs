using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    /// <summary>
    ///   Comando para la carga de un documento (Fichero proyecto).
    /// </summary>
    public class CommandLoadDocumentConfig : CommandUI
    {
        /// <summary>
        ///   Constructor por defecto que inicializa las variables comunes y los eventos del comando.
        /// </summary>
        public CommandLoadDocumentConfig(IFramework framework) : base(framework)
        {
            // No necesita crearse el documento en el evento document created como en la mayoria de los comandos, ya que es este comando el
            // encargado de crear y cargar siempre el documento en el frame.
        }
        /// <summary>
        ///   Realiza las operaciones del proceso del comando cuando el comando es
        ///   activado/ejecutado por el Framework.
        /// </summary>
        public override void OnActivated()
        {
            base.OnActivated();
            // A null file name makes LoadDocument offer to save pending changes and then ask the
            // user for a project file; loading is synchronous.
            DocumentOperations.LoadDocument(null, Document, Framework, false);
        }
    }
}
