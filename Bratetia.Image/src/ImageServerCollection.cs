/*
 * A list of image servers for collection editing, where each new entry is a blank ImageServer.
 */
using System.Collections;
using System.ComponentModel;
using Bratetia.SimpleControls;

namespace Bratetia.Image
{
    /// <summary>Remote image servers of the configuration.</summary>
    public class ImageServerCollection : CollectionBase, IEditableCollection
    {
        /// <summary>
        /// Hidden from the property grid.
        /// </summary>
        [Browsable(false)]
        public string Caption
        {
            get { return "Imágenes Remotas"; }
        }

        public object[] SelectItems(object sender)
        {
            // sender is not used.
            return new object[] { new ImageServer() };
        }
    }
}
