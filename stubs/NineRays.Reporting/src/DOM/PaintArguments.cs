// Stand-in for the NineRays report engine's paint arguments (the engine is not served).
using System.Drawing;
using NineRays.Basics.Drawing;

namespace NineRays.Reporting.DOM
{
    /// <summary>What a control paints on: a Graphics in report pixels with the control's origin at
    /// (0, 0), the area to repaint (empty: all) and whether the designer is drawing.</summary>
    public class PaintArguments
    {
        public PaintArguments(Graphics graphics, VectorRect clipRect, bool designMode)
        {
            Graphics = graphics;
            ClipRect = clipRect;
            DesignMode = designMode;
        }

        public Graphics Graphics { get; private set; }

        public VectorRect ClipRect { get; private set; }

        public bool DesignMode { get; private set; }
    }
}
