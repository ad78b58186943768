/*
 * One drawing case of a thematic map: the drawing tools to use, a description, and a sorted list
 * of column-to-pattern entries that Thematic.Test checks against a data row. The empty constructor
 * and the geometry-type constructor each create new tools and an empty pattern list. The third
 * constructor stores the objects it is given as they are.
 */
namespace Bratetia
{
	using System.Collections;
	using System.Drawing;

	/// <summary>
	/// Summary description for InnerObject.
	/// </summary>
	public class InnerObject
	{
		private string description = "";
		private DrawingTools drawingCasesTools;
		/// <summary>
		/// Keys are column names, plus the DrawingTools and DESCRIPTION keys that Thematic.Test
		/// skips; values are the pattern strings.
		/// </summary>
		private SortedList gridColumns;

		public InnerObject()
		{
			Initialize();
		}

		public InnerObject(GType type)
		{
			Initialize(type);
		}

		private void Initialize(GType type)
		{
			switch (type)
			{
				
                case GType.Point:
					drawingCasesTools = new DrawingTools(GType.Point);
					break;

				case GType.Line:
					drawingCasesTools = new DrawingTools(GType.Line);
					break;

				case GType.Polygon:
					drawingCasesTools = new DrawingTools(GType.Polygon);
					break;

				// Any geometry type other than Point, Line or Polygon falls back to point tools,
				// the same as the empty constructor.
				default:
					drawingCasesTools = new DrawingTools(GType.Point);
					break;
			}
			this.gridColumns = new SortedList();
		}

		public InnerObject(DrawingTools dt, string description, SortedList gridColumns)
		{
			this.drawingCasesTools = dt;
			this.description = description;
			this.gridColumns = gridColumns;
		}

		private void Initialize()
		{
			drawingCasesTools = new DrawingTools(GType.Point);
			gridColumns = new SortedList();
		}

		public DrawingTools DrawingCasesTools { get { return this.drawingCasesTools; } set { this.drawingCasesTools = value; } }
		public string Description { get { return this.description; } set { this.description = value; } }
		public SortedList GridColumns { get { return this.gridColumns; } set { gridColumns = value; } }
	}
}
