/*
 * A PropertyBag that keeps property values in a Hashtable keyed by property name. The indexer
 * fills the table directly, and the get and set overrides copy values between the table and the
 * event arguments before calling the base handlers.
 */
using System;
using System.Collections;
using System.Windows.Forms.Design;

namespace Bratetia.SimpleControls
{
     /// <summary>
     /// PropertyTable class
     /// A dynamic PropertyBag instance.
     /// </summary>
	public class PropertyTable : PropertyBag
	{
		Hashtable propValues;

		public Object InnerObject;

		public PropertyTable()
		{
			propValues = new Hashtable();
		}

		public object this[string key] 
		{ 
			get 
			{ 
				// A key that was never set reads as null.
				return propValues[key]; 
			}
			set 
			{ 
				propValues[key] = value;
			}
		}
		
		protected override void OnGetValue(PropertySpecEventArgs e) 
		{
            e.Value = propValues[e.Property.Name];
			base.OnGetValue(e);
		}

		protected override void OnSetValue(PropertySpecEventArgs e) 
		{
			// An exact type check: a PropertyTable value is stored as its InnerObject, while
			// subclasses are stored as given.
			if(e.Value != null && e.Value.GetType() == typeof(PropertyTable))
				propValues[e.Property.Name] = ((PropertyTable)e.Value).InnerObject;
			else
                propValues[e.Property.Name] = e.Value;
			base.OnSetValue(e);
		}
	}
}
