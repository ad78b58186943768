using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;

namespace Bratetia.Geometry.Sinks
{
    /// <summary>
    /// Para obtener la lista de vértices unificados de una geometria, de la forma más rápida
    /// y eficaz posible, está función recibe una geometria y devuelve el hash de coordenadas. 
    /// </summary>
    public class GetGeometryVertexSink : IGeometrySink
    {
        private IGeometrySink _target;
        private VertexHash _vertices;
        private int _srid;

        /// <summary>
        /// Constructor para la clase tipo <see cref="GetGeometryVertexSink"/> que requiere un Hash
        /// de Coordenadas de la geometria.
        /// </summary>
        /// <param name="vertex">A vertex hash</param>
        public GetGeometryVertexSink(ref VertexHash vertex)
            : this(ref vertex, null) { }

        /// <summary>
        /// Constructor para la clase tipo <see cref="GetGeometryVertexSink"/> que requiere un Hash
        /// de Coordenadas de la geometria y una referencia a un <see cref="IGeometrySink"/>.
        /// </summary>
        /// <param name="vertex">A vertex hash</param>
        /// <param name="target">An instance of IGeometrySink to write data to</param>
        public GetGeometryVertexSink(ref VertexHash vertex, IGeometrySink target)
        {
            // The caller's hash is filled in place, so it holds every vertex seen once the
            // geometry has been streamed through.
            _vertices = vertex;
            _target = target;
        }

        /// <summary>
        /// Creates a straight line segment from the previous point to the specified ordinate.
        /// </summary>
        /// <param name="x">The x ordinate of the line segment</param>
        /// <param name="y">The y ordinate of the line segment</param>
        /// <param name="z">The z ordinate of the line segment</param>
        /// <param name="m">The m ordinate of the line segment</param>
        public void AddLine(double x, double y, double? z, double? m)
        {
            // Unlike BeginFigure, this does not check for a null hash and fails with
            // NullReferenceException instead.
            _vertices.Add(x, y);
            if (_target != null)
                _target.AddLine(x, y, z, m);
        }

        /// <summary>
        /// Creates a new figure (i.e. polygon ring) at the specified ordinate
        /// </summary>
        /// <param name="x">X ordinate of the new figure</param>
        /// <param name="y">Y ordinate of the new figure</param>
        /// <param name="z">Z ordinate of the new figure</param>
        /// <param name="m">M ordinate of the new figure</param>
        public void BeginFigure(double x, double y, double? z, double? m)
        {
            // Each figure starts here, so a missing hash is reported before any vertex is lost.
            if (_vertices == null)
                throw new Exception("An instance of VertexHash is required.");
            _vertices.Add(x, y);
            if (_target != null)
                _target.BeginFigure(x, y, z, m);
        }

        /// <summary>
        /// Called before any geography instance of any form is written.
        /// </summary>
        /// <param name="type">The type of the geography instance</param>
        public void BeginGeometry(OpenGisGeometryType type)
        {
            // With no target this sink only collects vertices and drops the geometry structure.
            if (_target != null)
                _target.BeginGeometry(type);
        }

        /// <summary>
        /// Closes the last segments and terminates the current figure (i.e. polygon ring)
        /// </summary>
        public void EndFigure()
        {
            if (_target != null)
                _target.EndFigure();
        }

        /// <summary>
        /// Closes the instance on which this sink is originally built
        /// </summary>
        public void EndGeometry()
        {
            if (_target != null)
                _target.EndGeometry();
        }

        /// <summary>
        /// Sets the SRID property of the instance serialized in WKB
        /// </summary>
        /// <param name="srid">The SRID of the geography instance</param>
        public void SetSrid(int srid)
        {
            _srid = srid;
            if (_target != null)
                _target.SetSrid(srid);
        }
    }

    /// <summary>
    /// Para unificar una geometria de forma rápida no necesariamente buscando la topologia
    /// exacta, está función recibe un hash de coordenadas de la geometria.
    /// </summary>
    public class GlueGeometryVertexSink : IGeometrySink
    {
        VertexHash _vertexHash;
        /// <summary>
        /// Maximum snapping distance in coordinate units; squared before comparison.
        /// </summary>
        double _tolerance;
        IGeometrySink _target;
        int _srid;
        /// <summary>
        /// Grid cells whose vertices are never moved; null disables the check.
        /// </summary>
        List<VertexHash.HashCoordinate> _invalidVertex;

        /// <summary>
        /// Constructor para la clase tipo <see cref="GlueGeometryVertexSink"/> que requiere un Hash
        /// de Coordenadas de la geometria y el valor de la tolerancia de búsqueda.
        /// </summary>
        /// <param name="vertexList">Hash de coordenadas de la geometria</param>
        /// <param name="tolerance">Tolerancia de búsqueda</param>
        /// <param name="target">Sink de destino</param>
        public GlueGeometryVertexSink(VertexHash vertexList, double tolerance, IGeometrySink target)
            : this(vertexList, tolerance, null, target)
        {
        }

