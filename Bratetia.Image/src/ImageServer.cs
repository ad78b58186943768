/*
 * Holds a remote image server's name, address and published images for editing in a property grid,
 * with ToString giving the name shown in lists.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Bratetia.Globalization;
using Bratetia.SimpleControls;

namespace Bratetia.Image
{
    /// <summary>
    /// A remote image server (IIS) and the images it publishes.
    /// </summary>
    public class ImageServer : GlobalizedObject
    {
        private string name = "";
        private string serverUrl = "";
        private ImageSrvCollection imagesSrv = new ImageSrvCollection();

        /// <summary>
        /// The numbered display names set the order of the properties in the grid.
        /// </summary>
        [Browsable(true), Category("Atributos"), DisplayName("1 - Nombre"), Description("Nombre asignado al servidor de imágenes")]
        public string Name
        {
            get { return name; }
            // Setting null throws, since Trim is called on the value; the same holds for
            // ServerUrl.
            set { name = value.Trim(); }
        }

        [Browsable(true), Category("Atributos"), DisplayName("2 - Dirección Url"), Description("Dirección Url del servidor de imágenes")]
        public string ServerUrl
        {
            get { return serverUrl; }
            set { serverUrl = value.Trim(); }
        }

        /// <summary>
        /// The images are edited through CustomCollectionEditor.
        /// </summary>
        [Browsable(true), Category("Atributos"), DisplayName("3 - Imágenes"), Description("Imágenes del servidor"),
        Editor(typeof(CustomCollectionEditor), typeof(UITypeEditor))]
        public ImageSrvCollection ImagesSrv
        {
            get { return imagesSrv; }
            set { imagesSrv = value; }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
