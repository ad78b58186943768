/*
 * Turns a planar geometry stream into a geography stream by passing every call to an inner
 * converter chain. The chain is either a Converter alone, or a ChangeRingOrientationSink in front
 * of it. With the second form, polygon rings are reoriented while still in x/y order, and only
 * then swapped into latitude-longitude order for the target geography sink. Callers drive it like
 * any IGeometrySink, in the usual SetSrid, BeginGeometry, figure and EndGeometry order, and the
 * target receives the matching geography calls.
 */
using System;
using Microsoft.SqlServer.Types;
using Bratetia.Argos.Sinks.Rings;
using Bratetia.Argos.Sinks.Rings.NTS;

namespace Bratetia.Argos.Sinks 
{
    public class GeometryToGeographySink : IGeometrySink
    {
        IGeometrySink converter;

        /// <summary>
        /// Ring reorientation is on by default.
        /// </summary>
        public GeometryToGeographySink(IGeographySink target)
            : this(target, true)
        {
        }

        public GeometryToGeographySink(IGeographySink target, bool checkRingOrientation)
        {
            if (checkRingOrientation)
            {
                // Shells are made counterclockwise and holes clockwise, each judged on the ring's
                // x/y order before the axes are swapped.
                converter = new ChangeRingOrientationSink(
                    ERingOrientationAction.SetCounterClockWise, ERingOrientationAction.SetClockWise,
                    new Converter(target)
                );
            }
            else
            {
                converter = new Converter(target);
            }
        }

        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            converter.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            converter.BeginFigure(x, y, z, m);
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            converter.BeginGeometry(type);
        }

        public void EndFigure()
        {
            converter.EndFigure();
        }

        public void EndGeometry()
        {
            converter.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            converter.SetSrid(srid);
        }

        #endregion

        /// <summary>
        /// Maps each geometry call one to one onto its geography counterpart, taking x as longitude
        /// and y as latitude.
        /// </summary>
        class Converter : IGeometrySink
        {
            IGeographySink geographySink;

            public Converter(IGeographySink target)
            {
                geographySink = target;
            }

            #region IGeometrySink Members

            public void AddLine(double x, double y, double? z, double? m)
            {
                // Geography sinks take latitude first, so the arguments swap: x=-3.7, y=40.4
                // becomes latitude 40.4, longitude -3.7.
                geographySink.AddLine(y, x, z, m);
            }

            public void BeginFigure(double x, double y, double? z, double? m)
            {
                geographySink.BeginFigure(y, x, z, m);
            }

            public void BeginGeometry(OpenGisGeometryType type)
            {
                // Only the seven OpenGIS types listed are forwarded; any other value starts no
                // geography on the target, though later figure and end calls still go through.
                switch (type)
                {
                    case OpenGisGeometryType.Point:
                        geographySink.BeginGeography(OpenGisGeographyType.Point);
                        break;
                    case OpenGisGeometryType.LineString:
                        geographySink.BeginGeography(OpenGisGeographyType.LineString);
                        break;
                    case OpenGisGeometryType.Polygon:
                        geographySink.BeginGeography(OpenGisGeographyType.Polygon);
                        break;
                    case OpenGisGeometryType.MultiPoint:
                        geographySink.BeginGeography(OpenGisGeographyType.MultiPoint);
                        break;
                    case OpenGisGeometryType.MultiLineString:
                        geographySink.BeginGeography(OpenGisGeographyType.MultiLineString);
                        break;
                    case OpenGisGeometryType.MultiPolygon:
                        geographySink.BeginGeography(OpenGisGeographyType.MultiPolygon);
                        break;
                    case OpenGisGeometryType.GeometryCollection:
                        geographySink.BeginGeography(OpenGisGeographyType.GeometryCollection);
                        break;
                }
            }

            public void EndFigure()
            {
                geographySink.EndFigure();
            }

            public void EndGeometry()
            {
                geographySink.EndGeography();
            }

            public void SetSrid(int srid)
            {
                geographySink.SetSrid(srid);
            }

            #endregion
        }
    }
}
