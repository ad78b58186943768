/*
 * Lets a PropertyGrid edit a set of properties defined at run time by PropertySpec items. No
 * values are stored in the bag. Each time the grid reads or writes one of these properties, the
 * private descriptor built for its spec raises the bag's GetValue or SetValue event, and the
 * handlers supply or store the value. GetProperties rebuilds those descriptors from the specs on
 * every call. The remaining ICustomTypeDescriptor members give TypeDescriptor's default answers
 * for the bag's own type.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

#endregion

namespace ZenlaVo.Common.ComponentModel
{
    /// <summary>
    /// Objeto cuyas propiedades, vistas en un PropertyGrid, son los PropertySpec de Properties.
    /// Los valores no se guardan aquí: leer una propiedad llama a OnGetValue (evento GetValue) y
    /// escribirla a OnSetValue (evento SetValue).
    /// </summary>
    public class PropertyBag : ICustomTypeDescriptor
    {
        /// <summary>
        /// Propiedad leída o escrita y su valor; en la lectura el manejador rellena Value.
        /// </summary>
        public class PropertySpecEventArgs : EventArgs
        {
            /// <summary>
            /// A read passes null here and relies on a GetValue handler to fill Value; a write
            /// passes the new value.
            /// </summary>
            public PropertySpecEventArgs(PropertySpec property, object value)
            {
                Property = property;
                Value = value;
            }

            /// <summary>
            /// Set only at construction, so a handler can tell which spec is meant but cannot
            /// replace it.
            /// </summary>
            public PropertySpec Property { get; private set; }

            public object Value { get; set; }
        }

        public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);

        /// <summary>
        /// Readonly, so the grid and the handlers always work with this same collection; callers
        /// add specs through Properties.
        /// </summary>
        private readonly PropertySpecCollection properties = new PropertySpecCollection();

        public event PropertySpecEventHandler GetValue;

        public event PropertySpecEventHandler SetValue;

        public PropertySpecCollection Properties
        {
            get { return properties; }
        }

        protected virtual void OnGetValue(PropertySpecEventArgs e)
        {
            // Without handlers nothing happens: reads give null and writes are dropped.
            if (GetValue != null) GetValue(this, e);
        }

        protected virtual void OnSetValue(PropertySpecEventArgs e)
        {
            if (SetValue != null) SetValue(this, e);
        }

        #region ICustomTypeDescriptor

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // One descriptor per spec, in the collection's order, which is the order the grid
            // receives and the one GetDefaultProperty depends on.
            var descriptors = new List<PropertyDescriptor>();
            foreach (PropertySpec spec in properties)
            {
                var attrs = new List<Attribute>();
                // Only the fields a spec sets become attributes. For example, a spec with just a
                // Category and a DefaultValue gets two attributes, and with no
                // DisplayNameAttribute its DisplayName falls back to the spec's Name.
                if (spec.Category != null) attrs.Add(new CategoryAttribute(spec.Category));
                if (spec.Description != null) attrs.Add(new DescriptionAttribute(spec.Description));
                if (spec.DisplayName != null) attrs.Add(new DisplayNameAttribute(spec.DisplayName));
                if (spec.DefaultValue != null) attrs.Add(new DefaultValueAttribute(spec.DefaultValue));
                if (spec.TypeConverter != null) attrs.Add(new TypeConverterAttribute(spec.TypeConverter));
                // Extra attributes come last; ReadOnlyAttribute(true) among them is what
                // IsReadOnly detects.
                if (spec.Attributes != null) attrs.AddRange(spec.Attributes);
                descriptors.Add(new PropertySpecDescriptor(this, spec, attrs.ToArray()));
            }
            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(new Attribute[0]);
        }

        /// <summary>
        /// The true argument keeps TypeDescriptor from calling back into this
        /// ICustomTypeDescriptor, which would recurse without end.
        /// </summary>
        public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }

        public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }

        public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }

        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }

        public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }

        public PropertyDescriptor GetDefaultProperty()
        {
            // Builds every descriptor to return the first, so the first spec is the default
            // property; null for an empty bag.
            return properties.Count > 0 ? GetProperties()[0] : null;
        }

        public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }

        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }

        public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(this, true); }

        /// <summary>
        /// The grid uses the bag as the component it passes to each descriptor; the descriptors
        /// ignore that argument and use their own bag.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }

        #endregion

        /// <summary>
        /// Un PropertySpec visto como propiedad de la bolsa que lo contiene.
        /// </summary>
        private class PropertySpecDescriptor : PropertyDescriptor
        {
            private readonly PropertyBag bag;
            private readonly PropertySpec spec;

            public PropertySpecDescriptor(PropertyBag bag, PropertySpec spec, Attribute[] attributes)
                : base(spec.Name, attributes)
            {
                this.bag = bag;
                this.spec = spec;
            }

            public override Type ComponentType
            {
                // The bag's run-time type, so a subclass of PropertyBag is reported as the
                // subclass.
                get { return bag.GetType(); }
            }

            public override bool IsReadOnly
            {
                // True only when the attributes given at construction include ReadOnly(true); none
                // of the five built from the spec's fields is a ReadOnlyAttribute.
                get { return Attributes.Matches(ReadOnlyAttribute.Yes); }
            }

            public override Type PropertyType
            {
                get { return spec.Type; }
            }

            public override object GetValue(object component)
            {
                // All GetValue handlers share these args in order, so the last one to assign Value
                // wins.
                var e = new PropertySpecEventArgs(spec, null);
                bag.OnGetValue(e);
                return e.Value;
            }

            public override void SetValue(object component, object value)
            {
                bag.OnSetValue(new PropertySpecEventArgs(spec, value));
            }

            public override bool CanResetValue(object component)
            {
                // Example: a default of 10 and a handler returning 10 give false; a handler
                // returning 12 gives true. With no default this is false.
                return spec.DefaultValue != null && !spec.DefaultValue.Equals(GetValue(component));
            }

            public override void ResetValue(object component)
            {
                // Raises SetValue with the default, which is null for a spec without one; the
                // value changes only if a handler stores it.
                SetValue(component, spec.DefaultValue);
            }

            public override bool ShouldSerializeValue(object component)
            {
                // Raises GetValue once; a spec with no default always counts as changed from its
                // default.
                return spec.DefaultValue == null || !spec.DefaultValue.Equals(GetValue(component));
            }

            public override object GetEditor(Type editorBaseType)
            {
                // The spec's editor answers only a request for a UITypeEditor; other editor kinds
                // use the base lookup.
                if (spec.Editor != null && editorBaseType == typeof(UITypeEditor)) return spec.Editor;
                return base.GetEditor(editorBaseType);
            }
        }
    }
}
