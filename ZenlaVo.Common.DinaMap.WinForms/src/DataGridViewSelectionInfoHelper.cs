using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ZenlaVo.Common.DinaMap.WinForms
{
    /// <summary>
    /// Snapshot of a grid's selected cells: the cells themselves and the rows they lie in.
    /// </summary>
    public class DataGridViewSelectionInfoHelper
    {
        public DataGridViewSelectionInfoHelper(DataGridViewSelectedCellCollection selectedCells)
        {
            Cells = selectedCells.Cast<DataGridViewCell>()
                .Select(cell => new CellInfo(cell.RowIndex, cell.ColumnIndex))
                .ToList();
            if (Cells.Count > 0)
                Rows = Cells.Select(cell => cell.RowIndex).Distinct().OrderBy(row => row).ToList();
        }

        /// <summary>
        /// The selected cells, in the grid's order.
        /// </summary>
        public List<CellInfo> Cells { get; private set; }

        /// <summary>
        /// Indexes of the rows holding a selected cell, ascending and without repeats; null when
        /// nothing is selected.
        /// </summary>
        public List<int> Rows { get; private set; }
    }
}
