/*
 * Inserts one extra geometry into a streamed collection at a given child position and passes every
 * other call to the target sink unchanged. A depth counter tracks nesting. At depth 0 the
 * collection type is checked against the inserted geometry. At depth 1 each direct child is
 * counted, and the new geometry is streamed in front of the child whose index equals the requested
 * position. When the collection closes, the geometry is appended if the position equals the child
 * count. SetSrid must match the inserted geometry's SRID.
 */
using System;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Collections
{
    public class InsertGeometrySink: IGeometrySink
    {
        private IGeometrySink targetSink;
        private SqlGeometry geo2insert;
        private int index2Insert;
        /// <summary>
        /// Index of the current direct child of the collection. It stays -1 for an empty
        /// collection, so only position 0 is then accepted, as an append.
        /// </summary>
        private int geometryIndex;
        /// <summary>
        /// Nesting depth: -1 outside any geometry, 0 inside the top-level collection, 1 inside one
        /// of its children.
        /// </summary>
        private int profundidad;

        public InsertGeometrySink(SqlGeometry geometryToInsert, int insertAt, IGeometrySink target)
        {
            if (insertAt < 0)
                throw new IndexOutOfRangeException("insertAt");
            targetSink = target;
            geo2insert = geometryToInsert;
            index2Insert = insertAt;
            geometryIndex = -1;
            profundidad = -1;
        }
        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            targetSink.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            targetSink.BeginFigure(x, y, z, m);
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            profundidad++;
            switch (profundidad)
            {
                case 0:
                    // Single geometries are rejected as the outer type, and a Multi type needs a
                    // matching inserted type; other types, such as GeometryCollection, accept any
                    // inserted geometry.
                    switch (type)
                    {
                        case OpenGisGeometryType.Point:
                        case OpenGisGeometryType.LineString:
                        case OpenGisGeometryType.Polygon:
                            throw new ArgumentException("Target Geometry must be a COLLECTION");
                        case OpenGisGeometryType.MultiPoint:
                            if (geo2insert.STGeometryType().ToString() != "Point")
                                throw new ArgumentException("Inserted Geometry must be a POINT");
                            break;
                        case OpenGisGeometryType.MultiLineString:
                            if (geo2insert.STGeometryType().ToString() != "LineString")
                                throw new ArgumentException("Inserted Geometry must be a LINESTRING");
                            break;
                        case OpenGisGeometryType.MultiPolygon:
                            if (geo2insert.STGeometryType().ToString() != "Polygon")
                                throw new ArgumentException("Inserted Geometry must be a POLYGON");
                            break;
                        default:
                            break;
                    }
                    break;
                case 1:
                    geometryIndex++;
                    // The inserted geometry is written to the target before this child's
                    // BeginGeometry is forwarded, so it takes this child's place and the rest
                    // shift up; e.g. insertAt 1 over children A,B,C gives A,new,B,C.
                    if (geometryIndex == index2Insert)
                    {
                        // The wrapper writes straight into targetSink, so the inserted geometry's
                        // events never pass back through this sink and leave profundidad and
                        // geometryIndex unchanged.
                        PartialGeometrySink geoSink = new PartialGeometrySink(EPartialSinkOption.OmitirSRID, targetSink);
                        geo2insert.Populate(geoSink);
                    }
                    break;
                default:
                    break;
            }

            targetSink.BeginGeometry(type);
        }

        public void EndFigure()
        {
                targetSink.EndFigure();
        }

        public void EndGeometry()
        {
            profundidad--;
            if (profundidad == -1) //Salimos de la geometria
            {
                // A position equal to the child count appends: with 3 children geometryIndex is 2,
                // so insertAt 3 appends and insertAt 4 throws. This runs before the target sees
                // the closing EndGeometry, so the appended geometry stays inside the collection.
                if (index2Insert > geometryIndex + 1)
                    throw new IndexOutOfRangeException("insertAt");
                else
                    if(index2Insert == geometryIndex + 1)
                    {
                        PartialGeometrySink geoSink = new PartialGeometrySink(EPartialSinkOption.OmitirSRID, targetSink);
                        geo2insert.Populate(geoSink);
                    }
            }
            targetSink.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            if ((geo2insert.STSrid != srid))
                throw new ArgumentException("SRID does not match");
            targetSink.SetSrid(srid);
        }

        #endregion
    }
}
