/*
 * Shows a modeless window with area and perimeter information for the selected entities of the
 * active vector layer, and keeps that window in step with the selection while it is open. The
 * VisibleChanged handler disables the command while the window is visible, so activation only has
 * to show and fill it. Layer and selection changes refresh the window only while it is shown.
 */
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport.Attributes;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    [Command(1847662243u)]
    public class CommandInfoSurfacePerim : CommandUI
    {
        private static string MSG_Description = "Muestra información sobre la superficie y el perímetro de las geometrías seleccionadas";

        private readonly FormInfoSurfacePerim form;

        static CommandInfoSurfacePerim()
        {
            Helpers.TranslateMessages<CommandInfoSurfacePerim>();
        }

        public CommandInfoSurfacePerim(IFramework framework)
            : base(framework)
        {
            base.EnabledWithVisualization = true;
            base.Description = MSG_Description;
            // A single window is created per command instance and reused across activations.
            form = new FormInfoSurfacePerim(framework);
            form.VisibleChanged += delegate
            {
                base.Enabled = !form.Visible;
            };
        }

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            if (form.Visible)
            {
                SetGeometries();
            }
        }

        public override void OnSelectionChanged(SelectionEventArgs e)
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
                // The window is owned by the active form and filled right after showing, because
                // selection changes made while it was hidden were not pushed to it.
                form.Show(Form.ActiveForm);
                SetGeometries();
            }
        }

        private void SetGeometries()
        {
            VectorLayer selectedVectorLayer = base.Document.SelectedVectorLayer;
            // With no visualization, layer or layer metadata, the window keeps whatever it showed
            // last.
            if (base.Document.SelectedVisualization != null && selectedVectorLayer != null && selectedVectorLayer.Metadata != null)
            {
                form.SetGeometries(selectedVectorLayer.Selection.GetEntities());
            }
        }
    }
}
