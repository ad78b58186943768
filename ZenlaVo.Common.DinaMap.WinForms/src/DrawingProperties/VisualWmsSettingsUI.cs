/*
 * Presents a WMS raster layer's settings in a property grid. The constructor takes the layer's
 * provider as an IWmsProvider, creates WmsSettings if absent, and looks up the matching WmsLayer
 * only when the provider is initialized. The three Set* methods then build the choice lists from
 * the provider's capabilities or, before initialization, from the stored or default values alone.
 * Read-only properties describe the WMS layer or show placeholders while it is missing, and
 * setters update WmsSettings and, when the layer is known, its matching Map* property; the three
 * list setters touch WmsSettings only when the layer is known.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using ZenlaVo.Common.Types;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Providers.Wms;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
    public class VisualWmsSettingsUI : VisualRasterLayerSettingsUI
    {
        /// <summary>
        /// Placeholder text that Abstract and Keywords return while WmsLayer is null.
        /// </summary>
        public static string MSG_LOADING = "Cargando...";

        private IWmsProvider WmsProvider { get; set; }
        private WmsLayer WmsLayer { get; set; }

        private ListSelection<string> ImageFormats { get; set; }
        private ListSelection<string> InfoFormats { get; set; }
        private ListSelection<WmsStyle> StyleSelections { get; set; }

        private const string CategoryWms = "WMS";

        static VisualWmsSettingsUI()
        {
            Helpers.TranslateMessages<VisualWmsSettingsUI>();
        }

        public VisualWmsSettingsUI(VisualRasterLayer visualLayer)
            : base(visualLayer)
        {
            // The cast throws InvalidCastException if the layer's provider does not implement
            // IWmsProvider.
            WmsProvider = (IWmsProvider)Settings.VisualLayer.Layer.Provider;
            // Must exist before the Set* calls below, which read the stored formats and style from
            // it.
            if (Settings.WmsSettings == null)
            {
                Settings.WmsSettings = new VisualWmsSettings();
            }
            // Before initialization WmsLayer stays null, which switches the properties to
            // placeholders and stops changes from reaching the layer.
            if (WmsProvider.Initialized)
            {
                WmsLayer = WmsProvider.GetLayerByName(visualLayer.LayerName);
            }
            // Order matters: SetStyleSelections reads WmsLayer when the provider is initialized,
            // so the lookup above has to run first.
            SetImageFormats();
            SetInfoFormats();
            SetStyleSelections();
        }

        private void SetImageFormats()
        {
            // A stored format wins over the provider default; while the provider is uninitialized,
            // that one format is the only choice offered.
            string defaultFormat = Settings.WmsSettings.ImageFormat ?? WmsProvider.DefaultImageFormat;
            List<string> formats = WmsProvider.Initialized ? WmsProvider.ImageFormats : new List<string>(new string[] { defaultFormat });
            ImageFormats = new ListSelection<string>(formats, defaultFormat);
        }

        private void SetInfoFormats()
        {
            // Same rule as SetImageFormats, applied to the information format.
            string defaultFormat = Settings.WmsSettings.InfoFormat ?? WmsProvider.DefaultInfoFormat;
            List<string> formats = WmsProvider.Initialized ? WmsProvider.InfoFormats : new List<string>(new string[] { defaultFormat });
            InfoFormats = new ListSelection<string>(formats, defaultFormat);
        }

        private void SetStyleSelections()
        {
            // Styles are matched by name against the stored style: with "night" stored and layer
            // styles "default" and "night", only "night" is selected. A null stored style selects
            // nothing.
            List<WmsStyle> styles = WmsProvider.Initialized ? WmsLayer.GetAllStyles() : new List<WmsStyle>(0);
            List<WmsStyle> selections = Settings.WmsSettings.Style == null ? new List<WmsStyle>(0) : 
                styles.FindAll(style => Settings.WmsSettings.Style == style.Name);
            StyleSelections = new ListSelection<WmsStyle>(styles, selections);
        }

        #region Properties

        [PropertyOrderAttribute(101)]
        [LocalizedCategory(CategoryWms)]
        [LocalizedDisplayName("Descripción")]
        [LocalizedDescription("Descripción de la capa.")]
        public string Abstract
        {
            get { return (WmsLayer != null) ? WmsLayer.Abstract : MSG_LOADING; }
        }

        [PropertyOrderAttribute(102)]
        [LocalizedCategory(CategoryWms)]
        [LocalizedDisplayName("Palabras clave")]
        [LocalizedDescription("Palabras clave de la capa.")]
        public string Keywords
        {
            get { return (WmsLayer != null) ? WmsLayer.Keywords : MSG_LOADING; }
        }

        [PropertyOrderAttribute(103)]
        [LocalizedCategory(CategoryWms)]
        [LocalizedDisplayName("Opaca")]
        [LocalizedDescription("Opacidad WMS de la capa.")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool Opaque
        {
            // Opaque and Queryable report false, not a placeholder, until the layer is found.
            get { return (WmsLayer != null) ? WmsLayer.Opaque : false; }
        }

        [PropertyOrderAttribute(104)]
        [LocalizedCategory(CategoryWms)]
        [LocalizedDisplayName("Consultable")]
        [LocalizedDescription("La capa permite obtener información de características.")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool Queryable
        {
            get { return (WmsLayer != null) ? WmsLayer.Queryable : false; }
        }

        [PropertyOrderAttribute(111)]
        [LocalizedCategory(CategoryWms)]
        [LocalizedDisplayName("Color de fondo")]
        [LocalizedDescription("Color de fondo de la capa.")]
        public Color BgColor
        {
            // Stored as "#RRGGBB" without alpha and read back through LoadColor, which makes it
            // opaque, so a half-transparent blue is saved as "#0000FF" and returns as Color.Blue.
            // Unset text gives Color.Empty.
            get { return DrawingTool.LoadColor(Settings.WmsSettings.BgColor, Color.Empty); }
            set
            {
                Settings.WmsSettings.BgColor = DrawingTool.SaveColorAsHex(value, true);
                if (WmsLayer != null)
                {
                    WmsLayer.MapBgColor = Settings.WmsSettings.BgColor;
                }
            }
        }

        [PropertyOrderAttribute(112)]
        [LocalizedCategory(CategoryWms)]
        [LocalizedDisplayName("Transparente")]
        [LocalizedDescription("Transparencia de la capa.")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [DefaultValue(true)]
        public bool Transparent
        {
            get
            {
                // DefaultValue(true) only guides the grid's reset and bold display; the actual
                // value is whatever WmsSettings holds.
                return Settings.WmsSettings.Transparent;
            }
            set
            {
                Settings.WmsSettings.Transparent = value;
                if (WmsLayer != null)
                {
                    WmsLayer.MapTransparent = Settings.WmsSettings.Transparent;
                }
            }
        }

        [PropertyOrderAttribute(113)]
        [LocalizedCategory(CategoryWms)]
        [LocalizedDisplayName("Formato de imagen")]
        [LocalizedDescription("Formato de imagen de la capa.")]
        [Editor(typeof(SingleSelectionEditor<string>), typeof(System.Drawing.Design.UITypeEditor))]
        public ListSelection<string> ImageFormat
        {
            get { return ImageFormats; }
            set
            {
                // The new selection is kept even without a layer, but WmsSettings changes only
                // when WmsLayer exists. The first selected entry is taken, so the selection must
                // not be empty.
                ImageFormats = value;
                if (WmsLayer != null)
                {
                    Settings.WmsSettings.ImageFormat = ImageFormats.Selection[0];
                    WmsLayer.MapImageFormat = Settings.WmsSettings.ImageFormat;
                }
            }
        }

        [PropertyOrderAttribute(114)]
        [LocalizedCategory(CategoryWms)]
        [LocalizedDisplayName("Estilo")]
        [LocalizedDescription("Estilo WMS de la capa.")]
        [Editor(typeof(ZeroSelectionEditor<WmsStyle>), typeof(System.Drawing.Design.UITypeEditor))]
        public ListSelection<WmsStyle> Style
        {
            get { return StyleSelections; }
            set
            {
                StyleSelections = value;
                if (WmsLayer != null)
                {
                    // An empty selection, which ZeroSelectionEditor permits, is stored as an empty
                    // string; SetStyleSelections later matches that only against a style with an
                    // empty name.
                    Settings.WmsSettings.Style = (StyleSelections.Selection.Count == 0) ? string.Empty :
                        StyleSelections.Selection[0].Name;
                    WmsLayer.MapStyle = Settings.WmsSettings.Style;
                }
            }
        }

        [PropertyOrderAttribute(115)]
        [LocalizedCategory(CategoryWms)]
        [LocalizedDisplayName("Formato de información")]
        [LocalizedDescription("Formato de información de la capa.")]
        [Editor(typeof(SingleSelectionEditor<string>), typeof(System.Drawing.Design.UITypeEditor))]
        public ListSelection<string> InfoFormat
        {
            get { return InfoFormats; }
            set
            {
                InfoFormats = value;
                if (WmsLayer != null)
                {
                    // Same rule as ImageFormat: the first selected entry is stored, and only when
                    // the layer is known.
                    Settings.WmsSettings.InfoFormat = InfoFormats.Selection[0];
                    WmsLayer.MapInfoFormat = Settings.WmsSettings.InfoFormat;
                }
            }
        }

        #endregion
    }
}
