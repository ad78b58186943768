/*
 * Digitizing command that draws an open red polyline and shows its running length in metres next
 * to the cursor. The length comes from the framework's geometry library, measured on the current
 * line tagged with the viewer transform's SRID.
 */
using System.Drawing;

using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	public class CommandMeasureLength : CommandDigitizer
	{
		private static string MSG_Description = "Mide longitudes: La tecla RETROCESO borra el último punto. Para terminar pulse INTRO o haga doble-click";
		private readonly IGeometryLibrary library;

		static CommandMeasureLength()
		{
			Helpers.TranslateMessages<CommandMeasureLength>();
		}

		public CommandMeasureLength(IFramework framework)
			: base(framework)
		{
			library = framework.GeometryLibrary;
			CommandType = CommandType.StackOne;
			EnabledWithVisualization = true;
			Closed = false;
			LineColor = Color.Red;
			Description = MSG_Description;
		}

		protected override string CursorTip
		{
			get
			{
				DoubleLine line = CurrentLine;
				// With no line, or with a single point, there is nothing to measure yet.
				if(line == null || line.Count < 2)
					return "0 m";
				// Tags the digitized points with the viewer's SRID so the library measures them in
				// that reference system.
				var viewerLine = new DoubleLine(Trf.SRID, line);
				double perimeter = library.Perimeter(viewerLine);
				// Below 100 m two decimals are shown, otherwise none: 57.3 gives "57.30 m" and
				// 1234.6 gives "1,235 m", with the current culture's separators.
				string format = perimeter < 100 ? "N2" : "N0";
				return perimeter.ToString(format) + " m";
			}
		}
	}
}
