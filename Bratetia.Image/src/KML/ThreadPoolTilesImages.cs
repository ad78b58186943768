/*
 * Downloads a rectangular range of map tiles in parallel on the thread pool and stitches them into
 * one image, which is drawn over the destination size. The constructor takes the tile range and
 * its world extent, given as a TileInfoBox, plus the requested box. Load queues one KmlImage per
 * tile in batches of at most 64, each tile with its own ManualResetEvent. Paint waits on every
 * batch, places the tiles in row-major order, crops them to the requested box and scales the
 * result to the destination. Load must run before Paint, and Paint clears the shared arrays.
 */
namespace Bratetia.Image.KML
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Threading;
    using System.Collections.Generic;

    /// <summary>
    /// Tile range and extent from the server reply: Level, the inclusive column range IMin to IMax,
    /// the inclusive row range JMin to JMax, and the world coordinates that the whole range covers.
    /// </summary>
    public struct TileInfoBox
    {
        private byte cLevel;
        private Int32 cIMin;
        private Int32 cIMax;
        private Int32 cJMin;
        private Int32 cJMax;
        private Double cXMin;
        private Double cXMax;
        private Double cYMin;
        private Double cYMax;

        public byte Level { get { return cLevel; } set { cLevel = value; } }
        public Int32 IMin { get { return cIMin; } set { cIMin = value; } }
        public Int32 IMax { get { return cIMax; } set { cIMax = value; } }
        public Int32 JMin { get { return cJMin; } set { cJMin = value; } }
        public Int32 JMax { get { return cJMax; } set { cJMax = value; } }
        public Double XMin { get { return cXMin; } set { cXMin = value; } }
        public Double XMax { get { return cXMax; } set { cXMax = value; } }
        public Double YMin { get { return cYMin; } set { cYMin = value; } }
        public Double YMax { get { return cYMax; } set { cYMax = value; } }
    }

    public class ThreadPoolTilesImages
    {
        private string cURL = String.Empty;
        /// <summary>
        /// One value per instance, passed unchanged to every KmlImage of this load.
        /// </summary>
        private Guid cGuid = Guid.NewGuid();
        private TileInfoBox cTileInfo;
        private string cLayerName;
        private Bratetia.Geometry.XBox cBbox;
        private string cCrs = String.Empty;
        private Bitmap cDestBmp;
        /// <summary>
        /// Both counts include their end points, so IMin 10 and IMax 12 give three columns.
        /// </summary>
        private Int32 colNumber;
        private Int32 rowNumber;

        /// <summary>
        /// Milliseconds for each batch wait; Paint sets it to 30000 before waiting.
        /// </summary>
        private Int16 cTimeOut;
        /// <summary>
        /// Jagged arrays indexed by batch and then by slot within the batch, in the same row-major
        /// order as the tile keys.
        /// </summary>
        private ManualResetEvent[][] doneEvents;
        private KmlImage[][] images;

        /// <summary>
        /// Batch size; WaitHandle.WaitAll accepts at most 64 handles, so each batch is waited on
        /// separately.
        /// </summary>
        private const Byte dx = 64;
        /// <summary>
        /// Number of batches, held in a byte, which is why Load caps the tile count at 255 * 64 =
        /// 16320.
        /// </summary>
        private Byte index;
        private Int32 totalImages;

        public ThreadPoolTilesImages(string url, TileInfoBox stTileInfo, string layerName, string crs, Bratetia.Geometry.XBox xbox, ref Bitmap bmp)
        {
            cURL = url;
            cTileInfo = stTileInfo;
            cLayerName = layerName;
            cCrs = crs;
            cBbox = xbox;
            cDestBmp = bmp;
            rowNumber = stTileInfo.JMax - stTileInfo.JMin + 1;
            colNumber = stTileInfo.IMax - stTileInfo.IMin + 1;
        }
        public Int16 TimeOut{get { return cTimeOut;} set { cTimeOut = value;}}
        #region KmlImages
        public void Load()
        {
            var tmpLst = new List<string>();

            try
            {
                AppInfo.Log("[ INICIO ] KmlImageProvider ThreadPoolTilesImages.Load " + cLayerName);
                // Computed in 64 bits so that a very large range cannot overflow before the check.
                Int64 tileCount = (Int64)rowNumber * colNumber;

                // Zero rows or columns pass the check and give no batches, so Paint draws nothing;
                // a negative count or more than 16320 tiles is rejected.
                if (rowNumber < 0 || colNumber < 0 || tileCount > Byte.MaxValue * dx)
                    throw new InvalidOperationException("Rango de teselas no válido para la capa " + cLayerName);

                totalImages = (Int32)tileCount;

                // Keys are column_row, with rows from JMax downward and columns from IMin upward,
                // so the top-left tile comes first, row by row. E.g. columns 10 to 11 and rows 20
                // to 21 give 10_21, 11_21, 10_20, 11_20. Paint relies on this order to place the
                // tiles.
                for (var r = 0; r < rowNumber; r++)
                    for (var c = 0; c < colNumber; c++)
                        tmpLst.Add((cTileInfo.IMin + c).ToString() + "_" + (cTileInfo.JMax - r).ToString());

                // Whole batches plus one for any remainder: 130 tiles give 2 + 1 = 3 batches of
                // 64, 64 and 2.
                index = Convert.ToByte(totalImages / dx);

                if (totalImages % dx > 0) index++;
                                
                doneEvents = new ManualResetEvent[index][];
                images = new KmlImage[index][];

                for (var @from = 0; @from < index; @from++)
                {
                    Int32 job = 0;

                    if (@from.Equals(index - 1))
                        job = totalImages - @from * dx;
                    else
                        job = dx;

                    doneEvents[@from] = new ManualResetEvent[job];
                    images[@from] = new KmlImage[job];
                }

                Int32 n = 0;

                for (Int32 k = 0; k < index; k++)
                {
                    Int32 til = 0;

                    if (k.Equals(index - 1))
                        til = totalImages - k * dx;
                    else
                        til = dx;

                    for (Int32 j = 0; j < til; j++)
                    {
                        doneEvents[k][j] = new ManualResetEvent(false);

                        // n walks tmpLst across all batches, so grid tile n goes to batch n / 64,
                        // slot n % 64; the tile receives j, its slot index, not n.
                        var img = new KmlImage(cURL, cGuid, Convert.ToInt32(cTileInfo.Level), tmpLst[n++], cLayerName, cCrs, j, doneEvents[k][j]);

                        images[k][j] = img;

                        // Queued work runs concurrently and Load returns without waiting; Paint
                        // relies on each tile's event being set when that tile is done.
                        var b = ThreadPool.QueueUserWorkItem(img.ThreadPoolCallback, j);
                    }
                }

                tmpLst.Clear(); tmpLst = null;

                AppInfo.Log("[ FINAL  ] KmlImageProvider ThreadPoolTilesImages.Load " + cLayerName);
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                if (tmpLst != null) { tmpLst.Clear(); tmpLst = null; }
            }
        }

        /// <summary>
        /// Must follow Load on the same instance; the result is drawn into gOrig at the size of the
        /// bitmap given to the constructor.
        /// </summary>
        public void Paint(Graphics gOrig, Bitmap bmp )
        {

            try
            {
                // Starts false when there are no batches, so an empty range draws nothing.
                bool result = index > 0;
                TimeOut = 30000;

                AppInfo.Log("[ INICIO ] KmlImageProvider ThreadPoolTilesImages.Paint " + cLayerName + " esperando." );

                // Each batch gets its own 30-second wait. The results of all batches are
                // combined, so result is true only if every batch completed.
                for (var i = 0; i < index; i++)
                    result = WaitHandle.WaitAll(doneEvents[i], TimeOut) && result;

                doneEvents = null;

                AppInfo.Log("[ FINAL EVENTO ] KmlImageProvider ThreadPoolTilesImages.Paint " + cLayerName + " Ejecutados todos los Hilos.");

                // Drawing happens only if every batch finished within its wait and the first tile
                // has an image; otherwise nothing is drawn, even when other tiles arrived.
                if (result && images[0][0].Img != null)
                {
                    // World units per pixel: the range's extent divided by its total width in
                    // pixels, taken from the first tile's size. E.g. XMin 0 and XMax 512 over two
                    // 256-pixel columns give 512 / (2 * 256) = 1.
                    var auxMetersWidth = (cTileInfo.XMax - cTileInfo.XMin) / ((cTileInfo.IMax - cTileInfo.IMin + 1) * images[0][0].Img.Size.Width);
                    var auxMetersHeight = (cTileInfo.YMax - cTileInfo.YMin) / ((cTileInfo.JMax - cTileInfo.JMin + 1) * images[0][0].Img.Size.Height);

                    // Pixel size of the requested box at that scale; at 1 unit per pixel, a box
                    // 300 wide and 200 high gives a 300 x 200 image.
                    var tmpImg = new Bitmap(Convert.ToInt32((cBbox.X2 - cBbox.X1) / auxMetersWidth), Convert.ToInt32((cBbox.Y2 - cBbox.Y1) / auxMetersHeight));

                    // Pixel offsets from the tile grid's top-left corner to the box's top-left
                    // corner; Y is measured down from YMax because image rows grow downward. Tiles
                    // are shifted back by these amounts so that the box starts at pixel 0,0.
                    Int32 offsetX = (Int32)((cBbox.Box.X1 - cTileInfo.XMin) / auxMetersWidth);
                    Int32 offsetY = (Int32)((cTileInfo.YMax - cBbox.Box.Y2) / auxMetersHeight);

                    using (var imgGrap = Graphics.FromImage(tmpImg))
                    {
                        imgGrap.Save();
                        imgGrap.InterpolationMode = InterpolationMode.NearestNeighbor;

                        Int32 n = 0;

                        for (var i = 0; i < index; i++)
                        {
                            Int32 til = 0;

                            if (i.Equals(index - 1))
                                til = totalImages - i * dx;
                            else
                                til = dx;

                            for (var j = 0; j < til; j++)
                            {
                                var fullImg = images[i][j];
                                // Missing tiles still advance n, so the tiles after them keep
                                // their grid positions.
                                if (fullImg.Img == null) { n++; continue; }
                                // The column is n mod colNumber and the row is n / colNumber. E.g.
                                // with two columns, n = 3 is column 1, row 1, drawn at 256 -
                                // offsetX, 256 - offsetY for 256-pixel tiles. Each tile's own size
                                // is used, so the grid lines up only when every tile matches the
                                // first one's size.
                                var pt = new Rectangle(new Point((n - n / colNumber * colNumber) * fullImg.Img.Width - offsetX, n / colNumber * fullImg.Img.Height - offsetY), new Size(fullImg.Img.Width, fullImg.Img.Height));
                                n++;
                                imgGrap.DrawImage(fullImg.Img,pt);
                            }
                        }

                        images = null;
                    }
                    AppInfo.Log("[ FINAL ] KmlImageProvider ThreadPoolTilesImages.Paint " + cLayerName);

                    gOrig.Save();

                    gOrig.InterpolationMode = InterpolationMode.NearestNeighbor;
                    // Scales the cropped image to fill the whole destination size;
                    // nearest-neighbor keeps the tile pixels unblended.
                    gOrig.DrawImage(tmpImg, new Rectangle(0, 0, cDestBmp.Width, cDestBmp.Height), 0, 0, tmpImg.Width, tmpImg.Height, GraphicsUnit.Pixel);
                    tmpImg.Dispose();
                    tmpImg = null;

                    AppInfo.Log("[ FINAL ] KmlImageProvider ThreadPoolTilesImages.Paint " + cLayerName + " Pintado sobre imagen destino.");                   
                }
                else
                {
                    AppInfo.Log("[ FINAL ] KmlImageProvider ThreadPoolTilesImages.Paint " + cLayerName);
                }
                
            }
            catch (System.Exception err)
            {
                throw err;
            }
            finally 
            {
                // Runs even on failure, so the instance holds no tiles afterwards; PaintImages
                // discards it after one call.
                doneEvents = null;
                images = null;
            }
        }
        #endregion KmlImages
    }
}
