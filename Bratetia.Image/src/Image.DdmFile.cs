using Bratetia.Data;
using Bratetia.DNecw;
using Bratetia.Geometry;

namespace Bratetia.Image
{
    public partial class Image
    {

        /// <summary>
        /// Estructura que registra el tema con información sobre la imagen.
        /// </summary>
        private DdmFile ddmFile = new DdmFile();

    }
}
