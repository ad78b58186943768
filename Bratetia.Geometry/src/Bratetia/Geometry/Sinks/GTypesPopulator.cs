using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Types;
using Indexing;

namespace Bratetia.Geometry.Sinks
{
    /// <summary>
    /// GTypePopulator serves as a bridge between GEOM types and SqlGeometry/Geography SqlServer types
    /// </summary>
    public class GTypesPopulator
    {
		private ErrorType errorType;
        /// <summary>
        /// This field method has no longer effect
        /// </summary>
        public bool UnionCheckOrientationRing = false;

        private object geomObject;
        private Microsoft.SqlServer.Types.IGeometrySink target;
        
        /// <summary>
        /// Creates a new GTypePopulator with a GArea object
        /// </summary>
        /// <param name="area">GEOM Area</param>
        public GTypesPopulator(GArea area)
        {
            this.geomObject = area;
        }
        
        /// <summary>
        /// Creates a new GTypePopulator with a GArea collection
        /// </summary>
        /// <param name="gac">GEOM area collection</param>
        public GTypesPopulator(GAreaCollection gac)
        {
            this.geomObject = gac;
        }

        /// <summary>
        /// Creates a new GTypePopulator with a GEOM line object
        /// </summary>
        /// <param name="line">GEOM Line</param>
        public GTypesPopulator(GLine line)
        {
            this.geomObject = line;
        }

        /// <summary>
        /// Creates a new GTypePopulator with a GEOM line collection
        /// </summary>
        /// <param name="glc">GEOM line collection</param>
        public GTypesPopulator(GLineCollection glc)
        {
            this.geomObject = glc;
        }

        /// <summary>
        /// Creates a new GTypePopulator with a XPoint
        /// </summary>
        /// <param name="point">GEOM Point</param>
        public GTypesPopulator(XPoint point)
        {
            this.geomObject = point;
        }

        /// <summary>
        /// Creates a new GTypePopulator with a arbitrary object
        /// </summary>
        /// <param name="geoObject">GEOM object</param>
        public GTypesPopulator(object geoObject)
        {
            this.geomObject = geoObject;
		}

		/// <summary>
		/// Type of error in respect to the geometry itself
		/// </summary>
		public ErrorType ErrorType
		{
			get { return this.errorType; }
		}

        /// <summary>
        /// Populates the given <see cref="IGeometrySink"/>implementation
        /// </summary>
        /// <param name="builder">IGeometrySink implementation where data is populated</param>
        public void Populate(IGeometrySink builder)
        {
            Populate(builder, true);
        }

        /// <summary>
        /// Populates the given <see cref="IGeometrySink"/>implementation
        /// </summary>
        /// <param name="builder">IGeometrySink implementation where data is populated</param>
        /// <param name="DoMakeValid">Whether areas are validated and made valid</param>
        public void Populate(IGeometrySink builder, bool DoMakeValid)
        {
            // When no SRID is given, 4230 is used, so callers that need another reference system
            // must use the three-argument overload.
            Populate(builder, 4230, DoMakeValid);
        }

        /// <summary>
        /// Populates the given <see cref="IGeometrySink"/>implementation
        /// </summary>
        /// <param name="builder">IGeometrySink implementation where data is populated</param>
        /// <param name="srid">Spatial reference identifier</param>
        /// <param name="DoMakeValid">Whether areas are validated and made valid</param>
        public void Populate(IGeometrySink builder, int srid, bool DoMakeValid)
        {
            this.target = builder;
            // GAreaCollection is tested before GArea; any other type, including null, ends in an
            // exception.
            if (geomObject is GAreaCollection)
                this.Populate_AreaC((GAreaCollection)geomObject, srid, DoMakeValid);
            else if (geomObject is GArea)
                this.Populate_Area((GArea)geomObject, srid, true, DoMakeValid);
            else if (geomObject is GLine)
                this.Populate_Line((GLine)geomObject, srid);
            else if (geomObject is XPoint)
                this.Populate_Point((XPoint)geomObject, srid);
            else if (geomObject is XPointCollection)
                this.Populate_PointC((XPointCollection)geomObject, srid);
            else if (geomObject is GLineCollection)
                this.Populate_LineC((GLineCollection)geomObject, srid);
            else
                throw new Exception(EmbeddedResources.dp(10384));
        }

        private void Populate_LineC(GLineCollection a, int srid)
        {
            this.target.SetSrid(srid);
            // Each segment becomes its own two-point LineString inside one MultiLineString, so an
            // empty collection still yields an empty MultiLineString.
            this.target.BeginGeometry(OpenGisGeometryType.MultiLineString);

            
            foreach (GLine lineOne in a)
            {
                this.target.BeginGeometry(OpenGisGeometryType.LineString);
                this.target.BeginFigure(lineOne.X1, lineOne.Y1, null, null);
                this.target.AddLine(lineOne.X2, lineOne.Y2, null, null);
                this.target.EndFigure();
                this.target.EndGeometry();
            }
            this.target.EndGeometry();
        }


