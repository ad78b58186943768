/*
 * Holds one published image's name and information layer, both upper-cased and trimmed when set.
 */
using System.ComponentModel;
using Bratetia.Globalization;

namespace Bratetia.Image
{
    /// <summary>
    /// An image published by a remote image server, and the layer holding information about it.
    /// </summary>
    public class ImageSrv : GlobalizedObject
    {
        private string name = "";
        private string layerInfo = "";

        [Browsable(true), Category("Atributos"), DisplayName("1 - Nombre"), Description("Nombre de la imagen en el servidor")]
        public string Name
        {
            get { return name; }
            // Setting null throws, since ToUpper is called on the value; the same holds for
            // LayerInfo.
            set { name = value.ToUpper().Trim(); }
        }

        [Browsable(true), Category("Información"), DisplayName("2 - Capa Información"), Description("Capa que contiene información sobre la imagen.")]
        [TypeConverter(typeof(Bratetia.AliasManager.AliasComboEditor))]
        public string LayerInfo
        {
            get { return layerInfo; }
            set { layerInfo = value.ToUpper().Trim(); }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
