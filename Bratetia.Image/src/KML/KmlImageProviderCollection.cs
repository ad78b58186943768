using System.Collections;
using System.ComponentModel;
using Bratetia.SimpleControls;

namespace Bratetia.Image.KML
{
    /// <summary>KML servers of the configuration.</summary>
    public class KmlImageProviderCollection : CollectionBase, IEditableCollection
    {
        [Browsable(false)]
        public string Caption
        {
            get { return "Imágenes KML"; }
        }

        /// <summary>
        /// sender is the ImageConfiguration; the new provider gets its DataConfig.
        /// </summary>
        public object[] SelectItems(object sender)
        {
            KmlImageProvider provider = new KmlImageProvider();
            provider.dataConfig = ((ImageConfiguration)sender).DataConfig;
            return new object[] { provider };
        }
    }
}
