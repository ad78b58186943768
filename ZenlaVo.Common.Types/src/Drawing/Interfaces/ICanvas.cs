/*
 * A disposable drawing surface of fixed pixel Width and Height. SetTransformation takes a
 * data-space box, TrfX and TrfY turn double coordinates into float positions, and the Draw methods
 * render boxes, polygons and lines with the current DrawingTool.
 */
using System;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Drawing.Interfaces
{
    public interface ICanvas : IDisposable
    {
        int Width { get; }
        int Height { get; }

        DrawingTool DrawingTool { get; set; }

        void SetBackColor(DrawingColor color);
        void DrawBox(DoubleBox box);
        float TrfX(double x);
        float TrfY(double y);
        void DrawPolygon(DoublePolygon polygon);
        void SetTransformation(DoubleBox dataBox);
        void DrawLine(DoubleLine line);
    }
}
