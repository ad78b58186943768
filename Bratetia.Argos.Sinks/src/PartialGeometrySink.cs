using Microsoft.SqlServer.Types;
using System.Data.SqlTypes;

namespace Bratetia.Argos.Sinks
{
    /// <summary>
    /// Passes every call on to another sink except those turned off by the option bits, letting a
    /// stream be spliced into or trimmed around another.
    /// </summary>
    public class PartialGeometrySink: IGeometrySink
    {
        IGeometrySink targetSink;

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
        public PartialGeometrySink(EPartialSinkOption options, IGeometrySink target) : this((int)options, target) { }
        /// <summary>
        /// Sumidero de datos que redirige los datos que no sean omitidos a otra fuente
        /// </summary>
        /// <param name="options">Opciones a omitir en el nuevo generador de geometrías. Puede combinar varias opciones con el operador "bitwise OR".</param>
        /// <param name="target">Sumidero de datos al que se (re)dirigirán los datos generados</param>
        /// <see cref="EPartialSinkOption"/>
        public PartialGeometrySink(int options, IGeometrySink target)
        {
            // Bit values: 1 SetSrid, 2 BeginGeometry, 4 EndGeometry, 8 BeginFigure, 16 EndFigure,
            // 32 AddLine; 6, for example, drops both geometry boundaries.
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



        #region IGeometrySink Members

        /// <summary>
        /// Añade una línea al objeto que se está editando
        /// </summary>
        /// <param name="x">Ccoordenada X del segmento</param>
        /// <param name="y">Coordenada Y del segmento</param>
        /// <param name="z">Coordenada Z opcional del segmento</param>
        /// <param name="m">Medida opcional del segmento</param>
        public void AddLine(double x, double y, double? z, double? m)
        {
            if (!omAddLine)
            {
                targetSink.AddLine(x, y, z, m);
            }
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
            if (!omBeginFig)
            {
                targetSink.BeginFigure(x, y, z, m);
            }
        }

        /// <summary>
        /// Inicia la edición de una geometría de un tipo en concreto
        /// </summary>
        /// <param name="type">Tipo de Geometría a editar</param>
        public void BeginGeometry(OpenGisGeometryType type)
        {
            if (!omBeginGeo)
            {
                targetSink.BeginGeometry(type);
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
        public void EndGeometry()
        {
            if (!omEndGeo)
            {
                targetSink.EndGeometry();
            }
        }

        /// <summary>
        /// Establece el sistema de coordenadas del objeto
        /// </summary>
        /// <param name="srid">Sistema de coordenadas en el que está definido el objeto SqlGeometry</param>
        public void SetSrid(int srid)
        {
            if (!omSRID)
            {
                targetSink.SetSrid(srid);
            }
        }

        #endregion
    }
}
