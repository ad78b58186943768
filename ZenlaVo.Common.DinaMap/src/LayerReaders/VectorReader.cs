/*
 * Loads the vector geometries inside the current view's box and SRID for a set of layers. The
 * layers are grouped by provider ID, and one worker thread per provider reads that provider's
 * layers one after another. Results are written into VisualVectorLayerGeometries holders kept in
 * listVectorData in input order, so the output order does not depend on which thread finishes
 * first. Read blocks on waitHandle until each worker has decremented pendingThreads to zero, or
 * until Cancelled is set. ReadSync returns the holders directly, while ReadAsync does the same
 * work on a background thread and reports through VectorDataReady.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.LayerReaders
{
    public class VectorReader
    {
        public IViewerTransformation Trf { get; private set; }
        /// <summary>
        /// One holder per input layer, in input order; this is what both ReadSync and
        /// VectorDataReady hand back.
        /// </summary>
        private List<VisualVectorLayerGeometries> listVectorData;
        /// <summary>
        /// The same holders as listVectorData, keyed by provider ID; each list is read by a single
        /// thread.
        /// </summary>
        private Dictionary<int, List<VisualVectorLayerGeometries>> layerGroups;
        private bool cancelled = false;
        /// <summary>
        /// Number of provider groups still being read in the current Read.
        /// </summary>
        private long pendingThreads;
        private ManualResetEvent waitHandle;

        public event Action<VisualVectorLayerGeometries[]> VectorDataReady = (VisualVectorLayerGeometries[] b) => { };
        public bool Cancelled
        {
            get
            {
                lock (lockerCancelled)
                {
                    return cancelled;
                }
            }
            set
            {
                lock (lockerCancelled)
                {
                    cancelled = value;
                    // Releases the thread blocked in Read without waiting for the workers to
                    // finish.
                    if (cancelled && waitHandle != null)
                        waitHandle.Set();
                }
            }
        }
        private readonly object lockerCancelled = new object();

        public VectorReader(IViewerTransformation trf)
        {
            Trf = trf;
        }

        public VisualVectorLayerGeometries[] ReadSync(VisualVectorLayer[] layers)
        {
            // Must run first, because it rebuilds both collections that Read and the return value
            // depend on.
            GroupLayersInProviders(layers);
            if (layerGroups.Count > 0)
                Read();

            // After cancellation, holders whose layer was not reached are returned as they were
            // constructed.
            return listVectorData.ToArray();
        }

        public void ReadAsync(VisualVectorLayer[] layers)
        {
            GroupLayersInProviders(layers);
            // With no layers, the event fires at once on the caller's thread with an empty array.
            if (layerGroups.Count > 0)
            {
                Helpers.BeginThread(DoWork);
            }
            else FireVectorDataReady();
        }

        private void DoWork()
        {
            try
            {
                Read();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }
            finally
            {
                // An exception in Read still reports whichever holders were filled, unless the
                // reader was cancelled.
                if (!Cancelled)
                    FireVectorDataReady();
            }
        }
        private void Read()
        {
            // One unit per provider group; for example, three layers on two providers give 2.
            pendingThreads = layerGroups.Count;
            waitHandle = new ManualResetEvent(false);
            foreach (List<VisualVectorLayerGeometries> list in layerGroups.Values)
            {
                Helpers.BeginThread<List<VisualVectorLayerGeometries>>(ProviderReader, list);
            }
            waitHandle.WaitOne();
        }

        private void ProviderReader(List<VisualVectorLayerGeometries> list)
        {
            try
            {
                foreach (VisualVectorLayerGeometries d in list)
                {
                    d.Geometries = d.VisualLayer.Layer.GetGeometriesContainedInBox(Trf.VectorBox, Trf.SRID);
                    // Cancellation is checked after each layer, so the provider call in progress
                    // always completes.
                    if (Cancelled) break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }
            finally
            {
                // Decrementing in finally keeps the count right even when a layer throws; the rest
                // of that group is then skipped.
                if (Interlocked.Decrement(ref pendingThreads) == 0)
                    waitHandle.Set();
            }
        }

        private void ReadNoCache()
        {
            pendingThreads = layerGroups.Count;
            waitHandle = new ManualResetEvent(false);
            foreach (List<VisualVectorLayerGeometries> list in layerGroups.Values)
            {
                Helpers.BeginThread<List<VisualVectorLayerGeometries>>(ProviderReaderNoCache, list);
            }
            waitHandle.WaitOne();
        }

        private void ProviderReaderNoCache(List<VisualVectorLayerGeometries> list)
        {
            try
            {
                foreach (VisualVectorLayerGeometries d in list)
                {
                    VectorLayer layer = d.VisualLayer.Layer;
                    var provider = layer.Provider;
                    // UseFastTrf chooses GetGeometries over GetTransformedGeometries; both receive
                    // the same layer name, SRID, box and date.
                    var geoList = layer.Document.UseFastTrf
                                       ? provider.GetGeometries(layer.LayerName, Trf.SRID, Trf.VectorBox, layer.Date)
                                       : provider.GetTransformedGeometries(layer.LayerName, Trf.SRID, Trf.VectorBox,
                                                                           layer.Date);


                    d.Geometries = geoList;
                    if (Cancelled) break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }
            finally
            {
                if (Interlocked.Decrement(ref pendingThreads) == 0)
                    waitHandle.Set();
            }
        }

        private void FireVectorDataReady()
        {
            VectorDataReady(listVectorData.ToArray());
        }

        private void GroupLayersInProviders(IEnumerable<VisualVectorLayer> vlayers)
        {
            listVectorData = new List<VisualVectorLayerGeometries>();
            layerGroups = new Dictionary<int, List<VisualVectorLayerGeometries>>();

            foreach (VisualVectorLayer vlayer in vlayers)
            {
                var layerData = new VisualVectorLayerGeometries(vlayer);
                listVectorData.Add(layerData);
                var provider = vlayer.Layer.Provider;
                // Layers that share a provider ID go into one list, so one worker reads them in
                // sequence.
                if (!layerGroups.TryGetValue(provider.ID, out List<VisualVectorLayerGeometries> list))
                {
                    list = new List<VisualVectorLayerGeometries>();
                    layerGroups.Add(provider.ID, list);
                }
                list.Add(layerData);
            }
        }
    }
}