        private void Populate_PointC(XPointCollection a, int srid)
        {
            this.target.SetSrid(srid);
            // An empty collection produces an empty MultiPoint rather than an error.
            this.target.BeginGeometry(OpenGisGeometryType.MultiPoint);

            foreach (XPoint pOne in a)
            {
                this.target.BeginGeometry(OpenGisGeometryType.Point);
                this.target.BeginFigure(pOne.X, pOne.Y, null, null);
                this.target.EndFigure();
                this.target.EndGeometry();
            }
            this.target.EndGeometry();
        }


        private void Populate_Line(GLine L, int srid)
        {
            this.target.SetSrid(srid);
            this.target.BeginGeometry(OpenGisGeometryType.LineString);
            // The first point opens the figure and the loop adds it again as the first AddLine, so
            // the first vertex appears twice in a row.
            this.target.BeginFigure(L[0].X, L[0].Y, null, null);

            foreach (XPoint pOne in L)
                this.target.AddLine(pOne.X, pOne.Y, null, null);

            this.target.EndFigure();
            this.target.EndGeometry();
        }

        private void Populate_AreaC(GAreaCollection areaC, int srid, bool DoMakeValid)
        {
            this.target.SetSrid(srid);
            // The SRID is set once on the MultiPolygon; member polygons are passed setSrid false
            // so they never call SetSrid again in the middle of the collection.
            this.target.BeginGeometry(OpenGisGeometryType.MultiPolygon);
            foreach (GArea area in areaC)
                this.Populate_Area(area, srid, false, DoMakeValid);
            this.target.EndGeometry();
        }

        private void Populate_Area(GArea a, int srid, bool setSrid, bool DoMakeValid)
        {
            // Without validation the rings go straight to the target, and any invalid or failing
            // ring surfaces as the target's own exception.
            if (DoMakeValid == false)
            {
                if (setSrid)
                    this.target.SetSrid(srid);
                this.target.BeginGeometry(OpenGisGeometryType.Polygon);
                foreach (GRing ring in a)
                    this.Populate_Ring(ring, this.target);

                this.target.EndGeometry();
            }
            else
            {
                SqlGeometry finalSG = null;
                try
                {
                    // With validation the polygon is first built in a separate SqlGeometryBuilder,
                    // so it can be checked and repaired before anything reaches the target.
                    SqlGeometryBuilder sgb = new SqlGeometryBuilder();
                    sgb.SetSrid(srid);
                    sgb.BeginGeometry(OpenGisGeometryType.Polygon);
                    foreach (GRing ring in a)
                        this.Populate_Ring(ring, sgb);
                    sgb.EndGeometry();
                    finalSG = sgb.ConstructedGeometry;
                    // errorType is overwritten on every call, so for a collection it reflects only
                    // the last area processed.
                    if (!finalSG.STIsValid())
                    {
                        // MakeValid can return a different type, such as a MultiPolygon or a
                        // GeometryCollection; inside a collection only its polygon parts reach the target.
                        finalSG = finalSG.MakeValid();
						errorType = Bratetia.Geometry.Sinks.ErrorType.MakeValid;
                    }
					else
						errorType = Bratetia.Geometry.Sinks.ErrorType.None;
                }
				catch (System.Exception exp)
				{
					// The message is classified before the fallback build, so the recorded reason
					// comes from the first failure and not from the second.
					this.errorType = ProcessException(exp);
                    #region Secondary polygon if exception was thrown
                    // The same rings are rebuilt through PolygonValidateBuilder; if this also
                    // throws, the exception escapes Populate.
                    PolygonValidateBuilder pgb = new PolygonValidateBuilder();
                    pgb.SetSrid(srid);
                    pgb.BeginGeometry(OpenGisGeometryType.Polygon);
                    foreach (GRing ring in a)
                        this.Populate_Ring(ring, pgb);
                    pgb.EndGeometry();
                    finalSG = pgb.ConstructedGeometry;
                    #endregion
                }

                // The finished geometry is replayed into the target; inside a collection its
                // SetSrid is swallowed so the SRID is not set again within the MultiPolygon.
                this.Populate_SGeometry(finalSG, setSrid);
            }
        }


		private ErrorType ProcessException(System.Exception exp)
		{
			// Matching is by message text, so any change to the wording of the thrown exception
			// turns these cases into Others.
			if (exp.Message.Contains(EmbeddedResources.dp(10469)))
				return Bratetia.Geometry.Sinks.ErrorType.DiferentInitialAndEndPoints;
			if (exp.Message.Contains(EmbeddedResources.dp(10480)))
				return Bratetia.Geometry.Sinks.ErrorType.NotEnoughtDiferentPoints;

			return Bratetia.Geometry.Sinks.ErrorType.Others;
		}

