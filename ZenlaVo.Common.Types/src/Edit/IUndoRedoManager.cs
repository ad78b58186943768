/*
 * Coordinates undo and redo: participants register, NewEditStep opens a described step, Commit or
 * Cancel closes it, and two events report commits and cancellations. CanUndo, CanRedo and
 * CanClearAll pair with their actions.
 */
using System;

namespace ZenlaVo.Common.Types.Edit
{
    public enum UndoRedoManagerAction
    {
        Commit,
        Undo,
        Redo,
        ClearAll,
        // ClearAll restores the stored data (edits discarded or the history started again).
        Restore = ClearAll,
        /// <summary>
        /// Edit equals Commit, so handlers comparing values cannot tell the two names apart.
        /// </summary>
        Edit = Commit
    }

    public interface IUndoRedoManager
    {
        event Action<UndoRedoManagerAction, EditStepChanges> EditStepCommited;

        event EventHandler EditStepCancelled;

        void Initialize();

        void Register(IEditStepCapable editStepCapable);

        IEditStep NewEditStep(string description);

        IEditStep CurrentEditStep { get; }

        void Commit();

        void Cancel();

        bool CanUndo();

        void Undo();

        bool CanRedo();

        void Redo();

        bool CanClearAll();

        void ClearAll();
    }
}
