/*
 * Describes thematic styling for XML in two forms. In the Ext form, ThematicsExtSettings lists
 * ThematicExt entries by layer name. Each entry holds elements of one of three kinds: fixed,
 * chosen by a column value through Case entries, or chosen by a condition on two columns. Each
 * kind carries line, fill, text and symbol settings. ThematicSettings instead pairs one attribute
 * name with a list of Op/Value conditions, and each condition carries the same four settings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
    /// <summary>
    /// The XmlInclude attributes let XmlSerializer write and read the three subclasses wherever
    /// this abstract type is declared, tagging each with its Fixed, ByValue or ByCondition type
    /// name.
    /// </summary>
    [XmlType("ThematicElementSettings")]
    [XmlInclude(typeof(ThematicExtFixedElementSettings))]
    [XmlInclude(typeof(ThematicExtByValueElementSettings))]
    [XmlInclude(typeof(ThematicExtByConditionElementSettings))]
    public abstract class ThematicExtElementSettings
    {

    }

    [XmlType("Fixed")]
    public class ThematicExtFixedElementSettings : ThematicExtElementSettings
    {
        public LineSettings LineSettings { get; set; }
        public FillSettings FillSettings { get; set; }
        public TextSettings TextSettings { get; set; }
        public SymbolSettings SymbolSettings { get; set; }
    }

    [XmlType("ByValue")]
    public class ThematicExtByValueElementSettings : ThematicExtElementSettings
    {
        public string ColumnName { get; set; }
        /// <summary>
        /// Each case is written as a repeated Case element with no list wrapper.
        /// </summary>
        [XmlElement("Case")]
        public List<ThematicExtCase> List { get; set; }
    }

    [XmlType("ByCondition")]
    public class ThematicExtByConditionElementSettings : ThematicExtElementSettings
    {
        public string ColumnName1 { get; set; }
        public string Condition { get; set; }
        public string ColumnName2 { get; set; }
        public LineSettings LineSettings { get; set; }
        public FillSettings FillSettings { get; set; }
        public TextSettings TextSettings { get; set; }
        public SymbolSettings SymbolSettings { get; set; }
    }

    [XmlType("Case")]
    public class ThematicExtCase
    {
        public string Value { get; set; }
        public LineSettings LineSettings { get; set; }
        public FillSettings FillSettings { get; set; }
        public TextSettings TextSettings { get; set; }
        public SymbolSettings SymbolSettings { get; set; }
        public string Description { get; set; }
    }

    [XmlType("Thematic")]
    public class ThematicExt
    {
        public string LayerName { get; set; }
        /// <summary>
        /// This list has no XmlElement attribute, so XmlSerializer writes it inside its own List
        /// wrapper element.
        /// </summary>
        public List<ThematicExtElementSettings> List { get; set; }
    }

    [XmlType("Thematics")]
    public class ThematicsExtSettings
    {
        [XmlElement("Thematic")]
        public List<ThematicExt> List { get; set; }
    }

    [XmlType("Condition")]
    public class ThematicConditionSettings
    {
        /// <summary>
        /// A new condition is active and owns new default line, fill, symbol and text settings, so
        /// none of them is null.
        /// </summary>
        public ThematicConditionSettings()
        {
            Active = true;
            LineSettings = new LineSettings();
            FillSettings = new FillSettings();
            SymbolSettings = new SymbolSettings();
            TextSettings = new TextSettings();
        }

        /// <summary>
        /// other and its four settings must not be null. Each settings object is rebuilt through
        /// its copy constructor, so edits to the copy do not reach the source.
        /// </summary>
        public ThematicConditionSettings(ThematicConditionSettings other)
        {
            Active = other.Active;
            Op = other.Op;
            Value = other.Value;
            LineSettings = new LineSettings(other.LineSettings);
            FillSettings = new FillSettings(other.FillSettings);
            SymbolSettings = new SymbolSettings(other.SymbolSettings);
            TextSettings = new TextSettings(other.TextSettings);
        }

        /// <summary>
        /// Joins the operator and the value, using ? for a missing value. Op "=" with Value "5"
        /// gives "= 5"; with an empty Value it gives "= ?".
        /// </summary>
        public override string ToString()
        {
            string val = Value;
            if (string.IsNullOrEmpty(val)) val = "?";
            return Op + " " + val;
        }

        [XmlAttribute]
        public string Op { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        /// <summary>
        /// The constructor's true matches the DefaultValue, so only inactive conditions get an
        /// Active attribute.
        /// </summary>
        [XmlAttribute, DefaultValue(true)]
        public bool Active { get; set; }

        public LineSettings LineSettings { get; set; }

        public FillSettings FillSettings { get; set; }

        public SymbolSettings SymbolSettings { get; set; }

        public TextSettings TextSettings { get; set; }
    }

    [XmlType("Thematic")]
    public class ThematicSettings
    {
        [XmlAttribute, DefaultValue(true)]
        public bool Visible { get; set; }

        [XmlAttribute]
        public string AttributeName { get; set; }

        [XmlElement("Condition")]
        public List<ThematicConditionSettings> Conditions { get; set; }

        public ThematicSettings()
        {
            Visible = true;
            Conditions = new List<ThematicConditionSettings>();
        }

        /// <summary>
        /// The list is new, but it holds the same condition objects as the source, so editing a
        /// condition through one copy shows in the other. thematic.Conditions must not be null.
        /// </summary>
        public ThematicSettings(ThematicSettings thematic)
        {
            Visible = thematic.Visible;
            AttributeName = thematic.AttributeName;
            Conditions = new List<ThematicConditionSettings>(thematic.Conditions);
        }
    }
}
