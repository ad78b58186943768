namespace ZenlaVo.Common.Types.Edit
{
    /// <summary>
    /// EditStep
    /// </summary>
    public class EditStep : IEditStep
    {
        /// <summary>
        /// Set by either Commit or Cancel, so the manager receives at most one of the two calls per
        /// step.
        /// </summary>
        private readonly IUndoRedoManager manager;
        private bool commited;

        /// <summary>
        /// Devuelve el ID del comando
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// Descripción del comando
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Devuelve el ID y la descripción del comando
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ID + " " + Description;
        }

        /// <summary>
        /// Constructor de la clase <see cref="EditStep"/>
        /// </summary>
        /// <param name="manager">Gestor del undoredo</param>
        /// <param name="id">ID del comando</param>
        /// <param name="description">Descripción</param>
        public EditStep(IUndoRedoManager manager, int id, string description)
        {
            this.manager = manager;
            ID = id;
            Description = description;
        }

        #region IEditStep Members

        /// <summary>
        /// Confirma la operación del comando si no se ha confirmado o descartado
        /// </summary>
        public void Dispose()
        {
            // Disposing commits unless Cancel ran first, so a using block commits on exit,
            // including when an exception leaves it.
            Commit();
        }

        /// <summary>
        /// Confirma el comando si aún no se ha confirmado o descartado
        /// </summary>
        public void Commit()
        {
            if (commited)
            {
                return;
            }
            manager.Commit();
            commited = true;
        }

        /// <summary>
        /// Descarta el comando si aún no se ha confirmado o descartado
        /// </summary>
        public void Cancel()
        {
            if (commited)
            {
                return;
            }
            manager.Cancel();
            commited = true;
        }

        #endregion
    }
}
