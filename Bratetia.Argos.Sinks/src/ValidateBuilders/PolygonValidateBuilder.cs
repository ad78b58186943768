using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.ValidateBuilders
{
    /// <summary>
    /// This sink receives a valid polygon with some quality limitations, the limitations
    /// are related to topological aspects/validation aspects. The sink validates and
    /// recomposes the result.
    /// </summary>
    public class PolygonValidateBuilder : IGeometrySink
    {
        #region Fields
        /// <summary>
        /// One list per figure, each vertex held as {x, y, z, m}; the first figure is taken as the
        /// exterior ring.
        /// </summary>
        private List<List<double?[]>> anillos;
        private int originalSrid;
        /// <summary>
        /// Index of the figure now being filled; -1 until the first BeginFigure.
        /// </summary>
        private int iAnillo;
        #endregion

        #region IGeometrySink Implementation
        /// <summary>
        /// See <see cref="IGeometrySink.AddLine"/>.
        /// This sink accepts values from the SqlGeometryBuilder.AddLine method.
        /// </summary>
        public void AddLine(double x, double y, double? z, double? m)
        {
            // Relies on BeginFigure having run first; with iAnillo at -1 this indexer throws.
            List<double?[]> anillo = anillos[iAnillo];
            double?[] val = new double?[] { x, y, z, m };
            anillo.Add(val);
        }

        /// <summary>
        /// See <see cref="IGeometrySink.BeginFigure"/>.
        /// This sink accepts values from the SqlGeometryBuilder.BeginFigure method.
        /// </summary>
        public void BeginFigure(double x, double y, double? z, double? m)
        {
            iAnillo++;
            anillos.Add(new List<double?[]>());
            List<double?[]> anillo = anillos[iAnillo];
            double?[] val = new double?[] { x, y, z, m };
            anillo.Add(val);
        }

        /// <summary>
        /// See <see cref="IGeometrySink.BeginGeometry"/>.
        /// This sink only receives valid geometries so the 
        /// unique OpenGisGeometryTypes are POLYGON (March 2010).
        /// </summary>
        public void BeginGeometry(OpenGisGeometryType type)
        {
            // Multi-polygons and collections are refused; only one polygon is rebuilt per
            // instance.
            if (type != OpenGisGeometryType.Polygon)
                throw new ArgumentException("Only polygons supported", "type");
        }

        /// <summary>
        /// See <see cref="IGeometrySink.EndFigure"/>.
        /// </summary>
        public void EndFigure()
        {
        }

        /// <summary>
        ///  See <see cref="IGeometrySink.EndGeometry"/>.
        /// </summary>
        public void EndGeometry()
        {
        }

        /// <summary>
        /// SrId of the geometry.
        /// </summary>
        /// <param name="srid"></param>
        public void SetSrid(int srid)
        {
            this.originalSrid = srid;
        }


        #endregion
        #region Constructor
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public PolygonValidateBuilder()
        {
            this.anillos = new List<List<double?[]>>();
            this.iAnillo = -1;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns a valid <see cref="SqlGeometry"/> instance, this geometry is built from
        /// the data provided to the PolygonValidateBuilder sink.
        /// This geometry is valid.
        /// </summary>
        public SqlGeometry ConstructedGeometry
        {
            get
            {
                // Tests iAnillo, so this actually fires when no figure was received, whatever the
                // message says.
                if (iAnillo == -1)
                    throw new Exception("SetSrid expected");

                // The first ring alone, as a polygon, is the shell that the later rings are fitted
                // into.
                SqlGeometry exterior = CreatePolygon(anillos[0]);
                Dictionary<SqlGeometry, List<SqlGeometry>> finalPolList = new Dictionary<SqlGeometry, List<SqlGeometry>>();
                if (exterior.STIsValid())
                {
                    finalPolList.Add(exterior, new List<SqlGeometry>());
                }
                else
                {
                    // An invalid shell may split into several pieces once made valid; each polygon
                    // piece becomes its own shell, and lines or points are dropped.
                    foreach (SqlGeometry geo in ExtractOnlyPolygons(exterior.MakeValid()))
                    {
                        finalPolList.Add(geo, new List<SqlGeometry>());
                    }
                }
                List<SqlGeometry> interiores = new List<SqlGeometry>();
                // Every ring after the first is treated as a candidate hole and built as a polygon
                // of its own.
                for (int i = 1; i < anillos.Count; i++)
                {
                    try
                    {
                        SqlGeometry geometria = CreatePolygon(anillos[i]);
                        // Here only valid geometries.
                        if (!geometria.STIsEmpty() && geometria.STIsValid())
                        {
                            interiores.Add(geometria);
                        }
                        else
                        {
                            // Invalid or empty rings are repaired and only their polygon parts are
                            // kept.
                            foreach (SqlGeometry geo in ExtractOnlyPolygons(geometria.MakeValid()))
                            {
                                interiores.Add(geo);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                List<SqlGeometry> unmatch = new List<SqlGeometry>();
                for (int i = 0; i < interiores.Count; i++)
                {
                    SqlGeometry geometria = interiores[i];
                    bool matched = false;
                    // Each hole goes to the first shell that fully contains it, so it is never
                    // attached twice.
                    foreach (SqlGeometry polExterior in finalPolList.Keys)
                    {
                        if (polExterior.STContains(geometria))
                        {
                            finalPolList[polExterior].Add(geometria);
                            matched = true;
                            break;
                        }
                    }
                    if (!matched)
                    {
                        // A hole no shell contains stays a separate polygon in the output rather
                        // than being discarded.
                        unmatch.Add(geometria);
                    }
                }
                // Any unmatched ring forces a GeometryCollection instead of a MultiPolygon.
                bool geoCol = unmatch.Count > 0;
                // Aliases unmatch, so the rebuilt shells are appended after the unmatched rings in
                // the same list.
                List<SqlGeometry> pols = unmatch;
                foreach (SqlGeometry exteriorp in finalPolList.Keys)
                {
                    pols.Add(CreatePolygon(exteriorp, finalPolList[exteriorp]));
                }
                if (pols.Count == 1)
                {
                    if (!pols[0].STIsValid())
                        pols[0] = pols[0].MakeValid();
                    return pols[0];
                }
                else
                {
                    SqlGeometry result = MergePolygons(pols, geoCol).MakeValid();
                    // Unions the result with its own first point, which leaves the shape as it is
                    // but passes it through one more union.
                    return result.STUnion(result.STPointN(1));
                }
            }

        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Merges the polygons polls into a single geometry.
        /// </summary>
        /// <param name="pols">A list of <see cref="SqlGeometry"/>.</param>
        /// <param name="geoCol">If set to true it merges the polygons and geometry 
        /// collections too.</param>
        /// <returns>The resulting merge <see cref="SqlGeometry"/>.</returns>
        private SqlGeometry MergePolygons(List<SqlGeometry> pols, bool geoCol)
        {
            // A fresh builder for the merged shape; the parts are streamed in without their SRID
            // calls.
            SqlGeometryBuilder builder = new SqlGeometryBuilder();
            builder.SetSrid(originalSrid);
            if (!geoCol)
            {
                builder.BeginGeometry(OpenGisGeometryType.MultiPolygon);
            }
            else
            {
                builder.BeginGeometry(OpenGisGeometryType.GeometryCollection);
            }
            PartialGeometrySink sink = new PartialGeometrySink(
                EPartialSinkOption.OmitirSRID,
                builder);
            foreach (SqlGeometry sqlGeo in pols)
            {
                sqlGeo.Populate(sink);
            }
            builder.EndGeometry();

            return builder.ConstructedGeometry;
        }

        /// <summary>
        /// Creates a new polygons adding a list of interior rings.
        /// </summary>
        /// <param name="exterior">The exterior ring of the
        /// geometrt to create.</param>
        /// <param name="interiores">A list of inner rings.</param>
        /// <returns>A <see cref="SqlGeometry"/> created from the specified data.</returns>
        private SqlGeometry CreatePolygon(SqlGeometry exterior, List<SqlGeometry> interiores)
        {
            SqlGeometryBuilder builder = new SqlGeometryBuilder();
            builder.SetSrid(originalSrid);
            builder.BeginGeometry(OpenGisGeometryType.Polygon);
            // Geometry start and end are skipped so the shell and hole figures pass straight into
            // this one polygon; the shell must come first to become the exterior ring.
            PartialGeometrySink sink = new PartialGeometrySink(
                EPartialSinkOption.OmitirSRID | EPartialSinkOption.OmitirBeginGeo | EPartialSinkOption.OmitirEndGeo,
                builder);
            exterior.Populate(sink);
            foreach (SqlGeometry geo in interiores)
            {
                geo.Populate(sink);
            }
            builder.EndGeometry();
            return builder.ConstructedGeometry;
        }

        /// <summary>
        /// Extracts all polygons in a geometry wether this geometry is a single polygon
        /// a multipolygon or a geometry collection.
        /// </summary>
        /// <param name="geo">The geometry to extract the polygons.</param>
        /// <returns>An array of <see cref="SqlGeometry"/>.</returns>
        private IEnumerable<SqlGeometry> ExtractOnlyPolygons(SqlGeometry geo)
        {
            // Index is 1-based, as the STGeometryN method uses.
            for (int i = 1; i <= geo.STNumGeometries(); i++)
            {
                SqlGeometry geometryN = geo.STGeometryN(i);
                switch (geometryN.STGeometryType().ToString())
                {
                    case "Polygon":
                        yield return geometryN;
                        break;
                    case "MultiPolygon":
                    case "GeometryCollection":
                        // Nested multi-polygons and collections are flattened; any non-polygon
                        // member is skipped.
                        foreach (SqlGeometry geo2 in ExtractOnlyPolygons(geometryN))
                        {
                            yield return geo2;
                        }
                        break;
                }
            }

        }

        /// <summary>
        /// Builds a one-ring polygon from stored vertices; the casts assume x and y are never null.
        /// </summary>
        private SqlGeometry CreatePolygon(List<double?[]> anillo)
        {
            SqlGeometryBuilder builder;
            double?[] valores;
            int i;
            try
            {
                builder = new SqlGeometryBuilder();
                builder.SetSrid(originalSrid);
                builder.BeginGeometry(OpenGisGeometryType.Polygon);
                valores = anillo[0];
                builder.BeginFigure((double)valores[0], (double)valores[1], valores[2], valores[3]);
                for (i = 1; i < anillo.Count; i++)
                {
                    valores = anillo[i];
                    builder.AddLine((double)valores[0], (double)valores[1], valores[2], valores[3]);
                }
                builder.EndFigure();
                builder.EndGeometry();
                return builder.ConstructedGeometry;
            }
            catch (Exception)
            {
                // Any build failure, such as too few points or an open ring, yields an empty
                // polygon instead of an exception.
                builder = new SqlGeometryBuilder();
                builder.SetSrid(originalSrid);
                builder.BeginGeometry(OpenGisGeometryType.Polygon);
                builder.EndGeometry();
                return builder.ConstructedGeometry;
            }
        }
        #endregion
    }
}
