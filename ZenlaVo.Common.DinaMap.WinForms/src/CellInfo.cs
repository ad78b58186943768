namespace ZenlaVo.Common.DinaMap.WinForms
{
    /// <summary>
    /// Row and column of a grid cell. RowIndex is settable so a saved selection can follow rows
    /// that move.
    /// </summary>
    public class CellInfo
    {
        public CellInfo(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }
    }
}
