/*
 * Renders georeferenced images for a requested ground box and spatial reference, reprojecting from
 * whatever reference the source image uses. GetTransformedImage is the core path: it resolves an
 * image source, asks which srid covers the box centre, and then either fetches the bitmap directly
 * or builds a per-pixel matrix of source offsets and resamples through BitmapService. That matrix
 * comes from GetSrcPoints and can be refined patch by patch. Tile-cluster and byte-array methods
 * wrap this path and encode its results, while a static overload does the same reprojection
 * against a caller-supplied IImageSrc. Coordinate matrices are changed in place, so ground
 * coordinates must be computed and bounded before they are converted to pixel offsets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using ZenlaVo.Common.Drawing;
using ZenlaVo.Common.GeoDataServices;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Math;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Drawing;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Sources;

namespace ZenlaVo.Common.Image.StdImageService

{
    /// <summary>
    /// Holds no per-request state, only the two injected collaborators, so concurrent calls share
    /// nothing but them.
    /// </summary>
    public class StdImageService : IImageService
    {
        #region Constructor
        /// <summary>
        /// Resolves image source providers by class name and takes them back through Release once a
        /// render finishes.
        /// </summary>
        private readonly IDependencyResolver dependencyResolver;
        /// <summary>
        /// Builds the IGeoTrf projectors, used both to reach WGS84 for level estimation and to map
        /// output coordinates into a source image's srid.
        /// </summary>
        private readonly IGeoTrfFactory geoTrfFactory;

        public StdImageService(IDependencyResolver dependencyResolver, IGeoTrfFactory geoTrfFactory)
        {
            this.dependencyResolver = dependencyResolver;
            this.geoTrfFactory = geoTrfFactory;
        }
        #endregion

        #region Implementation of base objects
        /// <summary>
        /// carga las imágenes del cluster en un array de bytes
        /// </summary>
        /// <param name="geoDataSourceInfo">La imagen req</param>
        /// <param name="srid"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="interpolationType">tipo de interpolación</param>
        /// <param name="tileK"> columna</param>
        /// <param name="tileJ"> fila</param>
        /// <param name="clusterSize"> tamaño del cluster </param>
        /// <param name="levelOfDetail"> nivel de zoom</param>
        /// <param name="mimeType"> extensión de la image. </param>
        /// <returns></returns>
        public byte[] GetTransformedImageInClusterMultiRequest(GeoDataSourceInfo geoDataSourceInfo, int srid, int width, int height, InterpolationType interpolationType,
            int tileK, int tileJ, int clusterSize, int levelOfDetail, string mimeType)
        {

            // Converts a tile column and row at a level of detail into a ground box in the
            // requested srid.
            GeoTileSystem geoTileSystem = new GeoTileSystem(srid);
            // headerSize starts as the header length, one 4-byte integer per tile, and then grows
            // into the running write offset; for example, clusterSize 2 gives a 16-byte header.
            int headerSize = clusterSize * clusterSize * 4;
            List<byte[]> bytesImages = new List<byte[]>();
            // Each entry holds the byte offset at which that tile's image starts in the result,
            // not its length.
            int[] sizes = new int[clusterSize * clusterSize];
            // Stays true only while every tile so far has rendered as null; a single real image
            // clears it.
            bool hayImg = true;


            // Rows are outer and columns inner, so tiles are stored row-major: index j +
            // i*clusterSize matches the order in which images are added to bytesImages.
            for (int i = 0; i < clusterSize; i++)
            {
                int cRow = tileJ + i;
                for (int j = 0; j < clusterSize; j++)
                {
                    int cCol = tileK + j;
                    DoubleBox box= geoTileSystem.GetGroundBox(levelOfDetail, cCol, cRow);
                    // A null result means there is nothing to draw for this tile.
                    Bitmap img = GetTransformedImage(geoDataSourceInfo, srid, box, width, height, interpolationType);
                    if (img == null)
                    {
                        // Empty tiles still get a placeholder, so every header slot has an image
                        // and the offsets stay aligned.
                        img = Helper.GetNullBmp();
                    }
                    else{
                        hayImg = false;
                    }
                    // Disposes the bitmap, placeholder included, once it has been encoded.
                    using (img)
                    {
                        using (MemoryStream imgSt = new MemoryStream())
                        {

                            // Encoded with the requested MIME type, so all tiles in one cluster
                            // share a format.
                            Helper.Save(imgSt, img, mimeType, 85L);
                            byte[] imgBytes = imgSt.ToArray();

                            // Worked example for clusterSize 2 with encoded lengths 100, 200, 150
                            // and 50: offsets become 16, 116, 316 and 466, and the final total is
                            // 516.
                            sizes[j+i*clusterSize] = headerSize; 
                            headerSize += imgBytes.Length;

                            bytesImages.Add(imgBytes);
                        }
                    }
                
                }
            }

            // When no tile had a real image, the whole cluster is returned as null instead of a
            // grid of placeholders.
            if (hayImg) {
                return null;
            }



            byte[] bytes = new byte[headerSize];

            int k = 0;
            foreach (int size in sizes) {
                // BitConverter writes in the machine's byte order, so readers must use the same
                // endianness.
                BitConverter.GetBytes(size).CopyTo(bytes, k * 4);
                k++;
            }

            k = 0;
            foreach (byte[] imgB in bytesImages) {

                int indIniSize = k * 4;
                int indEndSize = (indIniSize + 4);

                // The offset is read back from the header slot just written rather than from
                // sizes; both hold the same value for tile k.
                MemoryStream size = new MemoryStream(bytes, indIniSize, indEndSize);
                int b = BitConverter.ToInt32(size.ToArray(), 0);
                
                // Each encoded image is copied at its recorded offset; because offsets accumulate
                // lengths, the blocks are contiguous and do not overlap.
                imgB.CopyTo(bytes,b);

                k++;

            }
            

            return bytes;
        }
        /// <summary>
        /// carga la imagen en Bitmap
        /// </summary>
        /// <param name="geoDataSourceInfo">La imagen req</param>
        /// <param name="srid"></param>
        /// <param name="groundBox"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="interpolationType">tipo de interpolación</param>
        /// <returns></returns>
        public Bitmap GetTransformedImage(GeoDataSourceInfo geoDataSourceInfo, int srid, DoubleBox groundBox, int width, int height, InterpolationType interpolationType)
        {
            // The centre decides which source srid applies, so it is reprojected along with the
            // box.
            DoublePoint center = groundBox.Center;
            DoubleBox groundBoxLongLat;
            // Level estimation below works in degrees, so boxes in other references are projected
            // to WGS84 first; the original groundBox is kept for rendering.
            if (srid != SridInfo.WGS84) // transformo els punts a WGS84
            {
                IGeoTrf p = geoTrfFactory.CreateProjector(srid, SridInfo.WGS84, Mallas.GGRS87);
                center = p.Trf(center);
                groundBoxLongLat = p.Trf(groundBox);
            }
            else
            {
                groundBoxLongLat = new DoubleBox(groundBox);
            }
            // The box extent in degrees decides how finely the reprojection is subdivided.
            int lonLvlAprox = GetTransformationLvl(groundBoxLongLat.Width);
            int latLvlAprox = GetTransformationLvl(groundBoxLongLat.Height);
            Bitmap bmp = null;
            // The source is released in the finally block on every exit path, including the early
            // null return and exceptions.
            IImageSource imgSource = GetImageSource(geoDataSourceInfo);

            try
            {
                int srcImgSrid = imgSource.GetSourceSridForPoint(geoDataSourceInfo.SourceLayerName, center);

                // A negative srid means no image is produced for this point, and the caller
                // receives null.
                if (srcImgSrid < 0) // ground display
                {
                    return null;
                }

                // Treated as already being in the requested srid, so the direct fetch below is
                // used.
                if (srcImgSrid == 0) // unknown srid
                {
                    srcImgSrid = srid;
                }
                
                if (srcImgSrid == srid)
                {
                    // With the same reference, the source renders the box itself and no resampling
                    // is needed.
                    bmp = (Bitmap)imgSource.GetBitmap(geoDataSourceInfo.SourceLayerName, srid, groundBox, width, height);
                }
                else
                {
                    IGeoTrf projector = geoTrfFactory.CreateProjector(srid, srcImgSrid, Mallas.GGRS87);
                    DoubleBox srcBox;

                    // transMatrix holds, for each output pixel, the ground coordinate in the
                    // source srid; srcBox is their bounding box and becomes the area fetched.
                    DoublePoint[,] transMatrix = GetSrcPoints(width, height, groundBox, projector, out srcBox);

                    double boxRel = srcBox.Width/srcBox.Height;

                    // The intermediate image is twice the output width tall and keeps srcBox's
                    // aspect ratio; for example, width 256 with aspect 1.5 gives 768 x 512.
                    int initWidht = (int) System.Math.Round(width*2*boxRel);
                    int initHeight = width*2;

                    // Must run after srcBox is known and with the same size used for the fetch,
                    // because the offsets are pixel positions inside that fetched image.
                    ConvertToPointOffsets(srcBox, transMatrix, initWidht,initHeight);
                    using (Bitmap imgSrc = (Bitmap)imgSource.GetBitmap(geoDataSourceInfo.SourceLayerName, srcImgSrid, srcBox, initWidht, initHeight))
                    {
                        // For boxes 0.703125 degrees or more wide in longitude, the single 3x3
                        // interpolation is replaced by per-patch matrices, all offset into the
                        // same fetched image.
                        if (lonLvlAprox > 1) {
                            transMatrix = GetTransformationMatrixByLvlV2(lonLvlAprox, latLvlAprox, groundBox, width, height, projector, srcBox, initWidht, initHeight);
                        }
                        // A null source image leaves bmp null, which callers treat as no image.
                        if (imgSrc != null)
                        {
                            bmp = new Bitmap(width, height);
                            BitmapService.Transform(imgSrc, bmp, transMatrix, interpolationType);
                        } 
                    }
                }
            }
            finally
            {
                dependencyResolver.Release(imgSource);
            }
            return bmp;
        }
        #region calculo asintotico mediante lo divisón de imagenes finales.
        /// <summary>
        /// obtiene el nivel de la división
        /// </summary>
        /// <param name="degree"></param>
        /// <returns></returns>
        private static int GetTransformationLvl(double degree)
        {
            // Maps an extent in degrees to a subdivision count, testing from the largest threshold
            // down; for example, 5 degrees fails the first two tests, passes the 2.8125 test and
            // returns 4.
            if (degree >= 90) {
                return 16;
            }
            if (degree >= 11.25) {
                return 8;
            }

            if (degree >= 2.8125)
            {
                return 4;
            }
            if (degree >= 0.703125) {

                return 2;
            }
            return 1;
        
        
        }

        /// <summary>
        ///  calcula la matriz de transformación de la imagen origen a la imagen destino asintóticamente
        /// </summary>
        /// <param name="lvlWidth"></param>
        /// <param name="lvlHeight"></param>
        /// <param name="groundBox"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="projector"></param>
        /// <param name="srcPoints"></param>
        /// <param name="initWidht"></param>
        /// <param name="initHeight"></param>
        /// <returns></returns>
        private DoublePoint[,] GetTransformationMatrixByLvlV2(int lvlWidth, int lvlHeight, DoubleBox groundBox, int width, int height, IGeoTrf projector, DoubleBox srcPoints, int initWidht, int initHeight)
        {
            // Integer division gives each patch width/lvlWidth pixels, for example 256/16 = 16;
            // the patches reach the last column and row only when the size divides evenly.
            int subPatchWidth = width / lvlWidth;
            int subPatchHeight = height / lvlHeight;

            // Ground size of one patch in the destination srid.
            double relWidth = (groundBox.XMax - groundBox.XMin) / lvlWidth;
            double relHeight = (groundBox.YMax - groundBox.YMin) / lvlHeight;
            DoublePoint[,] matrixResult = new DoublePoint[width, height];

            // Patches run west to east with i and north to south with j, matching pixel columns
            // and rows, where row 0 is the north edge.
            for (int i = 0; i < lvlWidth; i++) {

                double ix = groundBox.XMin + relWidth*i;
                double fx = groundBox.XMin + relWidth*(i +1); 
                for (int j = 0; j < lvlHeight; j++)
                {

                    double iy = groundBox.YMax - relHeight * j;
                    double fy = groundBox.YMax - relHeight * (j+1);
                    DoubleBox box = new DoubleBox(ix, iy,fx, fy);
                    // Each patch gets its own 3x3 interpolation grid, but its offsets are computed
                    // against the shared srcPoints box and initWidht x initHeight, so every patch
                    // indexes the one source image fetched by the caller.
                    DoublePoint[,] matrix = GetMatrixTranformed(subPatchWidth, subPatchHeight, box, projector, srcPoints, initWidht, initHeight);
                    // Patch (i, j) lands at pixel origin (i*subPatchWidth, j*subPatchHeight).
                    PlaceMatrix(ref matrixResult, matrix, i, j, subPatchWidth, subPatchHeight);                
                }
            
            }

            return matrixResult;
        }
        /// <summary>
        /// coloca una submatriz en la matriz destino 
        /// </summary>
        /// <param name="matrixResult"></param>
        /// <param name="matrix"></param>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void PlaceMatrix(ref DoublePoint[,] matrixResult, DoublePoint[,] matrix, int i, int j, int width, int height) {

            // Copies a width x height block; the caller must size matrixResult so the shifted
            // indices stay in range.
            for (int x = 0; x < width; x++)
            {

                for (int y = 0; y < height; y++)
                {
                    matrixResult[x + i * width, y + j * height] = matrix[x, y];
                }
            }
        
        }
        /// <summary>
        ///  calcula la matriz de transformación de la imagen origen a la imagen intermedia
        /// </summary>
        /// <param name="lvl"></param>
        /// <param name="groundBox"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="projector"></param>
        /// <param name="srcPoints"></param>
        /// <param name="initWidht"></param>
        /// <param name="initHeight"></param>
        /// <returns></returns>
        private DoublePoint[,] GetTransformationMatrixByLvl(int lvl, DoubleBox groundBox, int width, int height, IGeoTrf projector, DoubleBox srcPoints, int initWidht, int initHeight)
        {
            // Quadtree variant: halves the pixel size and splits the box at its centre into four
            // quadrants.
            int subPatchWidth = width/2;
            int subPatchHeight = height/2;

            double xCenter = (groundBox.XMax + groundBox.XMin)/2;
            double yCenter = (groundBox.YMax + groundBox.YMin) / 2;
            
            DoubleBox submatrix1BoxLL = new DoubleBox(groundBox.XMin, groundBox.YMin, xCenter, yCenter);
            DoubleBox submatrix1BoxLR = new DoubleBox(xCenter, groundBox.YMin, groundBox.XMax, yCenter);
            DoubleBox submatrix1BoxUL = new DoubleBox(groundBox.XMin, yCenter, xCenter, groundBox.YMax);
            DoubleBox submatrix1BoxUR = new DoubleBox(xCenter, yCenter, groundBox.XMax, groundBox.YMax);
            DoublePoint[,] matrixLL;
            DoublePoint[,] matrixUL;
            DoublePoint[,] matrixUR;
            DoublePoint[,] matrixLR;
            // Recurses until lvl reaches 2, so level L yields 4^(L-1) leaf matrices; for example,
            // lvl 3 gives 16 leaves of width/4 by height/4 pixels.
            if (lvl > 2)
            {
                int nextLvl = lvl - 1;
                matrixLL = GetTransformationMatrixByLvl(nextLvl, submatrix1BoxLL, subPatchWidth,
                                                                   subPatchHeight, projector,
                                                                   srcPoints, initWidht, initHeight);
                matrixLR = GetTransformationMatrixByLvl(nextLvl, submatrix1BoxLR, subPatchWidth,
                                                                   subPatchHeight, projector,
                                                                   srcPoints, initWidht, initHeight);
                matrixUL = GetTransformationMatrixByLvl(nextLvl, submatrix1BoxUL, subPatchWidth,
                                                                   subPatchHeight, projector,
                                                                   srcPoints, initWidht, initHeight);

                matrixUR = GetTransformationMatrixByLvl(nextLvl, submatrix1BoxUR, subPatchWidth,
                                                                   subPatchHeight, projector,
                                                                   srcPoints, initWidht, initHeight);


            }
            else
            {
                // Leaves compute their offsets against the shared source box, as the V2 patches
                // do.
                matrixLL = GetMatrixTranformed(subPatchWidth, subPatchHeight, submatrix1BoxLL,
                                                          projector, srcPoints, initWidht, initHeight);
                matrixLR = GetMatrixTranformed(subPatchWidth, subPatchHeight, submatrix1BoxLR,
                                                          projector, srcPoints, initWidht, initHeight);
                matrixUL = GetMatrixTranformed(subPatchWidth, subPatchHeight, submatrix1BoxUL,
                                                          projector, srcPoints, initWidht, initHeight);

                matrixUR = GetMatrixTranformed(subPatchWidth, subPatchHeight, submatrix1BoxUR,
                                                          projector, srcPoints, initWidht, initHeight);
            }
            // The argument order is LL, UL, LR, UR, matching GetUnionMatrix's parameters.
            return GetUnionMatrix(matrixLL, matrixUL, matrixLR, matrixUR);

            

        }
        /// <summary>
        /// Suma las 4 matrices de cuadrantes distintos
        /// </summary>
        /// <param name="matrixLL"></param>
        /// <param name="matrixUL"></param>
        /// <param name="matrixLR"></param>
        /// <param name="matrixUR"></param>
        /// <returns></returns>
        private static DoublePoint[,] GetUnionMatrix(DoublePoint[,] matrixLL, DoublePoint[,] matrixUL, DoublePoint[,] matrixLR, DoublePoint[,] matrixUR) {
            // Assumes quadrants of equal size, since the split points below are width/2 and
            // height/2.
            int width = matrixLL.GetLength(0) + matrixLR.GetLength(0);
            int height = matrixLL.GetLength(1) + matrixUL.GetLength(1);

            DoublePoint[,] result = new DoublePoint[width, height];

            for (int i = 0; i < width; i++)
            {

                for (int j = 0; j < height; j++)
                {
                    // The row index grows southward, so the upper quadrants fill the first half of
                    // the rows and the lower ones fill the second half.
                    if (i < width / 2 && j < height / 2)
                    {
                        result[i, j] = matrixUL[i, j];
                    }
                    else if (i < width / 2 && j >= height / 2)
                    {
                        result[i, j] = matrixLL[i, j - height/2];
                    }
                    else if (i >= width / 2 && j < height / 2)
                    {
                        result[i, j] = matrixUR[i - width / 2, j];
                    }
                    else if (i >= width / 2 && j >= height / 2)
                    {
                        result[i, j] = matrixLR[i - width / 2, j - height / 2];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// calcula la matriz de transformación mediante las srcPoints y el projector
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="box"></param>
        /// <param name="projector"></param>
        /// <param name="inSrcBox"></param>
        /// <param name="initWidht"></param>
        /// <param name="initHeight"></param>
        /// <returns></returns>
        private static DoublePoint[,] GetMatrixTranformed(int width, int height, DoubleBox box, IGeoTrf projector, DoubleBox inSrcBox, int initWidht, int initHeight)
        {
            // The patch's own bounding box is discarded and inSrcBox is used instead, so the
            // offsets refer to the image fetched for the whole tile.
            DoubleBox srcBox;
            DoublePoint[,] transMatrix= GetSrcPoints(width, height, box, projector, out srcBox);
            ConvertToPointOffsets(inSrcBox, transMatrix, initWidht, initHeight);
            return transMatrix;
        }




        #endregion
 
        /// <summary>
        /// Carga la imagen en un DataStream
        /// </summary>
        /// <param name="geoDataSourceInfo"></param>
        /// <param name="srid"></param>
        /// <param name="extension"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="interpolationType"></param>
        /// <returns></returns>
        public byte[] GetTransformedImageData(GeoDataSourceInfo geoDataSourceInfo, int srid, DoubleBox extension, int width, int height, InterpolationType interpolationType)
        {
            byte[] imgBytes;
            using (MemoryStream streamImg = new MemoryStream())
            {
                // A using block on a null reference skips Dispose, so a missing image falls
                // through to the null result.
                using (Bitmap bmp = GetTransformedImage(geoDataSourceInfo, srid, extension, width, height, interpolationType))
                {
                    if (bmp != null)
                    {
                        // Always encoded as PNG here, unlike the cluster method, which uses the
                        // requested MIME type.
                        bmp.Save(streamImg, ImageFormat.Png);
                    }
                }
                // ToArray returns only the bytes of the PNG written. When the bitmap is null, no
                // PNG is written at all and null is returned.
                imgBytes = streamImg.Length > 0 ? streamImg.ToArray() : null;
            }
            return imgBytes;
        }

        /// <summary>
        /// Lista las proyecciones que se pueden cargar
        /// </summary>
        /// <param name="geoDataSourceInfo"></param>
        /// <returns></returns>
        public List<GeoDataSridInfo> GetGeoDataSridInfo(GeoDataSourceInfo geoDataSourceInfo)
        {
            // Resolves the source the same way rendering does and returns its GetAllGeoDataSrid
            // list.
            return GetImageSource(geoDataSourceInfo).GetAllGeoDataSrid();
        }

        /// <summary>
        /// Libera el provider del geoDataSourceInfo.DataSroce
        /// </summary>
        /// <param name="geoDataSourceInfo"></param>
        public void UnloadProvider(GeoDataSourceInfo geoDataSourceInfo)
        {
            // Resolves the source for this data source info and tells it to unload its provider.
            GetImageSource(geoDataSourceInfo).UnloadProvider();
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Genera la matriz de tansformacion
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="dstBox"></param>
        /// <param name="geoTrf"></param>
        /// <param name="srcBox"></param>
        /// <returns></returns>
        private static DoublePoint[,] GetSrcPoints(int width, int height, DoubleBox dstBox, IGeoTrf geoTrf, out DoubleBox srcBox)
        {
            // Min and max start at opposite extremes, so the first projected point sets the
            // bounds.
            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;
            // Exact projection is done only on a 3x3 grid: the box's west, centre and east columns
            // crossed with its north, middle and south rows.
            const int lnt = 3;

            DoublePoint[,] dstGridPoints = new DoublePoint[lnt, lnt];
            DoublePoint[,] srcGridPoints = new DoublePoint[lnt, lnt];

            for (int i = 0; i < lnt; i++)
            {
                double x = dstBox.West + i * dstBox.Width / 2;
                for (int j = 0; j < lnt; j++)
                {
                    double y = dstBox.North - j * dstBox.Height / 2;
                    DoublePoint dst = new DoublePoint(x, y);
                    dstGridPoints[i, j] = dst;
                    srcGridPoints[i, j] = geoTrf.Trf(dst);
                }
            }

            // The interpolator approximates the projection from those nine point pairs, which
            // avoids a projector call per pixel.
            Interpolator2D interpolator = Interpolator2D.Create(dstGridPoints, srcGridPoints);
            DoublePoint[,] result = new DoublePoint[width, height];
            for (int i = 0; i < width; i++)
            {
                // Dividing by width-1 puts the first and last pixels on the box edges; for
                // example, West 0, Width 10 and width 11 give x = 0, 1, ..., 10.
                double x = dstBox.West + i * dstBox.Width / (width - 1);
                for (int j = 0; j < height; j++)
                {
                    double y = dstBox.North - j * dstBox.Height / (height - 1);
                    DoublePoint dst = new DoublePoint(x, y);
                    // Falls back to the exact projection when no interpolator was built or it
                    // reports itself Incorrect.
                    DoublePoint src = interpolator == null || interpolator.Incorrect ? geoTrf.Trf(dst) : interpolator.Trf(dst);
                    result[i, j] = src;
                    if (src.X < minX) minX = src.X;
                    if (src.Y < minY) minY = src.Y;
                    if (src.X > maxX) maxX = src.X;
                    if (src.Y > maxY) maxY = src.Y;
                }
            }
            // Bounds of all per-pixel source points, which is the source area the output actually
            // needs.
            srcBox = new DoubleBox(minX, minY, maxX, maxY);
            return result;
        }

        /// <summary>
        /// transforma las coordenas según el offset de la nueva imagen
        /// </summary>
        /// <param name="groundBox"></param>
        /// <param name="groundPoints"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private static void ConvertToPointOffsets(DoubleBox groundBox, DoublePoint[,] groundPoints, int width, int height)
        {
            for (int i = 0; i < groundPoints.GetLength(0); i++)
            {
                for (int j = 0; j < groundPoints.GetLength(1); j++)
                {
                    // Maps ground X linearly onto 0..width-1; for example, a box spanning X
                    // 100..200 with width 101 maps 150 to 50.
                    groundPoints[i, j].X = (width - 1) * (groundPoints[i, j].X - groundBox.XMin) / groundBox.Width;
                    // Y is flipped so the box's north edge maps to row 0 and its south edge to
                    // height-1; points are overwritten in place, so the matrix holds pixel offsets
                    // from here on.
                    groundPoints[i, j].Y = (height - 1) * (groundBox.YMax - groundPoints[i, j].Y) / groundBox.Height;
                }
            }
        }
        /// <summary>
        /// Retorna el IImageSource
        /// </summary>
        /// <param name="geoDataSourceInfo"></param>
        /// <returns></returns>
        private IImageSource GetImageSource(GeoDataSourceInfo geoDataSourceInfo)
        {
            // A data source object that is already an image source is used as is; otherwise a
            // provider is resolved by class name and pointed at SourceUri.
            if (geoDataSourceInfo.DataSource is IImageSource)
            {
                return geoDataSourceInfo.DataSource as IImageSource;
            }
            IImageSource imageSource = dependencyResolver.Resolve<IImageSource>(geoDataSourceInfo.ProviderClass);
            imageSource.SourceUri = geoDataSourceInfo.SourceUri;
            return imageSource;
        }
        #endregion

        #region Static helpers methods
        /// <summary>
        /// Static path for a caller-supplied IImageSrc: it uses no dependency resolver and returns
        /// a 1x1 bitmap, not null, when the box misses the source extent.
        /// </summary>
        public static Bitmap GetTransformedImage(int srid, DoubleBox box, int width, int height, IImageSrc imageSrc, IGeoTrfFactory geoTrfFactory, InterpolationType interpolationType)
        {
            // With the same srid, overlap is tested in the source's own coordinates and the image
            // is fetched directly.
            if (imageSrc.SRID == srid)
            {
                if (!imageSrc.Box.Overlaps(box))
                {
                    return new Bitmap(1, 1);
                }
                return imageSrc.GetImage(box, width, height);
            }
            IGeoTrf projector = geoTrfFactory.CreateProjector(srid, imageSrc.SRID, Mallas.GGRS87);
            // Overlap is tested with the box projected into the source srid.
            DoubleBox srcBbox = projector.Trf(box);
            if (!imageSrc.Box.Overlaps(srcBbox))
            {
                return new Bitmap(1, 1);
            }
            DoubleBox box2;
            DoublePoint[,] points = GetSrcPoints(width, height, box, projector, out box2);
            // The source image is fetched 20% larger than the output to keep detail through
            // resampling. Offsets are computed against box2, and the image is fetched for box2.
            int borderSize = (int)(width * 1.2);
            // The cast truncates, so a 256 x 256 output fetches 307 x 307.
            int borderHeight = (int)(height * 1.2);
            ConvertToPointOffsets(box2, points, borderSize, borderHeight);
            // The source image is disposed after resampling; the returned imgDst belongs to the
            // caller.
            using (Bitmap imgSrc = imageSrc.GetImage(box2, borderSize, borderHeight))
            {
                Bitmap imgDst = new Bitmap(width, height);
                BitmapService.Transform(imgSrc, imgDst, points, interpolationType);
                return imgDst;
            }
        }
        #endregion

        #region Interface IImageSrc
        /// <summary>
        /// Minimal source contract for the static overload: SRID is the reference of Box, and
        /// GetImage renders a box in that reference at a given pixel size.
        /// </summary>
        public interface IImageSrc
        {
            int SRID { get; }
            DoubleBox Box { get; }
            Bitmap GetImage(DoubleBox box, int width, int height);
        }
        #endregion


    }
}
