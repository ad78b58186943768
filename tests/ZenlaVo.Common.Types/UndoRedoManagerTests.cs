/*
 * Checks the undo/redo manager against a recording layer. Steps are opened with NewEditStep,
 * committed by Commit or by disposing the returned step, and then walked with Undo and Redo.
 * Registered layers are told of each of these calls with a step ID, and the tests read those calls
 * and the EditStepCommited actions back in order. They also pin down the rules for an open step:
 * nothing else may start until it is committed or cancelled, and a new step after an undo drops
 * the redo history.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Edit;
using Xunit;

namespace Tests.ZenlaVoCommonTypes
{
    public class UndoRedoManagerTests
    {
        /// <summary>
        /// Layer that records what the manager tells it, as a geometry store does.
        /// </summary>
        private class Layer : IEditStepCapable
        {
            /// <summary>
            /// Each manager call is kept as text so a test can compare the whole sequence at once,
            /// with the step ID appended to show which step was meant.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public void InitializeEditSteps() { Calls.Add("init"); }
            public void NewEditStep(int editStepID) { Calls.Add("new " + editStepID); }
            public void CommitEditStep(EditStepChanges changes) { Calls.Add("commit"); }
            public void CancelEditStep() { Calls.Add("cancel"); }
            public void Undo(int editStepID, EditStepChanges changes) { Calls.Add("undo " + editStepID); }
            public void Redo(int editStepID, EditStepChanges changes) { Calls.Add("redo " + editStepID); }
            public void ClearAllEditSteps() { Calls.Add("clear"); }
        }

        [Fact]
        public void UndoAndRedoWalkTheCommittedSteps()
        {
            var manager = new UndoRedoManager();
            var layer = new Layer();
            manager.Register(layer);
            var actions = new List<UndoRedoManagerAction>();
            manager.EditStepCommited += (action, changes) => actions.Add(action);

            // Disposing the step without cancelling it commits it, which is why "commit" follows
            // each "new" in the expected calls.
            using (manager.NewEditStep("mover")) { }
            using (manager.NewEditStep("borrar")) { }
            Assert.Equal("borrar", ((EditStep)manager.CurrentEditStep).Description);

            manager.Undo();
            Assert.True(manager.CanRedo());
            Assert.Equal("mover", ((EditStep)manager.CurrentEditStep).Description);
            manager.Redo();
            manager.Undo();
            manager.Undo();
            Assert.False(manager.CanUndo());
            manager.Undo();

            // Undo passes the ID of the step that becomes current, not the one undone: undoing
            // step 2 gives "undo 1", and undoing step 1 gives "undo 0", the initial step. Redo
            // passes the step redone. The last Undo, with nothing left, adds no call.
            Assert.Equal(new[] { "new 1", "commit", "new 2", "commit", "undo 1", "redo 2", "undo 1", "undo 0" }, layer.Calls);
            // The Undo made after CanUndo turned false raises no event, so two commits and four
            // walking moves give six actions.
            Assert.Equal(new[] { UndoRedoManagerAction.Commit, UndoRedoManagerAction.Commit, UndoRedoManagerAction.Undo,
                                 UndoRedoManagerAction.Redo, UndoRedoManagerAction.Undo, UndoRedoManagerAction.Undo }, actions.ToArray());
        }

        [Fact]
        public void AfterACancelAndAClearAllTheLayersGetTheStepsIds()
        {
            var manager = new UndoRedoManager();
            var layer = new Layer();
            manager.Register(layer);

            // The expected calls are built from the steps' own ID values, so the test holds
            // whatever numbering the manager uses after a cancel or a clear.
            IEditStep mover = manager.NewEditStep("mover");
            mover.Cancel();
            IEditStep borrar = manager.NewEditStep("borrar");
            borrar.Commit();
            manager.ClearAll();
            IEditStep initial = manager.CurrentEditStep;
            IEditStep cortar = manager.NewEditStep("cortar");
            cortar.Commit();
            manager.Undo();
            manager.Redo();

            // Only new, undo and redo calls are compared, with the cancel, commit and clear calls
            // filtered out. After ClearAll the current step is a fresh initial one, and undoing
            // cortar reports that step's ID.
            Assert.Equal(new[] { "new " + mover.ID, "new " + borrar.ID, "new " + cortar.ID, "undo " + initial.ID, "redo " + cortar.ID },
                layer.Calls.FindAll(c => c.StartsWith("new") || c.StartsWith("undo") || c.StartsWith("redo")));
        }

        [Fact]
        public void NewStepAfterUndoDropsRedoAndCancelRemovesTheStep()
        {
            var manager = new UndoRedoManager();
            manager.NewEditStep("a").Commit();
            manager.NewEditStep("b").Commit();
            manager.Undo();
            var step = manager.NewEditStep("c");

            // While a step is open nothing else may start.
            Assert.Throws<Exception>(() => manager.Undo());
            Assert.Throws<Exception>(() => manager.NewEditStep("d"));

            step.Cancel();
            step.Dispose();
            // Cancelling c removed it, and b's redo was already dropped when c was opened, so
            // nothing is left to redo and a is current again.
            Assert.False(manager.CanRedo());
            Assert.Equal("a", ((EditStep)manager.CurrentEditStep).Description);
            // Assert.Throws<Exception> matches only the exact Exception type, here as above.
            // Commit with no open step throws.
            Assert.Throws<Exception>(() => manager.Commit());

            manager.ClearAll();
            // After ClearAll there is no history to undo and nothing left to clear.
            Assert.False(manager.CanUndo());
            Assert.False(manager.CanClearAll());
        }
    }
}
