/*
 * Renders map extents into bitmaps for export and computes the extents themselves.
 * SetVisualization first builds the shared print visualization. ReadVisualizationGeometries then
 * sets its transformation for a box and caches the vector geometries read for it. The GetImage
 * overloads reset the transformation to the requested area and paint into a new Bitmap in this
 * order: raster layers, vector layers from the cache, highlight items, then external geometries.
 * Optional clip polygons restrict the raster and vector passes. GetOverlay, CalculateArea and
 * CalculateAreaWithScale build their own transformations to split a view into tiles or to fit an
 * area to a viewport and scale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.LayerReaders;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.Printing;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using VisualRasterLayer = ZenlaVo.Common.DinaMap.DocumentModel.VisualRasterLayer;
using VisualVectorLayer = ZenlaVo.Common.DinaMap.DocumentModel.VisualVectorLayer;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Printing
{
    public partial class MapPainter : IMapPainter
    {
        /// <summary>
        /// This text is drawn centred in a raster result's rectangle when that result carries no
        /// image bytes.
        /// </summary>
        static string MSG_ErrorReadingImage = "Error leyendo imagen";

        static MapPainter()
        {
            Helpers.TranslateMessages<MapPainter>();
        }

        public MapPainter(IFramework framework)
        {
            _commandManager = framework.CommandManager;
            _dataSourceManager = framework.DataSourceManager;
            _preferencesManager = framework.PreferencesManager;
            _geoTrfFactory = framework.GeoTrfFactory;
            _library = framework.GeometryLibrary;
            _xmlSerializationFactory = framework.XmlSerializationFactory;
            _resolver = framework.Resolver;
            // Without a command manager, the document is obtained from the dependency resolver
            // instead.
            _document = _commandManager != null ? _commandManager.Document : _resolver.Resolve<Document>();
            // Both clip polygons start unset, which means no clipping until a caller assigns them.
            ClipRasterLayers = null;
            ClipVectorLayers = null;
        }

        /// <summary>
        /// These are drawn on top of everything else, unclipped. Each collection is matched to a
        /// visual vector layer by layer name, and shapes in another SRID have ChangeSRID called on
        /// them directly before drawing.
        /// </summary>
        public IList<GeometryCollection> ExternalGeometries { get; set; }

        readonly ICommandManager _commandManager;
        readonly IDataSourceManager _dataSourceManager;
        readonly IPreferencesManager _preferencesManager;
        readonly IGeoTrfFactory _geoTrfFactory;
        readonly IGeometryLibrary _library;
        readonly IXmlSerializationFactory _xmlSerializationFactory;
        readonly IDependencyResolver _resolver;
        readonly Document _document;

        /// <summary>
        /// ChangeSRID is called on this polygon itself on every vector render, with a projector
        /// from its current SRID to the view's SRID.
        /// </summary>
        public DoubleMultiPolygon ClipVectorLayers { get; set; }
        /// <summary>
        /// Like the vector clip, ChangeSRID is called on this polygon itself on every raster
        /// render.
        /// </summary>
        public DoubleMultiPolygon ClipRasterLayers { get; set; }
        public BoxEntity VectorLayers { get; set; }

        /// <summary>
        /// Obtiene las capas vectoriales visibles que van a ser exportadas.
        /// </summary>
        public VisualVectorLayer[] GetVectorLayers() { return _visualization.VectorLayers.GetVisibleVisualVectorLayers(_visualization.Trf.AreaVisible); }
        /// <summary>
        /// Obtiene las capas raster visibles que van a ser exportadas.
        /// </summary>
        public VisualRasterLayer[] GetRasterLayers() { return _visualization.RasterLayers.GetVisibleVisualRasterLayers(_visualization.Trf.AreaVisible); }

        /// <summary>
        /// This stays null until SetVisualization is called. Every GetImage and
        /// ReadVisualizationGeometries call replaces its Trf, which GetVectorLayers and
        /// GetRasterLayers then read.
        /// </summary>
        Visualization _visualization;
        /// <summary>
        /// This holds the result of the last ReadVisualizationGeometries call and is null before
        /// it. While null, GetGeometries returns null and the vector passes draw nothing.
        /// </summary>
        VisualVectorLayerGeometries[] visualizationGeometries;
        /// <summary>
        /// Items stay here and are drawn in every full image until ClearHighlightItems is called.
        /// </summary>
        readonly List<HighlightItem> _highlightItems = new List<HighlightItem>();

        public void ClearHighlightItems()
        {
            _highlightItems.Clear();
        }
        public void AddHighlightItems(VectorLayer layer, IEnumerable<IGeometryEntity> entities, DrawingToolPreferences preferences)
        {
            // The entities are enumerated once into a new list, so a lazy sequence is materialised
            // at call time.
            HighlightItem item = new HighlightItem()
            {
                Layer = layer,
                Preferences = preferences,
                Entities = new List<IGeometryEntity>(entities)
            };
            _highlightItems.Add(item);
        }
        /// <summary>
        /// Pairs a layer and its entities with the drawing preferences, which are turned into layer
        /// settings only when drawing.
        /// </summary>
        class HighlightItem
        {
            public VectorLayer Layer { get; set; }
            public List<IGeometryEntity> Entities { get; set; }
            public DrawingToolPreferences Preferences { get; set; }
        }

        /// <summary>
        /// Obtiene la imagen de las capas raster en el area especificada.
        /// </summary>
        public object GetImage(int width, int height, BoxEntity area, VisualRasterLayer layer)
        {
            // The pixel box always starts at the origin, so the bitmap maps one to one onto the
            // viewer box.
            IntBox rasterBox = new IntBox(0, 0, width, height);
            if (_visualization == null)
            {
                return null;
            }
            // A new transformation replaces the visualization's current one, so later layer
            // queries see this area. SRID is assigned before VectorBox.
            _visualization.Trf = new Common.DinaMap.ViewOperations.ViewerTransformation(_visualization, rasterBox);
            if (_visualization.Trf.SRID != area.SRID)
                _visualization.Trf.SRID = area.SRID;
            _visualization.Trf.VectorBox = area;
            // The caller receives the new Bitmap, typed as object, and is responsible for it.
            return GetRasterImage(width, height, _visualization, layer);
        }

        /// <summary>
        /// Obtiene la imagen de las capas vectoriales en el area especificada.
        /// </summary>
        public List<IGeometryEntity> GetGeometries(int width, int height, BoxEntity area, VisualVectorLayer layer)
        {
            // The geometries come from the cache filled by ReadVisualizationGeometries and are not
            // re-read for the given area. Entries whose visual layer equals the argument are
            // concatenated; if none match, the list is empty.
            if (visualizationGeometries == null) return null;

            var l = visualizationGeometries.Where(p => p.VisualLayer.Equals(layer));
            List<IGeometryEntity> geometries = new List<IGeometryEntity>();
            foreach (VisualVectorLayerGeometries visualVectorLayerGeometries in l)
            {
                geometries.AddRange(visualVectorLayerGeometries.Geometries);
            }

            return geometries;
        }

        /// <summary>
        /// Obtiene una imagen con todas las capas en el area especificada.
        /// </summary>
        public object GetImage(int width, int height, BoxEntity area)
        {
            // The setup matches the raster overload, but the result composites every layer kind.
            IntBox rasterBox = new IntBox(0, 0, width, height);
            if (_visualization == null)
            {
                return null;
            }
            _visualization.Trf = new Common.DinaMap.ViewOperations.ViewerTransformation(_visualization, rasterBox);
            if (_visualization.Trf.SRID != area.SRID)
                _visualization.Trf.SRID = area.SRID;
            _visualization.Trf.VectorBox = area;

            return GetImage(width, height, _visualization);
        }

        /// <summary>
        /// Prepara un nuevo Visualization para exportar el mapa.
        /// </summary>
        public void SetVisualization(object visualizationSettings)
        {
            // Each call discards the previous visualization and starts a fresh one.
            _visualization = new Visualization(_document, _geoTrfFactory, _xmlSerializationFactory, _resolver);
            // Null is treated as an empty name, which falls into the string branch below and
            // copies the selected visualization's settings.
            if (visualizationSettings == null)
                visualizationSettings = "";
            if (visualizationSettings is VisualizationSettings)
            {
                _visualization.LoadSettings((VisualizationSettings) visualizationSettings, false);
            }
            else if (visualizationSettings is string)
            {
                string fileName = (string) visualizationSettings;
                // A missing or nonexistent file path also falls back to the selected
                // visualization's settings. An object that is neither settings nor a string leaves
                // the new visualization as constructed.
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    _visualization.Load(fileName);
                }
                else
                {
                    _visualization.LoadSettings(_document.SelectedVisualization.GetSettings(), false);
                }
            }
            // The name and group are assigned after loading, so they override whatever the loaded
            // settings contained.
            _visualization.Name = "Print";
            _visualization.GroupName = "@@0123_Print";
            VectorLayer guideVectorLayer = _document.GuideLayer;
            if (guideVectorLayer != null)
            {
                VisualVectorLayer visualVectorLayer = new VisualVectorLayer(_visualization, guideVectorLayer);
                // The document's guide layer, when present, goes to the front of the vector layer
                // list.
                _visualization.VectorLayers.Insert(0, visualVectorLayer);
                _visualization.UpdateGuideLayerSettings();
            }

        }

        /// <summary>
        /// Lee las geometrias para calcular el visualization con el area y el tamaño de visualizacion dados.
        /// </summary>
        public void ReadVisualizationGeometries(BoxEntity box, IntBox viewBox)
        {
            if (_visualization == null)
            {
                return;
            }

            // The transformation must be set here because the visible-layer query and the reader
            // both use it.
            _visualization.Trf = new Common.DinaMap.ViewOperations.ViewerTransformation(_visualization, viewBox);
            if (_visualization.Trf.SRID != box.SRID)
                _visualization.Trf.SRID = box.SRID;
            _visualization.Trf.VectorBox = box;

            VectorReader reader = new VectorReader(_visualization.Trf);
            VisualVectorLayer[] vectorLayers = _visualization.VectorLayers.GetVisibleVisualVectorLayers(_visualization.Trf.AreaVisible);
            // The read is synchronous. The result is cached, and vector drawing later uses it with
            // whatever transformation is current at that moment.
            visualizationGeometries = reader.ReadSync(vectorLayers);
        }

        /// <summary>
        /// Paints only the given raster layer, clipped by ClipRasterLayers when set.
        /// </summary>
        Image GetRasterImage(int width, int height, Visualization vis, VisualRasterLayer layer)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                if(ClipRasterLayers != null)
                {
                    var trf = _geoTrfFactory.CreateProjector(ClipRasterLayers.SRID, vis.Trf.SRID, Mallas.MGN);
                    ClipRasterLayers.ChangeSRID(trf);
                    var regionPath = GetGraphicsPath(ClipRasterLayers, vis.Trf);
                    gr.Clip = new Region(regionPath);
                }
                DrawRasterLayers(gr, width, height, vis, layer);
                // The clip is reset after drawing, so nothing else on this Graphics stays
                // restricted.
                gr.ResetClip();
            }
            return bmp;
        }

        /// <summary>
        /// Vector layers are clipped by ClipVectorLayers, while highlights and external geometries
        /// are drawn after ResetClip and so are never clipped.
        /// </summary>
        Image GetVectorImage(int width, int height, Visualization vis, VisualVectorLayer layer)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                gr.Clear(Color.Transparent);

                if (ClipVectorLayers != null)
                {
                    var trf = _geoTrfFactory.CreateProjector(ClipVectorLayers.SRID, vis.Trf.SRID, Mallas.MGN);
                    ClipVectorLayers.ChangeSRID(trf);
                    var regionPath = GetGraphicsPath(ClipVectorLayers, vis.Trf);
                    gr.Clip = new Region(regionPath);
                }
                DrawVectorLayers(gr, vis, layer);
                gr.ResetClip();
                DrawHighlightItems(gr, vis);
                DrawExternalGeometries(gr, vis);
            }
            return bmp;
        }

        /// <summary>
        /// Raster layers are painted first so vectors lie on top. Each pass gets its own clip
        /// region, which is reset before the next pass.
        /// </summary>
        Image GetImage(int width, int height, Visualization vis)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics gr = Graphics.FromImage(bmp))
            {
                if (ClipRasterLayers != null)
                {
                    var trf = _geoTrfFactory.CreateProjector(ClipRasterLayers.SRID, vis.Trf.SRID, Mallas.MGN);
                    ClipRasterLayers.ChangeSRID(trf);
                    var regionPath = GetGraphicsPath(ClipRasterLayers, vis.Trf);
                    gr.Clip = new Region(regionPath);
                }
                // The raster pass reads the visible raster layers for the current transformation.
                DrawRasterLayers(gr, width, height, vis);
                gr.ResetClip();

                if(ClipVectorLayers != null)
                {
                    var trf = _geoTrfFactory.CreateProjector(ClipVectorLayers.SRID, vis.Trf.SRID, Mallas.MGN);
                    ClipVectorLayers.ChangeSRID(trf);
                    var regionPath = GetGraphicsPath(ClipVectorLayers, vis.Trf);
                    gr.Clip = new Region(regionPath);
                }
                DrawVectorLayers(gr, vis);
                gr.ResetClip();
                // Highlights and external geometries are drawn last, over the vectors and outside
                // any clip.
                DrawHighlightItems(gr, vis);
                DrawExternalGeometries(gr, vis);
            }
            return bmp;
        }

        /// <summary>
        /// Each ring of each polygon becomes a closed figure of pixel-space segments. With the
        /// path's default alternate fill mode, a ring inside another ring is excluded from the
        /// region, so an outer ring plus an inner ring clips to the band between them.
        /// </summary>
        GraphicsPath GetGraphicsPath(DoubleMultiPolygon multiPolygon, IViewerTransformation trf)
        {
            GraphicsPath path = new GraphicsPath();
            List<List<IntPoint>> holes = new List<List<IntPoint>>(); // NOTE: assume all polys are holes

            foreach (DoublePolygon poly in multiPolygon)
            {
                //Dibujar cada poligono
                foreach (DoubleLine line in poly)
                {
                    List<IntPoint> holeCoords = null;
                    if(holes != null)
                    {
                        holeCoords = new List<IntPoint>();
                        holes.Add(holeCoords);
                    }

                    IntPoint ptAnt = null;
                    // Points are converted from the polygon's SRID to viewer pixels one by one.
                    for (int i = 0; i < line.Count; i++)
                    {
                        DoublePoint pt = line[i];
                        IntPoint ipRet = trf.VectorToViewer(pt, multiPolygon.SRID);

                        if (holeCoords != null && i != line.Count-1) // NOTE: last point is same as first point, so skip it
                        {
                            holeCoords.Add(ipRet);
                        }

                        // The first point only seeds ptAnt, so a ring of n points adds n - 1
                        // segments.
                        if (ptAnt != null)
                        {
                            path.AddLine(ptAnt.X, ptAnt.Y, ipRet.X, ipRet.Y);
                        }
                        ptAnt = ipRet;
                    }
                    // Closing the figure joins the last point back to the first and keeps rings
                    // from connecting to each other.
                    path.CloseFigure();
                }
            }

            return path;
        }

        void DrawRasterLayers(Graphics gr, int width, int height, Visualization vis)
        {
            // The read is synchronous, over the raster layers visible in the current
            // transformation's area.
            RasterReader reader = new RasterReader(vis.Trf);
            VisualRasterLayer[] rasterLayers = vis.RasterLayers.GetVisibleVisualRasterLayers(vis.Trf.AreaVisible);
            RasterData[] result = reader.ReadSync(rasterLayers);
            foreach (RasterData t in result)
            {
                Rectangle rect;
                // A result without an image box fills the whole bitmap. Otherwise its box is
                // projected to pixels and enlarged by one pixel in width and height.
                if (t.ImageBox == null)
                {
                    rect = new Rectangle(0, 0, width, height);
                }
                else
                {
                    IntBox r = vis.Trf.VectorToViewer(t.ImageBox);
                    rect = new Rectangle(r.XMin, r.YMin, r.Width + 1, r.Height + 1);
                }
                Byte[] buf = (byte[]) t.ImageData;
                // Missing or empty image data is reported by drawing the message in the rectangle
                // instead of failing.
                if (buf == null || buf.Length == 0)
                {
                    StringFormat format = new StringFormat
                    {
                        LineAlignment = StringAlignment.Center,
                        Alignment = StringAlignment.Center
                    };
                    gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    gr.DrawString(MSG_ErrorReadingImage, new Font("Verdana", 12f), Brushes.Black, rect, format);
                }
                else
                {
                    using (var msImg = new MemoryStream(buf))
                    using (Bitmap image = new Bitmap(msImg))
                    {
                        // The image is drawn only when both bitmap dimensions exceed one pixel.
                        if (width > 1 && height > 1)
                        {
                            ImageAttributes ia = null;
                            // Each result carries its visual layer in UserData, and that layer
                            // supplies the opacity.
                            VisualRasterLayerSettings visRasterSettings = ((VisualRasterLayer) t.UserData).Settings;
                            if (visRasterSettings.Opacity < 100)
                            {
                                // Opacity 70 gives tpc 30, which ImgTransparency turns into an
                                // alpha factor of 0.7. Opacity 100 or more draws without
                                // attributes.
                                int tpc = 100 - visRasterSettings.Opacity;
                                ia = ImgTransparency(tpc);
                            }
                            if (t.ImageBox == null)
                            {
                                // Without transparency, a result with no image box is drawn at the
                                // top-left corner rather than fitted into rect.
                                if (ia == null)
                                    gr.DrawImage(image, 0, 0);
                                else
                                {
                                    // With transparency the whole tile image, at its own size,
                                    // is scaled into rect, with or without an image box.
                                    gr.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, ia);
                                }
                            }
                            else
                            {
                                // With an image box, the image is stretched into the projected
                                // rectangle.
                                if (ia == null)
                                    gr.DrawImage(image, rect);
                                else
                                {
                                    gr.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, ia);
                                }
                            }
                        }
                    }
                }
            }
            // Flush pushes the queued GDI+ drawing operations to the bitmap.
            gr.Flush(FlushIntention.Flush);
        }

        void DrawRasterLayers(Graphics gr, int width, int height, Visualization vis, VisualRasterLayer VisualRasterLayer)
        {
            RasterReader reader = new RasterReader(vis.Trf);
            // The given layer is read on its own without the visibility filter; the drawing below
            // repeats the all-layers overload.
            VisualRasterLayer[] rasterLayers = new VisualRasterLayer[1];
            rasterLayers[0] = VisualRasterLayer;
            RasterData[] result = reader.ReadSync(rasterLayers);
            foreach (RasterData t in result)
            {
                Rectangle rect;
                if (t.ImageBox == null)
                {
                    rect = new Rectangle(0, 0, width, height);
                }
                else
                {
                    IntBox r = vis.Trf.VectorToViewer(t.ImageBox);
                    rect = new Rectangle(r.XMin, r.YMin, r.Width + 1, r.Height + 1);
                }
                Byte[] buf = (byte[])t.ImageData;
                if (buf == null || buf.Length == 0)
                {
                    StringFormat format = new StringFormat
                    {
                        LineAlignment = StringAlignment.Center,
                        Alignment = StringAlignment.Center
                    };
                    gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    gr.DrawString(MSG_ErrorReadingImage, new Font("Verdana", 12f), Brushes.Black, rect, format);
                }
                else
                {
                    using (var msImg = new MemoryStream(buf))
                    using (Bitmap image = new Bitmap(msImg))
                    {
                        if (width > 1 && height > 1)
                        {
                            ImageAttributes ia = null;
                            VisualRasterLayerSettings visRasterSettings = ((VisualRasterLayer)t.UserData).Settings;
                            if (visRasterSettings.Opacity < 100)
                            {
                                int tpc = 100 - visRasterSettings.Opacity;
                                ia = ImgTransparency(tpc);
                            }
                            if (t.ImageBox == null)
                            {
                                if (ia == null)
                                    gr.DrawImage(image, 0, 0);
                                else
                                {
                                    gr.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, ia);
                                }
                            }
                            else
                            {
                                if (ia == null)
                                    gr.DrawImage(image, rect);
                                else
                                {
                                    gr.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, ia);
                                }
                            }
                        }
                    }
                }
            }
            gr.Flush(FlushIntention.Flush);
        }

        static ImageAttributes ImgTransparency(int tpc)
        {
            // The alpha multiplier is 1 - tpc/100: tpc 30 gives 0.7, and tpc 100 gives 0, which is
            // fully transparent.
            Double val = 1f - tpc / 100f;
            float[][] matrixItems = new float[][]
            {
                new float[]{1, 0, 0, 0, 0}, 
                new float[]{0, 1, 0, 0, 0}, 
                new float[]{0, 0, 1, 0, 0},
                new float[]{0, 0, 0, (float)val, 0},
                new float[]{0, 0, 0, 0, 1}
            };
            ColorMatrix colorMatrix = new ColorMatrix(matrixItems);
            ImageAttributes imageAtt = new ImageAttributes();
            // The identity colour matrix with a scaled alpha row keeps RGB and scales only the
            // alpha channel, and it applies to bitmaps only.
            imageAtt.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            return imageAtt;
        }

        void DrawVectorLayers(Graphics gr, Visualization vis, VisualVectorLayer layer)
        {
            if (visualizationGeometries == null) return;

            GeometryDrawing drawing = new GeometryDrawing(gr, vis.Trf, _library, _dataSourceManager, _preferencesManager);
            // Only the cached entries whose visual layer equals the argument are drawn.
            var l = visualizationGeometries.Where(p => p.VisualLayer.Equals(layer));
            foreach (VisualVectorLayerGeometries visualVectorLayerGeometries in l)
            {
                drawing.DrawGeometries(visualVectorLayerGeometries.VisualLayer, visualVectorLayerGeometries.Geometries);
            }
            gr.Flush(FlushIntention.Flush);
        }

        void DrawVectorLayers(Graphics gr, Visualization vis)
        {
            if (visualizationGeometries == null) return;

            // All cached entries are drawn in the order the reader returned them.
            GeometryDrawing drawing = new GeometryDrawing(gr, vis.Trf, _library, _dataSourceManager, _preferencesManager);
            foreach (VisualVectorLayerGeometries visualVectorLayerGeometries in visualizationGeometries)
            {
                drawing.DrawGeometries(visualVectorLayerGeometries.VisualLayer, visualVectorLayerGeometries.Geometries);
            }
            gr.Flush(FlushIntention.Flush);
        }

        void DrawHighlightItems(Graphics gr, Visualization vis)
        {
            if (_highlightItems.Count > 0)
            {
                // The drawer is created only when there are items, so with no items nothing is
                // drawn or flushed.
                GeometryDrawing drawing = new GeometryDrawing(gr, vis.Trf, _library, _dataSourceManager, _preferencesManager);
                foreach (HighlightItem item in _highlightItems)
                {
                    // Settings are built from each item's preferences and disposed once its
                    // entities are drawn. The item's VectorLayer is passed directly rather than a
                    // visual layer.
                    using (VisualVectorLayerSettingsUI settings = new VisualVectorLayerSettingsUI(item.Preferences))
                    {
                        drawing.DrawGeometries(item.Layer, item.Entities, settings); 
                    }
                }
                gr.Flush(FlushIntention.Flush);
            }
        }

        void DrawExternalGeometries(Graphics gr, Visualization vis)
        {
            if (ExternalGeometries == null || ExternalGeometries.Count == 0) return;

            var drawing = new GeometryDrawing(gr, vis.Trf, _library, _dataSourceManager, _preferencesManager);
            foreach (var geometryCollection in ExternalGeometries)
            {
                // Null collections and collections without a layer are skipped.
                if (geometryCollection == null || geometryCollection.Layer == null)
                    continue;
                // The first visual vector layer whose layer name matches, ignoring case, is used.
                // If none matches, the collection is not drawn.
                var visualVectorLayer = vis.VectorLayers.Cast<VisualVectorLayer>().FirstOrDefault(vvl => vvl.Layer.LayerName.Equals(geometryCollection.Layer.LayerName, StringComparison.InvariantCultureIgnoreCase));
                if (visualVectorLayer != null)
                {
                    IGeoTrf trf = null;
                    // Only shapes that exist and differ from the view's SRID are reprojected.
                    foreach (var geometry in geometryCollection.Geometries.Where(geometry => geometry.Shape != null && geometry.Shape.SRID != vis.Trf.SRID))
                    {
                        // A projector is reused while consecutive shapes share a source SRID. For
                        // SRIDs A, A, B, two projectors are created.
                        if (trf == null || trf.FromSRID != geometry.Shape.SRID)
                            trf = _geoTrfFactory.CreateProjector(geometry.Shape.SRID, vis.Trf.SRID, Mallas.MGN);
                        geometry.Shape.ChangeSRID(trf);
                    }
                    // Every geometry in the collection is drawn, including those that needed no
                    // reprojection.
                    drawing.DrawGeometries(visualVectorLayer, geometryCollection.Geometries);
                }
            }

            gr.Flush(FlushIntention.Flush);
        }

        /// <summary>
        /// Obtiene las coordenadas de las retículas para las esquinas de los tiles de la imagen mostrada
        /// </summary>
        public IList<AreaViewPair> GetOverlay(BoxEntity area, IntBox view, int tileWidth, int tileHeight)
        {
            // The transformation uses a fresh visualization over the whole view, so _visualization
            // is untouched.
            IntBox b = view;
            // Create a visualization
            var visualization = new Visualization(_document, _geoTrfFactory, _xmlSerializationFactory, _resolver);
            var trf = new Common.DinaMap.ViewOperations.ViewerTransformation(visualization, b);
            trf.VectorBox = area;
            trf.SRID = area.SRID;

            IList<AreaViewPair> result = new List<AreaViewPair>();
            // Tiles are produced row by row from the view's minimum corner.
            for (int yTile = view.YMin; yTile < view.YMax; yTile += tileHeight)
            {
                for (int xTile = view.XMin; xTile < view.XMax; xTile += tileWidth)
                {
                    int width = tileWidth;
                    int height = tileHeight;
                    // Edge tiles are trimmed to the view: a width of 1000 with tileWidth 400 gives
                    // tiles at 0–400, 400–800 and 800–1000.
                    if (xTile + width > view.XMax)
                        width = view.XMax - xTile;
                    if (yTile + height > view.YMax)
                        height = view.YMax - yTile;
                    IntBox tileViewBox = new IntBox(xTile, yTile, xTile + width, yTile + height);
                    // Each tile's pixel box is converted to the map area it covers under the
                    // whole-view transformation.
                    BoxEntity tileArea = trf.ViewerToVector(tileViewBox);
                    result.Add(new AreaViewPair(tileArea, tileViewBox));
                }
            }

            return result;
        }

        /// <summary>
        /// Obtiene el área real mostrada con el tamaño del viewport.
        /// </summary>
        public BoxEntity CalculateArea(int srid, BoxEntity area, IntBox view, double minScale, double stepScale, int margin)
        {
            // An SRID of 0 means the area's own SRID is used.
            if (srid == 0)
                srid = area.SRID;
            // Obtenemos un srid para el calculo de la escala
            if (!new SridInfo(srid).IsUtmProjected)
            {
                // For a system that is not UTM, the area centre is projected into it and used to
                // pick a UTM SRID for measuring scale.
                IGeoTrf geoTrf = _geoTrfFactory.CreateProjector(area.SRID, srid, Mallas.MGN);
                srid = SridInfo.GetUtmSRID(srid, geoTrf.Trf(area.Center), _geoTrfFactory);
            }
            // Create a visualization
            var visualization = new Visualization(_document, _geoTrfFactory, _xmlSerializationFactory, _resolver);

            // Obtener el area de suelo real visible
            IntBox vp = new IntBox(0, 0, view.XMax - view.XMin - 2 * margin, view.YMax - view.YMin - 2 * margin);
            // The map area is fitted into the view minus the margin on every side. For a view of
            // 1000×800 with margin 50, that is 900×700.
            var trf = new Common.DinaMap.ViewOperations.ViewerTransformation(visualization, vp);
            trf.VectorBox = area;
            trf.SRID = srid;
            // The pixel box runs from -margin, so nb is the ground covered by the full view,
            // margins included.
            IntBox pv = new IntBox(-margin, -margin, view.XMax - view.XMin - margin, view.YMax - view.YMin - margin);
            BoxEntity nb = trf.ViewerToVector(pv);

            // cambiar la escala
            Double othMinScale = minScale / 1000;
            Double othStepScale = stepScale / 1000;
            // When both values are zero, the fitted area is returned without rounding the scale.
            if (othMinScale == 0 && othStepScale == 0)
                return nb;
            Double scale = othMinScale;
            // With a zero step, the minimum scale is used as it is, whatever the fitted scale is.
            if (othStepScale != 0)
            {
                double xScale = (nb.Width / pv.Width);
                double yScale = (nb.Height / pv.Height);
                // The coarser of the two axes' map units per pixel is used, so the whole area
                // still fits.
                scale = Math.Max(xScale, yScale);
                // Below the minimum, the minimum is used. Otherwise the scale is rounded up to a
                // step multiple: 2.3 with a step of 0.5 gives ceil(4.6) × 0.5 = 2.5.
                if (scale < othMinScale)
                    scale = othMinScale;
                else
                    scale = Math.Ceiling(scale / othStepScale) * othStepScale;
            }
            // The result keeps nb's centre and spans the full pixel box at the chosen scale.
            DoublePoint p = nb.Center;
            Double newXMin = p.X - pv.Width / 2d * scale;
            Double newXMax = p.X + pv.Width / 2d * scale;
            Double newYMin = p.Y - pv.Height / 2d * scale;
            Double newYMax = p.Y + pv.Height / 2d * scale;
            return new BoxEntity(trf.SRID, newXMin, newYMax, newXMax, newYMin);
        }

        /// <summary>
        /// Obtiene el área real mostrada con el tamaño del viewport y la escala especificada.
        /// </summary>
        public BoxEntity CalculateAreaWithScale(double scaleFix, int srid, BoxEntity area, IntBox view, int margin)
        {
            if(srid == 0)
                srid = area.SRID;
            // Obtenemos un srid para el calculo de la escala
            if (!new SridInfo(srid).IsUtmProjected)
            {
                IGeoTrf geoTrf = _geoTrfFactory.CreateProjector(area.SRID, srid, Mallas.MGN);
                srid = SridInfo.GetUtmSRID(srid, geoTrf.Trf(area.Center), _geoTrfFactory);
            }
            // The area is rebuilt as a DoubleBox from its centre and scaleFix, keeping its SRID.
            area = new BoxEntity(area.SRID, new DoubleBox(area.Center, scaleFix, scaleFix));
            // Create a visualization
            var visualization = new Visualization(_document, _geoTrfFactory, _xmlSerializationFactory, _resolver);

            // Obtener el area de suelo real visible
            IntBox vp = new IntBox(0, 0, view.XMax - view.XMin - 2 * margin, view.YMax - view.YMin - 2 * margin);
            var trf = new Common.DinaMap.ViewOperations.ViewerTransformation(visualization, vp)
                                  {
                                      VectorBox = area,
                                      SRID = srid
                                  };
            // As in CalculateArea, the pixel box includes the margins on every side.
            IntBox pv = new IntBox(-margin, -margin, view.XMax - view.XMin - margin, view.YMax - view.YMin - margin);
            DoubleBox nb = trf.ViewerToVector(pv);
            
            // The area's centre must be in the transformation's SRID before nb is centred on it.
            if (srid != area.SRID)
            {
                // convert area to srid
                var projToUtm = _geoTrfFactory.CreateProjector(area.SRID, srid, Mallas.MGN);
                area = new BoxEntity(srid, projToUtm.Trf(area));
            }
            // Only the centre of nb is used after this. The extent is rebuilt from the pixel box
            // below.
            nb.CenterAt(area.Center);
            DoublePoint p = nb.Center;
            // The fixed scale is divided by 1000 into map units per pixel: scaleFix 5000 gives 5,
            // so a 1000-pixel-wide box spans 5000 units.
            var scale = (scaleFix / 1000);
            Double newXMin = p.X - pv.Width / 2d * scale;
            Double newXMax = p.X + pv.Width / 2d * scale;
            Double newYMin = p.Y - pv.Height / 2d * scale;
            Double newYMax = p.Y + pv.Height / 2d * scale;
            return new BoxEntity(trf.SRID, newXMin, newYMax, newXMax, newYMin);
        }
    }
}
