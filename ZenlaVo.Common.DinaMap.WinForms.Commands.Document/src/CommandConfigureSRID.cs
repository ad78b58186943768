/*
 * Lets the user pick the document's spatial reference ID. The integer SRID is cast to Srid for the
 * ISelectSRID chooser and written back as an int only when Select returns true.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    public class CommandConfigureSRID : CommandBase
    {
        private readonly ISelectSRID selectSRID;

        public CommandConfigureSRID(IFramework framework, ICommandManager commandManager, ISelectSRID selectSRID)
            : base(commandManager)
        {
            this.selectSRID = selectSRID;
            // FunctionalLimitation is read once here, and it hides and disables the command
            // together.
            Enabled = Visible = !framework.PreferencesManager.FunctionalLimitation;

        }

        public override void OnActivated()
        {
            base.OnActivated();
            selectSRID.SRID = (Srid)Document.SRID;
            if (selectSRID.Select())
                Document.SRID = (int)selectSRID.SRID;
        }
    }
}
