/*
 * Selects geometries inside a closed area drawn freehand with the CommandDigitizer base class. The
 * constructor sets up the drawing: closed, with an orange line, a translucent fill and point
 * radius 3. When digitizing ends, OnEnded takes CurrentPolygon and rebuilds it in the transform's
 * SRID. It then simplifies and despeckles it and, if anything is left, selects with an operation
 * chosen from the modifier keys. Finally it reactivates the command so another area can be drawn.
 */
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Selección con mano alzada
	/// </summary>
    public class CommandSelectFreeHand : CommandDigitizer
    {
		private readonly IGeometrySelector geometrySelector;
        private readonly GeometryEdit geometryEdit;

		static CommandSelectFreeHand()
		{
            Helpers.TranslateMessages<CommandSelectFreeHand>();
		}

        private static string MSG_Description = "Selección de entidades marcando un área: La tecla RETROCESO borra el último punto. Para terminar pulse INTRO, haga doble-click o cierre el área";

        public CommandSelectFreeHand(IFramework framework, IGeometrySelector geometrySelector, GeometryEdit geometryEdit)
			: base(framework)
		{
		    this.geometrySelector = geometrySelector;
		    this.geometryEdit = geometryEdit;
		    CommandType = CommandType.GeometricEdition;
			EnabledWithVisualization = true;

			Closed = true;
			LineColor = Color.Orange;
			// An alpha of 64 out of 255 makes the fill roughly one quarter opaque.
			FillColor = Color.FromArgb(64, LineColor);
			PointRadius = 3;

			Description = MSG_Description;
		}

		protected override void OnEnded()
		{
			base.OnEnded();

			DoublePolygon polygon = CurrentPolygon;

			if (polygon == null)
				return;

			// The digitized polygon is wrapped in a new DoublePolygon tagged with Trf.SRID before
			// it is cleaned.
			polygon = new DoublePolygon(Trf.SRID, polygon);
            geometryEdit.Simplify(polygon);
            geometryEdit.Despeckle(polygon);

            // If cleaning leaves nothing, the method returns before selecting and before
            // OnActivated.
            if (polygon.IsEmpty)
				return;

			// Shift gives Add and Ctrl alone gives Remove. Unlike CommandSelect, Ctrl+Alt falls
			// through to New here.
			SelectionOperation selectionOperation =
				Control.ModifierKeys == Keys.Shift ? SelectionOperation.Add :
				Control.ModifierKeys == Keys.Control ? SelectionOperation.Remove :
				SelectionOperation.New;
			
			geometrySelector.Select(Document.SelectedVisualization, selectionOperation, polygon, true);

			OnActivated();
		}
	}
}
