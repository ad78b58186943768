/*
 * Opens a vector source chosen by the user and adds its layers to the document as vector layers.
 * The selected provider supplies only a name. The resolver returns the instance registered as that
 * name plus VectorProvider, and ConfigureOpen runs on the calling thread. Providers implementing
 * IDdmProvider are then opened directly, while all others are handed to Helpers.BeginThread with
 * OpenProvider. OpenProvider brackets layer creation with loading and loaded notifications and a
 * layout suspend and resume. It passes any exception to ExceptionHandler instead of letting it
 * escape.
 */
using System;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;

namespace ZenlaVo.Common.DinaMap.Commands
{
    public class CommandOpenVectorLayer : CommandBase
    {
        public CommandOpenVectorLayer(IFramework framework,
            ISelectVectorProvider selectVectorProvider, ISelectProviderLayers selectProviderLayers)
            : base(framework.CommandManager)
        {
            this.selectVectorProvider = selectVectorProvider;
            this.selectProviderLayers = selectProviderLayers;
            logger = framework.Logger;
            notification = framework.Notification;
            resolver = framework.Resolver;

            functionalLimitation = framework.PreferencesManager.FunctionalLimitation;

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

            var provider = selectVectorProvider.SelectProvider();
            if (provider != null)
            {
                provider = resolver.Resolve<IVectorProvider>(provider.Name + "VectorProvider");
                BeginOpenProvider(provider);
            }
        }

        private void BeginOpenProvider(IVectorProvider provider)
        {
            // A false result ends the command before any open is attempted or any thread is
            // started.
            if (!provider.ConfigureOpen())
                return;

            if (provider is IDdmProvider)
                OpenProvider(provider);
            else
                Helpers.BeginThread<IVectorProvider>(OpenProvider, provider);
        }

        public void OpenProvider(IVectorProvider provider)
        {
            try
            {
                using (notification.Begin(MSG_Opening + " " + provider.DisplayName))
                {
                    // A failed open unloads the provider and returns before the loading
                    // notification, so no loaded notification is sent either.
                    if (!provider.Open())
                    {
                        provider.UnloadProvider();
                        return;
                    }
                }

                Document.NotifyLoadingVectorProvider(provider);

                Document.SelectedVisualization.SuspendLayerLayout();

                try
                {
                    var layers = provider.Layers;

                    var info = provider.GetProviderInfo();
                    // When the provider gives no info, or its info allows it, the user narrows the
                    // layer list. Otherwise every layer the provider reports is added.
                    if (info == null || info.HintAllowSelectLayersOnOpen)
                        layers = selectProviderLayers.SelectLayers(layers);

                    // An empty selection unloads the provider. The finally block still resumes
                    // layout and sends the loaded notification.
                    if (layers.Length == 0)
                    {
                        provider.UnloadProvider();
                        return;
                    }

                    foreach (var layer in layers)
                    {
                        var newLayer = Document.CreateVectorLayer(provider, layer, "", "", true);
                        logger.Log(LoggerLevel.Info, MSG_VectorLayerOpened + " " + newLayer);
                    }
                }
                finally
                {
                    Document.SelectedVisualization.ResumeLayerLayout(true);
                    Document.NotifyLoadedVectorProvider(provider);
                    // Counts every vector layer in the document, not only those added here. When
                    // exactly one exists, it becomes the selected layer.
                    if (Document.VectorLayers.Count == 1)
                    {
                        Document.SelectedVectorLayer = Document.VectorLayers[0];
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from opening, layer creation and the finally block alike, so
                // nothing propagates to the caller of OpenProvider.
                ExceptionHandler.HandleException(ex);
            }
        }

        #region Miembros privados

        private readonly ILogger logger;
        private readonly INotification notification;
        private readonly IDependencyResolver resolver;
        private readonly ISelectVectorProvider selectVectorProvider;
        private readonly ISelectProviderLayers selectProviderLayers;
        private readonly bool functionalLimitation;

        private static string MSG_Opening;
        private static string MSG_VectorLayerOpened;
        static CommandOpenVectorLayer()
        {
            MSG_Opening = "Abriendo";
            MSG_VectorLayerOpened = "Abierta la capa vectorial";

            Helpers.TranslateMessages<CommandOpenVectorLayer>();
        }

        #endregion
    }
}
