/*
 * Holds what GpsServerProvider.LoadSettings reads: a server address and a list of layer metadata,
 * serialized with each list entry as a Metadata element.
 */
using System.Collections.Generic;

using System.Xml.Serialization;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Vector.StdLocalGPXSource
{
	public class GpsServerProviderSettings : ProviderSettings<GpsServerProviderSettings.InnerSettings>
	{
		public class InnerSettings
		{
		    /// <summary>
		    /// The list starts empty so that LoadSettings can iterate it even when no metadata was
		    /// stored.
		    /// </summary>
		    public InnerSettings()
	        {
			    Metadatas = new List<LayerMetadata>();
			}
			
			public string Url { get; set; }
		    [XmlArrayItem("Metadata")]
		    public List<LayerMetadata> Metadatas { get;  set; }
		}
	}   
}
