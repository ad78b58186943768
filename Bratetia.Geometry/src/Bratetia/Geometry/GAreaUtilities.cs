using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;

namespace Bratetia.Geometry
{
	/// <summary>
	/// Utilities over sets of areas: shared vertices, splitting a hole among its neighbours and
	/// boolean operations. The geometry work is handed on to NetTopologySuite.
	/// </summary>
	public static class GAreaUtilities
	{
		private static readonly GeometryFactory factory = new GeometryFactory();

		#region NetTopologySuite conversions
		internal static LinearRing ToNtsRing(GRing ring)
		{
			List<Coordinate> coords = new List<Coordinate>(ring.Count + 1);
			foreach (XPoint p in ring)
				coords.Add(new Coordinate(p.X, p.Y));
			if (coords.Count > 0 && !coords[0].Equals2D(coords[coords.Count - 1]))
				coords.Add(coords[0].Copy());
			return factory.CreateLinearRing(coords.ToArray());
		}

		/// <summary>
		/// The area as a polygon: the first ring is the shell, the others the holes.
		/// </summary>
		internal static Polygon ToNts(GArea ga)
		{
			if (ga.Count == 0)
				return factory.CreatePolygon();
			LinearRing[] holes = new LinearRing[ga.Count - 1];
			for (int i = 1; i < ga.Count; i++)
				holes[i - 1] = ToNtsRing(ga[i]);
			return factory.CreatePolygon(ToNtsRing(ga[0]), holes);
		}

		internal static NetTopologySuite.Geometries.Geometry ToNts(GAreaCollection gac)
		{
			Polygon[] polygons = new Polygon[gac.Count];
			for (int i = 0; i < gac.Count; i++)
				polygons[i] = ToNts(gac[i]);
			return factory.CreateMultiPolygon(polygons);
		}

		internal static LineString ToNts(GLine line)
		{
			List<Coordinate> coords = new List<Coordinate>(line.Count);
			foreach (XPoint p in line)
				coords.Add(new Coordinate(p.X, p.Y));
			return factory.CreateLineString(coords.ToArray());
		}

		private static GRing ToGRing(LineString ring)
		{
			GRing gr = new GRing();
			foreach (Coordinate c in ring.Coordinates)
				gr.Add(new XPoint(c.X, c.Y));
			return gr;
		}

		/// <summary>
		/// The polygons of the geometry as areas, the shell turning clockwise and the holes the
		/// other way, as the rest of the library keeps them. Lines and points are left out.
		/// </summary>
		internal static GAreaCollection ToGAreas(NetTopologySuite.Geometries.Geometry g)
		{
			GAreaCollection gac = new GAreaCollection();
			if (g == null)
				return gac;
			for (int i = 0; i < g.NumGeometries; i++)
			{
				NetTopologySuite.Geometries.Geometry part = g.GetGeometryN(i);
				Polygon polygon = part as Polygon;
				if (polygon == null)
				{
					if (part is NetTopologySuite.Geometries.GeometryCollection)
						gac.AddRange(ToGAreas(part));
					continue;
				}
				if (polygon.IsEmpty)
					continue;
				GArea ga = new GArea();
				ga.Add(ToGRing(polygon.Shell));
				foreach (LinearRing hole in polygon.Holes)
					ga.Add(ToGRing(hole));
				if (ga[0].SurfaceGeometryNoUtmTransform < 0)
					ga[0].Reverse();
				for (int r = 1; r < ga.Count; r++)
					if (ga[r].SurfaceGeometryNoUtmTransform > 0)
						ga[r].Reverse();
				gac.Add(ga);
			}
			return gac;
		}

		/// <summary>
		/// The pieces the lines cut the area into.
		/// </summary>
		internal static GAreaCollection Polygonize(Polygon area, IEnumerable<LineString> lines)
		{
			List<NetTopologySuite.Geometries.Geometry> edges = new List<NetTopologySuite.Geometries.Geometry>();
			edges.Add(area.Boundary);
			foreach (LineString line in lines)
				edges.Add(line);
			NetTopologySuite.Geometries.Geometry noded = factory.BuildGeometry(edges).Union();
			Polygonizer polygonizer = new Polygonizer();
			polygonizer.Add(noded);
			List<NetTopologySuite.Geometries.Geometry> inside = new List<NetTopologySuite.Geometries.Geometry>();
			foreach (NetTopologySuite.Geometries.Geometry piece in polygonizer.GetPolygons())
				if (area.Contains(piece.InteriorPoint))
					inside.Add(piece);
			return ToGAreas(factory.BuildGeometry(inside));
		}
		#endregion

