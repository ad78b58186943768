/*
 * Adapts VisualVectorLayerSettings for the properties window, and three of the four constructors
 * pass its line, fill and symbol settings to the DrawingTool base. Most editable properties write
 * straight through to the settings object, so a change in the window lands there at once. Provider
 * name, version, read-only flag and layer name are captured during construction, while URL,
 * geometry type, SRID and date are worked out on every read from the loaded layer. Text font and
 * colour are kept as drawing objects in fields and stored through SaveFont and SaveColor; the
 * colour also backs a cached brush.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using ZenlaVo.Common.DinaMap;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	/// <summary>
	/// Datos de la capa visualizada.
	/// </summary>
	[TypeConverter(typeof(PropertySorter))]
	public class VisualVectorLayerSettingsUI : DrawingTool
    {
		#region Strings localizables
		/// <summary>
		/// These are kept as assignable static fields rather than constants. The static constructor
		/// passes this type to Helpers.TranslateMessages before any instance or static member is
		/// used.
		/// </summary>
		private static string MSG_ProviderNotFound = "No encontrado provider con ID";
        private static string MSG_UnlinkedLayer = "Esta capa no se ha configurado para ver datos a otra fecha";
		#endregion

		static VisualVectorLayerSettingsUI()
		{
			Helpers.TranslateMessages<VisualVectorLayerSettingsUI>();
		}

		#region Properties
		[PropertyOrder(1)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Proveedor de datos")]
		[LocalizedDescription("Nombre del proveedor de datos vectoriales que suministra la capa.")]
		public string ProviderName { get; private set; }

		[PropertyOrder(2)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Versión")]
		[LocalizedDescription("Versión del proveedor de datos vectoriales que suministra la capa.")]
		public string ProviderVersion { get; private set; }

		[PropertyOrder(3)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Sólo lectura")]
		[LocalizedDescription("Indica si el acceso es de sólo lectura.")]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		public bool ReadOnly { get; private set; }

		[PropertyOrder(12)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("URL")]
		[LocalizedDescription("URL del proveedor de datos vectoriales.")]
		public string URL
		{
			get
			{
				// An unloaded layer gives an empty string. Once the layer is loaded, its Provider
				// is used without a null check. File URIs show as local paths, and other URIs show
				// as their full text.
				VectorLayer layer = settings.VisualLayer.Layer;
				if (layer == null)
					return string.Empty;
				Uri uri = layer.Provider.Url;
				if (uri == null)
					return string.Empty;
				if (uri.IsFile)
					return uri.LocalPath;
				return uri.ToString();
			}
		}

		[PropertyOrder(13)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Tipo")]
		[LocalizedDescription("Tipo de geometría almacenado en la capa.")]
		public GeometryType GeometryType
		{
			get
			{
				VectorLayer layer = settings.VisualLayer.Layer;
				// GeometryType.None is returned when the layer is not loaded or has no metadata.
				if (layer == null || layer.Metadata == null)
					return GeometryType.None;
				return layer.Metadata.EntityType;
			}
		}

		[PropertyOrder(14)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("SRID")]
		[LocalizedDescription("Sistema de referencia en el que están codificadas las geometrías de la capa.")]
		public string SRID
		{
			get
			{
				VectorLayer layer = settings.VisualLayer.Layer;
				if (layer == null || layer.Metadata == null)
					return string.Empty;
				// Each integer in SRIDList is cast to Srid before Helpers.ListToString joins them.
				// An integer with no named Srid member still casts, since C# enum casts do not
				// check the value.
				return Helpers.ListToString(layer.Metadata.SRIDList.Select((int srid) => { return (Srid)srid; }));
			}
		}

		[PropertyOrder(21)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Capa")]
		[LocalizedDescription("Nombre de la capa vectorial.")]
		public string LayerName { get; private set; }

		[PropertyOrder(22)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Nombre")]
		[LocalizedDescription("Nombre visible de la capa.")]
		public string Name
		{
			get
			{
				return settings.Name;
			}
			set
			{
				// Surrounding whitespace is removed, so "  Roads " is stored as "Roads". A null
				// value throws on Trim.
				settings.Name = value.Trim();
			}
		}

		[PropertyOrder(23)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Visible")]
		[LocalizedDescription("Determina si la capa es visible.")]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		public bool LayerVisible
		{
			get
			{
				return settings.Visible;
			}
			set
			{
				settings.Visible = value;
			}
		}

		[PropertyOrder(24)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Fecha")]
		[LocalizedDescription("Fecha de visualización de datos para esta capa.")]
		public DateTime? Date
		{
			get
			{
				VectorLayer layer = settings.VisualLayer.Layer;
				// Shows no date unless the layer is loaded and has a linked layer, so an unlinked
				// layer shows empty even if its Date holds a value.
				if (layer == null || layer.LinkedLayer == null)
					return null;
				return layer.Date;
			}
			set
			{
				// The setter has three outcomes. An unloaded layer ignores the edit silently. An
				// unlinked layer shows MSG_UnlinkedLayer and changes nothing. Otherwise the value,
				// null included, goes to the settings through SetDate and to the live layer's
				// Date, which keeps the two in step.
				VectorLayer layer = settings.VisualLayer.Layer;
				if (layer == null)
					return;
				if (layer.LinkedLayer == null)
				{
                    Util.ErrorMsg(MSG_UnlinkedLayer);
					return;
				}
				settings.SetDate(value);
				layer.Date = value;
			}
		}

		[PropertyOrder(25)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Rango mínimo (ha)")]
		[LocalizedDescription("La capa será visible si la extensión es mayor o igual a este valor. Especifique 0 para no establecer ningún límite.")]
		public double MinRange
		{
			get
			{
				// The value is stored as given, with no check against negatives or against
				// MinRange exceeding MaxRange.
				return settings.MinRange;
			}
			set
			{
				settings.MinRange = value;
			}
		}

		[PropertyOrder(26)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Rango máximo (ha)")]
		[LocalizedDescription("La capa será visible si la extensión es menor o igual que este valor. Especifique 0 para no establecer ningún límite.")]
		public double MaxRange
		{
			get
			{
				return settings.MaxRange;
			}
			set
			{
				settings.MaxRange = value;
			}
		}

        [PropertyOrder(401)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Visible")]
        [LocalizedDescription("Determina si los textos son visibles.")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool TextVisible
        {
            get
            {
                return settings.TextSettings.Visible;
            }
            set
            {
                settings.TextSettings.Visible = value;
            }
        }

        [PropertyOrder(402)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Valor")]
        [LocalizedDescription("Determina el valor que se muestra en la etiqueta.\nSi despliega el editor ciérrelo pulsando Ctrl-Intro.")]
        [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
        public string TextLabel
        {
            get
            {
                return settings.TextSettings.Label;
            }
            set
            {
                settings.TextSettings.Label = value;
            }
        }

        [PropertyOrder(403)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Area mínima")]
        [LocalizedDescription("Las etiquetas se visualizarán si la extensión visible está dentro del rango [Area mínima, Area máxima].")]
        public double TextMinArea
        {
            get
            {
                // As with the layer range, the text area limits are stored without any check on
                // their order.
                return settings.TextSettings.MinRange;
            }
            set
            {
                settings.TextSettings.MinRange = value;
            }
        }

        [PropertyOrder(404)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Area máxima")]
        [LocalizedDescription("Las etiquetas se visualizarán si la extensión visible está dentro del rango [Area mínima, Area máxima].")]
        public double TextMaxArea
        {
            get
            {
                return settings.TextSettings.MaxRange;
            }
            set
            {
                settings.TextSettings.MaxRange = value;
            }
        }

        [PropertyOrder(405)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Fuente")]
        [LocalizedDescription("Indica el tipo de fuente del texto.")]
        public Font TextFont
        {
            get
            {
                // Returns the cached Font rather than reloading settings.TextSettings.Font, so
                // only changes made through this setter are seen.
                return textFont;
            }
            set
            {
                // The field keeps the Font object for the getter, while the settings receive the
                // stored form produced by SaveFont.
                textFont = value;
                settings.TextSettings.Font = SaveFont(value);
            }
        }

        [PropertyOrder(406)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Color")]
        [LocalizedDescription("Color del texto.")]
        public Color TextColor
        {
            get
            {
                return textColor;
            }
            // The cached TextBrush is released here, so the next request builds it with the new
            // colour.
            set
            {
                textColor = value;
                settings.TextSettings.Color = SaveColor(value);
                if (textBrush != null)
                {
                    textBrush.Dispose();
                    textBrush = null;
                }
            }
        }

        [PropertyOrder(7000)]
        [LocalizedCategory(CategoryThematic)]
        [LocalizedDisplayName("Propiedades")]
        [LocalizedDescription("Conjunto de condiciones definidas sobre un atributo. Pulse el botón para editar.")]
        [Editor(typeof(ThematicPropertyEditor), typeof(UITypeEditor))]
		public ThematicSettingsUI Thematic
		{
			get
			{
				return thematic;
			}
			set
			{
				// Copies the visible flag, the attribute name and a new list of each item's
				// Condition into the settings, so the settings do not hold the wrapper's own list.
				// A null value throws at thematic.Visible.
				thematic = value;
                settings.ThematicSettings.Visible = thematic.Visible;
                settings.ThematicSettings.AttributeName = thematic.AttributeName;
                settings.ThematicSettings.Conditions = thematic.Conditions.ConvertAll(condition => condition.Condition);
			}
		}
        #endregion

		#region Constructores
		/// <summary>
		/// Inicializa una nueva instancia de VisualVectorLayerSettingsUI
		/// </summary>
		public VisualVectorLayerSettingsUI()
		{
			// Uses the parameterless DrawingTool base and fresh settings. Unlike the other
			// constructors, this one sets the text defaults through the TextFont and TextColor
			// setters. As a result, Arial 10 bold and LawnGreen are also written into
			// settings.TextSettings, which must already exist.
			settings = new VisualVectorLayerSettings();
			ProviderName = string.Empty;
			ProviderVersion = string.Empty;
			LayerName = string.Empty;
            this.TextFont = new Font("Arial", 10.0f, FontStyle.Bold);
            this.TextColor = Color.LawnGreen;
            thematic = new ThematicSettingsUI();
		}

		/// <summary>
		/// Inicializa una nueva instancia de VisualVectorLayerSettingsUI
		/// </summary>
		/// <param name="visualLayer">Capa visual</param>
		public VisualVectorLayerSettingsUI(VisualVectorLayer visualLayer)
			: base(visualLayer.Settings.LineSettings, visualLayer.Settings.FillSettings, visualLayer.Settings.SymbolSettings)
		{
			settings = visualLayer.Settings;
			bool layerLoaded = visualLayer.Layer != null;
			// A loaded layer supplies its own provider. Otherwise the document is searched by the
			// stored ProviderID, which may find nothing and leave provider null.
			IVectorProvider provider = layerLoaded ? visualLayer.Layer.Provider : visualLayer.Visualization.Document.SearchVectorProvider(settings.ProviderID);
			VectorProviderInfo info = (provider == null) ? null : provider.GetProviderInfo();
			string notFoundStr;
			string emptyStr;
			// Fills the display strings. For a loaded layer without info, the name and version are
			// both empty and the layer name comes from the layer. For an unloaded layer without
			// info and ProviderID 7, both strings read MSG_ProviderNotFound, a space and 7, and
			// the layer name comes from the settings.
			if (layerLoaded)
			{
				notFoundStr = emptyStr = string.Empty;
				LayerName = visualLayer.Layer.LayerName;
			}
			else
			{
				notFoundStr = MSG_ProviderNotFound + " " + visualLayer.Settings.ProviderID;
				emptyStr = notFoundStr;
				LayerName = settings.LayerName;
			}
			ProviderName = (info == null) ? notFoundStr : info.Name;
			ProviderVersion = (info == null) ? emptyStr : info.Version;
			// ReadOnly is false whenever provider information is missing.
			ReadOnly = info != null && info.ReadOnly;
            // Assigns the fields directly rather than through the setters, so construction does
            // not rewrite the stored text settings. Color.Black is the fallback passed to
            // LoadColor.
            textFont = LoadFont(settings.TextSettings.Font);
            textColor = LoadColor(settings.TextSettings.Color, Color.Black);
            thematic = new ThematicSettingsUI(settings.ThematicSettings, visualLayer);
		}

        /// <summary>
        /// Inicializa una nueva instancia de VisualVectorLayerSettingsUI
        /// </summary>
        /// <param name="settings">Configuración de la capa</param>
        public VisualVectorLayerSettingsUI(VisualVectorLayerSettings settings)
            : base(settings.LineSettings, settings.FillSettings, settings.SymbolSettings)
        {
            this.settings = settings;
            ProviderName = string.Empty;
            ProviderVersion = string.Empty;
            LayerName = string.Empty;
            textFont = LoadFont(settings.TextSettings.Font);
            textColor = LoadColor(settings.TextSettings.Color, Color.Black);
            // No visual layer is available here, so null is passed to ThematicSettingsUI.
            this.thematic = new ThematicSettingsUI(settings.ThematicSettings, null);
        }

        /// <summary>
        /// Inicializa una nueva instancia de VisualVectorLayerSettingsUI
        /// </summary>
        /// <param name="tool">Herramienta de dibujo</param>
        public VisualVectorLayerSettingsUI(DrawingToolPreferences tool)
            : base(tool.LineSettings, tool.FillSettings, tool.SymbolSettings)
        {
            // Builds fresh settings from the tool's line, fill, symbol and text settings, and the
            // first three also go to the base. The thematic settings are whatever a new
            // VisualVectorLayerSettings holds.
            this.settings = new VisualVectorLayerSettings() { LineSettings = tool.LineSettings, FillSettings = tool.FillSettings, SymbolSettings = tool.SymbolSettings, TextSettings = tool.TextSettings };
            ProviderName = string.Empty;
            ProviderVersion = string.Empty;
            LayerName = string.Empty;
            textFont = LoadFont(settings.TextSettings.Font);
            textColor = LoadColor(settings.TextSettings.Color, Color.Black);
            thematic = new ThematicSettingsUI(settings.ThematicSettings, null);
        }
        #endregion

        #region Miembros
        private readonly VisualVectorLayerSettings settings;
		private ThematicSettingsUI thematic;

        /// <summary>
        /// Created on first read from the current text colour and cached until TextColor changes or
        /// Dispose runs. This object owns the brush, so a caller that disposed it would leave a
        /// disposed brush in the cache.
        /// </summary>
        [Browsable(false)]
        public Brush TextBrush
        {
            get
            {
                if (textBrush == null)
                {
                    textBrush = new SolidBrush(textColor);
                }

                return textBrush;
            }
        }

        private Font textFont;
        private Color textColor;
        private Brush textBrush;
        #endregion

        const string CategoryLayer = "0. Capa";
        const string CategoryTexts = "4. Estilo de Textos";
        const string CategoryThematic = "5. Temático";
        public override void Dispose()
        {
            // Releases the base first, then the brush. Clearing the field means a second call does
            // nothing more for the brush, and a later TextBrush read builds a new one.
            base.Dispose();
            if (textBrush != null)
            {
                textBrush.Dispose();
                textBrush = null;
            }
        }
    }
}
