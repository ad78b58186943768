/*
 * Saves every layer of the document when activated and stays enabled only while some layer is
 * modified. The enabled state is recomputed after each committed edit step and when the user data
 * reports Saved. It is forced off while the user data reports Editing. Saving runs inside a
 * notification region and is followed by initializing the undo/redo manager.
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
    /// CommandSave. A command that allows the user for can save the changes to layers.
    /// </summary>
    public class CommandSave : CommandUI
    {
        #region Constants & Fields

        static string MSG_SavingChanges = "Salvando cambios";
        private readonly IUndoRedoManager undoRedoManager;
        private readonly INotification notification;

        #endregion

        #region Constructors & Destructors

        /// <summary>
        ///   Initializes the command with the DINA.MAP application framework.
        /// </summary>
        /// <param name="framework"> Application framework. </param>
        public CommandSave(IFramework framework)
            : base(framework)
        {
            EnabledWithVisualization = true;
            undoRedoManager = framework.UndoRedoManager;
            notification = framework.Notification;
            // A committed edit step can modify a layer, so the enabled state is recomputed after
            // every commit the manager reports.
            undoRedoManager.EditStepCommited +=
                (a, b) => Enabled = CanEnable();
        }

        static CommandSave()
        {
            Helpers.TranslateMessages<CommandSave>();
        }

        #endregion

        #region Public Methods

        protected override bool CanEnable()
        {
            return Document.AnyLayerIsModified();
        }

        #endregion

        public override void OnUserDataChanged(object userData)
        {
            base.OnUserDataChanged(userData);
            // User data of any other type is ignored, and EditOperation values other than Editing
            // and Saved leave the state unchanged.
            if (!(userData is EditOperation)) return;

            switch (((EditOperation) userData))
            {
                case EditOperation.Editing:
                    Enabled = false;
                    break;
                case EditOperation.Saved:
                    Enabled = CanEnable();
                    break;
            }
        }

        public override void OnActivated()
        {
            base.OnActivated();
            using (notification.Begin(MSG_SavingChanges))
            {
                Document.SaveAllLayers();
                // Initialize runs only after SaveAllLayers returns; if saving throws, the region
                // is still disposed but the manager is not initialized.
                undoRedoManager.Initialize();
            }
        }
    }
}
