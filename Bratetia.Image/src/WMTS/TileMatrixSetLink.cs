/*
 * Ties a layer to tile matrix sets. ItemsTileMatrixSet keeps the text of each TileMatrixSet child
 * as a plain identifier string, not a TileMatrixSet object, for comparison with
 * TileMatrixSet.Identifier. TileMatrixSetLimits, which is null when its element is missing,
 * narrows the tiles usable in each matrix.
 */
namespace Bratetia.Image.WMTS
{
    public class TileMatrixSetLink
    {
        private System.Collections.Generic.List<string> tileMatrixSetField;
        private TileMatrixSetLimits tileMatrixSetLimitsField;
        public TileMatrixSetLink() { }
        [System.Xml.Serialization.XmlElement("TileMatrixSet")]
        public System.Collections.Generic.List<string> ItemsTileMatrixSet
        {
            get
            {
                return this.tileMatrixSetField;
            }
            set
            {
                this.tileMatrixSetField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("TileMatrixSetLimits")]
        public TileMatrixSetLimits TileMatrixSetLimits
        {
            get
            {
                return this.tileMatrixSetLimitsField;
            }
            set
            {
                this.tileMatrixSetLimitsField = value;
            }
        }
    }
}
