using System.ComponentModel;
using System.Linq;

using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
	/// <summary>
	/// Represents <see cref="VectorLayer"/> settings used by the xml configuration file
	/// </summary>
	[XmlType("VectorLayer")]
	public class VectorLayerSettings
	{
		#region Private Variables

		// Nomes logits:
		// questes com el nom de les capes, alias, nom del provider service o de la font. Tot molt confús.
		private string layerName;
		/// <summary>
		/// The Alias and DisplayName attributes store only what differs from the name before them,
		/// so an unchanged value is kept as an empty string and left out of the XML.
		/// </summary>
		private string displayName;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the layer name.
		/// </summary>
		/// <value>The layer name.</value>
		[XmlAttribute("Name")]
		public string InternalName { get; set; }

		// Questa propietat no estara mai buida, quan l'assigno pero comparo, si es igual que el Name la deixo buida.
		// proque quan es carregui l'XML ja l'indentificar per el nom.
		[XmlAttribute("Alias")]
		[DefaultValue("")]
		public string LayerName
		{
			get { return layerName; }
			// The comparison uses InternalName as it stands at assignment time, so InternalName
			// must be set first; otherwise an alias equal to the name would not be blanked.
			set { layerName = Helpers.Compare(value, InternalName, true) == 0 ? "" : value;  }
		}


		// Questa propietat no estara mai buida, quan l'assigno pero comparo, si es igual que el Name la deixo buida.
		// proque quan es carregui l'XML ja l'indentificar per el nom.
		/// <summary>
		/// Gets or sets the display name.
		/// </summary>
		/// <value>The display name.</value>
		[XmlAttribute("DisplayName")]
		[DefaultValue("")]
		public string DisplayName
		{
			get { return displayName; }
			set 
			{
				// DisplayName is compared against the alias when one is stored, and against
				// InternalName otherwise. LayerName must therefore be assigned before DisplayName.
				if (string.IsNullOrEmpty(layerName))
                    displayName = Helpers.Compare(value, InternalName, false) == 0 ? "" : value;
				else
                    displayName = Helpers.Compare(value, LayerName, false) == 0 ? "" : value; 
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of geometries to read from database.
		/// </summary>
		/// <value>The maximum geometries.</value>
		[XmlAttribute]
		[DefaultValue(0)]
		public int MaxGeometries { get; set; }

		/// <summary>
		/// Gets or sets the parent (topology) of this layer.
		/// </summary>
		/// <value>The parent layer.</value>
		public ParentTopologySettings ParentTopology { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Sets the parent (topology) of this layer.
		/// </summary>
		/// <param name="parentLayer">Parent Layer</param>
		public void SetParentLayer(VectorLayer parentLayer)
		{
			// A null parent removes the whole topology link, including any ShareEdges flag.
			if (parentLayer == null)
				ParentTopology = null;
			else
			{
				if (ParentTopology == null)
					ParentTopology = new ParentTopologySettings();

				// The parent is stored by name and provider ID rather than by reference, so that
				// it can be written to and read back from XML.
				ParentTopology.ParentLayerName = parentLayer.LayerName;
				ParentTopology.ParentLayerProviderID = parentLayer.Provider.ID;
			}
		}

		/// <summary>
		/// Gets the share edges.
		/// </summary>
		/// <returns></returns>
		public bool GetShareEdges()
		{
			// A missing topology link reads as false.
			return ((ParentTopology != null) && (ParentTopology.ShareEdges));
		}

		/// <summary>
		/// Sets the share edges.
		/// </summary>
		/// <param name="value">if set to <c>true</c> [value].</param>
		public void SetShareEdges(bool value)
		{
			// Setting false with no link does nothing, so no empty ParentTopologySettings element
			// is created just to hold a false value.
			if (ParentTopology != null)
				ParentTopology.ShareEdges = value;
			else if (value)
				ParentTopology = new ParentTopologySettings() { ShareEdges = true };
		}

		#endregion
	}

	/// <summary>
	/// Represents the parent layer settings
	/// </summary>
	public class ParentTopologySettings
	{
		/// <summary>
		/// Gets or sets the name of the parent layer.
		/// </summary>
		/// <value>The parent name of the layer.</value>
		[XmlAttribute("ParentLayerName")]
		public string ParentLayerName { get; set; }

		/// <summary>
		/// Gets or sets the parent layer map service id.
		/// </summary>
		/// <value>The parent layer provider id.</value>
		[XmlAttribute("ParentLayerProviderID")]
		[DefaultValue(0)]
		public int ParentLayerProviderID { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ParentTopologySettings"/> shares edges.
		/// </summary>
		/// <value><c>true</c> if share edges; otherwise, <c>false</c>.</value>
		[XmlAttribute]
		public bool ShareEdges { get; set; }
	}
}
