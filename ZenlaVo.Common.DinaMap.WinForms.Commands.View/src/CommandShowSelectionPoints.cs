using System.Drawing;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types.Interfaces.Viewers;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
    /// Comando que se usa para mostrar los puntos de control de la geometría que esta seleccionada en GeoView
	/// </summary>
    public class CommandShowSelectionPoints: CommandUI
	{
	    private readonly IViewerCollection viewerCollection;

	    public CommandShowSelectionPoints(IFramework framework, IViewerCollection viewerCollection)
			: base(framework)
		{
		    this.viewerCollection = viewerCollection;
			EnabledWithVisualization = true;
		}

		/// <summary>
        /// Este método se ejecuta cada vez que activamos el comando
        /// </summary>
	    public override void OnActivated()
		{
			base.OnActivated();

			// Toggle command: each activation flips the state and the marks follow it.
			Checked = !Checked;

			GeometryDrawing.SelectionMarksVisible = Checked;
			GeometryDrawing.SelectionMarksNumberingVisible = Checked;
            // Colours are reset on every toggle, including when switching off, so any other colour
            // set elsewhere is overwritten.
            GeometryDrawing.SelectionMarksLineColor = Color.Blue;
            GeometryDrawing.SelectionMarksFillColor = Color.Chocolate;

            // The viewers are redrawn so the change shows without waiting for another repaint.
            viewerCollection.Refresh(false);
		}
	}            
}
