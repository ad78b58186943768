/*
 * Redraws every viewer, then refreshes the layer configurator tree and the thematic legend for the
 * selected visualization. Both services are resolved when the command is activated. Holding
 * Control while activating first clears the cache of each vector layer.
 */
using System.Windows.Forms;

using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Interfaces.Viewers;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	public class CommandRefresh : CommandBase
	{
		private static string MSG_Description = "Redibuja las vistas utilizando las geometrías actuales.\nCombinado con la tecla Control realiza una petición de datos por cada capa.";
		private readonly IViewerCollection viewerCollection;
		private readonly IDependencyResolver resolver;

		static CommandRefresh()
		{
			Helpers.TranslateMessages<CommandRefresh>();
		}

		public CommandRefresh(ICommandManager commandManager, IViewerCollection viewerCollection, IDependencyResolver resolver)
			: base(commandManager)
		{
			this.viewerCollection = viewerCollection;
			this.resolver = resolver;
			EnabledWithVisualization = true;
			Description = MSG_Description;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			// A bitwise test, so Control combined with other modifiers also clears the caches.
			if((Control.ModifierKeys & Keys.Control) == Keys.Control)
			{
				foreach(var layer in Document.VectorLayers)
				{
					layer.ClearCache();
				}
			}
			viewerCollection.Refresh(true);
			// Resolved on each activation rather than stored in the constructor.
			resolver.Resolve<ILayerConfigurator>().RefreshTree();
			resolver.Resolve<IVisualThematic>().RefreshLegend(Document.SelectedVisualization);
		}
	}
}
