using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Common.WinControls
{
   /// <summary>
   /// Progress window for long work done on the UI thread: the caller shows it, reports each step
   /// with SendMessage and stops when Cancelled turns true; disposing it closes the window.
   /// </summary>
   public class FormProgress : Form
   {
      private readonly Label labelMessage;

      public FormProgress()
      {
         labelMessage = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true, Padding = new Padding(8) };
         Button buttonCancel = new Button { Text = "Cancelar", Dock = DockStyle.Bottom };
         buttonCancel.Click += delegate { Cancelled = true; };
         Controls.Add(labelMessage);
         Controls.Add(buttonCancel);
         ClientSize = new Size(360, 90);
         FormBorderStyle = FormBorderStyle.FixedDialog;
         ControlBox = false;
         ShowInTaskbar = false;
         StartPosition = FormStartPosition.CenterScreen;
      }

      /// <summary>
      /// True once the user has pressed Cancelar.
      /// </summary>
      public bool Cancelled { get; private set; }

      /// <summary>
      /// Shows the message and handles the pending window messages, so the window repaints and a
      /// press of Cancelar is seen while the caller keeps the UI thread busy.
      /// </summary>
      public void SendMessage(string message)
      {
         labelMessage.Text = message;
         labelMessage.Refresh();
         Application.DoEvents();
      }
   }
}
