using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
	/// <summary>
	/// Represents <see cref="VectorProvider"/> settings used by the xml configuration file
	/// </summary>
	[XmlType("VectorProvider")]
	public class VectorProviderSettings
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="VectorProviderSettings"/> class.
		/// </summary>
		public VectorProviderSettings()
		{
			// The collections are created here so that code reading a provider read from XML, or a
			// new one, finds them empty rather than null.
			Properties = new VectorProviderProperties();
			VectorLayers = new List<VectorLayerSettings>();
			TableLayers = new List<TableLayerSettings>();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the service unique identifier.
		/// </summary>
		/// <value>Map Service unique identifier.</value>
		[XmlAttribute]
		public int ID { get; set; }

		/// <summary>
		/// Gets or sets the service name.
		/// </summary>
		/// <value>Map Service name.</value>
		[XmlAttribute]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the provider properties.
		/// </summary>
		/// <value>Map Service properties.</value>
		public VectorProviderProperties Properties { get; set; }

		/// <summary>
		/// Gets or sets the vector layers settings.
		/// </summary>
		/// <value>The vector layers settings.</value>
		public List<VectorLayerSettings> VectorLayers { get; set; }

		/// <summary>
		/// Gets or sets the table layers settings.
		/// </summary>
		/// <value>The table layers settings.</value>
		public List<TableLayerSettings> TableLayers { get; set; }
		#endregion
	}
}
