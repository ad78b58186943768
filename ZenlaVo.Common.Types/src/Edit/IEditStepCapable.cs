/*
 * Operations an object registered through IUndoRedoManager.Register exposes: starting a step by
 * ID, committing or cancelling it, undo, redo and clearing all steps.
 */
namespace ZenlaVo.Common.Types.Edit
{
    public interface IEditStepCapable
    {
        void InitializeEditSteps();

        void NewEditStep(int editStepID);

        void CommitEditStep(EditStepChanges changes);

        void CancelEditStep();

        void Undo(int editStepID, EditStepChanges changes);

        void Redo(int editStepID, EditStepChanges changes);

        void ClearAllEditSteps();
    }
}
