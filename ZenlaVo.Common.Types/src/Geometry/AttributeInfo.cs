/*
 * Describes one attribute of a geometry feature: its name, its type (stored as a type name), its
 * length and auto-increment settings, its display and copy flags, and an optional code list. Most
 * settings are written as XML attributes. Enumeration, the resolved Type and DefaultValue are left
 * out of the XML, and CodeList is written as a child element. Equality compares the name, the type
 * name and the scalar flags, and the hash code is built from the name and type name only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Types.Geometry
{
    [XmlType("Attribute")]
    public class AttributeInfo : IPropertyDataInfo
    {
        /// <summary>
        /// The constructor's values match the DefaultValue(true) attributes below, so XmlSerializer
        /// leaves these two settings out of the XML unless they are set to false.
        /// </summary>
        public AttributeInfo()
        {
            CanCopy = true;
            Browsable = true;
        }

        #region IAttribute Members

        [XmlAttribute]
        public string Name { get; set; }

        [XmlIgnore]
        public List<string> Enumeration { get; set; }

        [XmlAttribute]
        public string TypeFullName { get; set; }

        /// <summary>
        /// The type is resolved from TypeFullName on every read and is not cached, so changing
        /// TypeFullName changes the result.
        /// </summary>
        [XmlIgnore]
        public Type Type { get { return Helpers.GetType(TypeFullName); } }

        [XmlAttribute]
        [DefaultValue(0)]
        public Int32 MaxLength { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public Boolean AutoIncrement { get; set; }

        [XmlAttribute]
        [DefaultValue(0)]
        public Int64 AutoIncrementSeed { get; set; }

        [XmlAttribute]
        [DefaultValue(0)]
        public Int64 AutoIncrementStep { get; set; }

        [XmlIgnore]
        public Object DefaultValue { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public Boolean ReadOnly { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public Boolean Browsable { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsSurface { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsPerimeter { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool CanCopy { get; set; }

        public CodeListInfo CodeList { get; set; }


        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) { return true; }
            // An exact type check is used, so an instance of a derived class is never equal to an
            // AttributeInfo through this overload.
            if (obj.GetType() != typeof(AttributeInfo)) return false;
            return Equals((AttributeInfo)obj);
        }

        public bool Equals(AttributeInfo obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Enumeration, DefaultValue and CodeList are not compared, so two attributes that
            // differ only in these are equal.
            return Equals(obj.Name, Name) &&
                Equals(obj.TypeFullName, TypeFullName) &&
                obj.CanCopy == CanCopy &&
                obj.ReadOnly == ReadOnly &&
                obj.Browsable == Browsable &&
                obj.IsSurface == IsSurface &&
                obj.IsPerimeter == IsPerimeter &&
                obj.MaxLength == MaxLength &&
                obj.AutoIncrement == AutoIncrement &&
                obj.AutoIncrementSeed == AutoIncrementSeed &&
                obj.AutoIncrementStep == AutoIncrementStep;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Only fields that Equals also compares are used here, so equal objects always get
                // the same hash. Each null name counts as 0; for example, a null Name with a null
                // TypeFullName gives 0 * 397 ^ 0 = 0.
                return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (TypeFullName != null ? TypeFullName.GetHashCode() : 0);
            }
        }
        public override string ToString()
        {
            return Name + " (" + TypeFullName + ")";
        }

        #endregion

        #region IPropertyDataInfo Members

        public object GetDefaultValue()
        {
            // The result is based on the resolved Type and not on the DefaultValue property.
            return Helpers.GetDefaultValue(Type);
        }

        #endregion
    }
}
