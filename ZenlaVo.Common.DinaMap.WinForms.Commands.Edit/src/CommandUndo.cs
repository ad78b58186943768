/*
 * Undoes the last edit step through the shared undo/redo manager, inside a notification region.
 * The command stays enabled only while the manager reports something to undo. The enabled state is
 * recomputed after each committed edit step and on Saved user data, and it is forced off while the
 * user data reports Editing.
 */
#region

using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Interfaces;

#endregion

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    /// <summary>
    /// CommandUndo. Undoes the last edit step.
    /// </summary>
    public class CommandUndo : CommandUI
    {
        #region Constants & Fields

        static string MSG_UnloadingChanges = "Deshaciendo comando";
        private readonly IUndoRedoManager undoRedoManager;
        private readonly INotification notification;

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Initializes the command with the DINA.MAP application framework.
        /// </summary>
        /// <param name="framework">Application framework.</param>
        public CommandUndo(IFramework framework)
            : base(framework)
        {
            EnabledWithVisualization = true;
            undoRedoManager = framework.UndoRedoManager;
            notification = framework.Notification;
            // Recomputing after every committed step turns the command on as soon as a step exists
            // to undo.
            undoRedoManager.EditStepCommited +=
                (_, __) => Enabled = CanEnable();
        }

        static CommandUndo()
        {
            Helpers.TranslateMessages<CommandUndo>();
        }

        #endregion

        #region Public Methods

        protected override bool CanEnable()
        {
            return undoRedoManager.CanUndo();
        }

        #endregion

        public override void OnUserDataChanged(object userData)
        {
            base.OnUserDataChanged(userData);
            // User data of any other type is ignored, and EditOperation values other than Editing
            // and Saved leave the state as it was.
            if (!(userData is EditOperation)) return;
            var operation = (EditOperation) userData;

            if (operation == EditOperation.Editing)
            {
                Enabled = false;
            }
            else if (operation == EditOperation.Saved)
            {
                Enabled = CanEnable();
            }
        }

        public override void OnActivated()
        {
            base.OnActivated();
            // Undo is called without checking CanUndo again here; the notification region is
            // disposed even if Undo throws.
            using (notification.Begin(MSG_UnloadingChanges))
                undoRedoManager.Undo();
        }
    }
}
