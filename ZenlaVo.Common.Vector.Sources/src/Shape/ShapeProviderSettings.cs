/*
 * Settings for a shape provider: source paths, per-layer metadata and a read-only flag, carried
 * through the generic ProviderSettings wrapper and serialized as XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Vector.Sources.Shape
{
    public class ShapeProviderInnerSettings
    {
        [XmlArrayItem("Path")]
        public List<string> Paths { get; set; }
        [XmlArrayItem("Metadata")]
        public List<LayerMetadata> Metadatas { get; set; }
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them directly.
        /// </summary>
        public ShapeProviderInnerSettings()
        {
            Paths = new List<string>();
            Metadatas = new List<LayerMetadata>();
        }
    }

    public class ShapeProviderSettings : ProviderSettings<ShapeProviderInnerSettings>
    {
    }
}
