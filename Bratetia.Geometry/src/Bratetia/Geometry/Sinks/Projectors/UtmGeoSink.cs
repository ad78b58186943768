/*
 * Turns UTM coordinates passing through an IGeometrySink back into geographic ones and forwards
 * every call to a target sink, reversing GeoUtmSink. SetSrid derives both the datum and the zone
 * from the incoming UTM SRID, gives the target the geographic SRID of that datum and builds the
 * projector, so it must run before any BeginFigure or AddLine. Outgoing points carry longitude as
 * x and latitude as y, with z and m passed through.
 */
using System;

using Microsoft.SqlServer.Types;
using Bratetia.CoordinateSystem;
using Bratetia.TransverseMercator;

namespace Bratetia.Geometry.Sinks.Projectors
{
	/// <summary>
	/// Transforma las coordenadas de un IGeometrySink de coordenadas UTM a coordenadas Geodésicas,
	/// usando como datum ED50, WGS84, ETRS89
	/// </summary>
	public class UtmGeoSink : IGeometrySink
	{
		private IGeometrySink target;
		private TransverseMercator.TransverseMercator transverseMercator;
		private short zone;
		
		public UtmGeoSink(IGeometrySink target)
		{
			this.target=target;
		}

		#region IGeometrySink Members

		public void AddLine(double x, double y, double? z, double? m)
		{
			double lat,lng;
			this.transverseMercator.UtmGeo(x,y,zone,out lat,out lng);
			this.target.AddLine(lng,lat,z,m);
		}

		public void BeginFigure(double x, double y, double? z, double? m)
		{
			double lat,lng;
			this.transverseMercator.UtmGeo(x,y,zone,out lat,out lng);
			this.target.BeginFigure(lng,lat,z,m);
		}

		public void BeginGeometry(OpenGisGeometryType type)
		{
			this.target.BeginGeometry(type);
		}

		public void EndFigure()
		{
			this.target.EndFigure();
		}

		public void EndGeometry()
		{
			this.target.EndGeometry();
		}

		public void SetSrid(int srid)
		{
			Datum datum=getDatum(srid);
			this.zone=getZone(srid);
			// These geographic SRIDs are the same ones GeoUtmSink accepts, so each sink's output
			// SRID can be fed to the other.
			switch(datum.Name)
			{
				case "ED50": 
					target.SetSrid(4230);
					break;
				case "ETRS89": 
					target.SetSrid(4258);
					break;
				case "WGS84": 
					target.SetSrid(4326);
					break;
			}
			this.transverseMercator=new TransverseMercator.TransverseMercator(datum);
		}

		#endregion

		/// <summary>
		/// Only the listed codes are accepted: WGS84 zones 27 to 31, and ED50 and ETRS89 zones 28
		/// to 31. Anything else throws NotSupportedException, where GeoUtmSink throws
		/// ArgumentException.
		/// </summary>
		private Datum getDatum(int a)
		{
			switch(a)
			{
				case 32627:
				case 32628:
				case 32629:
				case 32630:
				case 32631:
					return new DatumWGS84();
				case 23028:
				case 23029:
				case 23030:
				case 23031:
					return new DatumED50();
				case 25828:
				case 25829:
				case 25830:
				case 25831:
					return new DatumETRS89();
				default:
					throw new NotSupportedException("SRID not supported: " + a.ToString());
			}
		}

		/// <summary>
		/// The zone is the last two digits of each accepted code, e.g. 25830 gives 30. SetSrid
		/// calls getDatum first, so an unsupported code already fails there.
		/// </summary>
		private short getZone(int a)
		{
			switch(a)
			{
				case 32627: return 27;
				case 23028: 
				case 25828: 
				case 32628: return 28;
				case 23029: 
				case 25829: 
				case 32629: return 29;
				case 23030: 
				case 25830: 
				case 32630: return 30;
				case 23031: 
				case 25831: 
				case 32631: return 31;
				default:
					throw new NotSupportedException("SRID not supported: " + a.ToString());
            }
		}
	}
}
