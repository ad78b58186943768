using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Common.WinControls
{
   /// <summary>
   /// Borderless overlay form placed in screen coordinates over a dragged area (see
   /// TransparentFrame); it stays out of the task bar and can be shown without taking the focus.
   /// </summary>
   public class DragForm : Form
   {
      private bool activateOnShow = true;

      public DragForm()
      {
         FormBorderStyle = FormBorderStyle.None;
         ShowInTaskbar = false;
         StartPosition = FormStartPosition.Manual;
         TopMost = true;
      }

      protected override bool ShowWithoutActivation
      {
         get { return !activateOnShow; }
      }

      /// <summary>
      /// Shows the overlay; with activate false the window that has the focus keeps it.
      /// </summary>
      public void Show(bool activate)
      {
         activateOnShow = activate;
         Show();
      }
   }
}
