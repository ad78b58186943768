/*
 * Opens a raster source chosen by the user and adds each layer the user picks to the document as a
 * raster layer. The selector's provider supplies only its name and display name. CanOpen checks
 * that name against providers already in the document, and the working provider is then resolved
 * by name plus the RasterProvider suffix. Configuration and opening run inside a notification
 * scope. Layers are created while the visualization's layer layout is suspended, and layout
 * resumes in a finally block even if creation throws. The functional limitation preference, read
 * once in the constructor, disables and hides the command.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.Commands
{
    public class CommandOpenRasterLayer : CommandBase
    {
        public CommandOpenRasterLayer(IFramework framework,
            ISelectRasterProvider selectRasterProvider, ISelectProviderLayers selectProviderLayers)
            : base(framework.CommandManager)
        {
            this.selectRasterProvider = selectRasterProvider;
            this.selectProviderLayers = selectProviderLayers;
            logger = framework.Logger;
            notification = framework.Notification;
            resolver = framework.Resolver;

            functionalLimitation = framework.PreferencesManager.FunctionalLimitation;

            Enabled = !functionalLimitation;
            Visible = !functionalLimitation;
            EnabledWithVisualization = true;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            var rasterProvider = selectRasterProvider.SelectProvider();
            if (rasterProvider == null)
                return;

            if (!CanOpen(rasterProvider))
            {
                // A refused provider is logged as a warning rather than raised as an error, and
                // nothing is resolved or opened.
                logger.Log(LoggerLevel.Warning, string.Format(MSG_CANT_OPEN, rasterProvider.DisplayName));
                return;
            }

            // Swaps the selected instance for the one the resolver holds under the derived name.
            // For example, a selection named LocalImageServer resolves
            // LocalImageServerRasterProvider.
            rasterProvider = resolver.Resolve<IRasterProvider>(rasterProvider.Name + "RasterProvider");

            using (notification.Begin(MSG_Opening + " " + rasterProvider.Name))
            {
                // If either step returns false, the command ends with no layers added. The using
                // block still closes the notification.
                if (!rasterProvider.ConfigureOpen())
                    return;

                if (!rasterProvider.Open())
                    return;
            }

            var layers = selectProviderLayers.SelectLayers(rasterProvider.Layers);

            // Layout stays suspended while every chosen layer is added, and resumes only after the
            // loop.
            Document.SelectedVisualization.SuspendLayerLayout();
            try
            {
                foreach (var layer in layers)
                {
                    var newLayer = Document.CreateRasterLayer(rasterProvider, layer, "", 0);
                    logger.Log(LoggerLevel.Info, MSG_RasterLayerCreated + " " + newLayer);
                }
            }
            finally
            {
                // Runs even when CreateRasterLayer throws, so the visualization is never left
                // suspended.
                Document.SelectedVisualization.ResumeLayerLayout(true);
            }
        }

        protected override bool CanEnable()
        {
            return !functionalLimitation;
        }

        private bool CanOpen(IRasterProvider provider)
        {
            var result = true;
            // Only LocalImageServer is limited to one instance per document. It is refused when
            // any raster provider with that name is already loaded. Every other name passes.
            switch (provider.Name)
            {
                case "LocalImageServer": result = !Document.RasterProviders.Exists((rasterProvider) => { return rasterProvider.Name == provider.Name; }); break;
            }

            return result;
        }

        private readonly ILogger logger;
        private readonly INotification notification;
        private readonly IDependencyResolver resolver;
        private readonly ISelectRasterProvider selectRasterProvider;
        private readonly ISelectProviderLayers selectProviderLayers;
        /// <summary>
        /// Read once at construction, so a later change to the preference does not reach CanEnable
        /// or the visibility flags.
        /// </summary>
        private readonly bool functionalLimitation;

        private static string MSG_CANT_OPEN;
        private static string MSG_Opening;
        private static string MSG_RasterLayerCreated;

        static CommandOpenRasterLayer()
        {
            MSG_CANT_OPEN = "No se permite abrir otro proveedor del tipo '{0}'.";
            MSG_Opening = "Abriendo";
            MSG_RasterLayerCreated = "Creada la capa raster";

            Helpers.TranslateMessages<CommandOpenRasterLayer>();
        }
    }
}
