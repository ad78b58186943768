/*
 * Marks a rectangle over a control with a DragForm drawn in the active-caption color at half
 * opacity. The form is created with empty bounds and is not shown at first. AddFrame clips the
 * rectangle to the control's client area, moves the form there and shows it. Display repositions
 * it, and Dispose closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Common.WinControls
{
   public class TransparentFrame : IDisposable
   {
      private readonly Control ctl;
      private DragForm dragForm;
      public Rectangle Rectangle { get; private set; }

      public TransparentFrame(Control ctl, Rectangle rect)
      {
         this.ctl = ctl;
         Rectangle = rect;
         dragForm = new DragForm
                       {
                          BackColor = SystemColors.ActiveCaption,
                          Opacity = 0.5,
                          Bounds = Rectangle.Empty
                       };
      }
      public void AddFrame(Rectangle rect)
      {
         // This compares the new, unclipped rectangle with the stored rectangle, which has already
         // been clipped.
         if (Rectangle == rect) return;
         // Clipping to the client area keeps the overlay inside the control. A rectangle entirely
         // outside the control becomes empty.
         rect.Intersect(ctl.ClientRectangle);
         Rectangle = rect;
         dragForm.Bounds = ctl.RectangleToScreen(rect);
         // The form is shown on the first AddFrame only; later calls just move it.
         if (!dragForm.Visible)
            dragForm.Show(false);
      }
      public void Dispose()
      {
         if (dragForm != null)
         {
            dragForm.Close();
            dragForm = null;
         }
      }
      /// <summary>
      /// Reapplies the stored rectangle in screen coordinates, for example after the control itself
      /// has moved on screen.
      /// </summary>
      public void Display()
      {
         dragForm.Bounds = ctl.RectangleToScreen(Rectangle);
      }
   }
}
