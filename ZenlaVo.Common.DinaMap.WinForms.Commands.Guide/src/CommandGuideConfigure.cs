/*
 * Opens the configuration of the guide layer manager's query through the data source manager. The
 * command is enabled whenever a guide layer exists, is re-checked on each guide layer change, and
 * starts disabled until the first such change.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuideConfigure : CommandBase
    {
        private readonly IDataSourceManager dataSourceManager;
        private readonly IGuideLayerManager guideLayerManager;

        private static string MSG_Description = "Configura las propiedades de los atributos";

        #region Constructors

        static CommandGuideConfigure()
        {
            ZenlaVo.Common.Types.Helpers.TranslateMessages<CommandGuideConfigure>();
        }

        public CommandGuideConfigure(IFramework framework, IGuideLayerManager guideLayerManager)
            : base(framework.CommandManager)
        {
            this.guideLayerManager = guideLayerManager;

            Description = MSG_Description;
            Enabled = false;
            dataSourceManager = framework.DataSourceManager;
        }

        #endregion

        #region Control events

        protected override bool CanEnable()
        {
            return (Document.GuideLayer != null);
        }

        public override void OnGuideLayerChanged()
        {
            Enabled = CanEnable();
        }

        #endregion

        public override void OnActivated()
        {
            base.OnActivated();

            // Activation does nothing beyond the base call when the guide layer manager has no
            // query, even though the command is enabled by the guide layer alone.
            if (guideLayerManager.Query != null)
                dataSourceManager.ConfigureQuery(guideLayerManager.Query, true);
        }
    }
}
