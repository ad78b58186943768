/*
 * Turns a Visualization's visible vector and raster layers into read tasks and draws their results
 * through an ILayerPainter. The tasks are queued on two ProducerConsumerPattern queues, one per
 * layer kind. Read, ReadVector and ReadRaster first ask the queues to cancel tasks for the same
 * Visualization. They then filter layers by the visible area, obtain a drawing ID from the painter
 * and queue tasks that carry that ID. VectorTask reads synchronously inside Execute and draws
 * once; RasterTask starts an asynchronous read and draws from the reader's events. Each task opens
 * a notification that it disposes when the read ends or is cancelled.
 */
using System;
using System.Linq;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.DinaMap.Patterns;

namespace ZenlaVo.Common.DinaMap.LayerReaders
{
    public class LayerReaderManager : ILayerReaderManager
    {
        /// <summary>
        /// State shared by both task kinds: the inputs set by the manager's object initializers and
        /// the notification region open during a read. Most getters are protected so only tasks
        /// read them. Visualization's getter is public because the manager's cancel predicates
        /// compare it.
        /// </summary>
        private class TaskBase
        {
            protected static String MSG_ReadingVectorLayers = "Leyendo capas vectoriales de";
            protected static String MSG_ReadingRasterLayers = "Leyendo capas raster de";
            protected NotificationRegion notif;

            /// <summary>
            /// Runs once before TaskBase is first used and after the MSG_ field initializers, so
            /// Execute concatenates whatever values the fields hold after TranslateMessages.
            /// </summary>
            static TaskBase()
            {
                Helpers.TranslateMessages<TaskBase>();
            }
            public INotification Notification { protected get; set; }
            public Visualization Visualization { get; set; }
            public ILayerPainter Painter { protected get; set; }
            /// <summary>
            /// The drawing this task belongs to; it is passed back unchanged in every Draw call so
            /// the painter can match results to the drawing that requested them.
            /// </summary>
            public int DrawingID { protected get; set; }

            /// <summary>
            /// Nulls the field after disposing, so a second call, as when Cancel follows Execute's
            /// finally or RasterDataFinalized, does nothing.
            /// </summary>
            protected void DisposeNotif()
            {
                if (notif != null)
                {
                    notif.Dispose();
                    notif = null;
                }
            }
        }

        private class VectorTask : TaskBase, IProducerConsumerTask
        {
            private VectorReader reader;

            public VisualVectorLayer[] Layers { private get; set; }

            /// <summary>
            /// Reads all layers in one blocking ReadSync call. The reader is stored in a field so
            /// Cancel can flag it. The Cancelled check after the read keeps a cancelled read from
            /// being drawn, and the finally closes the notification even if reading or drawing
            /// throws.
            /// </summary>
            public void Execute()
            {
                notif = this.Notification.Begin(MSG_ReadingVectorLayers + " " + this.Visualization.Name);
                try
                {
                    reader = new VectorReader(this.Visualization.Trf);
                    VisualVectorLayerGeometries[] geometries = reader.ReadSync(this.Layers);
                    if (!reader.Cancelled)
                    {
                        Painter.DrawVectorData(this.DrawingID, geometries);
                    }
                }
                finally
                {
                    DisposeNotif();
                }
            }

            /// <summary>
            /// Can run before Execute has created the reader; then only DisposeNotif runs, and it
            /// does nothing while notif is null.
            /// </summary>
            public void Cancel()
            {
                DisposeNotif();
                if (reader != null)
                {
                    reader.Cancelled = true;
                }
            }
        }

        private class RasterTask : TaskBase, IProducerConsumerTask
        {
            private RasterReader reader;

            public VisualRasterLayer[] Layers { private get; set; }

