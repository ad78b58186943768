// Stand-in for the .NET wrapper over the ECW decoder library (NCSEcw.dll, native, not available
// here): no ECW/JPEG 2000 file can be opened, the constructor says so; the pool bookkeeping
// members (URL, UserCount, Close, Dispose) work as the callers expect.
using System;

namespace Bratetia.DNecw
{
    public class EcwNet : IDisposable
    {
        public EcwNet(string url)
        {
            URL = url;
            throw new NotSupportedException("No se puede abrir '" + url + "': la biblioteca de ECW no está disponible.");
        }

        public string URL { get; private set; }
        public int UserCount { get; set; }
        public double X1 { get; private set; }
        public double Y1 { get; private set; }
        public double X2 { get; private set; }
        public double Y2 { get; private set; }
        public string Proyeccion { get; private set; }

        public void Close(bool freeCache)
        {
        }

        public void Dispose()
        {
            Close(true);
        }
    }
}
