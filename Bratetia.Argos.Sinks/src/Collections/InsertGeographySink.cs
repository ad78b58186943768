using System;
using Microsoft.SqlServer.Types;
using System.Data.SqlTypes;

namespace Bratetia.Argos.Sinks.Collections
{
    /// <summary>
    /// This sink allows to append a <see cref="SqlGeography"/> to an existing one,
    /// this geography must be a collection and the geography to append
    /// (the one provided in this class) must be a single geometry (LINESTRING, POINT
    /// or POLYGON), the new geography is inserted at the specified index.
    /// </summary>
    public class InsertGeographySink : IGeographySink
    {
        /// <summary>
        /// Receives the rebuilt stream; the inserted shape is spliced into it without its own SRID
        /// call.
        /// </summary>
        private IGeographySink targetSink;
        private SqlGeography geo2insert;
        private int index2Insert;
        /// <summary>
        /// Zero-based position of the current top-level member; -1 until the first member begins.
        /// </summary>
        private int geometryIndex;
        /// <summary>
        /// Nesting level of the incoming stream: -1 outside, 0 for the collection itself, 1 for its
        /// members.
        /// </summary>
        private int profundidad;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="geographyToInsert">The geography to insert.</param>
        /// <param name="insertAt">The index to position the specified geography.</param>
        /// <param name="target">The sink that will receive the modified geography.</param>
        public InsertGeographySink(SqlGeography geographyToInsert, int insertAt, IGeographySink target)
        {
            // Only the lower bound can be checked here; the upper bound is checked in EndGeography
            // once the member count is known.
            if (insertAt < 0)
                throw new IndexOutOfRangeException("insertAt");
            this.targetSink = target;
            this.geo2insert = geographyToInsert;
            this.index2Insert = insertAt;
            this.geometryIndex = -1;
            this.profundidad = -1;
        }

        #region IGeographySink Implementation

        /// <summary>
        /// See <see cref="IGeographySink.AddLine"/>.
        /// </summary>
        public void AddLine(double latitude, double longitude, double? z, double? m)
        {
            targetSink.AddLine(latitude, longitude, z, m);
        }

        /// <summary>
        /// See <see cref="IGeographySink.BeginFigure"/>
        /// </summary>
        public void BeginFigure(double latitude, double longitude, double? z, double? m)
        {
            targetSink.BeginFigure(latitude, longitude, z, m);
        }

        /// <summary>
        /// See <see cref="IGeographySink.BeginGeography"/>.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// if the target geography does not match with the postion at to insert the geometry.
        /// </exception>
        public void BeginGeography(OpenGisGeographyType type)
        {
            // Depth is raised before the switch, so case 0 is the outer collection and case 1 a
            // direct member.
            profundidad++;
            switch (profundidad)
            {
                case 0:
                    // A GeometryCollection target passes with no type check, so any single shape
                    // may be inserted into it.
                    switch (type)
                    {
                        case OpenGisGeographyType.Point:
                        case OpenGisGeographyType.LineString:
                        case OpenGisGeographyType.Polygon:
                            throw new ArgumentException("Target Geography must be a COLLECTION");

                        case OpenGisGeographyType.MultiPoint:
                            // Compares the type name as text, so a MultiPoint target accepts only
                            // a plain Point, not another MultiPoint.
                            if (geo2insert.STGeometryType().ToString() != "Point")
                            {
                                throw new ArgumentException("Inserted Geography must be a POINT");
                            }
                            break;
                        case OpenGisGeographyType.MultiLineString:
                            if (geo2insert.STGeometryType().ToString() != "LineString")
                            {
                                throw new ArgumentException("Inserted Geography must be a LINESTRING");
                            }
                            break;
                        case OpenGisGeographyType.MultiPolygon:
                            if (geo2insert.STGeometryType().ToString() != "Polygon")
                            {
                                throw new ArgumentException("Inserted Geography must be a POLYGON");
                            }
                            break;
                    }
                    break;
                case 1:
                    // Counts only direct members; deeper levels never reach case 1 and never
                    // advance the index.
                    geometryIndex++;
                    if (geometryIndex == index2Insert)
                    {
                        // The SRID call is skipped because the target already received one for the
                        // outer collection.
                        PartialGeographySink sink = new PartialGeographySink(EPartialSinkOption.OmitirSRID, targetSink);
                        // The new shape is streamed before the member at that position begins, so
                        // it takes index insertAt and later members shift by one.
                        geo2insert.Populate(sink);
                    }
                    break;
            }
            targetSink.BeginGeography(type);
        }

        /// <summary>
        /// See <see cref="IGeographySink.EndFigure"/>.
        /// </summary>
        public void EndFigure()
        {
            targetSink.EndFigure();
        }

        /// <summary>
        /// See <see cref="IGeographySink.EndGeography"/>.
        /// </summary>
        /// <exception cref="IndexOutOfRangeException">
        /// if the index you have provided refers to a non available position.
        /// </exception>
        public void EndGeography()
        {
            profundidad--;
            // Back at -1 means the outer collection is closing, so geometryIndex + 1 equals the
            // member count.
            if (profundidad == -1)
            {
                // Example: three members give geometryIndex 2, so insertAt 3 appends and insertAt
                // 4 throws.
                if (index2Insert > geometryIndex + 1)
                {
                    throw new IndexOutOfRangeException("insertAt");
                }
                // Appending at the end happens here, before the collection's own EndGeography is
                // forwarded.
                if (index2Insert == geometryIndex + 1)
                {
                    PartialGeographySink sink = new PartialGeographySink(EPartialSinkOption.OmitirSRID, targetSink);
                    geo2insert.Populate(sink);
                }

            }
            targetSink.EndGeography();
        }

        /// <summary>
        /// See <see cref="IGeographySink.SetSrid"/>.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// if the specified SRID does not match with the SRID of the geography to insert.
        /// </exception>
        public void SetSrid(int srid)
        {
            // The target and the inserted shape must share one SRID, since the inserted one is
            // streamed without its own.
            if (geo2insert.STSrid != srid)
            {
                throw new ArgumentException("SRID does not match");
            }
            targetSink.SetSrid(srid);
        }

        #endregion
    }
}
