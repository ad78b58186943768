/*
 * Defines a command that creates a new vector layer through a provider resolved under the key
 * "TemporalVectorProvider". On activation it builds default polygon layer metadata and passes it
 * to the injected metadata editor, which can change it or return null. If metadata comes back, the
 * command asks the provider to create the layer and then adds that layer to the document. The
 * functional-limitation preference, read in the constructor, sets the initial Enabled and Visible
 * state and the CanEnable result. Message texts are static fields assigned once in the static
 * constructor.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.Commands
{
    public class CommandNewVectorLayer : CommandBase
    {
        public CommandNewVectorLayer(IFramework framework,
            ILayerMetadataEditor layerMetadataEditor)
            : base(framework.CommandManager)
        {
            this.layerMetadataEditor = layerMetadataEditor;
            logger = framework.Logger;
            notification = framework.Notification;
            resolver = framework.Resolver;

            // Read once at construction; later preference changes do not affect this command.
            functionalLimitation = framework.PreferencesManager.FunctionalLimitation;
            
            // When the limitation flag is set, the command starts both disabled and hidden.
            Enabled = !functionalLimitation;
            Visible = !functionalLimitation;

            EnabledWithVisualization = true;
        }

        /// <summary>
        /// Uses the flag captured at construction, so this result stays the same for the command's
        /// lifetime.
        /// </summary>
        protected override bool CanEnable()
        {
            return !functionalLimitation;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            // The provider is resolved by key on every activation rather than once in the
            // constructor.
            var provider = resolver.Resolve<IVectorProvider>("TemporalVectorProvider");

            using (notification.Begin(MSG_Opening + " " + provider.DisplayName))
            {
                // The generator suffix keeps default temporary names distinct.
                var tempLayerName = MSG_TempLayer + Int32Generator.Generate(MSG_TempLayer);
                var metadata = new LayerMetadata
                {
                    InternalName = tempLayerName,
                    LayerName = tempLayerName,
                    EntityType = GeometryType.Polygon,
                    ReadOnly = false,
                    CanOverlap = true,
                    SRID = (int)Srid.ED50_30
                };

                metadata = layerMetadataEditor.Edit(metadata);
                // A null from the editor ends the command without creating anything; the using
                // block still closes the notification.
                if (metadata == null)
                    return;

                // The editor may rename the layer, so the internal name is realigned with the
                // final name.
                metadata.InternalName = metadata.LayerName;

                // If the provider reports failure, no document layer is added and nothing is
                // logged.
                if (provider.CreateLayer(metadata))
                {
                    var newLayer = Document.CreateVectorLayer(provider, metadata.LayerName, "", "", true);

                    // The first layer in the document becomes selected automatically.
                    if (Document.VectorLayers.Count == 1)
                    {
                        Document.SelectedVectorLayer = Document.VectorLayers[0];
                    }
                    logger.Log(LoggerLevel.Info, MSG_VectorLayerCreated + " " + newLayer);
                }
            }
        }

        private readonly ILogger logger;
        private readonly INotification notification;
        private readonly IDependencyResolver resolver;
        private readonly ILayerMetadataEditor layerMetadataEditor;
        private readonly bool functionalLimitation;

        private static string MSG_Opening;
        private static string MSG_TempLayer;
        private static string MSG_VectorLayerCreated;

        static CommandNewVectorLayer()
        {
            MSG_Opening = "Abriendo";
            MSG_TempLayer = "Capa Temporal";
            MSG_VectorLayerCreated = "Creada la capa vectorial";

            // Called after the default texts are assigned, so the fields already hold values when
            // it runs.
            Helpers.TranslateMessages<CommandNewVectorLayer>();
        }
    }
}