            /// <summary>
            /// Returns once ReadAsync is called, leaving the notification open until
            /// RasterDataFinalized or Cancel disposes it. Both handlers are attached before the
            /// read starts, so events raised from its start reach them.
            /// </summary>
            public void Execute()
            {
                this.notif = this.Notification.Begin(MSG_ReadingRasterLayers + " " + this.Visualization.Name);
                this.reader = new RasterReader(this.Visualization.Trf);
                this.reader.RasterDataReady += new Action<RasterData[]>(RasterDataReady);
                this.reader.RasterDataFinalized += new Action(RasterDataFinalized);
                this.reader.ReadAsync(this.Layers);
            }

            /// <summary>
            /// Detaches both handlers before setting Cancelled so no further data reaches the
            /// painter. Removing a newly built delegate works because delegates for the same method
            /// and target compare equal.
            /// </summary>
            public void Cancel()
            {
                DisposeNotif();
                if (this.reader != null)
                {
                    this.reader.RasterDataReady -= new Action<RasterData[]>(RasterDataReady);
                    this.reader.RasterDataFinalized -= new Action(RasterDataFinalized);
                    this.reader.Cancelled = true;
                }
            }

            /// <summary>
            /// End of the read: detaches both handlers and closes the notification.
            /// </summary>
            private void RasterDataFinalized()
            {
                this.reader.RasterDataFinalized -= new Action(RasterDataFinalized);
                this.reader.RasterDataReady -= new Action<RasterData[]>(RasterDataReady);
                this.DisposeNotif();
            }

