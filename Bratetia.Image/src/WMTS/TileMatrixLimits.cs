/*
 * Holds the range of tile rows and columns allowed in one tile matrix, naming that matrix by the
 * text of its TileMatrix element. TileMatrixLimitsCollection compares against that name to find an
 * entry. The four bounds are parsed as int and stay 0 when their element is missing. Nothing
 * checks that a minimum is at most its maximum or that the named matrix exists.
 */
using System.Xml.Serialization;

namespace Bratetia.Image.WMTS
{
    public class TileMatrixLimits
    {
        private string tileMatrixField;
        private int minTileRowField;
        private int maxTileRowField;
        private int minTileColField;
        private int maxTileColField;
        public TileMatrixLimits() { }
        [System.Xml.Serialization.XmlElement("TileMatrix")]
        public string TileMatrix
        {
            get
            {
                return this.tileMatrixField;
            }
            set
            {
                this.tileMatrixField = value;
            }
        }
        /// <summary>
        /// Rows and columns are tile indices counted inclusively, as in WMTS, so MinTileRow 2 with
        /// MaxTileRow 5 spans four rows.
        /// </summary>
        [System.Xml.Serialization.XmlElement("MinTileRow")]
        public int MinTileRow
        {
            get
            {
                return this.minTileRowField;
            }
            set
            {
                this.minTileRowField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("MaxTileRow")]
        public int MaxTileRow
        {
            get
            {
                return this.maxTileRowField;
            }
            set
            {
                this.maxTileRowField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("MinTileCol")]
        public int MinTileCol
        {
            get
            {
                return this.minTileColField;
            }
            set
            {
                this.minTileColField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("MaxTileCol")]
        public int MaxTileCol
        {
            get
            {
                return this.maxTileColField;
            }
            set
            {
                this.maxTileColField = value;
            }
        }
    }
}
