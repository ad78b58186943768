/*
 * Lets the user describe a sketch layer, converts the resulting temporary schema into a sketch
 * source, and adds that source to the document as a guide layer. The metadata editor returns the
 * schema and a WKT flag. That flag picks both the export conversion in GetPath and the named
 * vector provider resolved in GetProviderCroquis. The provider is opened, the document is told
 * loading has started, and the single layer becomes a guide layer. The loaded notification follows
 * even when creation throws.
 */
using System;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.Commands
{
    public class CommandNewCroquisVectorLayer : CommandBase
    {
        public CommandNewCroquisVectorLayer(IFramework framework,
            ICroquisLayerMetadataEditor layerMetadataEditor, IExportEntities exportEntities, IGuideLayerManager guideLayerManager)
            : base(framework.CommandManager)
        {
            this.guideLayerManager = guideLayerManager;
            this.layerMetadataEditor = layerMetadataEditor;
            this.exportEntities = exportEntities;
            Description = MSG_Description;
            logger = framework.Logger;

            resolver = framework.Resolver;
        }

        protected override bool CanEnable()
        {
            // No preference or document state restricts this command.
            return true;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            bool isWkt;
            var layer = layerMetadataEditor.Edit(out isWkt);
            // A null or empty name from the editor ends the command before any conversion or
            // provider is created.
            if (string.IsNullOrEmpty(layer))
                return;

            var path = GetPath(layer, isWkt);
            if (string.IsNullOrEmpty(path))
                return;

            var provider = GetProviderCroquis(isWkt);

            // The converted path must be an absolute URI string, or the Uri constructor throws
            // before the provider is opened.
            provider.Url = new Uri(path);
            if (!provider.Open())
                return;

            Document.NotifyLoadingVectorProvider(provider);

            string layerName;
            try
            {
                var layerNames = provider.Layers;
                // A guide layer needs exactly one layer from the source. Zero or several layers
                // throw, and the finally block still sends the loaded notification.
                if (layerNames.Length != 1)
                    throw new Exception(MSG_ErrorCapaGuía);

                layerName = layerNames[0];
                // The guide layer manager is optional. When one was given, its selection is
                // cleared before the new guide layer exists.
                if (guideLayerManager != null)
                {
                    guideLayerManager.ClearSelection();
                }

                Document.CreateGuideLayer(provider, layerName);
            }
            finally
            {
                Document.NotifyLoadedVectorProvider(provider);
            }

            logger.Log(LoggerLevel.Info, MSG_VectorLayerCreated + " " + layerName);
        }

        private string GetPath(string pathSchema, bool isWkt)
        {
            // WKT sources also need the document's SRID to convert. Plain sketches use only the
            // schema path.
            return !isWkt ? exportEntities.TemporalToCroquis(pathSchema) : exportEntities.TemporalToCroquisWKT(pathSchema, Document.SRID);
        }

        private IVectorProvider GetProviderCroquis(bool isWkt)
        {
            var providerName = isWkt? "CroquisWKTVectorProvider": "CroquisVectorProvider";
            // Providers are resolved by name, so these two strings must match the names the
            // resolver knows.
            return resolver.Resolve<IVectorProvider>(providerName);
        }

        private readonly ILogger logger;
        private readonly IDependencyResolver resolver;
        private readonly ICroquisLayerMetadataEditor layerMetadataEditor;
        private readonly IExportEntities exportEntities;
        private readonly IGuideLayerManager guideLayerManager;

        private static string MSG_VectorLayerCreated;
        private static string MSG_Description;
        private static string MSG_ErrorCapaGuía;

        static CommandNewCroquisVectorLayer()
        {
            MSG_VectorLayerCreated = "Creada la capa vectorial tipo Croquis";
            MSG_Description = "Crea un nuevo croquis como capa guía";
            MSG_ErrorCapaGuía = "Error capa guía";

            // Runs once the default texts above are assigned.
            Helpers.TranslateMessages<CommandNewCroquisVectorLayer>();
        }
    }
}
