/*
 * Digitizing command that draws a closed dark-blue polygon and shows its area and perimeter next
 * to the cursor. Both values come from the framework's geometry library, measured on the current
 * polygon tagged with the viewer transform's SRID.
 */
using System.Drawing;

using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	public class CommandMeasureSurface : CommandDigitizer
	{
		private static string MSG_Description = "Mide superficies: La tecla RETROCESO borra el último punto. Para terminar pulse INTRO, haga doble-click o cierre el área";
		private readonly IGeometryLibrary library;

		static CommandMeasureSurface()
		{
			Helpers.TranslateMessages<CommandMeasureSurface>();
		}

		public CommandMeasureSurface(IFramework framework)
			: base(framework)
		{
			library = framework.GeometryLibrary;

			CommandType = CommandType.StackMany;
			EnabledWithVisualization = true;
			Closed = true;
			LineColor = Color.DarkBlue;
			Description = MSG_Description;
		}

		protected override string CursorTip
		{
			get
			{
				DoublePolygon polygon = CurrentPolygon;
				// Before any polygon exists, both values are shown as zero.
				if(polygon == null)
					return "Superficie: 0 m²\nPerímetro: 0 m";
				// The SRID tag lets the library compute area and perimeter in the viewer's
				// reference system.
				var viewerPolygon = new DoublePolygon(Trf.SRID, polygon);
				double surface = library.Area(viewerPolygon);
				double perimeter = library.Perimeter(viewerPolygon);
				// Both values switch from two decimals to none at 10000, in m² for the area and m
				// for the perimeter: an area of 9500.25 shows "9,500.25" and 12000.4 shows
				// "12,000".
				string summaryFormat = surface < 10000 ? "N2" : "N0";
				string perimeterFormat = perimeter < 10000 ? "N2" : "N0";
				return "Superficie: " + surface.ToString(summaryFormat) + " m²\n" +
					   "Perímetro: " + perimeter.ToString(perimeterFormat) + " m";
			}
		}
	}
}
