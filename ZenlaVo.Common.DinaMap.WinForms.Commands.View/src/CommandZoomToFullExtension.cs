/*
 * Zooms the selected visualization to its full extension each time the command is activated.
 * EnabledWithVisualization is set in the constructor.
 */
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Visualizar la extensión total
	/// </summary>
    public class CommandZoomToFullExtension : CommandUI
    {
		public CommandZoomToFullExtension(IFramework framework)
			: base(framework)
		{
			EnabledWithVisualization = true;
		}

		public override void OnActivated()
		{
			base.OnActivated();

			Zoom.ZoomToFullExtension(Document.SelectedVisualization);
		}
	}
}
