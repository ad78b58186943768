/*
 * Advanced options that are serialized but hidden from the property grid through
 * ApplicationPreferences.Advanced. The constructor sets GuiFile to empty and turns on the three
 * legend display flags; the other bools start false and the other strings start null.
 */
using System;
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.Preferences
{
    public class AdvancedPreferences : AdvancedPreferencesBase
    {
        public AdvancedPreferences() : base()
        {
            GuiFile = String.Empty;
            LegendDisplayProviderName = true;
            LegendDisplayTables = true;
            LegendDisplayDataSources = true;
        }

        public string GuiFile { get; set; }

        /// <summary>
        /// Each URL is written as its own VersionCheckerUrl element.
        /// </summary>
        [XmlArrayItem("VersionCheckerUrl")]
        public string[] VersionCheckerUrls { get; set; }

        public bool DisableCloseViews { get; set; }
        public bool LegendDisableActivateVectorLayer { get; set; }
        public bool LegendDisplayProviderName { get; set; }
        public bool LegendDisplayTables { get; set; }
        public bool LegendDisplayDataSources { get; set; }

        public string DefaultGeosrid { get; set; }

        public string LastProjectOpened { get; set; }
    }
}
