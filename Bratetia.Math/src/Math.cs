/*
 * Computes planar Euclidean distances: point to point, and point to segment by projecting onto the
 * segment and clamping to its ends.
 */
using System;

namespace Bratetia.Math
{
	public class Math
	{
		public static double Distance(double x1, double y1, double x2, double y2)
		{
			double deltax = x2 - x1;
			double deltay = y2 - y1;

			return System.Math.Sqrt(deltax*deltax+deltay*deltay);
		}

		public static double Distance(
			double px, double py,
			double sx1, double sy1, double sx2, double sy2)
		{
			double dx = sx2 - sx1;
			double dy = sy2 - sy1;
			double ux = px - sx1;
			double uy = py - sy1;

			double dot = ux*dx + uy*dy;
			
			if (dot <= 0)
			{
				return Distance(px, py, sx1, sy1);
			}

			double denom = dx*dx + dy*dy;

			if (denom <= dot)
			{
				return Distance(px, py, sx2, sy2);
			}

			// t is the projection fraction along the segment; e.g. point (1,1) and segment
			// (0,0)-(2,0) give dot 2, denom 4, t 0.5, distance 1.
			double t = dot / denom;

			double closestx = sx1 + t*dx;
			double closesty = sy1 + t*dy;

			return Distance(px, py, closestx, closesty);
		}
	}

}
