using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    /// <summary>
    /// Docked data viewer of the guide layer: the data viewer of the data-source commands, with
    /// its grid exposed and stepping through the records line by line.
    /// </summary>
    public class FormDockedGuideLayerViewer : FormDockedDataViewer
    {
        private GuideDataViewer guideDataViewer;

        public FormDockedGuideLayerViewer(Document document, IFramework framework)
            : base(document, framework)
        {
        }

        /// <summary>
        /// Runs from the base InitializeComponent, before this constructor's body.
        /// </summary>
        protected override ControlDataViewer GetControlDataViewer()
        {
            return guideDataViewer = new GuideDataViewer();
        }

        public ControlDataViewer ControlDataViewer => guideDataViewer;

        public int LineCount => guideDataViewer.Count;

        /// <summary>Row of the current cell, -1 when there is none.</summary>
        public int CurrentLine => guideDataViewer.CurrentLine;

        public int SelectionCount => guideDataViewer.SelectionCount;

        public void SelectPrevLine()
        {
            guideDataViewer.Prev();
        }

        public void SelectNextLine()
        {
            guideDataViewer.Next();
        }

        /// <summary>
        /// Selects the entities' lines, the first of them becoming the current line from which the
        /// previous and next lines are stepped to, as after a click on it.
        /// </summary>
        public void SelectLines(IEnumerable<IGeometryEntity> entities)
        {
            SelectEntities(entities);
            guideDataViewer.SetCurrentLine();
        }

        private class GuideDataViewer : ControlDataViewer
        {
            public int CurrentLine => dataGridView.CurrentCell?.RowIndex ?? -1;

            public void SetCurrentLine()
            {
                int row = dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => c.RowIndex).DefaultIfEmpty(-1).Min();
                if (row >= 0)
                    dataGridView.CurrentCell = dataGridView.Rows[row].Cells[0];
            }
        }
    }
}