            /// <summary>
            /// Skips drawing once Cancelled is set. Painter exceptions are logged and not rethrown
            /// into the reader's event call.
            /// </summary>
            private void RasterDataReady(RasterData[] rasterData)
            {
                try
                {
                    if (!reader.Cancelled)
                    {
                        this.Painter.DrawRasterData(this.DrawingID, rasterData);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Shared by every task to open its progress notification.
        /// </summary>
        private readonly INotification notification;
        /// <summary>
        /// Vector and raster tasks have separate queues, so ReadVector can cancel vector tasks
        /// while raster tasks of the same Visualization keep running.
        /// </summary>
        private readonly ProducerConsumerPattern<VectorTask> vectorConsumer;
        private readonly ProducerConsumerPattern<RasterTask> rasterConsumer;

        public LayerReaderManager(INotification notification)
        {
            this.notification = notification;
            this.vectorConsumer = new ProducerConsumerPattern<VectorTask>();
            this.rasterConsumer = new ProducerConsumerPattern<RasterTask>();
        }

        /// <summary>
        /// Full redraw. With no VectorBox nothing is queued and the painter is not touched; if no
        /// layer is visible, painter.Clear is the only call. Otherwise StartDrawing gets only the
        /// raster layers that pass the box filter and returns one ID shared by both tasks. For
        /// example, 2 vector layers and 0 raster layers queue just a VectorTask under that ID.
        /// </summary>
        public void Read(Visualization visualization, ILayerPainter painter)
        {
            this.Cancel(visualization);
            if (visualization.Trf.VectorBox == null)
            {
                return;
            }
            var drawingArea = visualization.Trf.AreaVisible;
            VisualVectorLayer[] vectorLayers = visualization.VectorLayers.GetVisibleVisualVectorLayers(drawingArea);
            VisualRasterLayer[] rasterLayers = visualization.RasterLayers.GetVisibleVisualRasterLayers(drawingArea);
            rasterLayers = ExcludeOutOfBoxRasterLayers(visualization, rasterLayers);
            if (vectorLayers.Length == 0 && rasterLayers.Length == 0)
            {
                painter.Clear();
                return;
            }
            int currentID = painter.StartDrawing(rasterLayers);
            if (vectorLayers.Length != 0)
                this.AddVectorTask(visualization, painter, currentID, vectorLayers);
            if (rasterLayers.Length != 0)
                this.AddRasterTask(visualization, painter, currentID, rasterLayers);
        }

        /// <summary>
        /// Vector-only refresh: cancels only this Visualization's vector tasks and draws into the
        /// painter's current drawing instead of starting a new one. With no visible vector layer,
        /// DrawVectorData gets null at once, and any painter failure is logged rather than thrown.
        /// </summary>
        public void ReadVector(Visualization visualization, ILayerPainter painter)
        {
            this.vectorConsumer.CancelTask(task => task.Visualization == visualization);
            if (visualization.Trf.VectorBox == null)
            {
                return;
            }
            var drawingArea = visualization.Trf.AreaVisible;
            VisualVectorLayer[] layers = visualization.VectorLayers.GetVisibleVisualVectorLayers(drawingArea);
            int currentID = painter.CurrentDrawingID;
            if (layers.Length == 0)
            {
                try
                {
                    painter.DrawVectorData(currentID, null);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.LogException(ex);
                }
            }
            else
            {
                this.AddVectorTask(visualization, painter, currentID, layers);
            }
        }

        /// <summary>
        /// Cancels both vector and raster tasks of the Visualization. It then calls ContinueDrawing
        /// even when the filtered list is empty; in that case DrawRasterData gets null with the
        /// returned ID, otherwise a RasterTask is queued under it.
        /// </summary>
        public void ReadRaster(Visualization visualization, ILayerPainter painter)
        {
            this.Cancel(visualization);
            if (visualization.Trf.VectorBox == null)
            {
                return;
            }
            var drawingArea = visualization.Trf.AreaVisible;
            VisualRasterLayer[] layers = visualization.RasterLayers.GetVisibleVisualRasterLayers(drawingArea);
            layers = ExcludeOutOfBoxRasterLayers(visualization, layers);
            int currentID = painter.ContinueDrawing(layers);
            if (layers.Length == 0)
            {
                try
                {
                    painter.DrawRasterData(currentID, null);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.LogException(ex);
                }
            }
            else
            {
                this.AddRasterTask(visualization, painter, currentID, layers);
            }
        }

        public void Cancel(Visualization visualization)
        {
            this.vectorConsumer.CancelTask(task => task.Visualization == visualization);
            this.rasterConsumer.CancelTask(task => task.Visualization == visualization);
        }

        /// <summary>
        /// Keeps a raster layer when its extension in the document's SRID is null or overlaps the
        /// VectorBox, preserving order. For example, layers A (overlapping), B (no extension) and C
        /// (disjoint) yield A and B. An empty array is returned as the same instance.
        /// </summary>
        private static VisualRasterLayer[] ExcludeOutOfBoxRasterLayers(Visualization visualization, VisualRasterLayer[] rasterLayers)
        {
            if (rasterLayers.Any())
            {
                rasterLayers = rasterLayers.Select(rlayer => new { rlayer, ext = rlayer.Layer.GetExtension(visualization.Document.SRID) })
                                           .Where(t => t.ext == null || t.ext.Overlaps(visualization.Trf.VectorBox))
                                           .Select(t => t.rlayer)
                                           .ToArray();
            }
            return rasterLayers;
        }

        /// <summary>
        /// Builds a task carrying the shared notification, the caller's inputs and the drawing ID,
        /// and hands it to the vector queue; AddRasterTask does the same for raster layers.
        /// </summary>
        private void AddVectorTask(Visualization visualization, ILayerPainter painter, int drawingID, VisualVectorLayer[] vectorLayers)
        {
            VectorTask task = new VectorTask { Notification = this.notification, Visualization = visualization, Painter = painter, DrawingID = drawingID, Layers = vectorLayers };
            this.vectorConsumer.AddTask(task);
        }

        private void AddRasterTask(Visualization visualization, ILayerPainter painter, int drawingID, VisualRasterLayer[] rasterLayers)
        {
            RasterTask task = new RasterTask()
            {
                Notification = this.notification,
                Visualization = visualization,
                Painter = painter,
                DrawingID = drawingID,
                Layers = rasterLayers
            };
            this.rasterConsumer.AddTask(task);
        }
    }
}
