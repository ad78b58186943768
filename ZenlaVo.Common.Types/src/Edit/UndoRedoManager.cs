using System;
using System.Collections.Generic;

namespace ZenlaVo.Common.Types.Edit
{
    /// <summary>
    /// Gestiona los comandos y posiciones del comando
    /// </summary>
    public class UndoRedoManager : IUndoRedoManager
    {
        /// <summary>
        /// Mensaje de que no se puede realizar una operación porque hay un comando de edición iniciado
        /// </summary>
        public static string MSG_CommandInitiated = "Operación no permitida porque hay un comando de edición iniciado";
        /// <summary>
        /// Mensaje de que no se puede realizar una operación porque NO hay un comando de edición iniciado
        /// </summary>
        public static string MSG_NoCommandInitiated = "Operación no permitida porque no hay ningún comando de edición iniciado";

        /// <summary>
        /// Participants are called in registration order for every step, undo, redo and clear.
        /// Registering the same one twice makes it run twice.
        /// </summary>
        private readonly List<IEditStepCapable> list;

        /// <summary>
        /// history[0] is always the empty initial step. indexHistory points at the current step, so
        /// 0 means nothing is left to undo.
        /// </summary>
        private List<EditStep> history;
        private int indexHistory;
        /// <summary>
        /// Never reset, so step IDs stay unique across Initialize and ClearAll.
        /// </summary>
        private int maxEditStepID;
        private bool inCommand;

        static UndoRedoManager()
        {
            Helpers.TranslateMessages<UndoRedoManager>();
        }

        /// <summary>
        /// El comando ha sido confirmado
        /// </summary>
        public event Action<UndoRedoManagerAction, EditStepChanges> EditStepCommited = (a, b) => { };
        /// <summary>
        /// El comando ha sido descartado
        /// </summary>
        public event EventHandler EditStepCancelled = (a, b) => { };

        /// <summary>
        /// Constructor de la clase <see cref="UndoRedoManager"/>
        /// </summary>
        public UndoRedoManager()
        {
            list = new List<IEditStepCapable>();
            // The participant list must exist before Initialize, because InitialEditStep walks it.
            Initialize();
        }

        #region Initialize()/Register/NewEditStep()/Commit()/Cancel()
        /// <summary>
        /// Inicializa el UndoRedoManager
        /// </summary>
        public void Initialize()
        {
            history = new List<EditStep>();
            InitialEditStep();
        }

        /// <summary>
        /// Registra un objeto que implementa <see cref="IEditStepCapable"/>
        /// </summary>
        /// <param name="editStepCapable">Objeto anterior</param>
        public void Register(IEditStepCapable editStepCapable)
        {
            list.Add(editStepCapable);
        }

        /// <summary>
        /// Crea un nuevo comando
        /// </summary>
        /// <param name="description">Descripción del comando</param>
        /// <returns>Comando</returns>
        public IEditStep NewEditStep(string description)
        {
            CheckNoInCommand();
            // Starting a step after an undo drops the redo tail. Example: with 5 steps and
            // indexHistory 2, steps 3 and 4 are removed.
            if (indexHistory < history.Count - 1)
            {
                history.RemoveRange(indexHistory + 1, history.Count - 1 - indexHistory);
            }
            var step = new EditStep(this, maxEditStepID++, description);
            history.Add(step);
            indexHistory++;
            // The step stays open until Commit or Cancel. Meanwhile Undo, Redo, ClearAll and
            // another NewEditStep throw.
            inCommand = true;
            foreach (var editStepCapable in list)
            {
                // Participants receive the new step's ID.
                editStepCapable.NewEditStep(step.ID);
            }
            return step;
        }

        /// <summary>
        /// Obtiene el comando actual
        /// </summary>
        public IEditStep CurrentEditStep
        {
            get { return (history[indexHistory]); }
        }

