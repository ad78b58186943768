/*
 * Builds GArea, GLine and XPoint objects, or GAreaCollection, GLineCollection and XPointCollection
 * lists, from a geometry sink stream. BeginGeometry picks a drawing state per geometry type.
 * BeginFigure and AddLine collect points into the ring, line or point for that state, EndFigure
 * closes and stores rings, and EndGeometry moves the finished object into a list when a collection
 * is open. ConstructedGeometry is read once the stream ends; Reset clears the results so the same
 * instance can build again. SRIDs are ignored.
 */
using System;
using Microsoft.SqlServer.Types;

namespace Bratetia.Geometry.Sinks
{
    public class GTypesBuilder : IGeometrySink
    {
        private enum BuilderState : int
        {
            None,
            Area,
            Line,
            Point
        }

        /// <summary>
        /// Decides which list ConstructedGeometry returns for a collection; it is set by the multi
        /// type or, in a GeometryCollection, by the type of the first child.
        /// </summary>
        private enum CollectionKind : int
        {
            None,
            Mixed,
            Areas,
            Lines
        }

        private CollectionKind _multiState = CollectionKind.None;
        private bool _collectionOpen = false;

        // para geometrias
        private IGeometry _obj;

        // para las geometrias de recorrido
        private XPoint _currPoint;

        // para imprimir los multis
        private XPointCollection _lpoints;
        private GAreaCollection _lareas;
        private GLineCollection _llines;

        // para empezar a pintar
        private BuilderState _drawingstate = BuilderState.Area;

        /// <summary>
        /// Start point of the current figure, compared in AddLine to tell whether the source closed
        /// the ring itself.
        /// </summary>
        private double _beginfigX;
        private double _beginfigY;
        /// <summary>
        /// Whether the latest point added differs from the figure's first point; only its value
        /// after the final AddLine matters.
        /// </summary>
        private bool _ringOpen;

        private GRing _ring;


        public GTypesBuilder()
        { }

        // Resetear el generador, para no tener que generar de nuevo uno nuevo
        public void Reset()
        {
            // The drawing state and the last point are not cleared here; the next BeginGeometry
            // sets the state again.
            _multiState = CollectionKind.None;
            _collectionOpen = false;
            _lareas = null;
            _llines = null;
            _lpoints = null;
            _obj = null;
        }



        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            switch (this._drawingstate)
            {
                case BuilderState.None:
                    break;

                case BuilderState.Area:
                    // Example: a ring 0,0 → 1,0 → 1,1 → 0,0 ends on its start, so this ends false
                    // and EndFigure adds no closing point; ending on 0,1 instead leaves it true
                    // and the start is appended.
                    _ringOpen = !(x == _beginfigX && y == _beginfigY);
                    _ring.Add(new XPoint(x, y));
                    break;

                case BuilderState.Line:
                    ((GLine)_obj).Add(new XPoint(x, y));
                    break;

                case BuilderState.Point:
                    break;

            }
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            _beginfigX = x;
            _beginfigY = y;
            switch (this._drawingstate)
            {
                case BuilderState.None:
                    break;

                case BuilderState.Area:
                    _ring = new GRing();
                    _ring.Add(new XPoint(x, y));
                    break;

                case BuilderState.Line:
                    ((GLine)_obj).Add(new XPoint(x, y));
                    break;

                case BuilderState.Point:
                    _currPoint = new XPoint(x, y);
                    break;

            }
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            switch (type)
            {
                case OpenGisGeometryType.GeometryCollection:
                    _collectionOpen = true;
                    break;

                case OpenGisGeometryType.MultiPolygon:
                    _collectionOpen = true;
                    _multiState = CollectionKind.Areas;
                    break;

                case OpenGisGeometryType.MultiLineString:
                    _collectionOpen = true;
                    _multiState = CollectionKind.Lines;
                    break;

                case OpenGisGeometryType.Polygon:
                    // In a GeometryCollection the first child decides the kind: if a Polygon comes
                    // first, later LineStrings still build _llines, but ConstructedGeometry
                    // returns only the areas.
                    if (_collectionOpen && _multiState == CollectionKind.None)
                        _multiState = CollectionKind.Areas;

                    _drawingstate = BuilderState.Area;
                    _obj = new GArea();
                    break;

                case OpenGisGeometryType.LineString:
                    if (_collectionOpen && _multiState == CollectionKind.None)
                        _multiState = CollectionKind.Lines;

                    _drawingstate = BuilderState.Line;
                    _obj = new GLine();
                    break;

                case OpenGisGeometryType.Point:
                    // A Point coming first makes the kind Mixed, so ConstructedGeometry later
                    // prefers any areas, then any lines, then the points.
                    if (_collectionOpen && _multiState == CollectionKind.None)
                        _multiState = CollectionKind.Mixed;

                    _drawingstate = BuilderState.Point;
                    break;

                case OpenGisGeometryType.MultiPoint:
                    // The MultiPoint itself draws nothing; each child Point switches the state to
                    // Point.
                    _drawingstate = BuilderState.None;
                    _collectionOpen = true;
                    _multiState = CollectionKind.Mixed;
                    break;

                default:
                    // Every type not handled above throws, which stops the build.
                    throw new NotSupportedException("Esta Primitiva no esta implementada: " + type.ToString());
            }
        }

