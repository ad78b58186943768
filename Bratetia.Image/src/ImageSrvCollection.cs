/*
 * A list of a server's images for collection editing, where each new entry is a blank ImageSrv.
 */
using System.Collections;
using System.ComponentModel;
using Bratetia.SimpleControls;

namespace Bratetia.Image
{
    /// <summary>Images of a remote image server.</summary>
    public class ImageSrvCollection : CollectionBase, IEditableCollection
    {
        [Browsable(false)]
        public string Caption
        {
            get { return "Imágenes del servidor"; }
        }

        public object[] SelectItems(object sender)
        {
            // sender is not used, and one new item is returned each time.
            return new object[] { new ImageSrv() };
        }
    }
}
