using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Common.DinaMap.WinApp
{
    // Represents the splash screen type.
    public interface ISplash : IDisposable
    {

        // The image dislayed by the splash screen.
        System.Drawing.Image Image { get; set; }

        // Shows.
        void Show();

        // Sets the status/progress message.
        void SetStatus(string msg);

        // Closes.
        void Close();
    }


}
