using System;

namespace Bratetia.SimpleControls
{
    /// <summary>
    /// Class wrapping an object property
    /// </summary>
    public class PropertySpec
    {
        /// <summary>
        /// Key that property bag value handlers look up. RowReflector uses it as the DataRow column
        /// name.
        /// </summary>
        private string name;
        private Type type;
        private string displayName;
        private string category;
        private string description;
        /// <summary>
        /// May stay null.
        /// </summary>
        private Attribute[] attributes;
        private object defaultValue;
        /// <summary>
        /// Held as a string, not as a Type or a converter instance.
        /// </summary>
        private string typeConverter;
        private System.Drawing.Design.UITypeEditor editor;

        /// <summary>
        /// Leaves Name and Type null. Both must be set before use, since the other constructor
        /// marks them as required.
        /// </summary>
        public PropertySpec()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name of the property. Required.</param>
        /// <param name="type">The type of the property. Required.</param>
        public PropertySpec(string name, System.Type type)
        {
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// The name of the property.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// The type of the property's value.
        /// </summary>
        public System.Type Type
        {
            get { return type; }
            set { type = value; }
        }
        /// <summary>
        /// (optional) The display name of the property.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }
        /// <summary>
        /// (optional) The category under which to display the property.
        /// </summary>
        public string Category
        {
            get { return category; }
            set { category = value; }
        }
        /// <summary>
        /// (optional) The description to be displayed in the help area.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>
        /// (optional) An array of attributes for the property.
        /// </summary>
        public Attribute[] Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }
        /// <summary>
        /// The default value of the property.
        /// </summary>
        public object DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }
        /// <summary>
        /// The Type Converter assign to an attribute
        /// </summary>
        public string TypeConverter
        {
            get { return typeConverter; }
            set { typeConverter = value; }
        }
        /// <summary>
        /// Editor instance for this property's value, such as a BaseDropDownListTypeEditor
        /// subclass.
        /// </summary>
        public System.Drawing.Design.UITypeEditor Editor
        {
            get { return editor; }
            set { editor = value; }
        }
    }
}
