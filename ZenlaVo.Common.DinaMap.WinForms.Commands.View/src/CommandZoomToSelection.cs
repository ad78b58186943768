/*
 * Centers the view on the selection of the selected vector layer through CenterSelection.Execute,
 * using the GeoTrfFactory taken from the framework. Enabled is recomputed in the constructor and
 * on every change of visualization, vector layer or selection. The command is enabled only when a
 * visualization and a vector layer are selected and that layer's selection is non-empty.
 */
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Zoom a la selección
	/// </summary>
    public class CommandZoomToSelection : CommandUI
	{
	    private readonly IGeoTrfFactory geoTrfFactory;

	    public CommandZoomToSelection(IFramework framework)
			: base(framework)
		{
		    geoTrfFactory = framework.GeoTrfFactory;
		    CalcEnabled();
		}

        private void CalcEnabled()
        {
            // The short-circuit order matters: Selection is read only after the layer is known to
            // be non-null.
            Enabled = Document.SelectedVisualization != null &&
                      Document.SelectedVectorLayer != null &&
                      Document.SelectedVectorLayer.Selection.Count > 0;
        }

        public override void OnSelectedVisualizationChanged()
        {
            base.OnSelectedVisualizationChanged();

            CalcEnabled();
        }

	    public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();

            CalcEnabled();
        }

        public override void OnSelectionChanged(SelectionEventArgs e)
        {
            base.OnSelectionChanged(e);

            CalcEnabled();
        }

        public override void OnActivated()
		{
			base.OnActivated();

			CenterSelection.Execute(Document.SelectedVisualization, geoTrfFactory);
		}
	}
}
