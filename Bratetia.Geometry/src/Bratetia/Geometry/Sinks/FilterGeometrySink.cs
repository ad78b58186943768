/*
 * Copies from a geometry stream only the Point, LineString and Polygon geometries whose types were
 * chosen, and wraps them in one GeometryCollection that SetSrid opens on the target. Parents such
 * as multi types or collections are never forwarded themselves, but their matching children are,
 * because each BeginGeometry tests the type again. A match is opened on the target only at its
 * first figure, so one with no figures leaves no trace. Without KeepOpen the wrapper closes when
 * nesting depth returns to zero; with it, Finish closes it.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;

namespace Bratetia.Geometry.Sinks
{
    public class FilterGeometrySink : IGeometrySink
    {
        private OpenGisGeometryType? _drawType;
        private IGeometrySink _target;
        private List<OpenGisGeometryType> _fGeometries;
        /// <summary>
        /// Nesting level of source geometries; the wrapper closes on the target when this drops
        /// back to zero.
        /// </summary>
        private int _depth;
        /// <summary>
        /// True while no geometry is open on the target for the current match; BeginFigure opens
        /// one and EndGeometry sets this back.
        /// </summary>
        private bool _start = true;
        private bool _keepOpen;
        private int _numGeom;
        private int _currentSrid = -1;


        public FilterGeometrySink(IEnumerable<OpenGisGeometryType> FilterGeometryTypes, IGeometrySink Target)
            : this(FilterGeometryTypes, Target, false)
        { }

        public FilterGeometrySink(IEnumerable<OpenGisGeometryType> FilterGeometryTypes, IGeometrySink Target, bool KeepOpen)
        {
            _keepOpen = KeepOpen;
            _target = Target;
            _fGeometries = new List<OpenGisGeometryType>();
            // Only Point, LineString and Polygon are accepted and anything else throws; repeats
            // are stored once. An empty list lets nothing through except the wrapper.
            foreach (OpenGisGeometryType t in FilterGeometryTypes)
            {
                if (t != OpenGisGeometryType.Point)
                {
                    if (t != OpenGisGeometryType.LineString && t != OpenGisGeometryType.Polygon)
                        throw new Exception("El tipo de geometria no es válido");
                }

                if (!_fGeometries.Contains(t))
                    _fGeometries.Add(t);
            }

            _depth = 0;
        }

        public FilterGeometrySink(OpenGisGeometryType FilterGeometryType, IGeometrySink Target, bool KeepOpen)
            : this(new OpenGisGeometryType[] { FilterGeometryType}, Target, KeepOpen)
        { }

        public FilterGeometrySink(OpenGisGeometryType FilterGeometryType, IGeometrySink Target)
            : this(FilterGeometryType, Target, false)
        { }


        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            if (isOK())
                _target.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            if (isOK())
            {
                if (_start)
                {
                    _target.BeginGeometry(_drawType.Value);
                    _start = false;
                }

                _target.BeginFigure(x, y, z, m);
                _firstBegin = false;
                _numGeom++;
            }
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            _depth++;
            // EndGeometry sets this back to null, so after a matching Polygon inside a
            // MultiPolygon ends, calls are dropped until the next matching BeginGeometry.
            _drawType = _fGeometries.Contains(type) ? new OpenGisGeometryType?(type) : null;
            _firstBegin = true;
        }

        public void EndFigure()
        {
            if (isOK())
                _target.EndFigure();
        }

        public void EndGeometry()
        {
            _depth--;
            if (isOK())
            {
                // If _firstBegin is still true, no figure passed, so nothing was opened on the
                // target and nothing must be closed.
                if (!_firstBegin)
                {
                    _start = true;
                    _target.EndGeometry();
                    // else empty geometry by filters
                }
            }

            if (_depth == 0 && !_keepOpen)
                _target.EndGeometry();

            _drawType = null;
        }

        public void Finish()
        {
            _target.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            if (_keepOpen)
            {
                // Only the first SRID opens the wrapper; later geometries must carry the same SRID
                // or an exception is thrown.
                if (_currentSrid == -1)
                {
                    _currentSrid = srid;
                    _target.SetSrid(srid);
                    _target.BeginGeometry(OpenGisGeometryType.GeometryCollection);
                }

                if (srid != _currentSrid)
                    throw new Exception("No se admiten geometrias en diferente Srid");
            }
            else
            {
                _target.SetSrid(srid);
                _target.BeginGeometry(OpenGisGeometryType.GeometryCollection);
            }
        }

        #endregion

        // Cada vez que pinto una geometria, si no ha empezado u figura no debe tener efecto.
        private bool _firstBegin = true;
        private bool isOK()
        {
            return _drawType.HasValue;
        }
    }
}
