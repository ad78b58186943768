using Microsoft.SqlServer.Types;
using System;
using System.Data.SqlTypes;
using System.Collections.Generic;

namespace Bratetia.Argos.Sinks
{
    /// <summary>
    /// Constructor SqlGeometrySink que almacena en una lista los vértices que coinciden en su clave hash con otro vértice sin ser idénticos a él
    /// </summary>
    public class InvalidVertexBuilder : IGeometrySink
    {
        /// <summary>
        /// Shared with the caller, who reads the results from it; duplicates are added once for
        /// every repeated near-match.
        /// </summary>
        private List<VertexHash.HashCoordinate> invalidPointList;
        private VertexHash vertexNumPoints;

        /// <summary>
        /// Iniciar una nueva instancia de la clase <see cref="Bratetia.Argos.Sinks.InvalidVertexBuilder"/>
        /// </summary>
        /// <param name="invalidPointList">Lista de vértices inválidos que se irá alimentado al procesar los diferentes puntos</param>
        public InvalidVertexBuilder(ref List<VertexHash.HashCoordinate> invalidPointList) 
        {
            this.invalidPointList = invalidPointList;
            vertexNumPoints = new VertexHash();
        }

        /// <summary>
        /// Añade una línea al objeto que se está editando
        /// </summary>
        /// <param name="x">Ccoordenada X del segmento</param>
        /// <param name="y">Coordenada Y del segmento</param>
        /// <param name="z">Coordenada Z opcional del segmento</param>
        /// <param name="m">Medida opcional del segmento</param>
        public void AddLine(double x, double y, double? z, double? m)
        {
            CheckPoint(x, y);
        }


        /// <summary>
        /// Inicia la edición de una línea en un objeto tipo LineString
        /// </summary>
        /// <param name="x">Coordenada X del primer segmento de la línea</param>
        /// <param name="y">Coordenada Y del primer segmento de la línea</param>
        /// <param name="z">Coordenada Z opcional del primer segmento de la línea</param>
        /// <param name="m">Medida opcional del primer segmento de la línea</param>
        public void BeginFigure(double x, double y, double? z, double? m)
        {
            CheckPoint(x, y);
        }


        /// <summary>
        /// Asigna un punto a una lista contenedora
        /// </summary>
        /// <param name="x">Coordenada X del segmento</param>
        /// <param name="y">Coordenada Y del segmento</param>
        private void CheckPoint(double x, double y)
        {
            VertexHash.HashCoordinate hashCoor = new VertexHash.HashCoordinate(x, y);
            // A coordinate counts as invalid when its hash key is already taken by vertices but it
            // equals none of them, which marks near-duplicates that collapse to one key.
            if (vertexNumPoints.Contains(hashCoor))
            {                
                //Lista de hashkeys y valores que coinciden con la importada
                List<VertexHash.CoordinateDouble> hashList = new List<VertexHash.CoordinateDouble>(vertexNumPoints.GetVertex(hashCoor));

                //Añade una coordenada en una clase temporal
                VertexHash.CoordinateDouble coord = new VertexHash.CoordinateDouble(x, y);
                // Exact repeats, such as the closing point of a ring, are not flagged.
                if (!hashList.Contains(coord))
                {
                    invalidPointList.Add(hashCoor);
                }

            }
            else 
            {                
                //Añade la coordenado en la clase contenedora
                vertexNumPoints.Add(x, y);
            }
        }


        #region IGeometrySink Members

        /// <summary>
        /// Inicia la edición de una geometría de un tipo en concreto
        /// </summary>
        /// <param name="type">Tipo de Geometría a editar</param>
        public void BeginGeometry(OpenGisGeometryType type) 
        {

        }


        /// <summary>
        /// Indica que una línea de un objeto tipo LineString ha sido terminada de edición
        /// </summary>
        public void EndFigure() 
        {
        
        }


        /// <summary>
        /// Indica que el objeto ha sido terminado de editar
        /// </summary>
        public void EndGeometry() 
        {
        
        }


        /// <summary>
        /// Establece el sistema de coordenadas del objeto
        /// </summary>
        /// <param name="srid">Sistema de coordenadas en el que está definido el objeto SqlGeometry</param>
        public void SetSrid(int srid) 
        {
        
        }

        #endregion
    }
}
