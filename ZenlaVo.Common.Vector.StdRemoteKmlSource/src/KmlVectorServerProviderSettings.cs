/*
 * Holds the XML-serialized settings for a remote vector provider, which are the server URLs and
 * the layer metadata, wrapped by the generic provider settings base.
 */
using System;
using System.Collections.Generic;

using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Vector.StdRemoteKmlSource
{
    public class KmlVectorServerProviderSettings:ProviderSettings<KmlVectorServerProviderSettings.InnerSettings>
    {
        public class InnerSettings
        { 
            /// <summary>
            /// Each URL is written as its own repeated Url element, with no wrapping element.
            /// </summary>
            [XmlElement("Url")]
            public String[] Url { get; set; }

            [XmlArrayItem("Metadata")]
            public List<LayerMetadata> Metadatas { get; set; }

            public InnerSettings()
            {
                Metadatas = new List<LayerMetadata>();
            }
        }
    }
}
