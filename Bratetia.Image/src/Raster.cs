using System.ComponentModel;
using Bratetia.Geometry;
using Bratetia.Globalization;

namespace Bratetia.Image
{
    /// <summary>
    /// One raster file of a local image: its path, extent (UTM X1, Y1, X2, Y2), UTM zone and the
    /// guide-map key it is clipped by.
    /// </summary>
    public class Raster : GlobalizedObject
    {
        private string name = "";
        private string pathName = "";
        private double[] xBox = new double[4];
        private short utmZone = 30;
        private string indexAtribValue = "";

        [Browsable(true), Category("Atributos"), DisplayName("1 - Nombre"), Description("Nombre del fichero raster")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [Browsable(true), Category("Atributos"), DisplayName("2 - Ruta"), Description("Ruta del fichero raster")]
        public string PathName
        {
            get { return pathName; }
            set { pathName = value; }
        }

        [Browsable(true), Category("Atributos"), DisplayName("3 - Huso"), Description("Huso UTM del raster")]
        public short UtmZone
        {
            get { return utmZone; }
            set { utmZone = value; }
        }

        [Browsable(false)]
        public double[] XBox
        {
            get { return xBox; }
            set { xBox = value; }
        }

        [Browsable(true), ReadOnly(true), Category("Recortes"), DisplayName("Valor Guía"), Description("Valor del atributo guía que asocia el raster con su recinto de recorte")]
        public string IndexAtribValue
        {
            get { return indexAtribValue; }
            set { indexAtribValue = value; }
        }

        /// <summary>Extent of the raster in UTM coordinates of its zone.</summary>
        public XBox Box()
        {
            return new XBox(xBox[0], xBox[1], xBox[2], xBox[3]);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
