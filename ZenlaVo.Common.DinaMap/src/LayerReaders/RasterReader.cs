/*
 * Fetches raster images for a set of layers using the current view's vector box, SRID and viewer
 * pixel size. ReadSync does this one layer at a time. Read starts one worker thread per tile when
 * the provider is tiled, or one per layer when it is not. Read counts these work units into
 * pendingThreads, starts the workers and blocks on waitHandle. Each worker raises RasterDataReady
 * and decrements the counter, and the last one to finish releases Read, which then raises
 * RasterDataFinalized. Setting Cancelled also releases the wait and suppresses further events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.LayerReaders
{
    public class RasterReader
    {
        /// <summary>
        /// Supplies the vector box, SRID and viewer width and height passed to every provider
        /// request.
        /// </summary>
        private readonly IViewerTransformation trf;
        private bool cancelled = false;
        /// <summary>
        /// Number of unfinished workers in the current Read; ReadLayer and ReadTile decrement it
        /// atomically.
        /// </summary>
        private long pendingThreads;
        /// <summary>
        /// Signalled by the last worker or by cancellation to wake the thread blocked in Read.
        /// </summary>
        private ManualResetEvent waitHandle;

        /// <summary>
        /// Both events start with an empty handler so they can be raised without a null check.
        /// </summary>
        public event Action RasterDataFinalized = () => { };
        public event Action<RasterData[]> RasterDataReady = (RasterData[] b) => { };
        public bool Cancelled
        {
            get { lock (lockerCancelled) { return cancelled; }
            }
            set {
                lock (lockerCancelled) { 
                    cancelled = value;
                    // Waking a waiting Read lets it finish at once instead of waiting for
                    // outstanding workers.
                    if (cancelled && waitHandle != null)
                        waitHandle.Set();
                }
            }
        }
        private readonly object lockerCancelled = new object();

        public RasterReader(IViewerTransformation trf)
        {
            this.trf = trf;
        }

        public RasterData[] ReadSync(VisualRasterLayer[] rlayers)
        {
            var ret = new List<RasterData>();
            foreach (var rlayer in rlayers)
            {
                // Cancellation is only checked between layers; a request already under way runs to
                // completion.
                if (Cancelled)
                    break;

                var data = rlayer.Layer.Provider.RequestImage(rlayer.Layer.LayerName, rlayer, trf.VectorBox, trf.SRID,
                            trf.ViewerBox.Width, trf.ViewerBox.Height);
                ret.AddRange(data);
            }

            return ret.ToArray();
        }

        public void ReadAsync(VisualRasterLayer[] rlayers)
        {
            // Read runs on another thread, so results reach the caller only through the events.
            Helpers.BeginThread<VisualRasterLayer[]>(Read, rlayers);
        }

        public void Read(VisualRasterLayer[] rlayers)
        {
            try
            {
                pendingThreads = 0;

                var dictTiles = new Dictionary<VisualRasterLayer, TileData[]>();
                foreach (var rlayer in rlayers)
                {
                    TileData[] tiles = null;
                    var provider = rlayer.Layer.Provider;
                    if (provider.Tiled)
                        tiles = provider.GetUrlTiles(rlayer.Layer.LayerName, trf.VectorBox, trf.SRID, trf.ViewerBox.Width, trf.ViewerBox.Height);

                    dictTiles.Add(rlayer, tiles);

                    // Each tile counts as one unit and a layer without tiles counts as one; for
                    // example, a tiled layer with 6 tiles plus an untiled layer gives 7.
                    pendingThreads += (tiles == null || tiles.Length == 0) ? 1 : tiles.Length;
                }

                // Created before any worker starts, because workers call Set on it when the count
                // reaches zero.
                waitHandle = new ManualResetEvent(false);
                // With no layers, returning here still runs the finally block, so
                // RasterDataFinalized is still raised.
                if (pendingThreads == 0)
                    return;

                foreach (var o in dictTiles)
                {
                    var rlayer = o.Key;
                    var tiles = o.Value;
                    if (tiles == null || tiles.Length == 0)
                    {
                        Helpers.BeginThread<VisualRasterLayer>(ReadLayer, rlayer);
                        continue;
                    }

                    foreach (var t in tiles)
                        Helpers.BeginThread(ReadTile, rlayer, t);
                }
                
                waitHandle.WaitOne();
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
            }
            finally
            {
                // Raised after success, an exception or the early return alike, but skipped when
                // cancelled.
                if (!Cancelled)
                    RasterDataFinalized();
            }
        }

        private void ReadLayer(VisualRasterLayer rlayer)
        {
            try
            {
                var rasterData = rlayer.Layer.Provider.RequestImage(rlayer.Layer.LayerName, rlayer, trf.VectorBox, trf.SRID,
                                       trf.ViewerBox.Width, trf.ViewerBox.Height);

                FireRasterDataReady(rasterData);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                // A failed layer still reports an empty array, so listeners get one callback for
                // every unit of work.
                FireRasterDataReady(new RasterData[0]);
            }
            finally
            {
                if (Interlocked.Decrement(ref pendingThreads) == 0)
                    waitHandle.Set();
            }
        }

        private void ReadTile(VisualRasterLayer vlayer, TileData tile)
        {
            try
            {
                var rasterData = vlayer.Layer.Provider.RequestTile(tile, vlayer);

                FireRasterDataReady(rasterData);
            }
            catch (Exception ex)
            {
                // Thread aborts are not logged, but they still produce an empty result and a
                // decrement.
                if (!(ex is System.Threading.ThreadAbortException))
                    ExceptionHandler.LogException(ex);

                FireRasterDataReady(new RasterData[0]);
            }
            finally
            {
                if (Interlocked.Decrement(ref pendingThreads) == 0)
                    waitHandle.Set();
            }
        }

        private void FireRasterDataReady(RasterData rasterData)
        {
            if (!Cancelled)
                RasterDataReady(rasterData == null ? null : new[] { rasterData });
        }
        private void FireRasterDataReady(RasterData[] rasterData)
        {
            if (!Cancelled)
                RasterDataReady(rasterData);
        }
    }
}
