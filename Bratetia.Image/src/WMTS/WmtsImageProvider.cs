/*
 * Reads a WMTS server's capabilities, lists its layers by coordinate system, and renders a map
 * region by downloading every tile that covers it and drawing the tiles into one bitmap.
 * BuildLayerCatalog calls GetCatalog to deserialize the capabilities XML, then calls
 * LlenarInfoBasica and ObtainOperationInfo to fill one InfoWmtsLayer per layer and CRS. Data picks
 * a tile matrix from the view's ground size per pixel, computes the column and row range, and
 * starts one thread per tile running SendPetitonAndGetImage. Those threads add bitmaps to
 * BitmapCacheList or messages to ErrorList and decrement count; Data waits for count to reach
 * zero, draws the tiles, then runs CheckingErrors and ClearCachePointers. GetFeatureInfoUrl
 * repeats the matrix and tile search to build a GetFeatureInfo query for the tile under a point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;

using Metadata;

using Bratetia.Geometry;
using Bratetia.Network;
using Bratetia.SimpleControls;
using Bratetia.Data;
using Bratetia.Globalization;

using Bratetia.Image.WMS;

namespace Bratetia.Image.WMTS
{
    /// <summary>
    /// Definición del Provedor de Imágenes Raster WMTS
    /// </summary>
    public class WmtsImageProvider : GlobalizedObject
    {

        #region constantes
        const string REQUEST_SERVICE = "GetCapabilities";
        const string GETCAPABILITIES = "GetCapabilities&service=WMTS";
        const string OP_VERSION = "&version=1.0.0";
        const string FORMAT_JPG = "image/jpeg";
        /// <summary>
        /// ObtainUrl fills this with the base URL, GETCAPABILITIES and OP_VERSION, so a base of
        /// "srv/wmts" becomes
        /// "srv/wmts?request=GetCapabilities&amp;service=WMTS&amp;version=1.0.0".
        /// </summary>
        const string URL_DESTINO = "{0}?request={1}{2}";
        #endregion
 
        string _imageFormat = "image/jpeg";
        List<string> _infoFormat = new List<string>();
        string _name = string.Empty;
        string _serverUrl = string.Empty;
        string _version = "1.0.0";
        WmtsImageCollection _rasters = new WmtsImageCollection();
        Brush brush = new SolidBrush(SystemColors.ControlDarkDark);
        Font font = new Font("Arial", 20, FontStyle.Bold);
        internal DataConfiguration configuration;
        /// <summary>
        /// Number of tile downloads still running. Data increments it before it starts each thread,
        /// SendPetitonAndGetImage decrements it in its finally block, and Data polls until it is
        /// back to zero.
        /// </summary>
        private int count;


        /// <summary>
        /// Tiles downloaded during the current Data call. Worker threads add to it under a lock on
        /// the list itself; Data draws the tiles and ClearCachePointers disposes and empties it.
        /// </summary>
        List<BitmapHelper> BitmapCacheList = new List<BitmapHelper>();
        /// <summary>
        /// Download failures keyed by tile URL, holding at most one message per URL. CheckingErrors
        /// reads it only when no tile arrived at all.
        /// </summary>
        Dictionary<string, string> ErrorList = new Dictionary<string, string>();

        [Browsable(true), DisplayName("1 - Nombre"), Category("Atributos"), Description("Nombre asignado al servidor WMTS")]
        public string Name
        {
            get { return _name; }
            // The value is trimmed, so a null name throws NullReferenceException instead of being
            // stored.
            set { _name = value.Trim(); }
        }

        /// <summary>
        /// Direccion URL del Servidor WMTS
        /// </summary>
        [DisplayName("2 - Dirección Url"), Browsable(true), Description("Dirección Url del servidor WMTS"), Category("Atributos")]
        public string ServerUrl
        {
            get
            {
                return _serverUrl;
            }
            set
            {
                // Trimmed like Name. ObtainUrl strips any query string from this value for
                // GetCapabilities, while GetTile and GetFeatureInfo queries use it unchanged as
                // their prefix.
                _serverUrl = value.Trim();
            }
        }
     
        /// <summary>
        /// Formato de Imagen del Servidor WMTS. Por defecto JPEG
        /// </summary>
        [Browsable(false)]
        public string ImageFormat
        {
            get
            {
                return _imageFormat;
            }
            set
            {
                _imageFormat = value;
            }
        }

        /// <summary>
        /// Tipo de Información del Servidor WMTS
        /// </summary>
        [Browsable(false)]
        public List<string> InfoFormat
        {
            get
            {
                return _infoFormat;
            }
            set
            {
                _infoFormat = value;
            }
        }
        /// <summary>
        /// Versión del Servidor WMTS
        /// </summary>
        [Browsable(false)]
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Lista de WmtsImageCollection. Los nombres se ponen automáticamente
        /// </summary>
        [DisplayName("3 - Imágenes"), 
        Browsable(true),
        Description("Lista de imágenes WMTS seleccionadas"),
        Category("Atributos"),
        Editor(typeof(CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public WmtsImageCollection Images
        {
            get
            {
                return _rasters;
            }
            set
            {
                _rasters = value;
            }
        }

        /// <summary>
        /// Indica que hay rasteres y por lo tanto se salvan como parte del DataRow
        /// </summary>
        /// <returns>True si hay imágenes</returns>
        public bool ShouldSerializeRasters()
        {
            // Returns true only when Images holds at least one image.
            return Images.Count > 0;
        }

        /// <summary>
        /// Función de conversión a String por defecto
        /// </summary>
        /// <returns>Nombre asignado o Nombre por defecto</returns>
        public override string ToString()
        {
            // Falls back to the type name from the base class when no name has been given, null or
            // empty alike.
            if (string.IsNullOrEmpty(Name))
            {
                return base.ToString();
            }
            return Name;
        }
        
        /// <summary>
        /// Obtenemos los datos Básicos de Configuración del Servidor WMTS
        /// </summary>
        /// <returns>Tabla de capas con sus CRS comunes</returns>
        internal LayerKeyMap BuildLayerCatalog()
        {
            // Fetches and deserializes the capabilities on every call, so network and XML errors
            // reach the caller.
            WMTSCatalog catalog = GetCatalog(ServerUrl);
            LayerKeyMap ht = new LayerKeyMap();
            // Indexes each TileMatrixSet by identifier so that layer links can be resolved; a
            // duplicate identifier makes Add throw ArgumentException.
            Dictionary<string, TileMatrixSet> tileMatrixSetDictionary = new Dictionary<string, TileMatrixSet>();
            foreach (TileMatrixSet TileMatrixSetItem in catalog.Contents.TileMatrixSetItems)
            {
                tileMatrixSetDictionary.Add(TileMatrixSetItem.Identifier, TileMatrixSetItem);
            }

            // Starts empty so that each entry in the map comes from the catalog just fetched.
            ht.Clear();
            foreach (Layer LayerItem in catalog.Contents.LayerItems)
            {
                /*Detección de los Commun TileMatrixes distintos*/
                Dictionary<string, TileMatrixSet> diccionarioTileMatrix = new Dictionary<string, TileMatrixSet>();
                // Limits are keyed by the first matrix set identifier of each link that declares
                // them; a second link with the same first identifier makes Add throw.
                Dictionary<string, TileMatrixLimitsCollection> diccionaryTileMatrixLimit = new Dictionary<string, TileMatrixLimitsCollection>();
                foreach (TileMatrixSetLink TileMatrixSetLinkItem in LayerItem.TileMatrixSetLinkField)
                {
                    if (TileMatrixSetLinkItem.TileMatrixSetLimits != null)
                    {
                        diccionaryTileMatrixLimit.Add(TileMatrixSetLinkItem.ItemsTileMatrixSet[0], TileMatrixSetLinkItem.TileMatrixSetLimits.TileMatrixLimits);
                    }
                    // Groups the layer's linked matrix sets by SupportedCRS and keeps the first
                    // set seen for each CRS. Links to A and B, both in one CRS, and to C in
                    // another, give two entries: A and C. An identifier missing from
                    // tileMatrixSetDictionary throws KeyNotFoundException.
                    foreach (string item in TileMatrixSetLinkItem.ItemsTileMatrixSet)
                    {
                        string CRS = tileMatrixSetDictionary[item].SupportedCRS;
                        TileMatrixSet tileMatrixSet;
                        if (!diccionarioTileMatrix.ContainsKey(CRS))
                        {
                            tileMatrixSet = new TileMatrixSet();
                            // The stored value is the catalog's own TileMatrixSet object, not a
                            // copy.
                            tileMatrixSet = tileMatrixSetDictionary[item];
                            diccionarioTileMatrix.Add(CRS, tileMatrixSet);
                        }
                        else
                        {
                            tileMatrixSet = diccionarioTileMatrix[CRS];
                        }
                    }
                }

                /*Creación del puntero Info de la Capa Layer*/
                foreach (KeyValuePair<string, TileMatrixSet> FiltroItem in diccionarioTileMatrix)
                {
                    string comunCrs = string.Empty;

                    // Builds one InfoWmtsLayer per CRS entry, and each of them receives the
                    // layer's whole CRS dictionary through LlenarInfoBasica.
                    InfoWmtsLayer info = new InfoWmtsLayer();
                    LlenarInfoBasica(diccionarioTileMatrix, diccionaryTileMatrixLimit, info, LayerItem, catalog); ;
                    // Keeps only the set whose CRS matches the current key. Because the keys are
                    // distinct CRS values, comunCrs usually ends up as one "CRS; " piece.
                    foreach (TileMatrixSet item in info.TileMatrixSetList.Values)
                    {
                        if (item.SupportedCRS == FiltroItem.Key)
                        {
                            comunCrs = comunCrs + item.SupportedCRS + "; ";
                        }
                    }
                    if (comunCrs != string.Empty)
                    {
                        // The key is the layer identifier, "==>", the CRS text without its
                        // trailing space, and "<==". For layer "orto" with CRS "EPSG:25830",
                        // comunCrs is "EPSG:25830; " and the key is "orto==>EPSG:25830;<==".
                        ht.Add(LayerItem.Identifier + "==>" + comunCrs.Substring(0, comunCrs.Length - 1) + "<==", info);
                    }
                }
            }
            return ht;
        }

        /// <summary>
        /// Obtiene los parámetros básicos del servidor WMTS (Capa y CRS posibles comunes a la capa base y la capa seleccionada)
        /// </summary>
        /// <param name="name">Nombre de la Capa</param>
        /// <returns>Objeto WmtsImage</returns>
        internal WmtsImage FindImageByName(string name)
        {
            // Linear search by exact, case-sensitive name. The first match wins, and null is
            // returned when nothing matches.
            foreach (WmtsImage image in Images)
            {
                if (image.Name == name)
                {
                    return image;
                }
            }
            return null;
        }

        /// <summary>
        /// Obtiene los datos raster de la región. Interpolación por defecto (NearestNeighbor)
        /// </summary>
        /// <param name="imgFullName">Nombre de la imagen Wmts</param>
        /// <param name="trf">Transformada</param>
        /// <returns>Objeto BitmapEx</returns>
        public BitmapEx Data(string imgFullName,Transformation trf)
        {
            // Interpolation value 0 selects nearest neighbour in the overload below.
            return this.Data(imgFullName, trf, 0); //NearestNeighbour
        }

        /// <summary>
        /// Obtiene los datos raster de la región. A diferencia del servidor WMS, esta función acepta que la
        /// transformada no tenga el porcentaje de pixels en X e Y iguales
        /// </summary>
        /// <param name="imgFullName">Nombre de la imagen Wmts</param>
        /// <param name="trf">Transformada</param>
        /// <param name="interpolation">Interpolación del algoritmo para pintar la región del mapa</param>
        /// <returns>Objeto BitmapEx</returns>
        public BitmapEx Data(string imgFullName, Transformation trf,int interpolation)
        {
            InterpolationMode io = InterpolationMode.NearestNeighbor;
            // Only 1 selects bilinear. Any other value keeps nearest neighbour.
            if (interpolation == 1)
            {
                io = InterpolationMode.Bilinear;
            }
            UtmBox BoundingBox = trf.UtmBox;
            // The SRS ID taken from the view box is the key used to look up the image's matrix
            // set.
            SRS srs = SRS.GetSRS(trf.UtmBox);
            string[] crs = srs.ID.Split(new Char[] { ':' });
            // The output bitmap takes the size of the view rectangle, truncated to whole pixels.
            Bitmap bmp = new Bitmap(((int)trf.Rectangle.Width), ((int)trf.Rectangle.Height));
            // Ground units per screen pixel, measured only along X. Only this value drives the
            // choice of matrix.
            double px = BoundingBox.Width / trf.Rectangle.Width;
            // The image name is the second piece after splitting on '-', so "wmts-orto" yields
            // "orto" and "a-b-c" yields "b". A name with no '-' throws IndexOutOfRangeException.
            string[] parts = imgFullName.Split(new Char[] { '-' });
            WmtsImage vmi = FindImageByName(parts[1]);

            // When the image has no matrix set for this SRS, no tile is requested and the blank
            // bitmap is returned. A name that matches no image makes vmi null, and this line
            // throws.
            if (vmi.InfoLayer.TileMatrixSetList.ContainsKey(srs.ID))
            {
                /*Creamos la lista de TileMatrix*/
                List<TileMatrix> TileMatrixList = TileMatrixSet.GetReversedSortedListTileMatrix(vmi.InfoLayer.TileMatrixSetList[srs.ID]);
                // Walks the list and stops at the first matrix whose PixSize is below px. If px
                // exceeds that PixSize by at least half of it, the previous entry is used instead.
                // With px 3.2 and entries 4 and 2, the difference 1.2 is at least 1, so 4 is
                // chosen; with px 2.8 the difference is 0.8 and 2 is kept. If no entry is smaller,
                // the last one stays selected, and an empty list leaves tm null.
                TileMatrix tm = null;
                for(int i=0;i<TileMatrixList.Count;i++){
                    tm = TileMatrixList[i];
                    if (px > tm.PixSize)
                    {
                        double difer = px - tm.PixSize;
                        if (difer >= tm.PixSize * 0.5 && i > 0)
                        {
                            tm = TileMatrixList[i - 1];
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                double tmPix = tm.PixSize;
                // Tile size in ground units is tile pixels times PixSize, so 256 pixels at 2 units
                // give 512.
                double tileWidthUTM = tm.TileWidth*tmPix;
                double tileHeightUTM = tm.TileHeight*tmPix;

                /*Cálculo de las esquinas del cuadro propuesto por la cach*/
                double[] pointCach=new double[2];
                // TopLeftCorner is a space-separated pair parsed with the invariant culture, so a
                // decimal point is expected whatever the machine locale.
                string[] corners = tm.TopLeftCorner.Split(' ');
                string x = corners[0];
                string y = corners[1];
                pointCach[0] = Convert.ToDouble(x, CultureInfo.InvariantCulture );
                pointCach[1] = Convert.ToDouble(y, CultureInfo.InvariantCulture);
                // The smaller value becomes the X origin and the larger the Y origin. The pair
                // "4700000 400000" gives X 400000 and Y 4700000.
                if (pointCach[1] < pointCach[0])
                {
                    double aux = pointCach[0];
                    pointCach[0] = pointCach[1];
                    pointCach[1] = aux;
                }
                // Columns run from widthBoundBox up to, but not including, heightBoundBox. With an
                // X origin of 0, tiles 512 wide, X1 1000 and X2 2100, floor(1.95) is 1 and
                // ceil(4.1) is 5, so columns 1 to 4 are fetched.
                long widthBoundBox = (int)Math.Floor((BoundingBox.X1 - pointCach[0]) / tileWidthUTM);
                long heightBoundBox = (int)Math.Ceiling((BoundingBox.X2 - pointCach[0]) / tileWidthUTM);
                // Rows count downward from the Y origin. With an origin of 10000, Y2 9000, Y1 8000
                // and tiles 512 high, floor(1000/512) is 1 and ceil(2000/512) is 4, so rows 1 to 3
                // are fetched.
                long widthBoundBoxBottom = (int)Math.Floor((pointCach[1] - BoundingBox.Y2) / tileHeightUTM);
                long heightBoundBoxTop = (int)Math.Ceiling((pointCach[1] - BoundingBox.Y1) / tileHeightUTM);
                /*Si tenemos limitaciones de matriz*/
                if (vmi.InfoLayer.TileMatrixLimits != null && vmi.InfoLayer.TileMatrixLimits.Count > 0)
                {
                    if (widthBoundBox < vmi.InfoLayer.TileMatrixLimits[tm.Identifier].MinTileCol)
                    {
                        widthBoundBox = vmi.InfoLayer.TileMatrixLimits[tm.Identifier].MinTileCol;
                    }
                    if (widthBoundBoxBottom < vmi.InfoLayer.TileMatrixLimits[tm.Identifier].MinTileRow)
                    {
                        widthBoundBoxBottom = vmi.InfoLayer.TileMatrixLimits[tm.Identifier].MinTileRow;
                    }                            
                    if (heightBoundBox > vmi.InfoLayer.TileMatrixLimits[tm.Identifier].MaxTileCol + 1)
                    {
                        heightBoundBox = vmi.InfoLayer.TileMatrixLimits[tm.Identifier].MaxTileCol + 1;
                    }
                    if (heightBoundBoxTop > vmi.InfoLayer.TileMatrixLimits[tm.Identifier].MaxTileRow + 1)
                    {
                        heightBoundBoxTop = vmi.InfoLayer.TileMatrixLimits[tm.Identifier].MaxTileRow + 1;
                    }
                }
                else
                {
                    // With no limits, the range is clamped to zero below and to the matrix width
                    // and height above.
                    if (widthBoundBox < 0)
                    {
                        widthBoundBox = 0;
                    }
                    if (widthBoundBoxBottom < 0)
                    {
                        widthBoundBoxBottom = 0;
                    }
                    if (heightBoundBox < 0)
                    {
                        heightBoundBox = 0;
                    }
                    if (heightBoundBoxTop < 0)
                    {
                        heightBoundBoxTop = 0;
                    }
                    // MatrixWidth serves as the exclusive end, so the last valid column is
                    // MatrixWidth minus one.
                    if (heightBoundBox >= tm.MatrixWidth)
                    {
                        heightBoundBox = Convert.ToInt32(tm.MatrixWidth);
                    }
                    if (heightBoundBoxTop >= tm.MatrixHeight)
                    {
                        heightBoundBoxTop = Convert.ToInt32(tm.MatrixHeight);
                    }
                }

                /*Movemos por las tiles que contienen la región Solicitada*/
                for (long i = widthBoundBox; i < heightBoundBox; i++)
                {
                    // Ground X extent of column i.
                    double _x1 = pointCach[0] + i * (tileWidthUTM);
                    double _x2 = pointCach[0] + (i + 1) * (tileWidthUTM);
                    for (long j = widthBoundBoxBottom; j < heightBoundBoxTop; j++)
                    {
                        string url = ServerUrl;
                        // The arguments are passed as row j and column i, matching the TILEROW and
                        // TILECOL order that ObtainUrlTile expects.
                        string url2 = ObtainUrlTile(url, parts[1], tm.Identifier, BoundingBox, tmPix, j, i);  
                        // Rows grow downward, so _y1 is the tile's top edge and _y2 its bottom
                        // edge.
                        double _y1 = pointCach[1] - (j) * tileHeightUTM;
                        double _y2 = pointCach[1] - (j + 1) * tileHeightUTM;
                        double difx = (BoundingBox.X2 - BoundingBox.X1) / (trf.Rectangle.Width);
                        double dify = (BoundingBox.Y2 - BoundingBox.Y1) / trf.Rectangle.Height;
                        UtmBox ubox = new UtmBox(_x1, _y1, _x2, _y2, BoundingBox.Zone);
                        // Screen rectangle where the tile is drawn. It may extend past the bitmap,
                        // and drawing clips it.
                        RectangleF rect = trf.UtmToView(ubox);
                        // url2 and rect are declared inside the loop body, so each thread's
                        // delegate captures its own copy rather than the last iteration's values.
                        Thread startDown = new Thread(
                            delegate() 
                            {
                                string name = url2;
                                RectangleF rf = rect;
                                SendPetitonAndGetImage(name, rf);
                            }
                            );
                        // Incremented before Start, so the wait loop below can never see zero
                        // while this download is still pending.
                        Interlocked.Increment(ref count);
                        startDown.Start();
                        AppInfo.Log(string.Format("tileRow_{0}_tileCol_{1}", i, j));
                        AppInfo.Log(string.Format("X_{0}_Y_{1}", ubox.Width, ubox.Height));
                        AppInfo.Log(string.Format("X_{0}_Y_{1}", rect.Width, rect.Height));
                    }
                }

                // Polls every 200 ms until all downloads have finished, whether they succeeded or
                // failed. There is no separate overall timeout.
                while (count > 0)
                {
                    System.Threading.Thread.Sleep(200);
                }

                Graphics grp = Graphics.FromImage(bmp);
                try
                {
                    grp.InterpolationMode = io;
                    grp.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                    // Tiles are drawn in completion order, so where tiles overlap, the one that
                    // finished last ends up on top.
                    foreach (BitmapHelper item in BitmapCacheList)
                    {
                        grp.DrawImage(item.Image, item.Bounds);
                    }
                }
                finally
                {
                    if (grp != null)
                        grp.Dispose();
                }
                // Throws only if no tile arrived. In that case ClearCachePointers is not reached,
                // and the error entries stay in ErrorList until a later call clears them.
                CheckingErrors();
                ClearCachePointers();
            }
            // Returns the requested box together with the bitmap even when no tile was drawn.
            return new BitmapEx(bmp, BoundingBox);
        }

        /// <summary>
        /// Comprobamos si hemos tenido algún tipo de error en los eventos asíncronos creados
        /// </summary>
        private void CheckingErrors()
        {
            // Partial failures are ignored as long as at least one tile arrived. With no tiles and
            // some errors, the message of the first error enumerated is thrown as a plain
            // Exception; with neither, the method returns silently.
            if (BitmapCacheList.Count <= 0)
            {
                if (ErrorList.Count > 0)
                {
                    foreach (KeyValuePair<string, string> item in ErrorList)
                    {
                        throw new Exception(item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Eliminamos la referencia que la memoria tiene creada de los pointers de Bitmaps y de parámetros. Nunca entramos si se produce un
        /// error fatal
        /// </summary>
        private void ClearCachePointers()
        {
            /*Limpiamos la referencia en memoria creados por el Thread de capa*/
            foreach (BitmapHelper bit in BitmapCacheList)
            {
                // Each helper is disposed before the list is emptied, so the next Data call starts
                // with no tiles and no errors.
                bit.Dispose();
            }
            BitmapCacheList.Clear();
            ErrorList.Clear();
        }

        /// <summary>
        /// Delegado de eventos asíncronos
        /// </summary>
        /// <param name="url">url de la región de la imagen sin axis</param>
        /// <param name="rf">Rectángulo axis</param>
        private delegate void TileDownloadHandler(string url, RectangleF rf);
        
        /// <summary>
        /// Enviamos la información solicitada al servidor WMTS y almacenamos en memoria la imagen dentro de un objeto BitmapHelper
        /// </summary>
        /// <param name="url">Url de la petición</param>
        /// <param name="rf">Rectángulo axis</param>
        private void SendPetitonAndGetImage(string url,RectangleF rf)
        {
            try
            {
                // The label starts one character after the first "SERVICE", so
                // "...?SERVICE=WMTS&..." gives "ERVICE=WMTS&...". If "SERVICE" is absent, IndexOf
                // returns -1 and the whole URL is used.
                int startText = url.IndexOf("SERVICE") + 1;
                string text = url.Substring(startText, url.Length - startText);
                using (UrlRequestEx req = new UrlRequestEx(url,"GET",600000,url,null))
                {
                    // Disables keep-alive, accepts cached responses, skips Expect: 100-continue,
                    // turns off Nagle, and allows up to 20 connections on the service point, so
                    // the tile threads can download in parallel.
                    req.KeepAlive = false;
                    req.Request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.CacheIfAvailable);
                    req.Request.ServicePoint.Expect100Continue = false;
                    req.Request.ServicePoint.UseNagleAlgorithm = false;
                    req.Request.ServicePoint.ConnectionLimit = 20;
                    WebResponse wr = req.GetResponse();
                    using (Stream strm = wr.GetResponseStream())
                    using (Bitmap source = new Bitmap(strm))
                    {
                        // A Bitmap built from a stream needs that stream for its whole life, so it
                        // is copied into an independent bitmap before the stream and source are
                        // disposed.
                        Bitmap bitmap = new Bitmap(source);
                        BitmapHelper bitHelper = new BitmapHelper(bitmap, rf, text);
                        // Worker threads add tiles at the same time, so the shared list is locked.
                        lock (BitmapCacheList)
                        {
                            BitmapCacheList.Add(bitHelper);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception is caught so that the thread never fails unhandled. Only the
                // first message per URL is kept.
                lock (ErrorList)
                {
                    if (!ErrorList.ContainsKey(url))
                    {
                        ErrorList.Add(url, ex.Message);
                    }
                }
            }
            finally
            {
                // Runs on every path, so Data's wait loop always ends.
                Interlocked.Decrement(ref count);
            }
        }

        /// <summary>
        /// Carga la información del WMS
        /// </summary>
        /// <param name="diccionarioTileMatrix">Diccionario de Matrices soportadas</param>
        /// <param name="info">Capa a la que incorporamos datos</param>
        /// <param name="layer">Capa de tipo WMTS</param>
        /// <param name="catalog">Catálogo del WMS</param>
        private static void LlenarInfoBasica(Dictionary<string, TileMatrixSet> diccionarioTileMatrix, Dictionary<string, TileMatrixLimitsCollection> diccionaryTileMatrixLimit, InfoWmtsLayer info, Layer layer, WMTSCatalog catalog)
        {
            // Copies the layer's identity and format lists into info.
            info.NameLayer = layer.Identifier;
            info.Queryable = layer.Queryable;
            // Stores the dictionary itself, so every InfoWmtsLayer built for the same layer shares
            // one CRS dictionary.
            info.TileMatrixSetList = diccionarioTileMatrix;
            info.FormatImageItems = layer.FormatImageItems;
            info.FormatFeatureInfoItems = layer.FormatFeautureInfoItems;
            // Resource URLs are split by a case-insensitive match on ResourceType: types
            // containing "TILE" go to the tile list and types containing "FEATURE" to the feature
            // list. A type containing both words lands in both lists.
            info.UrlGetTileItems = layer.ResourceURLFieldItems.FindAll(
                delegate(ResourceURL result)
                {
                    return result.ResourceType.ToUpper().Contains("TILE");
                }
            );
            info.UrlGetFeatureItems = layer.ResourceURLFieldItems.FindAll(
                delegate(ResourceURL result)
                {
                    return result.ResourceType.ToUpper().Contains("FEATURE");
                }
            );
            layer.StyleItems.ForEach(delegate(Style item)
            {
                // Styles are stored as "Title-Identifier" without duplicates. ObtainUrlTile sends
                // the first of these as STYLE when no style is selected.
                if (!info.StyleItems.Contains(item.Title+"-"+item.Identifier))
                {
                    info.StyleItems.Add(item.Title+"-"+item.Identifier);
                }
            }
            );
            ObtainOperationInfo(info,catalog);
        }

        /// <summary>
        /// Obtenemos el TileMatrixSet con más información
        /// </summary>
        /// <param name="listTileMatrixSet">Lista de Matrices a estudiar</param>
        /// <returns>Tile con más información</returns>
        private static TileMatrixSet GetMaxInfoTileMatrixSetAsync(List<TileMatrixSet> listTileMatrixSet)
        {
            // Sets are keyed by how many matrices they hold, so two sets with equal counts make
            // Add throw ArgumentException. Reversing the sorted values puts the largest count
            // first: counts 12 and 18 return the 18-matrix set. An empty input throws on the
            // index.
            SortedList<int, TileMatrixSet> lstMatrix = new SortedList<int, TileMatrixSet>();
            foreach (TileMatrixSet itemMatrix in listTileMatrixSet)
            {
                lstMatrix.Add(itemMatrix.TileMatrixList.Count, itemMatrix);
            }
            return new List<TileMatrixSet>(lstMatrix.Values.Reverse())[0];
        }

        /// <summary>
        /// Función que informa sobre las operaciones autorizadas en el servidor WMTS
        /// </summary>
        /// <param name="info">Información de la capa a rellenar</param>
        /// <param name="catalog">Catálogo de datos del servidor</param>
        private static void ObtainOperationInfo(InfoWmtsLayer info, WMTSCatalog catalog)
        {
            // Operation names are compared case-insensitively. GetFeatureInfo encodings go to
            // ProtocolGetInfoItems, GetTile encodings go to ProtocolGetTileItems, and other
            // operations are ignored.
            foreach (Operation operation in catalog.OpMetadata.OperationItems)
            {
                if (operation.Name.ToUpper().Equals("GETFEATUREINFO"))
                {
                    ObtainOperationHttp(info, operation, info.ProtocolGetInfoItems);
                }
                else if (operation.Name.ToUpper().Equals("GETTILE"))
                {
                    ObtainOperationHttp(info, operation, info.ProtocolGetTileItems);
                }
            }
        }

        /// <summary>
        /// Recogemos la información HTTP
        /// </summary>
        /// <param name="info">Información de la capa a rellenar</param>
        /// <param name="operation">Operación HTTP</param>
        /// <param name="infoProtocolList">Lista de Listas</param>
        private static void ObtainOperationHttp(InfoWmtsLayer info, Operation operation, List<string> infoProtocolList)
        {
            // Collects the constraint values from the GET and then the POST entries of each DCP,
            // skipping duplicates and the value "HTTP" in any case. Values "KVP", "RESTful", "KVP"
            // leave "KVP" and "RESTful".
            foreach (DCP dcp in operation.DCPItems)
            {
                //Obtenemos la lista de operaciones válidas
                foreach (GetAndPost formInfo in dcp.HttpInfo.GetInfoItems)
                {
                    foreach (Value value in formInfo.ConstraintInfo.ValueItems)
                    {
                        if (!infoProtocolList.Contains(value.ValueInfo))
                        {
                            if (!value.ValueInfo.ToUpper().Equals("HTTP"))
                            {
                                infoProtocolList.Add(value.ValueInfo);
                            }
                        }
                    }
                }
                foreach (GetAndPost formInfo in dcp.HttpInfo.PostInfoItems)
                {
                    foreach (Value value in formInfo.ConstraintInfo.ValueItems)
                    {
                        if (!infoProtocolList.Contains(value.ValueInfo))
                        {
                            if (!value.ValueInfo.ToUpper().Equals("HTTP"))
                            {
                                infoProtocolList.Add(value.ValueInfo);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Obtenemos el Catálogo del sistema con toda la información disponible de cada capa
        /// </summary>
        /// <param name="url">Dirección del Servidor preparada para realizar consultas Web</param>
        /// <returns>Información WMS que se dispone de las capas creadas</returns>
        private static WMTSCatalog GetCatalog(string url)
        {
            string fullUrl = ObtainUrl(url);
            WMTSCatalog vmsc = null;
            // The request is built with a 15000 timeout argument, much lower than the 600000 used
            // for tiles.
            using (UrlRequestEx req = new UrlRequestEx(fullUrl, "GET", 15000, fullUrl, null))
            {
                WebResponse wr = req.GetResponse();
                try
                {
                    using (Stream strm = wr.GetResponseStream())
                    {
                        string text = string.Empty;
                        using (StreamReader sr = new StreamReader(strm))
                        {
                            // Reads the whole body into a string first, so the XML reader works on
                            // a fully loaded copy.
                            text = sr.ReadToEnd();
                        }
                        {
                            NamespaceIgnorantXmlTextReader reader = new NamespaceIgnorantXmlTextReader(new StringReader(text));
                            // Ignoring the DTD and clearing the resolver means the reader neither
                            // processes a DTD nor fetches external resources.
                            reader.DtdProcessing = DtdProcessing.Ignore;
                            reader.XmlResolver = null;
                            XmlSerializer xs = new XmlSerializer(typeof(WMTSCatalog));
                            // Malformed XML or a document that does not match WMTSCatalog surfaces
                            // as the serializer's InvalidOperationException.
                            vmsc = (WMTSCatalog)xs.Deserialize(reader);
                        }
                    }
                }
                finally
                {
                    // The response is disposed even when reading or deserializing fails.
                    if(wr!=null)
                        wr.Dispose();
                }
            }
            return vmsc;
        }
        
        /// <summary>
        /// Obtenemos la url del servidor WMS
        /// </summary>
        /// <param name="url">Url del Servidor WMS</param>
        /// <returns></returns>
        private static string ObtainUrl(string url)
        {
            // Drops any query string so that parameters already in ServerUrl are not repeated.
            // "srv/wmts?x=1" becomes
            // "srv/wmts?request=GetCapabilities&service=WMTS&version=1.0.0".
            if (url.Contains("?"))
            {
                url = url.Substring(0, url.IndexOf("?"));
            }
            return string.Format(URL_DESTINO, url, GETCAPABILITIES, OP_VERSION);
        }

        /// <summary>
        /// Obtiene la dirección de la tesela solicitada
        /// </summary>
        /// <param name="url">Url del servidor WMTS</param>
        /// <param name="layer">Nombre de la capa</param>
        /// <param name="matrix">Identificador de la matriz</param>
        /// <param name="ubox">Región UTM solicitada</param>
        /// <param name="pixSize">Tamaño del pixel de la matriz</param>
        /// <param name="j">Fila de la tesela</param>
        /// <param name="i">Columna de la tesela</param>
        /// <returns>Cadena de texto de la tesela que debe cargar</returns>
        private string ObtainUrlTile(string url,string layer,string matrix,UtmBox ubox,double pixSize,long j,long i){
            string preRequest = string.Empty;
            string urlFull = string.Empty;
            // Data passes the view box here, so this gives the same SRS ID that chose the matrix.
            SRS srs = SRS.GetSRS(ubox);
            WmtsImage vwi = FindImageByName(layer);
            string baseUrl = string.Empty;
            // The LAYER value is the layer name without any query part.
            if(layer.IndexOf("?")!=-1){
                baseUrl = layer.Substring(0, layer.IndexOf("?"));
            }else{
                baseUrl=layer;
            }
            // An empty protocol or "GET" in any case builds a KVP query. For row 3 and column 5,
            // it carries TILEROW=3 and TILECOL=5. Format and style default to the first declared
            // entries.
            if (string.IsNullOrEmpty(vwi.ProtocolGetTileSelected) || vwi.ProtocolGetTileSelected.ToUpper().Equals("GET"))
            {
                preRequest = "{0}?SERVICE=WMTS&REQUEST=GetTile&LAYER={1}&TILEMATRIXSET={2}&TILEMATRIX={3}&TILEROW={4}&TILECOL={5}&FORMAT={6}&STYLE={7}";
                string formatSelected = string.IsNullOrEmpty(vwi.FormatImageSelected) ? vwi.InfoLayer.FormatImageItems[0] : vwi.FormatImageSelected;
                string estilo = string.IsNullOrEmpty(vwi.StyleSelected) ? vwi.InfoLayer.StyleItems[0] : vwi.StyleSelected;
                urlFull = string.Format(preRequest, url, baseUrl, vwi.InfoLayer.TileMatrixSetList[srs.ID].Identifier, matrix, j, i, formatSelected,estilo);
            }
            else if (vwi.ProtocolGetTileSelected.ToUpper().Equals("POST"))
            {
                // Keys include their braces, and the comparer ignores case, so "{TILEROW}" matches
                // "{TileRow}".
                Hashtable values=new Hashtable(StringComparer.OrdinalIgnoreCase);
                string estilo = string.IsNullOrEmpty(vwi.StyleSelected) ? vwi.InfoLayer.StyleItems[0] : vwi.StyleSelected;
                values.Add("{Style}",estilo);
                values.Add("{TileMatrixSet}",vwi.InfoLayer.TileMatrixSetList[srs.ID].Identifier);
                values.Add("{TileMatrix}",matrix);
                values.Add("{TileRow}",j);
                values.Add("{TileCol}",i);
                // The selected format is upper-cased before it is compared, and the comparison
                // against each resource's Format is exact.
                string formatSelected = string.IsNullOrEmpty(vwi.FormatImageSelected.ToUpper()) ? vwi.InfoLayer.FormatImageItems[0] : vwi.FormatImageSelected.ToUpper();
                // Takes the first tile resource whose Format matches; when none matches, it falls
                // back to the first tile resource.
                ResourceURL infoResource=vwi.InfoLayer.UrlGetTileItems.FirstOrDefault<ResourceURL>(
                    delegate(ResourceURL item)
                    {
                        return item.Format.Equals(formatSelected);
                    });
                string template;
                if (infoResource == null)
                {
                    template = vwi.InfoLayer.UrlGetTileItems[0].Template;
                }
                else
                {
                    template = infoResource.Template;
                }
                // The template is split on '/', and each segment that is a placeholder is replaced
                // by its value. In the last segment, only the part before the first '.' is
                // replaced, and the part after it is kept as the extension.
                // "base/{TileMatrix}/{TileRow}/{TileCol}.png" with matrix 7, row 3 and column 5
                // gives "base/7/3/5.png". Segments that are not placeholders are copied literally.
                string[] Texto_a_Chequear=template.Split('/');
                for (byte k = 0; k < Texto_a_Chequear.Length; k++)
                {
                    if (k == Texto_a_Chequear.Length - 1)
                    {
                        string[] RestoCad = Texto_a_Chequear[k].Split('.');
                        urlFull = urlFull + values[RestoCad[0].ToUpper()] + "." + RestoCad[1];
                    }
                    else
                    {
                        if (values.Contains(Texto_a_Chequear[k].ToUpper()))
                        {
                            urlFull = urlFull + values[Texto_a_Chequear[k].ToUpper()] + "/";
                        }
                        else
                        {
                            urlFull = urlFull + Texto_a_Chequear[k] + "/";
                        }
                    }
                }
            }
            // Any protocol other than GET or POST returns an empty string.
            return urlFull;
        }

        /// <summary>
        /// Obtiene la dirección para el FeatureInfo de WMTS
        /// </summary>
        /// <param name="nameImage">Nombre de la imagen</param>
        /// <param name="ptoj">pixel j de petición</param>
        /// <param name="puntoi">pixel i de petición</param>
        /// <param name="puntoPantallaUTM">Punto UTM de pantalla</param>
        /// <param name="trf">Transformada</param>
        /// <returns>Url de la petición</returns>
        public string GetFeatureInfoUrl(string nameImage, int ptoj, int puntoi, XPoint puntoPantallaUTM, Transformation trf)
        {
            // Stays empty when no tile contains the point or when the info protocol is not GET.
            string key = "";
            UtmBox ube = new UtmBox(new XBox(puntoPantallaUTM), trf.UtmBox.Zone);
            // The chosen tile has to contain this whole inflated box, not just the point.
            ube.Inflate(1.0);
            UtmBox BoundingBox = trf.UtmBox;
            SRS srs = SRS.GetSRS(trf.UtmBox);
            string[] crs = srs.ID.Split(new Char[] { ':' });
            double px = BoundingBox.Width / trf.Rectangle.Width;
            // nameImage is used as given, with no '-' split as in Data.
            WmtsImage vmi = FindImageByName(nameImage);
            // An SRS that is missing from the image's sets throws KeyNotFoundException.
            List<TileMatrix> TileMatrixList = TileMatrixSet.GetReversedSortedListTileMatrix(vmi.InfoLayer.TileMatrixSetList[srs.ID]);
            TileMatrix tm = null;
            // Same matrix choice as in Data, so the feature query targets the level that was
            // drawn.
            for (int i = 0; i < TileMatrixList.Count; i++)
            {
                tm = TileMatrixList[i];
                if (px > tm.PixSize)
                {
                    double difer = px - tm.PixSize;
                    if (difer >= tm.PixSize * 0.5 && i > 0)
                    {
                        tm = TileMatrixList[i - 1];
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            if (tm == null)
            {
                tm = TileMatrixList[TileMatrixList.Count-1];
            }
            double tmPix = tm.PixSize; //Alto y ancho del pixel de la matriz
            double tileWidthUTM = tm.TileWidth * tmPix; //Ancho la teilla de la matriz
            double tileHeightUTM = tm.TileHeight * tmPix; //Alto de la teLILLA de la matriz

            /*Cálculo de las esquinas del cuadro propuesto por la cach*/
            double[] pointCach = new double[2];
            string[] corners = tm.TopLeftCorner.Split(' ');
            string x = corners[0];
            string y = corners[1];
            // Unlike Data, the corner values are not swapped here: the first value is always the X
            // origin.
            pointCach[0] = Convert.ToDouble(x, CultureInfo.InvariantCulture );
            pointCach[1] = Convert.ToDouble(y, CultureInfo.InvariantCulture);
            long widthBoundBox = (int)Math.Floor((BoundingBox.X1 - pointCach[0]) / tileWidthUTM);
            long heightBoundBox = (int)Math.Ceiling((BoundingBox.X2 - pointCach[0]) / tileWidthUTM);
            long widthBoundBoxBottom = (int)Math.Floor((pointCach[1] - BoundingBox.Y2) / tileHeightUTM);
            long heightBoundBoxTop = (int)Math.Ceiling((pointCach[1] - BoundingBox.Y1) / tileHeightUTM);

            // Only clamped to zero and to the matrix size; declared TileMatrixLimits are not
            // applied here.
            if (widthBoundBox < 0)
            {
                widthBoundBox = 0;
            }
            if (widthBoundBoxBottom < 0)
            {
                widthBoundBoxBottom = 0;
            }
            if (heightBoundBox >= tm.MatrixWidth)
            {
                heightBoundBox = tm.MatrixWidth;
            }
            if (heightBoundBoxTop >= tm.MatrixHeight)
            {
                heightBoundBoxTop = tm.MatrixHeight;
            }
            /*Movemos por las tiles que contienen la región Solicitada*/
            for (long i = widthBoundBox; i < heightBoundBox; i++)
            {
                double _x1 = pointCach[0] + i * (tileWidthUTM);
                double _x2 = pointCach[0] + (i + 1) * (tileWidthUTM);
                for (long j = widthBoundBoxBottom; j < heightBoundBoxTop; j++)
                {
                    double _y1 = pointCach[1] - (j) * tileHeightUTM;
                    double _y2 = pointCach[1] - (j + 1) * tileHeightUTM;
                    double difx = (BoundingBox.X2 - BoundingBox.X1) / (trf.Rectangle.Width);
                    double dify = (BoundingBox.Y2 - BoundingBox.Y1) / (trf.Rectangle.Height);
                    UtmBox ubox = new UtmBox(_x1, _y1, _x2, _y2, BoundingBox.Zone);
                    // The first tile that contains the inflated box decides the query.
                    if (ubox.Contains(ube))
                    {
                        // Offsets inside the tile: dx runs right from the left edge and dy runs
                        // down from the top, both converted to matrix pixels. A point 300 units
                        // right of and 100 below the corner at PixSize 2 gives I 150 and J 50.
                        // Convert.ToInt16 rounds to the nearest value, with halves going to the
                        // even value, and throws OverflowException beyond 32767.
                        double dx = puntoPantallaUTM.X - _x1;
                        double dy = _y1 - puntoPantallaUTM.Y;
                        ptoj = Convert.ToInt16(dy / tmPix );
                        puntoi = Convert.ToInt16(dx / tmPix );
                        /*Retorna la dirección de el Info feature negociada*/
                        if (string.IsNullOrEmpty(vmi.ProtocolGetInfoSelected) || vmi.ProtocolGetInfoSelected.ToUpper().Equals("GET"))
                        {
                            key = "{0}?SERVICE=WMTS&REQUEST=GetFeatureInfo";
                            key = key + "&LAYER={1}&STYLE={2}&FORMAT={3}&TILEMATRIXSET={4}";
                            key = key + "&TILEMATRIX={5}&TILEROW={6}&TILECOL={7}&I={8}&J={9}&INFOFORMAT={10}";

                            // INFOFORMAT is always the first declared feature info format. STYLE
                            // and FORMAT send the selected values exactly as stored, even when
                            // they are empty.
                            return string.Format(key, this.ServerUrl, nameImage, vmi.StyleSelected, vmi.FormatImageSelected, vmi.InfoLayer.TileMatrixSetList[srs.ID].Identifier, tm.Identifier, j, i, puntoi, ptoj, vmi.InfoLayer.FormatFeatureInfoItems[0]);
                        }
                    }
                }
            }
            return key;
        }

    }
}
