namespace ZenlaVo.Common.DinaMap.DocumentModel
{
    /// <summary>
    /// Chooses how a new hit combines with the current selection.
    /// </summary>
    public enum SelectionOperation
    {
        Replace,
        AddToSelection,
        Invert,
        // Takes the hits out of the selection; a miss leaves it as it is.
        Remove,
        New = Replace,
        Add = AddToSelection
    }
}
