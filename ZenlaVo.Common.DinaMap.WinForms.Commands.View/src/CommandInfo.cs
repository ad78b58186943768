/*
 * Holds two commands. CommandInfo does nothing on activation beyond its base.
 * CommandInfoCoordinates opens a non-modal window owned by the active form and fills it with the
 * selected geometries of the selected vector layer. While that window is visible, it refreshes
 * whenever the selected layer or the selection changes.
 */
using System;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    public class CommandInfo : CommandBase
    {
        public CommandInfo(ICommandManager commandManager) 
            : base(commandManager)
        {
        }

        public override void OnActivated()
        {
            base.OnActivated();
        }       
    }

	public class CommandInfoCoordinates : CommandUI
	{
		static String MSG_Description = "Muestra las coordenadas de la geometría seleccionada";
		static CommandInfoCoordinates()
		{
			Helpers.TranslateMessages<CommandInfoCoordinates>();
		}

		readonly FormInfoCoordinates form;

		public CommandInfoCoordinates(Interfaces.IFramework framework) : base(framework)
		{
			EnabledWithVisualization = true;
			Description = MSG_Description;
			form = new FormInfoCoordinates();
			// The command is disabled while the window is shown, so it cannot be activated again
			// until the window is hidden.
			form.VisibleChanged += (c, e) => Enabled = !form.Visible;
		}

		public override void OnSelectedVectorLayerChanged()
		{			
			base.OnSelectedVectorLayerChanged();
			if (form.Visible)
			{
				SetGeometries();
			}
		}

		public override void OnSelectionChanged(DocumentModel.EventArguments.SelectionEventArgs e)
		{
			base.OnSelectionChanged(e);
			if (form.Visible)
			{
				SetGeometries();
			}
		}

		public override void OnActivated()
		{
			base.OnActivated();
			if (!form.Visible)
			{
				form.Show(System.Windows.Forms.Form.ActiveForm);
				SetGeometries();
			}
		}

		void SetGeometries()
		{
			var layer = Document.SelectedVectorLayer;
			// Needs a visualization, a selected layer and that layer's metadata; otherwise the
			// window keeps its previous geometries.
			if (Document.SelectedVisualization != null && layer != null && layer.Metadata != null)
			{
				var geometries = layer.Selection.GetEntities();
				form.SetGeometries(geometries);
			}
		}
	}
}
