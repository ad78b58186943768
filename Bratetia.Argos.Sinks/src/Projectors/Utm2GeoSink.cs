using Microsoft.SqlServer.Types;
using System;
using System.Data.SqlTypes;
using Bratetia.Argos.Sinks.Projectors.UTM;

namespace Bratetia.Argos.Sinks.Projectors
{

    /// <summary>
    /// Turns UTM coordinates into geographic ones, deriving the datum and zone from the incoming
    /// SRID, so SetSrid must come before any coordinate.
    /// </summary>
    public class Utm2GeoSink : IGeometrySink
    {
        private IGeometrySink target;
        private UTMProjector projector;
        private Datum dat;
        private short huso;

        public Utm2GeoSink(IGeometrySink target)
        {
            this.target = target;
            this.projector = new UTMProjector();
        }


        #region IGeometrySink Members

        /// <summary>
        /// Añade una recta en la geometría indicando las últimas coordenadas de la recta o poligono
        /// </summary>
        /// <param name="x">Coordenada X UTM</param>
        /// <param name="y">Coordenada Y UTM</param>
        /// <param name="z">Coordenada Z: añadida al punto y no transformada</param>
        /// <param name="m">Coordenada M: añadida al punto y no transformada</param>
        public void AddLine(double x, double y, double? z, double? m)
        {
            double lon, lat;
            projector.UtmToGeo(dat, x, y, huso, out lon, out lat);

            // Geography sinks expect latitude first, so the order is swapped relative to the
            // projector's output.
            target.AddLine(lat, lon, z, m);
        }


        /// <summary>
        /// Inicia una nueva figura (poligono o línea) en la geometría
        /// </summary>
        /// <param name="x">Coordenada X UTM</param>
        /// <param name="y">Coordenada Y UTM</param>
        /// <param name="z">Coordenada Z: añadida al punto y no transformada</param>
        /// <param name="m">Coordenada M: añadida al punto y no transformada</param>
        public void BeginFigure(double x, double y, double? z, double? m)
        {
            double lon, lat;
            projector.UtmToGeo(dat, x, y, huso, out lon, out lat);

            target.BeginFigure(lat, lon, z, m);
        }


        /// <summary>
        /// Inicia un objeto SqlGeometry del tipo indicado
        /// </summary>
        /// <param name="type">Tipo de geometría</param>
        public void BeginGeometry(OpenGisGeometryType type)
        {
            target.BeginGeometry(type);
        }


        /// <summary>
        /// Indica que se ha concluido la edición de una figura
        /// </summary>
        public void EndFigure()
        {
            target.EndFigure();
        }


        /// <summary>
        /// Indica que se ha concluido la edición de una geometría
        /// </summary>
        public void EndGeometry()
        {
            target.EndGeometry();
        }


        /// <summary>
        /// Establece el SRID de la geometría que produce la transformación
        /// </summary>
        /// <param name="srid">SRID de la geometría</param>
        public void SetSrid(int srid)
        {
            // An SRID outside the listed UTM codes throws NotSupportedException, which stops the
            // whole stream.
            this.dat = GetDatum(srid);
            this.huso = GetZone(srid);

            switch (dat.Name) 
            {
                case "WGS84":
                    // The output carries the geographic SRID of the same datum: 4326 for WGS84,
                    // 4230 for ED50 and 4258 for ETRS89.
                    target.SetSrid(4326);
                    break;
                case "ED50":
                    target.SetSrid(4230);
                    break;
                case "ETRS89":
                    target.SetSrid(4258);
                    break;
            }
        }

        private Datum GetDatum(int srid) 
        {
            switch (srid) 
            {
                case 32627:
                case 32628:
                case 32629:
                case 32630:
                case 32631:
                    return Datum.WGS84;

                case 23028:
                case 23029:
                case 23030:
                case 23031:
                    return Datum.ED50;

                case 25828:
                case 25829:
                case 25830:
                case 25831:
                    return Datum.ETRS89;

                default:
                    throw new NotSupportedException("Srid not supported: " + srid);
            }
        }

        private short GetZone(int srid) 
        {
            switch (srid) 
            {
                // Zone 27 is listed only for WGS84; ED50 and ETRS89 start at zone 28.
                case 32627:
                    return 27;
                case 23028:
                case 25828:
                case 32628:
                    return 28;
                case 23029:
                case 25829:
                case 32629:
                    return 29;
                case 23030:
                case 25830:
                case 32630:
                    return 30;
                case 23031:
                case 25831:
                case 32631:
                    return 31;
                default:
                    throw new NotSupportedException("Srid not supported: " + srid);
            }
        }

        #endregion
    }
}
