/*
 * Projects geographic coordinates streamed through an IGeometrySink into UTM for a fixed zone and
 * forwards every call to a wrapped target sink. SetSrid picks the datum from the incoming SRID,
 * gives the target the matching UTM SRID and builds the projector, so it must run before any
 * BeginFigure or AddLine. Point calls are projected, while geometry and figure boundaries pass
 * through unchanged.
 */
using System;

using Microsoft.SqlServer.Types;
using Bratetia.CoordinateSystem;
using Bratetia.TransverseMercator;

namespace Bratetia.Geometry.Sinks.Projectors
{
	/// <summary>
	/// Transforma las coordenadas de un IGeometrySink de coordenadas Geodésicas a coordenadas UTM,
	/// usando como datum ED50, WGS84, ETRS89
	/// </summary>
	public class GeoUtmSink : IGeometrySink
	{
		private IGeometrySink target;
		private TransverseMercator.TransverseMercator transverseMercator;
		private short zone;
		
		public GeoUtmSink(short zone,IGeometrySink target)
		{
			this.zone=zone;
			this.target=target;
		}

		#region IGeometrySink Members

		public void AddLine(double x, double y, double? z, double? m)
		{
			double utmx,utmy;
			// The incoming y goes to GeoUtm first and x second; z and m are forwarded untouched.
			this.transverseMercator.GeoUtm(y,x,zone,out utmx,out utmy);
			this.target.AddLine(utmx,utmy,z,m);
		}

		public void BeginFigure(double x, double y, double? z, double? m)
		{
			double utmx,utmy;
			this.transverseMercator.GeoUtm(y,x,zone,out utmx,out utmy);
			this.target.BeginFigure(utmx,utmy,z,m);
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
			Datum datum;
			switch(srid)
			{
				case 4230:
					datum=new DatumED50();
					// The output SRID is 23000 plus the zone, e.g. zone 30 gives 23030, which
					// UtmGeoSink maps back to ED50 zone 30.
					target.SetSrid(23000+this.zone);
					break;
				case 4258:
					datum=new DatumETRS89();
					target.SetSrid(25800+this.zone);
					break;
				case 4326:
					datum=new DatumWGS84();
					target.SetSrid(32600+this.zone);
					break;
				default:
					throw new ArgumentException("SRID not supported: " + srid.ToString());
			}
			this.transverseMercator=new TransverseMercator.TransverseMercator(datum);
		}

		#endregion
	}
}
