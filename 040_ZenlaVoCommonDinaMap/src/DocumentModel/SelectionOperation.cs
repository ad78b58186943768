namespace ZenlaVo.Common.DinaMap.DocumentModel
{
    /// <summary>
    /// Chooses how a new hit combines with the current selection.
    /// </summary>
    public enum SelectionOperation
    {
        Replace,
        AddToSelection,
        Invert
    }
}
