namespace ZenlaVo.Common.DinaMap.WinForms
{
    /// <summary>
    /// Enumerado que indica la operación a ejecutar con la capa en edición.
    /// </summary>
    public enum EditOperation
    {
        /// <summary>
        /// Clipboard.
        /// </summary>
        Clipboard,

        /// <summary>
        /// Iniciar edición.
        /// </summary>
        BeginEditing,

        /// <summary>
        /// Aceptar los cambios efectuados.
        /// </summary>
        AcceptChanges,

        /// <summary>
        /// Deshacer los cambios efectuados.
        /// </summary>
        UndoChanges,

        /// <summary>
        /// Cancelar edición.
        /// </summary>
        CancelChanges,

        /// <summary>
        /// Terminar edición.
        /// </summary>
        EndEditing,

        // The names some commands give these same operations.
        NTMDigitize = BeginEditing,
        Editing = BeginEditing,
        Clear = BeginEditing,
        None = EndEditing,
        Saved = EndEditing,
        Redo = EndEditing,
        StartEdition = AcceptChanges,
        CancelEdition = CancelChanges,
        Nothing = Clipboard,
        Start = BeginEditing, ContinueEdition = BeginEditing,
        Cancel = EndEditing, Interrupt = EndEditing,
        NTMAccept = AcceptChanges, Accept = AcceptChanges, Finished = AcceptChanges,
        NTMCancel = CancelChanges, Stop = CancelChanges, Unselect = CancelChanges,
        Undo = UndoChanges,
    }
}
