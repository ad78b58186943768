/*
 * Reports the map position under the mouse: each mouse move over the viewer is converted to vector
 * coordinates and announced through the document for the selected visualization.
 */
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    public class CommandDisplayPosition : CommandUI
    {
        public CommandDisplayPosition(IFramework framework) 
            : base(framework)
        {
            CommandType = CommandType.Unspecified;
            EnabledWithVisualization = true;
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            var point = Trf.ViewerToVector(e.X, e.Y);
            Document.NotifyVisualizationPositionChanged(Document.SelectedVisualization, point);
        }
    }
}
