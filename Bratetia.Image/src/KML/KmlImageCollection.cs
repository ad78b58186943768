using System.Collections;
using System.ComponentModel;
using Bratetia.SimpleControls;

namespace Bratetia.Image.KML
{
    /// <summary>
    /// Layers of a KML server selected as images; a new one is named in the grid.
    /// </summary>
    public class KmlImageCollection : CollectionBase, IEditableCollection
    {
        [Browsable(false)]
        public string Caption
        {
            get { return "Imágenes KML"; }
        }

        public object[] SelectItems(object sender)
        {
            return new object[] { new KmlImage() };
        }
    }
}
