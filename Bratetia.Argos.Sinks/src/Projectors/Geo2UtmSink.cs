/*
 * Projects each vertex from geographic longitude and latitude to UTM coordinates of one fixed zone
 * through UTMProjector, and passes structure calls through unchanged. SetSrid picks both the datum
 * and the output SRID, so it must come before any figure; an SRID other than the three handled
 * throws.
 */
using System;
using Microsoft.SqlServer.Types;
using System.Data.SqlTypes;
using Bratetia.Argos.Sinks.Projectors.UTM;

namespace Bratetia.Argos.Sinks.Projectors {
    public class Geo2UtmSink:IGeometrySink {
        private IGeometrySink target;
        private UTMProjector projector;
        /// <summary>
        /// Set only by SetSrid; until then it holds the enum's default value.
        /// </summary>
        private Datum dat;
        private short huso;

        public Geo2UtmSink(short zone,IGeometrySink target) {
            projector = new UTMProjector();
            huso = zone;
            this.target = target;
        }

        public void AddLine(double x, double y, double? z, double? m) {
            double x1, y1;
            // x is longitude and y is latitude here, so y is passed first; Z and M are kept.
            projector.GeoToUtm(dat, y, x, huso, out x1, out y1);
            target.AddLine(x1, y1, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m) {
            double x1, y1;
            projector.GeoToUtm(dat, y, x, huso, out x1, out y1);
            target.BeginFigure(x1, y1, z, m);
        }

        public void BeginGeometry(OpenGisGeometryType type) {
            target.BeginGeometry(type);
        }

        public void EndFigure() {
            target.EndFigure();
        }

        public void EndGeometry() {
            target.EndGeometry();
        }

        public void SetSrid(int srid) {
            switch (srid) {
                // The output SRID is the datum's UTM series plus the zone: in zone 30, ED50 gives
                // 23030, ETRS89 gives 25830 and WGS84 gives 32630.
                case 4230: dat = Datum.ED50; target.SetSrid(23000 + huso); break;
                case 4258: dat = Datum.ETRS89; target.SetSrid(25800 + huso); break;
                case 4326: dat = Datum.WGS84; target.SetSrid(32600 + huso); break;
                default: throw new ArgumentException("Srid not supported: " + srid.ToString());
            }
        }
    }
}
