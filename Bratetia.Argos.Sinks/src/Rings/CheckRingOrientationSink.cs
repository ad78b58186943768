/*
 * Reports whether the points of a single LineString wind counterclockwise. Every vertex, figure
 * starts included, is collected into ring, and EndGeometry runs IsCCW over them.
 * IsCounterClockWise throws until that has happened.
 */
using System;
using System.Collections.Generic;
using Bratetia.Argos.Sinks.Rings.NTS;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Rings 
{
    public class CheckRingOrientationSink: IGeometrySink
    {
        List<Coordinate> ring;
        bool? isCounterClockWise;

        public bool IsCounterClockWise
        {
            get
            {
                if (isCounterClockWise.HasValue)
                {
                    return isCounterClockWise.Value;
                }
                throw new Exception("Operation not completed");
            }
        }

        public CheckRingOrientationSink()
        {
            ring = new List<Coordinate>();
        }

        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            // Every point is kept, the closing point included, and z and m are discarded.
            ring.Add(new Coordinate(x, y));
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            ring.Add(new Coordinate(x, y));
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            // Any other type, a polygon included, is refused before any state changes.
            if (type != OpenGisGeometryType.LineString)
            {
                throw new ArgumentException("Geometry must be LINESTRING");
            }
            // Clears an earlier answer and the point list, so the sink can be reused.
            isCounterClockWise = null;
            ring.Clear();
        }

        public void EndFigure()
        {
        }

        public void EndGeometry()
        {
            CGAlgorithms alg = new CGAlgorithms();
            // The answer is stored only here, so a read between BeginGeometry and EndGeometry
            // throws.
            isCounterClockWise = alg.IsCCW(ring);
        }

        public void SetSrid(int srid)
        {
        }

        #endregion
    }
}
