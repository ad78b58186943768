// Clase para generar valores para las claves de las tablas nuevas

using System.Threading;
using Bratetia.Data;

namespace Bratetia.DataModel
{
    public class KeyGenerator
    {
        private static long newKeyValue;

        public static long NewKeyValue()
        {
            // Keys count down from -1 and are atomic across threads, so they never clash with
            // stored positive keys.
            return Interlocked.Decrement(ref newKeyValue);
        }
    }
}