        /// <summary>
        /// Confirma el comando actual
        /// </summary>
        public void Commit()
        {
            CheckInCommand();
            // Commit keeps the step in history; indexHistory already points at it.
            inCommand = false;
            var cmds = new EditStepChanges();
            foreach (var c in list)
            {
                c.CommitEditStep(cmds);
            }
            EditStepCommited(UndoRedoManagerAction.Commit, cmds);
        }

        /// <summary>
        /// Descarta el comando actual
        /// </summary>
        public void Cancel()
        {
            CheckInCommand();
            // The cancelled step is removed and the index moves back to the step before it.
            history.RemoveAt(indexHistory);
            indexHistory--;
            inCommand = false;
            foreach (var capable in list)
            {
                capable.CancelEditStep();
            }
            EditStepCancelled(this, EventArgs.Empty);
        }
        #endregion 

        #region CanUndo/CanRedo/Undo/Redo

        /// <summary>
        /// Comprueba si se puede realizar un UnDo
        /// </summary>
        public bool CanUndo()
        {
            return indexHistory > 0;
        }

        /// <summary>
        /// Comprueba si se puede rehacer un UnDo
        /// </summary>
        public bool CanRedo()
        {
            return indexHistory < history.Count - 1;
        }

        /// <summary>
        /// Deshace el último comando
        /// </summary>
        public void Undo()
        {
            CheckNoInCommand();
            if (!CanUndo())
            {
                return;
            }
            // The index moves first, so participants get the ID of the step that becomes
            // current.
            indexHistory--;
            var cmds = new EditStepChanges();
            foreach (var capable in list)
            {
                capable.Undo(history[indexHistory].ID, cmds);
            }
            EditStepCommited(UndoRedoManagerAction.Undo, cmds);
        }

        /// <summary>
        /// Rehace el último comando deshecho
        /// </summary>
        public void Redo()
        {
            CheckNoInCommand();
            if (!CanRedo())
            {
                return;
            }
            // As in Undo, participants get the ID of the step at the index after the move.
            indexHistory++;
            var cmd = new EditStepChanges();
            foreach (var capable in list)
            {
                capable.Redo(history[indexHistory].ID, cmd);
            }
            EditStepCommited(UndoRedoManagerAction.Redo, cmd);
        }


        /// <summary>
        /// Comprueba si hay UnDo(s)
        /// </summary>
        public bool CanClearAll()
        {
            // True once anything beyond the initial step exists.
            return history.Count > 1;
        }

        /// <summary>
        /// Limpia todos los UnDo(s)
        /// </summary>
        public void ClearAll()
        {
            CheckNoInCommand();
            // Participants clear their steps before the history is rebuilt.
            foreach (var capable in list)
            {
                capable.ClearAllEditSteps();
            }
            history.Clear();
            InitialEditStep();
        }
        #endregion

        #region CheckNoInCommand()/CheckInCommand()/InitialEditStep()

        /// <summary>
        /// Lanza una excepción si hay un comando de edición en curso
        /// </summary>
        private void CheckNoInCommand()
        {
            if (inCommand)
            {
                throw new Exception(MSG_CommandInitiated);
            }
        }

        /// <summary>
        /// Lanza una excepción si no hay ningún comando de edición en curso
        /// </summary>
        private void CheckInCommand()
        {
            if (!inCommand)
            {
                throw new Exception(MSG_NoCommandInitiated);
            }
        }

        /// <summary>
        /// Crea un comando vacío y agranda la lista de comandos con un nuevo elemento
        /// </summary>
        private void InitialEditStep()
        {
            var step = new EditStep(this, maxEditStepID++, string.Empty);
            history.Add(step);
            indexHistory = 0;
            foreach (var editStepCapable in list)
            {
                editStepCapable.InitializeEditSteps();
            }
            // This event carries null changes, so handlers must accept null. It also fires from
            // the constructor, when only the empty default handler is attached.
            EditStepCommited(UndoRedoManagerAction.ClearAll, null);
        }
        #endregion 
    }
}
