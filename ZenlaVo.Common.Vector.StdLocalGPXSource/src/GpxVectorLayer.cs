/*
 * Turns GPX text, or an already deserialized gpx object, into map geometries. The string
 * constructor moves every element into the GPX 1.1 namespace before deserializing, and leaves
 * gpxFile null if that fails. Trkpts, Wpts and the cached Extension read raw WGS84 longitude and
 * latitude. GetGeometries projects the points to Google Mercator and builds one line for the track
 * plus one point per waypoint, each with a single text attribute. GpsServerProvider calls
 * GetGeometries for each layer and treats a null result as a failed file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Xml;

namespace ZenlaVo.Common.Vector.StdLocalGPXSource
{
	public class GpxVectorLayer
    {
        /// <summary>
        /// Labels used in the waypoint attribute text; they are public, static and writable, and
        /// the static constructor hands this type to Helpers.TranslateMessages.
        /// </summary>
        public static String MSG_Desc = "Desc";
        public static String MSG_Name = "Nombre";
        public static String MSG_Ele = "Elevación";
        public static String MSG_Time = "Fecha/Hora";
        
        /// <summary>
        /// The GPX 1.1 namespace, the same one the gpx class declares for XML serialization; the
        /// string constructor moves elements into it.
        /// </summary>
        public static String MSG_Header = "http://www.topografix.com/GPX/1/1";
        public static String MSG_IncorrectFormat = "El fichero no tiene el formato correcto";

	    /// <summary>
	    /// Runs once, before the first instance or static member of the type is used.
	    /// </summary>
	    static GpxVectorLayer()
	    {
	        Helpers.TranslateMessages<GpxVectorLayer>();
	    }

        private DoubleBox extension;
	    /// <summary>
	    /// Computed from track points only on first read, then cached. Waypoints are not included,
	    /// and a file with no track gives (0,0,0,0). For points (1,5), (3,2) and (0,4): the first
	    /// point sets the X bounds to 1 and the Y bounds to 5, (3,2) raises maxX to 3 and lowers
	    /// minY to 2, and (0,4) lowers minX to 0, giving (0,2,3,5).
	    /// </summary>
	    public DoubleBox Extension
	    {
	        get
	        {
	            if (extension != null)
	                return extension;
	            double minX = 0;
	            double minY = 0;
	            double maxX = 0;
	            double maxY = 0;
	            var assigned = true;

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
                        // else if is enough here: once the bounds hold a point, a value cannot be
                        // both below the minimum and above the maximum.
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
	            extension = new DoubleBox(minX, minY, maxX, maxY);
	            return extension;
	        }
	    }

	    /// <summary>
	    /// Built anew on each read from the single track segment list, with X as longitude and Y as
	    /// latitude, both converted from decimal. It is empty when there is no parsed file or no
	    /// track.
	    /// </summary>
	    public List<DoublePoint> Trkpts
	    {
	        get
	        {
	            var trkpts = new List<DoublePoint>();
	            if (gpxFile == null || gpxFile.trk==null)
	                return trkpts;
	            foreach (var point in gpxFile.trk.trkseg)
	            {
	                trkpts.Add(new DoublePoint((double)point.lon, (double)point.lat));
	            }
	            return trkpts;
	        }
	    }

        public List<DoublePoint> Wpts
        {
            get
            {
                var wpts = new List<DoublePoint>();
                if (gpxFile == null || gpxFile.wpt == null)
                    return wpts;
                foreach (var point in gpxFile.wpt)
                {
                    wpts.Add(new DoublePoint((double)point.lon, (double)point.lat));
                }
                return wpts;
            }
        }

        gpx gpxFile;
	    /// <summary>
	    /// Seed for geometry IDs, incremented once per geometry by GetGeometries, so a later call
	    /// hands out new IDs. At 437 ms and 12 s past the minute the seed is 43712, and it always
	    /// falls between 0 and 99959.
	    /// </summary>
	    long id;

        public GpxVectorLayer(gpx gpxFile)
        {
            this.gpxFile = gpxFile;
            id = DateTime.Now.Millisecond * 100 + DateTime.Now.Second;
        }
        
        
        XDocument xDocument;
		/// <summary>
		/// Malformed XML throws from XDocument.Parse, which sits outside the try. Any failure after
		/// parsing is swallowed and leaves gpxFile null and id 0.
		/// </summary>
		public GpxVectorLayer(String gpxFileContent)
		{
			var xmlSerialization = new XmlSerialization();
			xDocument = XDocument.Parse(gpxFileContent);
            String mHeader = "";
			if (xDocument.Root != null)
			    try
			    {
			        for (var currAttr = xDocument.Root.FirstAttribute; currAttr != null; currAttr = currAttr.NextAttribute)
			        {
			            // An empty default namespace is filled with the GPX 1.1 one; a non-empty
			            // one is remembered so that its text can be swapped below.
			            if (currAttr.Name == "xmlns")
			            {
			                if (String.IsNullOrEmpty(currAttr.Value))
			                    currAttr.SetValue(MSG_Header);
			                else
			                    mHeader = currAttr.Value;
			            }
			        }
			        // Elements with no namespace are moved into the GPX 1.1 namespace so the
			        // serializer, which matches on it, recognizes them.
			        foreach (var element in xDocument.Root.DescendantsAndSelf())
			            if (element.Name.Namespace == XNamespace.None)
			                element.Name = XNamespace.Get(MSG_Header) + element.Name.LocalName;

			        var objXml = xDocument.ToString();
			        if (!String.IsNullOrEmpty(mHeader) )
			            objXml = objXml.Replace(mHeader, MSG_Header);
                    var gpx = xmlSerialization.Deserialize<gpx>(objXml);
			        gpxFile = gpx;
                    id = DateTime.Now.Millisecond * 100 + DateTime.Now.Second;
			    }
			    catch (Exception){}
		}
        


        /// <summary>
        /// The box argument is not used: all of the file's geometries are returned. A new WGS84 to
        /// Google Mercator projector is created on each call.
        /// </summary>
        public IList<IGeometryEntity> GetGeometries(DoubleBox box)
        {
            var geoTrf = new StdGeoTrf();
            geoTrf.CreateProjector(SridInfo.WGS84, SridInfo.GOOGLE_MERCATOR, Mallas.EPSG_2009);

            var geometries = new List<IGeometryEntity>();
            var dbLine = new DoubleLine();
            // A null result tells the provider that this file did not load. A file that loaded but
            // has no trk or wpt returns only the geometries it has.
            if (gpxFile == null)
                return null;
            if (gpxFile.trk != null)
            {
            foreach(var point in gpxFile.trk.trkseg)
            {
                var newPoint= geoTrf.Trf(new DoublePoint((double)point.lon, (double)point.lat));
                dbLine.Add(newPoint);
            }

            // The whole track becomes one line in trkseg order, with the attribute text "name -
            // desc". With id at 43712, the track gets 43712 and the first waypoint gets 43713.
            var dbLineEntity = new GeometryEntity
            {
                Shape = dbLine,
                Attributes = new object[] {gpxFile.trk.name + " - " + gpxFile.trk.desc},
                ID = id++
            };

            geometries.Add(dbLineEntity);
            }

            if (gpxFile.wpt != null)
            foreach (var point in gpxFile.wpt)
            {
                var newPoint = geoTrf.Trf(new DoublePoint((double)point.lon, (double)point.lat));
                // Each waypoint's attribute puts the name and description on one line and the
                // elevation and time on a second, using the MSG_ labels.
                var pointEntity = new GeometryEntity
                {
                    Shape = newPoint,
                    Attributes = new object[] { MSG_Name + ": " + point.name + " - " + MSG_Desc + ": " + point.desc + "\n" + MSG_Ele + ": " + point.ele + " - " + MSG_Time + ": " + point.time},
                    ID = id++
                };
                geometries.Add(pointEntity);
            }

            return geometries; 
        }
}
}
