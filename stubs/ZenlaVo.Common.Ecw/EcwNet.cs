// Stand-in for EcwNet, the ECW/JPEG 2000 decoder wrapper over the ECW SDK (native, can't be had here):
// opening an image always fails, saying so.
using System;
using System.Drawing;
using System.IO;

namespace ZenlaVo.Common.Ecw
{
    public class EcwNet : IDisposable
    {
        public EcwNet(string imageFile)
        {
            throw new NotSupportedException(String.Format("No se puede abrir '{0}': el SDK de ECW/JPEG 2000 no está disponible.", imageFile));
        }

        public void Draw(Graphics g, double x1, double y1, double x2, double y2, int width, int height)
        {
        }

        public void Dispose()
        {
        }
    }
}
