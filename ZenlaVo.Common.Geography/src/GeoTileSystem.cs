using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Geography
{
    /// <summary>
    ///   Clase que relaciona sistemas de referencia con el sistema de baldosas (tiles) usado por Google Maps
    /// </summary>
    public class GeoTileSystem
    {
        /// <summary>
        /// Map with zoom levels and the geographic equivalent for pixel distance for different projections
        /// </summary>
        private static readonly ConcurrentDictionary<int, double[]> SridPixelsPerVectorUnit = new ConcurrentDictionary<int, double[]>();
        
        /// <summary>
        /// Parámetros del sistema de mallas en filas/columnas
        /// </summary>
        private class Params
        {
            /// <summary>
            /// Valor máximo de x en las coordenadas del mapa
            /// </summary>
            public double XMax { get; set; }

            /// <summary>
            /// Valor mínimo de x en las coordenadas del mapa
            /// </summary>
            public double XMin { get; set; }

            /// <summary>
            /// Valor máximo de y en las coordenadas del mapa
            /// </summary>
            public double YMax { get; set; }

            /// <summary>
            /// Valor mínimo de y en las coordenadas del mapa
            /// </summary>
            public double YMin { get; set; }
        }

        /// <summary>
        /// Map between SRIDs and base grid
        /// </summary>
        /// <param name="srid"> Referencia del sistema que se quiere usar </param>
        /// <returns> Parámetros del sistema de mallas en filas/columnas </returns>
        private Params GetSridParams(int srid)
        {
            // Geographic systems start with two root tiles across (360 by 180 degrees gives square
            // tiles), and epsilon is scaled up because degree scales are far larger per unit than
            // metre scales.
            if (srid == GeoHelper.WGS84 || srid == GeoHelper.ETRS89 || srid == GeoHelper.ED50)
            {
                //Geographic
                var res = new Params
                          {
                              XMax = 180.0,
                              XMin = -180.0,
                              YMax = 90.0,
                              YMin = -90.0
                          };
                nx0 = 2;
                // Multiplies the instance field, so calling this method more than once on the same
                // instance would keep growing it; the constructor calls it once.
                epsilon *= 1000000;
                return res;
            }

            //Projected
            if (srid == GeoHelper.GOOGLE_MAPS || srid == GeoHelper.MERCATOR)
            {
                // Half the Web Mercator world width in metres, pi times 6378137.
                const double maxGoogleMap = 20037508.342789244;
                return new Params
                       {
                           XMax = maxGoogleMap,
                           XMin = -maxGoogleMap,
                           YMax = maxGoogleMap,
                           YMin = -maxGoogleMap
                       };
            }

            // UTM ranges for WGS84, ETRS89 and ED50 share a fixed 20000 km square extent so tiles
            // are independent of zone.
            if ((srid >= 32600 && srid <= 32699) || (srid >= 25800 && srid <= 25899) || (srid >= 23000 && srid <= 23099))
            {
                return new Params
                       {
                           XMax = 10000000,
                           XMin = -10000000,
                           YMax = 10000000,
                           YMin = -10000000
                       };
            }
            
            // Null marks an unsupported SRID; the constructor turns it into an exception.
            return null;
        }

        private const int ZOOM_LEVELS = 23;
        private readonly int srid;
        private readonly Params pars;
        private int nx0 = 1;
        private int ny0 = 1;
        private double epsilon = 0.0000000001;

        
        public GeoTileSystem(int srid)
        {
            // Must run before LoadPixelsPerVectorUnit, which reads pars and nx0 set here.
            pars = GetSridParams(srid);
            if (pars == null)
                throw new Exception(string.Format("GeoTileSystem con SRID = {0} no soportado", srid));
            this.srid = srid;
            // Scales are cached statically per SRID, so the first instance for an SRID fixes the
            // table for all later instances.
            SridPixelsPerVectorUnit.GetOrAdd(srid, LoadPixelsPerVectorUnit);
        }

        /// <summary>
        /// Maximum Y data coordinate
        /// </summary>
        public double YMax
        {
            get { return pars.YMax; }
        }

        /// <summary>
        /// Minimum Y data coordinate
        /// </summary>
        public double YMin
        {
            get { return pars.YMin; }
        }

        /// <summary>
        /// Maximum X data coordinate
        /// </summary>
        public double XMax
        {
            get { return pars.XMax; }
        }

        /// <summary>
        /// Minimim X data coordinate
        /// </summary>
        public double XMin
        {
            get { return pars.XMin; }
        }


        /// <summary>
        ///   Finds the bounding box on the ground of the tile at (i, j, levelOfDetail)
        /// </summary>
        /// <param name="levelOfDetail"> level of detail, 0 is the least detailed, 22 the most I would recommend ie 16 </param>
        /// <param name="i"> Horizontal index from left origin </param>
        /// <param name="j"> Vertical index from top origin </param>
        public DoubleBox GetGroundBox(int levelOfDetail, int i, int j)
        {
            // first the bounding box of the tile in x/y natural coordinates		
            var N = Math.Pow(2, levelOfDetail);
            // Tile width at this level: the extent divided by 2^level times the root tile count;
            // for geographic at level 1 that is 360/4 = 90 degrees.
            var dgx = (pars.XMax - pars.XMin)/(N*nx0);
            var xl = pars.XMin + i*dgx;
            var xh = xl + dgx;

            var dgy = (pars.YMax - pars.YMin)/(N*ny0);
            // Rows count from YMin, so j grows upwards in map coordinates.
            var yl = pars.YMin + j*dgy;
            var yh = yl + dgy;

            return new DoubleBox(xl, yl, xh, yh);
        }

        /// <summary>
        ///   Finds the bounding box for this level of detail
        /// </summary>
        public DoubleBox GetGroundBoxForLevel(DoublePoint boxCenter, int levelOfDetail, IntBox viewBox)
        {
            // with the calculated level we obtain the vector pixel per map pixel relation
            if (boxCenter == null)
                return null;

            var scale = GetScale(levelOfDetail);

            // now we know which map constitutes the vector units

            // the vector vectorBox for the displayed center of the map corresponds to
            var width = viewBox.Width/scale;
            var height = viewBox.Height/scale;

            return new DoubleBox(boxCenter, width, height);
        }

        /// <summary>
        ///   The level of detail and screen size is used to calculate the minimun bounding box of a geographic area.
        /// </summary>
        /// <param name="vectorHeight"> height in screen units </param>
        /// <param name="viewHeight"> height in view screen units </param>
        public int LevelOfDetail(double vectorHeight, double viewHeight)
        {
            // Picks the smallest level whose 256-pixel tiles make the vector height fit the view,
            // clamped to 1..22.
            var levelOfDetail = (int) Math.Ceiling(Math.Log(viewHeight*(pars.YMax - pars.YMin)/(vectorHeight*256), 2));
            if (levelOfDetail > 22) levelOfDetail = 22;
            if (levelOfDetail < 1) levelOfDetail = 1;
            return levelOfDetail;
        }

        /// <summary>
        ///   Translates a graphic position to (i, j) indices for a level of detail set
        /// </summary>
        /// <param name="i"> i index from left origin </param>
        /// <param name="j"> j index from top origin </param>
        public void XYToTileIJ(double x, double y, int levelOfDetail, out int i, out int j)
        {
            // Change graphic coord system to a tile coordinate system (i,j)

            var N = Math.Pow(2, levelOfDetail);
            var Ntilex = (int) (N*nx0) - 1;
            var Ntiley = (int) (N*ny0) - 1;

            var dgx = (pars.XMax - pars.XMin)/(N*nx0);
            // Points on the max edge would index one past the last tile, so the result is clamped;
            // values below the minimum are not clamped.
            i = (int) ((x - pars.XMin)/dgx);
            i = Math.Min(i, Ntilex);

            var dgy = (pars.YMax - pars.YMin)/(N*ny0);
            j = (int) ((y - pars.YMin)/dgy);
            j = Math.Min(j, Ntiley);
        }

        /// <summary>
        ///   Translate a graphic position to (i, j) indices for a level of detail set, rounded to ClusterSize.
        /// </summary>
        /// <param name="i"> i index from left origin </param>
        /// <param name="j"> j index from top origin </param>
        public void XYMinToClusterIJ(double x, double y, int levelOfDetail, int ClusterSize, out int i, out int j)
        {
            XYToTileIJ(x, y, levelOfDetail, out i, out j);
            var i3 = i;
            // Rounds down to a multiple of ClusterSize, e.g. i 13 with size 4 gives 12.
            i = i3 - i3 % ClusterSize;
            var j3 = j;
            j = j3 - j3 % ClusterSize;
        }

        public void XYMaxToClusterIJ(double x, double y, int levelOfDetail, int ClusterSize, out int i, out int j)
        {
            XYToTileIJ(x, y, levelOfDetail, out i, out j);
            var i3 = i;
            // Rounds up to the next multiple strictly above, e.g. i 13 with size 4 gives 16 and i
            // 12 gives 16.
            i = i3 - i3 % ClusterSize + ClusterSize;
            var j3 = j;
            j = j3 - j3 % ClusterSize + ClusterSize;
        }

        /// <summary>
        ///   Translates a graphic positions to (i, j) indices for a level of detail set for yahoo basemap.
        /// </summary>
        public void XYToYahooTileIJ(double x, double y, int levelOfDetail, out int i, out int j)
        {
            // Change graphic coord system to a tile coordinate system (i,j)
            var N = Math.Pow(2, levelOfDetail);

            var dgx = (pars.XMax - pars.XMin)/(N*nx0);
            i = (int) ((x - pars.XMin)/dgx);

            var dgy = (pars.YMax - pars.YMin)/(N*ny0);
            j = (int) ((y - pars.YMin)/dgy);
            // Converts the bottom-origin row into the Yahoo row numbering.
            j = (j - (((int) (N - j)) - 1))/2 - 1;
        }

        /// <summary>
        ///   Calculates the level of detail for the maximum bounding box in unit system and the unit system pixel size in screen units
        /// </summary>
        public int CalculateBoundsZoomLevel(DoubleBox vectorBox, IntBox viewBox)
        {
            if (vectorBox == null || viewBox == null)
                return -1;

            var viewWidth = viewBox.Width;
            var viewHeight = viewBox.Height;
            var vectorWidth = vectorBox.Width;
            var vectorHeight = vectorBox.Height;

            // the distance covered by a pixel in the map coordinates system
            var widthScale = viewWidth / vectorWidth;
            var heightScale = viewHeight / vectorHeight;

            // The smaller pixels-per-unit ratio keeps the whole box inside the view in both
            // directions.
            var limitScale = Math.Min(widthScale, heightScale);

            return GetZoomLevel(limitScale);
        }

        /// <summary>
        /// Limita la escala que se le pasa a los límites de la escala o escalas que
        /// entre minLevel y maxLevel
        /// </summary>
        public double LimitScale(double scale, int minLevel, int maxLevel)
        {
            // Epsilon absorbs rounding so a scale computed exactly at a level's value still
            // selects that level.
            scale += epsilon;

            double[] limitScales;
            if (SridPixelsPerVectorUnit.TryGetValue(srid, out limitScales))
            {
                // Scans from the most detailed level down and returns the first whose scale does
                // not exceed the input; minLevel itself is the fallback.
                for (var level = maxLevel; level > minLevel; level--)
                {
                    // The table has ZOOM_LEVELS entries, so maxLevel above 22 would index out of
                    // range.
                    if (limitScales[level] <= scale)
                    {
                        return limitScales[level];
                    }
                }
            }
            
            return limitScales[minLevel];
        }

        public double LimitScale(double scale)
        {
            return LimitScale(scale, 0, 22);
        }

        public void LimitScaleAndLevel(double scale, int minLevel, int maxLevel, out double limitedScale, out int limitedLevel)
        {
            scale += epsilon;

            double[] limitScales;
            if (SridPixelsPerVectorUnit.TryGetValue(srid, out limitScales))
            {
                for (var level = maxLevel; level > minLevel; level--)
                {
                    if (limitScales[level] <= scale)
                    {
                        limitedScale = limitScales[level];
                        limitedLevel = level;
                        return;
                    }
                }
            }

            limitedScale = limitScales[minLevel];
            limitedLevel = minLevel;
        }

        /// <summary>
        ///   Calculate the zoom level between minLevel and maxLevel, that this scale represents.
        /// </summary>
        /// <param name="scale"> the distance in pixels in this scale </param>
        /// <returns> an integer from minLevel to maxLevel that represents the zoom </returns>
        public int GetZoomLevel(double scale, int minLevel, int maxLevel)
        {
            scale += epsilon;

            double[] limitScales;
            if (SridPixelsPerVectorUnit.TryGetValue(srid, out limitScales))
            {
                for (var level = maxLevel; level > minLevel; level--)
                {
                    if (limitScales[level] <= scale)
                    {
                        return level;
                    }
                }
            }

            return minLevel;
        }

        /// <summary>
        ///   Returns the scale of this zoom level
        /// </summary>
        public double GetScale(int level)
        {
            double[] limitScales;
            if (!SridPixelsPerVectorUnit.TryGetValue(srid, out limitScales))
                return 0;

            return limitScales[level];
        }

        /// <summary>
        /// Returns the scale denominator of this zoom level
        /// </summary>
        public double GetScaleDenominatorForLevel(int level)
        {
            // 0.00028 m is the OGC standard rendering pixel size, so the scale denominator is
            // metres per pixel divided by it.
            var scaleDenominator = GetMeterPixelSizeForLevel(level)/0.00028; //mapserver  OGC standard.
            return scaleDenominator;
        }

        private double GetDegreePixelSizeForLevel(int level)
        {
            return 1/GetScale(level);
        }

        private double GetMeterPixelSizeForLevel(int level)
        {
            var degreePixelSize = GetDegreePixelSizeForLevel(level);
            // UTM systems are already in metres, so units per pixel is metres per pixel.
            if ((srid >= 32600 && srid <= 32699) || (srid >= 25800 && srid <= 25899) || (srid >= 23000 && srid <= 23099))
            {
                return degreePixelSize;
            }
            
            // earth circumference
            var metersPerDegreeAprox = 40075016.68557849/(XMax - XMin);
            return metersPerDegreeAprox*degreePixelSize;
        }

        /// <summary>
        /// Calculate the zoom level between minLevel and maxLevel, that this scale represents shrunk one more degree if allowed.
        /// </summary>
        /// <param name="scale"> the distance in vector units per screen pixel </param>
        /// <param name="minLevel"> minimum allowed level </param>
        /// <param name="maxLevel"> maximum allowed level </param>
        /// <returns> an integer from minLevel to maxLevel that represents the zoom </returns>
        public int GetZoomLevelToShrink(double scale, int minLevel, int maxLevel)
        {
            // One level more detailed than the matching one, never beyond maxLevel.
            return Math.Min(GetZoomLevel(scale, minLevel, maxLevel) + 1, maxLevel);
        }

        /// <summary>
        ///   Calculate the zoom level between minLevel and maxLevel, that this scale represents.
        /// </summary>
        /// <param name="scale"> the distance in pixels in this scale </param>
        /// <returns> an integer from minLevel to maxLevel that represents the zoom </returns>
        public int GetZoomLevel(double scale)
        {
            return GetZoomLevel(scale, 0, 22);
        }

        /// <summary>
        /// Calculates the x,y box positions of the tile which contains the box
        /// </summary>
        /// <param name="k"> zoom level</param>
        public void TileContainingBox(DoubleBox box, out int k, out int i, out int j)
        {
            var total = new DoubleBox(XMin, YMin, XMax, YMax);

            // posible translation to point
            var pi = 0;
            var pj = 0;
            var center = box.Center;

            // Walks from level 23 downward until the tile holding the box centre contains the
            // whole box; level 0 is accepted without testing.
            k = ZOOM_LEVELS;
            while (k > 0)
            {
                XYToTileIJ(center.X, center.Y, k, out pi, out pj);
                if (GetGroundBox(k, pi, pj).Contains(box))
                    break;
                k--;
            }

            i = pi;
            j = pj;
        }

        /// <summary>
        ///   Translates the i j coordinates to quadkey format
        /// </summary>
        /// <returns> quadKey format as string </returns>
        public string TileXYToQuadKey(int tileX, int tileY, int levelOfDetail)
        {
            var quadKey = new StringBuilder();
            // Each level contributes one digit from the x and y bits at that depth: x bit adds 1,
            // y bit adds 2, e.g. x 3, y 5, level 3 gives "213".
            for (var i = levelOfDetail; i > 0; i--)
            {
                var digit = '0';
                var mask = 1 << (i - 1);
                if ((tileX & mask) != 0)
                {
                    digit++;
                }
                if ((tileY & mask) != 0)
                {
                    digit++;
                    digit++;
                }
                quadKey.Append(digit);
            }
            return (quadKey.ToString());
        }

        /// <summary>
        /// Carga el mapa de valores de escala-nivel para cada srid
        /// </summary>
        private double[] LoadPixelsPerVectorUnit(int inSrid)
        {
            // Pixels per vector unit per level: each level doubles it, starting at 256 pixels
            // across one root tile.
            var scales = new double[ZOOM_LEVELS];
            long pixelSize = 256;
            var tileVectorSize = (pars.XMax - pars.XMin)/nx0;
            for (var iz = 0; iz < ZOOM_LEVELS; iz++)
            {
                scales[iz] = pixelSize/tileVectorSize;
                pixelSize *= 2;
            }
            return scales;
        }
    }
}
