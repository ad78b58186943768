using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Transformations
{
    /// <summary>
    /// Esta clase que implementa el interfaz IGeometrySink comprueba una a una las coordenadas
    /// del origen Original con respecto a las demás coordenadas de la geometría. Para aquellos segmentos
    /// que disten más que la tolerancia declarada, se calcula la proyección del punto sobre el segmento y
    /// se añade a través de un punto nuevo más tarde a la geometría original.
    /// 
    /// Si el origen Original tiene huecos interiores, también se comprueban los puntos anteriores para todos
    /// los anillos. De esta manera:
    ///           
    ///           Original:      
    ///           0表表当
    ///           弛       弛
    ///           弛   0表表当
    ///           弛   弛   弛
    ///           津表拖   弛
    ///              弛     弛
    ///              津表表表拖
    ///           
    ///           Previa a genPuntos:   新
    ///                                  弛
    ///           0表表当               0表当
    ///           弛       弛               弛
    ///           弛   0表表当           弛   弛
    ///           弛   弛   弛           弛   弛
    ///           津表拖   弛           津表拖   弛
    ///              弛     弛              弛     弛
    ///              津表表表拖               0表表表拖
    ///           
    ///           Se consideran los dos puntos que delimitan los segmentos para evitar que a dos puntos sucesivos
    ///           se les añada el mismo punto por estar a tolerancias contrarias.
    /// </summary>
    public class AddProjectedPointsSink: IGeometrySink
    {
        #region Variable declaration
        private SqlGeometry original;
        private SqlGeometry constructed;
        private Bratetia.Argos.Sinks.Transformations.Dock.GetProjectingPointsSink prPntSink;
        private double tolerance;
        #endregion

        #region Constructors
        /// <summary>
        /// Only polygons are accepted. The original is also handed to the collector whose Points
        /// and AllPopulated drive the construction.
        /// </summary>
        public AddProjectedPointsSink(SqlGeometry Original, double Tolerance)
        {
            this.original = Original;
            this.tolerance = Tolerance;
            if (original.STGeometryType().ToString() != "Polygon")
                throw new NotSupportedException("Original geometry must be a Polygon");
            this.prPntSink = new Bratetia.Argos.Sinks.Transformations.Dock.GetProjectingPointsSink(original);
        }
        #endregion

        #region Property Members
        /// <summary>
        /// Built on first read and then cached. After that, SetSrid throws, so all shapes must be
        /// streamed in before this is read.
        /// </summary>
        public SqlGeometry ConstructedGeometry
        {
            get
            {
                if (constructed == null)
                    this.constructed = GetConstructedGeometry();
                return constructed;
            }
        }
        #endregion

        #region General Methods
        private SqlGeometry GetConstructedGeometry()
        {
            SqlGeometryBuilder builder;
            SqlGeometry segment;
            builder = new SqlGeometryBuilder();
            // Taken once and used for every ring.
            SqlGeometry allP = prPntSink.AllPopulated;
            builder.SetSrid(original.STSrid.Value);
            builder.BeginGeometry(OpenGisGeometryType.Polygon);
            // Ring 0 is the exterior. STInteriorRingN is 1-based, so i numbers the interior rings
            // directly.
            for (int i = 0; i < original.STNumInteriorRing() + 1; i++)
            {
                List<Vector> vList;
                List<SqlGeometry> Puntos;
                double distance;
                double[] newPoint;
                double newDist;
                Dictionary<int, SortedList<double, double[]>> Dictionary;
                SortedList<double, double[]> insertList;
                Puntos = prPntSink.Points[i];
                // A ring with no candidate points is copied unchanged.
                if (Puntos.Count == 0)
                {
                    SqlGeometry anillo = (i == 0) ? original.STExteriorRing() : original.STInteriorRingN(i);
                    PartialGeometrySink psink = new PartialGeometrySink(EPartialSinkOption.OmitirSRID | EPartialSinkOption.OmitirBeginGeo | EPartialSinkOption.OmitirEndGeo, builder);
                    anillo.Populate(psink);
                }
                else
                {
                    VectorizeSink newSink = new VectorizeSink();
                    if (i == 0)
                        original.STExteriorRing().Populate(newSink);
                    else
                        original.STInteriorRingN(i).Populate(newSink);
                    vList = newSink.Vectores;
                    Dictionary = new Dictionary<int, SortedList<double, double[]>>();
                    // For each segment, collect the projections to insert, ordered by their
                    // distance from the segment's start.
                    for (int vIndex = 0; vIndex < vList.Count; vIndex++)
                    {
                        Vector v = vList[vIndex];
                        insertList = new SortedList<double, double[]>();
                        foreach (SqlGeometry P in Puntos)
                        {
                            distance = (double)(P.STDistance(v.V));
                            // The tolerance bound is inclusive.
                            if (distance <= tolerance)
                            {
                                newPoint = v.PointProjection(P, distance);
                                // A null projection is skipped.
                                if (newPoint != null)
                                {
                                    // Builds the connector from the projection to the candidate
                                    // point. The projection is kept only when both
                                    // SegmentOnlyTouchGeometry checks pass, one against all
                                    // populated shapes and one against the original.
                                    SqlGeometryBuilder b = new SqlGeometryBuilder();
                                    b.SetSrid(original.STSrid.Value);
                                    b.BeginGeometry(OpenGisGeometryType.LineString);
                                    b.BeginFigure(newPoint[0], newPoint[1]);
                                    b.AddLine((double)(P.STX),(double)(P.STY));
                                    b.EndFigure();
                                    b.EndGeometry();
                                    segment = b.ConstructedGeometry;
                                    
                                    if ( Dock.Relations.SegmentOnlyTouchGeometry(segment, allP) &&
                                         Dock.Relations.SegmentOnlyTouchGeometry(segment, original) )
                                    {
                                        // The key is the distance from the segment's start.
                                        // Example: on (0,0)-(10,0), projections (7,0) and (2,0)
                                        // get keys 7 and 2 and are written 2 then 7. When two keys
                                        // are equal, only the first point is kept.
                                        newDist = (double)(v.V.STPointN(1)).STDistance(SqlGeometry.Point(newPoint[0], newPoint[1], original.STSrid.Value));
                                        if (!insertList.ContainsKey(newDist))
                                            insertList.Add(newDist, newPoint);
                                    }
                                }
                            }
                        }
                        Dictionary.Add(vIndex, insertList);
                    }
                    // Only the first segment's start is written. Each later segment is taken to
                    // begin where the previous one ended, and each segment writes its inserted
                    // points and then its end.
                    for (int vIndex = 0; vIndex < vList.Count; vIndex++)
                    {
                        Vector vector = vList[vIndex];
                        SqlGeometry ptStart = vector.V.STPointN(1);
                        SqlGeometry ptEnd = vector.V.STPointN(2);
                        if (vIndex == 0)
                            builder.BeginFigure((double)(ptStart.STX), (double)(ptStart.STY));
                        insertList = Dictionary[vIndex];
                        foreach (double[] d in insertList.Values)
                        {
                            builder.AddLine(d[0], d[1]);
                        }
                        // Because the ring is closed, the last segment's end meets the first start
                        // and closes the figure.
                        builder.AddLine((double)(ptEnd.STX), (double)(ptEnd.STY));
                    }
                    builder.EndFigure();
                }
            }
            builder.EndGeometry();
            return builder.ConstructedGeometry;
        }

        #endregion

        #region IGeometrySink Members
        internal SqlGeometry AllPopulated
        {
            get
            {
                return prPntSink.AllPopulated;
            }
        }

        /// <summary>
        /// Incoming shapes only feed the collector; nothing reaches the builder until
        /// ConstructedGeometry is read.
        /// </summary>
        public void AddLine(double x, double y, double? z, double? m)
        {
            prPntSink.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            prPntSink.BeginFigure(x, y, z, m);
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            prPntSink.BeginGeometry(type);
        }

        public void EndFigure()
        {
            prPntSink.EndFigure();
        }

        public void EndGeometry()
        {
            prPntSink.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            if ( constructed != null )
                throw new Exception("Result already constructed");
            prPntSink.SetSrid(srid);
        }
        #endregion
    }
}
