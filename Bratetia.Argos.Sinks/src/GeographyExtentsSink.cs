/*
 * Tracks the bounding box of every vertex sent through the geography sink interface, as plain
 * minimum and maximum latitude and longitude. The constructor and Reset put the four fields at
 * opposite extremes, and each BeginFigure or AddLine vertex widens them. The getters then read the
 * result. One instance can serve several geographies in turn if Reset is called between them;
 * otherwise the box keeps growing across them.
 */
using System;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks 
{
    public class GeographyExtentsSink: IGeographySink
    {
        double minLat;
        double minLon;
        double maxLat;
        double maxLon;

        public GeographyExtentsSink()
        {
            Reset();
        }

        public double MinLat
        {
            get
            {
                // Double.MaxValue is the value Reset leaves, so if it is still here no vertex has
                // arrived; any real latitude is smaller.
                if (minLat == Double.MaxValue)
                {
                    throw new ApplicationException("Sink not executed");
                }
                return minLat;
            }
        }

        public double MinLon
        {
            get
            {
                if (minLon == Double.MaxValue)
                {
                    throw new ApplicationException("Sink not executed");
                }
                return minLon;
            }
        }

        public double MaxLat
        {
            get
            {
                if (maxLat == Double.MinValue)
                {
                    throw new ApplicationException("Sink not executed");
                }
                return maxLat;
            }
        }

        public double MaxLon
        {
            get
            {
                if (maxLon == Double.MinValue)
                {
                    throw new ApplicationException("Sink not executed");
                }
                return maxLon;
            }
        }

        public void Reset()
        {
            // Starting the minimums at MaxValue and the maximums at MinValue lets the first vertex
            // replace all four; a lone point (10, 20) gives a zero-size box there.
            minLat = minLon = Double.MaxValue;
            maxLat = maxLon = Double.MinValue;
        }

        #region IGeographySink Members

        public void AddLine(double latitude, double longitude, double? z, double? m)
        {
            minLat = System.Math.Min(minLat, latitude);
            minLon = System.Math.Min(minLon, longitude);
            maxLat = System.Math.Max(maxLat, latitude);
            maxLon = System.Math.Max(maxLon, longitude);
        }

        public void BeginFigure(double latitude, double longitude, double? z, double? m)
        {
            // The starting points of figures count too; without this, the first vertex of each
            // ring or line would be left out of the box.
            minLat = System.Math.Min(minLat, latitude);
            minLon = System.Math.Min(minLon, longitude);
            maxLat = System.Math.Max(maxLat, latitude);
            maxLon = System.Math.Max(maxLon, longitude);
        }

        public void BeginGeography(OpenGisGeographyType type)
        {
        }

        public void EndFigure()
        {
        }

        public void EndGeography()
        {
        }

        public void SetSrid(int srid)
        {
        }

        #endregion
    }
}
