/*
 * Makes a property grid show an object's declared properties with translated texts. GetProperties
 * takes the normal reflected descriptors and wraps each one. The wrapper translates DisplayName,
 * Description and Category whenever they are read, and passes value access, type, reset and
 * serialization questions unchanged to the wrapped descriptor. The other ICustomTypeDescriptor
 * members return TypeDescriptor's default answers.
 */
using System;
using System.ComponentModel;

namespace Bratetia.Globalization
{
	/// <summary>
	/// Base of the objects edited in a property grid: the display name, description and category
	/// of each property are shown translated by the Translator.
	/// </summary>
	public class GlobalizedObject : ICustomTypeDescriptor
	{
		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			// The true argument gets the reflected properties without coming back through this
			// method, which would otherwise call itself.
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this, attributes, true);
			PropertyDescriptor[] globalized = new PropertyDescriptor[props.Count];
			for (int i = 0; i < props.Count; i++)
				globalized[i] = new GlobalizedPropertyDescriptor(props[i]);
			return new PropertyDescriptorCollection(globalized);
		}

		public PropertyDescriptorCollection GetProperties()
		{
			// A null filter asks TypeDescriptor for every property.
			return GetProperties(null);
		}

		public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
		public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }
		public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
		public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
		public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
		public PropertyDescriptor GetDefaultProperty() { return TypeDescriptor.GetDefaultProperty(this, true); }
		public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
		public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
		public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(this, true); }
		public object GetPropertyOwner(PropertyDescriptor pd) { return this; }

		/// <summary>A property as declared, with its texts translated.</summary>
		private class GlobalizedPropertyDescriptor : PropertyDescriptor
		{
			private readonly PropertyDescriptor basePd;

			/// <summary>
			/// base(basePd) copies the name and attributes, so every member not overridden below
			/// still describes the declared property.
			/// </summary>
			public GlobalizedPropertyDescriptor(PropertyDescriptor basePd) : base(basePd)
			{
				this.basePd = basePd;
			}

			private static string T(string text)
			{
				// Null and empty texts are returned without a lookup, so a property with no
				// description keeps an empty one.
				return string.IsNullOrEmpty(text) ? text : Translator.T(text);
			}

			/// <summary>
			/// Looked up again on each read, so the grid shows whatever the translator returns at
			/// that moment.
			/// </summary>
			public override string DisplayName { get { return T(basePd.DisplayName); } }
			public override string Description { get { return T(basePd.Description); } }
			public override string Category { get { return T(basePd.Category); } }

			public override Type ComponentType { get { return basePd.ComponentType; } }
			public override bool IsReadOnly { get { return basePd.IsReadOnly; } }
			public override Type PropertyType { get { return basePd.PropertyType; } }
			public override bool CanResetValue(object component) { return basePd.CanResetValue(component); }
			public override object GetValue(object component) { return basePd.GetValue(component); }
			public override void ResetValue(object component) { basePd.ResetValue(component); }
			public override void SetValue(object component, object value) { basePd.SetValue(component, value); }
			public override bool ShouldSerializeValue(object component) { return basePd.ShouldSerializeValue(component); }
		}
	}
}