        /// <summary>
        /// Constructor para la clase tipo <see cref="GlueGeometryVertexSink"/> que requiere un Hash
        /// de Coordenadas de la geometria y el valor de la tolerancia de búsqueda.
        /// </summary>
        /// <param name="vertexList">Hash de coordenadas de la geometria</param>
        /// <param name="tolerance">Tolerancia de búsqueda</param>
        /// <param name="invalidVertex">Coordenadas que no se deben unificar</param>
        /// <param name="target">Sink de destino</param>
        public GlueGeometryVertexSink(VertexHash vertexList, double tolerance, List<VertexHash.HashCoordinate> invalidVertex, IGeometrySink target)
        {
            _vertexHash = vertexList;
            _tolerance = tolerance;
            _target = target;
            _invalidVertex = invalidVertex;
        }

        /// <summary>
        /// Creates a straight line segment from the previous point to the specified ordinate.
        /// </summary>
        /// <param name="x">The x ordinate of the line segment</param>
        /// <param name="y">The y ordinate of the line segment</param>
        /// <param name="z">The z ordinate of the line segment</param>
        /// <param name="m">The m ordinate of the line segment</param>
        public void AddLine(double x, double y, double? z, double? m)
        {
            double latchX = 0;
            double latchY = 0;
            Latch(x, y, out latchX, out latchY);
            // Every vertex, including the start of each figure, passes through Latch so snapped
            // coordinates stay consistent across figures.
            _target.AddLine(latchX, latchY, z, m);
        }

        /// <summary>
        /// Creates a new figure (i.e. polygon ring) at the specified ordinate
        /// </summary>
        /// <param name="x">X ordinate of the new figure</param>
        /// <param name="y">Y ordinate of the new figure</param>
        /// <param name="z">Z ordinate of the new figure</param>
        /// <param name="m">M ordinate of the new figure</param>
        public void BeginFigure(double x, double y, double? z, double? m)
        {
            double latchX = 0;
            double latchY = 0;
            Latch(x, y, out latchX, out latchY);
            _target.BeginFigure(latchX, latchY, z, m);
        }

        /// <summary>
        /// Called before any geography instance of any form is written.
        /// </summary>
        /// <param name="type">The type of the geography instance</param>
        public void BeginGeometry(OpenGisGeometryType type)
        {
            _target.BeginGeometry(type);
        }

        /// <summary>
        /// Closes the last segments and terminates the current figure (i.e. polygon ring)
        /// </summary>
        public void EndFigure()
        {
            _target.EndFigure();
        }

        /// <summary>
        /// Closes the instance on which this sink is originally built
        /// </summary>
        public void EndGeometry()
        {
            _target.EndGeometry();
        }

        /// <summary>
        /// Sets the SRID property of the instance serialized in WKB
        /// </summary>
        /// <param name="srid">The SRID of the geography instance</param>
        public void SetSrid(int srid)
        {
            _srid = srid;
            _target.SetSrid(srid);
        }

        private void Latch(double intputX, double inputY, out double outX, out double outY)
        {
            double toleranceSquared = Math.Pow(_tolerance, 2);
            // Cells to search come from the truncated bounds of the tolerance box; e.g. x=5.3,
            // tolerance 1 searches cells 4 through 6.
            int coordXmin = (int) (intputX - _tolerance);
            int coordYmin = (int) (inputY - _tolerance);
            int coordXmax = (int) (intputX + _tolerance);
            int coordYmax = (int) (inputY + _tolerance);
            if (_invalidVertex != null)
            {
                // The input is truncated to its cell and compared through HashCoordinate.Equals,
                // so any vertex in a listed cell keeps its own coordinates.
                VertexHash.HashCoordinate thisPoint = new VertexHash.HashCoordinate(intputX, inputY);
                if (_invalidVertex.Contains(thisPoint))
                {
                    outX = intputX;
                    outY = inputY;
                    return;
                }
            }
            List<VertexHash.VertexPoint> coordenadas = new List<VertexHash.VertexPoint>();
            for (int x = coordXmin; x <= coordXmax; x++)
            {
                for (int y = coordYmin; y <= coordYmax; y++)
                {
                    VertexHash.HashCoordinate coord = new VertexHash.HashCoordinate(x, y);
                    coordenadas.AddRange(_vertexHash.GetPoints(coord));
                }
            }
            // With no stored vertex nearby, the input is passed through unchanged.
            if (coordenadas.Count == 0)
            {
                outX = intputX;
                outY = inputY;
                return;
            }
            VertexHash.VertexPoint newHypotheticCoord = null;
            int equidistantNodes = 0;
            // The distance test is strict, so a vertex exactly at the tolerance distance is not a
            // candidate.
            double smallestNodeDistance = double.MaxValue;
            for (int coordIndex = 0; coordIndex < coordenadas.Count; coordIndex++)
            {
                double currentDistance = coordenadas[coordIndex].DistanceSquared(intputX, inputY);
                if (currentDistance < toleranceSquared)
                {
                    if (equidistantNodes == 0)
                    {
                        smallestNodeDistance = currentDistance;
                        newHypotheticCoord = coordenadas[coordIndex];
                    }
                    else if (currentDistance < smallestNodeDistance)
                        newHypotheticCoord = coordenadas[coordIndex];
                    equidistantNodes++;
                }
            }
            // A vertex is snapped only when exactly one stored vertex lies within tolerance; with
            // two or more the input is kept unchanged. This includes the vertex itself if it was
            // collected, so an exact match alone snaps to itself.
            if (equidistantNodes == 1)
            {
                outX = newHypotheticCoord.X2;
                outY = newHypotheticCoord.Y2;
            }
            else
            {
                outX = intputX;
                outY = inputY;
            }
        }
    }

