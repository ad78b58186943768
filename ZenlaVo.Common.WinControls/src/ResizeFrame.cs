/*
 * Draws a dashed white rubber-band rectangle over a control, in screen coordinates. Each
 * reversible frame is erased by drawing it again. The constructor draws the first frame, AddFrame
 * erases the old one and draws the new one, and Terminate erases the last.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ZenlaVo.Common.WinControls
{
   // funguje na každý control se stejnou syntaxí
   public class ResizeFrame
   {
      private readonly Control ctl;
      public Rectangle Rectangle { get; private set; }

      public ResizeFrame(Control ctl, Rectangle rect)
      {
         this.ctl = ctl;
         Rectangle = rect;
         DrawReversibleFrame();
      }
      public void AddFrame(Rectangle rect)
      {
         // An unchanged rectangle returns early, because redrawing the same frame twice would
         // leave it erased.
         if (Rectangle == rect) return;
         DrawReversibleFrame();
         Rectangle = rect;
         DrawReversibleFrame();
      }
      public void Terminate()
      {
         DrawReversibleFrame();
      }

      void DrawReversibleFrame()
      {
         ControlPaint.DrawReversibleFrame(ctl.RectangleToScreen(Rectangle), Color.White, FrameStyle.Dashed);
      }
   }
}
