/*
 * Layer painter contract with BeginPaint and EndPaint events carrying LayerPainterEventArgs, and
 * calls that clear, redraw, move and draw the current bitmap. StartDrawing and ContinueDrawing
 * take raster layers and return an int, the same type as the drawID that DrawVectorData and
 * DrawRasterData take and that CurrentDrawingID exposes.
 */
using System;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface ILayerPainter:IDisposable
    {
        #region propiedades

        event EventHandler<LayerPainterEventArgs> BeginPaint, EndPaint;

        bool DrawSelectionOnRedraw { get; set; }

        #endregion

        #region operaciones

        void Clear();
        void RedrawCurrentBitmap();
        void MoveCurrentBitmap(int x, int y);
        void DrawCurrentBitmap(int x, int y, int width, int height);

        int CurrentDrawingID{ get; }
        int StartDrawing(VisualRasterLayer[] layers);
        int ContinueDrawing(VisualRasterLayer[] layers);

        void DrawVectorData(int drawID, VisualVectorLayerGeometries[] layerGeometries);
        void DrawRasterData(int drawID, RasterData[] data);

        #endregion
    }
}
