/*
 * Keeps a control's rounded-corner, gradient and border settings and paints its background from
 * them. The owning control creates it with itself and calls PaintBackground when it paints.
 * CreatePath rebuilds the outline from the control's current size on every call, so no geometry is
 * cached.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using System;

namespace ZenlaVo.Common.WinControls
{
   /// <summary>
   /// Bit flags, one per corner; the combined names are shorthands for the common unions.
   /// </summary>
   [Flags]
   public enum CornerCurveMode
   {
      None = 0x0,
      TopLeft = 0x1,
      TopRight = 0x2,
      BottomLeft = 0x4,
      BottomRight = 0x8,
      All = TopLeft | TopRight | BottomLeft | BottomRight,
      TL_TR = TopLeft | TopRight,
      TL_BL = TopLeft | BottomLeft,
      TL_BR = TopLeft | BottomRight,
      TL_TR_BL = TopLeft | TopRight | BottomLeft,
      TL_TR_BR = TopLeft | TopRight | BottomRight,
      TL_BL_BR = TopLeft | BottomLeft | BottomRight,
      TR_BL = TopRight | BottomLeft,
      TR_BR = TopRight | BottomRight,
      TR_BL_BR = TopRight | BottomLeft | BottomRight,
      BL_BR = BottomLeft | BottomRight,
   }

   class RoundedSupport
   {
      /// <summary>
      /// An arc box is twice the radius, so the default gives 16-pixel corner arcs.
      /// </summary>
      internal const int DefaultCurveRadius = 8;

      private readonly Control ctl;
      private CornerCurveMode curveMode;
      private int curveRadius = DefaultCurveRadius;
      private LinearGradientMode linearGradientMode;
      private bool linearGradientUse;
      private Color backColor = SystemColors.Control;
      /// <summary>
      /// With both colors equal by default, enabling the gradient gives a flat fill until
      /// BackColor2 is changed.
      /// </summary>
      private Color backColor2 = SystemColors.Control;
      private BorderStyle borderStyle;
      private int borderWidth = 1;
      private Color borderColor = SystemColors.WindowFrame;

      internal RoundedSupport(Control ctl)
      {
         this.ctl = ctl;
      }
      public CornerCurveMode CurveMode
      {
         get { return curveMode; }
         set { curveMode = value; }
      }
      public int CurveRadius
      {
         get { return curveRadius; }
         set { curveRadius = value; }
      }
      public Color BackColor
      {
         get { return backColor; }
         set { backColor = value; }
      }
      public Color BackColor2
      {
         get { return backColor2; }
         set { backColor2 = value; }
      }
      public LinearGradientMode LinearGradientMode
      {
         get { return linearGradientMode; }
         set { linearGradientMode = value; }
      }
      public bool LinearGradientUse
      {
         get { return linearGradientUse; }
         set { linearGradientUse = value; }
      }
      public BorderStyle BorderStyle
      {
         get { return borderStyle; }
         set { borderStyle = value; }
      }
      public int BorderWidth
      {
         get { return borderWidth; }
         set { borderWidth = value; }
      }
      public Color BorderColor
      {
         get { return borderColor; }
         set { borderColor = value; }
      }
      /// <summary>
      /// Fills the outline with a gradient or a solid color, then draws the border. Nothing is
      /// painted when the control is too small for a path.
      /// </summary>
      internal void PaintBackground(Graphics g)
      {
         // paint control
         g.SmoothingMode = SmoothingMode.AntiAlias;
         g.SmoothingMode = SmoothingMode.HighQuality;

         using (GraphicsPath path = CreatePath())
         {
            if (path == null) return;

            if (linearGradientUse)
            {
               // The gradient spans the whole client rectangle, not just the path's bounds.
               using (Brush brush = new LinearGradientBrush(ctl.ClientRectangle, backColor, backColor2, linearGradientMode))
               {
                  g.FillPath(brush, path);
               }
            }
            else
            {
               using (Brush brush = new SolidBrush(backColor))
               {
                  g.FillPath(brush, path);
               }
            }
            // FixedSingle strokes the rounded outline at BorderWidth. Fixed3D draws a rectangular
            // 3D border that ignores the curves. Any other style draws no border.
            if (borderStyle == BorderStyle.FixedSingle)
            {
               using (Pen pen = new Pen(borderColor, borderWidth))
               {
                  g.DrawPath(pen, path);
               }
            }
            else if (borderStyle == BorderStyle.Fixed3D)
            {
               ControlPaint.DrawBorder3D(g, ctl.ClientRectangle);
            }
         }
      }

      /// <summary>
      /// The caller disposes the returned path. It is null when the control is under 3 pixels wide
      /// or tall.
      /// </summary>
      internal GraphicsPath CreatePath()
      {
         // One less than the size, so the right and bottom edges fall on the last pixel row and
         // column rather than beyond them.
         int w = ctl.Width - 1;
         int h = ctl.Height - 1;

         if (w < 2 || h < 2)
            return null;

         // The arc box is twice the radius, clamped to the control's size. For example, radius 8
         // on a 100x12 control gives 16, then stays 16 against the width and drops to 12 against
         // the height.
         int rad = 2 * curveRadius;
         rad = Math.Min(rad, ctl.Width);
         rad = Math.Min(rad, ctl.Height);

         GraphicsPath path = new GraphicsPath();
         // A corner not selected gets a 1-pixel arc, which looks square. Every corner still adds
         // one arc, and the path joins the arcs with straight edges.
         int ad = (curveMode & CornerCurveMode.TopLeft) == 0 ? 1 : rad;
         // The arcs run clockwise from top-left. For example, with w=99 and rad=16, the top-right
         // arc box starts at x=83 and spans angles 270 to 360.
         path.AddArc(0, 0, ad, ad, 180, 90);
         ad = (curveMode & CornerCurveMode.TopRight) == 0 ? 1 : rad;
         path.AddArc(w - ad, 0, ad, ad, 270, 90);
         ad = (curveMode & CornerCurveMode.BottomRight) == 0 ? 1 : rad;
         path.AddArc(w - ad, h - ad, ad, ad, 0, 90);
         ad = (curveMode & CornerCurveMode.BottomLeft) == 0 ? 1 : rad;
         path.AddArc(0, h - ad, ad, ad, 90, 90);
         // Closes the figure by joining the bottom-left arc back to the start of the top-left arc.
         path.CloseFigure();

         return path;
      }
   }
}
