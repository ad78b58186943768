namespace ZenlaVo.Common.SqlSpatial {
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.Types.Interfaces;
    using System.Collections.Generic;
    using System.Linq;
    using SqlServerTypes = Microsoft.SqlServer.Types;
    using System.Data.SqlTypes;
    using System;

    /// <summary>
    /// Biblioteca de operaciones geométricas para Sql Spatial
    /// </summary>
    public class SqlGeometryLibrary : IGeometryLibrary {
        private readonly IGeoTrfFactory geoTrfFactory;

        /// <summary>
        /// Constructor de la Biblioteca
        /// </summary>
        /// <param name="geoTrfFactory">Fábrica de transformaciones</param>
        public SqlGeometryLibrary(IGeoTrfFactory geoTrfFactory) {
            this.geoTrfFactory = geoTrfFactory;
        }

        /// <summary>
        /// Calcula los puntos de etiquetadoo de cada subgeometrío de la geometria propoprocinada como parámetro
        /// </summary>
        /// <param name="geometry">Geometría cuyas subgeometrías se desean calcular</param>
        /// <returns>Puntos de etiquetado por subgeometría</returns>
        public DoublePoint[] LabelPoints(IGeometryShape geometry) {
            var points = new List<DoublePoint>();
            foreach (var shape in geometry.GetShapes()) {
                try {
                    var geometryAux = SqlTypes.ToSqlGeometry(shape);
                    var centroid = geometryAux.STCentroid();
                    // The centroid of a concave shape, or of one with holes, can fall outside it,
                    // so the label would sit off the shape. STPointOnSurface always returns a
                    // point inside.
                    if (centroid.IsNull || geometryAux.STContains(centroid).IsFalse) {
                        centroid = geometryAux.STPointOnSurface();
                    }
                    points.Add(new DoublePoint(centroid.STX.Value, centroid.STY.Value));
                } catch (Exception) {
                    // A failed shape still adds a null entry, so the result stays index-aligned
                    // with GetShapes(). Callers must expect nulls in the array.
                    points.Add(null);
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// Comprueba si la shape 1 contiene la shape 2
        /// </summary>
        /// <param name="geometry1"></param>
        /// <param name="geometry2"></param>
        /// <returns></returns>
        public bool Contains(IGeometryShape geometry1, IGeometryShape geometry2) {
            if (geometry1 == null || geometry1.IsEmpty || geometry2 == null || geometry2.IsEmpty) {
                return false;
            }
            CheckSrid(geometry1, geometry2);
            if (geometry1.IsEmpty) {
                return false;
            }
            // Points against polygons use the local ring test and skip the SQL conversion.
            if (geometry1 is DoublePolygon && geometry2 is DoublePoint) {
                return Contains((DoublePolygon)geometry1, (DoublePoint)geometry2);
            }
            if (geometry1 is DoubleMultiPolygon && geometry2 is DoublePoint) {
                return Contains((DoubleMultiPolygon)geometry1, (DoublePoint)geometry2);
            }

            var g1 = SqlTypes.ToSqlGeometry(geometry1);
            var g2 = SqlTypes.ToSqlGeometry(geometry2);

            return g1.STContains(g2).IsTrue;
        }

        /// <summary>
        /// Comprueba si la shape 1 contiene la shape 2 con una tolerancia
        /// </summary>
        /// <param name="geometry1"></param>
        /// <param name="geometry2"></param>
        /// <param name="buffer">Tolerancia / buffer</param>
        /// <returns></returns>
        public bool Contains(IGeometryShape geometry1, IGeometryShape geometry2, double buffer) {
            if (geometry1 == null || geometry1.IsEmpty || geometry2 == null || geometry2.IsEmpty) {
                return false;
            }
            CheckSrid(geometry1, geometry2);
            // Unlike Buffer, this one does not project to UTM. The tolerance is in the units of
            // the geometries' own SRID.
            var g1 = SqlTypes.ToSqlGeometry(geometry1).STBuffer(buffer);
            var g2 = SqlTypes.ToSqlGeometry(geometry2);

            return g1.STContains(g2).IsTrue;
        }


        private static bool Contains(DoubleMultiPolygon shape, DoublePoint point) {
            if (shape.IsEmpty) {
                return false;
            }
            
            foreach (var polygon in shape) {
                if (Contains(polygon, point)) {
                    return true;
                }
            }
            return false;
        }

        private static bool Contains(DoublePolygon shape, DoublePoint point) {
            if (shape.IsEmpty) {
                return false;
            }
            // comprobar si interseca con algún agujero
            for (var r = 1; r < shape.Count; r++) {
                if (Contains(shape[r], point)) {
                    return false;
                }
            }
            // si está fuera del primero pasa 
            if (!Contains(shape[0], point)) {
                return false;
            }
            return true;
        }

        private static bool Contains(DoubleLine ring, DoublePoint point) {
            var pointIsInside = false;
            var nPoints = ring.Count;
            // This is an even-odd ray cast. Each edge runs from vertex i (the previous one) to
            // vertex j, and the first edge wraps from the last vertex to the first. Each edge that
            // crosses the horizontal line through the point to the right of it flips the inside
            // flag.
            for (int j = 0, i = nPoints - 1; j < nPoints; i = j++) {
                var pi = ring[j];
                var pj = ring[i];
                // The half-open rule (one end strictly above, the other at or below) counts a
                // vertex shared by two edges only once. Without it, a ray passing exactly through
                // a vertex could flip the flag twice.
                if (point.Y < pj.Y) {
                    if (pi.Y <= point.Y) {
                        // This is the cross-product sign test for whether the crossing lies right
                        // of the point. The comparison is reversed in the other branch because the
                        // edge runs downward there.
                        if ((point.Y - pi.Y) * (pj.X - pi.X) > (point.X - pi.X) * (pj.Y - pi.Y)) {
                            pointIsInside = !pointIsInside;
                        }
                    }
                } else if (point.Y < pi.Y) {
                    if ((point.Y - pi.Y) * (pj.X - pi.X) < (point.X - pi.X) * (pj.Y - pi.Y)) {
                        pointIsInside = !pointIsInside;
                    }
                }
            }

            return (pointIsInside);
        }

        /// <summary>
        /// Comprueba si dos geometrías se intersectan
        /// </summary>
        /// <param name="geometry1"></param>
        /// <param name="geometry2"></param>
        /// <returns></returns>
        public bool Intersects(IGeometryShape geometry1, IGeometryShape geometry2) {
            if (geometry1 == null || geometry1.IsEmpty || geometry2 == null || geometry2.IsEmpty) {
                return false;
            }
            CheckSrid(geometry1, geometry2);
            try {
                var g1 = SqlTypes.ToSqlGeometry(geometry1);
                var g2 = SqlTypes.ToSqlGeometry(geometry2);
                SqlBoolean intersects = g1.STIntersects(g2);
                return intersects.IsTrue;
            } catch(Exception ex) {
                // Spatial errors are wrapped so callers get one exception type, with the original
                // kept as the inner exception.
                throw new Exception("Error en operación geométrica", ex);
            }
        }

        /// <summary>
        /// Comprueba si un rectángulo se intersecta con una geometría
        /// </summary>
        /// <param name="box"></param>
        /// <param name="geometry"></param>
        /// <returns></returns>
        public bool Intersects(DoubleBox box, IGeometryShape geometry) {
            // The box polygon takes the geometry's SRID, so the SRID check in Intersects always
            // passes for box tests.
            return Intersects(new DoublePolygon(geometry.SRID, box), geometry);
        }

        /// <summary>
        /// Comprueba si un rectángulo se intersecta con una geometría
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="box"></param>
        /// <returns></returns>
        public bool Intersects(IGeometryShape geometry, DoubleBox box) {
            return Intersects(geometry, new DoublePolygon(geometry.SRID, box));
        }

        private IGeometryShape ChangeSridToUtm(IGeometryShape shape) {
            // Area, perimeter and buffer are computed in the UTM zone chosen from the centre of
            // the shape's box, so the results are in metres. The shape is cloned before
            // reprojection so the caller's geometry keeps its SRID and coordinates.
            var utmSrid = SridInfo.GetUtmSRID(shape.SRID, shape.Box.Center, geoTrfFactory);
            if (shape.SRID != utmSrid) {
                shape = shape.Clone();
                var geoTrf = geoTrfFactory.CreateProjector(shape.SRID, utmSrid, Mallas.Geocéntrica);
                shape.ChangeSRID(geoTrf);
            }
            return shape;

        }

        /// <summary>
        /// Calcula el área de una geometría expresadas en coordenadas proyectadas
        /// Si la geometría no tiene área, devuelve 0.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        public double Area(IGeometryShape geometry) {
            if (geometry == null || !HasArea(geometry)) {
                return 0;
            }

            // STArea is planar, so the projection to UTM must happen before this call.
            geometry = ChangeSridToUtm(geometry);
            return SqlTypes.ToSqlGeometry(geometry).STArea().Value;
        }

        private static bool HasArea(IGeometryShape geometry) {
            // Only polygons and multipolygons yield a nonzero area. Everything else returns 0
            // without projecting.
            return (geometry.Type == GeometryType.Polygon || geometry.Type == GeometryType.MultiPolygon) && !geometry.IsEmpty;
        }

        /// <summary>
        /// Calcula el perímetro de una geometría expresadas en coordenadas proyectadas
        /// Si la geometría no tiene perímetro, devuelve 0.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        public double Perimeter(IGeometryShape geometry) {
            if (geometry == null || !HasPerimeter(geometry)) {
                return 0;
            }

            geometry = ChangeSridToUtm(geometry);
            return SqlTypes.ToSqlGeometry(geometry).STLength().Value;
        }

        private static bool HasPerimeter(IGeometryShape geometry) {
            return geometry.Type != GeometryType.Point && geometry.Type != GeometryType.MultiPoint && geometry.Type != GeometryType.None && !geometry.IsEmpty;
        }

        /// <summary>
        /// Calcula la diferencia entre dos geometrías
        /// </summary>
        /// <param name="geometry1"></param>
        /// <param name="geometry2"></param>
        /// <returns></returns>
        public IGeometryShape Difference(IGeometryShape geometry1, IGeometryShape geometry2) {
            if (geometry1 == null || geometry1.IsEmpty || geometry2 == null || geometry2.IsEmpty) {
                // When either input is null or empty, geometry1 is returned as the same instance,
                // not a copy.
                return geometry1;
            }
            CheckSrid(geometry1, geometry2);
            var g1 = SqlTypes.ToSqlGeometry(geometry1);
            var g2 = SqlTypes.ToSqlGeometry(geometry2);
            var g3 = g1.STDifference(g2);
            // Overlay results can come back invalid. They are repaired so that later operations on
            // the returned shape do not fail.
            if (g3.STIsValid().IsFalse) {
                g3 = g3.MakeValid();
            }
            return SqlTypes.FromSqlGeometry(g3);
        }

        /// <summary>
        /// Calcula la unión entre dos geometrías
        /// </summary>
        /// <param name="geometry1"></param>
        /// <param name="geometry2"></param>
        /// <returns></returns>
        public IGeometryShape Union(IGeometryShape geometry1, IGeometryShape geometry2) {
            // Union with a null or empty side returns the other input as the same instance.
            if (geometry1 == null || geometry1.IsEmpty) {
                return geometry2;
            }
            if (geometry2 == null || geometry2.IsEmpty) {
                return geometry1;
            }
            CheckSrid(geometry1, geometry2);

            var g1 = SqlTypes.ToSqlGeometry(geometry1);
            var g2 = SqlTypes.ToSqlGeometry(geometry2);
            var g3 = g1.STUnion(g2);
            if (g3.STIsValid().IsFalse) {
                g3 = g3.MakeValid();
            }
            return SqlTypes.FromSqlGeometry(g3);
        }

        /// <summary>
        /// Calcula la intersección entre dos geometrías
        /// </summary>
        /// <param name="geometry1"></param>
        /// <param name="geometry2"></param>
        /// <returns></returns>
        public IGeometryShape Intersection(IGeometryShape geometry1, IGeometryShape geometry2) {
            if (geometry1 == null || geometry1.IsEmpty || geometry2 == null || geometry2.IsEmpty) {
                // Intersection returns null, not an empty geometry, when there is nothing to
                // intersect.
                return null;
            }
            CheckSrid(geometry1, geometry2);
            SqlServerTypes.SqlGeometry g1 = SqlTypes.ToSqlGeometry(geometry1);
            SqlServerTypes.SqlGeometry g2 = SqlTypes.ToSqlGeometry(geometry2);
            SqlServerTypes.SqlGeometry g3;

            // This catches shapes that are empty only after conversion, even though the
            // IGeometryShape check above passed.
            if (g1.STIsEmpty() || g2.STIsEmpty()) {
                return null;
            }

            g3 = g1.STIntersection(g2);
            if (g3.STIsValid().IsFalse) {
                g3 = g3.MakeValid();
            }
            return SqlTypes.FromSqlGeometry(g3);
        }



        /// <summary>
        /// Calcula el buffer de la geometría expresada en coordenadas proyectadas
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public IGeometryShape Buffer(IGeometryShape geometry, double distance) {
            if (geometry == null || geometry.IsEmpty) {
                return geometry;
            }

            // The buffer is built in UTM so that distance is in metres. The result is then
            // projected back to the input SRID.
            var utmSrid = SridInfo.GetUtmSRID(geometry.SRID, geometry.Box.Center, geoTrfFactory);
            var originalSrid = geometry.SRID;

            if (geometry.SRID != utmSrid) {
                geometry = geometry.Clone();
                var geoTrf = geoTrfFactory.CreateProjector(geometry.SRID, utmSrid, Mallas.Geocéntrica);
                geometry.ChangeSRID(geoTrf);
            }

            var g1 = SqlTypes.ToSqlGeometry(geometry);
            g1 = g1.STBuffer(distance);
            if (g1.STIsValid().IsFalse) {
                g1 = g1.MakeValid();
            }

            var result = SqlTypes.FromSqlGeometry(g1);

            // se cambia al primitivo
            if (originalSrid != utmSrid) {
                var geoTrf = geoTrfFactory.CreateProjector(utmSrid, originalSrid, Mallas.Geocéntrica);
                result.ChangeSRID(geoTrf);
            }

            return result;
        }

        /// <summary>
        /// Calcula el buffer de la geometría expresada en coordenadas proyectadas
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public IGeometryShape Buffer(IGeometryShape geometry, double distance, double tolerance) {
            if (geometry == null || geometry.IsEmpty) {
                return geometry;
            }

            var utmSrid = SridInfo.GetUtmSRID(geometry.SRID, geometry.Box.Center, geoTrfFactory);
            var originalSrid = geometry.SRID;

            if (geometry.SRID != utmSrid) {
                geometry = geometry.Clone();
                var geoTrf = geoTrfFactory.CreateProjector(geometry.SRID, utmSrid, Mallas.Geocéntrica);
                geometry.ChangeSRID(geoTrf);
            }

            var g1 = SqlTypes.ToSqlGeometry(geometry);
            // With relative set to false, the tolerance is an absolute distance in the same UTM
            // metres as distance.
            g1 = g1.BufferWithTolerance(distance, tolerance, relative: false);
            if (g1.STIsValid().IsFalse) {
                g1 = g1.MakeValid();
            }

            var result = SqlTypes.FromSqlGeometry(g1);

            // se cambia al primitivo
            if (originalSrid != utmSrid) {
                var geoTrf = geoTrfFactory.CreateProjector(utmSrid, originalSrid, Mallas.Geocéntrica);
                result.ChangeSRID(geoTrf);
            }

            return result;
        }

        /// <summary>
        /// Se comprueba para ver si son válidas haciendo export to wkt y de vuelta. En Sql Server no es necesario hacer nadapara generae si son validas o no.
        /// </summary>
        /// <param name="multiPolygon">Multipolygon que contiene</param>

        public void Check(DoubleMultiPolygon multiPolygon) { }

        /// <summary>
        /// Indica si la geometría es válida, es decir si el anillo exterior y los anillos interiores están bien 
        /// formados: no se cruzan, están encajados, correctamente orientados, ...
        /// </summary>
        /// <param name="geometry">Geometría sobre la que se jhace la comprobación</param>
        public bool IsValid(IGeometryShape geometry) {
            if (geometry == null || geometry.IsEmpty) {
                return false;
            }

            try {
                // Conversion failures also count as invalid, so this never throws for malformed
                // input.
                SqlBoolean valid = SqlTypes.ToSqlGeometry(geometry, false).STIsValid();
                return valid.IsTrue;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Hace válida la geometría si no lo es: comprueba si el anillo exterior contiene los interiores, 
        /// si los anillos interiores no se cruzan y están contenidos en el exterior, si los anillos están encajados,
        /// si están correctamente orientados, ...
        /// </summary>
        /// <param name="geometry">Geometría a analizar y corregir si procede</param>
        public IGeometryShape MakeValid(IGeometryShape geometry) {
            if (geometry == null || geometry.IsEmpty) {
                return geometry;
            }
            // The second argument passed here differs from the one used in IsValid. That
            // conversion produces the repaired geometry.
            return SqlTypes.FromSqlGeometry(SqlTypes.ToSqlGeometry(geometry, true));
        }

        /// <summary>
        /// Clipa la geometría con un rectángulo. Si no intersecan, devuelve nulo.
        /// </summary>
        /// <param name="dBox"></param>
        /// <param name="shape"></param>
        /// <returns>La geometría resultante</returns>
        public IGeometryShape Clip(DoubleBox dBox, IGeometryShape shape) {
            // Only single polygons are clipped. Any other geometry type is returned unchanged.
            if (shape is DoublePolygon) {
                return Clip(dBox, (DoublePolygon)shape);
            }
            return shape;
        }

        private DoublePolygon Clip(DoubleBox dBox, DoublePolygon dPolygon) {
            var result = new DoublePolygon(dPolygon.SRID);
            foreach (var ring in dPolygon) {
                var cRing = ClipDoubleLine(dBox, ring);
                // A ring needs more than 2 points to enclose any area.
                if (cRing != null && cRing.Count > 2) {
                    result.Add(cRing);
                }
            }
            // Null means no ring survived the clip, as the summary states.
            if (result.Count == 0) {
                return null;
            }
            return result;
        }

        // Recorta el anillo con el rectángulo
        private static DoubleLine ClipDoubleLine(DoubleBox dBox, DoubleLine ring) {
            var ringBox = ring.Box;
            // These are fast paths. A ring whose box misses the clip box is dropped, and a ring
            // whose box lies fully inside the clip box is returned unchanged.
            if (!dBox.Overlaps(ringBox)) {
                return null;
            }
            if (dBox.Contains(ringBox)) {
                return ring;
            }
            var point0 = new DoublePoint(dBox.XMin, dBox.YMin);
            var point1 = new DoublePoint(dBox.XMin, dBox.YMax);
            var point2 = new DoublePoint(dBox.XMax, dBox.YMax);
            var point3 = new DoublePoint(dBox.XMax, dBox.YMin);

            // The box corners are walked clockwise, starting at (XMin,YMin) and going up the left
            // side. This keeps the box interior on the right of every edge, which is what the
            // inside test in ClipDoubleMultiPoint expects.
            var points = new[] { point0, point1, point2, point3, point0 };
            ring = (DoubleLine)ring.Clone();

            for (int i = 0; i < points.Length - 1; i++) {
                ring = DoubleLineClip(ring, points[i], points[i + 1]);
                // Fewer than 3 points cannot form a ring, so the whole ring is discarded.
                if (ring == null || ring.GetPoints().Count < 3) {
                    return null;
                }
                // Asegurarse que cierra el poligono
                if (!ring[0].Equals(ring[ring.Count - 1])) {
                    ring.Add((DoublePoint)ring[0].Clone());
                }
            }
            return ring;
        }

        // Pasa un anillo por el recorta poligonos
        private static DoubleLine DoubleLineClip(DoubleLine ring, DoublePoint p0, DoublePoint p1) {
            var newPoints = ClipDoubleMultiPoint(ring, p1, p0);
            if (newPoints == null || newPoints.Count < 3) {
                return null;
            }
            ring.Clear();
            ring.AddRange(newPoints);
            return ring;
        }

        private static DoubleMultiPoint ClipDoubleMultiPoint(IList<DoublePoint> ring, DoublePoint p1, DoublePoint p0) {
            int i = 0, n = ring.Count;
            var c = ring[i];
            var edge0 = p1.X - p0.X;
            var edge1 = p1.Y - p0.Y;
            var t0 = p0.X - c.X;
            var t1 = p0.Y - c.Y;
            // This is the sign of the cross product of the clip edge p0→p1 and p0−c. A value of
            // zero or more means c is right of the edge or on it, and counts as inside. For a box
            // 0..10 and the edge (0,0)→(0,10), the point (−5,5) gives −5·0 − 5·10 = −50, which is
            // outside.
            var inside0 = t1 * edge0 - t0 * edge1 >= 0;
            var SRID = c.SRID;
            var points = new DoubleMultiPoint(SRID);
            // Each pass handles the segment c→p. The ring must be closed (first point equals last)
            // so that the closing segment is also clipped.
            while (++i < n) {
                var p = ring[i];
                var edge2 = p.X - c.X;
                var edge3 = p.Y - c.Y;
                var t2 = p0.X - p.X;
                var t3 = p0.Y - p.Y;
                var inside1 = t3 * edge0 - t2 * edge1 >= 0;
                // If both ends are inside, c is kept. If exactly one is inside, the crossing point
                // is added as well. If both are outside, nothing is added.
                if (inside0 & inside1) {
                    points.Add(c);
                } else if (inside0 | inside1) {
                    if (inside0) {
                        points.Add(c);
                    }
                    // t is where the segment meets the clip line, as a fraction of c→p. For
                    // c=(−5,5), p=(5,5) and the edge x=0, t = 0.5, which gives (0,5). d2 is zero
                    // only for a segment parallel to the edge, and then both ends fall on the same
                    // side, so this branch is not reached.
                    var d1 = edge1 * t0 - edge0 * t1;
                    var d2 = edge2 * edge1 - edge3 * edge0;
                    var t = d1 / d2;
                    var newPoint = new DoublePoint(SRID, c.X + t * edge2, c.Y + t * edge3);
                    points.Add(newPoint);
                }

                c = p;
                t0 = t2;
                t1 = t3;
                inside0 = inside1;
            }
            // Null means no point of the ring is on the inside of this edge.
            if (points.Count == 0) {
                return null;
            }
            return points;
        }

        private static void CheckSrid(IGeometryShape geometry1, IGeometryShape geometry2) {
            // Every binary operation requires matching SRIDs. No reprojection is attempted, so
            // callers must align the SRIDs first.
            if (geometry1.SRID != geometry2.SRID) {
                throw new Exception("El SRID de las geometrías es diferente");
            }
        }
    }
}
