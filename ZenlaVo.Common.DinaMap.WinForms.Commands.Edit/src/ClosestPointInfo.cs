/*
 * Finds the point on a line or polygon shape's segments that lies nearest to a given point, within
 * a snap tolerance of SNAP_VALUE viewer pixels converted to vector units. The public
 * GetClosestPoint resets the result, then dispatches by geometry type to overloads that walk
 * polygons, their lines and each pair of consecutive vertices. Each segment yields a perpendicular
 * foot or null, and the nearest foot within the tolerance is kept in FoundPoint, Line and
 * IndexPoint. The private distance field carries the best distance across the nested overloads, so
 * every level stops as soon as an exact hit at distance 0 is recorded.
 */
using System;
using System.Collections.Generic;

using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	public class ClosestPointInfo
	{
		/// <summary>
		/// Converted to vector units by ViewerToVectorD at the start of every search, so the
		/// tolerance is measured in screen pixels.
		/// </summary>
		private const Int32 SNAP_VALUE = 4; // En píxels
		
		private readonly IViewerTransformation trf;
		/// <summary>
		/// Best distance found so far in the current search; it starts at Double.MaxValue, and 0
		/// tells the loops to stop.
		/// </summary>
		private Double distance;
		
		public DoublePoint FoundPoint { get; private set; }
		public DoubleLine Line { get; private set; }
		/// <summary>
		/// Index of the first vertex of the matched segment in Line, so the segment runs from
		/// Line[IndexPoint] to Line[IndexPoint + 1]; -1 when nothing was found.
		/// </summary>
		public Int32 IndexPoint { get; private set; }

		public ClosestPointInfo(IViewerTransformation trf)
		{
			this.trf = trf;
		}

		public Boolean GetClosestPoint(IGeometryShape shape, DoublePoint point)
		{
			// Clears the previous result so a failed search cannot return stale values.
			FoundPoint = null;
			Line = null;
			IndexPoint = -1;
			distance = Double.MaxValue;
			Double offset = trf.ViewerToVectorD(SNAP_VALUE);
			// Any other geometry type leaves FoundPoint null, so the method returns false.
			switch (shape.Type)
			{
			case GeometryType.MultiPolygon:
				GetClosestPoint((DoubleMultiPolygon)shape, point, offset);
				break;
			case GeometryType.Polygon:
				GetClosestPoint((DoublePolygon)shape, point, offset);
				break;
			case GeometryType.MultiLine:
				GetClosestPoint((DoubleMultiLine)shape, point, offset);
				break;
			case GeometryType.Line:
				GetClosestPoint((DoubleLine)shape, point, offset);
				break;
			}
			return FoundPoint != null;
		}

		private void GetClosestPoint(DoubleMultiPolygon shape, DoublePoint point, Double offset)
		{
			foreach (DoublePolygon lines in shape)
			{
				GetClosestPoint(lines, point, offset);
				// An exact hit cannot be improved, so the remaining polygons are skipped.
				if (FoundPoint != null && distance == 0)
				{
					break;
				}
			}
		}

		private void GetClosestPoint(IEnumerable<DoubleLine> lines, DoublePoint point, Double offset)
		{
			foreach (DoubleLine line in lines)
			{
				GetClosestPoint(line, point, offset);
				if (FoundPoint != null && distance == 0)
				{
					break;
				}
			}
		}

		private void GetClosestPoint(DoubleLine line, DoublePoint point, Double offset)
		{
			// A line with n points has n - 1 segments; a line with 0 or 1 points is skipped.
			for (Int32 i = 0; i < line.Count - 1; i++)
			{
				DoublePoint p0 = line[i];
				DoublePoint p1 = line[i + 1];
				DoublePoint closest = GetClosestPoint(p0, p1, point);
				if (closest != null)
				{
					Double distX = CalcDistance(closest, point);
					// An exact hit replaces any earlier candidate, even one from another line, and
					// ends the scan.
					if (distX == 0)
					{
						FoundPoint = closest;
						Line = line;
						IndexPoint = i;
						distance = 0;
						break;
					}
					// Candidates beyond the tolerance are ignored; the strict comparison keeps the
					// first of two equally distant segments.
					if (distX <= offset && distX < distance)
					{
						FoundPoint = closest;
						Line = line;
						IndexPoint = i;
						distance = distX;
					}
				}
			}
		}

		/// <summary>
		/// Returns the foot of the perpendicular from p onto segment p0–p1, or null when the foot
		/// falls outside the segment, with no fallback to the nearer endpoint.
		/// </summary>
		private static DoublePoint GetClosestPoint(DoublePoint p0, DoublePoint p1, DoublePoint p)
		{
			// Límites inferior y superior
			if (p0.X == p1.X)
			{
				// Vertical segment, handled apart because the slope would divide by zero: the foot
				// keeps p0.X and takes p.Y if p.Y is within the segment's Y range.
				Double min = Math.Min(p0.Y, p1.Y);
				Double max = Math.Max(p0.Y, p1.Y);
				if (min <= p.Y && p.Y <= max)
				{
					return new DoublePoint(p0.X, p.Y);
				}
				return null;
			}
			if (p0.Y == p1.Y)
			{
				// Horizontal segment: the foot keeps p0.Y and takes p.X if p.X is within the X
				// range.
				Double min = Math.Min(p0.X, p1.X);
				Double max = Math.Max(p0.X, p1.X);
				if (min <= p.X && p.X <= max)
				{
					return new DoublePoint(p.X, p0.Y);
				}
				return null;
			}
			// Slope and intercept of the line y = a·x + b through the segment.
			Double a = (p1.Y - p0.Y)/(p1.X - p0.X);
			Double b = p0.Y - a*p0.X;
			// Foot of the perpendicular: for the segment (0,0)–(2,2), a = 1 and b = 0, and p =
			// (2,0) gives x = (0 - 0 + 2)/2 = 1 and y = (0 + 2 + 0)/2 = 1.
			Double x = (a*p.Y - a*b + p.X)/(a*a + 1);
			Double y = (a*a*p.Y + a*p.X + b)/(a*a + 1);
			// Non-negative only when x lies between p0.X and p1.X in either order: with p0.X = 0
			// and p1.X = 2, x = 1 gives 1 and x = 3 gives -3.
			if ((p0.X - x)*(x - p1.X) >= 0)
			{
				return new DoublePoint(x, y);
			}
			return null;
		}

		/// <summary>
		/// Plain Euclidean distance, compared against the tolerance in vector units.
		/// </summary>
		private static Double CalcDistance(DoublePoint p0, DoublePoint p1)
		{
			Double distX = p1.X - p0.X;
			Double distY = p1.Y - p0.Y;
			return Math.Sqrt(distX*distX + distY*distY);
		}
	}
}
