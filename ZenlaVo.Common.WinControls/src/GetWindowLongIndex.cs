using System.Windows.Forms;

namespace ZenlaVo.Common.WinControls
{
   // zásahy do okenních stylů
   enum GetWindowLongIndex
   {
      /// <summary>
      /// Index values for GetWindowLong: the window style and the extended window style.
      /// </summary>
      GWL_STYLE = (-16),
      GWL_EXSTYLE = (-20)
   }
}
