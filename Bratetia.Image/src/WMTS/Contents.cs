/*
 * Groups the layers and tile matrix sets of a capabilities document. Because XmlElement is placed
 * on each list, the serializer fills it from Layer and TileMatrixSet elements repeated directly
 * under Contents, with no wrapping element. Both lists are null on a Contents made with new until
 * they are set.
 */
namespace Bratetia.Image.WMTS
{
    public class Contents
    {
        private System.Collections.Generic.List<Layer> layerItemsField;
        private System.Collections.Generic.List<TileMatrixSet> tileMatrixSetItemsField;

        [System.Xml.Serialization.XmlElement("Layer")]
        public System.Collections.Generic.List<Layer> LayerItems
        {
            get
            {
                return this.layerItemsField;
            }
            set
            {
                this.layerItemsField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("TileMatrixSet")]
        public System.Collections.Generic.List<TileMatrixSet> TileMatrixSetItems
        {
            get
            {
                return this.tileMatrixSetItemsField;
            }
            set
            {
                this.tileMatrixSetItemsField = value;
            }
        }
    }
}
