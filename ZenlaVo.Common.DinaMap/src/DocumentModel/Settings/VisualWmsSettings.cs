/*
 * Keeps the WMS display options (background color, image and info formats, style and
 * transparency), with a default constructor and a copy constructor that copies each field.
 */
using System.ComponentModel;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
    public class VisualWmsSettings
    {
        /// <summary>
        /// Transparent starts true to match its DefaultValue attribute.
        /// </summary>
        public VisualWmsSettings()
        {
            Transparent = true;
        }

        /// <summary>
        /// settings must not be null.
        /// </summary>
        public VisualWmsSettings(VisualWmsSettings settings)
        {
            BgColor = settings.BgColor;
            ImageFormat = settings.ImageFormat;
            InfoFormat = settings.InfoFormat;
            Style = settings.Style;
            Transparent = settings.Transparent;
        }
        public string BgColor { get; set; }

        public string ImageFormat { get; set; }

        public string InfoFormat { get; set; }

        public string Style { get; set; }

        [DefaultValue(true)]
        public bool Transparent { get; set; }
        
    }
}
