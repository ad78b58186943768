using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;
using Bratetia.Geometry.Sinks;
using Indexing;

namespace Bratetia.Geometry
{
	/// <summary>
	/// Boolean operations, buffers and validation of areas, and the conversions between areas and
	/// SqlGeometry. Union, intersection and difference go through BoolSpatialOperations (on
	/// SqlGeometry); the overloads without the rounding flag round the results
	/// (RoundInternal).
	/// </summary>
	public static class PolyBoolOp
	{
		/// <summary>
		/// Which holes ReturnHoles gives back.
		/// </summary>
		public enum TypeReturnHoles
		{
			/// <summary>Every hole of the union of the areas.</summary>
			Todos,
			/// <summary>Only the holes whose border touches more than one area.</summary>
			EntreGeometrias
		}

		private static readonly ISpatialOperations operations = new BoolSpatialOperations();

		#region Conversions
		public static SqlGeometry GAreaToSqlGeometry(GArea ga)
		{
			return GAreaToSqlGeometry(ga, false);
		}

		/// <summary>
		/// The area as a polygon, made valid when it is not.
		/// </summary>
		public static SqlGeometry GAreaToSqlGeometry(GArea ga, bool roundCoordinates)
		{
			return IGeometryToSqlGeometry(ga, roundCoordinates);
		}

		public static SqlGeometry GAreaCollectionToSqlGeometry(GAreaCollection gac)
		{
			return GAreaCollectionToSqlGeometry(gac, false);
		}

		/// <summary>
		/// The areas as one multipolygon, made valid when it is not.
		/// </summary>
		public static SqlGeometry GAreaCollectionToSqlGeometry(GAreaCollection gac, bool roundCoordinates)
		{
			if (roundCoordinates)
			{
				GAreaCollection rounded = new GAreaCollection();
				foreach (GArea ga in gac)
					rounded.Add(Rounded(ga));
				gac = rounded;
			}
			SqlGeometryBuilder builder = new SqlGeometryBuilder();
			new GTypesPopulator(gac).Populate(builder, true);
			// Areas that overlap or share a side make an invalid multipolygon: it is dissolved.
			SqlGeometry sg = builder.ConstructedGeometry;
			return sg.STIsValid().IsTrue ? sg : sg.MakeValid();
		}

		public static SqlGeometry IGeometryToSqlGeometry(IGeometry ig, bool roundCoordinates)
		{
			if (roundCoordinates && ig is GArea)
				ig = Rounded((GArea)ig);
			SqlGeometryBuilder builder = new SqlGeometryBuilder();
			new GTypesPopulator(ig).Populate(builder, true);
			return builder.ConstructedGeometry;
		}

		private static GArea Rounded(GArea ga)
		{
			GArea copy = (GArea)ga.Clone();
			copy.RoundInternal();
			return copy;
		}

		/// <summary>
		/// One SqlGeometry for each area.
		/// </summary>
		public static List<SqlGeometry> GAreaCollectionToSqlGeometries(GAreaCollection gac, bool roundCoordinates)
		{
			List<SqlGeometry> list = new List<SqlGeometry>(gac.Count);
			foreach (GArea ga in gac)
				list.Add(GAreaToSqlGeometry(ga, roundCoordinates));
			return list;
		}

		public static GAreaCollection SqlGeometryToGAreaCollection(SqlGeometry sg, bool roundCoordinates)
		{
			return SqlGeometryToGAreaCollection("", sg, roundCoordinates);
		}

		/// <summary>
		/// The polygons of the geometry as areas; lines and points are left out. The name is not
		/// kept: areas have no field for it.
		/// </summary>
		public static GAreaCollection SqlGeometryToGAreaCollection(string name, SqlGeometry sg, bool roundCoordinates)
		{
			GAreaCollection gac = new GAreaCollection();
			foreach (IGeometry ig in SqlGeometryToGeometryCollection(sg, roundCoordinates))
				if (ig is GArea)
					gac.Add((GArea)ig);
			return gac;
		}

		public static GeometryCollection SqlGeometryToGeometryCollection(SqlGeometry sg, bool roundCoordinates)
		{
			GeometryCollection result = new GeometryCollection();
			if (sg == null || sg.IsNull)
				return result;
			GTypesBuilder builder = new GTypesBuilder();
			sg.Populate(builder);
			object built = builder.ConstructedGeometry;
			if (built is GArea)
				AddArea(result, (GArea)built, roundCoordinates);
			else if (built is GAreaCollection)
				foreach (GArea ga in (GAreaCollection)built)
					AddArea(result, ga, roundCoordinates);
			else if (built is GLine)
				result.Add((GLine)built);
			else if (built is GLineCollection)
				foreach (GLine gl in (GLineCollection)built)
					result.Add(gl);
			else if (built is XPoint)
				result.Add(new GPoint((XPoint)built));
			else if (built is XPointCollection)
				foreach (XPoint p in (XPointCollection)built)
					result.Add(new GPoint(p));
			return result;
		}

