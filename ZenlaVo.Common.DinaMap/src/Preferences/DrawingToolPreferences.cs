/*
 * Bundles line, fill, symbol and text settings for one drawing style. The constructor creates all
 * four, so callers can set their members through nested initializers without null checks.
 */
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;

namespace ZenlaVo.Common.DinaMap.Preferences
{
    public class DrawingToolPreferences
    {
        public DrawingToolPreferences()
        {
            this.LineSettings = new LineSettings();
            this.FillSettings = new FillSettings();
            this.SymbolSettings = new SymbolSettings();
            this.TextSettings = new TextSettings();
        }

        public LineSettings LineSettings { get; set; }
        public FillSettings FillSettings { get; set; }
        public SymbolSettings SymbolSettings { get; set; }
        public TextSettings TextSettings { get; set; }
    }
}
