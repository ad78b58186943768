/*
 * Wraps the TileMatrixLimits elements of one link in a TileMatrixLimitsCollection, so callers can
 * look limits up by matrix name through its string indexer.
 */
namespace Bratetia.Image.WMTS
{
    public class TileMatrixSetLimits
    {
        private TileMatrixLimitsCollection tileMatrixLimitsField;
        public TileMatrixSetLimits() { }
        [System.Xml.Serialization.XmlElement("TileMatrixLimits")]
        public TileMatrixLimitsCollection TileMatrixLimits
        {
            get
            {
                return this.tileMatrixLimitsField;
            }
            set
            {
                this.tileMatrixLimitsField = value;
            }
        }
    }
}
