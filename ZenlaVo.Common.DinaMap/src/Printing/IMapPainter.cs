/*
 * Declares two printing contracts. IMapPainter takes areas as BoxEntity and views as IntBox or as
 * a width and height, and returns overlay tiles, layer lists, geometries, images, computed areas
 * and grid labels. It also holds settable external geometries and clip polygons. IPrintDocument is
 * built from a template, named views, data entries and line graphs, and it exposes a thumbnail, a
 * PDF file name and its IMapPainter.
 */
using System;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Printing
{
    public interface IMapPainter
    {
        /// <summary>
        /// Takes a tile width and height along with the area and view, and returns a list of
        /// AreaViewPair.
        /// </summary>
        System.Collections.Generic.IList<AreaViewPair> GetOverlay(BoxEntity area, IntBox view, int tileWidth, int tileHeight);
        void SetVisualization(object visualizationSettings);

        Common.DinaMap.DocumentModel.VisualVectorLayer[] GetVectorLayers();
        Common.DinaMap.DocumentModel.VisualRasterLayer[] GetRasterLayers();

        System.Collections.Generic.List<IGeometryEntity> GetGeometries(int width, int height, BoxEntity area, Common.DinaMap.DocumentModel.VisualVectorLayer layer);
        void ReadVisualizationGeometries(BoxEntity area, IntBox viewBox);
        void ClearHighlightItems();
        void AddHighlightItems(Common.DinaMap.DocumentModel.VectorLayer layer, System.Collections.Generic.IEnumerable<IGeometryEntity> entities, Common.DinaMap.Preferences.DrawingToolPreferences preferences);

        /// <summary>
        /// Takes a minimum scale, a scale step and a margin besides the area and view, and returns
        /// a new BoxEntity.
        /// </summary>
        BoxEntity CalculateArea(int srid, BoxEntity area, IntBox view, double minScale, double stepScale, int margin);

        /// <summary>
        /// Takes a fixed scale through scaleFix in place of a minimum scale and a step.
        /// </summary>
        BoxEntity CalculateAreaWithScale(double scaleFix, int srid, BoxEntity area, IntBox view, int margin);

        /// <summary>
        /// Returns two label lists through out parameters, one for X and one for Y, given maxDivX
        /// and maxDivY.
        /// </summary>
        void CalculateGrid(BoxEntity area, IntBox view, int maxDivX, int maxDivY, out System.Collections.Generic.IList<PdfLabel> utmXs, out System.Collections.Generic.IList<PdfLabel> utmYs);

        object GetImage(int width, int height, BoxEntity area);
        object GetImage(int width, int height, BoxEntity area, Common.DinaMap.DocumentModel.VisualRasterLayer layer);

        System.Collections.Generic.IList<GeometryCollection> ExternalGeometries { get; set; }

        /// <summary>
        /// Vector and raster layers have separate settable clip multipolygons.
        /// </summary>
        DoubleMultiPolygon ClipVectorLayers { get; set; }
        DoubleMultiPolygon ClipRasterLayers { get; set; }

        System.Collections.Generic.IList<DoublePoint> Utm2Geo(int utmSrid, System.Collections.Generic.IList<DoublePoint> points);
    }

}

namespace ZenlaVo.Common.DinaMap.Printing
{
    public interface IPrintDocument : IDisposable
    {
        object Thumbnail { get; }

        void AddPages(string templateFile);

        System.Collections.Generic.IList<string> Views { get; }
        /// <summary>
        /// For a view name, ViewCfg returns a string and Datum returns an int.
        /// </summary>
        string ViewCfg(string view);
        int Datum(string view);

        void InsertData(string name, object value);
        void ClearData();
        object GetData(string name);

        /// <summary>
        /// Four InsertView overloads: a plain one, one with a scale, and both again with external
        /// geometries and vector and raster clip polygons.
        /// </summary>
        void InsertView(string name, BoxEntity boxEntity, object viewCfg, int srid);
        void InsertView(string name, BoxEntity area, object viewCfg, int srid, double scale);

        void InsertView(string name, BoxEntity boxEntity, object viewCfg, int srid, System.Collections.Generic.IList<GeometryCollection> externalGeometries, DoubleMultiPolygon clipVectorLayers, DoubleMultiPolygon clipRasterLayers);
        void InsertView(string name, BoxEntity boxEntity, object viewCfg, int srid, double scale, System.Collections.Generic.IList<GeometryCollection> externalGeometries, DoubleMultiPolygon clipVectorLayers, DoubleMultiPolygon clipRasterLayers);

        void InsertLineGraph(string name, string axisX, string axisY, string values);

        void Close();

        string PdfFile { get; }

        IMapPainter MapPainter { get; }

        // Por culpa de un bug en la impresión libreOffice
        // a partir de la segunda página las imágenes no están "dentro"
        // usando este método no creamos las imágenes
        void CloseWithoutImages();
    }
}
