/*
 * Wraps an already deserialized gpx and reads from it the track points, the waypoints and a
 * bounding box of the track points. Nothing is cached: each property read and each Extension call
 * walks the file again.
 */
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Vector.StdLocalGPXSource
{
    public class GpxVectorLayerCfg
    {
        gpx gpxFile;

        public GpxVectorLayerCfg(gpx gpxFile)
        {
            this.gpxFile = gpxFile;
        }

        /// <summary>
        /// Requires gpxFile, its trk and trkseg to be non-null; unlike GpxVectorLayer.Trkpts, there
        /// is no empty fallback. X is longitude and Y is latitude.
        /// </summary>
        public List<DoublePoint> Trkpts {
    	    get {
                var trkpts = new List<DoublePoint>();
                foreach (var point in gpxFile.trk.trkseg)
                {
                    trkpts.Add(new DoublePoint((double)point.lon, (double)point.lat)); 
                }
                return trkpts;
    	    }
    	}

        /// <summary>
        /// Requires gpxFile and its waypoint list to be non-null.
        /// </summary>
        public List<DoublePoint> Wpts
        {
            get
            {
                var wpts = new List<DoublePoint>();
                foreach (var point in gpxFile.wpt)
                {
                    wpts.Add(new DoublePoint((double)point.lon, (double)point.lat));
                }
                return wpts;
            }
        }

        


        /// <summary>
        /// The same min/max scan as GpxVectorLayer.Extension over track points only, recomputed on
        /// each call; an empty track gives (0,0,0,0).
        /// </summary>
        public DoubleBox Extension()
        {
            double minX=0;
    	    double minY=0;
    	    double maxX=0;
    	    double maxY=0;
            bool assigned = true;

            foreach (var pt in Trkpts)
            {
                if (assigned)
                {
                    minX = pt.X;
                    maxX = pt.X;
                    minY = pt.Y;
                    maxY = pt.Y;
                    assigned = false;
                }
                else
                {
                    if (pt.X < minX)
                        minX = pt.X;
                    else if (pt.X > maxX)
                        maxX = pt.X;
                    if (pt.Y < minY)
                        minY = pt.Y;
                    else if (pt.Y > maxY)
                        maxY = pt.Y;
                }
            }
    	    return new DoubleBox(minX, minY, maxX, maxY);
    	}
    }
}