		private static void AddArea(GeometryCollection gc, GArea ga, bool roundCoordinates)
		{
			if (ga.Count == 0)
				return;
			if (roundCoordinates)
				ga.RoundInternal();
			gc.Add(ga);
		}

		/// <summary>
		/// Surface of the geometry in its own units.
		/// </summary>
		public static double SqlGeometrySurfaceNoUtmTransform(SqlGeometry sg)
		{
			return sg.IsNull ? 0 : sg.STArea().Value;
		}
		#endregion

		#region Union, intersection, difference
		public static GAreaCollection Union(GAreaCollection gac)
		{
			return Union(gac, true);
		}

		public static GAreaCollection Union(GAreaCollection gac, bool roundCoordinates)
		{
			if (gac.Count == 0)
				return new GAreaCollection();
			return operations.Union(gac, roundCoordinates, 0);
		}

		public static GAreaCollection Union(GArea ga1, GArea ga2)
		{
			return Union(new GAreaCollection(new GArea[] { ga1, ga2 }), true);
		}

		public static GAreaCollection Union(GArea ga, GAreaCollection gac)
		{
			return Union(ga, gac, true);
		}

		public static GAreaCollection Union(GArea ga, GAreaCollection gac, bool roundCoordinates)
		{
			GAreaCollection all = new GAreaCollection(ga);
			all.AddRange(gac);
			return Union(all, roundCoordinates);
		}

		public static GAreaCollection Union(GAreaCollection gac1, GAreaCollection gac2)
		{
			GAreaCollection all = new GAreaCollection(gac1);
			all.AddRange(gac2);
			return Union(all, true);
		}

		public static GAreaCollection Intersection(GArea ga1, GArea ga2)
		{
			return Intersection(ga1, ga2, true);
		}

		public static GAreaCollection Intersection(GArea ga1, GArea ga2, bool roundCoordinates)
		{
			return operations.Intersection(new GAreaCollection(ga1), ga2, roundCoordinates, 0);
		}

		public static GAreaCollection Intersection(GAreaCollection gac, GArea ga)
		{
			return Intersection(gac, ga, true);
		}

		/// <summary>
		/// Each area of the collection intersected with the area; the pieces are not merged.
		/// </summary>
		public static GAreaCollection Intersection(GAreaCollection gac, GArea ga, bool roundCoordinates)
		{
			return operations.Intersection(gac, ga, roundCoordinates, 0);
		}

		public static GAreaCollection Intersection(GArea ga, GAreaCollection gac, bool roundCoordinates)
		{
			if (gac.Count == 0)
				return new GAreaCollection();
			return operations.Intersection(new GAreaCollection(ga), gac, roundCoordinates, 0);
		}

		/// <summary>
		/// The area intersected with a geometry of the old NetTopologySuite (GetNtsGeometry).
		/// </summary>
		public static GAreaCollection Intersection(GArea ga, GisSharpBlog.NetTopologySuite.Geometries.Geometry geometry)
		{
			return GAreaUtilities.ToGAreas(GAreaUtilities.ToNts(ga).Intersection(geometry.Nts));
		}

		public static GAreaCollection Difference(GArea ga1, GArea ga2)
		{
			return Difference(ga1, ga2, true);
		}

		public static GAreaCollection Difference(GArea ga1, GArea ga2, bool roundCoordinates)
		{
			return Difference(new GAreaCollection(ga1), new GAreaCollection(ga2), roundCoordinates);
		}

		public static GAreaCollection Difference(GAreaCollection gac, GArea ga)
		{
			return Difference(gac, ga, true);
		}

		public static GAreaCollection Difference(GAreaCollection gac, GArea ga, bool roundCoordinates)
		{
			return Difference(gac, new GAreaCollection(ga), roundCoordinates);
		}

		public static GAreaCollection Difference(GArea ga, GAreaCollection gac)
		{
			return Difference(ga, gac, true);
		}

		public static GAreaCollection Difference(GArea ga, GAreaCollection gac, bool roundCoordinates)
		{
			return Difference(new GAreaCollection(ga), gac, roundCoordinates);
		}

