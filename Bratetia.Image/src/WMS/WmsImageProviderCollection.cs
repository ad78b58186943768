using System.Collections;
using System.ComponentModel;
using Bratetia.SimpleControls;

namespace Bratetia.Image.WMS
{
    /// <summary>WMS servers of the configuration.</summary>
    public class WmsImageProviderCollection : CollectionBase, IEditableCollection
    {
        [Browsable(false)]
        public string Caption
        {
            get { return "Imágenes WMS"; }
        }

        /// <summary>
        /// sender is the ImageConfiguration; the new provider gets its DataConfig.
        /// </summary>
        public object[] SelectItems(object sender)
        {
            WmsImageProvider provider = new WmsImageProvider();
            provider.dataConfiguration = ((ImageConfiguration)sender).DataConfig;
            return new object[] { provider };
        }
    }
}
