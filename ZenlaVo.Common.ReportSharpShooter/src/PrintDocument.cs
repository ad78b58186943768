/*
 * Builds one PDF from report templates and paints map views onto the rendered pages. A caller
 * loads a template with AddPages, fills it with InsertData, InsertView and InsertLineGraph, and
 * the next AddPages or Close renders that pending template. Rendering exports the report to PDF in
 * memory, imports those pages into a single growing PdfSharp document, and draws each configured
 * map view on its page as JPEG tiles plus an optional coordinate grid. The report generator and
 * the list of configured views hold the state of one template at a time. Rendering clears the
 * views and disposes the generator, so AddPages must come before any data or view call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using NineRays.Reporting.Components;
using NineRays.Reporting.DOM;
using NineRays.Basics.Drawing;
using NineRays.Reporting;
using NineRays.Reporting.Export.PDF;
using NineRays.Reporting.Export.CSV;
using NineRays.Reporting.Export.Excel;
using NineRays.Reporting.Export.ExcelXML;
using NineRays.Reporting.Export.Html;
using NineRays.Reporting.Export.RTF;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using ZenlaVo.Common.DinaMap;
using ZenlaVo.Common.DinaMap.Printing;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Math;

namespace ZenlaVo.Common.ReportSharpShooter
{

    /// <summary>
    /// Wraps one output PDF stored in a temporary file that Dispose deletes; several templates can
    /// be appended to it before Close.
    /// </summary>
    public class PrintDocument :  IPrintDocument, IDisposable
    {
        /// <summary>
        /// Full path of the output file, chosen once by the constructor under the temporary
        /// directory.
        /// </summary>
        public string PdfFile { get; private set; }

        #region Protected fields

        /// <summary>
        /// Collects the imported pages of every rendered template; it is created on PdfFile and
        /// closed by Close or CloseWithoutImages.
        /// </summary>
        protected readonly PdfDocument pdfDocument;
        /// <summary>
        /// Generator of the template currently being filled; AddPages replaces it and
        /// RenderTemplate disposes it.
        /// </summary>
        protected ReportGenerator rstGenerator;        
        /// <summary>
        /// Map views inserted for the current template, kept in insertion order; RenderTemplate
        /// reads them and then empties the list.
        /// </summary>
        protected readonly List<MapView> _viewsConfigured = new List<MapView>();
        
        #endregion

        #region Private fields

        private readonly IMapPainter _mapPainter;
        /// <summary>
        /// Path of the last loaded template, used to resolve relative view configuration paths
        /// against its directory.
        /// </summary>
        private string _templateFile;
        #endregion

        #region Static members

        /// <summary>
        /// Runs on every construction; the contains checks keep repeated calls from registering
        /// Canvas, Scale or LineGraph twice.
        /// </summary>
        internal static void RegisterComponents()
        {
            // A generator is built and disposed at once; no instance is kept.
            using (new NineRays.Reporting.Components.ReportGenerator()) { }
            
            if (!ReportControl.ControlTypes.Contains(typeof(Canvas)))
            {
                ReportControl.RegisterControlType(typeof(Canvas));
            }
            if (!ReportControl.ControlTypes.Contains(typeof(Scale)))
            {
                ReportControl.RegisterControlType(typeof(Scale));
            }
            if (!ReportControl.ControlTypes.Contains(typeof(LineGraph)))
            {
                ReportControl.RegisterControlType(typeof(LineGraph));
            }
            // Each export filter is constructed and dropped without keeping a reference.
            new PDFExportFilter();
            new CSVExportFilter();
            new ExcelExportFilter();
            new ExcelXMLExportFilter();
            new HtmlExportFilter();
            new RTFExportFilter();
        }

        /// <summary>
        /// Obtiene el directorio donde se guardan los PDFs temporales
        /// </summary>
        public static string GetTempDir()
        {
            // The PdfTempDir application setting wins when it is present and not empty.
            string _pdfTempDir = ConfigurationManager.AppSettings["PdfTempDir"];

            // Without the setting, files go to a DmPdfs folder under the user's temporary path.
            if (string.IsNullOrEmpty(_pdfTempDir))
            {
                _pdfTempDir = Path.GetTempPath();
                _pdfTempDir = Path.Combine(_pdfTempDir, "DmPdfs");
            }

            // The directory is created on demand, so callers can write into the returned path
            // straight away.
            if (!Directory.Exists(_pdfTempDir))
            {
                Directory.CreateDirectory(_pdfTempDir);
            }

            return _pdfTempDir;
        }



        /// <summary>
        /// Returns a path named DmPdf_ plus a new GUID with a .pdf extension, inside GetTempDir.
        /// </summary>
        private static string GetTempPdfName()
        {
            string pdfTempDirectory = GetTempDir();

            string uid;
            string fullPath;
            // A new GUID is drawn until the path names no existing file, so an earlier document's
            // file is never reused.
            do
            {
                uid = Guid.NewGuid().ToString();
                fullPath = Path.Combine(pdfTempDirectory, "DmPdf_" + uid + ".pdf");
            } while (File.Exists(fullPath));
            return fullPath;
        }

        /// <summary>
        /// Removes the output file; any failure, for example a file still open, is swallowed so
        /// disposal never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                File.Delete(PdfFile);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes every file in the temporary directory whose LastWriteTime is earlier than the
        /// given time; files that cannot be deleted are skipped silently.
        /// </summary>
        public static void DeleteTempFiles(DateTime lastAccess)
        {
            foreach (FileInfo fi in Directory.GetFiles(GetTempDir()).Select(tempFile => new FileInfo(tempFile)).Where(fi => fi.LastWriteTime < lastAccess))
            {
                try
                {
                    fi.Delete();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        /// <summary>
        /// Registers the report components, reserves a unique output path and opens the target
        /// PdfDocument on it before any template is loaded.
        /// </summary>
        public PrintDocument(IMapPainter mapPainter)
        {
            RegisterComponents();

            _mapPainter = mapPainter;
            PdfFile = GetTempPdfName();
            pdfDocument = new PdfDocument(PdfFile);
        }

        #region IPrintDocument implementation

        /// <summary>
        /// Agrega paginas a un documento
        /// </summary>
        /// <param name="templateFile">
        /// Nombre del archivo rst que determina el template de las paginas a agregar
        /// </param>
        public void AddPages(string templateFile)
        {
            // A generator left from an earlier AddPages still holds a filled template, so it is
            // rendered into the PDF first; RenderTemplate disposes it, hence the new generator.
            if (rstGenerator != null)
            {
                //print previous
                RenderTemplate();
                rstGenerator = new ReportGenerator();
            }
            else
            {
                rstGenerator = new ReportGenerator();
            }
            // Loading the template here makes Template available to the data, view and graph calls
            // that follow.
            rstGenerator.LoadTemplate(templateFile);
            _templateFile = templateFile;
        }

        /// <summary>
        /// Inserta datos para el informe
        /// </summary>
        /// <param name="name">Nombre del objeto de datos accedido desde el informe</param>
        /// <param name="value">El valor del campo</param>
        /// <remarks>Tanto los name como los values son Case Insensitive</remarks>
        public void InsertData(string name, object value)
        {
            // Removing the name before adding means a repeated name replaces its earlier value
            // instead of failing as a duplicate.
            rstGenerator.DataSources.Remove(name);
            rstGenerator.DataSources.Add(name, value);
        }

        /// <summary>
        /// Vacía la colección de Datos
        /// </summary>
        public void ClearData()
        {
            // Drops every data source of the current template, including canvas info added by an
            // earlier render of the same generator.
            rstGenerator.DataSources.Clear();
        }

        /// <summary>
        /// Retorna un dato del informe
        /// </summary>
        public object GetData(string name)
        {
            // Reads a data source by name from the current generator; AddPages must have been
            // called first.
            return rstGenerator.DataSources[name];
        }

        /// <summary>
        /// Retorna la lista de vistas en la plantilla
        /// </summary>
        public IList<string> Views
        {
            get
            {
                // Collects the names of all Canvas controls on every template page, searching
                // nested containers too, in page and control order.
                IList<string> list = new List<string>();

                foreach (Page page in rstGenerator.Template.Pages)
                {
                    AddCanvasToListOfViews(list, page);
                }

                return list;
            }
        }

        /// <summary>
        /// Returns the canvas's ViewConfig resolved against the template directory, or an empty
        /// string when the name is no Canvas or has no ViewConfig.
        /// </summary>
        public string ViewCfg(string view)
        {
            Canvas cvs = rstGenerator.Template.ControlByName(view) as Canvas;
            if (cvs != null && !string.IsNullOrEmpty(cvs.ViewConfig))
            {
                return Helpers.AbsolutePath(Path.GetDirectoryName(_templateFile), cvs.ViewConfig);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the canvas's Datum cast to int, or 0 when the name does not match a Canvas.
        /// </summary>
        public int Datum(string view)
        {
            Canvas cvs = rstGenerator.Template.ControlByName(view) as Canvas;
            if (cvs != null)
            {
                return (int)cvs.Datum;                                
            }

            return 0;
        }

        /// <summary>
        /// Recursive walk: Canvas controls are recorded, and any other container is descended into;
        /// controls of other kinds are ignored.
        /// </summary>
        private void AddCanvasToListOfViews(ICollection<string> lst, IContainerControl container)
        {
            foreach (ReportControl control in container.Controls)
            {
                if (control is Canvas)
                {
                    lst.Add(((ReportComponent)control).Name);
                }
                else if (control is ContainerControl)
                {
                    AddCanvasToListOfViews(lst, (ContainerControl)control);
                }
            }
        }

        /// <summary>
        /// Inserta una proyección (SIG) en el documento
        /// </summary>
        /// <param name="name">El nombre del control, proveniente de la plantilla</param>
        /// <param name="area">El area del mapa a desplegar (rango)</param>
        /// <param name="viewCfg">
        /// La configuración visual del mapa a representar. Si se trata de una cadena, es el nombre del archivo
        /// de configuración. Si se trata de un objeto IMapViewConfig, es la propia configuración visual.
        /// </param>
        public void InsertView(string name, BoxEntity area, object viewCfg, int srid)
        {
            //Si no hay área, no pintamos nada.
            //(No lanzamos ninguna excepción ya que si los datos no están, es más
            //un tema de negocio que de programación que debe de resolver la propia
            //plantilla de pintado).
            if (area == null)
                return;

            // The template control must exist and be a Canvas; any other result throws, unlike a
            // null area, which returns quietly.
            Canvas cvs = rstGenerator.Template.ControlByName(name) as Canvas;

            if (cvs == null)
            {
                throw new ApplicationException("No se ha encontrado el canvas (name = " + name + ").");
            }

            // Page index in the template; RenderTemplate later recomputes it from the rendered
            // document.
            int page = rstGenerator.Template.Pages.IndexOf(cvs.Page);
            cvs.Document.MetricUnit = Unit.Millimeter;

            // After switching the document to millimeters, dividing by K gives the canvas bounds
            // in millimeters, which is the unit the PDF drawing uses later.
            float k = cvs.Document.MetricUnit.K; //Millimiter <-> points
            float xmin = cvs.Location.X / k;
            float ymin = cvs.Location.Y / k;
            float canvasWidth = cvs.Size.Width / k;
            float canvasHeight = cvs.Size.Height / k;

            // Bounds are rounded to whole millimeters: xmin 10.4 and width 50.3 give XMin 10 and
            // XMax round(60.7) = 61.
            IntBox view = new IntBox((int)System.Math.Round(xmin),
                                     (int)System.Math.Round(ymin),
                                     (int)System.Math.Round(xmin + canvasWidth),
                                     (int)System.Math.Round(ymin + canvasHeight));

            // An srid of 0 means the caller did not choose one; the canvas Datum then applies,
            // unless it is 0 too.
            if (srid == 0 && cvs.Datum != 0)
            {
                srid = (int)cvs.Datum;
            }

            // The painter fits the requested area into the canvas box using the canvas minimum
            // scale, scale step and margin; the result is what is printed.
            BoxEntity areaToShow = _mapPainter.CalculateArea(srid, area, view, cvs.ScaleMin, cvs.ScaleStep, cvs.Margin);

            MapView mapView;

            // A null or string configuration is treated as a file path; an empty one falls back to
            // the canvas ViewConfig resolved against the template folder, and any other object
            // passes through unchanged.
            if (viewCfg == null || viewCfg is string)
            {
                string fullViewCfg = viewCfg == null ? "" : (string)viewCfg;

                if (string.IsNullOrEmpty(fullViewCfg))
                {
                    fullViewCfg = Helpers.AbsolutePath(Path.GetDirectoryName(_templateFile), cvs.ViewConfig);
                }
                mapView = new MapView(areaToShow, view, page, ((ReportComponent)cvs).Name, fullViewCfg);
            }
            else
            {
                mapView = new MapView(areaToShow, view, page, ((ReportComponent)cvs).Name, viewCfg);
            }

            // Grid settings are copied from the canvas so RenderTemplate can draw the grid without
            // going back to the template.
            mapView.GridMaxDivX = cvs.GridMaxDiv.X;
            mapView.GridMaxDivY = cvs.GridMaxDiv.Y;

            mapView.GridFont = cvs.GridFont;

            mapView.GridLine = cvs.GridLine;
            mapView.GridShowLonLat = cvs.GridShowLonLat;

            // Views are only queued here; nothing is drawn until RenderTemplate runs.
            _viewsConfigured.Add(mapView);
        }

        /// <summary>
        /// Same as the scale-less overload, except the painter fits the area to the fixed scale
        /// given, and the canvas ScaleMin and ScaleStep are not used.
        /// </summary>
        public void InsertView(string name, BoxEntity area, object viewCfg, int srid, double scale)
        {
            //Si no hay área, no pintamos nada.
            //(No lanzamos ninguna excepción ya que si los datos no están, es más
            //un tema de negocio que de programación que debe de resolver la propia
            //plantilla de pintado).
            if (area == null)
                return;

            Canvas cvs = rstGenerator.Template.ControlByName(name) as Canvas;

            if (cvs == null)
            {
                throw new ApplicationException("No se ha encontrado el canvas (name = " + name + ").");
            }

            int page = rstGenerator.Template.Pages.IndexOf(cvs.Page);
            cvs.Document.MetricUnit = Unit.Millimeter;

            float k = cvs.Document.MetricUnit.K; //Millimiter <-> points
            float xmin = cvs.Location.X / k;
            float ymin = cvs.Location.Y / k;
            float canvasWidth = cvs.Size.Width / k;
            float canvasHeight = cvs.Size.Height / k;

            IntBox view = new IntBox((int)System.Math.Round(xmin),
                                     (int)System.Math.Round(ymin),
                                     (int)System.Math.Round(xmin + canvasWidth),
                                     (int)System.Math.Round(ymin + canvasHeight));

            if (srid == 0 && cvs.Datum != 0)
            {
                srid = (int)cvs.Datum;
            }
            

            // Only the canvas margin is passed besides the fixed scale.
            BoxEntity areaToShow = _mapPainter.CalculateAreaWithScale(scale, srid, area, view, cvs.Margin);


            MapView mapView;

            if (viewCfg == null || viewCfg is string)
            {
                string fullViewCfg = viewCfg == null ? "" : (string)viewCfg;

                if (string.IsNullOrEmpty(fullViewCfg))
                {
                    fullViewCfg = Helpers.AbsolutePath(Path.GetDirectoryName(_templateFile), cvs.ViewConfig);
                }
                mapView = new MapView(areaToShow, view, page, ((ReportComponent)cvs).Name, fullViewCfg);
            }
            else
            {
                mapView = new MapView(areaToShow, view, page, ((ReportComponent)cvs).Name, viewCfg);
            }

            mapView.GridMaxDivX = cvs.GridMaxDiv.X;
            mapView.GridMaxDivY = cvs.GridMaxDiv.Y;

            mapView.GridFont = cvs.GridFont;

            mapView.GridLine = cvs.GridLine;
            mapView.GridShowLonLat = cvs.GridShowLonLat;

            _viewsConfigured.Add(mapView);
        }

        /// <summary>
        /// Queues a view like the basic overload, then attaches external geometries and clip
        /// polygons to it for painting.
        /// </summary>
        public void InsertView(string name, BoxEntity boxEntity, object viewCfg, int srid, IList<GeometryCollection> externalGeometries, DoubleMultiPolygon clipVectorLayers, DoubleMultiPolygon clipRasterLayers)
        {
            if (boxEntity == null)
                return;

            InsertView(name, boxEntity, viewCfg, srid);
            // The view just added is the last in the list; the area was checked for null above and
            // a missing canvas throws, so an entry was always added.
            MapView currentView = _viewsConfigured[_viewsConfigured.Count - 1];

            currentView.ClipVectorLayers = clipVectorLayers;
            currentView.ClipRasterLayers = clipRasterLayers;
            currentView.ExternalGeometries = externalGeometries;
        }

        /// <summary>
        /// Fixed-scale counterpart of the overload above, attaching the same extra geometries and
        /// clip polygons.
        /// </summary>
        public void InsertView(string name, BoxEntity boxEntity, object viewCfg, int srid, double scale, IList<GeometryCollection> externalGeometries, DoubleMultiPolygon clipVectorLayers, DoubleMultiPolygon clipRasterLayers)
        {
            if (boxEntity == null)
                return;

            InsertView(name, boxEntity, viewCfg, srid, scale);
            // Picks the view just appended by the fixed-scale InsertView.
            MapView currentView = _viewsConfigured[_viewsConfigured.Count - 1];

            currentView.ClipVectorLayers = clipVectorLayers;
            currentView.ClipRasterLayers = clipRasterLayers;
            currentView.ExternalGeometries = externalGeometries;
        }
        #endregion

        /// <summary>
        /// Imprime las paginas definidas hasta el momento y cierra el documento
        /// </summary>
        public void Close()
        {
            // Renders the pending template, then closes the PDF document; the generator is
            // disposed, so no further data or view calls work until AddPages.
            RenderTemplate();
            pdfDocument.Close();
        }

        /// <summary>
        /// Como Close, pero sin las imágenes de los mapas (sí con sus mallas)
        /// </summary>
        public void CloseWithoutImages()
        {
            // Renders with map tiles skipped while grids and labels are still drawn, then closes
            // the document.
            RenderTemplate(false);
            pdfDocument.Close();
        }

        #region Protected methods

        /// <summary>
        /// Fills every Scale control of the current template before rendering.
        /// </summary>
        protected void InsertScales()
        {
            foreach (Page page in rstGenerator.Template.Pages)
            {
                InsertScales(page);
            }
        }

        /// <summary>
        /// Recursive walk like AddCanvasToListOfViews, setting the text of each Scale control
        /// found.
        /// </summary>
        private void InsertScales(IContainerControl container)
        {
            foreach (ReportControl control in container.Controls)
            {
                if (control is Scale)
                {
                    Scale scale = (Scale)control;
                    // A Scale names its canvas; the text is built from the view queued for that
                    // canvas.
                    scale.Text = GetScale(scale.Canvas);
                }
                else if (control is ContainerControl)
                {
                    InsertScales((ContainerControl)control);
                }
            }
        }

        /// <summary>
        /// Canvas names match case-insensitively and the first queued view wins; "-" is returned
        /// when no view was inserted for that canvas.
        /// </summary>
        private string GetScale(string canvasName)
        {
            canvasName = canvasName.ToUpper();
            foreach (MapView mV in _viewsConfigured)
            {
                if (mV.CanvasName.ToUpper() == canvasName)
                {
                    // Area width per millimeter of view times 1000 gives the denominator: an area
                    // 5000 wide on a 100 mm view gives 5000 / 100 * 1000, printed as "1: 50000".
                    return "1: " + (mV.Area.Width / mV.View.Width * 1000);
                }
            }
            return "-";
        }

        /// <summary>
        /// Renders the current template, appends its pages to pdfDocument and draws the queued maps
        /// on them; withImages false skips only the map tiles.
        /// </summary>
        private void RenderTemplate(bool withImages = true)
        {
            // Scale texts must be set before RenderDocument, because the rendered document copies
            // them.
            InsertScales();

            // Each canvas gets a CanvasInfo data source under its own name, replacing any earlier
            // entry, so template expressions can show scale, SRID and extent.
            foreach (MapView mV in _viewsConfigured)
            {
                rstGenerator.DataSources.Remove(mV.CanvasName);
                rstGenerator.DataSources.Add(mV.CanvasName, mV.GetInfo());
            }

            // The rendered document can differ from the template in page count and layout, which
            // is why positions are recomputed below.
            rstGenerator.RenderDocument();

            // Each view's page and origin are taken from the rendered document; width and height
            // stay those computed from the template canvas.
            foreach (MapView mV in _viewsConfigured)
            {
                Canvas cvs = rstGenerator.Document.ControlByName(mV.CanvasName) as Canvas;

                mV.Page = rstGenerator.Document.Pages.IndexOf(cvs.Page);
                cvs.Document.MetricUnit = Unit.Millimeter;
                float k = cvs.Document.MetricUnit.K; //Millimiter <-> points
                float xmin = cvs.Location.X / k;
                float ymin = cvs.Location.Y / k;

                // The view box is shifted to the rendered position while keeping its size in whole
                // millimeters.
                mV.View = new IntBox((int)System.Math.Round(xmin),
                                     (int)System.Math.Round(ymin),
                                     (int)System.Math.Round(xmin) + mV.View.Width,
                                     (int)System.Math.Round(ymin) + mV.View.Height);
            }

            // The report is exported to PDF in memory and then read back with PdfSharp, so its
            // pages can be merged into the output document.
            MemoryStream memoryStream = new MemoryStream();

            // ImageQuality 40 applies to images the report itself contains, not to the map tiles
            // drawn later.
            PDFExportFilter pdfFilter = new PDFExportFilter {ImageQuality = 40};
            pdfFilter.Export(rstGenerator.Document, memoryStream);
            memoryStream.Flush();
            // Import mode lets the pages be added to another PdfDocument.
            PdfDocument renderDocPdf = PdfReader.Open(memoryStream, PdfDocumentOpenMode.Import);

            // Page index i of the rendered PDF is compared with each view's Page, so the export
            // must keep the rendered page order.
            for (int i = 0; i < renderDocPdf.Pages.Count; i++)
            {
                pdfDocument.Pages.Add(renderDocPdf.Pages[i]);

                // Drawing appends to the page just added, in millimeters with Y growing downwards,
                // matching the units of the view boxes.
                using (XGraphics xg = XGraphics.FromPdfPage(pdfDocument.Pages[pdfDocument.Pages.Count - 1], XGraphicsPdfPageOptions.Append, XGraphicsUnit.Millimeter, XPageDirection.Downwards))
                {
                    foreach (MapView mapView in _viewsConfigured)
                    {
                        if (mapView.Page == i)
                        {
                            // Origin of the canvas on the page; tile rectangles from GetOverlay
                            // are relative to it.
                            IntPoint point = new IntPoint(mapView.View.XMin, mapView.View.YMin);

                            int width = mapView.View.Width;
                            int height = mapView.View.Height;

                            const int overlap = 50;

                            // The painter splits the map area into tiles over a view box at the
                            // origin, with an overlap of 50 in both directions.
                            IList<AreaViewPair> areaVP = _mapPainter.GetOverlay(mapView.Area, new IntBox(0, 0, width, height), overlap, overlap);

                            // Visualization, external geometries and clip polygons are set on the
                            // shared painter per view, and the last three are reset after the
                            // tiles so they do not leak into the next view.
                            MapPainter.SetVisualization(mapView.VisCfg);
                            MapPainter.ExternalGeometries = mapView.ExternalGeometries;
                            MapPainter.ClipVectorLayers = mapView.ClipVectorLayers;
                            MapPainter.ClipRasterLayers = mapView.ClipRasterLayers;
                                
                            // Geometries are read for the whole view before any tile is painted.
                            _mapPainter.ReadVisualizationGeometries(mapView.Area, mapView.View);

                            // When images are off an empty list is walked, so no tile is drawn
                            // while grid handling below still runs.
                            foreach (AreaViewPair areaViewPair in withImages ? areaVP : new List<AreaViewPair>())
                            {
                                // Each tile is requested at five pixels per millimeter of its view
                                // size: a 40 by 30 mm tile becomes a 200 by 150 pixel image.
                                using (Image image = (Image) _mapPainter.GetImage(areaViewPair.View.Width*5, areaViewPair.View.Height*5, areaViewPair.Area))
                                {
                                    using (MemoryStream imageStr = new MemoryStream())
                                    {
                                        //Guardamos la images comprimida mejor que en png
                                        // JPEG has no transparency: the tile is laid on white first,
                                        // so the parts no layer covers print white, not black.
                                        using (Bitmap paper = new Bitmap(image.Width, image.Height))
                                        using (Graphics g = Graphics.FromImage(paper))
                                        {
                                            g.Clear(Color.White);
                                            g.DrawImage(image, 0, 0, image.Width, image.Height);
                                            paper.Save(imageStr, ImageFormat.Jpeg);
                                        }

                                        PdfSharp.Drawing.XImage xImage = PdfSharp.Drawing.XImage.FromStream(imageStr);

                                        xg.DrawImage(xImage, new XRect(point.X + areaViewPair.View.XMin, point.Y + areaViewPair.View.YMin, areaViewPair.View.Width, areaViewPair.View.Height));
                                    }
                                }
                            }
                            // The painter is left without per-view geometries or clips once this
                            // view's tiles are done.
                            MapPainter.ExternalGeometries = null;
                            MapPainter.ClipVectorLayers = null;
                            MapPainter.ClipRasterLayers = null;

                            // A grid is drawn only with a grid font and more than zero divisions
                            // on both axes; its labels are stored on the view before drawing.
                            if (mapView.GridFont != null && mapView.GridMaxDivX > 0 && mapView.GridMaxDivY > 0)
                            {
                                IList<PdfLabel> coordenatesX; IList<PdfLabel> coordenatesY;
                                MapPainter.CalculateGrid(mapView.Area, mapView.View, mapView.GridMaxDivX, mapView.GridMaxDivY, out coordenatesX, out coordenatesY);
                                
                                mapView.CoorXs = coordenatesX;
                                mapView.CoorYs = coordenatesY;
                                
                                DrawUTMGrid(mapView, xg);
                            }
                        }
                    }
                }
            }
            // After all pages, the views are dropped and the generator disposed, ending this
            // template's state.
            _viewsConfigured.Clear();
            rstGenerator.Dispose();
        }

        /// <summary>
        /// Draws grid labels, ticks and optional lines around a view using the CoorXs and CoorYs
        /// computed just before; coordinates are page millimeters.
        /// </summary>
        protected void DrawUTMGrid(MapView mapView, PdfSharp.Drawing.XGraphics xg)
        {
            // The font size becomes millimeters, since GraphicsUnitConversion treats World as
            // millimeters: 8 points gives 8 / 72 * 25.4, about 2.82.
            float size = GraphicsUnitConversion(mapView.GridFont.Size, mapView.GridFont.Unit, GraphicsUnit.World);

            PdfSharp.Drawing.XFont font = new PdfSharp.Drawing.XFont(mapView.GridFont.Name, size, 
            (XFontStyleEx)mapView.GridFont.Style, new PdfSharp.Drawing.XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.Unicode));

            // Frame of the view on the page; label positions are offsets from its top-left corner.
            RectangleF thisView = new RectangleF(mapView.View.XMin, mapView.View.YMin, mapView.View.Width, mapView.View.Height);

            IList<ZenlaVo.Common.Types.Geometry.DoublePoint> geoCoordenatesTopX = new List<ZenlaVo.Common.Types.Geometry.DoublePoint>();
            IList<ZenlaVo.Common.Types.Geometry.DoublePoint> geoCoordenatesBottomX = new List<ZenlaVo.Common.Types.Geometry.DoublePoint>();
            IList<ZenlaVo.Common.Types.Geometry.DoublePoint> geoCoordenatesLeftY = new List<ZenlaVo.Common.Types.Geometry.DoublePoint>();
            IList<ZenlaVo.Common.Types.Geometry.DoublePoint> geoCoordenatesRightY = new List<ZenlaVo.Common.Types.Geometry.DoublePoint>();

            // For longitude and latitude, each label's text is parsed as a projected coordinate
            // and paired with the area's edges, then converted with Utm2Geo in the area's SRID.
            if (mapView.GridShowLonLat)
            {
                double deltaYLeft = mapView.Area.YMin;
                double deltaYRight = mapView.Area.YMax;

                foreach (ZenlaVo.Common.DinaMap.Printing.PdfLabel gCx in mapView.CoorXs)
                {
                    try
                    {
                        // The X label values pair with Area.YMin for the bottom list and Area.YMax
                        // for the top list.
                        double valX = Convert.ToDouble(gCx.Text);

                        geoCoordenatesBottomX.Add(new ZenlaVo.Common.Types.Geometry.DoublePoint(valX, deltaYLeft));
                        geoCoordenatesTopX.Add(new ZenlaVo.Common.Types.Geometry.DoublePoint(valX, deltaYRight));
                    }
                    catch
                    {
                        // A label that does not parse turns the geographic annotation off for this
                        // view and ends the loop; the drawing loops below then skip the second
                        // line.
                        mapView.GridShowLonLat = false;
                        break;
                    }
                }

                // Each list is converted as a whole, keeping the same order as the labels, so
                // pointCounter can index it below.
                geoCoordenatesBottomX = _mapPainter.Utm2Geo(mapView.Area.SRID, geoCoordenatesBottomX);
                geoCoordenatesTopX = _mapPainter.Utm2Geo(mapView.Area.SRID, geoCoordenatesTopX);

                double deltaXleft = mapView.Area.XMin;
                double deltaXright = mapView.Area.XMax;

                foreach (ZenlaVo.Common.DinaMap.Printing.PdfLabel gCy in mapView.CoorYs)
                {
                    try
                    {
                        double valY = Convert.ToDouble(gCy.Text);

                        geoCoordenatesLeftY.Add(new ZenlaVo.Common.Types.Geometry.DoublePoint(deltaXleft, valY));
                        geoCoordenatesRightY.Add(new ZenlaVo.Common.Types.Geometry.DoublePoint(deltaXright, valY));
                    }
                    catch
                    {
                        mapView.GridShowLonLat = false;
                        break;
                    }
                }
                geoCoordenatesLeftY = _mapPainter.Utm2Geo(mapView.Area.SRID, geoCoordenatesLeftY);
                geoCoordenatesRightY = _mapPainter.Utm2Geo(mapView.Area.SRID, geoCoordenatesRightY);
            }

            // Text is centered inside each measured rectangle; multi-line labels stack the grid
            // value above its geographic value.
            XTextFormatter tf = new XTextFormatter(xg) { Alignment = XParagraphAlignment.Center };

            int pointCounter = 0;
            foreach (PdfLabel gridLabelX in mapView.CoorXs)
            {
                string text = gridLabelX.Text;
                if (mapView.GridShowLonLat)
                {
                    // Labels above the frame use the list built from Area.YMax, as page Y grows
                    // downwards.
                    text += "\n" + FormatLongitude(geoCoordenatesTopX[pointCounter].X);
                }
                XSize size2 = MeasureLines(xg, text, font);
                PointF point = new PointF(thisView.X + gridLabelX.Point.X, thisView.Y);
                // The top label sits fully above the frame, 2 mm clear of it and centered on the
                // grid value, with a 2 mm tick pointing up.
                XRect xrLabelBottom = new XRect(new PdfSharp.Drawing.XPoint(point.X - size2.Width / 2, point.Y - size2.Height - 2), size2);
                tf.DrawString(text, font, PdfSharp.Drawing.XBrushes.Black, xrLabelBottom);
                xg.DrawLine(new PdfSharp.Drawing.XPen(XColors.Black, 0.2), point.X, point.Y, point.X, point.Y - 2);

                text = gridLabelX.Text;
                if (mapView.GridShowLonLat)
                {
                    text += "\n" + FormatLongitude(geoCoordenatesBottomX[pointCounter].X);
                }
                size2 = MeasureLines(xg, text, font);
                // The matching bottom label starts 2.5 mm below the frame, with a 2 mm tick
                // pointing down.
                PointF point2 = new PointF(thisView.X + gridLabelX.Point.X, thisView.Y + thisView.Height);
                xrLabelBottom = new XRect(new PdfSharp.Drawing.XPoint(point2.X - size2.Width / 2, point2.Y + 2.5), size2);
                tf.DrawString(text, font, PdfSharp.Drawing.XBrushes.Black, xrLabelBottom);
                xg.DrawLine(new PdfSharp.Drawing.XPen(XColors.Black, 0.2), point2.X, point2.Y, point2.X, point2.Y + 2);
                // A grid line spans the frame in two strokes: the back color 0.2 wider underneath
                // and the line color on top, so width 1 gives 0.4 and 0.2 mm pens.
                if (mapView.GridLine.Width > 0)
                {
                    xg.DrawLine( new PdfSharp.Drawing.XPen(XColor.FromArgb(mapView.GridLine.BackColor.ToArgb()), mapView.GridLine.Width / 5.0f + 0.2), point.X,
                                point.Y, point2.X, point2.Y);
                    xg.DrawLine( new PdfSharp.Drawing.XPen(XColor.FromArgb(mapView.GridLine.Color.ToArgb()), mapView.GridLine.Width / 5.0f), point.X,
                                point.Y, point2.X, point2.Y);
                }
                pointCounter++;
            }
            pointCounter = 0;

            foreach (PdfLabel gridLabelY in mapView.CoorYs)
            {
                string text1 = gridLabelY.Text;
                if (mapView.GridShowLonLat)
                {
                    text1 += "\n" + FormatLatitude(geoCoordenatesLeftY[pointCounter].Y);
                }
                XSize size1 = MeasureLines(xg, text1, font);
                XRect xrLabelLeft = new XRect(new PdfSharp.Drawing.XPoint(0, 0), size1);                
                // Y labels hang on the left and right edges at the label's offset from the top of
                // the frame.
                PointF point1 = new PointF(thisView.X, thisView.Y + gridLabelY.Point.Y);
                XGraphicsState _state = xg.Save();
                // After rotating 90 degrees, text runs downwards and the box extends left of the
                // origin by its height; translating up by half the width centers it on the grid
                // line, ending 2 mm left of the frame.
                xg.TranslateTransform(point1.X - 2f, point1.Y - (size1.Width / 2));
                xg.RotateTransform(90);
                tf.DrawString(text1, font, PdfSharp.Drawing.XBrushes.Black, xrLabelLeft);
                xg.Restore(_state);
                xg.DrawLine(new PdfSharp.Drawing.XPen(XColors.Black, 0.2), point1.X - 2f, point1.Y, point1.X, point1.Y);
                text1 = gridLabelY.Text;
                if (mapView.GridShowLonLat)
                {
                    text1 += "\n" + FormatLatitude(geoCoordenatesRightY[pointCounter].Y);
                }
                size1 = MeasureLines(xg, text1, font);
                xrLabelLeft = new XRect(new PdfSharp.Drawing.XPoint(0, 0), size1);
                PointF point2 = new System.Drawing.PointF(thisView.X + thisView.Width, thisView.Y + gridLabelY.Point.Y);
                _state = xg.Save();
                // On the right the origin moves out by the text height plus 2, so the rotated
                // label starts 2 mm right of the frame.
                xg.TranslateTransform(point2.X + size1.Height + 2, point2.Y - (size1.Width / 2));
                xg.RotateTransform(90);
                tf.DrawString(text1, font, PdfSharp.Drawing.XBrushes.Black, xrLabelLeft);
                xg.Restore(_state);
                xg.DrawLine(new PdfSharp.Drawing.XPen(XColors.Black, 0.2), point2.X, point2.Y, point2.X + 2, point2.Y);
                if (mapView.GridLine.Width > 0)
                {
                    xg.DrawLine(new PdfSharp.Drawing.XPen(XColor.FromArgb(mapView.GridLine.BackColor.ToArgb()), mapView.GridLine.Width / 5.0f + 0.2), point1.X,
                                point1.Y, point2.X, point2.Y);
                    xg.DrawLine(new PdfSharp.Drawing.XPen(XColor.FromArgb(mapView.GridLine.Color.ToArgb()), mapView.GridLine.Width / 5.0f), point1.X,
                             point1.Y, point2.X, point2.Y);
                }
                pointCounter++;
            }
        }

        #endregion

        #region IPrintDocument Members
        /// <summary>
        /// Retorna una imágen generada con los campos colocados inicialmente. La imágen no puede mostrar todos los datos del informe
        /// </summary>
        public object Thumbnail
        {
            get
            {
                // Paints the first template page into a 200 by 200 bitmap with a gray border; null
                // is returned when no template is loaded.
                Document template = rstGenerator.Template;

                if (template == null)
                {
                    return null;
                }

                Image bmp = new Bitmap(200, 200);

                // Switching the template to pixels changes its metric unit as a side effect.
                template.MetricUnit = Unit.Pixel;

                float k = template.MetricUnit.K;
                // Both fit factors leave a 10 pixel margin on each side, giving 180 pixels of room
                // per axis.
                float kWidth = k * (bmp.Width - 20) / template.Pages[0].Size.Width;
                float kHeight = k * (bmp.Height - 20) / template.Pages[0].Size.Height;

                float fScale;
                float offsetX = 10;
                float offsetY = 10;

                // The smaller factor wins and the other axis is centered: a 210 by 297 page gives
                // 0.606 vs 0.857, so X offset is (200 - 127.3) / 2, about 36.4.
                if (kWidth < kHeight)
                {
                    fScale = kWidth;
                    offsetY = (bmp.Height - (template.Pages[0].Size.Height * fScale / k)) / 2;

                }
                else
                {
                    fScale = kHeight;
                    offsetX = (bmp.Width - (template.Pages[0].Size.Width * fScale / k)) / 2;
                }

                Graphics g = Graphics.FromImage(bmp);

                g.DrawRectangle(Pens.Gray, 1, 1, bmp.Width - 2, bmp.Height - 3);
                VectorRect clipRect = new VectorRect(0, 0, 0, 0);
                g.TranslateTransform(offsetX, offsetY);
                g.ScaleTransform(fScale, fScale);
                // The page paints through the offset and scale transforms, and the darker frame
                // drawn after it outlines the page edge.
                template.Pages[0].Paint(new PaintArguments(g, clipRect, false));
                g.DrawRectangle(new Pen(Color.DarkGray, 4.0f), 0, 0, template.Pages[0].Size.Width / k, template.Pages[0].Size.Height / k);
                return bmp;
            }
        }

        /// <summary>
        /// Retorna el <code>IMapPainter</code> usado para pintar los mapas
        /// </summary>
        public IMapPainter MapPainter
        {
            get { return _mapPainter; }
        }
        #endregion

        #region Métodos internos

        /// <summary>
        /// Converts through inches: Display uses 75 per inch, Document 300, Point 72, and
        /// Millimeter, World and Pixel all 25.4; any other unit throws ArgumentException.
        /// </summary>
        internal float GraphicsUnitConversion(float value, GraphicsUnit fromUnit, GraphicsUnit toUnit)
        {
            float valueInInches = value;

            switch (fromUnit)
            {
                case GraphicsUnit.Display:
                    valueInInches = valueInInches / 75.000f;
                    break;

                case GraphicsUnit.Document:
                    valueInInches = valueInInches / 300.000f;
                    break;

                case GraphicsUnit.Inch:
                    valueInInches = valueInInches * 1.0f;
                    break;

                case GraphicsUnit.Millimeter:
                    valueInInches = valueInInches / 25.400f;
                    break;

                // World and Pixel share the millimeter factor, so converting from one to the other
                // returns the value unchanged.
                case GraphicsUnit.World:
                case GraphicsUnit.Pixel:
                    valueInInches = valueInInches / 25.400f;
                    break;

                case GraphicsUnit.Point:
                    valueInInches = valueInInches / 72.000f;
                    break;

                default:
                    throw new ArgumentException("Invalid GraphicsUnit");
            }

            float returnedValue;

            switch (toUnit)
            {
                case GraphicsUnit.Display:
                    returnedValue = valueInInches * 75.000f;
                    break;

                case GraphicsUnit.Document:
                    returnedValue = valueInInches * 300.000f;
                    break;

                case GraphicsUnit.Inch:
                    returnedValue = valueInInches * 1.0f;
                    break;

                case GraphicsUnit.Millimeter:
                    returnedValue = valueInInches * 25.400f;
                    break;

                case GraphicsUnit.World:
                case GraphicsUnit.Pixel:
                    returnedValue = valueInInches * 25.400f;
                    break;

                case GraphicsUnit.Point:
                    returnedValue = valueInInches * 72.000f;
                    break;

                default:
                    throw new ArgumentException("Invalid GraphicsUnit");
            }

            return returnedValue;
        }

        #endregion

        #region Métodos Accesibles (LineGraph)

        /// <summary>
        /// Sets the axes and the data string of a LineGraph control in the current template; a
        /// missing name or another control type throws.
        /// </summary>
        public void InsertLineGraph(string name, string axisX, string axisY, string xys)
        {
            LineGraph lGraph = rstGenerator.Template.ControlByName(name) as LineGraph;
            if (lGraph == null)
            {
                throw new ApplicationException("No se ha encontrado el LineGraph (name = " + name + ").");
            }

            lGraph.AxisX = new Axis(axisX);
            lGraph.AxisY = new Axis(axisY);
            lGraph.XYs = xys;
        }

        #endregion

        #region Métodos privados

        /// <summary>
        /// Tamaño de un texto de varias líneas: PDFsharp mide el texto como una sola línea
        /// </summary>
        private static XSize MeasureLines(XGraphics xg, string text, XFont font)
        {
            // Width is the widest line; height is the line count times the height PdfSharp reports
            // for the whole text.
            string[] lines = text.Split('\n');
            return new XSize(lines.Max(line => xg.MeasureString(line, font).Width), lines.Length * xg.MeasureString(text, font).Height);
        }

        private string FormatLongitude(double longitude)
        {
            int grados;
            int minutos;
            double segundos;

            ToGradosMinutosSegundos(longitude, out grados, out minutos, out segundos);

            // The hemisphere comes from the sign, with zero shown as W; -3.5125 prints as "03º 30'
            // 45.00'' W".
            return grados.ToString("00") + "º " + minutos.ToString("00") + "' " + segundos.ToString("00.00") + "'' " + (longitude > 0 ? "E" : "W");
        }
        private string FormatLatitude(double latitude)
        {
            int grados;
            int minutos;
            double segundos;

            ToGradosMinutosSegundos(latitude, out grados, out minutos, out segundos);

            return grados.ToString("00") + "º " + minutos.ToString("00") + "' " + segundos.ToString("00.00") + "'' " + (latitude > 0 ? "N" : "S");
        }
        /// <summary>
        /// Works on the absolute value: 3.5125 gives 3 degrees, 0.5125 * 60 = 30.75 so 30 minutes,
        /// and 0.75 * 60 = 45 seconds.
        /// </summary>
        private static void ToGradosMinutosSegundos(double coord, out int grados, out int minutos, out double segundos)
        {
            double aux = System.Math.Abs(coord);

            grados = (int)System.Math.Floor(aux);
            minutos = (int)System.Math.Floor(((aux - grados) * 60));
            segundos = ((aux - grados) * 60 - minutos) * 60;
        }

        #endregion

        #region Helper Classes

        /// <summary>
        /// One queued map: the area to print, its canvas box in millimeters, page index, canvas
        /// name, visualization configuration, grid settings and optional geometries and clips.
        /// </summary>
        public class MapView
        {
            public MapView(BoxEntity area, IntBox view, int page, string canvasName, object viewCfg)
            {
                Area = area;
                View = view;
                Page = page;
                CanvasName = canvasName;
                VisCfg = viewCfg;
            }

            public string CanvasName { get; private set; }
            /// <summary>
            /// Set from the template canvas when queued and replaced with the rendered page index
            /// during RenderTemplate.
            /// </summary>
            public int Page { get; set; }
            public BoxEntity Area { get; private set; }
            /// <summary>
            /// Canvas bounds in whole millimeters; RenderTemplate moves it to the rendered position
            /// while keeping its size.
            /// </summary>
            public IntBox View { get; set; }
            public object VisCfg { get; private set; }
            public IList<PdfLabel> CoorXs { get; set; }
            public IList<PdfLabel> CoorYs { get; set; }
            public Font GridFont { get; set; }
            public HighlightedLine GridLine { get; set; }
            public int GridMaxDivX { get; set; }
            public int GridMaxDivY { get; set; }
            public bool GridShowLonLat { get; set; }

            /// <summary>
            /// Scale follows the same formula as GetScale: area width over view width times 1000.
            /// </summary>
            public CanvasInfo GetInfo()
            {
                return new CanvasInfo(Area.Width/View.Width*1000,
                                      Area.SRID,
                                      Area.XMin, Area.YMin, Area.XMax,
                                      Area.YMax);
            }

            public IList<ZenlaVo.Common.DinaMap.Printing.GeometryCollection> ExternalGeometries { get; set; }
            public DoubleMultiPolygon ClipVectorLayers { get; set; }
            public DoubleMultiPolygon ClipRasterLayers { get; set; }
        }

        /// <summary>
        /// Canvas facts exposed to the template as a data source: scale, SRID, extent corners,
        /// datum text, UTM zone and center point.
        /// </summary>
        public class CanvasInfo
        {
            public double Scale { get; private set; }
            public int Srid { get; private set; }
            public double X1 { get; private set; }
            public double Y1 { get; private set; }
            public double X2 { get; private set; }
            public double Y2 { get; private set; }
            public string Datum { get; private set; }
            public int UtmZone { get; private set; }

            public CanvasInfo(double scale, int srid, double x1, double y1, double x2, double y2)
            {
                this.Scale = scale;
                Srid = srid;
                X1 = x1;
                Y1 = y1;
                X2 = x2;
                Y2 = y2;

                SridInfo info = new SridInfo(srid);
                this.UtmZone = info.UtmZone;
                // The datum is the text of SridInfo's string form up to its first slash, or the
                // whole text when there is none.
                this.Datum = info.ToString().Split(new string[] {"/"}, StringSplitOptions.None)[0];
            }

            /// <summary>
            /// Center values are the midpoints of the corners: X1 100 and X2 300 give Xc 200.
            /// </summary>
            public double Xc
            {
                get { return X1 + ((X2 - X1)/2); } 
            }
            public double Yc
            {
                get { return Y1 + ((Y2 - Y1)/2); }
            }
        }

        #endregion
    }
}