		/// <summary>
		/// Each area of the first collection minus the whole of the second.
		/// </summary>
		public static GAreaCollection Difference(GAreaCollection gac1, GAreaCollection gac2, bool roundCoordinates)
		{
			if (gac2.Count == 0)
			{
				GAreaCollection copy = new GAreaCollection();
				foreach (GArea ga in gac1)
					copy.Add(roundCoordinates ? Rounded(ga) : (GArea)ga.Clone());
				return copy;
			}
			return operations.Difference(gac1, gac2, roundCoordinates, 0);
		}

		/// <summary>
		/// The parts where two areas of the collection overlap.
		/// </summary>
		public static GAreaCollection Overlaps(GAreaCollection gac, bool roundCoordinates)
		{
			GAreaCollection result = new GAreaCollection();
			for (int i = 0; i < gac.Count; i++)
				for (int j = i + 1; j < gac.Count; j++)
					if (gac[i].Box.Overlaps(gac[j].Box))
						foreach (GArea piece in Intersection(gac[i], gac[j], roundCoordinates))
							if (piece.SurfaceGeometryNoUtmTransform > 0)
								result.Add(piece);
			return result;
		}

		public static bool Disjoint(GArea ga1, GArea ga2)
		{
			if (!ga1.Box.Overlaps(ga2.Box))
				return true;
			return !GAreaToSqlGeometry(ga1).STIntersects(GAreaToSqlGeometry(ga2)).IsTrue;
		}
		#endregion

		#region Buffer and validation
		public static GAreaCollection Buffer(GArea ga, double distance)
		{
			return Buffer(ga, distance, true);
		}

		/// <summary>
		/// The area grown (or shrunk, for a negative distance) by the distance, in its own units.
		/// A distance of 0 gives the area made valid.
		/// </summary>
		public static GAreaCollection Buffer(GArea ga, double distance, bool roundCoordinates)
		{
			return SqlGeometryToGAreaCollection(GAreaToSqlGeometry(ga).STBuffer(distance), roundCoordinates);
		}

		public static GAreaCollection Buffer(GAreaCollection gac, double distance)
		{
			return Buffer(gac, distance, true);
		}

		public static GAreaCollection Buffer(GAreaCollection gac, double distance, bool roundCoordinates)
		{
			if (gac.Count == 0)
				return new GAreaCollection();
			return SqlGeometryToGAreaCollection(GAreaCollectionToSqlGeometry(gac).STBuffer(distance), roundCoordinates);
		}

		/// <summary>
		/// The band around the line.
		/// </summary>
		public static GAreaCollection Buffer(GLine line, double distance, bool roundCoordinates)
		{
			return SqlGeometryToGAreaCollection(IGeometryToSqlGeometry(line, false).STBuffer(distance), roundCoordinates);
		}

		/// <summary>
		/// The area made valid: a self-crossing area comes back in its valid pieces.
		/// </summary>
		public static GAreaCollection ValidarGeometria(GArea ga, bool roundCoordinates)
		{
			return SqlGeometryToGAreaCollection(GAreaToSqlGeometry(ga), roundCoordinates);
		}

		/// <summary>
		/// Makes the invalid areas of the collection valid in place; when one comes out in several
		/// pieces, it keeps the largest and the others are added to the collection with its
		/// identifiers.
		/// </summary>
		public static void MakeValid(GAreaCollection gac, bool roundCoordinates)
		{
			int count = gac.Count;
			for (int i = 0; i < count; i++)
			{
				GArea ga = gac[i];
				if (ga.Count == 0 || GAreaUtilities.ToNts(ga).IsValid)
					continue;
				GAreaCollection pieces = ResolverBucles(ga, 0, roundCoordinates);
				if (pieces.Count == 0)
					continue;
				ga.SetShape(pieces[0]);
				for (int j = 1; j < pieces.Count; j++)
				{
					pieces[j].Oid = ga.Oid;
					pieces[j].PK = ga.PK;
					pieces[j].LyrId = ga.LyrId;
					pieces[j].Row = ga.Row;
					gac.Add(pieces[j]);
				}
			}
		}

		public static GAreaCollection ResolverBucles(GArea ga, double tolerance)
		{
			return ResolverBucles(ga, tolerance, true);
		}

