/*
 * Converts points, lines, areas and boxes between UTM and geographic coordinates, using one of
 * three datums, each with a shared TransverseMercator projector. Geographic values are divided by
 * Params.FacGeo to get degrees before projecting, and inverse results are multiplied by it again.
 * The datum depends on whether the position lies inside a fixed longitude/latitude rectangle; for
 * UTM input that rectangle is first projected into the zone and cached. Instance methods are
 * reached through GetInstance. Box conversions sample points along the edges, and FixUtmZone
 * chains an inverse and a forward conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bratetia.CoordinateSystem;
using Bratetia.TransverseMercator;

namespace Bratetia.Geometry
{
    public class UtmProjector
    {
        private UtmProjector()
        {
        }

        private static UtmProjector _UtmProjector;
        /// <summary>
        /// Per-zone cache filled lazily by GetDatumED50UTMBox; each value is {minX, minY, maxX,
        /// maxY} in UTM metres for that zone.
        /// </summary>
        private static Dictionary<short, double[]> _DatumED50UTMBox;
        /// <summary>
        /// Serves only as the lock object in GetInstance.
        /// </summary>
        private static string miembroEstaticoPublico = "";

        #region Miembros Estáticos

		// Puntos extremos (lon min, lat min, lon max, lat max)
		private static double[] _ED50extremSevilla = new double[] { -10.0, 35.0, 4.5, 44.0 };

        public static readonly Datum DatumED50 = new DatumED50(false);
        public static readonly Datum DatumWGS84 = new DatumWGS84(false);
        public static readonly Datum DatumETRS89 = new DatumETRS89(false);

        /// <summary>
        /// Built once per datum and shared by all conversions; GetTransverseMercator picks among
        /// them by datum name.
        /// </summary>
        public static readonly TransverseMercator.TransverseMercator TMDatumED50 =
            new Bratetia.TransverseMercator.TransverseMercator(DatumED50);

        public static readonly TransverseMercator.TransverseMercator TMDatumETRS89 =
            new Bratetia.TransverseMercator.TransverseMercator(DatumETRS89);

        public static readonly TransverseMercator.TransverseMercator TMDatumWGS84 =
            new Bratetia.TransverseMercator.TransverseMercator(DatumWGS84);

        #endregion

        #region Métodos Estáticos

		/// <summary>
		/// Projects the corners of the geographic rectangle into the zone, always with the WGS84
		/// projector, and keeps their UTM bounding box. Later calls for the same zone return the
		/// cached array without projecting again.
		/// </summary>
		public static double[] GetDatumED50UTMBox(short zone)
		{
			Bratetia.TransverseMercator.TransverseMercator tm = TMDatumWGS84;
			if (_DatumED50UTMBox == null)
				_DatumED50UTMBox = new Dictionary<short, double[]>();
			if (!_DatumED50UTMBox.ContainsKey(zone))
			{
                double minX, minY;
                double maxX, maxY;

				minX = minY = double.MaxValue;
                maxX = maxY = double.MinValue;

                double x, y;

				// Corners are taken in the order (lat 35, lon -10), (35, 4.5), (44, 4.5), (44,
				// -10); only these four points feed the min/max.
				tm.GeoUtm(_ED50extremSevilla[1], _ED50extremSevilla[0], zone, out x, out y);
                minX = Math.Min(minX, x);
                minY = Math.Min(minY, y);
                maxX = Math.Max(maxX, x);
                maxY = Math.Max(maxY, y);

				tm.GeoUtm(_ED50extremSevilla[1], _ED50extremSevilla[2], zone, out x, out y);
                minX = Math.Min(minX, x);
                minY = Math.Min(minY, y);
                maxX = Math.Max(maxX, x);
                maxY = Math.Max(maxY, y);

				tm.GeoUtm(_ED50extremSevilla[3], _ED50extremSevilla[2], zone, out x, out y);
                minX = Math.Min(minX, x);
                minY = Math.Min(minY, y);
                maxX = Math.Max(maxX, x);
                maxY = Math.Max(maxY, y);

				tm.GeoUtm(_ED50extremSevilla[3], _ED50extremSevilla[0], zone, out x, out y);
                minX = Math.Min(minX, x);
                minY = Math.Min(minY, y);
                maxX = Math.Max(maxX, x);
                maxY = Math.Max(maxY, y);

                _DatumED50UTMBox.Add(zone, new double[] { minX, minY, maxX, maxY });
			}
			return _DatumED50UTMBox[zone];
		}

		/// <summary>
		/// Obtiene el datum para unas coordenadas geográficas
		/// </summary>
		public static Datum GetDatum(double lat, double lon)
		{
			// Any coordinate outside the rectangle gives WGS84; bounds are inclusive, so lon -10
			// or lat 44 still counts as inside.
			if (lon < _ED50extremSevilla[0])
				return DatumWGS84;
			if (lon > _ED50extremSevilla[2])
				return DatumWGS84;
			if (lat < _ED50extremSevilla[1])
				return DatumWGS84;
			if (lat > _ED50extremSevilla[3])
				return DatumWGS84;
			// Inside the rectangle the result depends only on SRID.SRIDpeninsula; a value other
			// than the two tested gives null.
			if (SRID.SRIDpeninsula == 994258)
				return DatumETRS89;
			if (SRID.SRIDpeninsula == 994230)
				return DatumED50;
			return null;
		}

		/// <summary>
		/// Obtiene el datum para unas coordenadas UTM en una zona
		/// </summary>
		public static Datum GetDatum(double x, double y, short zone)
		{
			// Same test as the geographic overload, but against the zone's projected bounding box,
			// so a point inside that box but off the curved projected outline still counts as
			// inside.
			double[] box = GetDatumED50UTMBox(zone);
			if (x < box[0])
				return DatumWGS84;
			if (x > box[2])
				return DatumWGS84;
			if (y < box[1])
				return DatumWGS84;
			if (y > box[3])
				return DatumWGS84;
			if (SRID.SRIDpeninsula == 994258)
				return DatumETRS89;
			if (SRID.SRIDpeninsula == 994230)
				return DatumED50;
			return null;
		}

		public static Datum GetDatum(GPoint gp)
		{
			// Point coordinates are stored scaled; dividing by Params.FacGeo gives the degrees the
			// rectangle is expressed in, with Y as latitude and X as longitude.
			double lat = gp.Y / Params.FacGeo;
			double lon = gp.X / Params.FacGeo;
			return GetDatum(lat, lon);
		}
		#endregion Miembros Estáticos

		#region Inst

		public static UtmProjector GetInstance()
		{
			// The outer check skips locking once the instance exists; the inner check stops two
			// threads that both passed the outer one from each creating an instance.
			if (_UtmProjector == null)
				lock(miembroEstaticoPublico)
				{
					if (_UtmProjector == null)
						_UtmProjector = new UtmProjector();
				}
			return _UtmProjector;
		}
		#region Conversion de coordenadas			
        public XPoint UtmToGeo(XPoint p, short zone)
        {
            // The datum is chosen from the UTM position itself, and the returned XPoint holds
            // longitude in X and latitude in Y, both scaled by Params.FacGeo.
            Datum datum = UtmProjector.GetDatum(p.X, p.Y, zone);
            TransverseMercator.TransverseMercator tma = null;
            tma = GetTransverseMercator(datum);

            double lat;
            double lon;

            tma.UtmGeo(p.X, p.Y, zone, out lat, out lon);

            lat = lat * Params.FacGeo;
            lon = lon * Params.FacGeo;

            return new XPoint(lon, lat);
        }

        /// <summary>
        /// A datum whose name matches none of the three cases yields null.
        /// </summary>
        private static TransverseMercator.TransverseMercator GetTransverseMercator(Datum datum)
        {
            TransverseMercator.TransverseMercator resul = null;
            switch (datum.Name)
            {
                case Datum.ED50:
                    resul = TMDatumED50;
                    break;
                case Datum.ETRS89:
                    resul = TMDatumETRS89;
                    break;
                case Datum.WGS84:
                    resul = TMDatumWGS84;
                    break;
            }

            return resul;
        }

        public XPoint GeoToUtm(XPoint gp, short zone)
        {
            // Each point picks its own datum, so neighbouring points on either side of the
            // rectangle edge may be projected with different datums.
            Datum datum = GetDatum(new GPoint(gp));
            return GeoToUtm(gp, zone, datum);
        }

		/// <summary>
		/// Uses the given datum as is; the box conversion relies on this so every sampled point
		/// shares one datum.
		/// </summary>
		public XPoint GeoToUtm(XPoint gp, short zone, Datum datum)
		{
			double lat = gp.Y/Params.FacGeo;
			double lon = gp.X/Params.FacGeo;

			TransverseMercator.TransverseMercator tma = GetTransverseMercator(datum);
			double x, y;
			tma.GeoUtm(lat, lon, zone, out x, out y);

			return new XPoint(x,y);
		}


        #region Conversion de linea
        public XPoint[] UtmToGeo(UtmBox ube)
		{
			return UtmToGeo((XBox) ube, ube.Zone);
		}

		/// <summary>
		/// GetGeo takes the x step first, so the loops walk the border in sixths: up the P1.X side
		/// (5 points), along P2.Y (5), down the P2.X side (5), then back along P1.Y to P1 (6). This
		/// gives 21 points, with P1 both first and last.
		/// </summary>
		public XPoint[] UtmToGeo(XBox b, short zone)
		{	
			System.Collections.ArrayList al = new System.Collections.ArrayList();

			int i = 0;
			int j = 0;
			for(;i<5; i++)
				GetGeo(b, j, i, al, zone);
			i = 5;
			j = 0;
			for(;j<5; j++)
				GetGeo(b, j, i, al, zone);
			j = 5;
			i = 5;
			for(;i>0; i--)
				GetGeo(b, j, i, al, zone);
			i = 0;
			j = 5;
			for(;j>=0; j--)
				GetGeo(b, j, i, al, zone);
			XPoint[] pps = new XPoint[al.Count];
			al.CopyTo(pps);
			return pps;
		}
		
		public GLine UtmToGeo(XPoint[] l, short zone)
		{
			GLine ll = new GLine();
			for(int i = 0; i< l.Length; i++)
			{
				XPoint p = UtmToGeo(l[i], zone);
                ll.Add(p);
			}
			return ll;
		}

		/// <summary>
		/// Each point is converted on its own and keeps its order; the same holds for the array and
		/// GLine overloads.
		/// </summary>
		public GLine UtmToGeo(XPointCollection utmColl, short zone)
		{
			GLine ret = new GLine();
			foreach(XPoint p in utmColl)
				ret.Add(UtmToGeo(p, zone));
			return ret;
		}

		/// <summary>
		/// Each ring is converted on its own through the line overload and wrapped in a new GRing,
		/// so ring order is kept.
		/// </summary>
		public GArea UtmToGeo(GArea area, short zone)
		{
			GArea ga = new GArea();
			foreach(GRing r in area)
			{
				GRing r2 = new GRing(UtmToGeo((GLine) r, zone));
				ga.Add(r2);
			}
			return ga;
		}
		
		public XPoint[] UtmToGeo(GLine l, short zone)
		{
			XPoint[] points = new XPoint[l.Count];

			for(int i=0; i<l.Count; i++)
				points[i] = UtmToGeo(l[i], zone);
			return points;
		}
        #endregion Conversion de linea

		public XPoint[] GeoToUtm(XPoint[] gps, short zone)
		{
			XPoint[] p = new XPoint[gps.Length];
			for(int i=0; i<gps.Length; i++)
				p[i] = GeoToUtm(gps[i], zone);
			return p;
		}

		public UtmBox GeoToUtm(XBox gBox)
		{
			// The zone comes from the longitude of the box centre.
			short zone = this.GetUtmZone(gBox);
			return GeoToUtm(gBox, zone);
		}

		public UtmBox GeoToUtm(XBox b, short zone)
		{
			// One datum, chosen at the box centre, is used for every sampled point.
			return GeoToUtm(b, zone, GetDatum(new GPoint(b.Center.X, b.Center.Y)));
		}
		public UtmBox GeoToUtm(XBox b, short zone, Datum datum)
		{
			UtmBox ub = null;
			// A 5x5 grid in quarter steps is walked, and only cells with i or j equal to 0 or 4
			// are projected: 25 minus the inner 9 leaves 16 border points. The first one seeds the
			// box and the rest extend it.
			for(int i=0;i<5;i++)
			{
				for(int j=0;j<5;j++)
					if (i<=0 || i>=4 || j<=0 || j>=4)
					{
						double x1 = (b.P1.X +  i * (b.P2.X - b.P1.X) /4);
						double y1 = (b.P1.Y +  j * (b.P2.Y - b.P1.Y) /4);
                        XPoint pup = GeoToUtm(new XPoint(x1, y1), zone, datum);
						if (ub == null)
						{
							ub = new UtmBox(new XBox(pup), zone, datum);
						}
						else
						{
							ub.ExtendToPoint(pup);
						}
					}
			}
			return ub;
		}
		public XPoint GeoToUtm(XPoint gp)
		{
			short zone = GetUtmZone(gp);
			return GeoToUtm(gp, zone);
		}

		/// <summary>
		/// Convierte una linea de grados geográficos en UTM
		/// </summary>
		/// <param name="l"></param>
		/// <param name="zone"></param>
		/// <returns></returns>
		public XPoint[] GeoToUtm(GLine l, short zone)
		{
			XPoint[] points = new XPoint[l.Count];
			for(int i=0; i<l.Count; i++)
				points[i] = GeoToUtm(l[i], zone);
			return points;
		}

		/// <summary>
		/// Convierte de grados geográficos a UTM un área
		/// </summary>
		/// <param name="area"></param>
		/// <param name="zone"></param>
		/// <returns></returns>
		public GArea GeoToUtm(GArea area, short zone)
		{
			GArea ga = new GArea();
			foreach(GRing r in area)
			{
				GRing r2 = new GRing(GeoToUtm((GLine)r, zone));
				ga.Add(r2);
			}
			return ga;
		}

		#region UtmZone
		/// <summary>
		/// Obtiene la zona UTM
		/// </summary>
		/// <param name="box">Caja en coordenadas geográficas</param>
		/// <returns>short</returns>
		public short GetUtmZone(XBox box)
		{
			return GetUtmZone(box.Center.X);
		}

		public short GetUtmZone(XPoint gp)
		{
			return GetUtmZone(gp.X);
		}


		/// <summary>
		/// Obtiene la zona UTM para una longitud dada.
		/// </summary>
		/// <param name="longDegree">Longitud</param>
		/// <returns>short</returns>
		public short GetUtmZone(double longDegree)
		{
			// Example: a stored longitude equal to -3.7 degrees gives (176.3 / 6) + 1 = 30.38,
			// truncated to zone 30; longitude 0 gives 31.
			longDegree = longDegree / Params.FacGeo;

			if (longDegree < -180 || longDegree > 180)
				throw new ArgumentOutOfRangeException();

			return (short) (((180 + longDegree) / 6) + 1);
		}
		#endregion UtmZone

		/// <summary>
		/// The centre goes to geographic coordinates in the old zone and then back to UTM in the
		/// zone its longitude falls in. The copy keeps the original width and height and is
		/// recentred there. Its datum is not copied, so UtmBox computes it on first read from the
		/// new centre and zone.
		/// </summary>
		public UtmBox FixUtmZone(UtmBox ube)
		{
			// Convertimos a grados el centro para hallar su zona
			XPoint point = ube.Center;
			XPoint geo = UtmToGeo(point, ube.Zone);
			short newZone = GetUtmZone(geo.X);
			XPoint utm = this.GeoToUtm(geo, newZone);
			// Creamos un nuevo UTM Box para devolver el resultado
			UtmBox ret = new UtmBox(ube);
			ret.Center = utm;
			ret.Zone = newZone;
			return ret;
		}
		#endregion Inst

		/// <summary>
		/// i selects the x position and j the y position, each in fifths of the box side, so 0
		/// gives P1 and 5 gives P2 on that axis.
		/// </summary>
		private void GetGeo(XBox b, int i, int j, IList al, short zone)
		{
			double x1 = (b.P1.X +  i * (b.P2.X - b.P1.X) /5);
			double y1 = (b.P1.Y +  j * (b.P2.Y - b.P1.Y) /5);
			XPoint pup = new XPoint(x1, y1);
			al.Add(UtmToGeo(pup, zone));
		}
        #endregion Conversion de coordenadas
    }
}
