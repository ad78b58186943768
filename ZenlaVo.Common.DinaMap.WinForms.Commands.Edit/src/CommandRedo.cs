/*
 * Re-applies the last undone edit step through the undo/redo manager while a notification is
 * shown. The enabled state follows CanRedo. It is re-evaluated whenever an edit step is committed
 * and whenever user data reports a Redo. A Clear report disables the command outright, and other
 * edit operations leave the state unchanged.
 */
using ZenlaVo.Common.DinaMap.CommandSupport.Attributes;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    [Command(2727237146u)]
    public class CommandRedo : CommandUI
    {
        private static string MSG_RedoingChanges = "Rehaciendo comando";

        private readonly IUndoRedoManager undoRedoManager;

        private readonly INotification notification;

        static CommandRedo()
        {
            Helpers.TranslateMessages<CommandRedo>();
        }

        public CommandRedo(IFramework framework)
            : base(framework)
        {
            base.EnabledWithVisualization = true;
            undoRedoManager = framework.UndoRedoManager;
            notification = framework.Notification;
            undoRedoManager.EditStepCommited += delegate
            {
                base.Enabled = CanEnable();
            };
        }

        protected override bool CanEnable()
        {
            return undoRedoManager.CanRedo();
        }

        public override void OnUserDataChanged(object userData)
        {
            base.OnUserDataChanged(userData);
            // Only EditOperation values are acted on; any other user data goes to the base class
            // only.
            if (userData is EditOperation)
            {
                EditOperation editOperation = (EditOperation)userData;
                if (editOperation == EditOperation.Clear)
                {
                    base.Enabled = false;
                }
                else if (editOperation == EditOperation.Redo)
                {
                    base.Enabled = CanEnable();
                }
            }
        }

        public override void OnActivated()
        {
            base.OnActivated();
            using (notification.Begin(MSG_RedoingChanges))
            {
                undoRedoManager.Redo();
            }
        }
    }
}