		/// <summary>
		/// Undoes the loops of the area: the first area of the result is the repaired outline,
		/// the others the loops cut off it, largest first. Pieces whose surface is below the
		/// square of the tolerance are dropped.
		/// </summary>
		public static GAreaCollection ResolverBucles(GArea ga, double tolerance, bool roundCoordinates)
		{
			List<GArea> pieces = new List<GArea>();
			foreach (GArea piece in ValidarGeometria(ga, roundCoordinates))
				if (Math.Abs(piece.SurfaceGeometryNoUtmTransform) >= tolerance * tolerance)
					pieces.Add(piece);
			pieces.Sort((a, b) => Math.Abs(b.SurfaceGeometryNoUtmTransform).CompareTo(Math.Abs(a.SurfaceGeometryNoUtmTransform)));
			return new GAreaCollection(pieces);
		}

		public static GAreaCollection ResolverBucles(GAreaCollection gac, double tolerance)
		{
			GAreaCollection result = new GAreaCollection();
			foreach (GArea ga in gac)
				result.AddRange(ResolverBucles(ga, tolerance, true));
			return result;
		}
		#endregion

		#region Holes
		/// <summary>
		/// The holes of the union of the areas, as areas.
		/// </summary>
		public static GAreaCollection ReturnHoles(GAreaCollection gac, TypeReturnHoles type, bool roundCoordinates)
		{
			GAreaCollection holes = new GAreaCollection();
			foreach (GArea ga in Union(gac, roundCoordinates))
				for (int i = 1; i < ga.Count; i++)
				{
					GRing ring = new GRing(ga[i]);
					ring.Reverse();
					GArea hole = new GArea(ring);
					if (type == TypeReturnHoles.EntreGeometrias && Touching(hole, gac) < 2)
						continue;
					holes.Add(hole);
				}
			return holes;
		}

		private static int Touching(GArea hole, GAreaCollection gac)
		{
			NetTopologySuite.Geometries.Polygon h = GAreaUtilities.ToNts(hole);
			int n = 0;
			foreach (GArea ga in gac)
				if (ga.Box.Overlaps(hole.Box) && GAreaUtilities.ToNts(ga).Intersects(h))
					n++;
			return n;
		}

		/// <summary>
		/// The parts of the pattern the areas leave uncovered.
		/// </summary>
		public static GAreaCollection ReturnHolesPattern(GAreaCollection gac, GAreaCollection gacPattern, bool roundCoordinates)
		{
			GAreaCollection result = new GAreaCollection();
			foreach (GArea pattern in Union(gacPattern, roundCoordinates))
				result.AddRange(Difference(new GAreaCollection(pattern), gac, roundCoordinates));
			return result;
		}

		/// <summary>
		/// The pieces the lines cut the area into.
		/// </summary>
		public static GAreaCollection PoligonizeGAreaWithAdditionalSegments(GArea ga, List<GLine> lines)
		{
			List<NetTopologySuite.Geometries.LineString> cuts = new List<NetTopologySuite.Geometries.LineString>();
			foreach (GLine line in lines)
				cuts.Add(GAreaUtilities.ToNts(line));
			return GAreaUtilities.Polygonize(GAreaUtilities.ToNts(ga), cuts);
		}
		#endregion

		#region Other formats
		/// <summary>
		/// The area as a geometry of the old NetTopologySuite.
		/// </summary>
		public static object GetNtsGeometry(GArea ga)
		{
			return new GisSharpBlog.NetTopologySuite.Geometries.Geometry(GAreaUtilities.ToNts(ga));
		}

		private static object FromSpatialLite(byte[] blob, bool toGeographical)
		{
			GTypesBuilder builder = new GTypesBuilder();
			IGeometrySink target = builder;
			if (toGeographical)
				target = new FacGeoMulSink(builder);
			new SpatialLitePopulator(blob).Populate(target);
			return builder.ConstructedGeometry;
		}

		/// <summary>
		/// A SpatiaLite point; with <paramref name="toGeographical"/> the degrees are taken to
		/// the units of the library (Params.FacGeo).
		/// </summary>
		public static XPoint SpatialLiteToXPoint(byte[] blob, bool toGeographical)
		{
			object built = FromSpatialLite(blob, toGeographical);
			XPointCollection points = built as XPointCollection;
			return points != null ? points[0] : (XPoint)built;
		}

		public static GLine SpatialLiteToGLine(byte[] blob, bool toGeographical)
		{
			object built = FromSpatialLite(blob, toGeographical);
			GLineCollection lines = built as GLineCollection;
			return lines != null ? lines[0] : (GLine)built;
		}

		public static GArea SpatialLiteToGArea(byte[] blob, bool toGeographical)
		{
			object built = FromSpatialLite(blob, toGeographical);
			GAreaCollection areas = built as GAreaCollection;
			return areas != null ? areas[0] : (GArea)built;
		}
		#endregion
	}
}
