using System;
using Microsoft.SqlServer.Types;
using System.Data.SqlTypes;

namespace Bratetia.Argos.Sinks
{
    /// <summary>
    /// Constructor SqlGeometrySink que almacena las coordenadas de los vertices (puntos) de una geometria en una lista
    /// </summary>
    public class GetGeometryVertexSink : IGeometrySink
    {
        /// <summary>
        /// The target is optional; without one this sink only collects vertices.
        /// </summary>
        private IGeometrySink target;
        private VertexHash Vertex;
        private int srid;

        /// <summary>
        /// Inicia el objeto con los parámetros requeridos
        /// </summary>
        /// <param name="vertex">Lista de almacenamiento de Coordenadas de los vertices de la geometría</param>
        public GetGeometryVertexSink(ref VertexHash vertex) : this(ref vertex, null) { }


        /// <summary>
        /// Inicia el objeto con los parámetros requeridos
        /// </summary>
        /// <param name="vertex">Lista de almacenamiento de Coordenadas de los vertices de una geometria</param>
        /// <param name="target">Generador de geometrías</param>
        public GetGeometryVertexSink(ref VertexHash vertex, IGeometrySink target)
        {
            // The hash is shared with the caller, who reads the collected vertices from it after
            // the geometry has been streamed.
            this.Vertex = vertex;
            this.target = target;
        }




        #region IGeometrySink Members

        /// <summary>
        /// Añade una línea al objeto que se está editando y registra las coordenadas en la lista
        /// </summary>
        /// <param name="x">Ccoordenada X del segmento</param>
        /// <param name="y">Coordenada Y del segmento</param>
        /// <param name="z">Coordenada Z opcional del segmento</param>
        /// <param name="m">Medida opcional del segmento</param>
        public void AddLine(double x, double y, double? z, double? m)
        {
            // Unlike BeginFigure, this does not check Vertex for null, so a null hash raises
            // NullReferenceException here instead of the descriptive exception.
            Vertex.Add(x, y);
            if (target != null) 
            {
                target.AddLine(x, y, z, m);
            }
        }

        /// <summary>
        /// Inicia la edición de una línea en un objeto tipo LineString y añade las coordenadas en la lista
        /// </summary>
        /// <param name="x">Coordenada X del primer segmento de la línea</param>
        /// <param name="y">Coordenada Y del primer segmento de la línea</param>
        /// <param name="z">Coordenada Z opcional del primer segmento de la línea</param>
        /// <param name="m">Medida opcional del primer segmento de la línea</param>
        public void BeginFigure(double x, double y, double? z, double? m)
        {
            // A null hash fails at the first figure with an explicit message, before anything
            // reaches the target.
            if (Vertex == null)
            {
                throw new Exception("No se ha inicializado la lista de vértices");
            }
            // Repeated vertices are passed to VertexHash every time they appear, including a
            // ring's closing point.
            Vertex.Add(x, y);
            if (target != null) 
            {
                target.BeginFigure(x, y, z, m);
                
            }
        }

        /// <summary>
        /// Inicia la edición de una geometría de un tipo en concreto
        /// </summary>
        /// <param name="type">Tipo de Geometría a editar</param>
        public void BeginGeometry(OpenGisGeometryType type)
        {
            if (target != null) 
            {
                target.BeginGeometry(type);
            }
        }

        /// <summary>
        /// Indica que una línea de un objeto tipo LineString ha sido terminada de edición
        /// </summary>
        public void EndFigure()
        {
            if (target != null) 
            {
                target.EndFigure();
            }
        }

        /// <summary>
        /// Indica que el objeto ha sido terminado de editar
        /// </summary>
        public void EndGeometry()
        {
            if (target != null) 
            {
                target.EndGeometry();
            }
        }

        /// <summary>
        /// Establece el sistema de coordenadas del objeto
        /// </summary>
        /// <param name="srid">Sistema de coordenadas en el que está definido el objeto SqlGeometry</param>
        public void SetSrid(int srid)
        {
            // Stored but never read in this class.
            this.srid = srid;
            if (target != null) 
            {
                target.SetSrid(srid);
            }
        }

        #endregion
    }
}
