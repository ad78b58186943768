/*
 * Shifts coordinates between ED50 and ETRS89 by bilinear interpolation over NTv2 shift nodes read
 * from zipped .gsb files in the application directory. The first construction loads two static
 * grid sets under a lock: one from files ending 2009.gsb.zip, with optional XML use polygons, and
 * one from files ending 2005.gsb.zip. Ed2Et picks a set by its Mallas argument, chooses the
 * containing subgrid and interpolates the four nodes around the point. Et2Ed inverts it by
 * repeated calls to Ed2Et.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Xml;

namespace ZenlaVo.Common.Geography
{
    /// <summary>
    /// Class that implements the NTv2 reading and computing functions
    /// </summary>
    /// <remarks>
    /// NTv2 is a datum shift system created by the Canadian Government and it's used through
    /// most of the world.
    /// The NTv2 format is described in file NTV2_Format_Specification (v1.0 - 3 April 1991)
    /// NTv2.0 detailed format specifications for NADCON-5 release 2:
    /// http://www.nrcan.gc.ca/sites/www.nrcan.gc.ca/files/geodesy/pdf/grids/NTv2_Format_Specification_1.0.pdf
    /// </remarks>
    public class NTV2DatumShift
    {
        public NTV2DatumShift()
        {
            CheckGrids();
    
        }

        private void CheckGrids()
        {
            // Skips the lock once both sets are loaded.
            if (grids != null && ancientGrids != null)
                return;
            // Concurrent first constructions load each set only once. Each set is tested again
            // inside the lock because another thread may have filled it while this one waited.
            lock (locker)
            {
                // Uses the private probing path when the domain defines one, else the base
                // directory; only that top directory is searched.
                var basePath = AppDomain.CurrentDomain.RelativeSearchPath;
                if (string.IsNullOrEmpty(basePath))
                {
                    basePath = AppDomain.CurrentDomain.BaseDirectory;
                }
                if (grids == null)
                {
                    // A matching zip may hold several entries. .gsb entries add subgrids, .xml
                    // entries add use polygons, and other extensions are ignored.
                    var pathsNew  = Directory.GetFiles(basePath, "*2009.gsb.zip");
                    var xsubGrids = new List<SubGrid>();
                    usePolygonGrids = new List<USEPOLYGONGRID>();

                    foreach (string path in pathsNew)
                    {
                        using (var zip = ZipFile.Read(path))
                        {
                            foreach (var entry in zip.EntryFileNames)
                            {
                                var extension = Path.GetExtension(entry);
                                switch (extension)
                                {
                                    case ".gsb":
                                        using (var stream = new MemoryStream())
                                        {
                                            zip[entry].Extract(stream);
                                            stream.Position = 0;
                                            using (var bReader = new BinaryReader(stream))
                                            {
                                                // The entry's base name is stored on the file's last
                                                // subgrid, which is how an XML use polygon with the
                                                // same base name finds it.
                                                ReadSubgrids(bReader, xsubGrids, Path.GetFileNameWithoutExtension(entry));
                                            }
                                        }
                                        break;
                                    
                                    case ".xml":
                                        ReadUsePolygonGrids(path, entry);
                                        break;                                   
                                }
                            }
                        }
                    }
                    // This is assigned even when no file matched. An empty list is non-null, so
                    // later constructions skip loading and Ed2Et finds no grid and returns false.
                    grids = xsubGrids;
                    // Linking runs after every archive is read, so the order of .gsb and .xml
                    // entries does not matter.
                    LinkGridsWithUsePolygon();
                }
                if (ancientGrids == null)
                {
                    var paths     = Directory.GetFiles(basePath, "*2005.gsb.zip");
                    var xsubGrids = new List<SubGrid>();

                    foreach (string path in paths)
                    {
                        // Reads only the entry named like the zip minus .zip, e.g. x2005.gsb from
                        // x2005.gsb.zip; this set gets no use polygons.
                        using (var stream = ExtractBinFileContentFromZip(path, Path.GetFileNameWithoutExtension(path)))
                        {
                            using (var bReader = new BinaryReader(stream))
                            {
                                ReadSubgrids(bReader, xsubGrids);
                            }
                        }
                    }
                    ancientGrids = xsubGrids;
                }
            }  
        }

        /// <summary>
        /// Gives each use polygon to every subgrid whose FileName equals its Name. ReadSubgrids
        /// tags only a file's last subgrid, so at most that subgrid per file gets a polygon,
        /// carrying the SRID from the XML.
        /// </summary>
        private void LinkGridsWithUsePolygon()
        {
            if (usePolygonGrids.Count <= 0 || grids.Count <= 0)
                return;
            foreach (var usePolygonGrid in usePolygonGrids)
            {
                foreach (var grid in grids)
                {
                    if (usePolygonGrid.Name == grid.FileName)
                    {
                        grid.UsePolygon = DoubleMultiPolygon.FromWKT(usePolygonGrid.WKT);
                        grid.UsePolygon.SRID = usePolygonGrid.SRID;
                    }
                }
            }
        }

        private void ReadUsePolygonGrids(string zipPath, string binFile)
        {
            USEPOLYGONGRID usePolygonPoints;
            using (var stream = new MemoryStream())
            {
                using (var zip = ZipFile.Read(zipPath))
                {
                    zip[binFile].Extract(stream);
                }
                stream.Position = 0;
                usePolygonPoints = new XmlSerialization().DeserializeFromStream<USEPOLYGONGRID>(stream);
            }
            // Replaces any Name from the XML with the entry's base name, which becomes the link
            // key.
            usePolygonPoints.Name = Path.GetFileNameWithoutExtension(binFile);
            usePolygonGrids.Add(usePolygonPoints);
        }

        private static MemoryStream ExtractBinFileContentFromZip(string zipPath, string binFile)
        {
            var stream = new MemoryStream();
            using (var zip = ZipFile.Read(zipPath))
            {
               zip[binFile].Extract(stream);
            }
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Reads the file header, then NUM_FILE subgrid records in sequence, each record's nodes
        /// directly after its fields.
        /// </summary>
        private static void ReadSubgrids(BinaryReader reader, ICollection<SubGrid> subGrids)
        {
            var header = new Header();
            header.Read(reader);

            for (int i = 0; i < header.NUM_FILE; i++)
            {
                var subGrid = new SubGrid();
                subGrid.Read(reader);
                subGrids.Add(subGrid);
            }
        }

        
        /// <summary>
        /// Reads like the overload above but tags the final subgrid with fileName; if NUM_FILE is
        /// zero, nothing is tagged.
        /// </summary>
        private static void ReadSubgrids(BinaryReader reader, ICollection<SubGrid> subGrids, string fileName)
        {
            var header = new Header();
            header.Read(reader);

            SubGrid lastSubGrid = null;
            for (int i = 0; i < header.NUM_FILE; i++)
            {
                lastSubGrid = new SubGrid();
                lastSubGrid.Read(reader);
                subGrids.Add(lastSubGrid);
            }
            if (lastSubGrid != null) lastSubGrid.FileName = fileName;
        }

        /// <summary>
        /// Converts a ED50 coordinate into an ETRS89 system
        /// </summary>
        public bool Ed2Et(double lonED, double latED, out double lonET, out double latET, Mallas Malla)
        {
            // Grid bounds and shifts are in arc-seconds, so degrees are multiplied by 3600: 40.5°
            // becomes 145800.
            var lonSexagecimal = 3600 * lonED;
            var latSexagecimal = 3600 * latED;
            lonET = lonED;
            latET = latED;

            // Selection keeps the subgrid with the smallest LAT_INC that contains the point, and
            // ties go to the earlier subgrid.
            var minlatinc = int.MaxValue;
            // The grids count longitude positive to the west, so the east-positive input is
            // negated before indexing and negated back at the end.
            lonSexagecimal = -lonSexagecimal;

            SubGrid subGrid = null;
         
            // Only the set matching Malla is searched. For any other Mallas value no subgrid is
            // chosen, and false is returned with the outputs left equal to the inputs.
            if (Malla == Mallas.Malla2009)

                if (grids != null)
                {
                    for(var sg = 0; sg < grids.Count; sg++)
                    {
                        var iGrid = grids[sg];
                        var rowIndex = iGrid.IY(latSexagecimal);
                        var columnIndex = iGrid.IX(lonSexagecimal);
                        if (iGrid.UsePolygon != null)
                        {
                            // The point, in degrees with east positive, is tested against the
                            // polygon's bounding box, not its outline.
                            var testPoint = new DoublePoint(lonED, latED);
                            // A grid whose use polygon box and node extent hold the point wins at
                            // once, regardless of resolution.
                            if (iGrid.UsePolygon.Box != null && iGrid.UsePolygon.Box.Contains(testPoint) &&
                                rowIndex >= 0 && columnIndex >= 0 &&
                                rowIndex < iGrid.NY - 1 && columnIndex < iGrid.NX - 1)
                            {
                                minlatinc = (int)iGrid.LAT_INC;
                                subGrid = iGrid;
                                break;
                            }
                        }
                        // Requiring row below NY-1 and column below NX-1 ensures nodes at row i+1
                        // and column j+1 exist. A grid that failed its polygon test can still win
                        // here on resolution.
                        if (rowIndex >= 0 && columnIndex >= 0 &&
                            rowIndex < iGrid.NY - 1 && columnIndex < iGrid.NX - 1 && iGrid.LAT_INC < minlatinc)
                        {
                            minlatinc = (int)iGrid.LAT_INC;
                            subGrid = iGrid;
                        }
                    }
                }
                if (Malla == Mallas.Malla2005)

                    if (ancientGrids != null)
                {
                    for (var sg=0; sg<ancientGrids.Count; sg++)
                    {
                                var iGrid = ancientGrids[sg];
                                var rowIndex = iGrid.IY(latSexagecimal);
                                var columnIndex = iGrid.IX(lonSexagecimal);
                                if (rowIndex >= 0 && columnIndex >= 0 &&
                                    rowIndex < iGrid.NY - 1 && columnIndex < iGrid.NX - 1 && iGrid.LAT_INC < minlatinc)
                                { 
                                   minlatinc = (int)iGrid.LAT_INC;
                                    subGrid = iGrid;
                                }
                    }
                }

                     
                

            if (subGrid == null)
                return false;

            var i = subGrid.IY(latSexagecimal);
            var j = subGrid.IX(lonSexagecimal);
            var sgNx = subGrid.NX;

            // Nodes are stored row by row from S_LAT, each row starting at E_LONG, so these are
            // the cell's four corners; e.g. with NX 50, row 3 column 7 is node 157.
            int[] indic = {sgNx*i + j, sgNx*i + j + 1, sgNx*(i + 1) + j, sgNx*(i + 1) + j + 1};
            var nodos = new Nodo[4];
            for (int k = 0; k < 4; k++)
            {
                nodos[k] = subGrid.Nodos[indic[k]];
            }

            double s_Lat = subGrid.S_LAT + i*subGrid.LAT_INC;
            double w_Long = subGrid.E_LONG + j*subGrid.LONG_INC;

            var latPartial = (latSexagecimal - s_Lat)/subGrid.LAT_INC;
            var longPartial = (lonSexagecimal - w_Long)/subGrid.LONG_INC;

            // First interpolates along latitude on column j+1 (nodes 1 and 3) and on column j
            // (nodes 0 and 2), then between the two by the longitude fraction; with both fractions
            // 0.5 the shift is the mean of the four nodes.
            double ilat1= latPartial * nodos[3].ilat + (1 - latPartial) * nodos[1].ilat;
            double ilat2= latPartial * nodos[2].ilat + (1 - latPartial) * nodos[0].ilat;
            var ilat  = longPartial * ilat1 + (1 - longPartial) * ilat2;

            double ilon1 = latPartial * nodos[3].ilon + (1 - latPartial) * nodos[1].ilon;
            double ilon2 = latPartial * nodos[2].ilon + (1 - latPartial) * nodos[0].ilon;
            var ilon = longPartial * ilon1 + (1 - longPartial) * ilon2;
            
            // The shifts are added in seconds, then the result goes back to degrees with longitude
            // east positive.
            latET = (latSexagecimal + ilat) / 3600;
            lonET = -(lonSexagecimal + ilon) / 3600;

            return true;
        }
     
        
        /// <summary>
        /// Converts an ETRS89 coordinate into an ED50 system
        /// </summary>
        public bool Et2Ed(double lonET, double latET, out double lonED, out double latED, Mallas Malla)
        {
            // Fixed-point inversion: the ETRS89 point is the first ED50 guess, which is mapped
            // forward, and the remaining difference is added to the guess.
            lonED = lonET;
            latED = latET;

            var point1 = new[] {lonET, latET};
            var point = new[] { lonET, latET };
            
            // At most 15 passes, and true is returned even if the difference never reaches exactly
            // zero. With a uniform shift d, pass one gives p-d, which maps onto p in pass two.
            for (var iter = 0; iter < 15; iter++)
            {
                var res = new double[2];
                
                // Fails as soon as a guess leaves every grid of the chosen set; the outputs stay
                // at the input values.
                if (!Ed2Et(point[0], point[1],out res[0],out res[1], Malla))
                    return false;
                var error = new[] {point1[0] - res[0],point1[1] - res[1]};
                if (Math.Abs(error[0]) == 0 && Math.Abs(error[1]) == 0)
                    break;
                for (int j = 0; j < 2; j++)
                    point[j] = point[j] + error[j];

            }

            lonED = point[0];
            latED = point[1];
            return true;
        }

        #region "private data"
            
            private List<USEPOLYGONGRID> usePolygonGrids;
            /// <summary>
            /// Static, so the grids are shared by all instances and kept for the process lifetime;
            /// grids holds the 2009 set, ancientGrids the 2005 set.
            /// </summary>
            private static List<SubGrid> grids;
            private static List<SubGrid> ancientGrids;
            private static readonly object locker = new object();

        #endregion

    }
   
    /// <summary>
    /// One NTv2 subgrid: bounds and spacing in arc-seconds with longitude positive west, plus
    /// GSCOUNT shift nodes. FileName and UsePolygon are only set on the 2009 set.
    /// </summary>
    public class SubGrid
    {
        public string SUB_NAME;
        public string PARENT;
        public string CREATED;
        public string UPDATED;
        public double S_LAT;
        public double N_LAT;
        public double E_LONG;
        public double W_LONG;
        public double LAT_INC;
        public double LONG_INC;
        public int GSCOUNT;

        public string FileName;
        public DoubleMultiPolygon UsePolygon;


        public List<Nodo> Nodos; 
        
        public void Read(BinaryReader reader)
        {
                // Each header field is a 16-byte record: an 8-character label, skipped here,
                // followed by an 8-byte value.
                reader.ReadChars(8);
                SUB_NAME = new string(reader.ReadChars(8));
                reader.ReadChars(8);
                PARENT = new string(reader.ReadChars(8));
                reader.ReadChars(8);
                CREATED = new string(reader.ReadChars(8));
                reader.ReadChars(8);
                UPDATED = new string(reader.ReadChars(8));
                reader.ReadChars(8);
                S_LAT = reader.ReadDouble();
                reader.ReadChars(8);
                N_LAT = reader.ReadDouble();
                reader.ReadChars(8);
                E_LONG = reader.ReadDouble();
                reader.ReadChars(8);
                W_LONG = reader.ReadDouble();
                reader.ReadChars(8);
                LAT_INC = reader.ReadDouble();
                reader.ReadChars(8);
                LONG_INC = reader.ReadDouble();
                reader.ReadChars(8);
                GSCOUNT = reader.ReadInt32();
                // Pads the count record to 16 bytes like the others.
                reader.ReadInt32();

                Nodos = new List<Nodo>();
                for (int i = 0; i < GSCOUNT; i++)
                {
                     var nodo = new Nodo();
                     nodo.Read(reader);
                     Nodos.Add(nodo);
                }
                
        }

        public int NY
        {
            get
            {
                // Counts node rows including both edges: S_LAT 140400, N_LAT 145800 and LAT_INC
                // 300 give 1+18 = 19 rows.
                return (int)(1 + (N_LAT - S_LAT) / LAT_INC);
            }
        }

        public int NX
        {
            get
            {
                return (int)(1 + (W_LONG - E_LONG)/LONG_INC);
            }
        }
        
      
        /// <summary>
        /// Returns the row index in this subgrid for this latitude secs.
        /// </summary>
        public int IY(double latSecs)
        {
            // Truncates toward zero, so a point less than one spacing south of S_LAT gets row 0.
            return (int) ((latSecs - S_LAT)/LAT_INC);
        }

        /// <summary>
        /// Returns the column index in this subgrid for this longitude secs.
        /// </summary>
        public int IX(double lonSecs)
        {
            return (int)((lonSecs - E_LONG)/LONG_INC);
        }
    }

    [Serializable]
    public class USEPOLYGONGRID
    {
        public string Name;
        public int SRID;
        public string WKT;
    }


    public class Nodo
    {
        /// <summary>
        /// The latitude and longitude shifts in arc-seconds, used by Ed2Et; plat and plon are read
        /// but not used here.
        /// </summary>
        public float ilat;
        public float ilon;
        public float plat;
        public float plon;

        public void Read(BinaryReader reader)
        {
            ilat = reader.ReadSingle();
            ilon = reader.ReadSingle();
            plat = reader.ReadSingle();
            plon = reader.ReadSingle();            
        }
    }
}
