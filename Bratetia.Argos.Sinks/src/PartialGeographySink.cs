using Microsoft.SqlServer.Types;
using System.Data.SqlTypes;

namespace Bratetia.Argos.Sinks
{
    /// <summary>
    /// The geography counterpart of PartialGeometrySink; the same option bits decide which calls
    /// reach the target.
    /// </summary>
    public class PartialGeographySink : IGeographySink
    {
        IGeographySink targetSink;

        bool omSRID;
        bool omBeginGeo;
        bool omEndGeo;
        bool omBeginFig;
        bool omEndFig;
        bool omAddLine;


        /// <summary>
        /// Sumidero de datos que redirige los datos que no sean omitidos a otra fuente
        /// </summary>
        /// <param name="options">Opciones a omitir en el nuevo generador de geometrías</param>
        /// <param name="target">Sumidero de datos al que se (re)dirigirán los datos generados</param>
        public PartialGeographySink(EPartialSinkOption options, IGeographySink target) : this((int)options, target) { }
        /// <summary>
        /// Sumidero de datos que redirige los datos que no sean omitidos a otra fuente
        /// </summary>
        /// <param name="options">Opciones a omitir en el nuevo generador de geometrías. Puede combinar varias opciones con el operador "bitwise OR".</param>
        /// <param name="target">Sumidero de datos al que se (re)dirigirán los datos generados</param>
        /// <see cref="EPartialSinkOption"/>
        public PartialGeographySink(int options, IGeographySink target)
        {
            // Bit values: 1 SetSrid, 2 BeginGeography, 4 EndGeography, 8 BeginFigure, 16
            // EndFigure, 32 AddLine; combine them with OR.
            omSRID = (options & 1) > 0;
            omBeginGeo = (options & 2) > 0;
            omEndGeo = (options & 4) > 0;
            omBeginFig = (options & 8) > 0;
            omEndFig = (options & 16) > 0;
            omAddLine = (options & 32) > 0;

            // The target is not checked for null; the first call that is not omitted fails if it
            // is missing.
            targetSink = target;
        }


        #region IGeographySink Members

        /// <summary>
        /// Añade una línea al objeto que se está editando
        /// </summary>
        /// <param name="latitude">Ccoordenada Latitud del segmento</param>
        /// <param name="longitude">Coordenada Longitud del segmento</param>
        /// <param name="z">Coordenada Z opcional del segmento</param>
        /// <param name="m">Medida opcional del segmento</param>
        public void AddLine(double latitude, double longitude, double? z, double? m)
        {
            if (!omAddLine)
            {
                // Latitude and longitude are passed on in the order received, with nothing checked
                // or converted.
                targetSink.AddLine(latitude, longitude, z, m);
            }
        }

        /// <summary>
        /// Inicia la edición de una línea en un objeto tipo LineString
        /// </summary>
        /// <param name="latitude">Coordenada Latitud del primer segmento de la línea</param>
        /// <param name="longitude">Coordenada Longitud del primer segmento de la línea</param>
        /// <param name="z">Coordenada Z opcional del primer segmento de la línea</param>
        /// <param name="m">Medida opcional del primer segmento de la línea</param>
        public void BeginFigure(double latitude, double longitude, double? z, double? m)
        {
            if (!omBeginFig)
            {
                targetSink.BeginFigure(latitude, longitude, z, m);
            }
        }

        /// <summary>
        /// Inicia la edición de una geometría de un tipo en concreto
        /// </summary>
        /// <param name="type">Tipo de Geometría a editar</param>
        public void BeginGeography(OpenGisGeographyType type)
        {
            if (!omBeginGeo)
            {
                // Dropping BeginGeography while keeping EndGeography, or the other way round,
                // sends the target an unbalanced sequence.
                targetSink.BeginGeography(type);
            }
        }

        /// <summary>
        /// Indica que una línea de un objeto tipo LineString ha sido terminada de edición
        /// </summary>
        public void EndFigure()
        {
            if (!omEndFig)
            {
                targetSink.EndFigure();
            }
        }

        /// <summary>
        /// Indica que el objeto ha sido terminado de editar
        /// </summary>
        public void EndGeography()
        {
            if (!omEndGeo)
            {
                targetSink.EndGeography();
            }
        }

        /// <summary>
        /// Establece el sistema de coordenadas del objeto
        /// </summary>
        /// <param name="srid">Sistema de coordenadas en el que está definido el objeto SqlGeometry</param>
        public void SetSrid(int srid)
        {
            // Omitting SetSrid leaves the target to rely on its own SRID handling, which a builder
            // may require before any figure.
            if (!omSRID)
            {
                targetSink.SetSrid(srid);
            }
        }

        #endregion
    }
}
