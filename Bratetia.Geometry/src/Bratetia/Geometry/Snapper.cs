namespace Bratetia.Geometry
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Snapper
	/// </summary>
	/// <remarks>
	/// Representa a un snapper.
	/// </remarks>
	public class Snapper
	{
		#region Fields
		/// <summary>
		/// Default snapping tolerance, in coordinate units, used by the parameterless constructor.
		/// </summary>
		private double _tol = 1.5;
		/// <summary>
		/// The default box spans the whole double range, so no node is excluded from snapping until
		/// a narrower box is set.
		/// </summary>
		private XBox _limitBox = new XBox(double.MinValue, double.MinValue, double.MaxValue, double.MaxValue);
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new instance of Snapper.
		/// </summary>
		public Snapper()
		{
		}

		/// <summary>
		/// Creates a new instance of Snapper.
		/// </summary>
		/// <param name="tol">Tolerancia.</param>
		public Snapper(double tol)
		{
			_tol = tol;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets Tolerance.
		/// </summary>
		public double Tolerance
		{
			get
			{
				return _tol;
			}
			set
			{
				_tol = value;
			}
		}

		/// <summary>
		/// Gets or sets LimitBox.
		/// </summary>
		public XBox LimitBox
		{
			get
			{
				return _limitBox;
			}
			set
			{
				_limitBox = value;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Extracts all the nodes from a geometry.
		/// <param name="ig">Geometry from where to extract nodes.</param>
		/// </summary>
		public static XPointCollection ExtractPoints(IGeometry ig)
		{
			// Only XPoint, GLine and GArea contribute points; any other geometry gives an empty
			// collection.
			XPointCollection xpc = new XPointCollection();
			if (ig is XPoint)
			{
				xpc.Add(ig as XPoint);
			}
			else if (ig is GLine)
			{
				foreach (XPoint xp in (GLine)ig)
				{
					xpc.Add(xp);
				}
			}

			else if (ig is GArea)
			{
				foreach (GLine gl in (GArea)ig)
				{
					foreach (XPoint xp in gl)
					{
						xpc.Add(xp);
					}
				}
			}

			return xpc;
		}
		public static XPointCollection ExtractPoints(GeometryCollection gc)
		{
			XPointCollection xpc = new XPointCollection();
			foreach (IGeometry ig in gc)
			{
				if (ig is XPoint)
				{
					xpc.Add(ig as XPoint);
				}
				else if (ig is GLine)
				{
					foreach (XPoint xp in (GLine)ig)
					{
						xpc.Add(xp);
					}
				}

				else if (ig is GArea)
				{
					foreach (GLine gl in (GArea)ig)
					{
						foreach (XPoint xp in gl)
						{
							xpc.Add(xp);
						}
					}
				}
			}

			return xpc;
		}

		/// <summary>
		/// Returns all the points in source that are not in dest.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="dest"></param>
		/// <returns></returns>
		public static XPointCollection PointsNotInDest(GeometryCollection source, GeometryCollection dest)
		{
			XPointCollection xpc = new XPointCollection();

			// Used as a set keyed on XPoint, so whether two points count as the same depends on
			// XPoint equality and hashing.
			Hashtable ht = new Hashtable();
			XPointCollection destPoints = ExtractPoints(dest);

			foreach (XPoint p in destPoints)
			{
				ht[p] = true;
			}

			XPointCollection sourcePoints = ExtractPoints(source);
			foreach (XPoint p in sourcePoints)
			{
				// A Hashtable returns null for a missing key, so a null here means the point is in
				// neither dest nor the points already taken.
				if (ht[p] == null)
				{
					xpc.Add(p);
					// Marking the point stops a later duplicate in source from being added twice.
					ht[p] = true;
				}
			}

			return xpc;
		}

		/// <summary>
		/// Snaps all geoms of a GeometryCollection to each other.
		/// </summary>
		/// <param name="gc">GeometryCollection containing all the geoms to snap.</param>
		/// <remarks>
		/// This method is equivalent to calling SnapToNodes(gc, gc).
		/// </remarks>
		public void Snap(GeometryCollection gc)
		{
			// Passing the same collection on both sides snaps every geometry to the nodes of all
			// of them, its own nodes included.
			this.SnapToNodes(gc, gc);
		}

		/// <summary>
		/// Snaps all geoms of a GeometryCollection to the nodes of another one.
		/// </summary>
		/// <param name="snapGeom">Geometry to snap to others.</param>
		/// <param name="nodeGeom">Geometry to snap to.</param>
		public void SnapToNodes(IGeometry snapGeom, IGeometry nodeGeom)
		{
			GeometryCollection snapGeoms = new GeometryCollection();
			snapGeoms.Add(snapGeom);
			GeometryCollection nodeGeoms = new GeometryCollection();
			nodeGeoms.Add(nodeGeom);

			this.SnapToNodes(snapGeoms, nodeGeoms);
		}

		/// <summary>
		/// Snaps all geoms of a GeometryCollection to the nodes of another one.
		/// </summary>
		/// <param name="snapGeom">Geometry to snap to others.</param>
		/// <param name="nodeGeoms">GeometryCollection of geoms that will snap.</param>
		public void SnapToNodes(IGeometry snapGeom, GeometryCollection nodeGeoms)
		{
			GeometryCollection snapGeoms = new GeometryCollection();
			snapGeoms.Add(snapGeom);

			this.SnapToNodes(snapGeoms, nodeGeoms);
		}

		/// <summary>
		/// Snaps all geoms of a GeometryCollection to the nodes of another one.
		/// </summary>
		/// <param name="snapGeoms">GeometryCollection of geoms to snap to others.</param>
		/// <param name="nodeGeom">Geometry to snap to.</param>
		public void SnapToNodes(GeometryCollection snapGeoms, IGeometry nodeGeom)
		{
			GeometryCollection nodeGeoms = new GeometryCollection();
			nodeGeoms.Add(nodeGeom);

			this.SnapToNodes(snapGeoms, nodeGeoms);
		}

		/// <summary>
		/// Snaps all geoms of a GeometryCollection to the nodes of another one.
		/// </summary>
		/// <param name="snapGeoms">GeometryCollection of geoms to snap to others.</param>
		/// <param name="nodeGeoms">GeometryCollection of geoms that will snap.</param>
		public void SnapToNodes(GeometryCollection snapGeoms, GeometryCollection nodeGeoms)
		{
			XPointCollection xps = new XPointCollection();
			foreach (IGeometry ig in nodeGeoms)
			{
				xps.AddRange(ExtractPoints(ig));
			}

			this.SnapToPoints(snapGeoms, xps);
		}

		/// <summary>
		/// Snaps all GLine geoms of a GeometryCollection to some points.
		/// </summary>
		/// <param name="snapGeoms">GeometryCollection of geoms to snap to others.</param>
		/// <param name="xps">XPointCollection of points to vertex geoms.</param>
		public void SnapToPoints(GeometryCollection snapGeoms, XPointCollection xps)
		{
			Indexer ix = new Indexer();
			foreach (XPoint xp in xps)
			{
				// Only nodes inside LimitBox are indexed, so lines never snap to, or gain, points
				// outside it.
				if (_limitBox.Contains(xp))
				{
					ix.Add(xp);
				}
			}

			GLineCollection glc = new GLineCollection();
			foreach (IGeometry ig in snapGeoms)
			{
				if (ig is GLine)
				{
					glc.Add(ig as GLine);
				}
				else if (ig is GArea)
				{
					foreach (GLine gl1 in (GArea)ig)
					{
						// A ring shared by more than one area in the collection is added once, so
						// it is not snapped twice.
						if (!glc.Contains(gl1))
						{
							glc.Add(gl1);
						}
					}
				}
			}

			foreach (GLine gl in glc)
			{
				// Vertex snapping has to come first: segment snapping then sees the moved vertices
				// and skips nodes that already coincide with an endpoint.
				this.SnapGLineToVertex(gl, ix);
				this.SnapGLineToSegments(gl, ix);
			}
		}

		/// <summary>
		/// Cleans a GLineCollection.
		/// </summary>
		/// <param name="glc">GLineCollection to clean.</param>
		public void CleanGLines(GLineCollection glc)
		{
			foreach (GLine gl in glc)
			{
				this.CleanGLine(gl);
			}
		}

		/// <summary>
		/// Cleans a GLine.
		/// </summary>
		/// <param name="gl">GLine to clean.</param>
		public void CleanGLine(GLine gl)
		{
			int cnt = gl.Count;
			// Lines with fewer than four points are left alone, which keeps a closed ring of three
			// points intact.
			if (cnt < 4) return;

			int i = cnt - 1;
			// Runs backwards over interior vertices only, so RemoveAt does not shift the indices
			// still to be visited, and both ends are kept.
			while (--i > 0)
			{
				double dx1 = gl[i - 1].X - gl[i].X;
				double dy1 = gl[i - 1].Y - gl[i].Y;
				double dx2 = gl[i + 1].X - gl[i].X;
				double dy2 = gl[i + 1].Y - gl[i].Y;

				double cross = dx1 * dy2 - dx2 * dy1;
				// A zero cross product with a non-negative dot product means both neighbours lie
				// on the same side of the vertex, so the line doubles back there or a neighbour
				// repeats the vertex. A vertex between two collinear neighbours that point away
				// from each other gives a negative dot product and is kept.
				if (cross == 0 && (dx1 * dx2 + dy1 * dy2) >= 0)
				{
					gl.RemoveAt(i);
				}
			}

            // Removing one vertex can make its neighbours meet the same test, so the method
            // repeats until a full pass removes nothing.
            if (gl.Count < cnt)
            {
                this.CleanGLine(gl);
            }
		}
		#endregion

		#region Private Methods
		// Snappers one point to points in an ArrayList by vertex.
		private XPoint SnapPointToPointsByVertex(XPoint p, ArrayList ia, double toler)
		{
			// The tolerance is squared to match Distance2, so no square root is taken. For
			// example, a tolerance of 1.5 gives a squared limit of 2.25.
			toler *= toler;

			XPoint nearest = p;
			foreach (XPoint p1 in ia)
			{
				if (object.ReferenceEquals(p1, p))
				{
					continue;
				}

				double dist = p.Distance2(p1);
				if (dist < toler)
				{
					// Shrinking the limit to each match keeps the nearest point. A point with no
					// match closer than the tolerance is returned unchanged.
					toler = dist;
					nearest = p1;
				}
			}

			return nearest;
		}

		// Snappers one GLine to an Indexer by vertex.
		private void SnapGLineToVertex(GLine gl, Indexer ix)
		{
			int i = 0;
			while (i < gl.Count)
			{
				XPoint p = gl[i];

				XBox box = new XBox(p);
				box.Inflate(_tol);

				ArrayList ia = ix.Overlapping(box);
				XPoint p1 = SnapPointToPointsByVertex(p, ia, _tol);
				// Coordinates are copied into the existing vertex instead of replacing it, so any
				// other reference to the same XPoint object sees the move.
				gl[i].X = p1.X;
				gl[i].Y = p1.Y;

				++i;
			}
		}

		// Snaps one GLine to an Indexer by segments.
		private void SnapGLineToSegments(GLine gl, Indexer ix)
		{
			XPoint prev = gl[gl.Count - 1];
			// Segments are walked from the end towards the start, so inserting after index i
			// leaves the indices of the segments still to be visited unchanged.
			for (int i = gl.Count - 2; i >= 0; --i)
			{
				XPoint pt = gl[i];
				GSegment seg = new GSegment(pt, prev);

				XPointCollection xpc = this.SnapSegmentToPoints(seg, ix);
				int j = i + 1;
				foreach (XPoint pOnSegment in xpc)
				{
					// Every point is inserted at the same index j, so the last one inserted ends
					// up first. Because sd is ordered by distance to P1, the result runs from P0
					// to P1.
					gl.Insert(j, pOnSegment);
				}

				prev = pt;
			}
		}

		// Snaps one GSegment to an Indexer by segments.
		private XPointCollection SnapSegmentToPoints(GSegment seg, Indexer ix)
		{
			XPointCollection xpc = new XPointCollection();

			#region Search
			SortedDictionary<double, XPoint> sd = new SortedDictionary<double, XPoint>();
			XBox box = seg.XBox;
			box.Inflate(_tol);

			ArrayList ia = ix.Overlapping(box);
			foreach (XPoint p in ia)
			{
				XPoint cp = seg.ClosestPoint(p);

				// A node whose closest point is an endpoint adds nothing inside the segment, so it
				// is skipped.
				if (cp.Equals(seg.P0))
				{
					continue;
				}

				if (cp.Equals(seg.P1))
				{
					continue;
				}

				// The test uses a square of half-side _tol around the node, not a circle, so a
				// node up to about 1.41 times _tol away diagonally can still be accepted.
				XBox box1 = new XBox(p, _tol);
				if (box1.Contains(cp))
				{
					double dist = p.Distance2(seg.P1);
					// Two nodes at exactly the same squared distance from P1 collide on the key,
					// and only the first one found is kept.
					if (!sd.ContainsKey(dist))
					{
						sd.Add(dist, p);
					}
				}
			}
			#endregion

			#region Build Results
			foreach (XPoint pOnSegment in sd.Values)
			{
				xpc.Add(pOnSegment);
			}
			#endregion

			return xpc;
		}
		#endregion
	}
}
