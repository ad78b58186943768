/*
 * Describes one column of a data source table as an XML-serialized settings object: its storage
 * name, owning table, display options and the layer attribute it may be matched against. The
 * constructor sets the same values the DefaultValue attributes declare, so XmlSerializer leaves
 * those attributes out when they are unchanged. QualifiedName and the runtime DataTable link are
 * kept out of the XML. GetDataType turns the stored TypeName into a Type for callers.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Data
{
    [XmlType("Column")]
    public class DataSourceColumn
    {
        private string caption;
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string TableName { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string Caption
        {
            // Falls back to Name when no caption is stored. For example, Name "AREA" with caption
            // "" reads as "AREA".
            get
            {
                if (String.IsNullOrEmpty(caption))
                    return Name;
                return caption;
            }
            set { caption = value; }
        }

        [XmlAttribute]
        [DefaultValue("String")]
        public string TypeName { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public Boolean Query { get; set; }

        [XmlAttribute] public String LayerAttributeName { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public Boolean ReadOnly { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public Boolean DataSourceReadOnly { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public Boolean Visible { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public Boolean Searchable { get; set; }

        [XmlAttribute] public Int32 Width { get; set; }
        [XmlAttribute] public String Format { get; set; }

        [XmlAttribute]
        [DefaultValue(0)]
        public Double Factor { get; set; }

        [XmlAttribute]
        [DefaultValue(DataSourceColumnAlignment.Left)]
        public DataSourceColumnAlignment Alignment { get; set; }

        #region Overrides
        [XmlIgnore]
        [Browsable(false)]
        public IDataSourceQuery DataTable { get; set; }

        /// <summary>
        /// Adds the table prefix only when a table name is set. TableName "PARCELS" with Name
        /// "AREA" gives "PARCELS.AREA", and an empty TableName gives just "AREA". ToString returns
        /// the same text.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public String QualifiedName => !String.IsNullOrEmpty(TableName)
            ? TableName + "." + Name
            : Name;

        /// <summary>
        /// Relacin lógica de código
        /// </summary>
        public CodeListInfo CodeList { get; set; }
        #endregion


        public DataSourceColumn()
        {
            Visible = true;
            Searchable = true;
            ReadOnly = false;
            DataSourceReadOnly = false;
            Width = 100;
            Alignment = DataSourceColumnAlignment.Left;
            TypeName = "String";
            Caption = "";
        }


        public override String ToString()
        {
            return QualifiedName;
        }

        /// <summary>
        /// Starts from string and keeps it when TypeName is empty or when resolving the name
        /// throws. The exception is logged instead of passed on, so a bad TypeName yields string
        /// rather than an error.
        /// </summary>
        public Type GetDataType()
        {
            Type dataType = typeof(string);
            try
            {
                if (!String.IsNullOrEmpty(TypeName))
                    dataType = Helpers.GetType(TypeName);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }
            return dataType;
        }

    }
}
