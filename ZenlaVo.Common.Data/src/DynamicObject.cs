namespace ZenlaVo.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// An object whose properties are added at run time, by name, type and value. They are shown
    /// through the type descriptor, so grids and report bindings see them as ordinary properties;
    /// a property holding another DynamicObject gives a nested object. Names are matched ignoring
    /// case.
    /// </summary>
    public class DynamicObject : CustomTypeDescriptor
    {
        private readonly List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The property whose value stands for the whole object in ToString.
        /// </summary>
        public string DefaultProperty { get; set; }

        public void AddProperty(string name, Type type, object value)
        {
            if (!ContainsProperty(name))
            {
                properties.Add(new DynamicPropertyDescriptor(name, type));
            }
            values[name] = value;
        }

        public bool ContainsProperty(string name)
        {
            return values.ContainsKey(name);
        }

        /// <summary>
        /// The nested object held by the property; null when there is no such property or it
        /// holds something else.
        /// </summary>
        public DynamicObject GetDynamicValue(string name)
        {
            object value;
            return values.TryGetValue(name, out value) ? value as DynamicObject : null;
        }

        /// <summary>
        /// A name not added yet becomes a new property of the value's type.
        /// </summary>
        public void SetDynamicValue(string name, object value)
        {
            if (!ContainsProperty(name))
            {
                AddProperty(name, value == null ? typeof(object) : value.GetType(), value);
                return;
            }
            values[name] = value;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return new PropertyDescriptorCollection(properties.ToArray());
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        public override string ToString()
        {
            object value;
            if (DefaultProperty != null && values.TryGetValue(DefaultProperty, out value))
            {
                return value == null ? string.Empty : value.ToString();
            }
            return base.ToString();
        }

        private class DynamicPropertyDescriptor : PropertyDescriptor
        {
            private readonly Type type;

            public DynamicPropertyDescriptor(string name, Type type)
                : base(name, null)
            {
                this.type = type;
            }

            public override Type ComponentType
            {
                get { return typeof(DynamicObject); }
            }

            public override bool IsReadOnly
            {
                get { return false; }
            }

            public override Type PropertyType
            {
                get { return type; }
            }

            public override object GetValue(object component)
            {
                object value;
                return ((DynamicObject)component).values.TryGetValue(Name, out value) ? value : null;
            }

            public override void SetValue(object component, object value)
            {
                ((DynamicObject)component).values[Name] = value;
                OnValueChanged(component, EventArgs.Empty);
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
