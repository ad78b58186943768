/*
 * Describes one zoom level of a tile matrix set. The identifier, scale denominator and top-left
 * corner are kept as raw text, and the tile and matrix sizes are parsed as long integers. PixSize
 * turns the scale denominator into the ground size of one pixel, which TileMatrixSet uses as the
 * sort key for its levels. Nothing is cached, so the text is parsed again on every PixSize read.
 */
using System.Xml.Serialization;

namespace Bratetia.Image.WMTS
{
    public class TileMatrix
    {
        private string identifierField;
        private string scaleDenominatorField;
        /// <summary>
        /// Kept as the raw element text; unlike the BoundingBox corners, nothing here splits it
        /// into numbers.
        /// </summary>
        private string topLeftCornerField;
        private long tileWidthField;
        private long tileHeightField;
        private long matrixWidthField;
        private long matrixHeightField;
        public TileMatrix() { }
        [System.Xml.Serialization.XmlElement("Identifier")]
        public string Identifier
        {
            get
            {
                return this.identifierField;
            }
            set
            {
                this.identifierField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("ScaleDenominator")]
        public string ScaleDenominator
        {
            get
            {
                return this.scaleDenominatorField;
            }
            set
            {
                this.scaleDenominatorField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("TopLeftCorner")]
        public string TopLeftCorner
        {
            get
            {
                return this.topLeftCornerField;
            }
            set
            {
                this.topLeftCornerField = value;
            }
        }
        /// <summary>
        /// TileWidth and TileHeight are tile sizes in pixels, and MatrixWidth and MatrixHeight are
        /// counts of tiles across and down, as in the WMTS schema. A missing element leaves 0.
        /// </summary>
        [System.Xml.Serialization.XmlElement("TileWidth")]
        public long TileWidth
        {
            get
            {
                return this.tileWidthField;
            }
            set
            {
                this.tileWidthField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("TileHeight")]
        public long TileHeight
        {
            get
            {
                return this.tileHeightField;
            }
            set
            {
                this.tileHeightField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("MatrixWidth")]
        public long MatrixWidth
        {
            get
            {
                return this.matrixWidthField;
            }
            set
            {
                this.matrixWidthField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("MatrixHeight")]
        public long MatrixHeight
        {
            get
            {
                return this.matrixHeightField;
            }
            set
            {
                this.matrixHeightField = value;
            }
        }
        /// <summary>
        /// Applies the 0.28 mm standard rendering pixel of WMTS. After the Replace call, the text
        /// is parsed with the invariant culture, so a denominator of 1000 gives 1000 × 0.28 × 0.001
        /// = 0.28 m per pixel. A null ScaleDenominator, or text that is still not a number after
        /// the Replace call, makes the getter throw.
        /// </summary>
        public double PixSize
        {
            get
            {
                //diapo = 0.28 mm
                var sScaleDenominator = ScaleDenominator.Replace(Metadata.StringTable.bp(2460), Metadata.StringTable.bp(411));
                var ScaleDenominatorInt = System.Convert.ToDouble(sScaleDenominator, System.Globalization.CultureInfo.InvariantCulture);
                return ScaleDenominatorInt * 0.28 * 0.001; // en metros
            }
        }
    }
}
