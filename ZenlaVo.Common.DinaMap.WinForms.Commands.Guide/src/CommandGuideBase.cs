/*
 * Abstract base for guide commands whose availability depends only on whether a guide layer
 * exists. It starts disabled, re-evaluates Enabled on each guide layer change, and does nothing
 * when activated.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.Preferences;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public abstract class CommandGuideBase : CommandBase
    {
        #region Constructors

        protected CommandGuideBase(IFramework framework, IGuideLayerManager guideLayerManager) 
            : base(framework.CommandManager)
        {
            this.Framework = framework;
            this.GuideLayerManager = guideLayerManager;
            Enabled = false;
        }

        #endregion

        #region Protected properties

        protected IFramework Framework { get; private set; }
        protected IGuideLayerManager GuideLayerManager { get; private set; }

        #endregion
        #region Control events

        protected override bool CanEnable()
        {
            return (Document.GuideLayer != null);
        }

        /// <summary>
        /// base.OnActivated is not called, so activation has no effect for derived types unless
        /// they override this method.
        /// </summary>
        public override void OnActivated()
        {
            // No se activa nada
        }

        public override void OnGuideLayerChanged()
        {
            Enabled = CanEnable();
        }

        #endregion
        /// <summary>
        /// Read from the preferences on each access rather than stored by the command.
        /// </summary>
        protected bool IsCroquisMode => Framework.PreferencesManager.Preferences.ModeCroquis;
    }
}
