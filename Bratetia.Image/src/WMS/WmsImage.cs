/*
 * Holds one WMS layer choice as a name and a transparency flag, edited in the property grid under
 * "Atributos" and shown in lists by its name.
 */
using System.ComponentModel;
using Bratetia.Globalization;

namespace Bratetia.Image.WMS
{
    /// <summary>
    /// A layer of a WMS server selected as an image.
    /// </summary>
    public class WmsImage : GlobalizedObject
    {
        private string name = "";
        private bool transparent;

        [Browsable(true), Category("Atributos"), DisplayName("1 - Nombre"), Description("Nombre de la capa WMS")]
        public string Name
        {
            get { return name; }
            // Leading and trailing blanks are dropped on every set, so the stored name never
            // starts or ends with white space.
            set { name = value.Trim(); }
        }

        [Browsable(true), Category("Atributos"), DisplayName("2 - Transparente"), Description("Pedir la imagen con fondo transparente")]
        public bool Transparent
        {
            get { return transparent; }
            set { transparent = value; }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
