using System;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using System.Threading;

namespace ValteBex.FlatControls
{
  class ThreadClass
  {
    private int valueChange;
    private FlatScrollBar flatScrollBar;

    public int ValueChange
    {
      get { return valueChange; }
      set { valueChange = value; }
    }

    public FlatScrollBar FlatScrollBar
    {
      get { return flatScrollBar; }
      set { flatScrollBar = value; }
    }

    private delegate void IncrementValueDelegate(int dx);
    
    // This method is called when the thread is started
    public void DoWork()
    {
      // The delegate and its argument array are built once and reused for every marshalled call.
      IncrementValueDelegate incrementValueDelegate = flatScrollBar.IncrementValue;
      object [] args = new object[]{this.valueChange};

      int valueChange = this.valueChange;

      // The first step is followed by a 300 ms pause. After that, arrow steps repeat every 20 ms
      // and track steps every 100 ms.
      int timeout = 300;
      // The loop runs on a worker thread and polls mousePressed, so releasing the mouse ends the
      // repetition on the next pass.
      while (this.FlatScrollBar.mousePressed)
      {
        // Different code depending on where the user pressed on the scrollbar
        // If user pressed a scroll button or the track up/down (left/right)
        ValteBex.BaseControls.Button button3 = this.FlatScrollBar.Button3;
        Rectangle button3Location = Rectangle.Empty;
        FlatScrollBar.Invoke((MethodInvoker)delegate { button3Location = button3.RectangleToScreen(button3.ClientRectangle); });
        Point button3Center = new Point(button3Location.Left + button3Location.Width/2, button3Location.Top + button3Location.Height/2);
        // A step equal to LargeChange means the track was pressed rather than an arrow. In that
        // case repetition stops once the thumb centre has passed the pointer in the scrolling
        // direction.
        if (Math.Abs(valueChange) == flatScrollBar.LargeChange)
        {
          // The thumb has moved past the mouse position,
          // so stop here (don't issue further requests)
          Point cursorPoint = Control.MousePosition;
          if (flatScrollBar.Orientation == Orientation.Horizontal)
          {
            if ((valueChange > 0 && cursorPoint.X < button3Center.X) ||
                (valueChange < 0 && cursorPoint.X > button3Center.X))
            return;
          }
          else
          {
            if ((valueChange > 0 && cursorPoint.Y < button3Center.Y) ||
                (valueChange < 0 && cursorPoint.Y > button3Center.Y))
            return;
          }

        }

        // BeginInvoke moves the value change onto the UI thread without blocking the worker.
        FlatScrollBar.BeginInvoke(incrementValueDelegate, args);
        if (timeout > 0)
          Thread.Sleep(timeout);
        
        // If the user used the arrow buttons
        if (Math.Abs(valueChange) == flatScrollBar.SmallChange)
        {
          // On the second pass, or second called event, make a quicker
          // repetition
          timeout = 20;
        }
        else
        {
          timeout = 100;
        }
      }

    }
  }

  /// <summary>
  /// A horizontal flat scroll bar.
  /// </summary>
  public class FlatHScrollBar : FlatScrollBar
  {
    public FlatHScrollBar()
    {
      Orientation = Orientation.Horizontal;
    }
  }

  /// <summary>
  /// A vertical flat scroll bar.
  /// </summary>
  public class FlatVScrollBar : FlatScrollBar
  {
    public FlatVScrollBar()
    {
      Orientation = Orientation.Vertical;
    }
  }
}
