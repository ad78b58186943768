using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.Types.Geometry;
using System.ComponentModel;
using ZenlaVo.Common.Types.Providers.Wms;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
	/// <summary>
	/// Visualization settings
	/// </summary>
	[XmlInclude(typeof(VisualGroupSettings))]
	[XmlInclude(typeof(VisualVectorLayerSettings))]
	[XmlInclude(typeof(VisualRasterLayerSettings))]
	public class VisualElementSettings
	{
	}

	/// <summary>
	/// Represents <see cref="VisualGroup"/> settings used by the xml configuration file
	/// </summary>
	[XmlType("VisualGroup")]
	public class VisualGroupSettings : VisualElementSettings
	{
		#region Private Variables

		/// <summary>
		/// This is only set by the internal constructors. When it is set, changes are pushed to the
		/// live group and its visualization; when it is null, the object only holds values.
		/// </summary>
		private readonly VisualGroup visualGroup;
		private string name;
		private bool visible;
		private bool mutuallyExclusive;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualGroupSettings"/> class.
		/// </summary>
		public VisualGroupSettings()
		{
			// An empty name and visible set to true are the defaults for a group that is new or
			// read from XML.
			this.name = string.Empty;
			this.visible = true;
			this.List = new List<VisualElementSettings>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualGroupSettings"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="visible">if set to <c>true</c> [visible].</param>
		public VisualGroupSettings(string name, bool visible)
			: this()
		{
			this.name = name;
			this.visible = visible;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualGroupSettings"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="visible">if set to <c>true</c> [visible].</param>
		/// <param name="mutuallyExclusive">if set to <c>true</c> [mutually exclusive].</param>
		public VisualGroupSettings(string name, bool visible, bool mutuallyExclusive)
			: this()
		{
			this.name = name;
			this.visible = visible;
			this.mutuallyExclusive = mutuallyExclusive;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualGroupSettings"/> class.
		/// </summary>
		/// <param name="visualGroup">The visual group.</param>
		/// <param name="name">The name.</param>
		/// <param name="visible">if set to <c>true</c> [visible].</param>
		/// <param name="exclusive">if set to <c>true</c> [exclusive].</param>
		internal VisualGroupSettings(VisualGroup visualGroup, string name, bool visible, bool exclusive)
			: this(name, visible, exclusive)
		{
			this.visualGroup = visualGroup;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualGroupSettings"/> class.
		/// </summary>
		/// <param name="visualGroup">The visual group.</param>
		/// <param name="settings">The settings.</param>
		internal VisualGroupSettings(VisualGroup visualGroup, VisualGroupSettings settings)
			: this(visualGroup, settings.Name, settings.Visible, settings.MutuallyExclusive)
		{ }

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return this.name; }
			set
			{
				// The notification fires only on a real change, and the comparison is ordinal and
				// case sensitive.
				if (this.name != value)
				{
					this.name = value;
					if (this.visualGroup != null)
						this.visualGroup.Visualization.NotifyLayerNameChanged(this.visualGroup);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="VisualGroupSettings"/> is collapsed.
		/// </summary>
		/// <value><c>true</c> if collapsed; otherwise, <c>false</c>.</value>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool Collapsed { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="VisualGroupSettings"/> is visible.
		/// </summary>
		/// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
		public bool Visible
		{
			get { return this.visible; }
			set
			{
				if (this.visible != value)
				{
					// When the group is bound, the new value is passed to every child whose
					// visibility differs. The Begin and End calls wrap this so the visualization
					// can treat it as one group change. The finally block makes sure End is still
					// called if a child setter throws.
					if (this.visualGroup != null)
					{
						this.visible = value;

						// fem update visible als visualElements que tinguin valor diferent
						List<VisualElement> visualElementList = this.visualGroup.Where(element => element.Visible != value).ToList();
						// When every child already has the new value, no Begin or End update is
						// raised, although the group flag still changes.
						if (visualElementList.Any())
						{
							this.visualGroup.Visualization.BeginUpdatingGroupVisibility(this.visualGroup);
							try
							{ visualElementList.ForEach(element => element.Visible = value); }
							finally
							{ this.visualGroup.Visualization.EndUpdatingGroupVisibility(this.visualGroup); }
						}
					}
					else
						this.visible = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="VisualGroupSettings"/> is exclusive.
		/// </summary>
		/// <value><c>true</c> if exclusive; otherwise, <c>false</c>.</value>
		[DefaultValue(false)]
		public bool MutuallyExclusive
		{
			get { return this.mutuallyExclusive; }
			set
			{
				if (this.mutuallyExclusive != value)
				{
					// Once the group is bound, changes to this value are ignored. The exclusive
					// mode is fixed by the constructor.
					if (this.visualGroup == null)
						this.mutuallyExclusive = value;
				}
			}
		}
		/// <summary>
		/// Gets or sets the list.
		/// </summary>
		/// <value>The list.</value>
		public List<VisualElementSettings> List { get; set; }

		/// <summary>
		/// Gets all visual raster layer settings.
		/// </summary>
		/// <value>All visual raster layer settings.</value>
		[XmlIgnore]
		public VisualRasterLayerSettings[] AllVisualRasterLayerSettings
		{
			// This is computed again on each read, and it flattens nested groups depth first.
			get { return GetAllVisualElementSetting<VisualRasterLayerSettings>(this.List).ToArray(); }
		}

		/// <summary>
		/// Gets all visual vector layer settings.
		/// </summary>
		/// <value>All visual vector layer settings.</value>
		[XmlIgnore]
		public VisualVectorLayerSettings[] AllVisualVectorLayerSettings
		{
			get { return GetAllVisualElementSetting<VisualVectorLayerSettings>(this.List).ToArray(); }
		}

		/// <summary>
		/// This walks the tree depth first. Groups are never returned themselves; only the leaves
		/// of type T are collected, in document order.
		/// </summary>
		private static List<T> GetAllVisualElementSetting<T>(IEnumerable<VisualElementSettings> listElementSettings)
			where T : VisualElementSettings
		{
			List<T> list = new List<T>();

			foreach (VisualElementSettings vElementSettings in listElementSettings)
			{
				if (vElementSettings is VisualGroupSettings)
				{
					List<T> visualElements = GetAllVisualElementSetting<T>((vElementSettings as VisualGroupSettings).List);
					if (visualElements != null)
						list.AddRange(visualElements);
				}
				else if (vElementSettings is T)
					list.Add(vElementSettings as T);
			}

			return list;
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Search VisualElementSettings by Name in all childrens.
		/// </summary>
		/// <param name="visualElementSettingsName">Name of the visual element settings.</param>
		/// <returns>
		/// VisualElementSettings found; otherwise, null.
		/// </returns>
		public VisualElementSettings SearchVisualElementSettings(string visualElementSettingsName)
		{
			return SearchVisualElementSettings(visualElementSettingsName, this.List);
		}

		/// <summary>
		/// This is a depth-first search that returns the first match, with nested groups searched
		/// before the siblings that follow them. Groups are never matched by their own name,
		/// because layerName stays null for them. The match ignores case using the invariant
		/// culture.
		/// </summary>
		private static VisualElementSettings SearchVisualElementSettings(string elementName, IEnumerable<VisualElementSettings> list)
		{
			foreach (VisualElementSettings element in list)
			{
				string layerName = null;

				if (element is VisualGroupSettings)
				{
					VisualElementSettings subGroup = SearchVisualElementSettings(elementName, ((VisualGroupSettings)element).List);
					if (subGroup != null)
						return subGroup;
				}
				else if (element is VisualRasterLayerSettings)
					layerName = (((VisualRasterLayerSettings)element).LayerName);
				else if (element is VisualVectorLayerSettings)
					layerName = (((VisualVectorLayerSettings)element).LayerName);

				// A null elementName matches nothing here, because layerName stays null only for
				// groups, and for a group the search has already recursed.
				if (string.Equals(elementName, layerName, StringComparison.InvariantCultureIgnoreCase))
					return element;
			}

			return null;
		}
		#endregion
	}

	/// <summary>
	/// Represents <see cref="Visualization"/> settings used by the xml configuration file
	/// </summary>
	[XmlType("Visualization")]
	public class VisualizationSettings
	{
		#region Variables:

		/// <summary>
		/// System private variables. Used for know when a value is changing and throw event
		/// </summary>
		private string name;

		/// <summary>
		/// Group name
		/// </summary>
		private string groupName;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualizationSettings"/> class.
		/// </summary>
		public VisualizationSettings()
		{
			this.name = "";
			this.groupName = "";
			// Visualizations, whether new or read from XML, start with EnableLastSettings set to
			// true.
			this.EnableLastSettings = true;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="VisualizationSettings"/> class.
		/// </summary>
		/// <param name="visualization">Source visualization</param>
		/// <param name="name">name</param>
		public VisualizationSettings(Visualization visualization, string name)
		{
			this.Visualization = visualization;
			this.name = name;
			this.groupName = "";
			this.EnableLastSettings = true;

			// These take the live group settings objects, not copies, so the settings and the
			// visualization share state.
			this.VectorLayers = visualization.VectorLayers.Settings;
			this.RasterLayers = visualization.RasterLayers.Settings;
		}
		#endregion

		#region Properties:
		/// <summary>
		/// Gets the parent visualization.
		/// </summary>
		/// <value>The visualization.</value>
		[XmlIgnore]
		public Visualization Visualization { get; internal set; }

		/// <summary>
		/// Sets the extension.
		/// </summary>
		/// <param name="extension">Extension to set.</param>
		public void SetExtension(BoxEntity extension)
		{ Extension = extension == null ? null : new BoxEntitySettings(extension); }

		/// <summary>
		/// Gets the extension.
		/// </summary>
		/// <returns>Gets the extension.</returns>
		public BoxEntity GetExtension()
		{
			// A new BoxEntity is built on each call, so changing the returned object does not
			// change the stored settings.
			if (Extension == null)
				return null;
			else
				return new BoxEntity(Extension.SRID, Extension.XMin, Extension.YMin, Extension.XMax, Extension.YMax);
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return this.name; }
			set
			{
				if (this.name != value)
				{
					this.name = value;
					if (this.Visualization != null)
						this.Visualization.Document.NotifyVisualizationNameChanged(this.Visualization);
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the group.
		/// </summary>
		/// <value>The name of the group.</value>
		public string GroupName
		{
			get { return this.groupName; }
			set
			{
				// Null is treated as an empty string, so the group name is never null once it has
				// been set.
				if (value == null)
					value = "";

				// The change test ignores case. A change that only alters case is therefore
				// neither stored nor notified.
				if (Helpers.Compare(this.groupName, value, true) != 0)
				{
					this.groupName = value;
					if (this.Visualization != null)
						this.Visualization.Document.NotifyVisualizationGroupChanged(this.Visualization);
				}
			}
		}

		/// <summary>
		/// Gets or sets the extension.
		/// </summary>
		/// <value>The extension.</value>
		public BoxEntitySettings Extension { get; set; }

		/// <summary>
		/// Gets or sets the min range.
		/// </summary>
		/// <value>The min range.</value>
		public double MinRange { get; set; }

		/// <summary>
		/// Gets or sets the max range.
		/// </summary>
		/// <value>The max range.</value>
		public double MaxRange { get; set; }

		/// <summary>
		/// Gets or sets the vector layers.
		/// </summary>
		/// <value>The vector layers.</value>
		public VisualGroupSettings VectorLayers { get; set; }

		/// <summary>
		/// Gets or sets the guide layer.
		/// </summary>
		/// <value>The guide layer.</value>
		public VisualVectorLayerSettings GuideLayer { get; set; }

		/// <summary>
		/// Gets or sets the raster layers.
		/// </summary>
		/// <value>The raster layers.</value>
		public VisualGroupSettings RasterLayers { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [enable last settings].
		/// </summary>
		/// <value><c>true</c> if [enable last settings]; otherwise, <c>false</c>.</value>
		public bool EnableLastSettings { get; set; }

		/// <summary>
		/// Gets all visual vector layer settings.
		/// </summary>
		/// <value>All visual vector layer settings.</value>
		[XmlIgnore]
		public VisualVectorLayerSettings[] AllVisualVectorLayerSettings
		{
			// This throws when VectorLayers is null, which can happen for settings built with the
			// parameterless constructor and not read from XML.
			get { return VectorLayers.AllVisualVectorLayerSettings; }
		}

		/// <summary>
		/// Gets all visual raster layer settings.
		/// </summary>
		/// <value>All visual raster layer settings.</value>
		[XmlIgnore]
		public VisualRasterLayerSettings[] AllVisualRasterLayerSettings
		{
			// This has the same condition as the vector case: RasterLayers must not be null.
			get { return RasterLayers.AllVisualRasterLayerSettings; }
		}

		/// <summary>
		/// Gets or sets the color of the back.
		/// </summary>
		/// <value>The color of the back.</value>
		public string BackColor { get; set; }

		/// <summary>
		/// Gets or sets the date.
		/// </summary>
		/// <value>The date.</value>
		public DateTime Date { get; set; }

		/// <summary>
		/// Gets or sets the maximum search range.
		/// </summary>
		/// <value>The maximum search range.</value>
		public int MaxSearchRange { get; set; }
		
		#endregion
	}

	/// <summary>
	/// Represents <see cref="VisualRasterLayer"/> settings used by the xml configuration file
	/// </summary>
	[XmlType("VisualRasterLayer")]
	public class VisualRasterLayerSettings : VisualElementSettings
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualRasterLayerSettings"/> class.
		/// </summary>
		public VisualRasterLayerSettings()
		{
			// Opacity and quality default to 100, and layers start visible.
			this.ProviderID = 0;
			this.LayerName = string.Empty;

			this.visible = true;

			this.opacity = 100;

			// high prority
			this.Quality = 100;
		}

		/// <summary>
		/// WMS settings are created only for layers whose provider implements IWmsProvider.
		/// SetLayer then overwrites ProviderID and LayerName from the live layer.
		/// </summary>
		internal VisualRasterLayerSettings(VisualRasterLayer rLayer)
			:
			this()
		{
			// if visual layer is WmsMap create the wmsSettings
			if ((rLayer != null) &&
				(rLayer.Layer != null) &&
				(rLayer.Layer.Provider as IWmsProvider != null))
				this.WmsSettings = new VisualWmsSettings();

			SetLayer(rLayer);
		}

		/// <summary>
		/// This constructor does not chain to this(), so every field it needs is copied explicitly.
		/// The fields are set directly before VisualLayer is bound, so no change notification is
		/// raised during the copy.
		/// </summary>
		internal VisualRasterLayerSettings(VisualRasterLayer rLayer, VisualRasterLayerSettings settings)
		{
			this.ProviderID = settings.ProviderID;
			this.LayerName = settings.LayerName;

			this.visible = settings.Visible;

			this.MinRange = settings.MinRange;
			this.MaxRange = settings.MaxRange;

			this.Opacity = settings.Opacity;
			this.Quality = settings.Quality;

			SetLayer(rLayer);
			VisualWmsSettings newWmsSettings = null;
			if (settings.WmsSettings != null)
			{
				newWmsSettings = new VisualWmsSettings(settings.WmsSettings);
				// When rLayer and its layer exist and the ID is positive, the saved WMS options
				// are pushed onto the matching WMS layer of the provider.
				if ((this.ProviderID > 0) && (rLayer != null) && (rLayer.Layer != null))
				{
					WmsLayer wmsLayer = ((rLayer.Layer.Provider as IWmsProvider).GetLayerByName(rLayer.Layer.LayerName));
					if (wmsLayer != null)
					{
						wmsLayer.MapBgColor = settings.WmsSettings.BgColor;
						wmsLayer.MapImageFormat = settings.WmsSettings.ImageFormat;
						wmsLayer.MapInfoFormat = settings.WmsSettings.InfoFormat;
						wmsLayer.MapStyle = settings.WmsSettings.Style;
						wmsLayer.MapTransparent = settings.WmsSettings.Transparent;
					}
				}
			}
			this.WmsSettings = newWmsSettings;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the visual layer.
		/// </summary>
		/// <value>The visual layer.</value>
		[XmlIgnore]
		public VisualRasterLayer VisualLayer { get; private set; }

		/// <summary>
		/// Gets or sets the provider identifier.
		/// </summary>
		/// <value>The provider identifier.</value>
		public int ProviderID { get; set; }

		/// <summary>
		/// Gets or sets the name of the layer.
		/// </summary>
		/// <value>The name of the layer.</value>
		public string LayerName { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[XmlIgnore]
		public string Name
		{
			get
			{
				// When the layer is bound, the name comes from the live layer: its display name if
				// set, otherwise its layer name. The stored LayerName is used only when the layer
				// is not bound.
				if ((this.VisualLayer != null) &&
					(this.VisualLayer.Layer != null))
				{
					if (string.IsNullOrEmpty(this.VisualLayer.Layer.DisplayName))
						return this.VisualLayer.Layer.LayerName;
					else
						return this.VisualLayer.Layer.DisplayName;
				}
				return this.LayerName;
			}
			set
			{
				// Setting the name has no effect unless a live layer is bound. The value goes to
				// the layer's DisplayName, not to LayerName.
				if ((this.VisualLayer != null) &&
					(this.VisualLayer.Layer != null) &&
					(this.VisualLayer.Layer.DisplayName != value))
				{
					this.VisualLayer.Layer.DisplayName = value;
					if (this.VisualLayer.Visualization != null)
						this.VisualLayer.Visualization.NotifyLayerNameChanged(this.VisualLayer);
				}
			}
		}

		/// <summary>
		/// System private variable. Used for know when a value is changing and throw event
		/// </summary>
		private bool visible;
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="VisualRasterLayerSettings"/> is visible.
		/// </summary>
		/// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
		public bool Visible
		{
			get { return this.visible; }
			set
			{
				if (this.visible != value)
				{
					this.visible = value;
					if (this.VisualLayer != null)
					{
						if (this.VisualLayer.Visualization != null)
							this.VisualLayer.Visualization.NotifyLayerVisibleChanged(this.VisualLayer);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the min range.
		/// </summary>
		/// <value>The min range.</value>
		public double MinRange { get; set; }

		/// <summary>
		/// Gets or sets the max range.
		/// </summary>
		/// <value>The max range.</value>
		public double MaxRange { get; set; }

		/// <summary>
		/// System private variable. Used for know when a value is changing and throw event
		/// </summary>
		private int opacity = 0;
		/// <summary>
		/// Gets or sets the opacity.
		/// </summary>
		/// <value>The opacity.</value>
		public int Opacity
		{
			get { return this.opacity; }
			set
			{
				if (this.opacity != value)
				{
					this.opacity = value;
					if (this.VisualLayer != null)
					{
						// notifify
						if (this.VisualLayer.Visualization != null)
							this.VisualLayer.Visualization.NotifyLayerOpacityChanged(this.VisualLayer);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the quality.
		/// </summary>
		/// <value>The quality.</value>
		public int Quality { get; set; }

		#endregion

		#region Private Methods
		/// <summary>
		/// This binds the live layer and takes the provider ID and layer name from it, replacing
		/// any values that were copied.
		/// </summary>
		private void SetLayer(VisualRasterLayer rLayer)
		{
			this.VisualLayer = rLayer;

			if (rLayer != null && (rLayer.Layer != null))
			{
				this.ProviderID = rLayer.Layer.Provider.ID;
				this.LayerName = rLayer.Layer.LayerName;
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets the Wms settings.
		/// </summary>
		/// <value>The Wms settings.</value>
		public VisualWmsSettings WmsSettings { get; set; }
	}

	/// <summary>
	/// Represents <see cref="VisualVectorLayer"/> settings used by the xml configuration file
	/// </summary>
	[XmlType("VisualVectorLayer")]
	public class VisualVectorLayerSettings : VisualElementSettings
	{
		#region Private Variables
		/// <summary>
		/// System private variable. Used for know when a value is changing and throw event
		/// </summary>
		private string layerName;
		/// <summary>
		/// System private variable. Used for know when a value is changing and throw event
		/// </summary>
		private bool visible;
		/// <summary>
		/// System private variable. Used for know when a value is changing and throw event
		/// </summary>
		private int opacity;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualVectorLayerSettings"/> class.
		/// </summary>
		public VisualVectorLayerSettings()
		{
			// The nested style objects are created here so that they are never null after
			// construction. Selection, tooltip and link settings stay null until they are set.
			this.ProviderID = 0;
			this.layerName = string.Empty;

			this.visible = true;

			this.opacity = 100;

			this.LineSettings = new LineSettings();
			this.FillSettings = new FillSettings();
			this.SymbolSettings = new SymbolSettings();
			this.TextSettings = new TextSettings();
			this.ThematicSettings = new ThematicSettings();
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="VisualVectorLayerSettings"/> class.
		/// </summary>
		/// <param name="vLayer">Source visual layer</param>
		internal VisualVectorLayerSettings(VisualVectorLayer vLayer)
			:
			this()
		{
			SetLayer(vLayer);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="VisualVectorLayerSettings"/> class.
		/// </summary>
		/// <param name="vLayer">Source visual layer</param>
		/// <param name="settings">The settings.</param>
		internal VisualVectorLayerSettings(VisualVectorLayer vLayer, VisualVectorLayerSettings settings)
		{
			// The backing field is set directly, bypassing the LayerName setter and its Name side
			// effect.
			this.ProviderID = settings.ProviderID;
			this.layerName = settings.LayerName;
			this.visible = settings.Visible;

			CopyVisualSettingsFrom(settings);

			SetLayer(vLayer);
		}

		/// <summary>
		/// This makes a deep copy through the copy constructors. Optional settings that are null in
		/// the source are left as they are here, not cleared.
		/// </summary>
		internal void CopyVisualSettingsFrom(VisualVectorLayerSettings settings)
		{
			this.MinRange = settings.MinRange;
			this.MaxRange = settings.MaxRange;

			this.Opacity = settings.Opacity;

			this.UsefulRange = settings.UsefulRange;
			this.MinEntitiesDistance = settings.MinEntitiesDistance;

			this.LineSettings = new LineSettings(settings.LineSettings);
			this.FillSettings = new FillSettings(settings.FillSettings);
			this.SymbolSettings = new SymbolSettings(settings.SymbolSettings);
			this.TextSettings = new TextSettings(settings.TextSettings);
			this.ThematicSettings = new ThematicSettings(settings.ThematicSettings);

			if (settings.SelectionSettings != null)
				this.SelectionSettings = new SelectionSettings(settings.SelectionSettings);

			if (settings.ToolTipSettings != null)
				this.ToolTipSettings = new ToolTipSettings(settings.ToolTipSettings);

			if (settings.UrlLinkSettings != null)
				this.UrlLinkSettings = new UrlLinkSettings(settings.UrlLinkSettings);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the service unique identifier.
		/// </summary>
		[DefaultValue(0)]       // isn't necesary create entry in xml for this default value.
		public int ProviderID { get; set; }

		/// <summary>
		/// Indicates the vector layer name.
		/// </summary>
		[DefaultValue("")]      // isn't necesary create entry in xml for this default value.
		public string LayerName
		{
			get
			{ return this.layerName; }
			set
			{
				// This throws if layerName is null. A change that only alters case, compared using
				// the current culture, is ignored.
				if (!this.layerName.Equals(value, StringComparison.CurrentCultureIgnoreCase))
				{
					this.layerName = value;
					// This also renames the bound layer's DisplayName and raises
					// NotifyLayerNameChanged when a live layer is present.
					this.Name = value;
				}
			}
		}

		/// <summary>
		/// This property is not serialized. The name is taken from the live layer when one is
		/// bound, and from LayerName otherwise.
		/// </summary>
		[XmlIgnore]
		public string Name
		{
			get
			{
				if ((this.VisualLayer != null) &&
					(this.VisualLayer.Layer != null))
				{
					if (string.IsNullOrEmpty(this.VisualLayer.Layer.DisplayName))
						return this.VisualLayer.Layer.LayerName;
					else
						return this.VisualLayer.Layer.DisplayName;
				}
				return this.LayerName;
			}
			set
			{
				if ((this.VisualLayer != null) &&
					(this.VisualLayer.Layer != null) &&
					(this.VisualLayer.Layer.DisplayName != value))
				{
					this.VisualLayer.Layer.DisplayName = value;
					if (this.VisualLayer.Visualization != null)
						this.VisualLayer.Visualization.NotifyLayerNameChanged(this.VisualLayer);
				}
			}
		}

		/// <summary>
		/// Indicates whether the layer is visible.
		/// </summary>
		public bool Visible
		{
			get { return this.visible; }
			set
			{
				if (this.visible != value)
				{
					this.visible = value;
					if (this.VisualLayer != null)
					{
						if (this.VisualLayer.Visualization != null)
							this.VisualLayer.Visualization.NotifyLayerVisibleChanged(this.VisualLayer);
					}
				}
			}
		}

		/// <summary>
		/// This holds a formatted string that is written only by SetDate, in the form dd/MM/yyyy
		/// HH:mm. For example, 5 March 2020 at 14:07 becomes "05/03/2020 14:07".
		/// </summary>
		public string Date { get; set; }

		/// <summary>
		/// Minimum scale of the range with with entities of the layer will be visible.
		/// </summary>
		public double MinRange { get; set; }

		/// <summary>
		/// Maximum scale of the range with with entities of the layer will be visible.
		/// </summary>
		public double MaxRange { get; set; }

		public int UsefulRange { get; set; }

		public int MinEntitiesDistance { get; set; }


		/// <summary>
		/// Gets or sets the opacity.
		/// </summary>
		public int Opacity
		{
			get { return this.opacity; }
			set
			{
				if (this.opacity != value)
				{
					this.opacity = value;
					if (this.VisualLayer != null)
					{
						if (this.VisualLayer.Visualization != null)
							this.VisualLayer.Visualization.NotifyLayerOpacityChanged(this.VisualLayer);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the line settigns.
		/// </summary>
		/// <value>The line settigns.</value>
		public LineSettings LineSettings { get; set; }

		/// <summary>
		/// Gets or sets the fill settings.
		/// </summary>
		/// <value>The fill settings.</value>
		public FillSettings FillSettings { get; set; }

		/// <summary>
		/// Gets or sets the symbol settigns.
		/// </summary>
		/// <value>The symbol settings.</value>
		public SymbolSettings SymbolSettings { get; set; }

		/// <summary>
		/// Gets or sets the text settigns.
		/// </summary>
		/// <value>The text settings.</value>
		public TextSettings TextSettings { get; set; }

		/// <summary>
		/// Gets or sets the tool tip settings.
		/// </summary>
		/// <value>The tool tip settings.</value>
		public ToolTipSettings ToolTipSettings { get; set; }

		/// <summary>
		/// Gets or sets the url link settings.
		/// </summary>
		/// <value>The url link settings.</value>
		public UrlLinkSettings UrlLinkSettings { get; set; }

		/// <summary>
		/// Gets or sets the thematic settings.
		/// </summary>
		[XmlElement("Thematic")]
		public ThematicSettings ThematicSettings { get; set; }

		/// <summary>
		/// Gets or sets the selection settings.
		/// </summary>
		[XmlElement("Selection")]
		public SelectionSettings SelectionSettings { get; set; }

		/// <summary>
		/// This is the live layer that receives notifications. It is null for settings read from
		/// XML until it is bound.
		/// </summary>
		[XmlIgnore]
		public VisualVectorLayer VisualLayer { get; private set; }

		#endregion

		#region Private Methods
		private void SetLayer(VisualVectorLayer vLayer)
		{
			this.VisualLayer = vLayer;

			if (vLayer != null)
			{
				VectorLayer layer = vLayer.Layer;
				if (layer != null)
				{
					this.ProviderID = layer.Provider.ID;
					this.layerName = layer.LayerName;
					// The date is recorded only for layers that have a linked layer.
					if (layer.LinkedLayer != null)
						SetDate(layer.Date);
				}
			}
		}
		#endregion

		/// <summary>
		/// A null date leaves the previous Date value unchanged.
		/// </summary>
		public void SetDate(DateTime? date)
		{
			// The format string is used with the current culture, so the separators can vary with
			// locale.
			if (date.HasValue)
				Date = date.Value.ToString("dd/MM/yyyy HH:mm");
		}
	}

	/// <summary>
	/// This holds the tooltip options for a vector layer. All of them are stored as XML attributes.
	/// </summary>
	public class ToolTipSettings
	{
		public ToolTipSettings()
		{ }

		/// <summary>
		/// This copies the values one by one. Font and Color are strings, so the copy is fully
		/// independent of the source.
		/// </summary>
		public ToolTipSettings(ToolTipSettings settings)
		{
			this.Visible = settings.Visible;
			this.Label = settings.Label;
			this.MinRange = settings.MinRange;
			this.MaxRange = settings.MaxRange;
			this.Font = settings.Font;
			this.Color = settings.Color;
		}

		[XmlAttribute]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		public bool Visible { get; set; }

		[XmlAttribute]
		public string Label { get; set; }

		[XmlAttribute]
		public double MinRange { get; set; }

		[XmlAttribute]
		public double MaxRange { get; set; }

		[XmlAttribute]
		public string Font { get; set; }

		[XmlAttribute]
		public string Color { get; set; }
	}

	/// <summary>
	/// This holds the URL link options for a vector layer, stored as XML attributes.
	/// </summary>
	public class UrlLinkSettings
	{
		public UrlLinkSettings()
		{ }

		public UrlLinkSettings(UrlLinkSettings settings)
		{
			this.Enabled = settings.Enabled;
			this.Label = settings.Label;
			this.MinRange = settings.MinRange;
			this.MaxRange = settings.MaxRange;
		}

		[XmlAttribute]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		public bool Enabled { get; set; }

		[XmlAttribute]
		public string Label { get; set; }

		[XmlAttribute]
		public double MinRange { get; set; }

		[XmlAttribute]
		public double MaxRange { get; set; }
	}
}