		/// <summary>
		/// The vertices shared by three or more areas of the collection.
		/// </summary>
		public static XPointCollection GetOrder3VertexFromGAreas(GAreaCollection gac)
		{
			Dictionary<XPoint, HashSet<int>> owners = new Dictionary<XPoint, HashSet<int>>();
			List<XPoint> order = new List<XPoint>();
			for (int i = 0; i < gac.Count; i++)
				foreach (GRing ring in gac[i])
					foreach (XPoint p in ring)
					{
						HashSet<int> set;
						if (!owners.TryGetValue(p, out set))
						{
							set = new HashSet<int>();
							owners.Add(p, set);
							order.Add(p);
						}
						set.Add(i);
					}
			XPointCollection result = new XPointCollection();
			foreach (XPoint p in order)
				if (owners[p].Count >= 3)
					result.Add(p);
			return result;
		}

		/// <summary>
		/// An area and its neighbours, seen as the arcs of their boundaries.
		/// </summary>
		public class GAreaArcCollection
		{
			private readonly GAreaCollection areas;

			public GAreaArcCollection(GAreaCollection gac)
			{
				this.areas = gac;
			}

			/// <summary>
			/// Splits the area whose Oid is <paramref name="oid"/> with the neighbours' segments
			/// that end on ring <paramref name="ring"/> of its boundary, each one extended into
			/// the area until it meets the boundary again.
			/// </summary>
			public GAreaCollection SplitGAreaExtendingNeighbourSegments(int ring, long oid)
			{
				GArea target = null;
				foreach (GArea ga in areas)
					if (ga.Oid == oid)
						target = ga;
				if (target == null)
					throw new ArgumentException("No hay ningún área con el oid " + oid, "oid");

				Polygon area = ToNts(target);
				LineString edge = ToNtsRing(target[ring]);
				double reach = area.EnvelopeInternal.Width + area.EnvelopeInternal.Height;
				double touch = reach * 1e-9;
				List<LineString> cuts = new List<LineString>();
				foreach (GArea neighbour in areas)
				{
					if (neighbour == target)
						continue;
					foreach (GRing nr in neighbour)
						for (int i = 1; i < nr.Count; i++)
						{
							XPoint from = nr[i - 1], to = nr[i];
							Coordinate end = new Coordinate(to.X, to.Y);
							Coordinate start = new Coordinate(from.X, from.Y);
							// A segment arriving at the boundary from outside the area
							if (edge.Distance(factory.CreatePoint(end)) > touch || edge.Distance(factory.CreatePoint(start)) <= touch)
								continue;
							double len = start.Distance(end);
							if (len == 0)
								continue;
							Coordinate far = new Coordinate(end.X + (end.X - start.X) / len * reach, end.Y + (end.Y - start.Y) / len * reach);
							NetTopologySuite.Geometries.Geometry inside = factory.CreateLineString(new[] { end, far }).Intersection(area);
							for (int k = 0; k < inside.NumGeometries; k++)
							{
								LineString piece = inside.GetGeometryN(k) as LineString;
								if (piece != null && piece.Length > touch && piece.StartPoint.Coordinate.Distance(end) <= touch)
									cuts.Add(piece);
							}
						}
				}
				GAreaCollection parts = Polygonize(area, cuts);
				foreach (GArea part in parts)
				{
					part.Oid = target.Oid;
					part.PK = target.PK;
					part.LyrId = target.LyrId;
				}
				return parts;
			}
		}

		/// <summary>
		/// Union, intersection and difference of areas, computed by NetTopologySuite on the
		/// coordinates as they are.
		/// </summary>
		public static class BooleanOperations
		{
			public static GAreaCollection Union(GAreaCollection gac)
			{
				return ToGAreas(ToNts(gac).Union());
			}

			public static GAreaCollection Intersection(GArea ga1, GArea ga2)
			{
				return ToGAreas(ToNts(ga1).Intersection(ToNts(ga2)));
			}

			public static GAreaCollection Intersection(GAreaCollection gac1, GAreaCollection gac2)
			{
				return ToGAreas(ToNts(gac1).Union().Intersection(ToNts(gac2).Union()));
			}

			public static GAreaCollection Difference(GArea ga1, GArea ga2)
			{
				return ToGAreas(ToNts(ga1).Difference(ToNts(ga2)));
			}

			public static GAreaCollection Difference(GArea ga, GAreaCollection gac)
			{
				return ToGAreas(ToNts(ga).Difference(ToNts(gac).Union()));
			}
		}
	}
}
