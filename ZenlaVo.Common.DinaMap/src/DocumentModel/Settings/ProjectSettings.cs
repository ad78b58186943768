/*
 * Stores per-project XML options: whether to generate a shapefile, and the names of the selected
 * printing template and vector layer.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
    [XmlType("ProjectSettings")]
    public class ProjectSettings
    {
        /// <summary>
        /// The empty strings match the DefaultValue attributes, so unset names are left out of the
        /// XML instead of being written empty.
        /// </summary>
        public ProjectSettings()
        {
            SelectedPrintingTemplate = "";
            SelectedVectorLayer = "";
        }

        [XmlAttribute, DefaultValue(false)]
        public bool GenerateShapefile { get; set; }

        [DefaultValue("")]
        public string SelectedPrintingTemplate { get; set; }

        [DefaultValue("")]
        public string SelectedVectorLayer { get; set; }
    }
}
