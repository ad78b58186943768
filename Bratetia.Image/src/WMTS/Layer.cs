/*
 * Describes one layer of the capabilities document: its identifier, the image formats and info
 * formats it offers, its links to tile matrix sets, its resource URL templates, dimensions and
 * styles. The serializer fills each list from repeated child elements of the given name placed
 * directly inside the Layer element. Queryable is the only member that computes anything: it
 * decides from the InfoFormat list whether feature info can be requested.
 */
namespace Bratetia.Image.WMTS
{
    public class Layer
    {
        private string identifierField;
        private System.Collections.Generic.List<string> formatImageItems;
        private System.Collections.Generic.List<string> formatFeautureInfoItems;
        private System.Collections.Generic.List<TileMatrixSetLink> tileMatrixSetLinkField;
        private System.Collections.Generic.List<ResourceURL> resourceURLFieldItems;
        private System.Collections.Generic.List<Dimension> dimensionItems;
        private System.Collections.Generic.List<Style> styleItems;
        public Layer() { }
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
        /// <summary>
        /// Holds the text of each Format element, one entry per element, in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Format")]
        public System.Collections.Generic.List<string> FormatImageItems
        {
            get
            {
                return this.formatImageItems;
            }
            set
            {
                this.formatImageItems = value;
            }
        }
        /// <summary>
        /// Filled from InfoFormat elements, not Format, and this list alone decides Queryable.
        /// </summary>
        [System.Xml.Serialization.XmlElement("InfoFormat")]
        public System.Collections.Generic.List<string> FormatFeautureInfoItems
        {
            get
            {
                return this.formatFeautureInfoItems;
            }
            set
            {
                this.formatFeautureInfoItems = value;
            }
        }
        /// <summary>
        /// Each link names one or more tile matrix sets by identifier string and may limit the rows
        /// and columns used in each matrix.
        /// </summary>
        [System.Xml.Serialization.XmlElement("TileMatrixSetLink")]
        public System.Collections.Generic.List<TileMatrixSetLink> TileMatrixSetLinkField
        {
            get
            {
                return this.tileMatrixSetLinkField;
            }
            set
            {
                this.tileMatrixSetLinkField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("ResourceURL")]
        public System.Collections.Generic.List<ResourceURL> ResourceURLFieldItems
        {
            get
            {
                return this.resourceURLFieldItems;
            }
            set
            {
                this.resourceURLFieldItems = value;
            }
        }
        /// <summary>
        /// Filled only from elements named Dimension.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Dimension")]
        public System.Collections.Generic.List<Dimension> DimensionItems
        {
            get
            {
                return this.dimensionItems;
            }
            set
            {
                this.dimensionItems = value;
            }
        }
        [System.Xml.Serialization.XmlElement("Style")]
        public System.Collections.Generic.List<Style> StyleItems
        {
            get
            {
                return this.styleItems;
            }
            set
            {
                this.styleItems = value;
            }
        }

        /// <summary>
        /// True once at least one InfoFormat entry exists. A null list, as on a Layer made with new
        /// and never given one, makes the getter throw NullReferenceException. The serializer does
        /// not write this property because it has no setter.
        /// </summary>
        public bool Queryable
        {
            get
            {
                return this.FormatFeautureInfoItems.Count > 0;
            }
        }

    }
}
