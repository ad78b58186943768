/*
 * Presents a list of property specifications, filled in by the caller, to a PropertyGrid as if
 * they were real properties of one object. GetProperties turns each spec into a private descriptor
 * that carries attributes built from that spec. The grid then reads and writes through that
 * descriptor, which hands every read and write to the bag's GetValue and SetValue events, so the
 * values live wherever the handlers keep them. The other ICustomTypeDescriptor members return
 * TypeDescriptor's default description of the bag itself.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// An object whose properties are the PropertySpec items of Properties, so a PropertyGrid
	/// shows them. Values are not kept here: reading a property raises GetValue (through
	/// OnGetValue) and writing one raises SetValue (through OnSetValue).
	/// </summary>
	public class PropertyBag : ICustomTypeDescriptor
	{
		public class PropertySpecEventArgs : EventArgs
		{
			private readonly PropertySpec property;
			/// <summary>
			/// Stays null for a read until a GetValue handler assigns it; for a write it carries
			/// the new value to the SetValue handlers.
			/// </summary>
			private object val;

			public PropertySpecEventArgs(PropertySpec property, object val)
			{
				this.property = property;
				this.val = val;
			}

			public PropertySpec Property
			{
				get { return property; }
			}

			public object Value
			{
				get { return val; }
				set { val = value; }
			}
		}

		public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);

		/// <summary>
		/// Created once and readonly; GetProperties reads the collection as it stands at each call.
		/// </summary>
		private readonly PropertySpecCollection properties = new PropertySpecCollection();

		public PropertySpecCollection Properties
		{
			get { return properties; }
		}

		public event PropertySpecEventHandler GetValue;
		public event PropertySpecEventHandler SetValue;

		protected virtual void OnGetValue(PropertySpecEventArgs e)
		{
			// With no handler this does nothing, so the property reads as null.
			if (GetValue != null)
				GetValue(this, e);
		}

		protected virtual void OnSetValue(PropertySpecEventArgs e)
		{
			if (SetValue != null)
				SetValue(this, e);
		}

		#region ICustomTypeDescriptor

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			// New descriptors are built on every call, so changes to a spec's texts, default or
			// converter show the next time the grid asks.
			ArrayList props = new ArrayList();
			foreach (PropertySpec spec in properties)
			{
				ArrayList attrs = new ArrayList();
				if (spec.Category != null)
					attrs.Add(new CategoryAttribute(spec.Category));
				if (spec.Description != null)
					attrs.Add(new DescriptionAttribute(spec.Description));
				if (spec.DisplayName != null)
					attrs.Add(new DisplayNameAttribute(spec.DisplayName));
				if (spec.DefaultValue != null)
					attrs.Add(new DefaultValueAttribute(spec.DefaultValue));
				if (spec.TypeConverter != null)
					attrs.Add(new TypeConverterAttribute(spec.TypeConverter));
				// The spec's own attributes come after the five built from its fields; a
				// ReadOnlyAttribute(true) here is what makes IsReadOnly return true.
				if (spec.Attributes != null)
					attrs.AddRange(spec.Attributes);
				props.Add(new PropertySpecDescriptor(spec, this, (Attribute[])attrs.ToArray(typeof(Attribute))));
			}
			return new PropertyDescriptorCollection((PropertyDescriptor[])props.ToArray(typeof(PropertyDescriptor)));
		}

		public PropertyDescriptorCollection GetProperties()
		{
			return GetProperties(new Attribute[0]);
		}

		/// <summary>
		/// Passing true stops TypeDescriptor from calling back into this ICustomTypeDescriptor,
		/// which would recurse without end.
		/// </summary>
		public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
		public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }
		public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
		public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
		public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
		/// <summary>
		/// Builds the whole collection only to take its first entry, so the first spec in
		/// Properties is the default property; null when there are none.
		/// </summary>
		public PropertyDescriptor GetDefaultProperty() { return properties.Count > 0 ? GetProperties()[0] : null; }
		public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
		public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
		public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(this, true); }
		/// <summary>
		/// The grid passes the bag back as the component of each descriptor call; the descriptors
		/// ignore it and use the bag they were built with.
		/// </summary>
		public object GetPropertyOwner(PropertyDescriptor pd) { return this; }

		#endregion

		/// <summary>A PropertySpec seen as a property of its bag.</summary>
		private class PropertySpecDescriptor : PropertyDescriptor
		{
			private readonly PropertyBag bag;
			private readonly PropertySpec spec;

			public PropertySpecDescriptor(PropertySpec spec, PropertyBag bag, Attribute[] attrs)
				: base(spec.Name, attrs)
			{
				this.bag = bag;
				this.spec = spec;
			}

			public override Type ComponentType { get { return bag.GetType(); } }
			public override bool IsReadOnly { get { return Attributes.Matches(ReadOnlyAttribute.Yes); } }
			public override Type PropertyType { get { return spec.Type; } }

			public override object GetValue(object component)
			{
				// Every GetValue handler receives the same args in turn, so the last one to set
				// Value decides the result.
				PropertySpecEventArgs e = new PropertySpecEventArgs(spec, null);
				bag.OnGetValue(e);
				return e.Value;
			}

			public override void SetValue(object component, object value)
			{
				bag.OnSetValue(new PropertySpecEventArgs(spec, value));
			}

			public override bool CanResetValue(object component)
			{
				// Example: a default of 5 and a handler returning 7 give true, and ResetValue then
				// raises SetValue with 5. With no default this is false.
				return spec.DefaultValue != null && !spec.DefaultValue.Equals(GetValue(component));
			}

			public override void ResetValue(object component)
			{
				SetValue(component, spec.DefaultValue);
			}

			public override bool ShouldSerializeValue(object component)
			{
				// Raises GetValue once per call; a spec with no default is always treated as
				// changed.
				return spec.DefaultValue == null || !spec.DefaultValue.Equals(GetValue(component));
			}

			public override object GetEditor(Type editorBaseType)
			{
				// The spec's editor is given only when a UITypeEditor is asked for; any other kind
				// of editor falls back to the base lookup.
				if (spec.Editor != null && editorBaseType == typeof(UITypeEditor))
					return spec.Editor;
				return base.GetEditor(editorBaseType);
			}
		}
	}
}
