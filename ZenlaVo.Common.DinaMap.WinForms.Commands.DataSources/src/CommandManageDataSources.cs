/*
 * Opens the data-source management form and reloads the sources tied to the document each time a
 * document is created or loaded. On activation it reads the current list from the data-source
 * manager and passes it to a form that is disposed as soon as Edit returns. The
 * functional-limitation preference is read once at construction. When it is set, the command is
 * hidden and disabled, and CanEnable keeps it disabled.
 */
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    public class CommandManageDataSources : CommandBase
    {
        private readonly IDataSourceManager dataSourceManager;
        private readonly IDependencyResolver resolver;
        private readonly IDataSourceEditor dataSourceEditor;
        /// <summary>
        /// Read once in the constructor; CanEnable and the initial Enabled and Visible values all
        /// use this copy.
        /// </summary>
        private readonly bool functionalLimitation;

        public CommandManageDataSources(IFramework framework, IDataSourceEditor dataSourceEditor)
            : base(framework.CommandManager)
        {
            dataSourceManager = framework.DataSourceManager;
            resolver = framework.Resolver;
            this.dataSourceEditor = dataSourceEditor;
            functionalLimitation = framework.PreferencesManager.FunctionalLimitation;
            // Desactivado y escondido si hay limitaciones funcionales.
            Enabled = !functionalLimitation;
            Visible = !functionalLimitation;
            EnabledWithVisualization = true;
        }

        protected override bool CanEnable()
        {
            return !functionalLimitation;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            // Consulta los orígenes de datos.
            List<DataSource> sources = dataSourceManager.GetDataSources();

            // Presenta el formulario de edición.
            using (FormManageDataSources form = new FormManageDataSources(Document, dataSourceManager, dataSourceEditor, resolver))
            {
                // The using block disposes the form when Edit returns, so each activation builds a
                // new form over the list read just above.
                form.Edit(sources);
            }
        }

        /// <summary>
        /// Created and loaded documents trigger the same reload through the manager, so either path
        /// picks up the sources that reference the document.
        /// </summary>
        public override void OnDocumentCreated()
        {
            base.OnDocumentCreated();

            // Busca los orígenes de datos que hacen referencia al nuevo documento.
            dataSourceManager.LoadDocumentDataSources();
        }

        public override void OnDocumentLoaded()
        {
            base.OnDocumentLoaded();

            // Busca los orígenes de datos que hacen referencia al documento recién cargado.
            dataSourceManager.LoadDocumentDataSources();
        }
    }
}
