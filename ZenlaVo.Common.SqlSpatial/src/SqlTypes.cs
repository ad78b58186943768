/*
 * Converts shapes between the project's double-based geometry types and SQL Server's SqlGeometry,
 * in both directions. Going out, ToSqlGeometry and ToValidSqlGeometry build a SqlGeometryBuilder
 * and pass it to PopulateSql, which sends the SRID first and then nested geometry and figure
 * calls; the result can then be checked with STIsValid and repaired with MakeValid. Coming back,
 * FromSqlGeometry reads the SRID and the type name and hands off to the Get readers, which walk
 * points, rings and members through SQL Server's 1-based indices. Geometry collections pass each
 * member back through FromSqlGeometry and merge the results into one multi-shape.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.SqlSpatial
{
    /// <summary>
    /// Clase estática que contiene métodos para transformación
    /// de la clases ZenlaVo.Common.Types.Geometry a clases
    /// Microsoft.SqlServer.Types.
    /// </summary>
    public static class SqlTypes
    {
        /// <summary>
        /// Convierte un objeto <see cref="Geometry.IGeometryShape" /> a 
        /// un objeto del host de SQL
        /// </summary>
        /// <param name="shape">Objeto geometría que se quiere convertir</param>
        /// <returns>Resultado de la transfrom</returns>
        public static SqlGeometry ToSqlGeometry(IGeometryShape shape)
        {
            // Passes true for checkAndMakeValid, so a geometry that fails STIsValid comes back as
            // the result of MakeValid.
            return ToSqlGeometry(shape, true);
        }

        /// <summary>
        /// Convierte un objeto <see cref="Geometry.IGeometryShape" /> a 
        /// un objeto del host de SQL y toma la decisión de validarlo
        /// y forzar su validación
        /// </summary>
        /// <param name="shape">Objeto geometría que se quiere convertir</param>
        /// <param name="checkAndMakeValid">Indica si se debe chequear y forzar a
        /// que la geometría sea valida</param>
        /// <returns>Resultado de la transfom</returns>
        public static SqlGeometry ToSqlGeometry(
            IGeometryShape shape,
            bool checkAndMakeValid)
        {
            var result = BuildSqlGeometry(shape);
            if (checkAndMakeValid)
            {
                // IsFalse is true only for a definite false, so a null SqlBoolean from STIsValid
                // leaves the geometry as built.
                if (result.STIsValid().IsFalse) result = result.MakeValid();
            }
            return result;
        }

        /// <summary>
        /// Always validates, like the overload above, and reports through wasInvalid whether
        /// MakeValid replaced the built geometry, so the caller can tell a repaired shape from one
        /// that was valid as built.
        /// </summary>
        public static SqlGeometry ToValidSqlGeometry(
            IGeometryShape shape, 
            out bool wasInvalid)
        {
            var result = BuildSqlGeometry(shape);
            wasInvalid = result.STIsValid().IsFalse;
            if (wasInvalid) result = result.MakeValid();
            return result;
        }

        #region Internal

        /// <summary>
        /// A new builder is used for each call; ConstructedGeometry is read only after PopulateSql
        /// has closed its outermost BeginGeometry with EndGeometry.
        /// </summary>
        private static SqlGeometry BuildSqlGeometry(IGeometryShape shape)
        {
            var sqlBuilder = new SqlGeometryBuilder();
            PopulateSql(sqlBuilder, shape);
            return sqlBuilder.ConstructedGeometry;
        }

        #endregion

        /// <summary>
        /// Obtiene la geometría de tipo <see cref="Geometry.IGeometryShape" />
        /// </summary>
        /// <param name="geom">Geometria original en Sql (Com)</param>
        /// <returns>Geometría de tipo <see cref="Geometry.IGeometryShape" /></returns>
        public static IGeometryShape FromSqlGeometry(SqlGeometry geom)
        {
            // Null or empty input yields null, not an empty shape. Inside a collection this makes
            // an empty member a null list entry.
            if (geom == null || geom.STIsEmpty().IsTrue) return null;

            var srid = geom.STSrid.Value;
            // The type name is upper-cased, so the comparisons below do not depend on the casing
            // SQL Server returns.
            var type = geom.STGeometryType().Value.ToUpper();
            
            if (type == "POINT")
            {
                return GetPoint(srid, geom);
            }
            if (type == "LINESTRING")
            {
                return GetLine(srid, geom);
            }
            if (type == "POLYGON")
            {
                return GetPolygon(srid, geom);
            }
            if (type == "MULTIPOINT")
            {
                return GetMultiPoint(geom, srid);
            }
            if (type == "MULTILINESTRING")
            {
                return GetMultiLine(geom, srid);
            }
            if (type == "MULTIPOLYGON")
            {
                return GetMultiPolygon(geom, srid);
            }
            if (type == "GEOMETRYCOLLECTION")
            {
                // Members are converted by recursion, so a nested collection has already been
                // reduced to a single shape, or to null, by these same rules.
                var list = GetCollection(geom);
                if (list == null || list.Count == 0) 
                    return null;
                else if (list.Count == 1) 
                    return list[0];
                else
                {
                    // Members are grouped by their Type into three multi-shapes. Only Point, Line
                    // and Polygon members are added, and null entries from empty members are
                    // skipped.
                    var multiPoint = new DoubleMultiPoint(srid);
                    var multiLine = new DoubleMultiLine(srid);
                    var multiPolygon = new DoubleMultiPolygon(srid);
                    foreach (var item in list)
                    {
                        if (item == null) continue;
                        if (item.Type == GeometryType.Point) 
                            multiPoint.Add((DoublePoint)item);
                        else if (item.Type == GeometryType.Line) 
                            multiLine.Add((DoubleLine)item);
                        else if (item.Type == GeometryType.Polygon) 
                            multiPolygon.Add((DoublePolygon)item);
                    }
                    // Only one group is returned, chosen in the order polygon, line, point. For
                    // example, a collection of two points and one polygon returns a multipolygon
                    // that holds just the polygon.
                    if (multiPolygon.Count > 0) return multiPolygon;
                    if (multiLine.Count > 0) return multiLine;
                    if (multiPoint.Count > 0) return multiPoint;
                    return null;
                }
            }

            // Any other type name reported by STGeometryType ends here.
            throw new ArgumentException("Tipo de geometría no soportada");
        }

        /// <summary>
        /// The SRID is set once on the sink before anything else, and nested members do not set it
        /// again. The sink receives the whole call sequence, so any IGeometrySink110 can be fed,
        /// not only the builder.
        /// </summary>
        public static void PopulateSql(
            IGeometrySink110 outputSink, 
            IGeometryShape shape)
        {
            outputSink.SetSrid(shape.SRID);

            // Single shapes open and close their own geometry. Each multi branch wraps its members
            // in an outer MultiPoint, MultiLineString or MultiPolygon geometry, so every member
            // becomes a nested geometry inside it.
            if (shape is DoublePoint)
                AddPoint(outputSink, (DoublePoint)shape);
            else if (shape is DoubleLine)
                AddLine(outputSink, (DoubleLine)shape);
            else if (shape is DoublePolygon)
                AddPolygon(outputSink, (DoublePolygon)shape);
            else if (shape is DoubleMultiPoint)
            {
                outputSink.BeginGeometry(OpenGisGeometryType.MultiPoint);
                foreach (var item in (DoubleMultiPoint)shape)
                {
                    AddPoint(outputSink, item);
                }
                outputSink.EndGeometry();
            }
            else if (shape is DoubleMultiLine)
            {
                outputSink.BeginGeometry(OpenGisGeometryType.MultiLineString);
                foreach (var item in (DoubleMultiLine)shape)
                {
                    AddLine(outputSink, item);
                }
                outputSink.EndGeometry();
            }
            else if (shape is DoubleMultiPolygon)
            {
                outputSink.BeginGeometry(OpenGisGeometryType.MultiPolygon);
                foreach (var item in (DoubleMultiPolygon)shape)
                {
                    AddPolygon(outputSink, item);
                }
                outputSink.EndGeometry();
            }
            else throw new Exception("Tipo de geometría no soportada.");
        }

        private static void AddPoint(
            IGeometrySink110 outputSink, 
            DoublePoint point)
        {
            outputSink.BeginGeometry(OpenGisGeometryType.Point);

            // When the point lacks Z or M, null is passed in that place, so the sink gets a point
            // without that ordinate.
            var z = GetZ(point);
            var m = GetM(point);

            // A point is written as one figure with a single vertex and no added lines.
            outputSink.BeginFigure(point.X, point.Y, z, m);
            outputSink.EndFigure();

            outputSink.EndGeometry();
        }

        private static double? GetM(DoublePoint point)
        {
            return point.HasM ? (double?)point.M : null;
        }

        private static double? GetZ(DoublePoint point)
        {
            return point.HasZ ? (double?)point.Z : null;
        }

        private static void AddLine(
            IGeometrySink110 outputSink, 
            DoubleLine line)
        {
            outputSink.BeginGeometry(OpenGisGeometryType.LineString);
            // closeLine is false, so a linestring keeps its vertices exactly as given, open or
            // closed.
            AddLine(outputSink, line, false);
            outputSink.EndGeometry();
        }

        private static void AddPolygon(
            IGeometrySink110 outputSink,
            DoublePolygon polygon)
        {
            outputSink.BeginGeometry(OpenGisGeometryType.Polygon);
            // Each line of the polygon becomes one figure (ring), written in the polygon's own
            // order. GetPolygon adds the exterior ring first and then the interior rings.
            foreach (var item in polygon)
            {
                AddLine(outputSink, item, true);
            }
            outputSink.EndGeometry();
        }

        private static void AddLine(
            IGeometrySink110 outputSink,
            DoubleLine line, 
            bool closeLine)
        {
            // The first vertex opens the figure and stays in pPrev as the ring's start point for
            // the closing check below.
            var pPrev = line[0];

            var z = GetZ(pPrev);
            var m = GetM(pPrev);
            outputSink.BeginFigure(pPrev.X, pPrev.Y, z, m);
            
            for (var i = 1; i < line.Count; i++)
            {
                var p = line[i];
                z = GetZ(p);
                m = GetM(p);
                outputSink.AddLine(p.X, p.Y, z, m);
            }

            // The check compares only X and Y. For example, the ring (0,0),(1,0),(1,1) gets (0,0)
            // appended. The appended vertex reuses z and m from the loop, so it carries the last
            // vertex's Z and M, not the first's.
            if (closeLine && 
                (pPrev.X != line[line.Count - 1].X || 
                 pPrev.Y != line[line.Count - 1].Y))
            {
                outputSink.AddLine(pPrev.X, pPrev.Y, z, m);
            }

            outputSink.EndFigure();
        }

        private static DoublePoint GetPoint(
            int srid,
            SqlGeometry geom)
        {
            // Z and M are copied only when the SqlGeometry has them, so a 2D source leaves them
            // unset on the DoublePoint.
            var result = new DoublePoint(srid, geom.STX.Value, geom.STY.Value);
            if (geom.HasZ) result.Z = geom.Z.Value;
            if (geom.HasM) result.M = geom.M.Value;
            return result;
        }

        private static DoubleLine GetLine(
            int srid,
            SqlGeometry geom)
        {
            var result = new DoubleLine(srid);
            var numPoints = geom.STNumPoints().Value;
            for (var i = 1; i <= numPoints; ++i)
            {
                // STPointN is 1-based, so i runs from 1 to numPoints inclusive. Vertices get SRID
                // 0, and only the line itself carries srid.
                var p = GetPoint(0, geom.STPointN(i));
                result.Add(p);
            }
            return result;
        }

        private static DoublePolygon GetPolygon(
            int srid,
            SqlGeometry geom)
        {
            var result = new DoublePolygon(srid);

            // Rings are read with SRID 0, and only the polygon carries srid. The exterior ring is
            // added first, which is the order AddPolygon writes back.
            var ext = GetLine(0, geom.STExteriorRing());
            result.Add(ext);

            // STInteriorRingN is also 1-based, so i runs from 1 to numInterior inclusive.
            var numInterior = geom.STNumInteriorRing().Value;
            for (var i = 1; i <= numInterior; ++i)
            {
                var p = GetLine(0, geom.STInteriorRingN(i));
                result.Add(p);
            }

            return result;
        }

        private static IGeometryShape GetMultiPoint(
            SqlGeometry geom,
            int srid)
        {
            var result = new DoubleMultiPoint(srid);
            var numGeom = geom.STNumGeometries().Value;
            for (var i = 1; i <= numGeom; ++i)
            {
                // Unlike line vertices, member points get the multipoint's SRID.
                DoublePoint p = GetPoint(srid, geom.STGeometryN(i));
                result.Add(p);
            }
            return result;
        }
        private static IGeometryShape GetMultiLine(
            SqlGeometry geom,
            int srid)
        {
            var result = new DoubleMultiLine(srid);
            var numGeom = geom.STNumGeometries().Value;
            for (var i = 1; i <= numGeom; ++i)
            {
                // Each member line gets srid, while GetLine gives its vertices SRID 0.
                var l = GetLine(srid, geom.STGeometryN(i));
                result.Add(l);
            }
            return result;
        }
        private static IGeometryShape GetMultiPolygon(
            SqlGeometry geom,
            int srid)
        {
            var result = new DoubleMultiPolygon(srid);
            var numGeom = geom.STNumGeometries().Value;
            for (var i = 1; i <= numGeom; ++i)
            {
                // Each member polygon gets srid, while its rings and their vertices are read with
                // SRID 0.
                var pl = GetPolygon(srid, geom.STGeometryN(i));
                result.Add(pl);
            }
            return result;
        }

        private static List<IGeometryShape> GetCollection(SqlGeometry geom)
        {
            var result = new List<IGeometryShape>();
            var numGeom = geom.STNumGeometries().Value;
            for (var i = 1; i <= numGeom; ++i)
            {
                // Members go through FromSqlGeometry, so each takes its SRID from its own STSrid.
                // An empty member adds a null entry instead of being skipped.
                var s = FromSqlGeometry(geom.STGeometryN(i));
                result.Add(s);
            }
            return result;
        }
    }
}
