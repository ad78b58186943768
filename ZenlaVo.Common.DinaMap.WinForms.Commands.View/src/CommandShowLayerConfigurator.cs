/*
 * Shows the layer configurator on activation. A VisibleChanged handler, attached in the
 * constructor, keeps the command disabled while the configurator is visible and enables it again
 * when it is hidden.
 */
using System;
using ZenlaVo.Common.DinaMap.CommandSupport;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Comando que permite visualizar la administración de capas y estilos
	/// </summary>
    public class CommandShowLayerConfigurator : CommandBase
    {
		private readonly ILayerConfigurator layerConfigurator;

		public CommandShowLayerConfigurator(ICommandManager commandManager, ILayerConfigurator layerConfigurator)
			: base(commandManager)
		{
			this.layerConfigurator = layerConfigurator;

			layerConfigurator.VisibleChanged += form_VisibleChanged;
		}

		private void form_VisibleChanged(object sender, EventArgs e)
		{
			// Enabled is recomputed only when visibility changes, and never in the constructor.
			Enabled = !layerConfigurator.Visible;
		}

		public override void OnActivated()
		{
			base.OnActivated();

			layerConfigurator.Show();
		}
	}
}