    /// <summary>
    /// Para obtener la lista de vértices con errores de topología de una geometria,
    /// de la forma más rápida y eficaz posible, está función recibe una geometria 
    /// y devuelve el listado de coordenadas conflictivas. 
    /// </summary>
    public class InvalidVertexBuilder : IGeometrySink
    {
        /// <summary>
        /// Filled in place with the cells where two different exact vertices fall; a cell can be
        /// added more than once.
        /// </summary>
        private List<VertexHash.HashCoordinate> _invalidPointList;
        private VertexHash _verticesList;


        /// <summary>
        /// Constructor para la clase tipo <see cref="InvalidVertexBuilder"/>, que requiere una lista de
        /// coordenadas.
        /// </summary>
        /// <param name="invalidPointList">Lista de coordenadas a rellenar</param>
        public InvalidVertexBuilder(ref List<VertexHash.HashCoordinate> invalidPointList)
        {
            _invalidPointList = invalidPointList;
            // A private hash that stores only the first vertex seen in each cell.
            _verticesList = new VertexHash();
        }

        /// <summary>
        /// Creates a straight line segment from the previous point to the specified ordinate
        /// </summary>
        /// <param name="x">The x ordinate of the line segment</param>
        /// <param name="y">The y ordinate of the line segment</param>
        /// <param name="z">The z ordinate of the line segment</param>
        /// <param name="m">The m ordinate of the line segment</param>
        public void AddLine(double x, double y, double? z, double? m)
        {
            VertexBuilder(x, y);
        }

        /// <summary>
        /// Creates a new figure (i.e. polygon ring) at the specified ordinate.
        /// </summary>
        /// <param name="x">X ordinate of the new figure</param>
        /// <param name="y">Y ordinate of the new figure</param>
        /// <param name="z">Z ordinate of the new figure</param>
        /// <param name="m">M ordinate of the new figure</param>
        public void BeginFigure(double x, double y, double? z, double? m)
        {
            VertexBuilder(x, y);
        }

        void VertexBuilder(double x, double y)
        {
            VertexHash.HashCoordinate hashCoord = new VertexHash.HashCoordinate(x, y);
            // A later vertex in an occupied cell is compared with the stored one; an exact repeat
            // is fine, anything else marks the cell as conflicting and is not stored.
            if (_verticesList.ContainsCoordinate(hashCoord))
            {
                List<VertexHash.VertexPoint> coordenadas = new List<VertexHash.VertexPoint>(_verticesList.GetPoints(hashCoord));
                VertexHash.VertexPoint vertex = new VertexHash.VertexPoint(x, y);
                if (!coordenadas.Contains(vertex))
                {
                    _invalidPointList.Add(hashCoord);
                }
                return;
            }
            _verticesList.Add(x, y);
        }

        /// <summary>
        /// Spatial engine will call this method before any geometry is written
        /// </summary>
        /// <param name="type">The type of the geometry</param>
        public void BeginGeometry(OpenGisGeometryType type)
        {

        }

        /// <summary>
        /// Closes the last segments and terminates the current figure (i.e. polygon ring)
        /// </summary>
        public void EndFigure()
        {

        }

        /// <summary>
        /// This method marks the end of constructing a geometry.
        /// </summary>
        public void EndGeometry()
        {

        }

        /// <summary>
        /// Sets the SRID property of the geography instance being constructed
        /// </summary>
        /// <param name="srid">The SRID of the geography instance being constructed</param>
        public void SetSrid(int srid)
        {

        }
    }
}
