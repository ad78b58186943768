/*
 * Describes one catalog layer, serializable both as XML and by data contract, with its spatial
 * reference IDs, attributes, optional extent and descriptions. InternalName is left out of both
 * serializers and falls back to LayerName, so name lookups in the catalog match LayerName unless
 * an internal name has been set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.GeoTilesService.Catalog
{    
    [DataContract]
    public class LayerCatalog
    {
        private string _internalName;

        public LayerCatalog()
        {
            // Defaults for a layer built in code: empty SRID and attribute lists and no geometry
            // type.
            SRID = new List<int>();
            Attribute = new List<AttributeCatalog>();
            GeometryType = GeometryType.None;
        }

        [DataMember]
        public string LayerName { get; set; }

        [DataMember]
        [XmlElement("SRID")]
        public List<int> SRID { get; set; }

        [DataMember]
        public int LevelOfDetail { get; set; }        

        [DataMember]
        public LayerType LayerType { get; set; }

        [DataMember]
        public GeometryType GeometryType { get; set; }

        [DataMember]
        [XmlElement("Attribute")]
        public List<AttributeCatalog> Attribute { get; set; }

        [DataMember]
        [XmlElement("Extension")]
        public LayerExtension Extension { get; set; }

        [DataMember]
        public string ShortLayerDescription { get; set; }

        [DataMember]
        public string LongLayerDescription { get; set; }

        [DataMember]
        public string UrlLink { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public string InternalName
        {
            get
            {
                // With no internal name set, LayerName is returned; assigning null restores that
                // fallback.
                return _internalName ?? LayerName;
            }
            set
            {
                _internalName = value;
            }
        }
    }

    /// <summary>
    /// Chooses which GeoTilesServiceCatalog lookup finds a layer.
    /// </summary>
    public enum LayerType
    {
        Raster,
        Vector,
        Grid,
        Query
    }
}