        private void Populate_SGeometry(SqlGeometry sg, bool setSrid) 
        {
            // The wrapper forwards every call except SetSrid, which passes through only when
            // setSrid is true.
            ConditionalSridSink sridSink = new ConditionalSridSink(this.target, setSrid);
            string type = sg.STGeometryType().Value;
            if (setSrid || type == "Polygon")
                sg.Populate(sridSink);
            else if (type == "MultiPolygon" || type == "GeometryCollection")
                for (int i = 1; i <= sg.STNumGeometries().Value; i++)
                    this.Populate_SGeometry(sg.STGeometryN(i), setSrid);
        }

        private void Populate_Ring(GRing orienting, IGeometrySink target)
        {
            // Rings with fewer than four points, or with fewer than three distinct points, are
            // skipped silently rather than reported.
            if (orienting.Count < 4 || !this.IsAdmisible(orienting))   // Count == 4 sucede en los anillos que únicamente contienen punto origen y punto inicial.
                                    // Estos anillos no son dibujables (anillo isla de un punto).
                                    // Sucede que debido a problemas de encaixe en los polígonos
                                    // Isla de un punto
                return;
            // The ring is walked backwards from the second-to-last point, reversing its
            // orientation; the closing point is left for EndFigure.
            target.BeginFigure(orienting[0].X, orienting[0].Y, null, null);
            for (int i = orienting.Count - 2; i > -1; i--)
                target.AddLine(orienting[i].X, orienting[i].Y, null, null);
            target.EndFigure();
        }

        private bool IsAdmisible(GRing a)
        {
            //IsAdmisible tantea la posibilidad de error en la forma directa intentando añadir a una colección de puntos.
            if (a.Count < 4)
                return false;

            // Distinct points are detected through XPoint equality and hashing, so duplicates
            // count only once.
            HashSet<XPoint> xList = new HashSet<XPoint>();
            foreach (XPoint xOne in a)
            {
                if (xList.Add(xOne))
                    if (xList.Count >= 3)  // Si tenemos en la lista más de tres elementos antes, le queda un punto repetido, p.e. 2 1 1 4 (existen antes 3 elementos
                        return true;
            }

            // Reached when the loop ends without returning; this also covers rings whose repeated
            // points leave fewer than three distinct ones.
            if (xList.Count >= 3)  // Hay anillos muy cortos que teniendo más de tres elementos no tienen tres elementos diferentes ¡¡Ojo!!, y por tanto este IF.
                return true;   // Iterando puntos repetidos..., no podemos incluir tampoco este anillo que supone un elemento degenerado

            return false;


        }


        private bool TryPopulate_Ring(GRing orienting)
        {
            try
            {
                this.Populate_Ring(orienting, this.target);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void Populate_Point(XPoint p, int srid)
        {
            this.target.SetSrid(srid);
            this.target.BeginGeometry(OpenGisGeometryType.Point);
            this.target.BeginFigure(p.X, p.Y, null, null);
            this.target.EndFigure();
            this.target.EndGeometry();
        }

        private static int solveSrid(int? srid) 
        {
            if(!srid.HasValue)
                srid = 4230;
            int response =  srid.Value;

            return response;
        }

        
    }
}

namespace Indexing
{
    /// <summary>
    /// This sink lets a geometry built with its own SRID be embedded inside an outer geometry whose
    /// SRID is already set.
    /// </summary>
    internal class ConditionalSridSink : IGeometrySink
    {
        /// <summary>
        /// The wrapped IGeometrySink object.
        /// </summary>
        private IGeometrySink stream;

        /// <summary>
        /// Whether SetSrid calls are forwarded to the wrapped object.
        /// </summary>
        private bool setSrid;

        /// <summary>
        /// Constructor setting setSrid to false.
        /// </summary>
        internal ConditionalSridSink(IGeometrySink previousStream)
            : this(previousStream, false)
        {
        }

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="previousStream">The wrapped IGeometrySink object.</param>
        /// <param name="setSrid">Whether SetSrid calls are forwarded to the wrapped object.</param>
        internal ConditionalSridSink(IGeometrySink previousStream, bool setSrid)
        {
            this.stream = previousStream;
            this.setSrid = setSrid;
        }

        public void AddLine(double x, double y, double? z, double? m)
        {
            this.stream.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            this.stream.BeginFigure(x, y, z, m);
        }

        public void BeginGeometry(Microsoft.SqlServer.Types.OpenGisGeometryType type)
        {
            this.stream.BeginGeometry(type);
        }

        public void EndFigure()
        {
            this.stream.EndFigure();
        }

        public void EndGeometry()
        {
            this.stream.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            if (this.setSrid)
                this.stream.SetSrid(srid);
        }

    }
}
