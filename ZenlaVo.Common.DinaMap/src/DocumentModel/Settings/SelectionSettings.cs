/*
 * Groups the line, fill and symbol settings used for a selection, and builds them either as new
 * defaults or as independent copies.
 */
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
    [XmlType("Selection")]
    public class SelectionSettings
    {
        public SelectionSettings()
        {
            LineSettings = new LineSettings();
            FillSettings = new FillSettings();
            SymbolSettings = new SymbolSettings();
        }

        /// <summary>
        /// A null selection gives defaults. Otherwise each part is rebuilt through its own copy
        /// constructor, which requires that part to be non-null.
        /// </summary>
        public SelectionSettings(SelectionSettings selection)
        {
            if (selection != null)
            {
                LineSettings = new LineSettings(selection.LineSettings);
                FillSettings = new FillSettings(selection.FillSettings);
                SymbolSettings = new SymbolSettings(selection.SymbolSettings);
            }
            else
            {
                LineSettings = new LineSettings();
                FillSettings = new FillSettings();
                SymbolSettings = new SymbolSettings();
            }
        }

        public LineSettings LineSettings { get; set; }

        public FillSettings FillSettings { get; set; }

        public SymbolSettings SymbolSettings { get; set; }
    }
}
