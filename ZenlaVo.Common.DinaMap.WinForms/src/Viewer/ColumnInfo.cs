using System.Data;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Viewer
{
    /// <summary>
    /// What a column of the data viewer grid shows, kept in the grid column's Tag.
    /// </summary>
    public class ColumnInfo
    {
        public ColumnInfo()
        {
            AttributeIndex = -1;
        }

        public ColumnType ColumnType { get; set; }

        /// <summary>
        /// The query column a Bounded column shows.
        /// </summary>
        public DataSourceColumn SourceColumn { get; set; }

        /// <summary>
        /// Index of the bound column in the viewer's DataTable.
        /// </summary>
        public int BoundColumnIndex { get; set; }

        /// <summary>
        /// The bound column of the viewer's DataTable.
        /// </summary>
        public DataColumn Column { get; set; }

        /// <summary>
        /// Index of the layer attribute the column edits; -1 when it has none.
        /// </summary>
        public int AttributeIndex { get; set; }

        /// <summary>
        /// Provider holding the code table of the column, when it has one.
        /// </summary>
        public IVectorProvider CodeListProvider { get; set; }

        public CodeListInfo CodeList { get; set; }
    }
}
