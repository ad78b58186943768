/*
 * Passes a geometry stream to another sink and can reverse the point order of polygon rings.
 * Inside a Polygon, BeginFigure and AddLine only buffer the points with their z and m values;
 * EndFigure decides whether to reverse and replays the ring to the target as one BeginFigure
 * followed by AddLines. The first ring of each Polygon uses the shell action and every later ring
 * uses the holes action; all other geometry types are forwarded untouched.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;
using Indexing;

namespace Bratetia.Geometry.Sinks.Rings
{
    public class ChangeRingOrientationSink : IGeometrySink
    {

        private struct ZmCoordinate
        {
            internal double? ZValue;
            internal double? MValue;

            public ZmCoordinate(double? z, double? m)
            {
                ZValue = z;
                MValue = m;
            }
        }

        #region Attributes
        private ERingOrientationAction _actionShell;
        private ERingOrientationAction _actionHoles;
        private IGeometrySink _targetSink;

        private List<PlanarPoint> _lpuntos;
        private List<ZmCoordinate> _lzm;

        /// <summary>
        /// Type of the most recent BeginGeometry; points are buffered only while it is Polygon, and
        /// inside a MultiPolygon each child Polygon's BeginGeometry sets it.
        /// </summary>
        private OpenGisGeometryType _type;

        /// <summary>
        /// Ring index within the current geometry, reset by BeginGeometry, so ring 0 is the shell.
        /// </summary>
        private int _nRingForFigureCounter;

        private RingOrientationHelper _cManager;
        #endregion Attributes

        #region Constructors
        public ChangeRingOrientationSink(ERingOrientationAction shellOrientation, ERingOrientationAction holesOrientation, IGeometrySink targetSink)
        {
            _actionShell = shellOrientation;
            _actionHoles = holesOrientation;
            _targetSink = targetSink;

            _lpuntos = new List<PlanarPoint>();
            _lzm = new List<ZmCoordinate>();

            _cManager = new RingOrientationHelper();
        }
        #endregion Constructors


        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            if (_type == OpenGisGeometryType.Polygon)
            {
                _lpuntos.Add(new PlanarPoint(x, y));
                _lzm.Add(new ZmCoordinate(z, m));
            }
            else
                _targetSink.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            if (_type == OpenGisGeometryType.Polygon)
            {
                // Clearing here keeps each ring's buffer separate.
                _lpuntos.Clear();
                _lzm.Clear();

                _lpuntos.Add(new PlanarPoint(x, y));
                _lzm.Add(new ZmCoordinate(z, m));
            }
            else
                _targetSink.BeginFigure(x, y, z, m);
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            _type = type;
            _nRingForFigureCounter = 0;
            _targetSink.BeginGeometry(type);
        }

        public void EndFigure()
        {
            if (_type == OpenGisGeometryType.Polygon)
            {
                // preparar para girar o no
                bool reverse;
                ERingOrientationAction action = (_nRingForFigureCounter == 0) ? _actionShell : _actionHoles;
                if (action == ERingOrientationAction.None)
                    reverse = false;
                else if (action == ERingOrientationAction.Reverse)
                    reverse = true;
                else
                {
                    // CheckRingOrientation returns true for a negative shoelace sum. Example: 0,0
                    // → 1,0 → 1,1 → 0,1 sums to 2, so the ring is not clockwise; SetClockWise
                    // reverses it and SetCounterClockWise keeps it.
                    bool isCw = _cManager.CheckRingOrientation(_lpuntos);
                    reverse = (action == ERingOrientationAction.SetClockWise && !isCw);
                    reverse |= (action == ERingOrientationAction.SetCounterClockWise && isCw);
                }


                // pintar entonces (o no)
                var p = !reverse ? _lpuntos : RecorrerAlres(_lpuntos);

                int j = 0;
                foreach (PlanarPoint pp in p)
                {
                    double x = pp.X;
                    double y = pp.Y;
                    // When the ring is reversed, k mirrors j so z and m stay with their own point:
                    // with five points, j = 0 reads entry 4.
                    int k = !reverse ? j : _lpuntos.Count - j - 1;
                    double? z = _lzm[k].ZValue;
                    double? m = _lzm[k].MValue;

                    // obtener las coordenadas. Como de inicio se llama con BeginFigure Y AddLine, adaptarse
                    if (j > 0)
                        _targetSink.AddLine(x, y, z, m);
                    else
                        _targetSink.BeginFigure(x, y, z, m);
                    j++;
                }
            }
            // Counted for every figure, so the next ring of this Polygon is treated as a hole.
            _nRingForFigureCounter++;
            _targetSink.EndFigure();
        }
        /// <summary>
        /// Yields the buffered points from last to first without copying the list.
        /// </summary>
        private IEnumerable<PlanarPoint> RecorrerAlres(List<PlanarPoint> toVisit)
        {
            for (int i = toVisit.Count-1; i >= 0; i--)
                yield return toVisit[i];
        }


        public void EndGeometry()
        {
            _targetSink.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            _targetSink.SetSrid(srid);
        }

        #endregion
    }
}