        public void EndFigure()
        {
            switch (this._drawingstate)
            {
                case BuilderState.None:
                    break;

                case BuilderState.Area:
                    if (_ring == null)
                        throw new Exception("No se han creado ningún anillo, llamada a EndFigure incorrecta?");

                    // A ring needs at least three points before it is closed; fewer throws.
                    if (_ring.Count < 3)
                        throw new Exception("El número de puntos del anillo es inferior a tres, esto es imposible que ocurra en un SQLServer valido!");

                    // Closes the ring by repeating its first point when the source did not.
                    if (_ringOpen)
                        _ring.Add(new XPoint(_ring[0].X, _ring[0].Y));

                    ((GArea)_obj).Add(_ring);
                    break;

                case BuilderState.Line:
                    break;

                case BuilderState.Point:
                    break;
            }
        }

        public void EndGeometry()
        {
            switch (this._drawingstate)
            {
                case BuilderState.None:
                    break;

                case BuilderState.Line:
                    if (_collectionOpen)
                    {
                        if (_llines == null)
                            _llines = new GLineCollection();

                        _llines.Add((GLine)_obj);
                        // Returning to None makes the collection's own EndGeometry, and any stray
                        // figure calls, do nothing.
                        _drawingstate = BuilderState.None;
                    }
                    break;

                case BuilderState.Area:
                    // Ordenar los anillos
                    EndGeometry_OrderRings((GArea)_obj);

                    if (_collectionOpen)
                    {
                        if (_lareas == null)
                            _lareas = new GAreaCollection();

                        // Areas left without rings are not added to the list.
                        if (((GArea)_obj).Count > 0)
                            _lareas.Add((GArea)_obj);
                        _drawingstate = BuilderState.None;
                    }
                    break;

                case BuilderState.Point:
                    if (_collectionOpen)
                    {
                        if (_lpoints == null)
                            _lpoints = new XPointCollection();

                        _lpoints.Add(_currPoint);
                        _drawingstate = BuilderState.None;
                    }
                    break;
            }
        }

        /// <summary>
        /// Forces the first ring's SurfaceGeometryNoUtmTransform to be non-negative and every later
        /// ring's to be non-positive, reversing rings of the wrong sign, so the shell and the holes
        /// turn opposite ways whatever order the source used.
        /// </summary>
        private void EndGeometry_OrderRings(GArea ga)
        {
            if (ga.Count > 0)
            {
                // El primer anillo ha de ser de más de 0. En sentido antihorario de manecillas del reloj.
                if (ga[0].SurfaceGeometryNoUtmTransform < 0)
                    ga[0].Reverse();

                // Los siguientes anillos han de ser de menos de 0. En sentido horario de manecillas del reloj
                for (int i = 1; i < ga.Count; i++)
                {
                    if (ga[i].SurfaceGeometryNoUtmTransform > 0)
                        ga[i].Reverse();
                }
            }
        }

        /// <summary>
        /// Empty: the built objects carry no SRID.
        /// </summary>
        public void SetSrid(int srid)
        {
        }

        /// <summary>
        /// For a collection the kind chooses the list, and Lines still returns the areas when any
        /// exist; a collection whose kind stayed None gives null. Outside a collection the single
        /// area or line is returned, or the last point when neither was built.
        /// </summary>
        public object ConstructedGeometry
        {
            get
            {
                if (this._collectionOpen)
                {
                    switch (_multiState)
                    {
                        case CollectionKind.Areas:
                            return this._lareas;

                        case CollectionKind.Lines:
                            if (this._lareas != null && this._lareas.Count > 0)
                                return this._lareas;
                            else
                                return this._llines;

                        case CollectionKind.Mixed:
                            if (this._lareas != null)
                                if (this._lareas.Count > 0)
                                    return this._lareas;
                            if (this._llines != null)
                                if (this._llines.Count > 0)
                                    return this._llines;
                            return this._lpoints;

                        default:
                            return null;
                    }
                }
                else
                {
                    if (this._obj != null)
                        return this._obj;
                    else
                        return this._currPoint;
                }
            }
        }
        #endregion
    }
}
